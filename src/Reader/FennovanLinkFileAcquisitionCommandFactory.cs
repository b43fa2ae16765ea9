/*
 * Parses file-acquisition link arguments: the text after the first "/" becomes an absolute URI
 * held by FennovanLinkFileAcquisitionCommandArguments.
 */
using System;

using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Settings;

using System.Windows.Threading;

namespace Fennovan.JalsaVel.Reader
{
    public abstract class FennovanLinkFileAcquisitionCommandFactory : FennovanLinkCommandFactory
    {
        protected override string ArgumentSeparator { get { return "/"; } }

        /// <summary>
        /// An empty or missing argument yields null rather than an invalid arguments object.
        /// </summary>
        public override FennovanLinkCommandArguments ExtractArguments(string link)
        {
            var argument = this.ExtractArgumentString(link);
            if (String.IsNullOrEmpty(argument))
            {
                return null;
            }

            return new FennovanLinkFileAcquisitionCommandArguments(argument);
        }
    }

    public class FennovanLinkFileAcquisitionCommandArguments : FennovanLinkCommandArguments
    {
        private readonly Uri m_target;

        public Uri Uri { get { return m_target; } }

        /// <summary>
        /// This constructor never throws. Text that Uri cannot parse, such as the relative
        /// "books/a.pdf", leaves Uri null and IsValid false.
        /// </summary>
        public FennovanLinkFileAcquisitionCommandArguments(string linkArgument)
        {
            try
            {
                m_target = new Uri(linkArgument);
                this.IsValid = true;
            }
            catch (Exception)
            {
                m_target = null;
                this.IsValid = false;
            }
        }
    }
}
