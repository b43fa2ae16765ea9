/*
 * Stores what the reader keeps about one document: the date it was added, its URI, and data pieces
 * for metadata, private data and an optional last-read place. A record is either built from an
 * open native document handle or loaded from its XML file in the content records folder, named
 * after the document's file name plus ".xml". The data pieces sit in an array indexed by the
 * DataPiece enum, and SaveFile writes each piece that is set.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.DocumentDescription
{
	public class ContentRecord : DocumentFile
	{
		public static string Extension
		{
			get { return c_contentRecordExtension; }
		}
		/// <summary>
		/// Returns an empty string, not null, when no metadata piece is present.
		/// </summary>
		public string Title
		{
			get
			{
				DocumentMetadata metadata = m_dataPieces[(int)DataPiece.Metadata]
					as DocumentMetadata;
				if (metadata == null)
				{
					return string.Empty;
				}
				return metadata.Title;
			}
		}
		public DateTime AddDate
		{
			get { return m_addDate; }
		}
		public Uri Uri
		{
			get { return m_uri; }
		}
		public string Filename
		{
			get { return m_uri.LocalPath; }
		}
        public DocumentMetadata Metadata
        {
            get { return m_dataPieces[(int)DataPiece.Metadata] as DocumentMetadata; }
        }
        public DocumentPrivateData PrivateData
        {
            get { return m_dataPieces[(int)DataPiece.PrivateData] as DocumentPrivateData; }
        }
        /// <summary>
        /// LastRead is the only piece that can be replaced after construction; it stays null until
        /// set or loaded.
        /// </summary>
        public DocumentLastRead LastRead
        {
            get
            {
                return m_dataPieces[(int)DataPiece.LastRead] as DocumentLastRead;
            }
            set
            {
                m_dataPieces[(int)DataPiece.LastRead] = value;
            }
        }

		public ContentRecord(nint document, Uri uri, FileInfo fileInfo, DocumentPassword password)
		{
            this.m_addDate = DateTime.Now.ToUniversalTime();
            this.m_uri = uri;
			this.m_filename = Path.Combine(AppSettings.ContentRecordsPath, Path.GetFileName(uri.LocalPath) + c_contentRecordExtension);
            this.m_dataPieces = new DocumentData[(int)DataPiece.NumOfPieces];
            m_dataPieces[(int)DataPiece.Metadata] = new DocumentMetadata(document);
            m_dataPieces[(int)DataPiece.PrivateData] = new DocumentPrivateData(document, fileInfo, password);
		}

		/// <summary>
		/// The name is given without the extension, which is added here. addDate, metadata and
		/// private data are required; lastRead is optional.
		/// </summary>
		public ContentRecord(string filename)
		{
			m_filename = filename + c_contentRecordExtension;
			m_dataPieces = new DocumentData[(int)DataPiece.NumOfPieces];

			XElement root = XDocument.Load(m_filename).Root;

			XElement addDateElement = GetDataElement(root, c_addDateName);
			// RoundtripKind keeps the DateTimeKind written by SaveFile.
			m_addDate = XmlConvert.ToDateTime(addDateElement.Value, XmlDateTimeSerializationMode.RoundtripKind);

			XElement contentElement = GetDataElement(root, c_contentName);
			XAttribute hrefAttribute = contentElement.Attribute(c_hrefAttribute);
			// href wins when both attributes exist. A relative filename is joined to the documents
			// folder, so "books/a.pdf" becomes that folder plus "books/a.pdf", then a file URI.
			if (hrefAttribute != null)
			{
				m_uri = new Uri(hrefAttribute.Value);
			}
			else
			{
				XAttribute filenameAttribute = contentElement.Attribute(c_filenameAttribute);
				if (filenameAttribute == null)
				{
					throw new InvalidDataException(
						"The content element in the Content Record must have either a \"href\" attribute or a \"filename\" attribute");
				}
				string absoluteFilenameString;
				if (System.IO.Path.IsPathRooted(filenameAttribute.Value))
				{
					absoluteFilenameString = filenameAttribute.Value;
				}
				else
				{
					absoluteFilenameString = Path.Combine(AppSettings.DocumentsPath, filenameAttribute.Value);
				}
				m_uri = new UriBuilder
				{
					Scheme = Uri.UriSchemeFile,
					Host = string.Empty,
					Path = absoluteFilenameString
				}.Uri;
			}

			m_dataPieces[(int)DataPiece.Metadata] = new DocumentMetadata(GetDataElement(root, DocumentMetadata.XmlName));
			m_dataPieces[(int)DataPiece.PrivateData] = new DocumentPrivateData(GetDataElement(root, DocumentPrivateData.XmlName));

			XElement lastReadElement = root.Element(DocumentXmlNamespaces.DigitalPublishingNamespace + DocumentLastRead.XmlName);
			if (lastReadElement != null)
			{
				m_dataPieces[(int)DataPiece.LastRead] = new DocumentLastRead(DocumentXmlNamespaces.DigitalPublishingNamespace, lastReadElement);
			}
		}

		/// <summary>
		/// Throws InvalidDataException naming the element when it is absent, which stops
		/// construction.
		/// </summary>
		private XElement GetDataElement(XElement root, string xmlName)
		{
			XElement dataElement = root.Element(DocumentXmlNamespaces.DigitalPublishingNamespace + xmlName);
			if (dataElement == null)
			{
				throw new InvalidDataException(string.Format("A Content Record must have a \"{0}\" element in it.", xmlName));
			}
			return dataElement;
		}

		/// <summary>
		/// The content element always gets an href, so a record read with only a filename attribute
		/// is written back with an href. Null pieces, such as an unset LastRead, are left out.
		/// </summary>
		protected override void SaveFile()
		{
			XElement root = new XElement(DocumentXmlNamespaces.DigitalPublishingNamespace + "contentRecord",
				new XAttribute(XNamespace.Xmlns + DocumentXmlNamespaces.DublinCorePrefix, DocumentXmlNamespaces.DublinCoreUrl),
				new XAttribute(XNamespace.Xmlns + DocumentXmlNamespaces.DigitalEditionsPrefix, DocumentXmlNamespaces.DigitalEditionsUrl),
				new XAttribute("xmlns", DocumentXmlNamespaces.DigitalPublishingUrl));
			root.Add(new XElement(DocumentXmlNamespaces.DigitalPublishingNamespace + c_addDateName, XmlConvert.ToString(AddDate, XmlDateTimeSerializationMode.RoundtripKind)));
			root.Add(new XElement(DocumentXmlNamespaces.DigitalPublishingNamespace + c_contentName, new XAttribute(c_hrefAttribute, m_uri.ToString())));
			foreach (DocumentData pieceOfData in m_dataPieces)
			{
				if (pieceOfData != null)
				{
					root.Add(pieceOfData.GetXElement(DocumentXmlNamespaces.DigitalPublishingNamespace));
				}
			}

			// Write errors are ignored without any message.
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
			}
		}

		protected override void DeleteFile()
		{
			try { File.Delete(m_filename); }
			catch (Exception)
			{ }
		}

		/// <summary>
		/// NumOfPieces sizes the data array, so it must stay the last member.
		/// </summary>
		private enum DataPiece
		{
			Metadata,
			PrivateData,
			LastRead,
			NumOfPieces
		}

		private const string c_contentRecordExtension = ".xml";


		private const string c_addDateName = "addDate";
		private const string c_contentName = "content";
		private const string c_hrefAttribute = "href";
		private const string c_filenameAttribute = "filename";

		private readonly DateTime m_addDate;
		private readonly DocumentData[] m_dataPieces;
		private readonly string m_filename;
		private readonly Uri m_uri;
	}
}
