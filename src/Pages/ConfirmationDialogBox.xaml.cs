/*
 * Shows a yes/no confirmation whose title and message depend on the kind passed in, and ends with
 * a true result when Yes is clicked.
 */
using System.Windows;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Asks to confirm deleting a book or returning a loan; ShowDialog gives true on Yes.
    /// </summary>
    public partial class ConfirmationDialogBox : ReaderDialog
    {
        public ConfirmationDialogBox(ConfirmationDialogs dialog)
        {
            InitializeComponent();
            // Any value other than Delete, including Return, gets the return wording.
            if (dialog == ConfirmationDialogs.Delete)
            {
                Title = App.GetString("DeleteConfirmationTitle");
                MessageTextBlock.Text = App.GetString("DeleteConfirmationMessage");
            }
            else
            {
                Title = App.GetString("ReturnConfirmationTitle");
                MessageTextBlock.Text = App.GetString("ReturnConfirmationMessage");
            }
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, which then returns
            // true.
            DialogResult = true;
        }
    }
}
