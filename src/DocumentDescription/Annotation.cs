/*
 * Holds one note, highlight or bookmark tied to a place in a book: start and end bookmark strings,
 * the highlighted excerpt, an optional note text, and a creation date and a note date. An
 * annotation is either made in the reader, stamped with the current UTC time, or rebuilt from an
 * annotation XML element, and GetXElement writes that same element shape back out. Its Index comes
 * from the owning AnnotationFile, and it may hold a Range for its on-screen highlight, which
 * Dispose releases.
 */
using System;
using System.Xml.Linq;
using System.IO;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
	public class Annotation : IDisposable
	{
        public static string RootName
        {
            get { return c_rootName; }
        }
		public DateTime? Date
		{
			get { return m_date; }
		}
		public string Start
		{
			get { return m_start; }
		}
		public string End
		{
			get { return m_end; }
		}
		public string Excerpt
		{
			get { return m_excerpt; }
		}
		public string Content
		{
			get { return m_content; }
		}
		/// <summary>
		/// Derived on each read, with note text checked first: content "x" gives Note whatever the
		/// excerpt is, an empty content with excerpt "abc" gives Highlight, and both empty give
		/// Bookmark.
		/// </summary>
		public AnnotationType Type
		{
			get
			{
				if (!string.IsNullOrEmpty(m_content)) return AnnotationType.Note;
				if (!string.IsNullOrEmpty(m_excerpt)) return AnnotationType.Highlight;
				return AnnotationType.Bookmark;
			}
		}
        /// <summary>
        /// Stays -1 until UpdateIndex draws a number from an AnnotationFile.
        /// </summary>
        public int Index
        {
            get { return m_annotationIndex; }
        }
        public DateTime? ContentDate { get; private set; }
        public Range CurrentRange { get; set; }

        /// <summary>
        /// Leaves the note text and ContentDate null until UpdateContent is called.
        /// </summary>
        public Annotation(string start, string end, string excerpt, Range range)
        {
            m_date = DateTime.Now.ToUniversalTime();
            m_start = start;
            m_end = end;
            m_excerpt = excerpt;
            this.CurrentRange = range;
        }

        /// <summary>
        /// The target element, its fragment and the fragment's start attribute are required, and
        /// each missing one throws InvalidDataException; end, excerpt and note text fall back to
        /// empty strings. The Range and Index are not set here.
        /// </summary>
        public Annotation(XElement element)
        {
            XElement targetElement = element.Element(DocumentXmlNamespaces.AnnotationsNamespace + c_targetName);
            if (targetElement == null)
            {
                throw new InvalidDataException(string.Format("The \"{0}\" element must be present in the \"{1}\" element.", c_targetName, c_rootName));
            }

            XElement fragmentElement = targetElement.Element(DocumentXmlNamespaces.AnnotationsNamespace + c_fragmentName);
            if (fragmentElement == null)
            {
                throw new InvalidDataException(string.Format("The \"{0}\" element must be present in the \"{1}\" element.", c_fragmentName, c_rootName));
            }

            XAttribute startAttribute = fragmentElement.Attribute(c_startName);
            if (startAttribute == null)
            {
                throw new InvalidDataException(string.Format("The \"{0}\" attribute must be present in the \"{1}\" element.", c_startName, c_rootName));
            }
            string start = startAttribute.Value;

            string end = "";
            XAttribute endAttribute = fragmentElement.Attribute(c_endName);
            if (endAttribute != null)
            {
                end = endAttribute.Value;
            }

            string excerpt = "";
            XElement textElement = fragmentElement.Element(DocumentXmlNamespaces.AnnotationsNamespace + c_textName);
            if (textElement != null)
            {
                excerpt = textElement.Value;
            }

            string content = "";
            XElement contentDateElement = null;
            XElement contentElement = element.Element(DocumentXmlNamespaces.AnnotationsNamespace + c_contentName);
            if (contentElement != null)
            {
                contentDateElement = contentElement.Element(DocumentXmlNamespaces.DublinCoreNamespace + c_dateName);
                XElement contentTextElement = contentElement.Element(DocumentXmlNamespaces.AnnotationsNamespace + c_textName);
                if (contentTextElement != null)
                {
                    content = contentTextElement.Value;
                }
            }

            // Both dates are Dublin Core elements, one on the annotation and one inside content;
            // missing, empty or unparseable values become null.
            m_date = ConvertValueToDateTime(element.Element(DocumentXmlNamespaces.DublinCoreNamespace + c_dateName));
            m_start = start;
            m_end = end;
            m_excerpt = excerpt;
            m_content = content;
            ContentDate = ConvertValueToDateTime(contentDateElement);
        }

        /// <summary>
        /// A non-empty text turns Type into Note from here on, and the note date moves to the
        /// current UTC time.
        /// </summary>
        public void UpdateContent(string content)
        {
            m_content = content;
            ContentDate = DateTime.Now.ToUniversalTime();
        }

        /// <summary>
        /// Each call takes a new number from the file's counter, so calling it again replaces the
        /// old Index.
        /// </summary>
        public void UpdateIndex(AnnotationFile annotationFile)
        {
            m_annotationIndex = annotationFile.RequestNextAnnotationIndex();
        }

        /// <summary>
        /// Uses the excerpt when there is one; otherwise builds "Page N", adding " - " and the date
        /// when a date is set.
        /// </summary>
        public string GetName(ViewModelDoc viewModelDoc)
		{
			if (!string.IsNullOrEmpty(Excerpt))
			{
				return Excerpt;
			}
			else
			{
                string name = string.Format("Page {0}", GetHumanReadablePageNumber(viewModelDoc));
                if (Date.HasValue)
                {
                    name += string.Format(" - {0}", Date.ToString());
                }
                return name;
			}
		}

        /// <summary>
        /// Rounds the page value for the start bookmark and adds one, so 2.6 gives "4"; Math.Round
        /// rounds halves to even, so 2.5 gives "3".
        /// </summary>
        public string GetHumanReadablePageNumber(ViewModelDoc viewModelDoc)
        {
            return ((int) Math.Round(viewModelDoc.GetPageNumberFromBookmark(Start)) + 1).ToString();
        }

        /// <summary>
        /// An absent date is written as an empty element, which the XML constructor reads back as
        /// null; a null End is written as an empty attribute.
        /// </summary>
        public XElement GetXElement()
        {
            return new XElement(DocumentXmlNamespaces.AnnotationsNamespace + c_rootName,
                // Annotations use DC:date, not dp:lastModified
                new XElement(DocumentXmlNamespaces.DublinCoreNamespace + c_dateName, Date.HasValue ? Date.Value.ToString() : ""),
                new XElement(DocumentXmlNamespaces.AnnotationsNamespace + c_targetName,
                    new XElement(DocumentXmlNamespaces.AnnotationsNamespace + c_fragmentName,
                        new XAttribute(c_startName, Start),
                        new XAttribute(c_endName, End != null ? End : ""),
                        new XElement(DocumentXmlNamespaces.AnnotationsNamespace + c_textName, Excerpt))),
                new XElement(DocumentXmlNamespaces.AnnotationsNamespace + c_contentName,
                    new XElement(DocumentXmlNamespaces.DublinCoreNamespace + c_dateName, ContentDate.HasValue ? ContentDate.Value.ToString() : ""),
                    new XElement(DocumentXmlNamespaces.AnnotationsNamespace + c_textName, Content)));
        }

        /// <summary>
        /// Returns null in every case where no date can be read, so callers check HasValue rather
        /// than catching exceptions.
        /// </summary>
        private static DateTime? ConvertValueToDateTime(XElement element)
        {
            if (element == null)
            {
                return null;
            }

            string value = element.Value;
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            DateTime date;
            if (!DateTime.TryParse(value, out date))
            {
                return null;
            }

            return date;
        }

		/// <summary>
		/// Only the Range is released; the annotation's other data stays readable.
		/// </summary>
		public void Dispose()
		{
			if (CurrentRange != null)
			{
				CurrentRange.Dispose();
			}
		}

		private const string c_rootName = "annotation";
		private const string c_dateName = "date";
		private const string c_targetName = "target";
		private const string c_fragmentName = "fragment";
		private const string c_contentName = "content";
		private const string c_textName = "text";
		private const string c_startName = "start";
		private const string c_endName = "end";

		private readonly DateTime? m_date;
		private readonly string m_start;
		private readonly string m_end;
		private readonly string m_excerpt;
		private string m_content;
        /// <summary>
        /// -1 marks an annotation that has not been given an index yet.
        /// </summary>
        private int m_annotationIndex = -1;
	}
}
