using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// What the reader keeps about a book beside its metadata: the page count, the original file,
    /// the password it was opened with, the loan, the reading time and the cloud sync timestamps.
    /// </summary>
    public class DocumentPrivateData : DocumentData
    {
        public static string XmlName
        {
            get { return c_xmlName; }
        }

        public int PageCount
        {
            get { return m_pageCount; }
        }

        public string OriginalFilename
        {
            get { return m_originalFilename; }
        }

        /// <summary>
        /// The last write time (UTC) of the original file, or null if it is not known.
        /// </summary>
        public DateTime? OriginalTimestamp
        {
            get { return m_originalTimestamp; }
        }

        /// <summary>
        /// The password the book was opened with, or null if it needed none.
        /// </summary>
        public DocumentPassword Password
        {
            get { return m_password; }
        }

        /// <summary>
        /// The loan id of the book's licence, empty if the book is not a loan.
        /// </summary>
        public string LoanId
        {
            get { return m_loanId; }
        }

        /// <summary>
        /// When the loan ends (UTC), or null if the book is not a loan.
        /// </summary>
        public DateTime? LoanExpirationDate
        {
            get { return m_loanExpirationDate; }
        }

        /// <summary>
        /// The time spent reading the book, in seconds.
        /// </summary>
        public int TotalTimeSpent
        {
            get { return m_totalTimeSpent; }
            set { m_totalTimeSpent = value; }
        }

        /// <summary>
        /// When the book was first read, in milliseconds after the Unix epoch, or null if never.
        /// </summary>
        public long? FirstReadDate
        {
            get { return m_firstReadDate; }
        }

        /// <summary>
        /// The reading percentage at which the last progress tripwire event was sent.
        /// </summary>
        public int LastTripwirePercentage
        {
            get { return m_lastTripwirePercentage; }
            set { m_lastTripwirePercentage = value; }
        }

        public TimestampQueue TimestampQueue
        {
            get { return m_timestampQueue; }
        }

        /// <summary>
        /// Takes the data of a newly added book from its native document and its file.
        /// </summary>
        public DocumentPrivateData(IntPtr document, FileInfo fileInfo, DocumentPassword password)
        {
            double pageCount = NativeCommandExecutor.Instance.GetPageCount(document);
            m_pageCount = (int)Math.Ceiling(pageCount);
            m_originalFilename = fileInfo.FullName;
            m_originalTimestamp = fileInfo.LastWriteTimeUtc;
            m_password = password;

            // The loan comes from the book's licence; a book without one is not a loan.
            using (PermissionSet permissions = new PermissionSet(document))
            {
                m_loanId = permissions.LoanId ?? string.Empty;
                m_loanExpirationDate = permissions.LoanExpiration;
            }

            m_timestampQueue = new TimestampQueue(null);
        }

        /// <summary>
        /// Reads the data from its element in a content record. Only the page count is required.
        /// </summary>
        public DocumentPrivateData(XElement element)
        {
            XNamespace ns = element.Name.Namespace;

            XElement pageCountElement = element.Element(ns + c_pageCountName);
            if (pageCountElement == null)
            {
                throw new InvalidDataException(string.Format("The \"{0}\" element must have a \"{1}\" element in it.", c_xmlName, c_pageCountName));
            }
            m_pageCount = XmlConvert.ToInt32(pageCountElement.Value);

            m_originalFilename = GetValue(element, c_originalFilenameName);
            m_originalTimestamp = GetDate(element, c_originalTimestampName);
            m_loanId = GetValue(element, c_loanIdName) ?? string.Empty;
            m_loanExpirationDate = GetDate(element, c_loanExpirationName);

            string totalTimeSpent = GetValue(element, c_totalTimeSpentName);
            m_totalTimeSpent = totalTimeSpent != null ? XmlConvert.ToInt32(totalTimeSpent) : 0;
            string firstReadDate = GetValue(element, c_firstReadDateName);
            m_firstReadDate = firstReadDate != null ? XmlConvert.ToInt64(firstReadDate) : (long?)null;
            string lastTripwirePercentage = GetValue(element, c_lastTripwirePercentageName);
            m_lastTripwirePercentage = lastTripwirePercentage != null ? XmlConvert.ToInt32(lastTripwirePercentage) : 0;
            m_timestampQueue = new TimestampQueue(GetValue(element, c_timestampQueueName));

            m_password = ReadPassword(element.Element(ns + c_passwordName));
        }

        /// <summary>
        /// Sets the first read date to now, unless the book was read before.
        /// </summary>
        public void SetFirstReadDate()
        {
            if (!m_firstReadDate.HasValue)
            {
                m_firstReadDate = AppSettings.ConvertDateTimeToUnixTimestamp(DateTime.UtcNow);
            }
        }

        public override XElement GetXElement(XNamespace ns)
        {
            XElement element = new XElement(ns + c_xmlName,
                new XElement(ns + c_pageCountName, XmlConvert.ToString(m_pageCount)));
            if (m_originalFilename != null)
            {
                element.Add(new XElement(ns + c_originalFilenameName, m_originalFilename));
            }
            if (m_originalTimestamp.HasValue)
            {
                element.Add(new XElement(ns + c_originalTimestampName, XmlConvert.ToString(m_originalTimestamp.Value, XmlDateTimeSerializationMode.RoundtripKind)));
            }
            if (!string.IsNullOrEmpty(m_loanId))
            {
                element.Add(new XElement(ns + c_loanIdName, m_loanId));
            }
            if (m_loanExpirationDate.HasValue)
            {
                element.Add(new XElement(ns + c_loanExpirationName, XmlConvert.ToString(m_loanExpirationDate.Value, XmlDateTimeSerializationMode.RoundtripKind)));
            }
            element.Add(new XElement(ns + c_totalTimeSpentName, XmlConvert.ToString(m_totalTimeSpent)));
            if (m_firstReadDate.HasValue)
            {
                element.Add(new XElement(ns + c_firstReadDateName, XmlConvert.ToString(m_firstReadDate.Value)));
            }
            element.Add(new XElement(ns + c_lastTripwirePercentageName, XmlConvert.ToString(m_lastTripwirePercentage)));
            element.Add(new XElement(ns + c_timestampQueueName, m_timestampQueue.ToString()));

            XElement passwordElement = WritePassword(ns, m_password);
            if (passwordElement != null)
            {
                element.Add(passwordElement);
            }
            return element;
        }

        private static string GetValue(XElement element, string name)
        {
            XElement child = element.Element(element.Name.Namespace + name);
            return child != null ? child.Value : null;
        }

        private static DateTime? GetDate(XElement element, string name)
        {
            string value = GetValue(element, name);
            return value != null ? XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind) : (DateTime?)null;
        }

        /// <summary>
        /// The password values are kept encrypted for the current user, as the protected settings are.
        /// </summary>
        private static XElement WritePassword(XNamespace ns, DocumentPassword password)
        {
            DocumentSimplePassword simplePassword = password as DocumentSimplePassword;
            if (simplePassword != null && simplePassword.IsSet)
            {
                return new XElement(ns + c_passwordName,
                    new XAttribute(c_passwordKindAttribute, c_simplePasswordKind),
                    new XElement(ns + c_passwordTextName, Protect(simplePassword.Text)));
            }

            DocumentPassHashCredentials credentials = password as DocumentPassHashCredentials;
            if (credentials != null && credentials.IsSet)
            {
                return new XElement(ns + c_passwordName,
                    new XAttribute(c_passwordKindAttribute, c_passHashKind),
                    new XElement(ns + c_passwordUsernameName, Protect(credentials.Username)),
                    new XElement(ns + c_passwordTextName, Protect(credentials.Password)));
            }

            return null;
        }

        private static DocumentPassword ReadPassword(XElement element)
        {
            if (element == null)
            {
                return null;
            }

            XAttribute kind = element.Attribute(c_passwordKindAttribute);
            string text = Unprotect(GetValue(element, c_passwordTextName));
            if (kind != null && kind.Value == c_passHashKind)
            {
                return new DocumentPassHashCredentials(Unprotect(GetValue(element, c_passwordUsernameName)), text);
            }
            return new DocumentSimplePassword(text);
        }

        private static string Protect(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            return Convert.ToBase64String(ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser));
        }

        private static string Unprotect(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            byte[] bytes = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }

        private const string c_xmlName = "privateData";
        private const string c_pageCountName = "pageCount";
        private const string c_originalFilenameName = "originalFilename";
        private const string c_originalTimestampName = "originalTimestamp";
        private const string c_loanIdName = "loanId";
        private const string c_loanExpirationName = "loanExpiration";
        private const string c_totalTimeSpentName = "totalTimeSpent";
        private const string c_firstReadDateName = "firstReadDate";
        private const string c_lastTripwirePercentageName = "lastTripwirePercentage";
        private const string c_timestampQueueName = "timestampQueue";
        private const string c_passwordName = "password";
        private const string c_passwordKindAttribute = "kind";
        private const string c_simplePasswordKind = "simple";
        private const string c_passHashKind = "passHash";
        private const string c_passwordUsernameName = "username";
        private const string c_passwordTextName = "text";

        private readonly int m_pageCount;
        private readonly string m_originalFilename;
        private readonly DateTime? m_originalTimestamp;
        private readonly DocumentPassword m_password;
        private readonly string m_loanId;
        private readonly DateTime? m_loanExpirationDate;
        private readonly TimestampQueue m_timestampQueue;
        private int m_totalTimeSpent;
        private long? m_firstReadDate;
        private int m_lastTripwirePercentage;
    }
}
