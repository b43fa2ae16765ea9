/*
 * Stores one saved book link for XML serialization: its link data, record version, dates added and
 * last read, and a cover image file name resolved under the covers folder.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Online
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read a BookLinkUri held in Data, even though Data is
    /// declared as BookLinkData.
    /// </summary>
    [XmlInclude(typeof(BookLinkUri))]
    public class BookLinkRecord
    {
        public const int CurrentVersion = 1;

        public int Version = CurrentVersion;
        /// <summary>
        /// DateTime.MinValue marks a date that has not been set yet.
        /// </summary>
        public DateTime DateAdded = DateTime.MinValue;
        public DateTime LastRead = DateTime.MinValue;
        public BookLinkData Data;
        public string CoverPhotoFileName;

        public string CoverPhotoFilePath
        {
            get
            {
                // A record with no cover file name gives null rather than the bare covers folder.
                if (string.IsNullOrEmpty(CoverPhotoFileName)) return null;
                return Path.Combine(AppSettings.CoversPath, CoverPhotoFileName);
            }
        }

        public const string Extension = ".xml";
    }
}
