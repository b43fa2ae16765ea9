/*
 * Shows a message with an optional hyperlink, with every text looked up from a resource id through
 * App.GetString. The link appears only when both its text and its URL resolve to non-empty
 * strings. Clicking the link closes the dialog and hands the URL to Process.Start, while OK only
 * closes it.
 */
using System.Diagnostics;
using System.Windows;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    public partial class HyperlinkMessageDialogBox : ReaderDialog
    {
        /// <summary>
        /// Stays null when the link is hidden, which OnHyperlinkClick checks before opening
        /// anything.
        /// </summary>
        private readonly string m_url;

        public HyperlinkMessageDialogBox(string titleResourceId,
                                         string messageResourceId, 
                                         string hyperlinkTextResourceId, 
                                         string tooltipResourceId,
                                         string urlResourceId)
        {
            InitializeComponent();
            MessageTitle.Text = App.GetString(titleResourceId);
            MessageTextBlock.Text = App.GetString(messageResourceId);
            var hyperlinkText = App.GetString(hyperlinkTextResourceId);
            string url = App.GetString(urlResourceId);
            // A missing link text or URL collapses the whole link area, and the tooltip resource
            // is then never looked up.
            if (string.IsNullOrEmpty(hyperlinkText) || string.IsNullOrEmpty(url))
            {
                HyperlinkTextBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                HyperlinkRun.Text = hyperlinkText;
                HyperlinkToolTip.Text = App.GetString(tooltipResourceId);
                m_url = url;
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnHyperlinkClick(object sender, RoutedEventArgs e)
        {
            // The dialog closes before the URL is opened; an empty URL just closes it.
            Close();
            if (!string.IsNullOrEmpty(m_url))
            {
                Process.Start(m_url);
            }
        }
    }
}
