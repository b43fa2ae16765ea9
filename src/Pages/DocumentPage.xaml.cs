using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;
using Microsoft.Win32;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// The reading page: the page image with its mouse modes, one control per reader command, the
    /// location bar and the left panel (contents, notes, search).
    /// </summary>
    public partial class DocumentPage : Page, IDocumentPage, IKeyProcessor
    {
        #region Fields

        private const double c_defaultImageMargin = 10;
        private const int c_bookmarkToastSeconds = 2;

        /// <summary>
        /// Note type filter by position in the type combo box: all, bookmarks, highlights, notes.
        /// </summary>
        private static readonly AnnotationType?[] s_noteTypes =
            {
                null,
                AnnotationType.Bookmark,
                AnnotationType.Highlight,
                AnnotationType.Note
            };

        /// <summary>
        /// Note order by position in the order combo box.
        /// </summary>
        private static readonly AnnotationOrder[] s_noteOrders =
            {
                AnnotationOrder.ByLocation,
                AnnotationOrder.ByDate
            };

        private readonly ReadingDocumentPageMode m_readingMode;
        private readonly DrawingDocumentPageMode m_drawingMode;
        private DocumentPageMode m_currentMode;

        private readonly DocPageLeftPanelController m_leftPanelController;
        private readonly Dictionary<ZoomModes, MenuItem> m_zoomModeMenuItems;
        private readonly DispatcherTimer m_bookmarkToastTimer;

        // Settings object of the open book, made by its type characteristics
        private DocumentSettings m_documentSettings;

        private bool m_isTableOfContentsSelectionSuspended;
        private bool m_isResettingNoteFilters;

        #endregion

        #region Constructor

        public DocumentPage()
        {
            InitializeComponent();

            // The view model knows the page before the bindings start asking its commands whether
            // they can run (the note commands read the selected note from the page).
            ReaderViewModel viewModel = ((ViewModelLocator)Application.Current.FindResource("viewModelLocator")).ReaderViewModel;
            viewModel.DocumentPage = this;
            DataContext = viewModel;

            m_readingMode = new ReadingDocumentPageMode(ViewModel, PageImage);
            m_drawingMode = new DrawingDocumentPageMode(DrawSurface, this, ViewModel);
            m_currentMode = m_readingMode;

            m_leftPanelController = new DocPageLeftPanelController();
            m_leftPanelController.AddLeftPanelItem(DocPageLeftPanel.TableOfContents,
                new StackPanelLeftPanelItem(TableOfContentsPanel, LeftPanelTitle, "TableOfContentsSubTitle"));
            m_leftPanelController.AddLeftPanelItem(DocPageLeftPanel.Notes,
                new StackPanelLeftPanelItem(NotesPanel, LeftPanelTitle, "NotesSubTitle"));
            m_leftPanelController.AddLeftPanelItem(DocPageLeftPanel.Search,
                new StackPanelLeftPanelItem(SearchPanel, LeftPanelTitle, "SearchSubTitle"));

            m_zoomModeMenuItems = new Dictionary<ZoomModes, MenuItem>
                {
                    { ZoomModes.FitToPage, FitToPageMenuOption },
                    { ZoomModes.FitToWidth, FitToWidthMenuOption },
                    { ZoomModes.ZoomLevel0, ZoomLevel0MenuOption },
                    { ZoomModes.ZoomLevel1, ZoomLevel1MenuOption },
                    { ZoomModes.ZoomLevel2, ZoomLevel2MenuOption },
                    { ZoomModes.ZoomLevel3, ZoomLevel3MenuOption }
                };

            m_bookmarkToastTimer = new DispatcherTimer();
            m_bookmarkToastTimer.Interval = TimeSpan.FromSeconds(c_bookmarkToastSeconds);
            m_bookmarkToastTimer.Tick += OnBookmarkToastTimerTick;

            ChangeImageContainerMargin(null);
        }

        #endregion

        #region Properties

        public ReaderViewModel ViewModel
        {
            get { return DataContext as ReaderViewModel; }
        }

        public Window ContainingWindow
        {
            get { return Window.GetWindow(this); }
        }

        public int SelectedNoteIndex
        {
            get { return NotesList.SelectedIndex; }
        }

        /// <summary>
        /// UTC start of the current reading session: set when the page shows a book, cleared when
        /// the session's time has been saved.
        /// </summary>
        public DateTime? BookReadingStartTime { get; private set; }

        public ScrollViewer ScrollViewerControl
        {
            get { return PageScrollViewer; }
        }

        /// <summary>
        /// The scroll viewer's viewport less the image margin. Before the first layout the viewport
        /// has no size yet, so the main window's size stands in for it.
        /// </summary>
        public Size ImageDrawingAreaSize
        {
            get
            {
                double width = PageScrollViewer.ViewportWidth;
                double height = PageScrollViewer.ViewportHeight;
                if ((width <= 0 || height <= 0) && Application.Current.MainWindow != null)
                {
                    width = Application.Current.MainWindow.ActualWidth;
                    height = Application.Current.MainWindow.ActualHeight;
                }

                Thickness margin = ImageContainer.Margin;
                return new Size(Math.Max(0, width - margin.Left - margin.Right),
                                Math.Max(0, height - margin.Top - margin.Bottom));
            }
        }

        public bool ShowScrollBar
        {
            set
            {
                ShowHorizontalScrollBar = value;
                ShowVerticalScrollBar = value;
            }
        }

        public bool ShowHorizontalScrollBar
        {
            set { PageScrollViewer.HorizontalScrollBarVisibility = value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden; }
        }

        public bool ShowVerticalScrollBar
        {
            set { PageScrollViewer.VerticalScrollBarVisibility = value ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden; }
        }

        public bool IsZoomInButtonEnabled
        {
            set { ZoomInButton.IsEnabled = value; }
        }

        public bool IsZoomOutButtonEnabled
        {
            set { ZoomOutButton.IsEnabled = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Opens a book on this page. A session running on the shown page is saved first and a new
        /// one starts after; the caller navigates here when this returns true.
        /// </summary>
        public bool OpenLibraryItem(DocumentLibraryItem libraryItem)
        {
            bool wasReading = BookReadingStartTime != null;
            if (wasReading)
            {
                EndReading();
            }
            SetReadingMode();
            // The last book's drawing goes; the new book's page loads its own when it is shown.
            DrawSurface.Children.Clear();
            // The last book's selection goes while its page image is still the one shown.
            ViewModel.RemoveTextSelection();
            InvalidateSelection();

            bool opened = ViewModel.CreateDocument(libraryItem);
            if (opened)
            {
                // The new book starts on its first page, with no page to go back to.
                UpdateLocationSliderPosition(0);
                DisplayBackButton(null);
                m_documentSettings = libraryItem.TypeCharacteristics.CreateSettingsObject(ViewModel, this);
                DrawingPanel.Visibility = ViewModel.IsDrawable ? Visibility.Visible : Visibility.Collapsed;
                NoSearchHitsText.Visibility = Visibility.Collapsed;
                MoreSearchHitsButton.Visibility = Visibility.Collapsed;

                ViewModel.NavigateToLastReadPosition();
                ViewModel.SaveFirstReadDate();
                if (CloudService.Instance.IsEnabled)
                {
                    // The cloud is asked off the UI thread; a newer position it holds is shown on it.
                    ReaderViewModel viewModel = ViewModel;
                    CloudSyncBookIdentifier bookIdentifier = viewModel.CopyCurrentCloudSyncBookIdentifier();
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        PageResultToken token = viewModel.RetrieveCloudLastPosition(bookIdentifier);
                        if (token != null)
                            Dispatcher.BeginInvoke(new Action(() => viewModel.GoToCfi(token.Cfi, true)));
                    });
                }
            }

            if (wasReading)
            {
                StartReading();
            }
            return opened;
        }

        public void EnterFullScreen()
        {
            FullScreenMenuOption.Header = App.GetString("ExitFullScreenMenuOption");
        }

        public void ExitFullScreen()
        {
            FullScreenMenuOption.Header = App.GetString("FullScreenMenuOption");
        }

        /// <summary>
        /// F11 toggles full screen; other keys go to the view model's cursor key handling. Keys
        /// typed into a text box stay there.
        /// </summary>
        public bool ProcessKey(Key key)
        {
            if (Keyboard.FocusedElement is TextBox)
                return false;

            if (Keyboard.Modifiers == ModifierKeys.None && key == Key.F11)
            {
                App.Instance.ToggleFullScreen();
                return true;
            }

            return ViewModel.IsDocumentLoaded && ViewModel.ProcessCursorKey(key);
        }

        public void DisplayBookmarkToast(string pageNumber)
        {
            BookmarkToast.Text = string.Format(App.GetString("BookmarkToastMask"), pageNumber);
            BookmarkToast.Visibility = Visibility.Visible;
            m_bookmarkToastTimer.Stop();
            m_bookmarkToastTimer.Start();
        }

        public void DisplayBackButton(int? pageNumber)
        {
            if (pageNumber == null)
            {
                BackPageButton.Visibility = Visibility.Collapsed;
                return;
            }
            BackPageButton.Content = string.Format(App.GetString("BackPageButtonMask"), pageNumber.Value);
            BackPageButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hands the mouse to the drawing mode with the given tool.
        /// </summary>
        public void SetDrawingTool(DrawingTool drawingTool)
        {
            m_drawingMode.DrawingTool = drawingTool;
            m_currentMode = m_drawingMode;
            DrawSurface.IsHitTestVisible = true;
        }

        /// <summary>
        /// Leaves the drawing mode; a drawing not yet saved is saved for the page.
        /// </summary>
        public void ReleaseDrawing(int page, string fileName)
        {
            if (m_drawingMode.DrawingHappened)
            {
                SaveDrawing(page, fileName);
                m_drawingMode.ResetDrawingHappened();
            }
            SetReadingMode();
        }

        /// <summary>
        /// Shows the page's saved drawing, if any, as the only content of the drawing surface.
        /// </summary>
        public void LoadDrawing(int page, string fileName)
        {
            DrawSurface.Children.Clear();

            string drawingFilename = AppSettings.CreateDrawingFilename(fileName, page, false);
            if (!File.Exists(drawingFilename))
                return;

            // The file is read whole at once and not cached, so the next save can replace it.
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
            bitmap.UriSource = new Uri(drawingFilename);
            bitmap.EndInit();

            Image drawing = new Image();
            drawing.Source = bitmap;
            drawing.Stretch = Stretch.Fill;
            drawing.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = DrawSurface });
            drawing.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = DrawSurface });
            DrawSurface.Children.Add(drawing);
        }

        /// <summary>
        /// Saves the drawing surface (the loaded drawing and the new strokes) as the page's PNG.
        /// </summary>
        public void SaveDrawing(int page, string fileName)
        {
            int width = (int)Math.Ceiling(DrawSurface.ActualWidth);
            int height = (int)Math.Ceiling(DrawSurface.ActualHeight);
            if (width <= 0 || height <= 0)
                return;

            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(DrawSurface);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (FileStream stream = File.Create(AppSettings.CreateDrawingFilename(fileName, page, true)))
            {
                encoder.Save(stream);
            }
        }

        public void UpdateLocationSliderPosition(double fraction)
        {
            LocationSlider.Value = fraction;
        }

        public void InvalidateSelection()
        {
            m_readingMode.InvalidateSelection();
        }

        /// <summary>
        /// Takes up the document's new image, which may be another bitmap, and lays the page out again.
        /// </summary>
        public void ForceLayout()
        {
            BindingExpression imageBinding = PageImage.GetBindingExpression(Image.SourceProperty);
            if (imageBinding != null)
                imageBinding.UpdateTarget();
            PageImage.InvalidateVisual();
            UpdateLayout();
        }

        /// <summary>
        /// Shows all notes in location order again, as the view model does for a new book.
        /// </summary>
        public void ResetNoteType()
        {
            m_isResettingNoteFilters = true;
            NoteTypeComboBox.SelectedIndex = 0;
            NoteOrderComboBox.SelectedIndex = 0;
            m_isResettingNoteFilters = false;
        }

        public void SuspendTableOfContentsSelection()
        {
            m_isTableOfContentsSelectionSuspended = true;
        }

        public void ResumeTableOfContentsSelection()
        {
            m_isTableOfContentsSelectionSuspended = false;
        }

        public void ShowSearchResultsList(bool hasHits, bool moreHitsAvailable)
        {
            NoSearchHitsText.Visibility = hasHits ? Visibility.Collapsed : Visibility.Visible;
            MoreSearchHitsButton.Visibility = moreHitsAvailable ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ChangeImageContainerMargin(Thickness? margin)
        {
            ImageContainer.Margin = margin ?? new Thickness(c_defaultImageMargin);
        }

        public void ShowZoomButtons(bool show)
        {
            Visibility visibility = show ? Visibility.Visible : Visibility.Collapsed;
            ZoomButtonsPanel.Visibility = visibility;
            ZoomMenu.Visibility = visibility;
        }

        public void SetScrollViewerBackground(Brush brush)
        {
            PageScrollViewer.Background = brush;
        }

        public void UpdateZoomModeCheck(ZoomModes? oldZoomMode, ZoomModes? newZoomMode)
        {
            if (oldZoomMode != null)
                m_zoomModeMenuItems[oldZoomMode.Value].IsChecked = false;
            if (newZoomMode != null)
                m_zoomModeMenuItems[newZoomMode.Value].IsChecked = true;
        }

        /// <summary>
        /// Font zoom: one font size step up, unless the setting is at its largest.
        /// </summary>
        public void EnlargeFontSize()
        {
            if (UserSettings.Instance.FontSizeSetting.IsSettingAtMax)
                return;
            m_documentSettings.ChangeFontSize(UserSettings.Instance.FontSizeSetting.Setting + FontSizeZoomManager.FontSizeDelta);
            UserSettings.Instance.Save();
        }

        /// <summary>
        /// Font zoom: one font size step down, unless the setting is at its smallest.
        /// </summary>
        public void DecreaseFontSize()
        {
            if (UserSettings.Instance.FontSizeSetting.IsSettingAtMin)
                return;
            m_documentSettings.ChangeFontSize(UserSettings.Instance.FontSizeSetting.Setting - FontSizeZoomManager.FontSizeDelta);
            UserSettings.Instance.Save();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Starts the reading session of the open book, once.
        /// </summary>
        private void StartReading()
        {
            if (BookReadingStartTime != null || !ViewModel.IsDocumentLoaded)
                return;
            BookReadingStartTime = DateTime.UtcNow;
            ViewModel.RegisterDocumentAnalyticsEvent(true);
        }

        /// <summary>
        /// Saves the position and the session's reading time, then ends the session so the time is
        /// counted once.
        /// </summary>
        private void EndReading()
        {
            if (BookReadingStartTime == null)
                return;
            ViewModel.SaveLastReadPosition();
            ViewModel.RegisterDocumentAnalyticsEvent(false);
            BookReadingStartTime = null;
        }

        private void SetReadingMode()
        {
            m_currentMode = m_readingMode;
            DrawSurface.IsHitTestVisible = false;
        }

        private void OpenLeftPanel(DocPageLeftPanel panel)
        {
            m_leftPanelController.ActivateItem(panel);
            LeftPanel.Visibility = Visibility.Visible;
        }

        private void StartSearch()
        {
            string term = SearchTextBox.Text;
            if (string.IsNullOrEmpty(term) || ViewModel.IsCurrentlySearching())
                return;

            NoSearchHitsText.Visibility = Visibility.Collapsed;
            MoreSearchHitsButton.Visibility = Visibility.Collapsed;
            ViewModel.Search(term);
        }

        #endregion

        #region Event Handlers

        private void OnDocumentPageLoaded(object sender, RoutedEventArgs e)
        {
            StartReading();
        }

        private void OnDocumentPageUnloaded(object sender, RoutedEventArgs e)
        {
            EndReading();
        }

        private void OnLibraryClick(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(App.Instance.LibraryPage);
        }

        private void OnFullScreenClick(object sender, RoutedEventArgs e)
        {
            App.Instance.ToggleFullScreen();
        }

        private void OnGoToPageClick(object sender, RoutedEventArgs e)
        {
            LocationDialogBox dialog = new LocationDialogBox(ViewModel);
            dialog.Owner = ContainingWindow;
            dialog.ShowDialog();
        }

        private void OnBookSettingsClick(object sender, RoutedEventArgs e)
        {
            Window dialog;
            if (m_documentSettings is PdfSettings)
                dialog = new PdfSettingsDialogBox(m_documentSettings, this);
            else
                dialog = new EPubSettingsDialogBox(m_documentSettings, this);
            dialog.Owner = ContainingWindow;
            dialog.ShowDialog();
        }

        private void OnTableOfContentsClick(object sender, RoutedEventArgs e)
        {
            OpenLeftPanel(DocPageLeftPanel.TableOfContents);
        }

        private void OnNotesClick(object sender, RoutedEventArgs e)
        {
            OpenLeftPanel(DocPageLeftPanel.Notes);
        }

        private void OnSearchClick(object sender, RoutedEventArgs e)
        {
            OpenLeftPanel(DocPageLeftPanel.Search);
            SearchTextBox.Focus();
        }

        private void OnLeftPanelCloseClick(object sender, RoutedEventArgs e)
        {
            m_leftPanelController.ActivateItem(null);
            LeftPanel.Visibility = Visibility.Collapsed;
        }

        private void OnTableOfContentsSelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (m_isTableOfContentsSelectionSuspended)
                return;

            TocTreeViewItem item = e.NewValue as TocTreeViewItem;
            if (item == null)
                return;
            ViewModel.NavigateToLocation(item.TocItem.Location, true);
        }

        private void OnNoteTypeSelected(object sender, SelectionChangedEventArgs e)
        {
            if (m_isResettingNoteFilters || NoteTypeComboBox.SelectedIndex < 0)
                return;
            ViewModel.ChangeNoteType(s_noteTypes[NoteTypeComboBox.SelectedIndex]);
        }

        private void OnNoteOrderSelected(object sender, SelectionChangedEventArgs e)
        {
            if (m_isResettingNoteFilters || NoteOrderComboBox.SelectedIndex < 0)
                return;
            ViewModel.ChangeNoteOrder(s_noteOrders[NoteOrderComboBox.SelectedIndex]);
        }

        /// <summary>
        /// A double click on a note goes to where it starts.
        /// </summary>
        private void OnNoteDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AnnotationListBoxItem item = NotesList.SelectedItem as AnnotationListBoxItem;
            if (item == null)
                return;
            ViewModel.NavigateToBookmark(item.Annotation.Start);
        }

        /// <summary>
        /// The notes go to a text file that the user names; with none to export nothing happens.
        /// </summary>
        private void OnExportNotesClick(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.AreThereExportableNotes())
                return;

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "Text files (*.txt)|*.txt";
            saveFileDialog.DefaultExt = ".txt";
            App.Instance.DialogService.NewDialogOpened();
            bool? shouldExport = saveFileDialog.ShowDialog();
            App.Instance.DialogService.DialogClosed();
            if (shouldExport == true)
                ViewModel.ExportAnnotationFile(saveFileDialog.FileName);
        }

        private void OnSearchButtonClick(object sender, RoutedEventArgs e)
        {
            StartSearch();
        }

        private void OnSearchTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;
            StartSearch();
            e.Handled = true;
        }

        private void OnSearchResultSelected(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.NavigateToSearchResult(SearchResultsList.SelectedIndex);
        }

        private void OnMoreSearchHitsClick(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.IsCurrentlySearching())
                ViewModel.FindMoreSearchHits();
        }

        private void OnPagePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ViewModel.ProcessMouseWheel(e);
        }

        private void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ViewModel.ResizeImage();
        }

        private void OnPageMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_currentMode.OnLeftButtonDown(sender, e);
        }

        private void OnPageMouseMove(object sender, MouseEventArgs e)
        {
            m_currentMode.OnMouseMove(sender, e);
        }

        private void OnPageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            m_currentMode.OnLeftButtonUp(sender, e);
        }

        private void OnPageContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            m_currentMode.OnContextMenuOpen(sender, e);
        }

        private void OnLocationSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ViewModel.UpdateBookPosition(e.NewValue);
        }

        private void OnBookmarkToastTimerTick(object sender, EventArgs e)
        {
            m_bookmarkToastTimer.Stop();
            BookmarkToast.Visibility = Visibility.Collapsed;
        }

        #endregion
    }
}
