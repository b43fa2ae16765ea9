/*
 * Hosts the app's navigation window. Every mouse, wheel, stylus, touch and key input resets the
 * analytics inactivity timer, while deactivating the app stops that timer and activating it resets
 * the timer again. Key presses are offered to the current page when it implements IKeyProcessor.
 * Window placement is handed to the persisted main-window settings when the window loads, when it
 * closes and whenever display settings change.
 */
using System;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Navigation;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Microsoft.Win32;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Reader
{
    public partial class MainWindow : NavigationWindow
    {
        /// <summary>
        /// The window itself is declared in MainWindow.xaml, which wires the activation, load and
        /// close handlers below. It shows one library page object for its whole life, so going
        /// back or refreshing returns to that page rather than building another.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            Navigate(new LibraryPage());
        }
        /// <summary>
        /// Preview events tunnel from the window down, so the window sees each input before any
        /// child element can mark it handled.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            AnalyticsEngine.Instance.ResetInactiveTimer();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            AnalyticsEngine.Instance.ResetInactiveTimer();
            base.OnPreviewMouseWheel(e);
        }

        protected override void OnPreviewStylusDown(StylusDownEventArgs e)
        {
            AnalyticsEngine.Instance.ResetInactiveTimer();
            base.OnPreviewStylusDown(e);
        }

        protected override void OnPreviewStylusButtonDown(StylusButtonEventArgs e)
        {
            AnalyticsEngine.Instance.ResetInactiveTimer();
            base.OnPreviewStylusButtonDown(e);
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            AnalyticsEngine.Instance.ResetInactiveTimer();
            base.OnPreviewTouchDown(e);
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            AnalyticsEngine.Instance.ResetInactiveTimer();
            base.OnPreviewKeyDown(e);
        }
	
        /// <summary>
        /// Unlike the preview handlers, this runs after the focused content has had the key and
        /// only if the key was not handled there.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            IKeyProcessor processor = this.NavigationService.Content as IKeyProcessor;
            if (processor != null)
            {
                // The key is marked handled only when the page reports that it used it; base
                // handling still runs either way.
                if (processor.ProcessKey(e.Key))
                {
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Coming back to the app counts as activity, so the inactivity timer restarts.
        /// </summary>
        private void OnAppActivated(object sender, EventArgs e)
        {
            AnalyticsEngine.Instance.ResetInactiveTimer();
        }

        private void OnAppDeactivated(object sender, EventArgs e)
        {
            AnalyticsEngine.Instance.StopInactiveTimer();
        }

        private void OnMainWindowLoaded(object sender, RoutedEventArgs e)
        {
            PersistentSettings.Instance.MainWindowSettings.OnMainWindowLoaded(this);

            // The subscription is made on load so display changes can be passed to the window
            // settings while the window exists.
            SystemEvents.DisplaySettingsChanged += OnDisplaySettingsChanged;
        }
        private void OnMainWindowClosed(object sender, EventArgs e)
        {
            PersistentSettings.Instance.MainWindowSettings.OnMainWindowClosed();
            // SystemEvents is static, and unsubscribing on close stops it from keeping this window
            // alive and calling into it.
            SystemEvents.DisplaySettingsChanged -= OnDisplaySettingsChanged;
        }

        private void OnDisplaySettingsChanged(object sender, EventArgs e)
        {
            PersistentSettings.Instance.MainWindowSettings.OnDisplaySettingsChanged();
        }
    }
}
