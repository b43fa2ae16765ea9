using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// Base of the book settings dialogs: it holds the open book's settings and its page, and
    /// hands night mode to the book's settings.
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
        /// Hands the choice to the book's settings, which keep it in the user settings (the caller
        /// saves them) and apply it to the open book. A null choice changes nothing.
        /// </summary>
        protected virtual void ChangeNightMode(bool? nightModeOn)
        {
            if (nightModeOn == null)
            {
                return;
            }
            m_documentSettings.ChangeNightMode(nightModeOn.Value);
        }
    }
}
