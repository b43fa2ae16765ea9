/*
 * Modal dialog that collects a user name and password. Only OK sets DialogResult to true, and both
 * values are read straight from the controls after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Interaction logic for PassHashDialogBox.xaml
    /// </summary>
    public partial class PassHashDialogBox
    {
        public string Username { get { return UsernameTextBox.Text; } }

        public string Password { get { return PasswordTextBox.Password; } }

        public PassHashDialogBox()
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
