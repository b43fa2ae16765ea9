using System;
using System.IO;
using System.Linq;
using System.Windows.Media;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Library entry for a book that opens: its content record, its annotations and its cover.
    /// </summary>
    public class DocumentLibraryItem : LibraryItem
    {
        public ContentRecord ContentRecord
        {
            get { return m_contentRecord; }
        }

        public AnnotationFile AnnotationFile
        {
            get { return m_annotationFile; }
        }

        /// <summary>
        /// The path of the book file.
        /// </summary>
        public string Filename
        {
            get { return m_contentRecord.Filename; }
        }

        public override LibraryItemType ItemType
        {
            get { return LibraryItemType.Document; }
        }

        /// <summary>
        /// The title, or the file name for a book without one.
        /// </summary>
        public override string Name
        {
            get
            {
                string title = m_contentRecord.Title;
                return string.IsNullOrEmpty(title) ? Path.GetFileNameWithoutExtension(Filename) : title;
            }
        }

        public override ImageSource CoverImage
        {
            get { return m_cover.Image; }
        }

        public override string Author
        {
            get { return m_contentRecord.Metadata.Author; }
        }

        public override DateTime AddDate
        {
            get { return m_contentRecord.AddDate; }
        }

        public override string OriginalFilename
        {
            get { return m_contentRecord.PrivateData.OriginalFilename; }
        }

        public override DateTime? OriginalTimestamp
        {
            get { return m_contentRecord.PrivateData.OriginalTimestamp; }
        }

        /// <summary>
        /// The end of the loan in local time, as the callers compare it with DateTime.Now; null if
        /// the book is not a loan.
        /// </summary>
        public override DateTime? LoanExpirationDate
        {
            get
            {
                DateTime? expiration = m_contentRecord.PrivateData.LoanExpirationDate;
                return expiration.HasValue ? expiration.Value.ToLocalTime() : (DateTime?)null;
            }
        }

        /// <summary>
        /// Loads a book from its content record.
        /// </summary>
        /// <param name="recordFilename">The record path without its ".xml" extension.</param>
        public DocumentLibraryItem(string recordFilename)
            : base(recordFilename)
        {
            m_contentRecord = new ContentRecord(recordFilename);
            m_annotationFile = new AnnotationFile(m_contentRecord.Uri);
            m_cover = TypeCharacteristics.CreateDocumentCover(m_contentRecord.Filename);
        }

        /// <summary>
        /// Makes the record and cover of a newly opened book. The document stays the caller's.
        /// </summary>
        public DocumentLibraryItem(IntPtr document, Uri uri, FileInfo fileInfo, DocumentTypeCharacteristics characteristics, DocumentPassword password)
            : base(characteristics)
        {
            m_contentRecord = new ContentRecord(document, uri, fileInfo, password);
            m_annotationFile = new AnnotationFile(uri);
            m_cover = characteristics.CreateDocumentCover(document, uri);
        }

        /// <summary>
        /// The remaining loan time: with shortForm false only the number of days left, with
        /// shortForm true the text for the loan panel. Empty if the book is not a loan.
        /// </summary>
        public override string GetLoanExpirationTime(bool shortForm)
        {
            DateTime? expiration = LoanExpirationDate;
            if (!expiration.HasValue)
            {
                return string.Empty;
            }

            // A part of a day counts as a day; an ended loan has 0 days left.
            int daysLeft = Math.Max(0, (int)Math.Ceiling((expiration.Value - DateTime.Now).TotalDays));
            if (!shortForm)
            {
                return daysLeft.ToString();
            }
            if (expiration.Value < DateTime.Now)
            {
                return App.GetString("ExpiredLoanText");
            }
            return string.Format(App.GetString("LoanDaysLeftMask"), daysLeft);
        }

        /// <summary>
        /// Writes the notes (highlights and notes, not bookmarks) to a text file, in the given
        /// order. Each excerpt written uses up one Excerpt permission.
        /// </summary>
        /// <param name="permissions">The permissions of the book (null for no limits).</param>
        public void ExportAnnotationFile(string filename, AnnotationOrder order, ViewModelDoc viewModelDoc, PermissionSet permissions)
        {
            AnnotationTextFileData[] annotationData = m_annotationFile.GetAnnotations(null, order, viewModelDoc)
                .Where(a => a.Type != AnnotationType.Bookmark)
                .Select(a => new AnnotationTextFileData(a, viewModelDoc))
                .ToArray();
            AnnotationTextFileData.GenerateAnnotationTextFile(filename, this, annotationData, permissions);
        }

        protected override void SaveFile()
        {
            m_contentRecord.Save();
        }

        /// <summary>
        /// Deletes the record, the annotations, the cover and the book file.
        /// </summary>
        protected override void DeleteFile()
        {
            m_contentRecord.Delete();
            m_annotationFile.Delete();
            m_cover.Delete();

            try { File.Delete(Filename); }
            catch (Exception)
            { }
        }

        private readonly ContentRecord m_contentRecord;
        private readonly AnnotationFile m_annotationFile;
        private readonly DocumentCover m_cover;
    }
}
