using System.IO;
using System.Linq;
using System.Windows.Navigation;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// A factory class that creates the correct subclass from a string that is the filename.
    /// One should never call OriginalFileFactory.CreateInstance() unless they know the extension
    /// of the file is the correct extension for the instance it returns.  It is preferrable
    /// to call CreateOriginalDocument which takes care of this.
    /// </summary>
    public abstract class OriginalFileFactory
    {
        protected abstract OriginalFileType[] OriginalFileTypes { get; }

        public abstract OriginalFile CreateInstance(string filename, LibraryViewModel viewModel,
                                                    bool isTemporaryFile, bool isInternalDownload);

        public bool MatchExtension(string filename)
        {
            return OriginalFileTypes.Any(t => t.MatchExtension(filename));
        }

        public bool MatchMimeType(string contentType)
        {
            return OriginalFileTypes.Any(t => t.MatchMimeType(contentType));
        }

        /// <summary>
        /// By default the filename is left unchanged; subclasses may append an extension that
        /// matches the content type.
        /// </summary>
        public virtual string AddExtension(string filename, string contentType)
        {
            return filename;
        }
    }

    /// <summary>
    /// A structure to hold information about a file type tied to the original file factory
    /// </summary>
    public class OriginalFileType
    {
        #region Fields

        private readonly string m_extension;
        private readonly string m_mimeType;

        #endregion

        #region Constructors

        public OriginalFileType(string extension, string mimeType)
        {
            m_extension = extension;
            m_mimeType = mimeType;
        }

        #endregion

        #region Methods

        public bool MatchExtension(string filename)
        {
            // Matching is an ordinal, case-insensitive suffix test on the whole filename.
            return filename.EndsWith(m_extension, System.StringComparison.OrdinalIgnoreCase);
        }

        public bool MatchMimeType(string contentType)
        {
            // StartsWith is used so that content types with parameters, such as a charset suffix,
            // still match.
            return contentType.StartsWith(m_mimeType, System.StringComparison.OrdinalIgnoreCase);
        }

        public string AddExtension(string filename)
        {
            return filename + m_extension;
        }

        #endregion
    }

    /// <summary>
    /// Represtnes the original, unconsumed file.
    /// </summary>
    public abstract class OriginalFile
    {
        #region Fields

        private static readonly OriginalFileFactory[] s_originalFileFactories;
        private readonly LibraryViewModel m_viewModel;
        private readonly FileInfo m_fileInfo;
        private readonly bool m_isTemporaryFile;
        private readonly bool m_isInternalDownload;

        #endregion

        #region Constructors

        /// <summary>
        /// Static constructor initializes the static array.
        /// </summary>
        static OriginalFile()
        {
            // Factories are tried in this order by CreateOriginalFile, and the first match wins.
            s_originalFileFactories = new OriginalFileFactory[]
                                          {
                                              new DocumentOriginalFileFactory(),
                                              new AcsmOriginalFileFactory()
                                          };
        }

        /// <summary>
        /// Base Constructor.
        /// </summary>
        /// <param name="filename">The filename of the original file.</param>
        /// <param name="viewModel">An instance of a LibraryViewModel that can be used to execute library operations.</param>
        /// <param name="isTemporaryFile">true if the file is temporary.  If true, the file is deleted indirectly.</param>
        /// <param name="isInternalDownload">true if the file is an internal download.  If true, we don't report MyDocuments to the website.</param>
        protected OriginalFile(string filename, LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
        {
            m_viewModel = viewModel;
            m_fileInfo = new FileInfo(filename);
            m_isTemporaryFile = isTemporaryFile;

            m_isInternalDownload = isInternalDownload;
        }
        #endregion

        #region Properties

        /// <summary>
        /// The LibraryViewModel used for this document.
        /// </summary>
        protected LibraryViewModel ViewModel
        {
            get { return m_viewModel; }
        }

        /// <summary>
        /// The FileInfo for this OriginalFile.
        /// </summary>
        protected FileInfo FileInfo
        {
            get { return m_fileInfo; }
        }

        /// <summary>
        /// The filename of the original File.
        /// </summary>
        public string Filename
        {
            get { return m_fileInfo.FullName; }
        }

        /// <summary>
        /// Returns true if the file is a temporary file to be deleted after processing.  False otherwise.
        /// </summary>
        protected bool IsTemporaryFile
        {
            get { return m_isTemporaryFile; }
        }

        protected bool IsInternalDownload
        {
            get { return m_isInternalDownload; }
        }

        #endregion

        #region Methods

        #region Abstract Methods

        /// <summary>
        /// For documents, this simply copies the document to the library.  For ACS, this initiates the fulfillment process
        /// using the content of the original file.
        /// </summary>
        /// <returns>true if the file was added to the library, false otherwise.</returns>
        public abstract bool AddOriginalFile();

        /// <summary>
        /// For documents, this simply adds the document to the library and opens it.  For ACSM, this opens the acsm
        /// with whatever utility is associated with it, allowing it to launch Reader.
        /// </summary>
        public abstract void OpenOriginalFile();

        #endregion

        /// <summary>
        ///  Simple factory method to create the correct OriginalFile instance based on given filename.
        /// </summary>
        /// <param name="filename">The filename of the original file.</param>
        /// <param name="viewModel">An instance of an library viewmodel that this file is associated with.</param>
        /// <param name="isTemporaryFile">true if the file is a temporary file, false otherwise.</param>
        /// <param name="isInternalDownload">true if the file is an internal download, false otherwise.</param>
        /// <returns>An OriginalFile instance if the type supported by this class, null otherwise.</returns>
        public static OriginalFile CreateOriginalFile(string filename, LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
        {
            // Returns null when no factory recognizes the extension.
            foreach (OriginalFileFactory factory in s_originalFileFactories)
            {
                if (factory.MatchExtension(filename))
                    return factory.CreateInstance(filename, viewModel, isTemporaryFile, isInternalDownload);
            }

            return null;
        }

        /// <summary>
        /// Gets a callback if one is available.
        /// </summary>
        /// <param name="callback">Call back to get</param>
        public virtual void SetAddFileCallback(IAddFileCallback callback)
        {
        }

        /// <summary>
        /// Utility method to add the file into the library and also open it once added.
        /// </summary>
        /// <param name="itemToOpen">The LibraryItem to Open</param>
        protected void OpenFile(LibraryItem itemToOpen)
        {
            // Nothing happens when the item is not already in the library.
            var documentLibraryItem = m_viewModel.GetDocumentLibraryItem(itemToOpen);
            // If the item is already in the library, open it.
            if (documentLibraryItem != null)
            {
                // The view switches only if the document page has accepted the item.
                if (App.Instance.DocumentPage.OpenLibraryItem(documentLibraryItem))
                {
                    m_viewModel.NowReadingItem = documentLibraryItem;
                    (App.Instance.MainWindow as NavigationWindow).NavigationService.Navigate(App.Instance.DocumentPage);
                }
            }
        }

        /// <summary>
        /// Uses factory methods instead to create the OriginalFile instance
        /// </summary>
        /// <param name="uri">The uri of the original file</param>
        /// <param name="viewModel">An instance of an library viewmodel that this file is associated with.</param>
        /// <param name="isInternalDownload">true if the file is an internal download, false otherwise.</param>
        /// <returns>An OriginalFile instance if the type supported by this class, null otherwise.</returns>
        public static OriginalFile CreateOriginalFile(System.Uri uri, LibraryViewModel viewModel, bool isInternalDownload)
        {
            // This overload always marks the file as temporary and maps it to the temporary folder
            // using only the URI's last segment.
            return CreateOriginalFile(Path.Combine(Settings.AppSettings.TemporaryPath, Path.GetFileName(uri.LocalPath)),
                                      viewModel, true,isInternalDownload);
        }

        /// <summary>
        /// Uses the mime type from downloading a file from the server
        /// </summary>
        /// <param name="uri">Location</param>
        /// <param name="contentType">Mime type</param>
        /// <param name="viewModel">An instance of an library viewmodel that this file is associated with.</param>
        /// <param name="isInternalDownload">true if the file is an internal download, false otherwise.</param>
        /// <returns>An OriginalFile instance if the type supported by this class, null otherwise.</returns>
        public static OriginalFile CreateOriginalFile(System.Uri uri, string contentType, LibraryViewModel viewModel, bool isInternalDownload)
        {
            // Two URIs with the same file name map to the same temporary path.
            string filename = Path.Combine(Settings.AppSettings.TemporaryPath, Path.GetFileName(uri.LocalPath));

            foreach (OriginalFileFactory factory in s_originalFileFactories)
            {
                if (factory.MatchMimeType(contentType))
                {
                    // The factory may append an extension so that later extension-based matching
                    // recognizes the file.
                    filename = factory.AddExtension(filename, contentType);
                    return factory.CreateInstance(filename, viewModel, true, isInternalDownload);
                }
            }

            return null;
        }

        #endregion
    }
}
