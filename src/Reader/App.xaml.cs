/*
 * Runs the WPF reader as a single running instance. Main claims the instance id, loads the XAML
 * and one extra resource dictionary, then runs the app. Startup sets up file tracing, creates the
 * native library wrapper and hooks system events. Exit saves the reading position, flushes pending
 * page turns and unhooks those events. Shared services such as the Activator, Fulfiller,
 * DocumentPage and dialog service are created on first access. Static helpers wrap resource
 * lookups so that a missing key gives an empty or null value instead of an exception. A later
 * launch is passed to SignalExternalCommandLineArgs, which brings the window forward and hands its
 * argument to the library page.
 */
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommandBinding = System.Windows.Input.CommandBinding;

namespace Fennovan.JalsaVel.Reader
{
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Gives null when the running Application is not an App, for example before one exists.
        /// </summary>
        public static App Instance { get { return Current as App; } }

        /// <summary>
        /// Created on first access and then reused. The Fulfiller getter reaches it through this
        /// property, so both work with the same instance.
        /// </summary>
        public Activator Activator
        {
            get
            {
                if (m_activator == null)
                {
                    m_activator = new Activator();
                }
                return m_activator;
            }
        }

        /// <summary>
        /// Built on first access from the shared Activator. The Fulfiller constructor also
        /// registers itself back onto that Activator, so reading this property links the two.
        /// </summary>
        public Fulfiller Fulfiller
        {
            get
            {
                if (m_fulfiller == null)
                {
                    m_fulfiller = new Fulfiller(Activator);
                }
                return m_fulfiller;
            }
        }

        /// <summary>
        /// Null until OnAppStart runs, because the field is assigned only there.
        /// </summary>
        public Library Library
        {
            get { return m_library; }
        }

        /// <summary>
        /// Set from outside this class. ToggleFullScreen and SignalExternalCommandLineArgs
        /// dereference it, so it must be assigned before either runs.
        /// </summary>
        public LibraryPage LibraryPage { get; set; }

        /// <summary>
        /// One DocumentPage is created on first access and reused for the life of the app.
        /// </summary>
        public DocumentPage DocumentPage
        {
            get
            {
                if (m_documentPage == null)
                {
                    m_documentPage = new DocumentPage();
                }
                return m_documentPage;
            }
        }

        /// <summary>
        /// Kept as the concrete type so SignalExternalCommandLineArgs can call
        /// AreThereActiveDialogs. Other code gets it only through the IDialogService property
        /// below.
        /// </summary>
        private DialogService DialogServiceInternal
        {
            get
            {
                if (m_dialogService == null)
                {
                    m_dialogService = new DialogService();
                }
                return m_dialogService;
            }
        }

        public IDialogService DialogService { get { return DialogServiceInternal; } }

        /// <summary>
        /// Registers Exit, Help and About as class bindings on Window. Every window of the app
        /// therefore handles them through these handlers without bindings of its own.
        /// CanPerformGeneralCommand keeps all three enabled.
        /// </summary>
        public App()
        {
            CommandBinding exitBinding = new CommandBinding(GeneralCommands.ExitCommand, this.PerformExit, this.CanPerformGeneralCommand);
            CommandManager.RegisterClassCommandBinding(typeof(Window), exitBinding);

            CommandBinding helpBinding = new CommandBinding(GeneralCommands.HelpCommand, this.PerformHelp, this.CanPerformGeneralCommand);
            CommandManager.RegisterClassCommandBinding(typeof(Window), helpBinding);

            CommandBinding aboutBinding = new CommandBinding(GeneralCommands.AboutCommand, this.PerformAbout, this.CanPerformGeneralCommand);
            CommandManager.RegisterClassCommandBinding(typeof(Window), aboutBinding);
        }

        [STAThread]
        public static void Main()
        {
            // Every launch must pass this same identifier, so that a later launch can detect the
            // first one.
            const string c_uniqueAppId = "ElvaTo_Reader_6374E327-76F8-4C04-B65A-8E2A5362E5EF";
            // Only the first instance creates and runs an App. A later launch skips this block and
            // Main returns.
            if (SingleInstance<App>.InitializeAsFirstInstance(c_uniqueAppId))
            {
                App app = new App();
                // InitializeComponent loads App.xaml first, so the dictionary below is added after
                // the dictionaries it declares.
                app.InitializeComponent();
                Uri uri = new Uri("pack://application:,,,/SYTEFEN;component/Resources/WhiteLabel/ElvaTo_Resources.xaml");
                // Added last to MergedDictionaries, so for keys that several merged dictionaries
                // share, WPF lookup resolves to this dictionary.
                app.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = uri });
                app.Run();
                // Run blocks until the app shuts down. Cleanup then releases the single-instance
                // registration.
                SingleInstance<App>.Cleanup();
            }
        }

        #region Helpers to shorten code when calling resource-related functions

        /// <summary>
        /// Never throws. A missing key or a failing lookup gives an empty string, and a resource of
        /// any other type is turned into text through ToString.
        /// </summary>
        public static string GetString(string stringKey)
        {
            try
            {
                object resource = Current.TryFindResource(stringKey);
                return (resource != null) ? resource.ToString() : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a value only for a resource that is a boxed Color. A missing key, a brush or any
        /// other type under that key gives null.
        /// </summary>
        public static Color? GetColor(string colorKey)
        {
            try
            {
                object color = Current.TryFindResource(colorKey);
                return (color != null && color is Color) ? (Color?)color : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gives null for a missing key and for any resource that is not a SolidColorBrush, for
        /// example a gradient brush.
        /// </summary>
        public static SolidColorBrush GetBrush(string brushKey)
        {
            try
            {
                object brush = Current.TryFindResource(brushKey);
                return (brush != null) ? brush as SolidColorBrush : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Queues the dialog on the UI dispatcher, so the call returns before the dialog appears
        /// and may come from a non-UI thread. Both ids are resource keys resolved through
        /// GetString, so an unknown key leaves that text empty.
        /// </summary>
        public static void DisplaySimpleMessage(string titleResourceId, string messageResourceId)
        {
            Current.Dispatcher.BeginInvoke((Action)(delegate()
                {
                    new AppMessageDialogBox(GetString(titleResourceId), GetString(messageResourceId))
                    {
                        Owner = App.Current.MainWindow
                    }.ShowDialog();
                }));
        }

        /// <summary>
        /// MainWindow must already exist.
        /// </summary>
        public static void SetWindowTitleBar(string titleString)
        {
            Current.MainWindow.Title = titleString;
        }

        public static void ResetWindowTitleBar()
        {
            // The title becomes empty if the MainWindowTitle key is missing.
            Current.MainWindow.Title = GetString("MainWindowTitle");
        }
        #endregion

        private void OnAppStart(object sender, StartupEventArgs e)
        {
            // Hooked first, so that exceptions on the UI thread during the rest of startup already
            // reach the shutdown dialog.
            Current.DispatcherUnhandledException += AppDispatcherUnhandledException;

            try
            {
                // Add Reader.dll's trace listeners to writing to its own text file
                TextWriterTraceListener fileTracer = new TextWriterTraceListener(
          new FileStream(Path.Combine(AppSettings.TracePath, c_traceFile), FileMode.Create, FileAccess.Write));
                // Clear is reached only after the file stream has opened. If opening throws, the
                // catch keeps the existing listeners and startup goes on. FileMode.Create empties
                // the previous log on every start.
                Trace.Listeners.Clear();
                Trace.Listeners.Add(fileTracer);
                // Each trace line is written to the file straight away, so the log keeps
                // everything up to an abrupt shutdown.
                Trace.AutoFlush = true;
            }
            catch (System.Exception)
            {
                // Ignored
            }

            // Created here rather than in the constructor, so App.Library is null until startup
            // has run.
            m_library = new Library();
			CloudService.Instance.CheckAnalyticsLogin();

            FontFamilySetting.InitializeFonts();
            // SystemEvents keeps its handlers in static events, so these three handlers are
            // removed again in OnAppExit.
            Microsoft.Win32.SystemEvents.SessionEnding += OnSessionEnding;
            Microsoft.Win32.SystemEvents.PowerModeChanged += OnPowerModeChanged;
            Microsoft.Win32.SystemEvents.TimeChanged += OnTimeChange;
            // Created last in startup. SignalExternalCommandLineArgs null-checks this field, so it
            // copes if called before this line.
            m_flashWindowHelper = new FlashWindowHelper(this);
        }

        private void OnAppExit(object sender, ExitEventArgs e)
        {
            ViewModelLocator locator = FindResource("viewModelLocator") as ViewModelLocator;
            try
            {
                // A failure while saving the position is swallowed, so the page-turn flush and the
                // event unhooking below still run.
                locator.ReaderViewModel.SaveLastReadPosition();
            }
            catch (Exception)
            {
                // Ignored
            }
			
            CloudService.Instance.FlushPageTurn();

            Microsoft.Win32.SystemEvents.SessionEnding -= OnSessionEnding;
            Microsoft.Win32.SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            Microsoft.Win32.SystemEvents.TimeChanged -= OnTimeChange;
        }

        public void ToggleFullScreen()
        {
            // WindowStyle.None doubles as the full-screen flag, so the current mode is read from
            // the window instead of being stored.
            if (MainWindow.WindowStyle == WindowStyle.None)
            {
                MainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
                MainWindow.WindowState = WindowState.Normal;
                MainWindow.Topmost = false;
                LibraryPage.ExitFullScreen();
                DocumentPage.ExitFullScreen();
            }
            else
            {
                // Dropping to Normal before changing the style and then maximizing again makes the
                // maximized size be recalculated for the borderless style.
                MainWindow.WindowState = WindowState.Normal;
                MainWindow.WindowStyle = WindowStyle.None;
                MainWindow.WindowState = WindowState.Maximized;
                MainWindow.Topmost = true;
                LibraryPage.EnterFullScreen();
                DocumentPage.EnterFullScreen();
            }
        }

        /// <summary>
        /// Points the app-level key resourceId at the SolidColorBrush found under
        /// newBrushResourceId. Elements using resourceId through DynamicResource pick up the
        /// change. If the new brush is missing or is not a SolidColorBrush, nothing changes.
        /// Failures while assigning are swallowed.
        /// </summary>
        public void SwitchResourceBrush(string resourceId, string newBrushResourceId)
        {
            SolidColorBrush newBrush = null;
            try
            {
                newBrush = Current.TryFindResource(newBrushResourceId) as SolidColorBrush;
            }
            catch (Exception)
            {
                newBrush = null;
            }
            if (newBrush == null)
            {
                return;
            }
            try
            {
                this.Resources[resourceId] = newBrush;
            }
            catch (Exception)
            {
            }
        }

        private void PerformExit(object sender, ExecutedRoutedEventArgs e)
        {
            this.Shutdown();
        }

        private void PerformHelp(object sender, ExecutedRoutedEventArgs e)
        {
            new HyperlinkMessageDialogBox(
                "HelpDialogTitle",
                "HelpDialogMessage",
                "HelpDialogHyperlinkText",
                "HelpDialogHyperlinkToolTip",
                "HelpDialogUrl")
            {
                Owner = this.MainWindow
            }.ShowDialog();
        }

        public void PerformAbout(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens centred over the main window and blocks until it closes.
            var dlg = new AboutDialogBox()
            {
                Owner = this.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            dlg.ShowDialog();
        }

        private void CanPerformGeneralCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // All three general commands are always enabled.
            e.CanExecute = true;
        }

        private void AppDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            DisplayUnhandledExceptionDialog(e);
        }

        private void DisplayUnhandledExceptionDialog(System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // Builds the log text from the exception and, when one exists, its inner
                // exception. Without an inner exception the second part is an empty string.
                string exceptionString = "Exception:\n" + e.Exception.ToString();
                string innerExceptionString = (e.Exception.InnerException != null) ? "\nInner exception:\n" +
                    e.Exception.InnerException.ToString() : string.Empty;
                // Logs the full exception, then shows the message and waits for it to close before
                // shutting down.
                System.Diagnostics.Trace.WriteLine("An exception was unhandled by the Reader, and it was caught by the Unhandled Exception handler. The Application is going to shut down.\n"
                    + exceptionString + innerExceptionString);
                new AppMessageDialogBox(GetString("UnhandledExceptionDialogTitle"), GetString("UnhandledExceptionDialogMessage"))
                {
                    Owner = Current.MainWindow
                }.ShowDialog();
                // Handled is set only after the dialog closes. If anything above throws, the catch
                // leaves Handled false and WPF's default handling of the unhandled exception goes
                // ahead.
                e.Handled = true;
                Current.Shutdown();
            }
            catch (System.Exception)
            {
                // Ignore
            }
        }

        private void OnPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // On suspend, pending page turns are flushed. On resume, any sync upload is marked for
            // cancelling.
            if (e.Mode == Microsoft.Win32.PowerModes.Suspend)
            {
                CloudService.Instance.FlushPageTurn();
            }
            else if (e.Mode == Microsoft.Win32.PowerModes.Resume)
            {
                CloudService.Instance.SetShouldCancelSyncUpload();
            }
        }

        private void OnSessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            // Pending page turns are flushed when the user logs off or Windows shuts down.
            CloudService.Instance.FlushPageTurn();
        }

        private void OnTimeChange(object sender, EventArgs e)
        {
            // Tells the analytics engine that the system clock has changed.
            AnalyticsEngine.Instance.MarkTimeHasChanged();
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // A minimized window is restored before activating, so the running instance comes to
            // the front.
            if (MainWindow != null)
            {
                if (this.MainWindow.WindowState == WindowState.Minimized)
                {
                    this.MainWindow.WindowState = WindowState.Normal;
                }
                this.MainWindow.Activate();
            }

            // This is not dependent on creating the MainWindow.
            if (args.Count > 1)
            {
                // Element 0 is skipped; only the element at index 1 is used and any further
                // elements are ignored. While a dialog is open the argument is neither processed
                // nor kept: the window flashes instead, and the user has to launch again after
                // closing the dialog.
                if (!DialogServiceInternal.AreThereActiveDialogs())
                {
                    LibraryPage.ProcessCommandLineArgument(args[1]);
                }
                else
                {               
                    if (m_flashWindowHelper != null)
                    {
                        m_flashWindowHelper.FlashApplicationWindow(6); // 6 times
                    }
                }
            }
            // Always reports the arguments as handled.
            return true;
        }

        #region Properties

        /// <summary>
        /// Name of the trace file created under AppSettings.TracePath at startup.
        /// </summary>
        private const string c_traceFile = "ReaderTrace.log";

        #endregion Properties

        #region Class Members

        /// <summary>
        /// Assigned in OnAppStart. The fields below it are filled on first use by their properties,
        /// except m_flashWindowHelper, which is set at startup.
        /// </summary>
        private Library m_library;
        private Activator m_activator;
        private Fulfiller m_fulfiller;
        private DocumentPage m_documentPage;
        private DialogService m_dialogService;
        private FlashWindowHelper m_flashWindowHelper; 
        #endregion
    }
}
