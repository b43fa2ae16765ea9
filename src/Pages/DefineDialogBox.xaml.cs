using System.Windows;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Shows the text selected for Define; the reader opens it without waiting for it.
    /// </summary>
    public partial class DefineDialogBox : ReaderDialog
    {
        public DefineDialogBox(string text)
        {
            InitializeComponent();
            Title = App.GetString("DefineDialogBoxTitle");
            SelectedTextBox.Text = text;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
