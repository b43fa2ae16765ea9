using System;
using System.Text;
using System.Xml.Linq;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The Dublin Core metadata of a book (title, author, identifier, publisher), read once from the
    /// native document and kept in the content record.
    /// </summary>
    public class DocumentMetadata : DocumentData
    {
        public static string XmlName
        {
            get { return c_xmlName; }
        }

        public string Title
        {
            get { return m_title; }
        }

        public string Author
        {
            get { return m_author; }
        }

        public string Identifier
        {
            get { return m_identifier; }
        }

        public string Publisher
        {
            get { return m_publisher; }
        }

        /// <summary>
        /// Reads the metadata from the native document; an unknown item is empty.
        /// </summary>
        public DocumentMetadata(IntPtr document)
        {
            m_title = GetNativeMetadata(document, c_titleMetadataName);
            m_author = GetNativeMetadata(document, c_creatorMetadataName);
            m_identifier = GetNativeMetadata(document, c_identifierMetadataName);
            m_publisher = GetNativeMetadata(document, c_publisherMetadataName);
        }

        /// <summary>
        /// Reads the metadata from its element in a content record; a missing item is empty.
        /// </summary>
        public DocumentMetadata(XElement element)
        {
            m_title = GetElementValue(element, c_titleName);
            m_author = GetElementValue(element, c_creatorName);
            m_identifier = GetElementValue(element, c_identifierName);
            m_publisher = GetElementValue(element, c_publisherName);
        }

        public override XElement GetXElement(XNamespace ns)
        {
            XNamespace dc = DocumentXmlNamespaces.DublinCoreNamespace;
            return new XElement(ns + c_xmlName,
                new XElement(dc + c_titleName, m_title),
                new XElement(dc + c_creatorName, m_author),
                new XElement(dc + c_identifierName, m_identifier),
                new XElement(dc + c_publisherName, m_publisher));
        }

        private static string GetNativeMetadata(IntPtr document, string name)
        {
            // Two characters beyond the reported size are reserved, as for the other native strings.
            int size = NativeCommandExecutor.Instance.GetMetadataSize(document, name);
            StringBuilder buffer = new StringBuilder(size + 2);
            NativeCommandExecutor.Instance.GetMetadata(document, name, buffer, buffer.Capacity);
            return buffer.ToString();
        }

        private static string GetElementValue(XElement element, string name)
        {
            XElement child = element.Element(DocumentXmlNamespaces.DublinCoreNamespace + name);
            return child != null ? child.Value : string.Empty;
        }

        private const string c_xmlName = "metadata";
        private const string c_titleName = "title";
        private const string c_creatorName = "creator";
        private const string c_identifierName = "identifier";
        private const string c_publisherName = "publisher";

        private const string c_titleMetadataName = "DC.title";
        private const string c_creatorMetadataName = "DC.creator";
        private const string c_identifierMetadataName = "DC.identifier";
        private const string c_publisherMetadataName = "DC.publisher";

        private readonly string m_title;
        private readonly string m_author;
        private readonly string m_identifier;
        private readonly string m_publisher;
    }
}
