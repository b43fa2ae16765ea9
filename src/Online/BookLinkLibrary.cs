using System;
using System.Collections.Generic;
using System.IO;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Misc;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Online
{
	/// <summary>
	/// Represents the Library of registered BookLinks
	/// </summary>
	public class BookLinkLibrary
	{
		public const string BookLinkRecordFileExt = ".xml";
		
		public BookLinkLibrary()
		{
		}

		/// <summary>
		/// Creates new Fennovan.JalsaVel.Online.BookLinkRecord or returns already existing one if found (if the BookLink is already added to library).
		/// cover photo is also downloaded to the AppSettings.CoversPath using the unique id as file name (plus the image extension).
		/// </summary>
		/// <param name="bookLinkData"></param>
		/// <returns></returns>
	    public BookLinkRecord AddBookLink(BookLinkData bookLinkData)
	    {
			Util.IfNullThrow(bookLinkData);
            // A book id already on disk returns the stored record unchanged; the new data and
            // cover are ignored.
            if (BookLinkExists(bookLinkData.book_id))
                return GetBookLink(bookLinkData.book_id);

		    // The cover is downloaded before the record is saved, so if saving fails a cover file
		    // may stay behind with no record.
		    string coverFileName = DownloadCoverPhoto(bookLinkData);

		    var record = new BookLinkRecord();
			record.Data = bookLinkData;
		    record.CoverPhotoFileName = coverFileName;
		    record.DateAdded = DateTime.Now;

		    // Null means the id is blank or resolves outside the records folder.
		    string filePath = GetBookLinkRecordFilePath(bookLinkData.book_id);
		    if (string.IsNullOrEmpty(filePath))
		        return null;	//	Could not get file name for serialization
               
		    if (!XmlSerializationUtil<BookLinkRecord>.Serialize(record, filePath))
		        return null;	//	Failed to save it to a file

		    return record;
	    }

        /// <summary>
        /// Updates the record information
        /// </summary>
        /// <param name="bookLinkRecord"></param>
	    public bool UpdateBookLink(BookLinkRecord bookLinkRecord)
        {
			Util.IfNullThrow(bookLinkRecord);

            // Only records already on disk are updated; this never creates a new one.
            if (!BookLinkExists(bookLinkRecord.Data.book_id))
                return false;

            var filePath = GetBookLinkRecordFilePath(bookLinkRecord.Data.book_id);
            if (string.IsNullOrEmpty(filePath))
                return false; //	Could not get file name for serialization

            if (!XmlSerializationUtil<BookLinkRecord>.Serialize(bookLinkRecord, filePath))
                return false; //	Failed to save it to a file

	        return true;
        }

	    private string DownloadCoverPhoto(BookLinkData bookLinkData)
	    {
			Util.IfNullThrow(bookLinkData);

		    if (string.IsNullOrEmpty(bookLinkData.cover))
		        return null;

	        try
	        {
                // The extension is taken after the last dot of the whole cover string, so a URL
                // ending in "cover.jpg" gives "jpg", while one ending in "img.jpg?x=1" gives
                // "jpg?x=1" and is rejected below.
                string ext = bookLinkData.cover.AfterLast('.');
                if (string.IsNullOrEmpty(ext))
                    return null;

                ext = ext.ToLowerInvariant();
                if (ext != "png" && ext != "jpg" && ext != "bmp" && ext != "gif")
                    return null; //  Image file name must have valid extension !

                string fileName = bookLinkData.book_id + '.' + ext;
                string filePath = Path.Combine(AppSettings.CoversPath, fileName);
                // book_id comes from the link data, so an id holding ".." or separators could
                // otherwise place the cover outside the covers folder.
                if (!IsInsideFolder(AppSettings.CoversPath, filePath))
                    return null; //  Cover file must stay in the covers folder

                using (var wc = new System.Net.WebClient())
                {
                    wc.DownloadFile(bookLinkData.cover, filePath);
                }
                return fileName;
            }
	        catch (Exception)
	        {
	            return null;
	        }
	    }

        /// <summary>
        /// Gets complete file path (local path)
        /// </summary>
        /// <param name="bookId"></param>
        /// <returns>Will return null if the unique id is not valid</returns>
	    public string GetBookLinkRecordFilePath(string bookId)
	    {
	        // Blank ids map to null, and BookLinkExists then reports false because
	        // File.Exists(null) is false.
	        if (string.IsNullOrWhiteSpace(bookId))
	            return null;

            string filePath = Path.Combine(AppSettings.BookLinkRecordsPath, bookId + BookLinkRecordFileExt);
            if (!IsInsideFolder(AppSettings.BookLinkRecordsPath, filePath))
                return null;

            return filePath;
	    }

	    /// <summary>
	    /// Both paths are resolved to absolute form and the base gets a trailing separator, so a
	    /// sibling such as "Covers2" does not pass as inside "Covers" and ".." segments in an id
	    /// are caught after resolution. The comparison ignores case, matching Windows file names.
	    /// </summary>
	    private static bool IsInsideFolder(string folder, string path)
	    {
	        string baseFull = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
	        if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
	            baseFull += Path.DirectorySeparatorChar;

	        string full = Path.GetFullPath(path);
	        return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
	    }

        /// <summary>
        /// Verifies if the BookLink is already registered
        /// </summary>
        /// <param name="bookId"></param>
        /// <returns>True if the BookLink is already registered</returns>
        public bool BookLinkExists(string bookId)
        {
            // File.Exists does not throw on bad paths, so this catch only guards path building.
            try
            {
                return File.Exists(GetBookLinkRecordFilePath(bookId));
            }
            catch
            {
                return false;
            }
        }

	    public bool DeleteBookLink(BookLinkRecord bookLinkRecord)
	    {
			Util.IfNullThrow(bookLinkRecord.Data);
			
	        try
	        {
                string filePath = GetBookLinkRecordFilePath(bookLinkRecord.Data.book_id);
                // A record already gone counts as deleted, and its cover is left as is.
                if (!File.Exists(filePath))
                    return true; // Cannot delete - does not exist

                // The record is deleted before the cover, so a failing cover delete returns false
                // with the record already removed.
                File.Delete(filePath);
	            string coverPhotoFilePath = bookLinkRecord.CoverPhotoFilePath;
                if (!string.IsNullOrWhiteSpace(coverPhotoFilePath) && File.Exists(coverPhotoFilePath))
                    File.Delete(coverPhotoFilePath);
	        }
	        catch
	        {
	            return false; // Some error occurred
	        }
	        return true;
	    }

        /// <summary>
        /// Gets the registered BookLinkInfo based on bookId. 
        /// Will return null (but not throw) if requested BookLink is not registered.
        /// </summary>
        /// <param name="bookId"></param>
        /// <returns></returns>
        public BookLinkRecord GetBookLink(string bookId)
        {
            Util.IfNullThrow(bookId);

			try
			{
                string filePath = GetBookLinkRecordFilePath(bookId);
		        if (!File.Exists(filePath))
		            return null;

		        return XmlSerializationUtil<BookLinkRecord>.Deserialize(filePath);
		    }
		    catch
		    {
		        return null;
		    }
        }

        public List<LibraryItem> GetBookLinks()
        {
            var results = new List<LibraryItem>();

            // The pattern is fixed to "*.xml" and must match BookLinkRecordFileExt.
            string[] recordFiles = Directory.GetFiles(AppSettings.BookLinkRecordsPath, "*.xml");
            foreach (string file in recordFiles)
            {
                // Unreadable files are skipped so one bad record does not hide the rest of the
                // library.
                try
                {
                    BookLinkRecord record = XmlSerializationUtil<BookLinkRecord>.Deserialize(file);
                    if (record != null)
                        results.Add(new BookLinkLibraryItem(record));
                }
                catch (Exception)
                {
                    // Cannot load booklink
                }
            }
            return results;
        }
	}
}
