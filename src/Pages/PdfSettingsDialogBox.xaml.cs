/*
 * Settings dialog for PDF pages. It copies the saved night mode and the document's zoom mode into
 * its controls, then writes each change back the moment it is made.
 */
using System.Windows;
using Fennovan.JalsaVel.Reader;
using System.Windows.Controls;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Pages
{
    public partial class PdfSettingsDialogBox : SettingsDialogBox
    {
        public PdfSettingsDialogBox(DocumentSettings documentSettings, DocumentPage documentPage)
            : base(documentSettings, documentPage)
        {
            InitializeComponent();

            NightModeCheckBox.IsChecked = UserSettings.Instance.NightModeSetting.Setting;
            if(documentSettings.CurrentZoomMode != null)
            {
                // The list index is cast to and from ZoomModes, so the list order must match the
                // enum values. A null mode leaves whatever selection the list starts with.
                ZoomModesList.SelectedIndex = (int)documentSettings.CurrentZoomMode;
            }
        }

        private void OnNightModeClick(object sender, RoutedEventArgs e)
        {
            ChangeNightMode(NightModeCheckBox.IsChecked);
            // Night mode is saved as soon as it is clicked, not when the dialog closes.
            UserSettings.Instance.Save();
        }

        private void OnZoomLevelSelected(object sender, SelectionChangedEventArgs e)
        {
            m_documentSettings.SwitchZoomMode((ZoomModes)ZoomModesList.SelectedIndex);
        }

        protected override void ChangeNightMode(bool? nightModeOn)
        {
            base.ChangeNightMode(nightModeOn);
            // An indeterminate check box gives null and leaves the page background unchanged. true
            // gives black and false gives white.
            if(nightModeOn != null)
            {
                m_documentPage.SetScrollViewerBackground(nightModeOn.GetValueOrDefault(false) ? System.Windows.Media.Brushes.Black : System.Windows.Media.Brushes.White);
            }
        }
    }
}
