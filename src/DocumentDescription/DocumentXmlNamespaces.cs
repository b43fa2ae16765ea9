using System.Xml.Linq;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Static class holding the XML namespaces used in epub parsing.
    /// </summary>
    public static class DocumentXmlNamespaces
    {
        // XML URLS
        private const string c_xhtmlUrl = "http://www.w3.org/1999/xhtml";
        /// <summary>
        /// These URIs are compared literally with the namespaces in parsed XML, so changing any
        /// character breaks element and attribute lookup.
        /// </summary>
        private const string c_digitalPublishingUrl = "http://ns.adobe.com/digitalpublishing";
        private const string c_digitalEditionsUrl = "http://ns.adobe.com/digitaleditions";
        private const string c_dublinCoreUrl = "http://purl.org/dc/elements/1.1/";
        private const string c_annotationUrl = "http://ns.adobe.com/digitaleditions/annotations";

        // URL prefixes
        private const string c_xhtmlPrefix = "xhtml";
        /// <summary>
        /// Prefixes only name the namespaces in written XML; matching is done by URL.
        /// </summary>
        private const string c_digitalEditionsPrefix = "de";
        private const string c_dublinCorePrefix = "dc";

        // XML namespaces
        private static readonly XNamespace s_dpNamespace;
        private static readonly XNamespace s_dcNamespace;
        private static readonly XNamespace s_deNamespace;
        private static readonly XNamespace s_annotNamespace;

        /// <summary>
        /// URL to the epub xhtml spec.
        /// </summary>
        public static string XhtmlUrl
        {
            get { return c_xhtmlUrl; }
        }

        /// <summary>
        /// XHTML has only a URL and a prefix here, with no XNamespace field.
        /// </summary>
        public static string XhtmlPrefix
        {
            get { return c_xhtmlPrefix; }
        }

        /// <summary>
        /// Namespace of the digital publishing spec.
        /// </summary>
        public static XNamespace DigitalPublishingNamespace
        {
            get { return s_dpNamespace; }
        }


        /// <summary>
        /// Same URI as DigitalPublishingNamespace, for callers that need the plain string. No
        /// prefix is defined for it.
        /// </summary>
        public static string DigitalPublishingUrl
        {
            get { return c_digitalPublishingUrl; }
        }

        /// <summary>
        /// Namespace of the Dublin Core xhtml spec.
        /// </summary>
        public static XNamespace DublinCoreNamespace
        {
            get { return s_dcNamespace; }
        }

        public static string DublinCoreUrl
        {
            get { return c_dublinCoreUrl; }
        }

        public static string DublinCorePrefix
        {
            get { return c_dublinCorePrefix; }
        }

        /// <summary>
        /// Namespace of the digital editions xhtml spec.
        /// </summary>
        public static XNamespace DigitalEditionsNamespace
        {
            get { return s_deNamespace; }
        }

        public static string DigitalEditionsUrl
        {
            get { return c_digitalEditionsUrl; }
        }

        public static string DigitalEditionsPrefix
        {
            get { return c_digitalEditionsPrefix; }
        }

        /// <summary>
        /// Namespace of the annotations xhtml spec.
        /// </summary>
        public static XNamespace AnnotationsNamespace
        {
            get { return s_annotNamespace; }
        }

        public static string AnnotationsUrl
        {
            get { return c_annotationUrl; }
        }

        /// <summary>
        /// Static initializer for the DocumentXmlNamespaces class.
        /// </summary>
        static DocumentXmlNamespaces()
        {
            // XNamespace converts implicitly from string, so each namespace is built once here
            // from its URL constant.
            s_dpNamespace = c_digitalPublishingUrl;
            s_deNamespace = c_digitalEditionsUrl;
            s_dcNamespace = c_dublinCoreUrl;
            s_annotNamespace = c_annotationUrl;
        }
    }
}
