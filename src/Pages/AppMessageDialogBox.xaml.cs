/*
 * Displays the title and message passed to the constructor; OK just closes the dialog and reports
 * nothing back to the caller.
 */
using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Pages
{
    public partial class AppMessageDialogBox : ReaderDialog
    {
        public AppMessageDialogBox(string title, string message)
        {
            InitializeComponent();
            MessageTitle.Text = title;
            MessageTextBlock.Text = message;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
