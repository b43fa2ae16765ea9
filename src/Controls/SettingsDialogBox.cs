using System.Windows.Media;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// Base of the book settings dialogs: it holds the open book's settings and its page, and
    /// applies night mode to the page.
    /// </summary>
    public class SettingsDialogBox : ReaderDialog
    {
        protected readonly DocumentSettings m_documentSettings;
        protected readonly DocumentPage m_documentPage;

        public SettingsDialogBox(DocumentSettings documentSettings, DocumentPage documentPage)
        {
            m_documentSettings = documentSettings;
            m_documentPage = documentPage;
        }

        /// <summary>
        /// Keeps the choice in the user settings (the caller saves them) and gives the page the
        /// background the reading characteristics use: black at night, the user's colour
        /// otherwise. A null choice changes nothing.
        /// </summary>
        protected virtual void ChangeNightMode(bool? nightModeOn)
        {
            if (nightModeOn == null)
            {
                return;
            }
            UserSettings.Instance.NightModeSetting.Setting = nightModeOn.Value;
            m_documentPage.SetScrollViewerBackground(nightModeOn.Value ? Brushes.Black : new SolidColorBrush(UserSettings.Instance.BackgroundColorSetting.Color));
        }
    }
}
