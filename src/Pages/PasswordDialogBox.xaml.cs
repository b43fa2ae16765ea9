/*
 * Modal dialog that collects one password. Only OK sets DialogResult to true, and Password reads
 * the box directly, so it is read after the dialog closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Interaction logic for PasswordDialogBox.xaml
    /// </summary>
    public partial class PasswordDialogBox
    {
        public string Password { get { return PasswordTextBox.Password; } }

        public PasswordDialogBox()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
