/*
 * Keeps the library shown on the library page: a sorted list built from content records on disk,
 * placeholder records for documents not yet loaded, and online book links, plus the "now reading"
 * book and its progress text. Page commands run the add, delete, info and ACSM import flows;
 * adding copies the file into the documents folder, builds and saves an item, and logs an
 * analytics event. Each change to the list is followed by change notifications for Items and
 * Thumbnails so bound views rebuild. The last-document name in persistent settings decides which
 * loaded record becomes the now-reading item.
 */
namespace Fennovan.JalsaVel.ViewModels {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Media;
    using Microsoft.Win32;
    
    using Fennovan.JalsaVel.DocumentDescription;
    using Fennovan.JalsaVel.Interop;
    using Fennovan.JalsaVel.Pages;
    using Fennovan.JalsaVel.Reader;
    using Fennovan.JalsaVel.Settings;
    using Fennovan.JalsaVel.SyncAndAnalytics;
    
    public class LibraryViewModel : ViewModelBase
    {
        /// <summary>
        /// Appended before the extension until the name is free, e.g. book.pdf, then book_c.pdf,
        /// then book_c_c.pdf.
        /// </summary>
        private const string c_repeatedNameSuffix = "_c";
        
        private readonly ICommand m_addBookCommand;
        
        private readonly ICommand m_deleteBookCommand;
        
        private readonly ICommand m_showItemInfoCommand;
        
        private readonly ICommand m_openAcsmFileCommand;
        
        /// <summary>
        /// The single comparer used by every sort; SwitchOrder changes its Order, which then also
        /// governs later sorts in RefreshItems and AddBookToCollection.
        /// </summary>
        private readonly LibraryItemComparer m_documentLibraryItemComparer;
        
        /// <summary>
        /// Taken from the application at construction, so the library page must already exist when
        /// this view model is built.
        /// </summary>
        private readonly ILibraryPage m_libraryPage;
        
        /// <summary>
        /// Its order is the display order; Items, Thumbnails and GetLibraryItem all index this same
        /// list, so their positions agree.
        /// </summary>
        private List<LibraryItem> m_items;

        private DocumentLibraryItem m_nowReadingItem;

        /// <summary>
        /// Passed to each thumbnail as it is created, so toggling it only takes effect once
        /// Thumbnails is read again.
        /// </summary>
        private bool m_deleteModeOn;
        
        public ICommand AddBookCommand
        {
            get
            {
                return m_addBookCommand;
            }
        }
        
        public ICommand DeleteBookCommand
        {
            get
            {
                return m_deleteBookCommand;
            }
        }
        
        public ICommand ShowItemInfoCommand
        {
            get
            {
                return m_showItemInfoCommand;
            }
        }
        
        public ICommand OpenAcsmFileCommand
        {
            get
            {
                return m_openAcsmFileCommand;
            }
        }
        
        /// <summary>
        /// Names in current sort order, one per item, at the same positions as Thumbnails.
        /// </summary>
        public string[] Items
        {
            get
            {
                return m_items.Select(i => i.Name).ToArray();
            }
        }

        public bool IsThereNowReadingItem { get { return NowReadingItem != null; } }

        /// <summary>
        /// The setter only toggles the page's "no book" text (shown when null); it raises no change
        /// notifications, so callers follow it with RefreshNowReadingData.
        /// </summary>
        public DocumentLibraryItem NowReadingItem {
            get { return m_nowReadingItem; }
            set { m_nowReadingItem = value;
                m_libraryPage.ResetNoNowReadingBookTextbox(m_nowReadingItem == null);
            }
        }
        
        public ImageSource NowReadingImage {
            get {
                if (NowReadingItem == null) {
                    return null;
                }
                return NowReadingItem.CoverImage;
            }
        }
        
        public string NowReadingTitle {
            get {
                if (NowReadingItem == null) {
                    return String.Empty;
                }
                return NowReadingItem.Name;
            }
        }
        
        public string NowReadingAuthor {
            get {
                if (NowReadingItem == null) {
                    return String.Empty;
                }
                return NowReadingItem.ContentRecord.Metadata.Author;
            }
        }


        /// <summary>
        /// Stored page numbers are zero-based and held as text; this adds one for display, e.g.
        /// stored "9" gives 10. It returns 0 when there is no record, and throws
        /// InvalidDataException when the text is not a number.
        /// </summary>
        private long LastPageNumber {
            get {
                if (NowReadingItem == null || NowReadingItem.ContentRecord == null || NowReadingItem.ContentRecord.LastRead == null) {
                    return 0;
                }
                
                long lastPageNumber;
                if (!Int64.TryParse(NowReadingItem.ContentRecord.LastRead.LastPageNumber, out lastPageNumber)) {
                    throw new InvalidDataException("Somehow we saved a last page number that cannot be parsed as a number.");
                }
                return (lastPageNumber + 1);

            }
        }

        public string NowReadingPercentage {
            get {
                if (NowReadingItem == null || NowReadingItem.ContentRecord == null || NowReadingItem.ContentRecord.LastRead == null) {
                    return String.Empty;
                }

                // Truncates toward zero: page 10 of 40 gives 10 / 40 * 100 = 25, page 3 of 40
                // gives 7.5, shown as 7.
                long percentage = (long)(((double)LastPageNumber / NowReadingItem.ContentRecord.PrivateData.PageCount) * 100);
                return String.Format(App.GetString("PercentageMask"), percentage);
            }
        }

        public string NowReadingBookPosition {
            get {
                if (NowReadingItem == null || NowReadingItem.ContentRecord == null || NowReadingItem.ContentRecord.LastRead == null) {
                    return String.Empty;
                }

                String lastPageNumber = LastPageNumber.ToString();
                String pageCount = NowReadingItem.ContentRecord.PrivateData.PageCount.ToString();
                // The mask receives the one-based page and the page count, e.g. "10" and "40".
                return String.Format(App.GetString("NowReadingPositionMask"), lastPageNumber, pageCount);
            }
        }
        
        public string NumberOfItems
        {
            get
            {
                // Exactly one item uses the singular text; zero and larger counts use the numbered
                // mask.
                if (m_items.Count == 1) {
                    return App.GetString("SingleItemMask");
                }
                return String.Format(App.GetString("NumberOfItemsMask"), m_items.Count);
            }
        }
        
        /// <summary>
        /// Builds new list box items on every read, each carrying the current delete-mode flag.
        /// </summary>
        public DocumentListBoxItem[] Thumbnails
        {
            get
            {
                return m_items.Select(i => i.CreateListBoxItem(m_deleteModeOn)).ToArray();
            }
        }

        public bool DeviceIsActivated
        {
            get
            {
                // Asked anew on each read, so raising a notification is enough to refresh it.
                return App.Instance.Activator.IsActivated();
            }
        }

        public string AuthorizeMenuOptionLabel
        {
            get
            {
                if (!App.Instance.Activator.IsActivated())
                {
                    return App.GetString("ActivateMenuOption");
                }
                else
                {
                    return App.GetString("DeactivateMenuOption");
                }
            }
        } 
        
        /// <summary>
        /// Registers itself with the activator so the activator can reach this instance; the delete
        /// and info commands are enabled only while the page has a selected item.
        /// </summary>
        public LibraryViewModel(ViewModelLocator locator)
            : base(locator)
        {
            this.m_items = new List<LibraryItem>();
            this.m_documentLibraryItemComparer = new LibraryItemComparer();
            this.m_libraryPage = App.Instance.LibraryPage;

            // we save this library view model with the activator
            App.Instance.Activator.LibraryViewModel = this;

            this.m_addBookCommand = new RelayCommand(PerformAddBookCommand, () => { return true; });
            this.m_deleteBookCommand = new RelayCommand(PerformDeleteBookCommand, () => { return (m_libraryPage.GetSelectedItem() != null); });
            this.m_showItemInfoCommand = new RelayCommand(PerformShowItemInfoCommand, () => { return (m_libraryPage.GetSelectedItem() != null); });
            this.m_openAcsmFileCommand = new RelayCommand(PerformOpenAcsmFileCommand, () => { return true; });
        }
        
        public LibraryItem GetLibraryItem(int index)
        {
            if ((index < 0) || (index >= m_items.Count)) {
                return null;
            }
            return m_items[index];
        }
        
        /// <summary>
        /// Returns the first document item, in current sort order, whose identifier, title, author
        /// and publisher each either are empty in the arguments or equal the metadata ignoring
        /// case. With only a title "Emma" given, the first document titled "emma" matches; items
        /// that are not DocumentLibraryItem are never returned.
        /// </summary>
        public DocumentLibraryItem QueryLibraryItem(FennovanLinkReadCommandArguments arguments) {
            if (arguments == null || !arguments.IsValid) {
                return null;
            }

            //Go through each item
            foreach (LibraryItem currLibraryItem in this.m_items) {
                DocumentLibraryItem currDocItem = currLibraryItem as DocumentLibraryItem;
                if (currDocItem != null) {
                    DocumentMetadata metadata = currDocItem.ContentRecord.Metadata;
                    //Compare Identifier, Title, Author, Publisher
                    //If All pass, return that DocumentLibraryItem
                    //Order of comparisons, doesn't matter.
                    if (String.IsNullOrEmpty(arguments.Identifier) || String.Compare(arguments.Identifier, metadata.Identifier, true) == 0) {
                        if (String.IsNullOrEmpty(arguments.Title) || String.Compare(arguments.Title, metadata.Title, true) == 0) {
                            if (String.IsNullOrEmpty(arguments.Author) || String.Compare(arguments.Author, metadata.Author, true) == 0) {
                                if (String.IsNullOrEmpty(arguments.Publisher) || String.Compare(arguments.Publisher, metadata.Publisher, true) == 0) {
                                    return currDocItem;
                                }
                            }
                        }
                    }
                }
            }
            //Else return null
            return null;
        }

        
        /// <summary>
        /// Rebuilds the whole list from disk and the link library, then sorts it once and notifies.
        /// </summary>
        public void RefreshItems()
        {
            m_items.Clear();

            // The "no book" text is shown until a record matching the last document is found
            // below.
            m_libraryPage.ResetNoNowReadingBookTextbox(true);

            foreach (String path in Directory.GetFiles(AppSettings.ContentRecordsPath, "*" + ContentRecord.Extension))
            {
                try
                {
                    // The record path without its extension is what DocumentLibraryItem is built
                    // from.
                    String recordFilename = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
                    // Reuses the existing now-reading object rather than loading the record again,
                    // so it stays the same instance and DeleteBook's reference comparison keeps
                    // matching it. Only file names are compared, so the directory part is ignored.
                    if ((Path.GetFileName(recordFilename) == Path.GetFileName(PersistentSettings.Instance.LastDocumentName)) && (NowReadingItem != null))
                    {
                        this.m_items.Add(NowReadingItem);
                        m_libraryPage.ResetNoNowReadingBookTextbox(false);
                        continue;
                    }

                    DocumentLibraryItem newLibraryItem = new DocumentLibraryItem(recordFilename);
                    this.m_items.Add(newLibraryItem);
					// Reached only when no now-reading item exists yet, so the freshly loaded
					// record becomes it.
					if (Path.GetFileName(recordFilename) == Path.GetFileName(PersistentSettings.Instance.LastDocumentName))
						NowReadingItem = newLibraryItem;
                }
                catch (Exception)
                {
                    //
                    //  We ignore exceptions and skip adding bad items so the entire application doesn't fail 
                    //  just because one item isn't valid.
                    //
                }
            }
            
            // Placeholders for documents that are not loaded yet; GetDocumentLibraryItem turns one
            // into a document item when needed.
            foreach (String path in Directory.GetFiles(AppSettings.ExtraRecordsPath, "*" + UnloadedDocumentLibraryItem.Extension))
            {
                try
                {
                    UnloadedDocumentLibraryItem newLibraryItem = new UnloadedDocumentLibraryItem(Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path)));
                    this.m_items.Add(newLibraryItem);
                }
                catch (Exception)
                {
                    //
                    //  We ignore exceptions and skip adding bad items so the entire application doesn't fail 
                    //  just because one item isn't valid.
                    //
                }
            }
            
			Online.BookLinkLibrary bookLibrary = new Online.BookLinkLibrary();

			// A null result means there are no links to add.
			List<LibraryItem> bookLinks = bookLibrary.GetBookLinks();
			if (bookLinks != null) {
				m_items.AddRange(bookLinks);
			}
			
			m_items.Sort(this.m_documentLibraryItemComparer);
            OnPropertyChanged("Items");
            OnPropertyChanged("NumberOfItems");
            OnPropertyChanged("Thumbnails");
        }

        /// <summary>
        /// Raises every property derived from NowReadingItem, since its setter does not.
        /// </summary>
        public void RefreshNowReadingData() {
            OnPropertyChanged("NowReadingItem");
            OnPropertyChanged("IsThereNowReadingItem");
            OnPropertyChanged("NowReadingImage");
            OnPropertyChanged("NowReadingTitle");
            OnPropertyChanged("NowReadingAuthor");
            OnPropertyChanged("NowReadingPercentage");
            OnPropertyChanged("NowReadingBookPosition");
        }
        
        /// <summary>
        /// The page can veto the command; the dialog service is told while the file dialog is open.
        /// Files that do not yield a document are skipped, and the message is shown only when a
        /// single file was chosen, so a multiple selection never raises one message per file.
        /// </summary>
        public void PerformAddBookCommand()
        {
            if (!m_libraryPage.ShouldProcessAddBookCommand())
            {
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = App.GetString("OpenFileDialogFilter");
            openFileDialog.Multiselect = true;

            App.Instance.DialogService.NewDialogOpened();
            bool? dialogResult = openFileDialog.ShowDialog();
            App.Instance.DialogService.DialogClosed();
            if (!dialogResult.HasValue || !dialogResult.Value)
            {
                // the user didn't make a valid selection, so we just die
                return;
            }

            foreach (String filename in openFileDialog.FileNames)
            {
                OriginalFile originalFile = OriginalFile.CreateOriginalFile(filename, this, false, true);
                if ((originalFile == null) || !(originalFile is DocumentOriginalFile))
                {
                    if (openFileDialog.FileNames.Length == 1) {
                        App.DisplaySimpleMessage("NotDocumentFileTitle", "NotDocumentFileMessage");
                    }
                    continue;
                }

                originalFile.AddOriginalFile();
            }
        }
        
        /// <summary>
        /// Deletes only when the confirmation returns true; a null or false result leaves the book
        /// in place.
        /// </summary>
        public void PerformDeleteBookCommand()
        {
            if (!m_libraryPage.ShouldProcessDeleteBookCommand())
            {
                return;
            }
            DocumentListBoxItem selectedItem = m_libraryPage.GetSelectedItem();
            if (selectedItem == null) {
                return;
            }

            ConfirmationDialogBox deleteFileBox = new ConfirmationDialogBox(ConfirmationDialogs.Delete);
            deleteFileBox.Owner = m_libraryPage.ContainingWindow;

            bool? result = deleteFileBox.ShowDialog();
            if (result.HasValue && result.Value) {
                DeleteBook(selectedItem.LibraryItem);
            }
        }

        public void PerformShowItemInfoCommand()
        {
            if (!m_libraryPage.ShouldProcessShowItemInfoCommand())
            {
                return;
            }
            DocumentListBoxItem selectedItem = m_libraryPage.GetSelectedItem();
            if (selectedItem == null) {
                return;
            }

            ItemInfoDialogBox itemInfoBox = new ItemInfoDialogBox(selectedItem.LibraryItem, m_libraryPage, this);
            itemInfoBox.Owner = m_libraryPage.ContainingWindow;
            itemInfoBox.ShowDialog();
        }

        /// <summary>
        /// Accepts one file; anything that does not yield an ACSM file gets a message. A modeless
        /// progress dialog stays up while the import runs on this thread.
        /// </summary>
        public void PerformOpenAcsmFileCommand()
        {
            if (!m_libraryPage.ShouldProcessOpenAcsmFileCommand()) {
                return;
            }


            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = App.GetString("OpenAscmFileDialogFilter");

            bool? dialogResult = openFileDialog.ShowDialog();
            if (!dialogResult.HasValue || !dialogResult.Value) {
                // the user didn't make a valid selection, so we just die
                return;
            }

            OriginalFile originalFile = OriginalFile.CreateOriginalFile(openFileDialog.FileName, this, false, true);
            if ((originalFile == null) || !(originalFile is AcsmOriginalFile)) {
                App.DisplaySimpleMessage("NotAcsmFileTitle", "NotAcsmFileMessage");
                return;
            }

            ProgressDialogBox progressDialog = new ProgressDialogBox();
            progressDialog.Message = String.Format("Importing '{0}', please wait...", Path.GetFileName(openFileDialog.FileName));
            progressDialog.Show();

            originalFile.AddOriginalFile();

            progressDialog.Close();
        }
        
        public LibraryItem AddNewBook(FileInfo fileInfo, AcquisitionMethodType acquisitionMethodType, bool deleteOriginalFile)
        {
            UriBuilder builder = new UriBuilder();
            builder.Scheme = Uri.UriSchemeFile;
            builder.Host = String.Empty;
            builder.Path = fileInfo.FullName;
        
            return AddNewBook(builder.Uri, fileInfo, acquisitionMethodType, deleteOriginalFile);
        }
        
        /// <summary>
        /// Any failure while copying shows an error and returns null with nothing added. Otherwise
        /// the item is built from the copy's URI together with the original file's info and added
        /// to the list.
        /// </summary>
        public LibraryItem AddNewBook(Uri originalUri, FileInfo fileInfo, AcquisitionMethodType acquisitionMethodType, bool deleteOriginalFile)
        {
            Uri copiedUri = null;
            
            try
            {
                copiedUri = CopyDocumentToDocumentFolder(originalUri, deleteOriginalFile);
            }
            catch (Exception)
            {
                ErrorHandler.Instance.ShowAppErrorMessage(ErrorCode.FailureToCopyDocumentToLibrary);
                return null;
            }
            
            LibraryItem newLibraryItem = LibraryItem.CreateNewInstance(copiedUri, fileInfo, acquisitionMethodType);
            
            AddBookToCollection(newLibraryItem, acquisitionMethodType);

            return newLibraryItem;
        }
        
        /// <summary>
        /// Adds, sorts with the current order, saves the item, logs an acquisition event only for
        /// document items, then notifies.
        /// </summary>
        private void AddBookToCollection(LibraryItem newLibraryItem, AcquisitionMethodType acquisitionMethodType)
        {
            m_items.Add(newLibraryItem);
            m_items.Sort(m_documentLibraryItemComparer);
            
            newLibraryItem.Save();
            
            DocumentLibraryItem doc = newLibraryItem as DocumentLibraryItem;
            if (doc != null) {
                AcquisitionAnalyticsEvent acquisitionEvent = new AcquisitionAnalyticsEvent(acquisitionMethodType, doc);
                AnalyticsEngine.Instance.AddAnalyticsEvent(acquisitionEvent);
            }
           
            OnPropertyChanged("Items");
            OnPropertyChanged("NumberOfItems");
            OnPropertyChanged("Thumbnails");
        }  
        
        /// <summary>
        /// If the book is the one being read, the panel is closed, the now-reading data cleared and
        /// announced, the saved last-document name blanked so RefreshItems will not mark it again,
        /// and the reader unloads it. The item is removed and the views notified before the item
        /// deletes itself.
        /// </summary>
        public void DeleteBook(LibraryItem item)
        {
            if (NowReadingItem == item) {
                m_libraryPage.CloseNowReadingPanel();

                NowReadingItem = null;
                RefreshNowReadingData();
                PersistentSettings.Instance.LastDocumentName = String.Empty;

                Locator.ReaderViewModel.UnloadBook();
            }

            m_items.Remove(item);
            OnPropertyChanged("Items");
            OnPropertyChanged("NumberOfItems");
            OnPropertyChanged("Thumbnails");
            item.Delete();
        }
        
        /// <summary>
        /// The old order is handed to the page along with the new one; the item count is unchanged,
        /// so NumberOfItems is not raised.
        /// </summary>
        public void SwitchOrder(DocumentLibraryOrder newOrder, bool updateOrderComboBox)
        {
            DocumentLibraryOrder oldOrder = m_documentLibraryItemComparer.Order;
            m_documentLibraryItemComparer.Order = newOrder;
            m_items.Sort(m_documentLibraryItemComparer);
            OnPropertyChanged("Items");
            OnPropertyChanged("Thumbnails");
            
            m_libraryPage.UpdateBookOrder(oldOrder, newOrder, updateOrderComboBox);
        }
        
        /// <summary>
        /// Raises Thumbnails so the list box items are rebuilt with the delete flag on.
        /// </summary>
        public void EnterDeleteMode()
        {
            m_deleteModeOn = true;
            OnPropertyChanged("Items");
            OnPropertyChanged("Thumbnails");
        }
        
        public void ExitDeleteMode()
        {
            m_deleteModeOn = false;
            OnPropertyChanged("Items");
            OnPropertyChanged("Thumbnails");
        }
        
        /// <summary>
        /// Finds a free name in the documents folder, copies the file there and returns its file
        /// URI. A copy failure propagates to AddNewBook; removing the original is best effort.
        /// </summary>
        private Uri CopyDocumentToDocumentFolder(Uri uri, bool deleteOriginalFile) {
            
            string newFileName = Path.Combine(AppSettings.DocumentsPath, Path.GetFileName(uri.LocalPath));
            while (File.Exists(newFileName))
            {
                string nameWithoutExtension = Path.GetFileNameWithoutExtension(newFileName);
                string extension = Path.GetExtension(newFileName);
                newFileName = Path.Combine(AppSettings.DocumentsPath, nameWithoutExtension + LibraryViewModel.c_repeatedNameSuffix + extension);
            }
            
            File.Copy(uri.LocalPath, newFileName);

            if (deleteOriginalFile)
            {
                try
                {
                    File.Delete(uri.LocalPath);
                }
                catch (Exception)
                {
                    //
                    //  No crash reporting here because there is no action taken from the user.
                    //  We will try to delete the original file (if the user indicated)
                    //  but it's not a fatal failure if we don't.
                    //
                }
            }

            UriBuilder builder = new UriBuilder();
            builder.Scheme = Uri.UriSchemeFile;
            builder.Host = String.Empty;
            builder.Path = newFileName;
            
            return builder.Uri;
        }
        
        /// <summary>
        /// Matches on the original full path and the last-write UTC time; items without a stored
        /// timestamp never match, and null is returned when none does.
        /// </summary>
        public LibraryItem IsIdenticalOriginalFilePresent(FileInfo fileInfo)
        {
            return m_items.FirstOrDefault(i => (i.OriginalFilename == fileInfo.FullName) && (i.OriginalTimestamp.HasValue) && (i.OriginalTimestamp.Value == fileInfo.LastWriteTimeUtc));
        }

        /// <summary>
        /// Document items come back as they are. A placeholder is loaded natively, wrapped in a new
        /// document item, and replaces the placeholder both in the list and on disk; any other
        /// subclass throws.
        /// </summary>
        public DocumentLibraryItem GetDocumentLibraryItem(LibraryItem libraryItem)
        {
            if (libraryItem is DocumentLibraryItem) {
                return libraryItem as DocumentLibraryItem;
            }
            else if (libraryItem is UnloadedDocumentLibraryItem) {
                UnloadedDocumentLibraryItem unloadedItem = libraryItem as UnloadedDocumentLibraryItem;
                Uri uri = unloadedItem.CreateUri();
                DocumentTypeCharacteristics characteristics = unloadedItem.TypeCharacteristics;

                DocumentLoader loader = new DocumentLoader(uri.ToString(), characteristics.GetMimeType(), false);
                IntPtr nativeDocument = loader.Load();
                if (nativeDocument == IntPtr.Zero)
                {
                    // we can't load the document, probably because it needs a password and not enough was saved in the library item
                    return null;
                }

                DocumentLibraryItem newLibraryItem = null;
                try
                {
                    newLibraryItem = new DocumentLibraryItem(nativeDocument, uri, unloadedItem.CreateFileInfo(), characteristics, loader.Password);
                }
                catch(Exception)
                {
                    //
                    //  Invalid data (for example an invalid XML file in an ACS book) must not crash the application.
                    //  We return null so that the caller has a chance to figure out what to do.
                    //
                    NativeCommandExecutor.Instance.DisposeDocument(nativeDocument);
                    return null;
                }
                
                // The placeholder is removed before the new item is added so the list never holds
                // both; the analytics event uses the placeholder's acquisition method.
                m_items.Remove(unloadedItem);
                AddBookToCollection(newLibraryItem, unloadedItem.AcquisitionMethod);
                
                
                unloadedItem.DetachFile();
                unloadedItem.Delete();

                // The native handle is released here on success, just as in the failure branch
                // above.
                NativeCommandExecutor.Instance.DisposeDocument(nativeDocument);

                return newLibraryItem;
            }
            else {
                throw new InvalidDataException("We found an unknown subclass of LibraryItem.");
            }
        }

        /// <summary>
        /// The label is recomputed from the activator when the binding reads it again.
        /// </summary>
        public void UpdateAuthorizationIndicators()
        {
            OnPropertyChanged("AuthorizeMenuOptionLabel");
        }
    }
}
