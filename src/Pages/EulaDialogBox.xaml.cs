/*
 * Shows the license text from eula.rtf and reports the user's choice through DialogResult: Yes
 * sets true and No sets false.
 */
using System.IO;
using System.Windows;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Pages
{
    public partial class EulaDialogBox : ReaderDialog
    {
        private const string c_eulaFilename = "eula.rtf";

        public EulaDialogBox()
        {
            InitializeComponent();
            // The file is opened from AppSettings.ExtraCommonFilesFolder, and FileMode.Open throws
            // if it is absent, so construction fails. Selecting all and loading into that
            // selection replaces the box's whole content with the RTF.
            using (var stream =
                new FileStream(
                    Path.Combine(AppSettings.ExtraCommonFilesFolder, c_eulaFilename),
                    FileMode.Open,
                    FileAccess.Read))
            {
                EulaTextBox.SelectAll();
                EulaTextBox.Selection.Load(stream, DataFormats.Rtf);
            }
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            // Assigning DialogResult is what the code that opened the dialog reads as the user's
            // acceptance.
            DialogResult = true;
            Close();
        }

        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
