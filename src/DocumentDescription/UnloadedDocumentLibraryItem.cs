/*
 * Stands in the library for a document that could not be loaded, keeping a small XML record in the
 * extra records folder named after the document's file name plus ".xml". The record holds the load
 * result, which picks the cover image, plus the stored file path, the original file's path and
 * timestamp, and how the document was acquired. An item is either made at load time from the
 * file's details or read back from its record. DeleteFile removes the record and also the stored
 * document file unless DetachFile was called first.
 */
using System;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.DocumentDescription
{
	public class UnloadedDocumentLibraryItem : LibraryItem
	{
		public static string Extension
		{
			get { return c_unloadedDocRecordExtension; }
		}
		public override string Name
		{
			get { return Path.GetFileNameWithoutExtension(m_originalFilename); }
		}
		public override string Author
		{
			get { return string.Empty; }
		}
		public override DateTime AddDate
		{
			get { return m_addDate; }
		}
		public override ImageSource CoverImage
		{
			get
			{
				// Only LockedFile gets the locked cover; every other load result shows the error
				// cover.
				switch (m_docLoadResult)
				{
					case DocLoadResult.LockedFile:
						return s_lockedImage;
					default:
						return s_errorImage;
				}
			}
		}
		public override string OriginalFilename
		{
			get { return m_originalFilename; }
		}
		public override DateTime? OriginalTimestamp
		{
			get { return m_originalTimestamp; }
		}
		public override DateTime? LoanExpirationDate
		{
			get { return null; }
		}
		public AcquisitionMethodType AcquisitionMethod
		{
			get { return m_acquisitionMethod; }
		}
		public override LibraryItemType ItemType
		{
			get { return LibraryItemType.UnloadedDocument; }
		}

		/// <summary>
		/// Both cover images are loaded once and shared by all items.
		/// </summary>
		static UnloadedDocumentLibraryItem()
		{
			s_errorImage = AppSettings.GetBitmapFromAssets("cover_error.png");
			s_lockedImage = AppSettings.GetBitmapFromAssets("cover_locked.png");
		}

        public UnloadedDocumentLibraryItem(Uri uri, FileInfo fileInfo, DocumentTypeCharacteristics characteristics,
                                           DocLoadResult result, AcquisitionMethodType acquisitionMethod)
            : base(characteristics)
        {
            this.m_docLoadResult = result;
            this.m_addDate = DateTime.Now.ToUniversalTime();

            // The stored path comes from the URI, while the original path comes from the FileInfo,
            // so the two can differ.
            this.m_filename = uri.LocalPath;
            this.m_recordFilename = Path.Combine(AppSettings.ExtraRecordsPath, Path.GetFileName(m_filename) + c_unloadedDocRecordExtension);

            this.m_originalFilename = fileInfo.FullName;

            this.m_originalTimestamp = fileInfo.LastWriteTimeUtc;
            this.m_acquisitionMethod = acquisitionMethod;
            this.m_fileWasDetached = false;
        }

		/// <summary>
		/// The name is given without the extension. Elements carry no namespace, and Filename and
		/// AddDate are read without a presence check; the original path and timestamp are optional.
		/// </summary>
		public UnloadedDocumentLibraryItem(string recordFilename)
			: base(recordFilename)
		{
			m_fileWasDetached = false;
			m_recordFilename = recordFilename + c_unloadedDocRecordExtension;

			XElement root = XDocument.Load(m_recordFilename).Root;

			XElement filenameElement = root.Element(c_filenameName);
			m_filename = filenameElement.Value;

			XElement addDateElement = root.Element(c_addDateName);
			m_addDate = XmlConvert.ToDateTime(addDateElement.Value, XmlDateTimeSerializationMode.RoundtripKind);

			XElement originalFilenameElement = root.Element(c_originalFilenameName);
			if (originalFilenameElement != null) { m_originalFilename = originalFilenameElement.Value; }

			XElement originalTimestampElement = root.Element(c_originalTimestampName);
			long originalTimestampInTicks;
			if (originalTimestampElement != null &&
				long.TryParse(originalTimestampElement.Value, out originalTimestampInTicks))
			{
				// Only ticks are stored, so the value comes back with DateTimeKind.Unspecified.
				m_originalTimestamp = new DateTime(originalTimestampInTicks);
			}

			m_docLoadResult = GetEnumElementValue<DocLoadResult>(root, c_loadResultName);
			m_acquisitionMethod = GetEnumElementValue<AcquisitionMethodType>(root, c_acquisitionMethodName);

		}

		/// <summary>
		/// A missing element or a value that is not an integer throws InvalidDataException.
		/// Unboxing the int to T succeeds only when T is an enum whose underlying type is int, and
		/// the number is not checked against the enum's defined values.
		/// </summary>
		private T GetEnumElementValue<T>(XElement rootElement, string fieldName) where T : struct
		{
			XElement element = rootElement.Element(fieldName);
			if (element == null)
			{
				throw new InvalidDataException("The \"" + fieldName + "\" field should be present in the unloaded document record.");
			}
			int value;
			if (!int.TryParse(element.Value, out value))
			{
				throw new InvalidDataException("The \"" + fieldName + "\" field is not a parseable number.");
			}
			return (T)(object)value;
		}

		public override string GetLoanExpirationTime(bool shortForm)
		{
			return string.Empty;
		}

		public Uri CreateUri()
		{
			return new UriBuilder { Scheme = Uri.UriSchemeFile, Host = string.Empty, Path = m_filename}.Uri;
		}

		public FileInfo CreateFileInfo()
		{
			return new FileInfo(m_filename);
		}

		/// <summary>
		/// Must be called before deletion for the stored document file to survive.
		/// </summary>
		public void DetachFile()
		{
			m_fileWasDetached = true;
		}

		/// <summary>
		/// Writes every field on each save; a record loaded without a timestamp is saved without
		/// one.
		/// </summary>
		protected override void SaveFile()
		{
			XName rootName = "UnloadedDocumentRecord";
			// Enums are written as integers, the form GetEnumElementValue parses.
			XElement root = new XElement(rootName,
				new XElement(c_filenameName, m_filename),
				new XElement(c_addDateName, XmlConvert.ToString(m_addDate, XmlDateTimeSerializationMode.RoundtripKind)),
				new XElement(c_loadResultName, (int)m_docLoadResult),
				new XElement(c_originalFilenameName, m_originalFilename),
				m_originalTimestamp.HasValue ? new XElement(c_originalTimestampName, m_originalTimestamp.Value.Ticks.ToString()) : null,
				new XElement(c_acquisitionMethodName, (int)m_acquisitionMethod));

			try
			{
				XmlWriterSettings writerSettings = new XmlWriterSettings();
				writerSettings.Indent = true;

				using (XmlWriter instance = XmlWriter.Create(m_recordFilename, writerSettings))
				{
					root.WriteTo(instance);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The record is removed first and the document file second, and each failure is ignored on
		/// its own.
		/// </summary>
		protected override void DeleteFile()
		{
			try { File.Delete(m_recordFilename); }
			catch (Exception)
			{ }

			if (!m_fileWasDetached)
			{
				try { File.Delete(m_filename); }
				catch (Exception)
				{ }
			}
		}

		private const string c_unloadedDocRecordExtension = ".xml";

		private const string c_filenameName = "Filename";
		private const string c_addDateName = "AddDate";
		private const string c_loadResultName = "LoadResult";
		private const string c_originalFilenameName = "OriginalFilename";
		private const string c_originalTimestampName = "OriginalTimestamp";
		private const string c_acquisitionMethodName = "AcquisitionMethod";

		private static readonly System.Windows.Media.Imaging.BitmapImage s_errorImage;
		private static readonly System.Windows.Media.Imaging.BitmapImage s_lockedImage;

		private readonly string m_filename;
		private readonly string m_recordFilename;
		private readonly DateTime m_addDate;
		private readonly DocLoadResult m_docLoadResult;
		private readonly string m_originalFilename;
		private readonly DateTime? m_originalTimestamp;
		private readonly AcquisitionMethodType m_acquisitionMethod;
		/// <summary>
		/// The only field that changes after construction.
		/// </summary>
		private bool m_fileWasDetached;
	}
}
