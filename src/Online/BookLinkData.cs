/*
 * Holds the fifteen string fields of one book link as public fields, so XmlSerializer can write
 * and read them, and BookLinkUri can fill them from a URI query or write them to one.
 */
using System.Xml.Serialization;

namespace Fennovan.JalsaVel.Online
{
    /// <summary>
    /// BookLink bookstore data
    /// </summary>
    public class BookLinkData
    {
        public string type;
        public string tool_consumer_instance_guid;
        public string base_url;
        public string context_id;
        public string user_id;
        public string lis_person_contact_email_primary;
        public string lis_person_name_family;
        public string lis_person_name_given;
        public string roles;
        /// <summary>
        /// custom_destination and cover are the only two fields that BookLinkUri.IsValid does not
        /// require.
        /// </summary>
        public string custom_destination;
        public string title;
        public string author;
        public string cover;
        public string book_id;
        public string publisher;
    }
}
