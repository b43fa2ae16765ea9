/*
 * Keeps the annotations of one book in memory and stores them in an XML file under the annotations
 * folder, named after the book's file name with an annotation extension added. Load clears the
 * list and refills it from that file, and each loaded or added annotation draws its Index from a
 * counter held here; DeleteAnnotation finds annotations by that Index. GetAnnotations sorts the
 * shared list in place, so the positions GetAnnotation and GetAnnotationNames see follow the last
 * sort. Saving and deleting the file go through the SaveFile and DeleteFile overrides.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public class AnnotationFile : DocumentFile
    {
        /// <summary>
        /// True when at least one annotation is a Note or a Highlight.
        /// </summary>
        public bool AreThereExportableNotes
        {
            get
            {
                // If there are any annotations with an embedded note
                return m_annotations.Count(a => a.Type != AnnotationType.Bookmark) > 0;
            }
        }

        /// <summary>
        /// Only the file-name part of the book path is used, so "C:\Books\novel.epub" maps to
        /// "novel.epub.annot" in the annotations folder.
        /// </summary>
        public AnnotationFile(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                throw new ArgumentException("Must give a valid book filename to the constructor of AnnotationFile.");
            }

            string annotationsFilename = Path.GetFileName(filename) + c_annotationExtension;
            m_filename = Path.Combine(AppSettings.AnnotationsPath, annotationsFilename);
        }

        public AnnotationFile(Uri uri)
        {
            string annotationsFilename = Path.GetFileName(uri.LocalPath) + c_annotationExtension;
            m_filename = Path.Combine(AppSettings.AnnotationsPath, annotationsFilename);
        }

        /// <summary>
        /// The index is assigned before the annotation joins the list.
        /// </summary>
        public void AddAnnotation(Annotation annotation, Document doc)
		{
			annotation.UpdateIndex(this);
			m_annotations.Add(annotation);
		}

		/// <summary>
		/// Takes an annotation Index, not a list position; a negative or unknown Index returns
		/// without change. The highlight is removed from the document only for non-bookmarks that
		/// hold a Range, and the annotation is disposed after that.
		/// </summary>
		public void DeleteAnnotation(int annotationIndex, Document doc)
		{
			if (annotationIndex < 0)
			{
				return;
			}

			int annotationToDelete = m_annotations.FindIndex(a => a.Index == annotationIndex);
			if (annotationToDelete < 0)
			{
				return;
			}

            Annotation annotation = m_annotations[annotationToDelete];

			m_annotations.RemoveAt(annotationToDelete);

            if (annotation.Type != AnnotationType.Bookmark &&
				annotation.CurrentRange != null)
			{
				doc.RemoveHighlight(annotation.CurrentRange);
			}
            
            annotation.Dispose();
		}

        /// <summary>
        /// Takes a list position, which depends on the order left by the last GetAnnotations call.
        /// </summary>
        public Annotation GetAnnotation(int index)
        {
            return m_annotations[index];
        }

		public Annotation[] GetAnnotations(AnnotationType? type, AnnotationOrder order, ViewModelDoc viewModelDoc)
		{
			// Create the proper comparer for the desired sort order
			IComparer<Annotation> comparer = null;
			// An unknown order throws before the list is sorted, so the stored order is left as it
			// was.
			switch (order)
			{
				case AnnotationOrder.ByLocation:
					comparer = new AnnotationLocationComparer(viewModelDoc);
					break;
				case AnnotationOrder.ByDate:
					comparer = new AnnotationDateComparer();
					break;
				default:
					throw new ArgumentException("An invalid Annotation order was passed to AnnotationFile.GetAnnotations().");
			}

			// Sort the annotation list using the new comparer
			m_annotations.Sort(comparer);

            // Find all annotations that match the desired type
            if (type == null)
            {
                // A null type returns every annotation in the new order.
                return m_annotations.ToArray();
            }
            else
            {
                return m_annotations.Where(a => a.Type == type)
                    .ToArray();
            }
		}

		public string[] GetAnnotationNames(ViewModelDoc viewModelDoc)
		{
			List<string> names = new List<string>();
			m_annotations.ForEach(a => names.Add(a.GetName(viewModelDoc)));
			return names.ToArray();
		}

		/// <summary>
		/// Only annotations with a non-empty End get a Range, so bookmarks, which load with an
		/// empty End, are not highlighted.
		/// </summary>
		public void HighlightAnnotations(Document doc)
		{
			foreach (Annotation annotation in m_annotations)
			{
				if (!string.IsNullOrEmpty(annotation.End))
				{
					Range annotationRange = new Range(doc.GetLocationFromBookmark(annotation.Start),
													  doc.GetLocationFromBookmark(annotation.End));
					annotationRange.HighlightType = HighlightType.Annotation;
					annotation.CurrentRange = annotationRange;
					doc.HighlightRange(annotationRange);
				}
			}
		}

		/// <summary>
		/// Indexes keep counting from where the counter stood, since Load does not reset it.
		/// </summary>
		public void Load()
		{
			// Clear data in anticipation of refresh
			m_annotations.Clear();

			// Nothing to load if annotations file does not exist
			if (!File.Exists(m_filename))
			{
				return;
			}

			// An error reading the whole file, or any single annotation, copies the file aside; a
			// bad annotation is skipped and the rest still load.
			try
			{
				// Load all annotations
				XDocument doc = XDocument.Load(m_filename);
				foreach (XElement element in doc.Root.Elements(DocumentXmlNamespaces.AnnotationsNamespace + Annotation.RootName))
				{
					try
					{
						Annotation annotation = new Annotation(element);
						annotation.UpdateIndex(this);
						m_annotations.Add(annotation);
					}
					catch (Exception)
					{
						// continue
						KeepUnreadableFile();
					}
				}
			}
			catch (Exception)
			{
				KeepUnreadableFile();
			}
		}

		/// <summary>
		/// Copies a file that did not load whole beside it, so the next save does not lose the
		/// notes it holds.
		/// </summary>
		private void KeepUnreadableFile()
		{
			// Overwrite is allowed, so each failure replaces the earlier copy; copy errors are
			// ignored.
			try { File.Copy(m_filename, m_filename + c_unreadableExtension, true); }
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Hands out 0, 1, 2 and so on, one number per call.
		/// </summary>
		public int RequestNextAnnotationIndex()
		{
			return m_nextAnnotationIndex++;
		}

		/// <summary>
		/// Writes the root with its namespace declarations and empty publication fields, then every
		/// annotation in the list's current order.
		/// </summary>
		protected override void SaveFile()
		{
			XElement root = new XElement(DocumentXmlNamespaces.AnnotationsNamespace + "annotationSet",
				new XAttribute(XNamespace.Xmlns + DocumentXmlNamespaces.XhtmlPrefix, DocumentXmlNamespaces.XhtmlUrl),
				new XAttribute(XNamespace.Xmlns + DocumentXmlNamespaces.DublinCorePrefix, DocumentXmlNamespaces.DublinCoreUrl),
				new XAttribute("xmlns", DocumentXmlNamespaces.AnnotationsUrl),
				new XElement(DocumentXmlNamespaces.AnnotationsNamespace + "publication",
					new XElement(DocumentXmlNamespaces.DublinCoreNamespace + "title", ""),
					new XElement(DocumentXmlNamespaces.DublinCoreNamespace + "creator", ""),
					new XElement(DocumentXmlNamespaces.DublinCoreNamespace + "publisher", ""),
					new XElement(DocumentXmlNamespaces.DublinCoreNamespace + "identifier", "")));
            m_annotations.ForEach(a => root.Add(a.GetXElement()));

			try
			{
				XmlWriterSettings writerSettings = new XmlWriterSettings();
				writerSettings.Indent = true;
				using (XmlWriter instance = XmlWriter.Create(m_filename, writerSettings))
				{
					root.WriteTo(instance);
				}
			}
			catch (Exception)
			{
				// A write failure is reported to the user instead of thrown.
				ErrorHandler.Instance.ShowAppErrorMessage(ErrorCode.FailureToSaveAnnotations);
			}
		}

		protected override void DeleteFile()
		{
			try { File.Delete(m_filename); }
			catch (Exception)
			{ }
		}

		private const string c_annotationExtension = ".annot";
		private const string c_unreadableExtension = ".bak";

        private readonly string m_filename;
		private List<Annotation> m_annotations = new List<Annotation>();
		private int m_nextAnnotationIndex = 0;
	}
}
