using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Where a book was last read: the bookmark of the position, its zero-based page number and the
    /// time (UTC) it was saved.
    /// </summary>
    public class DocumentLastRead : DocumentData
    {
        public static string XmlName
        {
            get { return c_xmlName; }
        }

        public string Bookmark
        {
            get { return m_bookmark; }
        }

        /// <summary>
        /// The zero-based page number, as text.
        /// </summary>
        public string LastPageNumber
        {
            get { return m_lastPageNumber; }
        }

        /// <summary>
        /// When the position was saved, in UTC.
        /// </summary>
        public DateTime Date
        {
            get { return m_date; }
        }

        /// <summary>
        /// Records the current position, dated now.
        /// </summary>
        public DocumentLastRead(string bookmark, string lastPageNumber)
        {
            m_bookmark = bookmark;
            m_lastPageNumber = lastPageNumber;
            m_date = DateTime.UtcNow;
        }

        /// <summary>
        /// Reads the position from its element in a content record.
        /// </summary>
        public DocumentLastRead(XNamespace ns, XElement element)
        {
            m_bookmark = GetElement(ns, element, c_bookmarkName).Value;
            m_lastPageNumber = GetElement(ns, element, c_lastPageNumberName).Value;
            m_date = XmlConvert.ToDateTime(GetElement(ns, element, c_dateName).Value, XmlDateTimeSerializationMode.RoundtripKind);
        }

        public override XElement GetXElement(XNamespace ns)
        {
            return new XElement(ns + c_xmlName,
                new XElement(ns + c_bookmarkName, m_bookmark),
                new XElement(ns + c_lastPageNumberName, m_lastPageNumber),
                new XElement(ns + c_dateName, XmlConvert.ToString(m_date, XmlDateTimeSerializationMode.RoundtripKind)));
        }

        private static XElement GetElement(XNamespace ns, XElement element, string name)
        {
            XElement child = element.Element(ns + name);
            if (child == null)
            {
                throw new InvalidDataException(string.Format("The \"{0}\" element must have a \"{1}\" element in it.", c_xmlName, name));
            }
            return child;
        }

        private const string c_xmlName = "lastRead";
        private const string c_bookmarkName = "bookmark";
        private const string c_lastPageNumberName = "lastPageNumber";
        private const string c_dateName = "date";

        private readonly string m_bookmark;
        private readonly string m_lastPageNumber;
        private readonly DateTime m_date;
    }
}
