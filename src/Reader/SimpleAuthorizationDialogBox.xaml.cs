/*
 * Provides the plain account-authorization dialog and the factory that builds it. The factory
 * stores whether to show the Continue link, whether to use the fulfilment text, and the owner
 * window. The dialog gives its AuthorizationDialogBox base the login id, password and a vendor id
 * read from resources. After a successful OK, it passes the credentials to the library browser
 * page.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.Reader
{
    public class SimpleAuthorizationDialogBoxFactory : AuthorizationDialogBoxFactory
    {
        private readonly bool m_showContinueHyperlink;
        private readonly bool m_isAuthorizationForFulfillment;

        /// <summary>
        /// Create a new instance of this factory class.
        /// </summary>
        /// <param name="showContinueHyperlink">
        /// Flag for whether or not to show a "Continue" hyperlink
        /// to allow users to simply close the authorization dialog.
        /// </param>
        /// <param name="isAuthorizationForFulfillment">
        /// Flag for whether or not the authorization dialog box is used for 
        /// fulfilling purchased books.
        /// </param>
        /// <param name="ownerWindow">
        /// The owner window of the dialog.
        /// </param>
        public SimpleAuthorizationDialogBoxFactory(
            bool showContinueHyperlink,
            bool isAuthorizationForFulfillment,
            System.Windows.Window ownerWindow
        ) : base( ownerWindow )
        {
            m_showContinueHyperlink = showContinueHyperlink;
            m_isAuthorizationForFulfillment = isAuthorizationForFulfillment;
        }

        /// <summary>
        /// Creates a new instance of the simple authorization dialog.
        /// </summary>
        public override AuthorizationDialogBox CreateNewInstance()
        {
            // Each call builds a fresh dialog, so the controller's retry loop shows a new window
            // with the owner set every time.
            return new SimpleAuthorizationDialogBox(
                        m_showContinueHyperlink, 
                        m_isAuthorizationForFulfillment
                    ) { Owner = OwnerWindow };
        }
    }


    public partial class SimpleAuthorizationDialogBox : AuthorizationDialogBox
    {
        /// <summary>
        /// Returns null when the canvas's DataContext is not an AuthorizationViewModel.
        /// </summary>
        protected override AuthorizationViewModel ViewModel
        {
            get { return MainCanvas.DataContext as AuthorizationViewModel; }
        }

        public override string LoginId
        {
            get { return this.LoginIdTextBox.Text; }
        }

        public override string Password
        {
            get { return this.PasswordTextBox.Password; }
        }

        public override string VendorId
        {
            // The vendor id comes from the resource strings, never from user input.
            get { return App.GetString("AuthorizationVendorId"); }
        }

        public SimpleAuthorizationDialogBox(
            bool showContinueHyperlink,
            bool isAuthorizationForFulfillment
        )
        {
            // InitializeComponent must run first, because the named controls used below exist only
            // after it loads the markup.
            InitializeComponent();

            Initialize();

            this.ContinueTextBox.Visibility = showContinueHyperlink ?
                                                    Visibility.Visible
                                                        : Visibility.Collapsed;
            // A collapsed Continue link is also made non-focusable, so keyboard navigation cannot
            // land on it.
            if (!showContinueHyperlink)
            {
                this.ContinueTextBox.Focusable = false;
                this.ContinueHyperlink.Focusable = false;
            }

            this.AuthorizationTextBlock.Text = App.GetString( ( isAuthorizationForFulfillment )
                                                                  ? "AuthorizationForFulfillmentText"
                                                                  : "AuthorizationText" );

            // if Create Account URL is unavailable, hide the text box
            if (App.GetString("AuthorizationCreateIdUrl") == AppSettings.PlaceholderText)
            {
                // Hidden rather than Collapsed keeps the text box's layout space, so the
                // surrounding layout does not shift when no create-account address is configured.
                this.CreateAccountTextBox.Visibility = Visibility.Hidden;
            }

        }

        protected override bool CheckExtraConditions()
        {
            /*
             *  There are no extra conditions for this dialog.
             */
            return true;
        }

        public override void DisplayNoInternetConnection()
        {
            DisplayWarningMessage("NotConnectedTitle", "NotConnectedMessage");
        }

        private void OnCreateAdobeIDClick(object sender, RoutedEventArgs e)
        {
            // Passes the configured resource string to Process.Start; the forgot-password and
            // privacy handlers below work the same way.
            Process.Start(App.GetString("AuthorizationCreateIdUrl"));
        }

        private void OnForgotPasswordClick(object sender, RoutedEventArgs e)
        {
            Process.Start(App.GetString("AuthorizationForgotPasswordUrl"));
        }

        private void OnContinueClick(object sender, RoutedEventArgs e)
        {
            // A false result makes ShowDialog return false, which the authorization controller
            // treats as a cancel.
            this.DialogResult = false;
            Close();
        }

        protected override void OnOkClick(object sender, RoutedEventArgs e)
        {
            base.OnOkClick(sender, e);

            // DialogResult is still null when the base OK handling kept the dialog open. Sign-in
            // parameters reach LibraryBrowserPage only when the result is true.
            if (this.DialogResult != null)
            {
                if (this.DialogResult.Value)
                {
                    Pages.LibraryBrowserPage.SetSignInParameters(this.LoginId, this.Password);
                    new Pages.LibraryBrowserPage(0);
                }
            }
        }

        private void OnPrivacyPolicyClick(object sender, RoutedEventArgs e)
        {
            Process.Start(App.GetString("PrivacyPolicyUrl"));
        }
    }
}
