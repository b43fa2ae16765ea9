/*
 * Builds the About dialog and hides two of its lines based on app strings: the powered-by line
 * when AboutSuppressFennovanPowered is "true", and the support mail line when the email string
 * still equals the settings placeholder. The click handlers pass app-string addresses to the shell
 * to open mail, a link and the privacy policy.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Pages
{
    public partial class AboutDialogBox : ReaderDialog
    {
        private const string c_suppressFennovanPoweredValue = "true";

        public AboutDialogBox()
        {
            InitializeComponent();

            string suppressFennovanPowered = App.GetString("AboutSuppressFennovanPowered");
            if (!string.IsNullOrEmpty(suppressFennovanPowered))
            {
                // Only an exact, case-sensitive match hides the line, so values such as "True" or
                // "1" leave it shown.
                if (suppressFennovanPowered == c_suppressFennovanPoweredValue)
                {
                    this.FennovanPoweredTextBox.Visibility = Visibility.Collapsed;
                }
            }
            if (App.GetString("AboutEmailAddress") == AppSettings.PlaceholderText)
            {
                this.SupportMailTextBox.Visibility = Visibility.Collapsed;
            }
        }

        private void OnEmailClick(object sender, RoutedEventArgs e)
        {
            // The mailto: prefix makes the shell hand the address to the default mail client.
            Process.Start("mailto:" + App.GetString("AboutEmailAddress"));
        }

        private void OnLinkClick(object sender, RoutedEventArgs e)
        {
            Process.Start(App.GetString("AboutLinkAddress"));
        }

        private void OnPrivacyPolicyClick(object sender, RoutedEventArgs e)
        {
            Process.Start(App.GetString("PrivacyPolicyUrl"));
        }
    }
}
