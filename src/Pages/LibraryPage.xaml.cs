/*
 * Runs the library screen: it shows the user's books in a thumbnail or list view, keeps a
 * collapsible "now reading" left column, and sends clicks, context-menu actions and keys either to
 * the LibraryViewModel or to navigation. Most handlers first ask the current mode object whether
 * to act, so replacing m_currentMode changes which actions work. OnDeleteBooksClick swaps in a
 * DeleteBooksLibraryPageMode, and ExitDeleteMode asks that mode for the next one. On each Loaded
 * event the page refreshes the view model and brings the left column and sort controls in line
 * with the saved settings. Only on the first Loaded event does it also run first-run work and the
 * saved command-line argument. UpdateBookOrder keeps the menu checkmarks and the order combo box
 * in step, and it uses a one-shot flag so that the combo box's own change event is ignored.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Navigation;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.NetMessaging;
using Fennovan.JalsaVel.Online;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.Pages {
  /// <summary>
  /// Interaction logic for LibraryPage.xaml
  /// </summary>
  public partial class LibraryPage : Page, ILibraryPage, IKeyProcessor {

    /// <summary>
    /// Full width of the left column when it is open. The load-time snap and both the expand and
    /// collapse animations use it.
    /// </summary>
    private const double c_nowReadingPanelSize = 350;

    /// <summary>
    /// Read from MainGrid's DataContext on every access. It is null when that context is not a
    /// LibraryViewModel.
    /// </summary>
    public LibraryViewModel ViewModel {
      get {
        return MainGrid.DataContext as LibraryViewModel;
      }
    }

    public MessageCenter MessageCenter {
      get { return m_messageCenter; }
    }

    /// <summary>
    /// Casts Parent directly, so the page must sit directly inside a Window when this is read.
    /// </summary>
    public Window ContainingWindow { get { return (Window)Parent; } }

    /// <summary>
    /// Delete mode is detected by the type of the current mode object, not by a separate flag.
    /// </summary>
    public bool IsOnDeleteMode { get { return m_currentMode is DeleteBooksLibraryPageMode; } }
    
    /// <summary>
    /// Runs once for all instances. It loads the two toggle-button images and builds the gradient
    /// used behind the thumbnail view.
    /// </summary>
    static LibraryPage() {
      s_toggleViewThumbnailButtonImage = AppSettings.GetBitmapFromAssets("bttn_views_toggle_UP.png");
      s_toggleViewListButtonImage = AppSettings.GetBitmapFromAssets("bttn_views_toggle_list_UP.png");
      Color? startColor = App.GetColor("LibraryBackgroundStartColor");
      Color? endColor = App.GetColor("LibraryBackgroundEndColor");
      // When either colour resource is absent, s_thumbnailBackground stays null.
      if (!startColor.HasValue || !endColor.HasValue)
        return;
      // Vertical gradient: start and end points share x = 0.5 and run from y = 0 to y = 1. The
      // start colour is at the top and the end colour at the bottom.
      s_thumbnailBackground = new LinearGradientBrush();
      s_thumbnailBackground.StartPoint = new Point(0.5, 0);
      s_thumbnailBackground.EndPoint = new Point(0.5, 1);
      s_thumbnailBackground.GradientStops.Add(new GradientStop(startColor.Value, 0.0));
      s_thumbnailBackground.GradientStops.Add(new GradientStop(endColor.Value, 1.0));
    }

    /// <summary>
    /// Registers itself on App.Instance and starts in normal mode before the XAML tree is built.
    /// </summary>
    public LibraryPage() {
      App.Instance.LibraryPage = this;
      m_currentMode = new NormalLibraryPageMode(this);
      InitializeComponent();

      // Web view indices 0 and 1 match OnWebView0Click and OnWebView1Click. A button is collapsed
      // when its browser page is not active.
      if (!LibraryBrowserPage.IsWebViewActive(0))
        WebView0Button.Visibility = System.Windows.Visibility.Collapsed;

      if (!LibraryBrowserPage.IsWebViewActive(1))
        WebView1Button.Visibility = System.Windows.Visibility.Collapsed;

      // hide about dialog button if not enabled
      String keepAboutDialogButtonSetting = App.GetString("AboutKeepAboutDialogButton");
      // The button stays only when the setting equals "true" exactly. The comparison is ordinal,
      // so "True" or an empty value hides it.
      if (String.IsNullOrEmpty(keepAboutDialogButtonSetting) || keepAboutDialogButtonSetting != c_keepAboutDialogButtonValue)
        AboutDialogButton.Visibility = System.Windows.Visibility.Collapsed;

      // set the logo button tooltip empty if the logo url is not specified
      if (App.GetString("LogoUrl") == AppSettings.PlaceholderText)
        ToolbarLogoButton.ToolTip = null;

      // save the command line argument if specified
      String[] args = Environment.GetCommandLineArgs();
      // Index 0 of GetCommandLineArgs is the program itself, so index 1 is the first real
      // argument. Only that one is kept, and an empty string means none. It is acted on later in
      // PerformAppStartActivities.
      m_commandLineArgument = args != null && args.Length > 1 ? args[1] : String.Empty;

      // apply the background image to the toolbar if it's specified
      ApplyImageBackground(Toolbar);

      // The message center is given the page's Dispatcher and the page itself.
      m_messageCenter = new MessageCenter(Dispatcher, this);
      m_leftPanelController = new LibPageLeftPanelController();
      // Only the now-reading panel is registered. It is activated at once, and
      // OnSecondNowReadingClick is passed as its click callback.
      m_leftPanelController.AddLeftPanelItem(LibPageLeftPanel.NowReading, new LibPageLeftPanelItem(NowReadingPanel, LeftPanelTitle, "NowReadingSubTitle", OnSecondNowReadingClick));
      m_leftPanelController.ActivateItem(LibPageLeftPanel.NowReading);
      // Indexed by DocumentLibraryOrder cast to int. The size of 4 matches the four orders
      // assigned below, so a new order needs a larger array and a new entry.
      m_sortByMenuItems = new MenuItem[4];
      m_sortByMenuItems[(int)DocumentDescription.DocumentLibraryOrder.ByTitle] = SortByTitleMenuOption;
      m_sortByMenuItems[(int)DocumentDescription.DocumentLibraryOrder.ByAuthor] = SortByAuthorMenuOption;
      m_sortByMenuItems[(int)DocumentDescription.DocumentLibraryOrder.ByAddedDate] = SortByAddedDateMenuOption;
      m_sortByMenuItems[(int)DocumentDescription.DocumentLibraryOrder.ByExpiredDate] = SortByExpiredDateMenuOption;

      // One-shot flag: UpdateBookOrder sets it, and OnDocumentOrderChanged clears it.
      m_ignoreOrderComboBoxChange = false;
      // Tells a single click from a double click on the now-reading book. A click starts the
      // one-second timer. A double click inside that second stops it and opens the book at once;
      // otherwise the tick opens it, so both paths open the same book.
      m_doubleClickTimer = new DispatcherTimer();
      m_doubleClickTimer.Tick += new EventHandler(OnDoubleClickTimerTick);
      m_doubleClickTimer.Interval = new TimeSpan(0, 0, 0, 1);
      // This is the image the toggle code sets whenever the thumbnail view becomes visible.
      ToggleViewButtonImage.Source = s_toggleViewThumbnailButtonImage;

      // Loaded can fire again when navigation returns to this page, so this flag limits
      // PerformAppStartActivities to the first load.
      m_shouldPerformAppStartActivities = true;
    }

    /// <summary>
    /// Tiles the named asset across the grid at the image's natural size, and does nothing when the
    /// setting is empty. The absolute viewport equals the bitmap size, so a 40×60 image repeats
    /// every 40 units across and every 60 down.
    /// </summary>
    public static void ApplyImageBackground(Grid toolbarGrid) {
      String toolbarImageName = App.GetString("LibraryToolbarImageName");
      if (String.IsNullOrEmpty(toolbarImageName))
        return;

      BitmapImage bitmap = new BitmapImage(new Uri("pack://application:,,,/JalsaVel;component/Assets/" + toolbarImageName));
      ImageBrush backgroundBrush = new ImageBrush(bitmap);
      backgroundBrush.Stretch = Stretch.None;
      backgroundBrush.TileMode = TileMode.Tile;
      backgroundBrush.ViewportUnits = BrushMappingMode.Absolute;
      backgroundBrush.Viewport = new Rect(0.0, 0.0, bitmap.Width, bitmap.Height);
      toolbarGrid.Background = backgroundBrush;
    }

    /// <summary>
    /// Replaces the pending argument. It only matters before the first Loaded event, because
    /// PerformAppStartActivities is the only reader and it clears the value.
    /// </summary>
    public void ResetInitialFileToOpen(String initialFile) {
      m_commandLineArgument = initialFile;
    }

    private void OnLibraryPageLoaded(object sender, RoutedEventArgs e) {
      // The lists and the now-reading data are refreshed first, because the panel logic below
      // depends on NowReadingItem.
      ViewModel.RefreshItems();
      ViewModel.RefreshNowReadingData();
      NowReadingBookButton.Visibility = ViewModel.NowReadingItem == null ? Visibility.Hidden : Visibility.Visible;
      // With no book to show, an open now-reading column is snapped shut. The animation is cleared
      // with null first, because a held animation value would override the Width set here.
      if (ViewModel.NowReadingItem == null) {
        if (m_leftPanelController.CurrentPanel == LibPageLeftPanel.NowReading) {
          ContentsGrid.ColumnDefinitions[0].BeginAnimation(ColumnDefinition.WidthProperty, null);
          ContentsGrid.ColumnDefinitions[0].Width = new GridLength(0);
          m_leftPanelController.ActivateItem(null);
        }
      } else if (!m_leftPanelController.CurrentPanel.HasValue) {
        ContentsGrid.ColumnDefinitions[0].BeginAnimation(ColumnDefinition.WidthProperty, null);
        ContentsGrid.ColumnDefinitions[0].Width = new GridLength(c_nowReadingPanelSize);
        m_leftPanelController.ActivateItem(LibPageLeftPanel.NowReading);
      }
      // Setting SelectedIndex may raise OnDocumentOrderChanged. That handler then reapplies the
      // same saved order through SwitchOrder with false. The combo box index must match the enum
      // order.
      OrderComboBox.SelectedIndex = (int)PersistentSettings.Instance.DocumentOrder;
      // Only the saved order's menu item is checked here. Unchecking the previous one happens in
      // UpdateBookOrder.
      m_sortByMenuItems[(int)PersistentSettings.Instance.DocumentOrder].IsChecked = true;
      ViewModel.UpdateAuthorizationIndicators();
      // Passes false, whereas the Check Updates handler passes true.
      m_messageCenter.CheckMessages(false);
      
      if (m_shouldPerformAppStartActivities) {
        PerformAppStartActivities();
      }
    }

    /// <summary>
    /// When the now-reading panel is already shown, this acts like clicking the book, which opens
    /// it after the timer. Otherwise it opens the panel.
    /// </summary>
    private void OnCurrentlyReadingClick(object sender, RoutedEventArgs e) {
      if (m_leftPanelController.CurrentPanel.HasValue) {
        if (m_leftPanelController.CurrentPanel.Value == LibPageLeftPanel.NowReading) {
          OnNowReadingBookClick(null, null);
          return;
        }
      }

      OnOpenNowReadingClick(null, null);
    }

    /// <summary>
    /// Acts only when the thumbnail view is not already shown, and reuses the toggle handler. The
    /// mode is consulted here and again inside the toggle.
    /// </summary>
    private void OnViewThumbnailsClick(object sender, RoutedEventArgs e) {
      if (!m_currentMode.ShouldProcessOnViewThumbnailsClick())
        return;

      if (LibraryThumbnailList.Visibility == Visibility.Visible)
        return;

      OnToggleLibraryViewButtonClick(null, null);
    }

    /// <summary>
    /// Mirror of OnViewThumbnailsClick for the list view.
    /// </summary>
    private void OnViewListClick(object sender, RoutedEventArgs e) {

      if (!m_currentMode.ShouldProcessOnViewListClick())
        return;

      if (LibraryItemList.Visibility == Visibility.Visible)
        return;

      OnToggleLibraryViewButtonClick(null, null);
    }

    private void OnFullScreenClick(object sender, RoutedEventArgs e) {
      App.Instance.ToggleFullScreen();
    }

    private void OnSortByTitleClick(object sender, RoutedEventArgs e) {
      SwitchDocumentOrder(DocumentDescription.DocumentLibraryOrder.ByTitle);
    }

    private void OnSortByAuthorClick(object sender, RoutedEventArgs e) {
      SwitchDocumentOrder(DocumentDescription.DocumentLibraryOrder.ByAuthor);
    }

    private void OnSortByAddedDateClick(object sender, RoutedEventArgs e) {
      SwitchDocumentOrder(DocumentDescription.DocumentLibraryOrder.ByAddedDate);
    }

    private void OnSortByExpiredDateClick(object sender, RoutedEventArgs e) {
      SwitchDocumentOrder(DocumentDescription.DocumentLibraryOrder.ByExpiredDate);
    }

    private void OnSecondNowReadingClick() {
      OnNowReadingBookClick(null, null);
    }

    /// <summary>
    /// Menu items pass true, while the combo box handler passes false. The new order is saved after
    /// the view model has switched.
    /// </summary>
    private void SwitchDocumentOrder(DocumentDescription.DocumentLibraryOrder newOrder) {
      ViewModel.SwitchOrder(newOrder, true);
      PersistentSettings.Instance.DocumentOrder = newOrder;
    }

    /// <summary>
    /// The index comes from whichever list is visible. The handler stops when the view model
    /// returns no item for it.
    /// </summary>
    private void OnListDoubleClick(object sender, MouseButtonEventArgs e) {
      if (!m_currentMode.ShouldProcessOnListDoubleClick())
        return;

      Int32 selectedIndex = LibraryThumbnailList.Visibility == Visibility.Visible ? LibraryThumbnailList.SelectedIndex : LibraryItemList.SelectedIndex;
      LibraryItem item = ViewModel.GetLibraryItem(selectedIndex);
      if (item == null)
        return;

      OpenBook(item);
    }

    /// <summary>
    /// The branch keys off Visibility.Hidden exactly, so a Collapsed thumbnail list would take the
    /// else branch. Each branch clears the selection of the list being hidden and swaps the
    /// background, the divider and title brushes and the button image.
    /// </summary>
    private void OnToggleLibraryViewButtonClick(object sender, RoutedEventArgs e) {
      if (!m_currentMode.ShouldProcessOnToggleLibraryViewButtonClick())
        return;

      if (LibraryThumbnailList.Visibility == Visibility.Hidden) {
        LibraryItemList.SelectedIndex = -1;
        LibraryItemList.Visibility = Visibility.Hidden;
        LibraryThumbnailList.Visibility = Visibility.Visible;
        // s_thumbnailBackground is null when either colour resource was missing, which leaves the
        // grid without a background.
        ContentsGrid.Background = s_thumbnailBackground;
        LibraryDivider.BorderBrush = App.GetBrush("LibraryDividerBrush");
        LibrarySubTitleTextBox.Foreground = App.GetBrush("LibraryViewTitleBrush");
        LibraryItemNumberLabel.Foreground = App.GetBrush("LibraryViewTitleBrush");
        ToggleViewButtonImage.Source = s_toggleViewThumbnailButtonImage;
      } else {
        LibraryThumbnailList.SelectedIndex = -1;
        LibraryThumbnailList.Visibility = Visibility.Hidden;
        LibraryItemList.Visibility = Visibility.Visible;
        ContentsGrid.Background = Brushes.White;
        LibraryDivider.BorderBrush = App.GetBrush("LibraryListDividerBrush");
        LibrarySubTitleTextBox.Foreground = App.GetBrush("LibraryViewListTitleBrush");
        LibraryItemNumberLabel.Foreground = App.GetBrush("LibraryViewListTitleBrush");
        ToggleViewButtonImage.Source = s_toggleViewListButtonImage;
      }
    }

    /// <summary>
    /// Swallows exactly one SelectionChanged event, the one caused by UpdateBookOrder's own change,
    /// and then resets the flag so that the next change made by the user is handled.
    /// </summary>
    private void OnDocumentOrderChanged(object sender, SelectionChangedEventArgs e) {
      if (m_ignoreOrderComboBoxChange) {
        m_ignoreOrderComboBoxChange = false;
        return;
      }

      if (!m_currentMode.ShouldProcessOnDocumentOrderChanged())
        return;

      // The selected index is cast straight to DocumentLibraryOrder, so the combo box items must
      // follow the enum's order.
      DocumentDescription.DocumentLibraryOrder newOrder = (DocumentDescription.DocumentLibraryOrder)OrderComboBox.SelectedIndex;
      ViewModel.SwitchOrder(newOrder, false);
      PersistentSettings.Instance.DocumentOrder = newOrder;
    }

    /// <summary>
    /// Animates the column shut and then clears the active panel, so later loads see no panel.
    /// </summary>
    private void OnLeftPanelCloseClick(object sender, RoutedEventArgs e) {
      if (!m_currentMode.ShouldProcessOnLeftPanelCloseClick())
        return;

      CloseLeftPanel();
      m_leftPanelController.ActivateItem(null);
    }

    private void OnOpenNowReadingClick(object sender, RoutedEventArgs e) {
      if (!m_currentMode.ShouldProcessOnOpenNowReadingClick())
        return;

      // The panel is activated before the column animates open.
      m_leftPanelController.ActivateItem(LibPageLeftPanel.NowReading);
      ExpandLeftPanel();
    }

    private void OnMoreClick(object sender, RoutedEventArgs e) {
      MoreMenu.IsOpen = !MoreMenu.IsOpen;
    }

    private void OnAppPreferencesClick(object sender, RoutedEventArgs e) {
      // The More menu is closed even when the mode then blocks the action. The same holds in the
      // import and delete handlers.
      MoreMenu.IsOpen = false;

      if (!m_currentMode.ShouldProcessOnAppPreferencesClick())
        return;

      AdvancedSettingsDialogBox dialogBox = new AdvancedSettingsDialogBox();
      dialogBox.Owner = (Window)Parent;
      dialogBox.ShowDialog();
    }

    private void OnImportBooksClick(object sender, RoutedEventArgs e) {
      MoreMenu.IsOpen = false;

      if (!m_currentMode.ShouldProcessOnImportBooksClick())
        return;

      ViewModel.PerformAddBookCommand();
    }

    /// <summary>
    /// This handler is not gated by the mode. It only refuses when delete mode is already on.
    /// </summary>
    private void OnDeleteBooksClick(object sender, RoutedEventArgs e) {
      MoreMenu.IsOpen = false;

      if (IsOnDeleteMode)
        return;

      DoneDeletingPanel.Visibility = Visibility.Visible;
      ViewModel.EnterDeleteMode();

      // The delete mode object now controls which other handlers act, until ExitDeleteMode
      // replaces it.
      m_currentMode = new DeleteBooksLibraryPageMode(this);
      // Swaps the app-wide selection brushes to the delete variants. ExitDeleteMode swaps the
      // normal ones back.
      App.Instance.SwitchResourceBrush("LibrarySelectedBrush", "DeleteLibrarySelectedBrush");
      App.Instance.SwitchResourceBrush("LibraryHoverSelectedBrush", "DeleteLibraryHoverSelectedBrush");
    }

    private void OnWebView0Click(object sender, RoutedEventArgs e) {
      if (!m_currentMode.ShouldProcessOnWebView0Click())
        return;

      NavigationService.Navigate(new LibraryBrowserPage(0));
    }

    private void OnWebView1Click(object sender, RoutedEventArgs e) {
      if (!m_currentMode.ShouldProcessOnWebView1Click())
        return;

      NavigationService.Navigate(new LibraryBrowserPage(1));
    }

    private void OnAboutClick(object sender, RoutedEventArgs e) {
      if (!m_currentMode.ShouldProcessOnAboutClick())
        return;

      App.Instance.PerformAbout(null, null);
    }


    /// <summary>
    /// Stamps the last-read time, saves the record and refreshes the lists before launching. The
    /// list therefore updates even when no launch URL is returned.
    /// </summary>
    private void ShowOnlineBook(BookLinkRecord bookLinkRecord) {
      JacPlusLibrary jacPlusLibrary = new JacPlusLibrary();
      bookLinkRecord.LastRead = DateTime.Now;
      BookLinkLibrary bookLinkLib = new BookLinkLibrary();
      bookLinkLib.UpdateBookLink(bookLinkRecord);
      ViewModel.RefreshItems();
      JacPlusLaunchUrl launchUrl = jacPlusLibrary.GetLaunchUrl(bookLinkRecord.Data);

      if (null == launchUrl)
        return;

      // Applied before the window that holds the browser control is created.
      WebBrowserUtil.SetLatestIEVersionForWebBrowserControl();

      WebWindow webWindow = new WebWindow();
      webWindow.Show();

      // If navigation throws, the user sees an error and the empty window is closed. Navigation
      // uses the launch URL's header and empty post data.
      try {
        webWindow.Browser.Navigate(launchUrl.FullUrl, "_self", new byte[0], launchUrl.Header);
      } catch {
        ErrorHandler.ShowErrorMessage("Unable to open book link");
        webWindow.Close();
      }
    }

    /// <summary>
    /// Parse, validate, store, show. Each failure shows its own message and stops.
    /// </summary>
    private void ProcessBookLinkCommandLineArgument(String argument) {

      BookLinkUri linkUri = BookLinkUri.Parse(argument);
      if (null == linkUri || !linkUri.IsValid) {
        ErrorHandler.ShowErrorMessage("Invalid link specified");
        return;
      }

      BookLinkLibrary bookLinkLib = new BookLinkLibrary();
      // A null record means the link could not be added, so nothing is opened.
      BookLinkRecord bookLinkRecord = bookLinkLib.AddBookLink(linkUri);

      if (null == bookLinkRecord) {
        ErrorHandler.ShowErrorMessage("Error opening link");
        return;
      }

      ShowOnlineBook(bookLinkRecord);
    }

    private void OnNowReadingBookClick(object sender, RoutedEventArgs e) {
      m_doubleClickTimer.Start();
    }

    private void OnNowReadingDoubleClick(object sender, MouseButtonEventArgs e) {
      // Stops the pending single-click open, so the book opens once, now. Marking the event
      // handled keeps it from bubbling further.
      m_doubleClickTimer.Stop();
      e.Handled = true;
      OpenNowReadingBook();
    }
    
    /// <summary>
    /// One second passed with no double click, so the single click opens the book. The timer is
    /// stopped so that it does not fire again.
    /// </summary>
    private void OnDoubleClickTimerTick(Object sender, EventArgs e) {
      m_doubleClickTimer.Stop();
      OpenNowReadingBook();
    }

    private void OnDoneDeletingClick(object sender, RoutedEventArgs e) {
      ExitDeleteMode();
    }

    /// <summary>
    /// Used by the per-item delete button. The button's DataContext is the list box item that wraps
    /// the library item.
    /// </summary>
    private void OnDeleteBookClick(object sender, RoutedEventArgs e) {

      // Ensure sender is a button
      Button button = sender as Button;
      if (null == button)
        return;

      // Ensure dataContext is document list box item item
      DocumentListBoxItem libraryItem = button.DataContext as DocumentListBoxItem;
      if (null == libraryItem)
        return;

      ConfirmationDialogBox dialogBox = new ConfirmationDialogBox(ConfirmationDialogs.Delete);
      dialogBox.Owner = (Window)Parent;
      Nullable<Boolean> result = dialogBox.ShowDialog();
      // ShowDialog returns a nullable bool, and only true deletes. False, or null when the dialog
      // is closed another way, cancels.
      if (result.HasValue && result.Value)
        ViewModel.DeleteBook(libraryItem.LibraryItem);
    }

    private void OnContextReadClick(object sender, RoutedEventArgs e) {
      LibraryItem libraryItem = GetSelectedLibraryItem();
      if (libraryItem != null)
        OpenBook(libraryItem);
    }

    private void OnContextDeleteClick(object sender, RoutedEventArgs e) {
      LibraryItem libraryItem = GetSelectedLibraryItem();
      if (null == libraryItem)
        return;

      ConfirmationDialogBox dialogBox = new ConfirmationDialogBox(ConfirmationDialogs.Delete);
      dialogBox.Owner = (Window)Parent;
      Nullable<Boolean> result = dialogBox.ShowDialog();
      if (result.HasValue && result.Value)
        ViewModel.DeleteBook(libraryItem);
    }

    /// <summary>
    /// Only DocumentLibraryItem entries can be returned, and other item types are ignored. The loan
    /// id comes from the content record's private data.
    /// </summary>
    private void OnContextReturnClick(object sender, RoutedEventArgs e) {
      DocumentLibraryItem libraryItem = GetSelectedLibraryItem() as DocumentLibraryItem;
      if (null == libraryItem)
        return;

      ConfirmationDialogBox dialogBox = new ConfirmationDialogBox(ConfirmationDialogs.Return);
      dialogBox.Owner = (Window)Parent;
      Nullable<Boolean> result = dialogBox.ShowDialog();
      if (!result.HasValue || !result.Value)
        return;

      // The returner is disposed after use. A successful return also removes the book from the
      // library, while a failure leaves it and reports the failure.
      using (LoanReturner returner = new LoanReturner(libraryItem.ContentRecord.PrivateData.LoanId)) {
        if (returner.ReturnLoan()) {
          App.DisplaySimpleMessage("LoanedBookMessageTitle", "LoanedBookSuccessfullyReturned");
          ViewModel.DeleteBook(libraryItem);
        } else {
          App.DisplaySimpleMessage("LoanedBookMessageTitle", "FailedToReturnLoanedBook");
        }
      }
    }

    private void OnContextInfoClick(object sender, RoutedEventArgs e) {
      LibraryItem libraryItem = GetSelectedLibraryItem();
      if (null == libraryItem)
        return;
      ItemInfoDialogBox dialogBox = new ItemInfoDialogBox(libraryItem, this, ViewModel);
      dialogBox.Owner = ContainingWindow;
      dialogBox.ShowDialog();
    }

    private void OnLogoClick(object sender, RoutedEventArgs e) {
      String logoUrlSetting = App.GetString("LogoUrl");
      // The placeholder means no URL is configured. Otherwise Process.Start hands the URL to the
      // shell's default handler.
      if (logoUrlSetting != AppSettings.PlaceholderText)
        Process.Start(logoUrlSetting);
    }

    private void OnCheckUpdatesClick(object sender, RoutedEventArgs e) {
      MessageCenter.CheckMessages(true);
    }

    private void OnAuthorizeClick(object sender, RoutedEventArgs e) {

      // Toggles authorization. When activated, it deactivates, resets the cloud access token and
      // informs the user. When not, it shows the authorization dialog.
      if (App.Instance.Activator.IsActivated()) {

        // Now authorized ... change to De-authorization
        App.Instance.Activator.Deactivate();
        CloudService.Instance.AccessTokenKeeper.ResetToken();
        
        App.DisplaySimpleMessage("DeauthorizedTitle", "DeauthorizedMessage");
      } else {
        // Not authorized, perform normal authorization
        AuthorizationDialogController authDialogController = new AuthorizationDialogController(
            new SimpleAuthorizationDialogBoxFactory(false, false, ContainingWindow), null);
        authDialogController.DisplayDialog();
      }
    }

    /// <summary>
    /// Return is enabled only for items with a loan expiration date. When nothing is selected, the
    /// option keeps its previous state.
    /// </summary>
    private void OnItemListContextMenuOpen(object sender, ContextMenuEventArgs e) {
      LibraryItem libraryItem = GetSelectedLibraryItem();
      if (null == libraryItem)
        return;

      ItemReturnContextMenuOption.IsEnabled = libraryItem.LoanExpirationDate.HasValue;
    }

    private void OnThumbnailListContextMenuOpen(object sender, ContextMenuEventArgs e) {
      LibraryItem libraryItem = GetSelectedLibraryItem();
      if (null == libraryItem)
        return;

      ThumbnailReturnContextMenuOption.IsEnabled = libraryItem.LoanExpirationDate.HasValue;
    }

    /// <summary>
    /// The mode gate, the presence of a book and DocumentPage's acceptance must all pass before
    /// navigation happens.
    /// </summary>
    private void OpenNowReadingBook() {
      if (!m_currentMode.ShouldProcessOnNowReadingBookClick())
        return;

      if (ViewModel.NowReadingItem == null)
        return;

      if (App.Instance.DocumentPage.OpenLibraryItem(ViewModel.NowReadingItem))
        NavigationService.Navigate(App.Instance.DocumentPage);
    }

    /// <summary>
    /// Reads from whichever list is visible. It returns null when nothing is selected or the
    /// selection is not a DocumentListBoxItem.
    /// </summary>
    private LibraryItem GetSelectedLibraryItem() {
      DocumentListBoxItem libraryItemBoxItem = null;
      if (LibraryThumbnailList.Visibility == Visibility.Visible)
        libraryItemBoxItem = LibraryThumbnailList.SelectedItem as DocumentListBoxItem;
      else
        libraryItemBoxItem = LibraryItemList.SelectedItem as DocumentListBoxItem;

      return libraryItemBoxItem == null ? null : libraryItemBoxItem.LibraryItem;
    }

    private void ExpandLeftPanel() {

      // Width.Value includes any held animation value. The expand therefore runs only from a fully
      // closed column, animating from 0 to 350 over the configured milliseconds.
      if (ContentsGrid.ColumnDefinitions[0].Width.Value > 0.0)
        return;

      GridLengthAnimation expandAnimation = new GridLengthAnimation();
      expandAnimation.To = new GridLength(c_nowReadingPanelSize);
      expandAnimation.From = new GridLength(0.0);
      expandAnimation.Duration = new TimeSpan(0, 0, 0, 0, AppSettings.LeftPanelAnimationDuration);
      ContentsGrid.ColumnDefinitions[0].BeginAnimation(ColumnDefinition.WidthProperty, expandAnimation);
    }

    private void CloseLeftPanel() {
      // animation goes from left panel width to 0
      if (ContentsGrid.ColumnDefinitions[0].Width.Value <= 0.0)
        return;

      GridLengthAnimation collapseAnimation = new GridLengthAnimation();
      collapseAnimation.To = new GridLength(0);
      collapseAnimation.From = new GridLength(c_nowReadingPanelSize);
      collapseAnimation.Duration = new TimeSpan(0, 0, 0, 0, AppSettings.LeftPanelAnimationDuration);
      ContentsGrid.ColumnDefinitions[0].BeginAnimation(ColumnDefinition.WidthProperty, collapseAnimation);
    }

    /// <summary>
    /// Tries three readings in order, and the first that applies wins: a link command, then a book
    /// link URI, then a local file. An argument that fits none does nothing.
    /// </summary>
    public void ProcessCommandLineArgument(String argument) {

      // check link commands
      FennovanLinkCommand command = FennovanLinkCommand.CreateInstance(argument, ViewModel, Dispatcher, false);
      if (command != null) {
        command.Execute();
        return;
      }

      if (BookLinkUri.IsBookLinkUri(argument)) {
        ProcessBookLinkCommandLineArgument(argument);
        return;
      }
      // The file is opened only after it has been added to the library successfully.
      OriginalFile originalFile = OriginalFile.CreateOriginalFile(argument, ViewModel, false, false);
      if (originalFile != null) {
        if (originalFile.AddOriginalFile())
          originalFile.OpenOriginalFile();
      }
    }

    /// <summary>
    /// These only swap the menu text. Full-screen state itself is handled by App.
    /// </summary>
    public void EnterFullScreen() {
      FullScreenMenuOption.Header = App.GetString("ExitFullScreenMenuOption");
    }

    public void ExitFullScreen() {
      FullScreenMenuOption.Header = App.GetString("FullScreenMenuOption");
    }

    /// <summary>
    /// The flag is cleared first, so this runs at most once. First-run work comes before the
    /// argument, and the argument is cleared after it is processed so that it is handled once.
    /// </summary>
    private void PerformAppStartActivities() {
      m_shouldPerformAppStartActivities = false;
      FirstRunManager firstRunManager = new FirstRunManager((Window)Parent);
      firstRunManager.Run();

      if (!String.IsNullOrEmpty(m_commandLineArgument)) {
        ProcessCommandLineArgument(m_commandLineArgument);
        m_commandLineArgument = String.Empty;
      }
    }

    /// <summary>
    /// Closes only when the now-reading panel is active. It goes through the close handler, so the
    /// mode can still block it.
    /// </summary>
    public void CloseNowReadingPanel() {
      if (m_leftPanelController.CurrentPanel == LibPageLeftPanel.NowReading)
        OnLeftPanelCloseClick(null, null);
    }

    /// <summary>
    /// Undoes OnDeleteBooksClick in reverse. The next mode comes from the current mode object, not
    /// from a fixed new NormalLibraryPageMode.
    /// </summary>
    public void ExitDeleteMode() {
      App.Instance.SwitchResourceBrush("LibrarySelectedBrush", "NormalLibrarySelectedBrush");
      App.Instance.SwitchResourceBrush("LibraryHoverSelectedBrush", "NormalLibraryHoverSelectedBrush");
      DoneDeletingPanel.Visibility = Visibility.Collapsed;
      ViewModel.ExitDeleteMode();
      m_currentMode = m_currentMode.GetNextLibraryPageMode();
    }

    public void UpdateBookOrder(DocumentDescription.DocumentLibraryOrder oldOrder, DocumentDescription.DocumentLibraryOrder newOrder, Boolean updateOrderComboBox) {
      // The menu checkmarks are always updated. The combo box is updated only when the change did
      // not come from the combo box itself and it does not already show the order.
      m_sortByMenuItems[(int)oldOrder].IsChecked = false;
      m_sortByMenuItems[(int)newOrder].IsChecked = true;
      // The index check ensures a SelectionChanged event really follows to consume the flag. For
      // example, changing from ByTitle to ByAuthor through the menu unchecks Title, checks Author,
      // sets the flag and moves the combo box. The resulting event is swallowed and the flag
      // resets.
      if (updateOrderComboBox && OrderComboBox.SelectedIndex != (int)newOrder) {
        m_ignoreOrderComboBoxChange = true;
        OrderComboBox.SelectedIndex = (int)newOrder;
      }
    }

    /// <summary>
    /// Returns null when the mode does not allow selection. Unlike GetSelectedLibraryItem, it
    /// returns the list box item rather than its LibraryItem.
    /// </summary>
    public DocumentDescription.DocumentListBoxItem GetSelectedItem() {
      if (!m_currentMode.IsItemListSelectable)
        return null;

      if (LibraryItemList.Visibility == Visibility.Visible)
        return LibraryItemList.SelectedItem as DocumentDescription.DocumentListBoxItem;
      else
        return LibraryThumbnailList.SelectedItem as DocumentDescription.DocumentListBoxItem;
    }

    /// <summary>
    /// These four let other code ask the current mode whether a command should run.
    /// </summary>
    public Boolean ShouldProcessOpenAcsmFileCommand() {
      return m_currentMode.ShouldProcessOpenAcsmFileCommand();
    }

    public Boolean ShouldProcessAddBookCommand() {
      return m_currentMode.ShouldProcessAddBookCommand();
    }

    public Boolean ShouldProcessDeleteBookCommand() {
      return m_currentMode.ShouldProcessDeleteBookCommand();
    }

    public Boolean ShouldProcessShowItemInfoCommand() {
      return m_currentMode.ShouldProcessShowItemInfoCommand();
    }

    /// <summary>
    /// Book links open online. Loaded and unloaded documents are resolved to a DocumentLibraryItem
    /// through the view model and opened in DocumentPage. Any other item type does nothing.
    /// </summary>
    public void OpenBook(LibraryItem libraryItem) {

      switch (libraryItem.ItemType) {
        case LibraryItemType.BookLink:
          BookLinkLibraryItem linkItem = libraryItem as BookLinkLibraryItem;
          if (null == linkItem)
            return;
          ShowOnlineBook(linkItem.Record);
          break;

        case LibraryItemType.UnloadedDocument:
        case LibraryItemType.Document:
          DocumentLibraryItem documentLibraryItem = ViewModel.GetDocumentLibraryItem(libraryItem);
          if (documentLibraryItem == null)
            return;
          // The now-reading item changes only when DocumentPage accepts the document.
          if (App.Instance.DocumentPage.OpenLibraryItem(documentLibraryItem)) {
            ViewModel.NowReadingItem = documentLibraryItem;
            NavigationService.Navigate(App.Instance.DocumentPage);
          }
          break;
      }
    }


    public void ResetNoNowReadingBookTextbox(Boolean displayTextbox) {
      NoNowReadingBookTextBox.Visibility = displayTextbox ? Visibility.Visible : Visibility.Collapsed;
    }

    public Boolean ProcessKey(Key key) {

      // Ctrl-I - Show Book Infomation
      if (Keyboard.Modifiers == ModifierKeys.Control) {
        switch (key) {
          case Key.I:
            ViewModel.PerformShowItemInfoCommand();
            return true;
          case Key.O:
            ViewModel.PerformAddBookCommand();
            return true;
        }
        return false;
      }

      if (Keyboard.Modifiers == ModifierKeys.None) {
        switch (key) {
          case Key.Delete:
            ViewModel.PerformDeleteBookCommand();
            return true;
          case Key.F11:
            OnFullScreenClick(null, null);
            return true;
        }
        return false;
      }
      return false;
    }

    private readonly MessageCenter m_messageCenter;
    private readonly LibPageLeftPanelController m_leftPanelController;
    private readonly MenuItem[] m_sortByMenuItems;
    private readonly DispatcherTimer m_doubleClickTimer;
    /// <summary>
    /// The strategy object consulted by most handlers. It is replaced on entering and leaving
    /// delete mode.
    /// </summary>
    private LibraryPageMode m_currentMode;
    /// <summary>
    /// The first command-line argument, waiting for the first load. Empty means none.
    /// </summary>
    private String m_commandLineArgument;
    /// <summary>
    /// When true, the next combo box selection change is ignored once.
    /// </summary>
    private Boolean m_ignoreOrderComboBoxChange;
    private Boolean m_shouldPerformAppStartActivities;
    private const String c_keepAboutDialogButtonValue = "true";

    /// <summary>
    /// Shared by all instances and set once in the static constructor. It stays null if either
    /// gradient colour is missing.
    /// </summary>
    private static LinearGradientBrush s_thumbnailBackground;
    private static ImageSource s_toggleViewThumbnailButtonImage;
    private static ImageSource s_toggleViewListButtonImage;

}
}
