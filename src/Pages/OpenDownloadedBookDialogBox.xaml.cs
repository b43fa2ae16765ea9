/*
 * Asks after a download whether to read the book now. ReadNow is true only when Read Now was
 * clicked, and the caller reads it after the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Pages
{
    public partial class OpenDownloadedBookDialogBox : ReaderDialog
    {
        public bool ReadNow { get; private set; }

        public OpenDownloadedBookDialogBox(string closeTextResourceId)
        {
            InitializeComponent();
            // The other button's label is looked up from the resource id the caller passes.
            DownloadMoreButton.Content = App.GetString(closeTextResourceId);
            ReadNow = false;
        }

        private void OnDownloadMoreClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnReadNowClick(object sender, RoutedEventArgs e)
        {
            ReadNow = true;
            Close();
        }
    }
}
