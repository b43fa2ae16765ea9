using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;


namespace Fennovan.JalsaVel.ViewModels
{
    /// <summary>
    /// View model class for Reader.
    /// Contains document and its data.
    /// Contains document commands.
    /// </summary>
    public class ReaderViewModel : ViewModelDoc
    {
        #region m_fields
        private List<TocTreeViewItem> m_tocItems = new List<TocTreeViewItem>();

        // Gives access to the DocumentPage
        public IDocumentPage DocumentPage { get; set; }
        // Library item
        private DocumentLibraryItem m_libraryItem = null;
        // Zoom manager of the current document
        private ZoomManager m_zoomManager = null;
        // Document position
        private DocumentPosition m_documentPosition = null;
        // Has a document been loaded?
        public bool IsDocumentLoaded { get; private set; }

        // Currently selected text: not for navigation, but for highlighting
        private SelectedText m_selectedText = null;

        // Search query object
        private SearchQuery m_searchQuery = null;

        // Guards any calls to search function while a search is already going on
        private SearchGuard m_searchGuard = null;

        // Type of the currently displayed note
        //
        // NOTE: ByFormattedBooks will only display ByLocation on screen
        // Therefore anytime we set this, set the order BEFORE we set the type
        private AnnotationType? m_currentlyShowingNoteType = null;

        // Order of the currently displayed note type
        //      NOTE: ByFormattedBooks will only display ByLocation on screen
        //      Therefore anytime we set this, set the order BEFORE we set the type
        private AnnotationOrder m_currentlyShowingNoteOrder = AnnotationOrder.ByLocation;

        // List of all annotations on the current page (need to be updated after every change
        // to the memory annotation file).
        private Annotation[] m_notes = null;

        // Margin around each printed page
        private const double PageMargins = 50;

        // The commands
        private readonly ICommand m_nextScreenCommand;
        private readonly ICommand m_previousScreenCommand;
        private readonly ICommand m_createBookmarkCommand;
        private readonly ICommand m_fitToWidthCommand;
        private readonly ICommand m_fitToPageCommand;
        private readonly ICommand m_zoomCommand;
        private readonly ICommand m_defineCommand;
        private readonly ICommand m_highlightCommand;
        private readonly ICommand m_noteCommand;
        private readonly ICommand m_copyCommand;
        private readonly ICommand m_editNoteCommand;
        private readonly ICommand m_deleteNoteCommand;
        private readonly ICommand m_zoomInCommand;
        private readonly ICommand m_zoomOutCommand;
        private readonly ICommand m_backPageCommand;
        private readonly ICommand m_printCommand;
        private readonly ICommand m_selectDrawToolCommand;
        private readonly ICommand m_releaseDrawingCommand;

        // The permissions on the current book
        private PermissionSet m_permissionSet = null;

        // Keeps track of the book's cloud sync identifier
        private CloudSyncBookIdentifier m_cloudSyncBookIdentifier;

        #endregion

        #region m_properties

        public DocumentPageManager DocumentPageManager { get; private set; }
        #region Command Properties

        // Available commands
        public ICommand NextScreen { get { return m_nextScreenCommand; } }
        public ICommand PreviousScreen { get { return m_previousScreenCommand; } }
        public ICommand CreateBookmark { get { return m_createBookmarkCommand; } }
        public ICommand FitToWidth { get { return m_fitToWidthCommand; } }
        public ICommand FitToPage { get { return m_fitToPageCommand; } }
        public ICommand Zoom { get { return m_zoomCommand; } }        
        public ICommand Define { get { return m_defineCommand; } }
        public ICommand Highlight { get { return m_highlightCommand; } }
        public ICommand Note { get { return m_noteCommand; } }
        public ICommand Copy { get { return m_copyCommand; } }
        public ICommand EditNote { get { return m_editNoteCommand; } }
        public ICommand DeleteNote { get { return m_deleteNoteCommand; } }
        public ICommand ZoomIn { get { return m_zoomInCommand; } }
        public ICommand ZoomOut { get { return m_zoomOutCommand; } }
        public ICommand BackPage { get { return m_backPageCommand; } }
        public ICommand Print { get { return m_printCommand; } }

        // Draw tool commands
        public ICommand SelectDrawTool { get { return m_selectDrawToolCommand; } }
        public ICommand ReleaseDrawing { get { return m_releaseDrawingCommand; } }

        #endregion

        #region Display properties

        /// <summary>
        /// Gives the title of the document
        /// </summary>
        public string Title
        {
            get
            {
                if (m_libraryItem == null) 
                    return string.Empty;
                return m_libraryItem.Name;
            }
        }

        /// <summary>
        /// Add position indicator:
        /// "p. X of Y"
        /// </summary>
        public string LocationText
        {
            get
            {
                if (DocumentPageManager != null)
                {
                    int pageToDisplay = DocumentPageManager.CurrentHumanReadablePage;
                    int lastPage = (int)DocumentPageManager.TotalPages;
                    return string.Format(App.GetString("LocationMask"), pageToDisplay, lastPage);
                }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Get the percentage of the book that has been read to far
        /// </summary>
        public string PercentageText
        {
            get
            {
                if (DocumentPageManager == null)
                    return string.Empty;
                return string.Format(App.GetString("PercentageMask"),
                    (int)DocumentPageManager.CurrentHumanReadablePercentage);
            }
        }

        /// <summary>
        /// Retrieves the current human readable page number as a string
        /// </summary>
        public string CurrentHumanReadablePageText
        {
            get
            {
                if (DocumentPageManager == null)
                    return string.Empty;
                return DocumentPageManager.CurrentHumanReadablePage.ToString();
            }
        }

        /// <summary>
        /// Retrieves the total number of pages (or remaining percentage
        /// for fixed layout e-books) as a string
        /// </summary>
        public string TotalPagesText
        {
            get
            {
                if (DocumentPageManager == null)
                    return string.Empty;
                return string.Format(App.GetString("TotalPagesMask"),
                    (int)DocumentPageManager.TotalPages);
            }
        }

        /// <summary>
        /// Get a string describing the available range of the current document.
        /// </summary>
        public string RangeString
        {
            get
            {
                if (DocumentPageManager == null)
                    return string.Empty;
                return string.Format(App.GetString("LocationRangeMask"), 1,
                    (int)DocumentPageManager.TotalPages);
            }
        }


        #region Right Panel properties

        /// <summary>
        /// Get the book's title
        /// </summary>        
        public string BookTitle
        {
            get
            {
                if (m_libraryItem == null)
                    return string.Empty;
                return m_libraryItem.Name;
            }
        }

        /// <summary>
        /// Retrieve the TocTreeViewItems for the Table of Contents
        /// </summary>
        public TocTreeViewItem[] TocItems
        {
            get
            {
                return m_tocItems.ToArray();
            }
        }


        /// <summary>
        /// Get the book's notes (highlights, bookmarks and notes)
        /// </summary>
        public AnnotationListBoxItem[] Notes
        {
            get
            {
                if (m_notes == null)
                    return null;
                else
                    return (from a in m_notes
                           select new AnnotationListBoxItem(a, this)).ToArray();
            }
        }

        /// <summary>
        /// Returns AuthorStrig as string
        /// </summary>        
        public string BookAuthor 
        { 
            get
            {
                if (m_libraryItem == null)
                    return string.Empty;
                return m_libraryItem.ContentRecord.Metadata.Author;
            }
        }

        /// <summary>
        /// Returns book's publisher as string
        /// </summary>        
        public string BookPublisher 
        { 
            get
            {
                if (m_libraryItem == null)
                    return string.Empty;
                return m_libraryItem.ContentRecord.Metadata.Publisher;
            }
        }
                
        /// <summary>
        /// Returns the last date the book was read as string
        /// </summary>        
        public string BookLastReadDate 
        {
            get
            {
                if (m_libraryItem == null)
                    return string.Empty;

                // A book with no last-read record shows today's date.
                return m_libraryItem.ContentRecord.LastRead == null ? 
                    AppSettings.ConvertDateTimeToFormattedString(DateTime.Now) : 
                    AppSettings.ConvertDateTimeToFormattedString(m_libraryItem.ContentRecord.LastRead.Date.ToLocalTime()); 
            }
        }

        /// <summary>
        /// Returns the date when the book was added as string
        /// </summary>
        public string BookDateAdded 
        { 
            get
            {
                if (m_libraryItem == null)
                    return string.Empty;
                return AppSettings.ConvertDateTimeToFormattedString(m_libraryItem.ContentRecord.AddDate.ToLocalTime());
            }
        }

        /// <summary>
        /// Returns the format of the book as string
        /// </summary>       
        public string BookFormat 
        { 
            get
            {
                if (m_libraryItem == null)
                    return string.Empty;
                return m_libraryItem.TypeCharacteristics.TypeName;
            }
        }

        /// <summary>
        /// Returns the image of the book/cover.
        /// </summary>       
        public ImageSource BookImage 
        { 
            get
            {
                if (m_libraryItem == null)
                    return null;
                return m_libraryItem.CoverImage;
            }
        }

        /// <summary>
        /// Checks if the book is a loan
        /// </summary>
        public bool IsLoan
        {
            get
            {
                return m_libraryItem != null && m_libraryItem.LoanExpirationDate.HasValue;
            }
        }

        /// <summary>
        /// Show the loan expiration fields only if this is actually a loan item
        /// </summary>
        public Visibility LoanVisibility
        {
            get
            {
                return (m_libraryItem != null &&
                    m_libraryItem.LoanExpirationDate.HasValue ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Returns a string representing the number of the loan days left
        /// </summary>
        public string RemainingLoanDays
        {
            get 
            {
                if (m_libraryItem == null)
                    return string.Empty;

                return m_libraryItem.GetLoanExpirationTime(false);
            }
        }

        /// <summary>
        /// Gets a string representing the Expiration Date.
        /// </summary>
        public string LoanExpirationDate
        {
            get
            {
                if (m_libraryItem == null || !m_libraryItem.LoanExpirationDate.HasValue)
                    return string.Empty;

                DateTime date = m_libraryItem.LoanExpirationDate.Value;
                return string.Format(App.GetString("ExpirationDateMask"),
                    AppSettings.ConvertDateTimeToFormattedString(date));
            }
        }

        /// <summary>
        /// Gets an array of the permission-type descriptions for this book
        /// </summary>
        public string[] BookPermissionDescriptions
        {
            get
            {
                if (m_permissionSet == null || m_permissionSet.PermissionsDescriptions == null)
                    return null;
                return (from s in m_permissionSet.PermissionsDescriptions
                       select s.Insert(0, "• ")).ToArray();
            }
        }

        /// <summary>
        /// Gets an array of <see cref="SearchResultContent"/> that encapsulates
        /// the found search query excerpts and page numbers.
        /// </summary>
        public SearchResultContent[] FoundSearchTerms
        {
            get
            {
                if (m_searchQuery == null)
                    return null;
                return m_searchQuery.Results;
            }
        }
        #endregion

        /// <summary>
        /// Gets/sets the height of the document.
        /// </summary>
        public double Height
        {
            get { return Document.RenderedSize.Height; }
            set 
            {
                Document.RenderedSize = new Size(Width, value);
                OnPropertyChanged("Height");
            }
        }

        /// <summary>
        /// Gets the bitmap image that gets displayed on the screen.
        /// </summary>
        public ImageSource Image
        {
            get 
            {
                return Document.Image; 
            }
        }

        /// <summary>
        /// Gets/sets the current scale factor of the document.
        /// </summary>
        public Point ScaleFactor
        {
            set 
            {
                Document.ScaleFactor = value;
                OnPropertyChanged("ScaleFactor");
            }
            get 
            { 
                return Document.ScaleFactor; 
            }
        }

        /// <summary>
        /// Gets/Sets the width of the document. The document will change size if
        /// there is a need. No changes if outside the boundaries.
        /// </summary>
        public double Width
        {
            get
            {
                return Document.RenderedSize.Width;
            }
            set
            {
                Document.RenderedSize = new Size(value, Height);
                OnPropertyChanged("Width");
            }
        }

        /// <summary>
        /// Gets the Rectangles that should be highlighted 
        /// since they are under the mouse.
        /// </summary>
        public Rect[] SelectedRectangles
        {
            get
            {
                return m_selectedText == null ? null : m_selectedText.Rectangles;
            }
        }

        /// <summary>
        /// Gets list of IFont class intances that represent available system fonts
        /// </summary>
        public IFont[] Fonts
        {
            get
            {
                return FontFamilySetting.Fonts;
            }
        }
        
        /// <summary>
        /// Gets the note display order.
        /// </summary>
        public AnnotationOrder CurrentlyShowingNoteOrder
        {
            get { return m_currentlyShowingNoteOrder; }
        }

        /// <summary>
        /// Returns zoom mode of the document.
        /// </summary>
        public ZoomModes? CurrentZoomMode
        {
            get
            {
                return (m_zoomManager == null) ? (ZoomModes?)null : m_zoomManager.ZoomMode;
            }
        }

        /// <summary>
        /// Indicates whether the current document can be drawn on (i.e. is a graphics type).
        /// </summary>
        public bool IsDrawable
        {
            get
            {
                return (m_libraryItem != null && m_libraryItem.TypeCharacteristics.IsDrawable);
            }
        }

        /// <summary>
        /// Gets name of the file in the content directory associated with this ViewModel.
        /// </summary>
        public String Filename
        {
            get
            {
                return m_libraryItem.Filename;
            }
        }

        #endregion

        #endregion

        #region m_methods

        public ReaderViewModel(Document doc, ViewModelLocator locator)
            : base(doc, locator)
        {
            IsDocumentLoaded = false;

            m_zoomManager = null;
            m_cloudSyncBookIdentifier = new CloudSyncBookIdentifier(this);

            m_searchGuard = new SearchGuard();

            m_nextScreenCommand = new RelayCommand(PerformNextScreen, () => { return true; });
            m_previousScreenCommand = new RelayCommand(PerformPreviousScreen, () => { return true; });
            m_createBookmarkCommand = new RelayCommand(PerformCreateBookmark, () => { return true; });

            m_fitToPageCommand = new RelayCommand(PerformFitToPage,
                                            () =>
                                            {
                                                return m_libraryItem != null &&
                                                       m_libraryItem.TypeCharacteristics.IsZoomAllowed;
                                            });

            m_fitToWidthCommand = new RelayCommand(PerformFitToWidth,
                                             () =>
                                             {
                                                 return m_libraryItem != null &&
                                                        m_libraryItem.TypeCharacteristics.IsZoomAllowed;
                                             });
            m_zoomCommand = new RelayCommand<string>(PerformZoom,
                                               (str) =>
                                               {
                                                   return m_libraryItem != null &&
                                                          m_libraryItem.TypeCharacteristics.IsZoomAllowed;
                                               });

            m_defineCommand = new RelayCommand(PerformDefineCommand,
                                             () => { return IsCopyAllowed(); });
            m_noteCommand = new RelayCommand(PerformNoteCommand, () => { return m_selectedText != null; });
            m_highlightCommand = new RelayCommand(PerformHighlightCommand, () => { return m_selectedText != null; });

            m_copyCommand = new RelayCommand(PerformCopyCommand,
                () => { return IsCopyAllowed(); });

            m_editNoteCommand = new RelayCommand(PerformEditNoteCommand, IsEditableNoteSelected);
            m_deleteNoteCommand = new RelayCommand(PerformDeleteNoteCommand, () => { return true; });

            m_zoomInCommand = new RelayCommand(PerformZoomIn, 
                                        () => { 
                                            return m_libraryItem != null && 
                                            m_libraryItem.TypeCharacteristics.IsZoomAllowed; 
                                        }); 
            m_zoomOutCommand = new RelayCommand(PerformZoomOut,
                                        () => { 
                                            return m_libraryItem != null && 
                                            m_libraryItem.TypeCharacteristics.IsZoomAllowed; 
                                        }); 
            m_backPageCommand = new RelayCommand(PerformBackPageCommand, () => { return true; });

            m_printCommand = new RelayCommand(PerformPrintCommand, IsPrintAllowed);

            m_selectDrawToolCommand = new RelayCommand<string>(PerformSelectDrawToolCommand, (str) => { return true; });
            m_releaseDrawingCommand = new RelayCommand(PerformReleaseDrawingCommand, () => {return true;});

            // This goes through the Document property and sets the base scale to 1:1 before any
            // book loads.
            ScaleFactor = new Point(1, 1);

            doc.UpdateImage += UpdateImage;

            //The pagemanager itself wont exist until a document is created, but it will be available then.
        }

        public bool IsCopyAllowed()
        {
            if (m_libraryItem == null)
                return false;

            // Copying needs a selection, and it also needs either no permission set at all, which
            // means the book has no limits, or an excerpt permission still left.
            return m_selectedText != null &&
                (m_permissionSet == null || m_permissionSet.IsPermissionAvailable(PermissionType.Excerpt));
        }

        public bool IsPrintAllowed()
        {
            if (m_libraryItem == null)
                return false;

            // The user's print quota and the book format must both allow printing; a null
            // permission set counts as unlimited.
            return (m_permissionSet == null || m_permissionSet.IsPermissionAvailable(PermissionType.Print))
               && m_libraryItem.TypeCharacteristics.IsPrintable;
        }

        #region Commands
        private void PerformNextScreen()
        {
            if (DocumentPageManager.NextScreen(CopyCurrentCloudSyncBookIdentifier()))
                UpdateLocationIndicators();
        }

        private void PerformPreviousScreen()
        {
            if (DocumentPageManager.PreviousScreen())
                UpdateLocationIndicators();
        }

        public void PerformCreateBookmark()
        {
            Annotation annotation = Document.CreateAnnotation(null);
            DocumentPage.DisplayBookmarkToast(annotation.GetHumanReadablePageNumber(this));
            UpdateAnnotations(annotation);
        }

        public void PerformFitToWidth()
        {
            m_zoomManager.SwitchZoomMode(ZoomModes.FitToWidth);
        }

        public void PerformFitToPage()
        {
            m_zoomManager.SwitchZoomMode(ZoomModes.FitToPage);
        }

        public void PerformZoom(string factorStr)
        {
            m_zoomManager.SwitchZoomLevel(factorStr);
        }

        public void PerformZoomIn()
        {
            m_zoomManager.IncreaseZoomLevel();
        }

        public void PerformZoomOut()
        {
            m_zoomManager.DecreaseZoomLevel();
        }

        private void PerformDefineCommand()
        {
            string text = Document.GetText(m_selectedText.Range);

            // Remove the permissions first, and then check for them, so we don't have any hanging dialogs.
            if (m_permissionSet != null)
                m_permissionSet.ConsumePermission(PermissionType.Excerpt);
            RefreshPermissions();

            DefineDialogBox dialog = new DefineDialogBox(text)
            {
                Owner = DocumentPage.ContainingWindow
            };
            dialog.Show();
        }

        private void PerformHighlightCommand()
        {
            UpdateAnnotations(Document.CreateAnnotation(m_selectedText.Range));
            RemoveSelectionAndHighlight();
        }

        private void PerformNoteCommand()
        {
            AnnotationDialogBox dialog = new AnnotationDialogBox(this, Document.CreateAnnotation(m_selectedText.Range), true);
            dialog.Owner = DocumentPage.ContainingWindow;
            
            // The selection is cleared before showing the dialog, after its range has been used to
            // create the annotation.
            RemoveSelectionAndHighlight();

            dialog.Show();
        }

        public void PerformCopyCommand()
        {
            string text = Document.GetText(m_selectedText.Range);
            Clipboard.SetData(DataFormats.Text, text);

            // Update available permissions
            if (m_permissionSet != null)
                m_permissionSet.ConsumePermission(PermissionType.Excerpt);
            RefreshPermissions();
        }

        private void PerformEditNoteCommand()
        {
            // A negative index means no note is selected. The index points into m_notes, so the
            // list must match what the page is showing.
            int selectedNoteIndex = DocumentPage.SelectedNoteIndex;
            if (selectedNoteIndex < 0)
                return;

            Annotation ann = m_notes[selectedNoteIndex];
            AnnotationDialogBox dialog = new AnnotationDialogBox(this, ann, false);
            dialog.Owner = DocumentPage.ContainingWindow;

            dialog.ShowDialog();
            OnPropertyChanged("Notes");
        }

        private void PerformDeleteNoteCommand()
        {
            int selectedNoteIndex = DocumentPage.SelectedNoteIndex;
            if (selectedNoteIndex < 0)
                return;

            // Get the annotation
            Annotation ann = m_notes[selectedNoteIndex];

            // Delete it
            m_libraryItem.AnnotationFile.DeleteAnnotation(ann.Index, Document);
            m_libraryItem.AnnotationFile.Save();

            // Update UI
            m_notes = m_libraryItem.AnnotationFile.GetAnnotations(m_currentlyShowingNoteType,
                m_currentlyShowingNoteOrder, this);
            OnPropertyChanged("Notes");

            // record analytics event
            try
            {
                HighlightAnalyticsEvent highlightEvent = new HighlightAnalyticsEvent(HighlightEventType.Delete, ann, Document, m_libraryItem);
                JalsaVel.SyncAndAnalytics.AnalyticsEngine.Instance.AddAnalyticsEvent(highlightEvent);
            }
            catch (Exception)
            {
            }
        }

        private void PerformBackPageCommand()
        {
            DocumentPageManager.ReturnToBackPage();
            UpdateLocationIndicators();
        }

        private void PerformPrintCommand()
        {
            if (m_libraryItem == null || m_libraryItem.TypeCharacteristics == null)
                return;

            if (m_permissionSet != null && !m_permissionSet.IsPermissionAvailable(PermissionType.Print))
                App.DisplaySimpleMessage("NoPrintPermissionsTitle", "NoPrintPermissionsMessage");
            else
            {
                PrintDialog dialog = new PrintDialog();
                dialog.UserPageRangeEnabled = true;

                bool? dialogResult = dialog.ShowDialog();
                // A cancelled dialog yields false and a closed one can yield null; either way
                // nothing is printed and no print permission is used.
                if (dialogResult == null || (bool)!dialogResult)
                    return;
                
                int startRange;
                int endRange;
                if (dialog.PageRangeSelection == PageRangeSelection.AllPages)
                {
                    startRange = 0;
                    endRange = (int)DocumentPageManager.TotalPages - 1;
                }
                else if (dialog.PageRangeSelection == PageRangeSelection.UserPages)
                {
                    // The print dialog numbers pages from 1, while the printer and page manager
                    // count from 0, so a user range of 3 to 5 becomes 2 to 4.
                    startRange = dialog.PageRange.PageFrom - 1;
                    endRange = dialog.PageRange.PageTo - 1;
                }
                else
                    return;

                // A range that starts before the first page or runs past the last one is dropped
                // as a whole rather than clipped; with 10 pages, a user range of 8 to 12 gives 7
                // to 11 and prints nothing.
                if (startRange < 0 || endRange >= (int)DocumentPageManager.TotalPages)
                    return;
                // The printer renders into the area inside the margins, so a printable height of
                // 1056 leaves 1056 - 2 * 50 = 956 for the page image.
                using (DocumentPrinter printer = Document.CreateDocumentPrinter(m_libraryItem.TypeCharacteristics,
                                               dialog.PrintableAreaHeight - 2 * PageMargins,
                                               dialog.PrintableAreaWidth - 2 * PageMargins))
                {
                    //Create the print document
                    FlowDocument printedDocument = new FlowDocument();

                    //set the view of the document - size and margins
                    printedDocument.Name = "PrintedDocument";
                    printedDocument.PageHeight = dialog.PrintableAreaHeight;
                    printedDocument.PageWidth = dialog.PrintableAreaWidth;
                    printedDocument.PagePadding = new Thickness(PageMargins);
                    printedDocument.ColumnGap = 0;
                    printedDocument.ColumnWidth = dialog.PrintableAreaWidth;

                    // Both ends of the range are inclusive, and the permission is checked again on
                    // every page because each printed page uses up one print permission; a quota
                    // that runs out partway stops the loop, and only the pages already added are
                    // sent to the printer.
                    for (int i = startRange; i <= endRange; ++i)
                    {
                        if (m_permissionSet != null && !m_permissionSet.IsPermissionAvailable(PermissionType.Print))
                        {
                            App.DisplaySimpleMessage("NoPrintPermissionsTitle", "NoPrintPermissionsMessage");
                            break;
                        }
                        printer.PrintPage(i);
                        System.Windows.Controls.Image image = new System.Windows.Controls.Image();

                        image.Margin = new Thickness(0);
                        image.Height = dialog.PrintableAreaHeight - 2 * PageMargins;
                        image.Width = dialog.PrintableAreaWidth - 2 * PageMargins;
                        image.Source = printer.Page;
                        image.VerticalAlignment = VerticalAlignment.Center;
                        image.HorizontalAlignment = HorizontalAlignment.Center;
                        printedDocument.Blocks.Add(new BlockUIContainer(image));
                        
                        // A null permission set means the book has no limits, so there is nothing
                        // to use up.
                        if (m_permissionSet != null)
                            m_permissionSet.ConsumePermission(PermissionType.Print);
                    }
                    IDocumentPaginatorSource paginatorSource = printedDocument;
                    // The printer is disposed when the using block ends, so the whole document is
                    // sent to the print dialog before that happens.
                    dialog.PrintDocument(paginatorSource.DocumentPaginator, m_libraryItem.Name);
                }
            }
        }

        private void PerformSelectDrawToolCommand(string drawTool)
        {
            DocumentPage.SetDrawingTool(
                JalsaVel.Reader.DrawingTool.CreateDrawingTool(drawTool));
        }

        private void PerformReleaseDrawingCommand()
        {
            DocumentPage.ReleaseDrawing((int)DocumentPageManager.CurrentPage, Path.GetFileName(m_libraryItem.Filename));
        }

        #endregion

        #region Commands Helpers

        private bool IsEditableNoteSelected()
        {
            int selectedNoteIndex = DocumentPage.SelectedNoteIndex;
            if (selectedNoteIndex < 0)
                return false;

            // The index is used against the cached notes; only highlights and notes can be edited,
            // not bookmarks.
            Annotation ann = m_notes[selectedNoteIndex];
            return (ann != null &&
                (ann.Type == AnnotationType.Highlight || ann.Type == AnnotationType.Note));
        }

        #endregion

        public void NavigateToLastReadPosition()
        {
            // We don't do a lot here, we just get the last read position and return it.
            // We could put more code here for quality checks.  If the platform tells us a
            // bookmark that's "located" at line 1000 of page 50, we could try to find the
            // page where line 1000 is.
            if (m_libraryItem.ContentRecord != null &&
                m_libraryItem.ContentRecord.LastRead != null &&
                !string.IsNullOrEmpty(m_libraryItem.ContentRecord.LastRead.Bookmark))
            {
                using (Location loc = Document.GetLocationFromBookmark(m_libraryItem.ContentRecord.LastRead.Bookmark))
                {
                    NavigateToLocation(loc, false);
                }
            }
        }

        private void UpdateLocationIndicators()
        {
            //Use OnPropertyChanged to manually blast notifications to properties, where needed
            OnPropertyChanged("CurrentHumanReadablePageText");
            OnPropertyChanged("LocationText");
            OnPropertyChanged("PercentageText");

            // Set up the current document's cached drawing
            DocumentPage.LoadDrawing((int)DocumentPageManager.CurrentPage, Path.GetFileName(m_libraryItem.Filename));

            // Make the location slider move to the corresponding position (and disable position changes while at it to avoid recursion)
            m_documentPosition.TemporarilyDisableChanges();
            DocumentPage.UpdateLocationSliderPosition(m_documentPosition.HumanReadableFraction);
        }

        /// <summary>
        /// Update the scroll bar visibility state using the document 
        /// type characteristics.
        /// </summary>
        public void UpdateScrollBarVisibility()
        {
            if (m_libraryItem == null)
                DocumentPage.ShowScrollBar = false;
            else
                m_libraryItem.TypeCharacteristics.UpdateScrollBarVisibility(DocumentPage);
        }

        /// <summary>
        /// To be called before a page change (via navigation)
        /// </summary>
        public void BeforePageChange()
        {
            RemoveTextSelection();
        }

        // Do a page re-render
        private void UpdatePageRender()
        {
            m_zoomManager.UpdatePageRender();
        }

        // Called for marking
        private void RemoveSelectionAndHighlight()
        {
            if (m_selectedText == null)
                return;

            m_selectedText.UnmarkSelectedText();
            DocumentPage.InvalidateSelection();

            // The selection is turned into an annotation-style highlight before its object is
            // disposed.
            m_selectedText.Range.HighlightType = HighlightType.Annotation;
            Document.HighlightRange(m_selectedText.Range);
            m_selectedText.Dispose();
            m_selectedText = null;
        }

        /// <summary>
        /// Resize the bitmap that holds the current page image
        /// </summary>
        public void ResizeImage()
        {
            if (m_libraryItem != null)
                m_libraryItem.TypeCharacteristics.ResizeImage(this, DocumentPage, m_zoomManager);
        }

        /// <summary>
        /// Recreate the current page size bitmap image of the document
        /// </summary>
        public void RecreateImage(Size size)
        { 
            Document.RecreateImage(size);
        }
        
        /// <summary>
        /// Save the Annotation File.
        /// </summary>
        public void SaveAnnotationFile()
        {
            m_libraryItem.AnnotationFile.Save();
        }

        /// <summary>
        /// Updates the notes on the current page.
        /// Use this to add/delete/edit notes on the current page.
        /// </summary>
        public void UpdateAnnotations(Annotation newAnnotation)
        {
            // Add the annotation
            m_libraryItem.AnnotationFile.AddAnnotation(newAnnotation, Document);
            m_libraryItem.AnnotationFile.Save();

            // Update UI
            m_notes = m_libraryItem.AnnotationFile.GetAnnotations(m_currentlyShowingNoteType,
                m_currentlyShowingNoteOrder, this);
            OnPropertyChanged("Notes");

            // record analytics event
            try
            {
                HighlightAnalyticsEvent highlightEvent = new HighlightAnalyticsEvent(HighlightEventType.Add, newAnnotation, Document, m_libraryItem);
                JalsaVel.SyncAndAnalytics.AnalyticsEngine.Instance.AddAnalyticsEvent(highlightEvent);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes annotation highlight from the page
        /// </summary>
        /// <param name="annotation">Annotation to remove highlight for.</param>
        public void RemoveAnnotationHighlight(Annotation annotation)
        {
            // Bookmarks have no highlighted range, so there is nothing to remove.
            if (annotation.Type == AnnotationType.Bookmark)
                return;
            Document.RemoveHighlight(annotation.CurrentRange);
        }

        /// <summary>
        /// Event handler for the updating the base image
        /// </summary>
        private void UpdateImage(object o, EventArgs e)
        {
            // Tell the UI to redraw the image
            OnPropertyChanged("Height");
            OnPropertyChanged("Width");
            DocumentPage.ForceLayout();
        }

        /// <summary>
        /// Sets current book position to the <paramref name="value"/>
        /// </summary>
        public void UpdateBookPosition(double value)
        {
            m_documentPosition.SetPosition(value);
        }

        /// <summary>
        /// Sets current position to the position dictated by specified <paramref name="cfi"/>.
        /// </summary>
        /// <param name="cfi">../6/4!/1:115,/5:178/1:15,/3:28</param>
        /// <param name="updateBackPageStack">If true, update the back page stack; otherwise, do not.</param>
        public void GoToCfi(string cfi, bool updateBackPageStack)
        {
            DocumentPageManager.JumpToCfi(cfi, updateBackPageStack);
            UpdateLocationIndicators();
        }

        /// <summary>
        /// Sets current position and rendering to the <paramref name="page"/> 
        /// </summary>
        /// <param name="page">Page number.</param>
        /// <param name="updateBackPageStack">If true, update the back page stack; otherwise, do not.</param>
        public void GoToPage(double page, bool updateBackPageStack)
        {
            DocumentPageManager.JumpToPage(page, updateBackPageStack);
            UpdateLocationIndicators();
        }

        /// <summary>
        /// Sets current position and rendering to the the <paramref name="page"/>
        /// avoids explicit conversion to double.
        /// One-based; Will throw an exception if invalid!
        /// </summary>
        /// <param name="page">The page to go to (one-based)</param>
        public void GoToHumanReadablePage(int page)
        {
            DocumentPageManager.CurrentHumanReadablePage = page;
            UpdateLocationIndicators();
        }

        /// <summary>
        /// Returns true if the human readable page index is within range of available
        /// pages. 1-based; false if invalid.
        /// </summary>        
        public bool IsPageWithinHumanReadableRange(int page)
        {
            return page >= 1 && page <= (int)DocumentPageManager.TotalPages;
        }

        /// <summary>
        /// Makes the custom setters of the document position ignore changes
        /// </summary>
        public void DisablePositionChanges()
        {
            if (m_documentPosition != null)
                m_documentPosition.ChangesEnabled = false;
        }

        /// <summary>
        /// Create a document from the specified library item.
        /// </summary>
        public bool CreateDocument(DocumentLibraryItem libraryItem)
        {
            // The same lock guards the cloud sync identifier everywhere, so a background position
            // lookup never compares against an identifier that is half reset while a new book
            // loads.
            lock (m_cloudSyncBookIdentifier)
            {
                // If creation fails, nothing below runs, so the previous library item, zoom
                // manager and page manager stay as they were.
                if (!Document.Create(libraryItem, false))
                    return false;

                m_libraryItem = libraryItem;
                // The previous zoom manager is passed in, so the type characteristics can reuse or
                // replace it for the new book.
                m_zoomManager = m_libraryItem.TypeCharacteristics.CreateZoomManager(m_zoomManager, Document, DocumentPage);
                m_libraryItem.TypeCharacteristics.SetMainWindowControls(DocumentPage);
                m_libraryItem.TypeCharacteristics.CreateImage(this, DocumentPage, m_zoomManager);
                ApplyFontSizeSetting();

                m_libraryItem.AnnotationFile.Load();
                m_libraryItem.AnnotationFile.HighlightAnnotations(Document);

                //The PageManager is not valid until a document is created.
                DocumentPageManager = Document.PageManager;

                //Doing this will let us get access to PageChange Updates
                DocumentPageManager.UpdatePageRenderMethod = UpdatePageRender;
                DocumentPageManager.BeforePageChangeMethod = BeforePageChange;

                // The position object wraps the new page manager, so it has to be rebuilt after
                // the page manager is taken.
                m_documentPosition = new DocumentPosition(this, DocumentPageManager);
                Document.IsSpineRightToLeft();
                IsDocumentLoaded = true;

                OnPropertyChanged("CurrentHumanReadablePageText");
                OnPropertyChanged("LocationText");
                OnPropertyChanged("PercentageText");
                OnPropertyChanged("TotalPagesText");
                // Position changes are switched on only after the location properties have been
                // raised, so the slider's first update does not feed back as a navigation.
                m_documentPosition.ChangesEnabled = true;

                OnPropertyChanged("BookTitle");

                m_tocItems.Clear();
                Document.TOCItems.ForEach(t =>
                    {
                        m_tocItems.Add(new TocTreeViewItem(t));
                    });
                OnPropertyChanged("TocItems");

                DocumentPage.ResetNoteType();

                // The order is set before the type, as the field notes require, because a
                // by-formatted-book order only ever shows by location.
                m_currentlyShowingNoteOrder = AnnotationOrder.ByLocation;
                m_currentlyShowingNoteType = null;
                m_notes = m_libraryItem.AnnotationFile.GetAnnotations(m_currentlyShowingNoteType,
                    m_currentlyShowingNoteOrder, this);
                OnPropertyChanged("Notes");

                // Update book information
                OnPropertyChanged("BookAuthor");
                OnPropertyChanged("BookPublisher");
                OnPropertyChanged("BookLastReadDate");
                OnPropertyChanged("BookDateAdded");
                OnPropertyChanged("BookFormat");
                OnPropertyChanged("BookImage");
                OnPropertyChanged("LoanVisibility");
                OnPropertyChanged("RemainingLoanDays");
                OnPropertyChanged("LoanExpirationDate");
                OnPropertyChanged("IsLoan");

                // Update available permissions
                RefreshPermissions();

                // No more searching from the last time
                if (m_searchQuery != null)
                    m_searchQuery.Dispose();
                m_searchQuery = null;

                OnPropertyChanged("FoundSearchTerms");

                OnPropertyChanged("Print");

                // Last but not least - set the book's cloud sync identifier
                m_cloudSyncBookIdentifier.ResetIdentifier(
                    m_libraryItem.Filename,
                    m_permissionSet != null ? m_permissionSet.ResourceId : string.Empty);

                return true;
            }
        }

        /// <summary>
        /// Recreate the current document.
        /// </summary>
        public void RecreateDocument()
        {
            // Save the book location bookmark
            string bookmarkStr = Document.GetBookmarkFromCurrentLocation();

            // The bookmark is taken before creating the document again, because re-creation resets
            // the position; it is then restored on the new page manager.
            if (!Document.Create(m_libraryItem, true)) return;

            m_libraryItem.TypeCharacteristics.CreateImage(this, DocumentPage, m_zoomManager);
            m_libraryItem.AnnotationFile.HighlightAnnotations(Document);

            // The new page manager is wired up as in CreateDocument.
            DocumentPageManager = Document.PageManager;
            DocumentPageManager.UpdatePageRenderMethod = UpdatePageRender;
            DocumentPageManager.BeforePageChangeMethod = BeforePageChange;
            m_documentPosition = new DocumentPosition(this, DocumentPageManager);
            m_documentPosition.ChangesEnabled = true;

            DocumentPageManager.NavigateToBookmark(bookmarkStr,false);

            ApplyFontSizeSetting();

            // Update Toc for modalities that use it
            DocumentPage.SuspendTableOfContentsSelection();
            m_tocItems.Clear();
            Document.TOCItems.ForEach(t => 
                {
                    m_tocItems.Add(new TocTreeViewItem(t));
                });
            OnPropertyChanged("TocItems");
            DocumentPage.ResumeTableOfContentsSelection();
        }

        /// <summary>
        /// Search the document for a specified <paramref name="searchTerm"/>.
        /// </summary>
        public void Search(string searchTerm)
        {
            // Chomp BOM's
            string term = searchTerm;

            // A leading byte order mark is removed so that it does not become part of the query.
            if (term.Length > 0 && term[0] == '\uFEFF')
                term = term.Substring(1);

            try
            {
                SearchAnalyticsEvent searchAnalyticsEvent = new SearchAnalyticsEvent(m_libraryItem, term);
                JalsaVel.SyncAndAnalytics.AnalyticsEngine.Instance.AddAnalyticsEvent(searchAnalyticsEvent);
            }
            catch (Exception)
            {
            }

            // The previous query is disposed before it is replaced, which lets it release the
            // native resources and highlights it holds.
            if (m_searchQuery != null)
                m_searchQuery.Dispose();

            // Create a new query
            m_searchQuery = new JalsaVel.Reader.SearchQuery(term, Document);
            
            // Search for terms
            NativeCommandExecutor.Instance.ExecuteNativeTask(GetMoreSearchHits, null,
                (actionResult) =>
                {
                    ShowMoreSearchHits(actionResult);
                });
        }

        /// <summary>
        /// Check if search query is currently running.
        /// </summary>
        public bool IsCurrentlySearching()
        {
            // This checks the flag and sets it under one lock, so only the first caller gets false
            // and goes on to search; every later caller gets true until the results have been
            // shown.
            lock (m_searchGuard)
            {
                // Are we currently searching?
                if (m_searchGuard.CurrentlySearching)
                    return true;

                // We are not. Mark that we will
                m_searchGuard.CurrentlySearching = true;
                return false;
            }
        }

        private Object GetMoreSearchHits(Object obj)
        {
            m_searchQuery.FindMoreHits();
            return null;
        }

        private void ShowMoreSearchHits(Object result)
        {
            // We are done
            OnPropertyChanged("FoundSearchTerms");

            DocumentPage.ShowSearchResultsList(!m_searchQuery.NoHits,
                !m_searchQuery.WasBookFullySearched);
            
            // The flag is cleared only after the results list is updated, so a new search cannot
            // start while the old results are still being shown.
            lock (m_searchGuard)
            {
                m_searchGuard.CurrentlySearching = false;
            }
        }

        /// <summary>
        /// Find additional search hits (for scrolling to end).
        /// </summary>
        public void FindMoreSearchHits()
        {           
            // Search for terms
            NativeCommandExecutor.Instance.ExecuteNativeTask(GetMoreSearchHits, null, 
                (actionResult) =>
                {
                    ShowMoreSearchHits(actionResult);
                });
        }

        /// <summary>
        /// Navigate to a specified result in the <see cref="FoundSearchTerms"/>.
        /// Updates the back page stack.
        /// </summary>
        /// <param name="index">Zero-based index of the search result.</param>
        public void NavigateToSearchResult(int index)
        {
            if (index < 0)
                return;
                        
            // The previous result is lowlighted before navigating, so that only one search result
            // is highlighted at a time.
            m_searchQuery.LowlightCurrentResult();

            NavigateToLocation(m_searchQuery.GetResultLocation(index), true);

            m_searchQuery.HighlightResult(index);
        }

        /// <summary>
        /// Navigates to a specified <paramref name="location"/>.
        /// Will update indicators.
        /// Will perform any necessary <paramref name="updateBackPageStack"/>
        ///calls.
        /// </summary>
        /// <param name="location">Location to navigate to.</param>
        /// <param name="updateBackPageStack">True indicates this is no ordinary navigation
        /// (i.e. will affect back page operation).</param>
        public void NavigateToLocation(Location location, bool updateBackPageStack)
        {
            DocumentPageManager.JumpToLocation(location, updateBackPageStack);
            UpdateLocationIndicators();                
        }

        public void NavigateToBookmark(string bookmark)
        {
            // Only the text before the first " : " is the location; the part after it is ignored.
            // A bookmark made only of separators leaves no entries, so indexing it throws.
            string locationText = bookmark.Split(new string[] { " : " }
                 , StringSplitOptions.RemoveEmptyEntries)[0];

            DocumentPageManager.NavigateToBookmark(locationText, true);
            UpdateLocationIndicators();
        }

        /// <summary>
        /// Navigates to a specified <paramref name="range"/>.
        /// and do a highlight
        /// </summary>
        /// <param name="range">Range to navigate to.</param>        
        public void NavigateToRange(Range range)
        {
            Document.HighlightAndNavigateToRange(range,
                NavigateToRangeDone);
        }

        private void NavigateToRangeDone(Object rangeObj)
        {
            OnPropertyChanged("CurrentHumanReadablePageText");
            OnPropertyChanged("LocationText");
            OnPropertyChanged("PercentageText");
        }

        /// <summary>
        /// Mouse click in the document area.
        /// </summary>
        public Location HitTest(double x, double y)
        {
            return Document.HitTest(x, y);
        }


        /// <summary>
        /// Markes/Records the current text selection as highlighted (useful for any later operations)
        /// </summary>
        public void SelectText(Range range)
        {
            m_selectedText = new SelectedText(range, Document);
            m_selectedText.MarkSelectedText();
        }

        /// <summary>
        /// Call this to kill the text selection (when mouse button goes up)
        /// </summary>
        public void RemoveTextSelection()
        {
            if (m_selectedText == null)
                return;

            m_selectedText.UnmarkSelectedText();
            m_selectedText.Dispose();
            m_selectedText = null;
        }

        // Select a single word based on a click
        public void SelectWord(Location location)
         { 
            // Figure out surrounding words and pick the closest one

            using (WordSelection before = new WordSelection(Document, location, false), 
                after = new WordSelection(Document, location, true))
            {
                if (!before.IsValid || !after.IsValid)
                    return;

                // If they are the same
                if (before.PointsToSameLocations(after))
                {
                    SelectText(before.GetRange());
                    return;
                }

                // Select them by proximity
                if (before.Diff > after.Diff)
                {
                    SelectText(before.GetRange());
                }
                else
                {
                    SelectText(after.GetRange());
                }
            }
         }


        /// <summary>
        /// SaveAs last read position.
        /// </summary>
        public void SaveLastReadPosition()
        {
            if (m_libraryItem == null) return;

            PersistentSettings.Instance.LastDocumentName = m_libraryItem.ContentRecord.Uri.LocalPath;
            string currentPosition = Document.GetBookmarkFromCurrentLocation();

            // The page number is taken from the same bookmark that is saved, so the two always
            // describe one position.
            int pageNumber = (int)Document.GetPageNumberFromBookmark(currentPosition);

            m_libraryItem.ContentRecord.LastRead = new DocumentLastRead(currentPosition, pageNumber.ToString());

            if (DocumentPage.BookReadingStartTime != null)
            {
                DateTime currentTime = DateTime.UtcNow;
                // The session time is added in whole seconds, and any fraction of a second is
                // dropped; a 90.7 s session adds 90.
                TimeSpan timeInterval = currentTime - (DateTime)DocumentPage.BookReadingStartTime;
                m_libraryItem.ContentRecord.PrivateData.TotalTimeSpent += (int)timeInterval.TotalSeconds;
            }

            m_libraryItem.Save();
        }

        public void SaveFirstReadDate()
        {
            if ( m_libraryItem == null ) return;

            m_libraryItem.ContentRecord.PrivateData.SetFirstReadDate();
        }

        /// <summary>
        /// Locate the fonts available on the system and set up Fonts Array
        /// </summary>
        public void UpdateFontList()
        {           
            OnPropertyChanged("Fonts");
        }

        /// <summary>
        /// Set the show page number value
        /// </summary>
        public void ShowPageNumbers(bool shouldShow)
        {
            Document.ShowPageNumbers(shouldShow);
        }

        /// <summary>
        /// Apply the font size setting from the persistent settings
        /// for the current document.
        /// </summary>
        public void ApplyFontSizeSetting()
        {
            m_libraryItem.TypeCharacteristics.ApplyFontSizeSetting(Document);
        }

        /// <summary>
        /// Check if the document page manager thinks there is a
        /// possibility to navigate backward or forward (check for
        /// next and previous link boxes).
        /// </summary>
        public bool IsPointInLinkBox(Point position)
        {
            return DocumentPageManager.IsPointInsideLinkBox(position);
        }

        /// <summary>
        /// Instructs the document to process user mouse click on a
        /// navigation control (next/previous).
        /// </summary>
        public void ProcessMouseClick(Point position)
        {
            if (!DocumentPageManager.CheckIfNavigationIsPossible()) return;            
            
            // The position is captured before the click is passed on, so a click that navigates
            // can push the page it came from onto the back stack.
            BackPage curPosition = new BackPage(DocumentPageManager);

            // The navigation flag is cleared first so that afterwards it reflects only this click.
            Document.ResetNavigationFlag();
            IntPtr mouseHandle = NativeCommandExecutor.Instance.CreateMouseEvent(
                3,// Left Button Click
                1, 0, (int)position.X, (int)position.Y);
                        
            // The click can raise an error report from the native layer, which is suppressed for
            // this one call only; the next line switches that back on right after.
            ErrorHandler.Instance.IgnoreNextRmsdkError();
            Document.HandleEvent(mouseHandle);
            ErrorHandler.Instance.DoNotIgnoreNextRmsdkError();

            bool navFlag = Document.CheckNavigationFlag();

            IntPtr urlLink = Document.GetLastMouseLocationInfo();
            // Two extra characters leave room for the terminator in the buffer that the native
            // call fills.
            StringBuilder sb = new StringBuilder(NativeCommandExecutor.Instance.GetLinkUrlSize(urlLink) + 2);
            NativeCommandExecutor.Instance.GetLinkUrl(urlLink, sb, sb.Capacity);
            string url = sb.ToString();
            if (!string.IsNullOrEmpty(url))
            {
                // Only links with these schemes are opened in the shell, and a matching link is
                // opened instead of being treated as page navigation.
                foreach (string scheme in s_acceptedUrlSchemes)
                {
                    if (url.StartsWith(scheme + ":"))
                    {
                        Process.Start(url);
                        return;
                    }
                }
            }
            //Rendering has changed, which suggests some kind of page navigation occurred.
            //When this happens, we need to set up the new location and update the back page stack.
            //This wont happen with a scroll, where we want to track the page number too.
            if (navFlag)
            {
                DocumentPageManager.UpdatePositionRelatedItems();
                DocumentPageManager.UpdateBackPageStack(curPosition);
                UpdateLocationIndicators();
            }
        }

        /// <summary>
        /// The url schemes the app considers acceptable if the url schemes match we
        /// shell out and navigate to the page.
        /// </summary>
        private static readonly string[] s_acceptedUrlSchemes = new string[] {"http", "https", "ftp", "ftps", "mailto"};

        /// <summary>
        /// Delete this book (from disk and memory).
        /// </summary>
        public void DeleteBook()
        {
            Document.Unload();
            // The document is unloaded before the files are deleted, and the library item is then
            // dropped.
            m_libraryItem.Delete();
            m_libraryItem = null;
        }

        /// <summary>
        /// Return the loan if this is a loan element.
        /// </summary>        
        public bool ReturnBook()
        {
            using (LoanReturner returner = new LoanReturner(m_libraryItem.ContentRecord.PrivateData.LoanId))
            {
                return returner.ReturnLoan();
            }
        }

        /// <summary>
        /// Gets rid of memory residing representation of the current document.
        /// Does NOT delete any content from disk.
        /// </summary>
        public void UnloadBook()
        {
            if (Document != null)
                Document.Unload();
            if (m_libraryItem != null)
                m_libraryItem = null;
        }

        /// <summary>
        /// Update the notes UI to show only the specified note type.
        /// </summary>        
        public void ChangeNoteType(AnnotationType? annotationType)
        {
            m_currentlyShowingNoteType = annotationType;
            m_notes = m_libraryItem.AnnotationFile.GetAnnotations(m_currentlyShowingNoteType,
                m_currentlyShowingNoteOrder, this);
            OnPropertyChanged("Notes");
        }

        /// <summary>
        /// Shows notes sorted in a specified by <paramref name="annotationOrder"/>.
        /// </summary>  
        public void ChangeNoteOrder(AnnotationOrder annotationOrder)
        {
            m_currentlyShowingNoteOrder = annotationOrder;
            m_notes = m_libraryItem.AnnotationFile.GetAnnotations(m_currentlyShowingNoteType,
                m_currentlyShowingNoteOrder, this);
            OnPropertyChanged("Notes");
        }

        /// <summary>
        /// Update our view of the permissions attached to this book.
        /// </summary>
        private void RefreshPermissions()
        {
            // The set is fetched anew from the document rather than changed in place, so any count
            // already used up is reflected here.
            m_permissionSet = Document.RefreshPermissions();
            OnPropertyChanged("BookPermissionDescriptions");
        }

        /// <summary>
        /// Give the current document the wheel scroll data.
        /// </summary>        
        public void ProcessMouseWheel(MouseWheelEventArgs e)
        {
            m_libraryItem.TypeCharacteristics.ProcessMouseWheel
                (this, DocumentPage, e);
        }

        /// <summary>
        /// Insert a rmsdk event for the beginning
        /// or ending of the current document read
        /// (document lifespan).
        /// </summary>        
        public void RegisterDocumentAnalyticsEvent(bool didStartReading)
        {            
            DocumentReadAnalyticsEvent readEvent = new DocumentReadAnalyticsEvent(didStartReading, m_libraryItem);
            JalsaVel.SyncAndAnalytics.AnalyticsEngine.Instance.AddAnalyticsEvent(readEvent);            
        }

        /// <summary>
        /// Insert a rmsdk annotation event for an updated annotation.
        /// </summary>
        /// <param name="updatedAnnotation"></param>
        public void RegisterAnnotationUpdateAnalyticsEvent(Annotation updatedAnnotation)
        {
            try
            {
                HighlightAnalyticsEvent highlightEvent = new HighlightAnalyticsEvent(HighlightEventType.Update, updatedAnnotation, Document, m_libraryItem);
                JalsaVel.SyncAndAnalytics.AnalyticsEngine.Instance.AddAnalyticsEvent(highlightEvent);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Retrieve the last position for the current book directly from Adobe's cloud server.
        /// This function must run on a non-UI thread.
        /// </summary>
        /// <returns>The page result token or null if something went wrong or we are dealing
        /// with an old book position.</returns>
        public PageResultToken RetrieveCloudLastPosition(CloudSyncBookIdentifier originalCloudSyncBookIdentifier)
        {
            try
            {
                string currentPosition = Document.GetCfiFromCurrentLocation();

                PageResultToken token = CloudService.Instance.RetrieveLastPage(originalCloudSyncBookIdentifier, currentPosition);

                // By the time the network call returns, the user may have opened another book; a
                // result for the old identifier would move the wrong book, so it is thrown away.
                lock (m_cloudSyncBookIdentifier)
                {
                    // if the document has already changed, bail
                    if (m_cloudSyncBookIdentifier.Identifier != originalCloudSyncBookIdentifier.Identifier)
                        return null;

                    // if the request didn't take so long as to invalidate cloud documents that came after,
                    // don't forget to enqueue so we won't try to request the same timestamp over and over.
                    if (m_libraryItem.ContentRecord.PrivateData.TimestampQueue.IsTimestampPresent(token.SaveDate))
                        return null;

                    m_libraryItem.ContentRecord.PrivateData.TimestampQueue.EnqueueTimestamp(token.SaveDate);

                    return token;
                }
            }
            catch (Exception)
            {
                // just bail if anything happens
                return null;
            }            
        }

        /// <summary>
        /// Thread-safe method to get a copy of the CloudSyncBookIdentifier for the current document.
        /// </summary>
        public CloudSyncBookIdentifier CopyCurrentCloudSyncBookIdentifier()
        {
            lock (m_cloudSyncBookIdentifier)
            {
                // A copy is returned so that the caller can compare against it later, without
                // holding a reference that a new book would reset.
                return new CloudSyncBookIdentifier(m_cloudSyncBookIdentifier);                            
            }
        }

        /// <summary>
        /// Thread-safe method to reset the CloudSyncBookIdentifier, because something has changed.
        /// </summary>
        public void ResetCloudSyncBookIdentifier()
        {
            lock (m_cloudSyncBookIdentifier)
            {
                m_cloudSyncBookIdentifier.ResetIdentifier();
            }
        }

        /// <summary>
        /// Given a specified <paramref name="key"/> press, execute boint navigation.
        /// </summary>
        /// <returns>False indicates unsupported key.</returns>
        public bool ProcessCursorKey(Key key)
        {
            return ((Keyboard.Modifiers == ModifierKeys.None) && 
                m_libraryItem.TypeCharacteristics.ProcessCursorKey(key, this, DocumentPage));
        }

        /// <summary>
        /// Switch the zoom mode of this book
        /// </summary>
        public void SwitchZoomMode(ZoomModes zoomMode)
        {
            m_zoomManager.SwitchZoomMode(zoomMode);
        }

        /// <summary>
        /// <see cref="DocumentLibraryItem.AreThereExportableNotes"/>
        /// </summary>
        public bool AreThereExportableNotes()
        {
            return m_libraryItem.AnnotationFile.AreThereExportableNotes;
        }

        /// <summary>
        /// <see cref="DocumentLibraryItem.ExportAnnotationFile"/>
        /// </summary>
        public void ExportAnnotationFile(String filename)
        {
            m_libraryItem.ExportAnnotationFile(filename, m_currentlyShowingNoteOrder, this, m_permissionSet);
            RefreshPermissions();
        }

        /// <summary>
        /// Process mouse wheel scroll via scroll buttons held down
        /// </summary>
        public void ProcessScrollButtonPress(bool isScrollDown)
        {
            m_libraryItem.TypeCharacteristics.ProcessScrollButtonPress(this, DocumentPage, isScrollDown);
        }

        #endregion
    }
   
}
