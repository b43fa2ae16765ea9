using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Online;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Interaction logic for LibraryBrowserPage.xaml
    /// </summary>
    public partial class LibraryBrowserPage : Page
    {

        /// <summary>
        /// webViewNum must be 0 or 1, since s_urls has two slots, and that slot's URL must be
        /// non-empty.
        /// </summary>
        public LibraryBrowserPage(int webViewNum)
        {

            this.InitializeComponent();

            if (webViewNum < 0 || webViewNum >= s_urls.Length)
                throw new ArgumentOutOfRangeException("You should pick a webview within the range between 0 and " + (s_urls.Length - 1) + ".");
            m_webViewNumber = webViewNum;

            if (string.IsNullOrEmpty(s_urls[m_webViewNumber]))
                throw new InvalidOperationException("You should never be able to instantiate a LibraryBrowserPage if its URL has not been defined.");

            LibraryPage.ApplyImageBackground(this.Toolbar);

            // The handler is attached before the sign-in POST below, so that navigation is
            // intercepted too.
            this.BrowserPanel.Navigating += OnBrowserNavigating;

            //	Associate webView x with the appropriate button.  Setting the visibility of the buttons given whether
            //	or not the URL is empty allows us to shrink the space taken by the buttons automatically.
            //
            if (IsWebViewActive(0))
                this.WebView0Button.Visibility = Visibility.Visible;
            if (IsWebViewActive(1))
                this.WebView1Button.Visibility = Visibility.Visible;

            // The sign-in manager is static and shared by both web views. It is read under the
            // same lock SetSignInParameters writes under.
            lock (s_storeSignInManager)
            {
                SignInParameters signInParameters = s_storeSignInManager.GetSignInParameters();
                // Without sign-in parameters no POST is sent. The Loaded handler still navigates
                // to the view's URL either way.
                if (signInParameters == null)
                    return;

                this.BrowserPanel.Navigate(signInParameters.Url, string.Empty, signInParameters.PostPayload, "Content-Type: application/x-www-form-urlencoded");
            }
        }

        /// <summary>
        /// Runs once per process, before the first page is built. An empty URL string disables that
        /// web view and hides its button.
        /// </summary>
        static LibraryBrowserPage()
        {
            s_urls[0] = App.GetString("WebView0Url");
            s_urls[1] = App.GetString("WebView1Url");

            //  Create the store sign-in manager to be used by both web views.
            s_storeSignInManager = new StoreSignInManager();

            string userAgentSuffix = App.GetString("WebViewUserAgentSuffix");
            if (!string.IsNullOrEmpty(userAgentSuffix))
                SetupUserAgent(userAgentSuffix);
        }

        /// <summary>
        /// webViewNum is not range-checked here. Anything outside 0 or 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static bool IsWebViewActive(int webViewNum)
        {
            return !string.IsNullOrEmpty(s_urls[webViewNum]);
        }

        private static readonly string[] s_urls = new string[2];
        private static readonly StoreSignInManager s_storeSignInManager;

        private readonly int m_webViewNumber;
        /// <summary>
        /// Per page instance. Script errors are suppressed on the first Navigating event only.
        /// </summary>
        private bool m_silentModeSet = false;

        /// <summary>
        /// This is needed to switch libraries.
        /// </summary>
        public static void SetSignInParameters(string userId, string password)
        {
            lock (s_storeSignInManager)
                s_storeSignInManager.SetSignInParameters(userId, password);
        }

        public LibraryViewModel ViewModel
        {
            get
            {
                // Null when the grid's DataContext is not a LibraryViewModel.
                return this.MainGrid.DataContext as LibraryViewModel;
            }
        }

        #region Event Handlers
        private void OnLibraryBrowserPageLoaded(object sender, RoutedEventArgs e)
        {
            StartNavigation();
        }

        private void OnWebView0Click(object sender, RoutedEventArgs e)
        {
            // Clicking the current view's button does nothing. Otherwise a fresh page is built,
            // which repeats the sign-in POST.
            if (m_webViewNumber == 0)
                return;

            this.NavigationService.Navigate(
                new LibraryBrowserPage(0));
        }

        private void OnWebView1Click(object sender, RoutedEventArgs e)
        {
            if (m_webViewNumber == 1)
                return;

            this.NavigationService.Navigate(
                new LibraryBrowserPage(1));
        }

        private void OnLibraryClick(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(App.Instance.LibraryPage);
        }

        /// <summary>
        /// Called when this browser is navigating to some resource.  If the resource is external, kick off
        /// an acquisition command.  Otherwise defer to WebBrowser to navigate to the resource in the 
        /// appropriate context.
        /// </summary>
        public void OnBrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {
            // suppress script errors begin -
            // This parameter controls whether the Internet Explorer modal error dialog box appears.
            // The Silent property can be applied in two ways: As a parameter in the Navigate method
            // and as a property on the WebBrowser object. 
            // If the call to the Navigate method is silent, it takes precedence over the WebBrowser object property.
            // The logic is as follows:
            // If the Navigate method is not silent (that is, false), then the WebBrowser object property determines whether to show error dialog.
            // If the Navigate method is silent, then the WebBrowser object property is ignored and the dialog is not shown.
            if (!m_silentModeSet)
            {
                // The flag is set before the call, so a sender that is not a WebBrowser is never
                // retried.
                m_silentModeSet = true;
                SuppressScriptErrors(sender as WebBrowser); // hook the event on the WebBrowserControl
            }
            // suppress script errors end.

            if (e == null || e.Uri == null || string.IsNullOrEmpty(e.Uri.OriginalString))
                return;

            string uriString = e.Uri.OriginalString;

            //	This is a browser.  People are typing URLs into this bad boy.  Therefore,
            //	the links that come to us as URLs might be all screwed up, whereas links in
            //	other scenarios (book <a>-navigation or joins) might be in pretty good shape.

            FennovanLinkCommand fennovanLinkCommand = FennovanLinkCommand.CreateInstance(
                uriString,
                this.ViewModel,
                this.Dispatcher,
                true);

            // Link commands take precedence over book links and file acquisition.
            if (fennovanLinkCommand != null)
            {
                //	We're going to execute a FennovanLinkCommand.  This is the
                //	mechanism for getting an arbitrary action to happen in response to
                //	as surprising an event as a web page navigation.
                fennovanLinkCommand.Execute();

                //	We've executed the command.  Now, an important caveat documented
                //	in the WPF Guide says that we need to cancel the navigation.
                e.Cancel = true;
                return;
            }

            if (BookLinkUri.IsBookLinkUri(uriString))
            {
                try
                {
                    // Book links go to the shell. The navigation is cancelled in finally, whether
                    // or not the launch succeeded.
                    System.Diagnostics.Process.Start(uriString);
                }
                catch (Exception)
                {
                    ErrorHandler.ShowErrorMessage("Unable to open book link");
                }
                finally
                {
                    e.Cancel = true;
                }
                return;
            }

            // If the acquisition command returns false, the browser navigates normally.
            if (new FennovanLinkFileAcquisitionCommand(new FennovanLinkFileAcquisitionCommandArguments(uriString), this.ViewModel, this.Dispatcher, true).Execute())
            {
                e.Cancel = true;
                return;
            }
        }

        #endregion

        #region Helpers

        private void StartNavigation()
        {
            // Invoke is synchronous. From the Loaded handler this already runs on the UI thread,
            // so it executes inline.
            this.Dispatcher.Invoke((Action)delegate()
            {
                InnerStartNavigation();
            });
        }

        private void InnerStartNavigation()
        {
            this.BrowserPanel.Navigate(s_urls[m_webViewNumber]);
            // set the focus to the BrowserPanel, so it can get keyboard and interactive events.
            this.BrowserPanel.Focus();
        }

        private static void SetupUserAgent(string userAgentSuffix)
        {
            int size = NativeCommandExecutor.Instance.GetUserAgentSize();
            // A size of zero or less leaves the default user agent untouched.
            if (size <= 0)
                return;

            // The buffer leaves two characters beyond the reported size, for example 120 gives a
            // capacity of 122.
            StringBuilder userAgentBuilder = new StringBuilder(size + 2);
            NativeCommandExecutor.Instance.GetUserAgent(userAgentBuilder, userAgentBuilder.Capacity);

            // An empty result also leaves the default untouched.
            if (userAgentBuilder.Length <= 0)
                return;

            // The result is the current agent, one space, then the suffix.
            StringBuilder expandedUserAgent = new StringBuilder();
            expandedUserAgent.Append(userAgentBuilder);
            expandedUserAgent.Append(" ");
            expandedUserAgent.Append(userAgentSuffix);

            string expandedUserAgentString = expandedUserAgent.ToString();
            NativeCommandExecutor.Instance.SetUserAgent(expandedUserAgentString, expandedUserAgentString.Length);
        }

        private void SuppressScriptErrors( WebBrowser wb)
        {
            if(wb == null)
            {
                // the control is null or disposed already.
                return;
            }

            bool silent = true;

            // The COM browser is reached through a non-public field by reflection. If the field is
            // absent, or still null before the control is created, nothing is changed.
            System.Reflection.FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (fiComWebBrowser != null)
            {
                object objComWebBrowser = fiComWebBrowser.GetValue(wb);
                if (objComWebBrowser != null)
                {
                    objComWebBrowser.GetType().InvokeMember("Silent", System.Reflection.BindingFlags.SetProperty, null, objComWebBrowser, new object[] { silent });
                }
            }
        }
        #endregion
    }
}
