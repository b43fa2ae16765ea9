using System;
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// The arguments for the Fennovan Link Read command.
    /// </summary>
    public class FennovanLinkReadCommandArguments : FennovanLinkCommandArguments
    {
        #region Constants
        // Tags used in the command string for the domain
        private const string c_identifierTag = "identifier";
        private const string c_titleTag = "title";
        private const string c_authorTag = "author";
        private const string c_publisherTag = "publisher";
        private const string c_fulfillTag = "fulfill";
        #endregion
        /// <summary>
        /// Identifier for the document to find, if any.
        /// </summary>
        private readonly string m_identifier;

        /// <summary>
        /// Title for the document to find, if any.
        /// </summary>
        private readonly string m_title;

        /// <summary>
        /// Author for the document to find, if any.
        /// </summary>
        private readonly string m_author;

        /// <summary>
        /// Publisher for the document to find, if any.
        /// </summary>
        private readonly string m_publisher;

        /// <summary>
        /// Fulfillment that shoud be executed if a match is not found, if any.
        /// </summary>
        private readonly FennovanLinkFileAcquisitionCommandArguments m_fulfillArguments;

        /// <summary>
        /// Accesses the document identifier in the query, if any.
        /// </summary>
        public string Identifier
        {
            get
            {
                return m_identifier;
            }
        }

        /// <summary>
        /// Accesses the title in the query, if any.
        /// </summary>
        public string Title
        {
            get
            {
                return m_title;
            }
        }

        /// <summary>
        /// Accesses the author in the query, if any.
        /// </summary>
        public string Author
        {
            get
            {
                return m_author;
            }
        }

        /// <summary>
        /// Accesses the publisher in the query, if any.
        /// </summary>
        public string Publisher
        {
            get
            {
                return m_publisher;
            }
        }

        /// <summary>
        /// Accesses the fulfill argument in the query, if any and valid/.
        /// </summary>
        public FennovanLinkFileAcquisitionCommandArguments FulfillArguments
        {
            get
            {
                return m_fulfillArguments;
            }
        }

        /// <summary>
        /// Constructor. Parses the received argument string into the attributes exposed in the class.
        /// </summary>
        /// <param name="linkArgument">the argument string to parse</param>
        public FennovanLinkReadCommandArguments(string linkArgument)
        {
            IsValid = false;

            if (string.IsNullOrEmpty(linkArgument))
            {
                return;
            }

            // ParseQueryString decodes the values, so an encoded fulfil link nested in "fulfill"
            // arrives as a plain string.
            NameValueCollection queryParams = HttpUtility.ParseQueryString(linkArgument);
            if (queryParams.Count <= 0)
            {
                return;
            }

            // Missing keys give null here, and repeated keys come back joined with commas by
            // NameValueCollection.
            m_identifier = queryParams[c_identifierTag];
            m_title = queryParams[c_titleTag];
            m_author = queryParams[c_authorTag];
            m_publisher = queryParams[c_publisherTag];
            string fulfilArgString = queryParams[c_fulfillTag];
            // The fulfil part is optional, but if it is present and invalid, the whole read link
            // is rejected and IsValid stays false.
            if (!string.IsNullOrEmpty(fulfilArgString))
            {
                m_fulfillArguments = new FennovanLinkFileAcquisitionCommandArguments(fulfilArgString);
                if (!m_fulfillArguments.IsValid)
                {
                    return;
                }
            }

            // At least one search field must be non-empty; a link carrying only a fulfil argument
            // is therefore invalid.
            IsValid = !string.IsNullOrEmpty(m_identifier) ||
                      !string.IsNullOrEmpty(m_title) ||
                      !string.IsNullOrEmpty(m_author) ||
                      !string.IsNullOrEmpty(m_publisher);
        }
    }
}
