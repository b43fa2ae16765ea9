/*
 * Presents a stored BookLinkRecord as a library entry: name, author and add date come from the
 * record, loan, filename and timestamp values are null, and the cover is read from the record's
 * cover file or replaced by a shared error image. Deleting the entry removes the record and its
 * cover through BookLinkLibrary; saving does nothing.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Misc;
using LibraryItem = Fennovan.JalsaVel.DocumentDescription.LibraryItem;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Online
{
	/// <summary>
	/// Enables integration of BookLinks into Library
	/// (rendering LibraryItem as cover with icon and title)
	/// </summary>
    public class BookLinkLibraryItem : LibraryItem
    {
        private readonly BookLinkRecord m_record;
        /// <summary>
        /// Loaded once by the static constructor and shared by every instance.
        /// </summary>
        private static readonly BitmapImage s_errorImage;

	    static BookLinkLibraryItem()
	    {
            s_errorImage = AppSettings.GetBitmapFromAssets("cover_error.png");
	    }

        public BookLinkLibraryItem(BookLinkRecord record)
            : base(new BookLinkDocumentProperties())
        {
			// Runs after the base constructor, so a null record throws only once base construction
			// is done.
			Util.IfNullThrow(record);
            m_record = record;
        }

        public BookLinkRecord Record 
        { 
            get { return m_record; }
        }

        public override DateTime AddDate
        {
            get { return m_record.DateAdded; }
        }

        public override String Author
        {
            get { return m_record.Data.author; }
        }

        public override ImageSource CoverImage
        {
            get
            {
                if (string.IsNullOrEmpty(m_record.CoverPhotoFilePath))
                    return s_errorImage;

                // A new bitmap is built on each read; OnLoad decodes the whole file at EndInit so
                // no file handle stays open and the cover can later be deleted.
                var source = new BitmapImage();

                source.BeginInit();
                source.UriSource = new Uri(m_record.CoverPhotoFilePath);
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.EndInit();

                return source;
            }
        }

        public override DateTime? LoanExpirationDate
        {
            get { return null; }
        }

        public override LibraryItemType ItemType
        {
            get { return LibraryItemType.BookLink; }
        }

        public override String Name
        {
            get { return m_record.Data.title; }
        }

        public override string OriginalFilename
        {
            get { return null; }
        }

        public override DateTime? OriginalTimestamp
        {
            get { return null; }
        }

        public override string GetLoanExpirationTime(bool shortForm)
        {
            return null;
        }

        protected override void DeleteFile()
        {
			// BookLinkLibrary has no instance state, so a fresh instance works the same as a
			// shared one.
			new BookLinkLibrary().DeleteBookLink(m_record);
        }

        protected override void SaveFile()
        {
        }
	}
}
