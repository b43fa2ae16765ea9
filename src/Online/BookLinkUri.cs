using System;
using System.Collections.Specialized;
using System.Web;

namespace Fennovan.JalsaVel.Online
{
    public class BookLinkUri : BookLinkData
    {
        public static string UriPrefix { get { return "dalviria://"; } }

        public static bool IsBookLinkUri(string val)
        {
            if (string.IsNullOrEmpty(val))
                return false;

            return val.StartsWith(UriPrefix + "webbook/?", StringComparison.OrdinalIgnoreCase);
        }

        public bool IsValid
        {
            get
            {
                // Whitespace-only values count as missing. custom_destination and cover are not
                // checked, so a link without them is still valid.
                return !string.IsNullOrWhiteSpace(type) &&
                       !string.IsNullOrWhiteSpace(tool_consumer_instance_guid) &&
                       !string.IsNullOrWhiteSpace(base_url) &&
                       !string.IsNullOrWhiteSpace(context_id) &&
                       !string.IsNullOrWhiteSpace(user_id) &&
                       !string.IsNullOrWhiteSpace(lis_person_contact_email_primary) &&
                       !string.IsNullOrWhiteSpace(lis_person_name_family) &&
                       !string.IsNullOrWhiteSpace(lis_person_name_given) &&
                       !string.IsNullOrWhiteSpace(roles) &&
                       !string.IsNullOrWhiteSpace(title) &&
                       !string.IsNullOrWhiteSpace(author) &&
                       !string.IsNullOrWhiteSpace(book_id) &&
                       !string.IsNullOrWhiteSpace(publisher);
            }
        }

        public override string ToString()
        {
            // ParseQueryString("") gives an empty collection whose ToString URL-encodes each pair
            // and joins the pairs with &. For example, a title of "A&B" becomes title=A%26B.
            var col = HttpUtility.ParseQueryString("");

            col["type"] = this.type;
            col["tool_consumer_instance_guid"] = this.tool_consumer_instance_guid;
            col["base_url"] = this.base_url;
            col["context_id"] = this.context_id;
            col["user_id"] = this.user_id;
            col["lis_person_contact_email_primary"] = this.lis_person_contact_email_primary;
            col["lis_person_name_family"] = this.lis_person_name_family;
            col["lis_person_name_given"] = this.lis_person_name_given;
            col["roles"] = this.roles;
            col["custom_destination"] = this.custom_destination;
            col["title"] = this.title;
            col["author"] = this.author;
            col["cover"] = this.cover;
            col["book_id"] = this.book_id;
            col["publisher"] = this.publisher;

            // The result always starts with the prefix that IsBookLinkUri tests for, so output
            // from ToString passes that check and can be given to Parse.
            return string.Format("{0}webbook/?{1}", UriPrefix, col);
        }

        public static BookLinkUri Parse(string uristr)
        {
            Uri uri;
            NameValueCollection query;
            try
            {
                uri = new Uri(uristr, UriKind.Absolute);
                // A string that the Uri constructor accepts but that is not in escaped,
                // well-formed form is rejected here instead of being parsed.
                if (!uri.IsWellFormedOriginalString())
                    return null;

                // uri.Query includes the leading ?, which ParseQueryString skips before splitting
                // the pairs.
                query = HttpUtility.ParseQueryString(uri.Query);

                if (query == null)
                    return null;
            }
            catch (Exception)
            {
                // A relative or malformed string makes the Uri constructor throw, so every failure
                // reaches the caller as null rather than an exception.
                return null;
            }

            // Absent keys give null fields, so callers check IsValid before using the result.
            return new BookLinkUri
            {
                type = query["type"],
                tool_consumer_instance_guid = query["tool_consumer_instance_guid"],
                base_url = query["base_url"],
                context_id = query["context_id"],
                user_id = query["user_id"],
                lis_person_contact_email_primary = query["lis_person_contact_email_primary"],
                lis_person_name_family = query["lis_person_name_family"],
                lis_person_name_given = query["lis_person_name_given"],
                roles = query["roles"],
                custom_destination = query["custom_destination"],
                title = query["title"],
                author = query["author"],
                cover = query["cover"],
                book_id = query["book_id"],
                publisher = query["publisher"]
            };
        }
    }
}
