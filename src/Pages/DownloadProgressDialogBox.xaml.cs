/*
 * Shows a download progress dialog driven by a WebClient the caller passes in. Progress events
 * move the bar, and Cancel stops the transfer and closes the dialog.
 */
using System.Net;
using System.Windows;
using System.Windows.Controls;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    public partial class DownloadProgressDialogBox : ReaderDialog
    {
        private readonly WebClient m_webClient;

        public DownloadProgressDialogBox(WebClient webClient, string progressTitleResourceId, string progressMessageResourceId)
        {
            InitializeComponent();
            m_webClient = webClient;
            ProgressTitle.Text = App.GetString(progressTitleResourceId);
            ProgressMessage.Text = App.GetString(progressMessageResourceId);
        }

        /// <summary>
        /// Has the DownloadProgressChanged handler signature, so a caller can attach it to the
        /// WebClient. ProgressPercentage runs from 0 to 100 and goes straight into the bar.
        /// </summary>
        public void OnDownloadProgress(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadProgressBar.Value = e.ProgressPercentage;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // The pending transfer is asked to stop before the window closes. The WebClient still
            // belongs to the caller and is not disposed here.
            m_webClient.CancelAsync();
            Close();
        }
    }
}
