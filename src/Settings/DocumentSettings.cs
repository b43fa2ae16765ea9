using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// Applies the settings dialogs' changes to the open book and keeps them in UserSettings; the
    /// caller saves UserSettings afterwards. Changes to flowed text do nothing here; EPubSettings
    /// applies them.
    /// </summary>
    public abstract class DocumentSettings
    {
        protected readonly ReaderViewModel m_readerViewModel;
        protected readonly IDocumentPage m_documentPage;

        public ZoomModes? CurrentZoomMode
        {
            get { return m_readerViewModel.CurrentZoomMode; }
        }

        protected DocumentSettings(ReaderViewModel readerViewModel, IDocumentPage documentPage)
        {
            m_readerViewModel = readerViewModel;
            m_documentPage = documentPage;
        }

        /// <summary>
        /// The zoom manager keeps the mode as the last one chosen.
        /// </summary>
        public void SwitchZoomMode(ZoomModes zoomMode)
        {
            m_readerViewModel.SwitchZoomMode(zoomMode);
        }

        public virtual void ChangeNightMode(bool nightModeOn)
        {
            UserSettings.Instance.NightModeSetting.Setting = nightModeOn;
        }

        public virtual void ChangeTheme(ColorTheme theme)
        {
        }

        public virtual void ChangeFontSize(int fontSize)
        {
        }

        public virtual void ChangeMarginSize(int marginSize)
        {
        }

        public virtual void ShouldShowPageNumbersInMargin(bool shouldShow)
        {
        }

        public virtual void ChangeLineSpacing(int lineSpacing)
        {
        }

        public virtual void ChangeJustifiedTextMode(TextAlignment textAlignment)
        {
        }

        public virtual void ChangeFont(string fontFamily)
        {
        }

        public virtual void ResetAdvancedSettings()
        {
        }
    }
}
