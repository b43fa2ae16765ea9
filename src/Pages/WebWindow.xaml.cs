/*
 * Window wrapping a WebBrowser with back and forward buttons. Navigations to book links are
 * cancelled in the browser and handed to the operating system instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Fennovan.JalsaVel.Online;
using System.Windows.Navigation;

namespace Fennovan.JalsaVel.Pages
{
    public partial class WebWindow : Window
    {
        public WebWindow()
        {
            InitializeComponent();

            WebCtrl.Navigating += new NavigatingCancelEventHandler(WebCtrl_Navigating);
        }

        void WebCtrl_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // open external links outside SYTEFEN
            if (e != null && e.Uri != null && e.Uri.OriginalString != null && e.Uri.OriginalString.StartsWith(BookLinkUri.UriPrefix, StringComparison.OrdinalIgnoreCase))
            {
                // Cancelling first stops the browser from trying to load the custom scheme itself.
                // Process.Start then opens the link through whatever handler the system has
                // registered for that scheme. Any exception, such as one for a scheme with no
                // registered handler, is ignored.
                e.Cancel = true;

                try
                {
                    Process.Start(e.Uri.OriginalString);
                }
                catch (Exception)
                {
                    // do nothing...
                }
            }
        }

        public WebBrowser Browser
        {
            get { return WebCtrl; }
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            // GoBack and GoForward are called only when the browser history allows them, because
            // they throw when there is no entry.
            if (this.Browser.CanGoBack)
            {
                this.Browser.GoBack();
            }
        }

        private void forwardButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Browser.CanGoForward)
            {
                this.Browser.GoForward();
            }
        }
    }
}
