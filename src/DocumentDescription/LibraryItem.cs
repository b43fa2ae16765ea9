using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Abstract class to provide the interface for capabilities of all LibraryItems
    /// </summary>
    public abstract class LibraryItem : DocumentFile
    {
        #region Fields

        private readonly DocumentTypeCharacteristics m_typeCharacteristics;

        #endregion

        #region Properties

        public abstract LibraryItemType ItemType { get; }

        /// <summary>
        /// name of the item
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// thumbnail image of the item
        /// </summary>
        public abstract ImageSource CoverImage { get; }

        /// <summary>
        /// author of the item
        /// </summary>
        public abstract string Author { get; }

        /// <summary>
        /// date the item was added
        /// </summary>
        public abstract DateTime AddDate { get; }

        /// <summary>
        /// the original filename
        /// </summary>
        public abstract string OriginalFilename { get; }

        /// <summary>
        /// original timestamp, from downloading
        /// </summary>
        public abstract DateTime? OriginalTimestamp { get; }
        
        /// <summary>
        /// date the item is to expire
        /// </summary>
        public abstract DateTime? LoanExpirationDate { get; }

        /// <summary>
        /// the remaining loan time as text
        /// </summary>
        /// <param name="shortForm">true for the short form of the text</param>
        public abstract string GetLoanExpirationTime(bool shortForm);

        public DocumentTypeCharacteristics TypeCharacteristics
        {
            get { return m_typeCharacteristics; }
        }

        #endregion

        #region Constructors

        public LibraryItem(string filename)
        {
            m_typeCharacteristics = DocumentTypeCharacteristics.GetInstance(filename);
        }
        public LibraryItem(DocumentTypeCharacteristics characteristics)
        {
            m_typeCharacteristics = characteristics;
        }

        #endregion

        #region Methods

        /// <summary>
        /// static factory method to creaet the correct subclass based on the
        /// state of the provided DocumentDescription - decrypted or encryptepd
        /// </summary>
        /// <param name="uri">the uri of the document</param>
        /// <returns>the new LibraryItem</returns>
        public static LibraryItem CreateNewInstance(Uri uri, FileInfo fileInfo, AcquisitionMethodType acquisitionMethod)
        {
            IntPtr doc = IntPtr.Zero;

            // The characteristics are resolved from the local path before loading, so the catch
            // block can still use them.
            DocumentTypeCharacteristics characteristics = DocumentTypeCharacteristics.GetInstance(uri.LocalPath);

            try
            {
                DocumentLoader loader = new DocumentLoader(uri.ToString(), characteristics.GetMimeType(), true);
                doc = loader.Load();
                // A zero document pointer means loading did not finish, so the loader's result is
                // kept on an unloaded item for later handling.
                if (doc == IntPtr.Zero)
                {
                    return new UnloadedDocumentLibraryItem(uri, fileInfo, characteristics, loader.Result, acquisitionMethod);
                }

                //if we have a doc then the registration is done and we can create the real item
                return new DocumentLibraryItem(doc, uri, fileInfo, characteristics, loader.Password);
            }
            catch (Exception)
            {
                if (doc != IntPtr.Zero)
                {
                    NativeCommandExecutor.Instance.DisposeDocument(doc);
                }

                //if the doc ptr threw an exception the doc no longer is a good ptr
                return new UnloadedDocumentLibraryItem(uri, fileInfo, characteristics, DocLoadResult.LoadError, acquisitionMethod);
            }
        }

        /// <summary>
        /// Creates a new DocumentListBoxItem that serves this library item.
        /// </summary>
        /// <param name="deleteModeOn">
        /// True if delete mode is on, false if not.
        /// </param>
        /// <returns>
        /// A new DocumentListBoxItem. 
        /// </returns>
        public DocumentListBoxItem CreateListBoxItem(bool deleteModeOn)
        {
            return new DocumentListBoxItem(this, deleteModeOn);
        }
        #endregion
    }
}
