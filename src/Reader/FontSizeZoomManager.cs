using System.Windows;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Font size zoom manager. Instead of working with images, based upon the percentage, this zoom will
    /// work with fonts, and will report the size in ems.
    /// </summary>
    public class FontSizeZoomManager : ZoomManager
    {
        /// <summary>
        /// Constant that defines how much increase/decrease we want to call everytime
        /// that there is an invocation to the zoom in and zoom out commands.
        /// </summary>
        private const int c_fontSizeDelta = 1;

        /// <summary>
        /// Accesses the current delta to use when increasing or decreasing the font size.
        /// </summary>
        public static int FontSizeDelta
        {
            // Adds one step per call; EnlargeFontSize and DecreaseFontSize on the page apply the
            // actual change.
            get { return c_fontSizeDelta; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="previousZoomManager">the previous zoom manager</param>
        /// <param name="document">the current document</param>
        /// <param name="documentPage">the visible document page</param>
        public FontSizeZoomManager(ZoomManager previousZoomManager, Document document, IDocumentPage documentPage)
            : base(previousZoomManager, document, documentPage)
        {
        }

        /// <summary>
        /// While zoom against the font does not need a zoom mode, we need to fullfill the InitializeZoomMode
        /// method signature, needed for implementing this abstract method in the parent class.
        /// </summary>
        /// <returns>null</returns>
        protected override ZoomModes? InitializeZoomMode()
        {
            // Null means no zoom mode, so neither fit-width nor fit-page is shown as selected.
            return null;
        }

        /// <summary>
        /// For the font zoom manager we need to update the zoom mode indicator (toggle off whichever is selected).
        /// </summary>
        /// <param name="previousZoomManager">the zoom manager that worked previously</param>
        protected override void UpdateZoomModeIndicator(ZoomManager previousZoomManager)
        {
            // The previous mode, if any, is passed so its check can be cleared; the new mode is
            // null.
            m_documentPage.UpdateZoomModeCheck(previousZoomManager == null ? null : previousZoomManager.ZoomMode, null);
        }

        /// <summary>
        /// There is not actualy page rendering, so this method is rather a NOOP.
        /// </summary>
        public override void UpdatePageRender()
        {
        }

        /// <summary>
        /// There is no zoom level to switch to, so this is a NOOP.
        /// </summary>
        /// <param name="zoomLevelStr">zoom level (ignored)</param>
        public override void SwitchZoomLevel(string zoomLevelStr)
        {
        }

        /// <summary>
        /// There is no image to resize, so this is a NOOP.
        /// </summary>
        public override void ResizeImage()
        {
        }

        /// <summary>
        /// Delegate to the document page the handling of this event
        /// </summary>
        public override void IncreaseZoomLevel()
        {
            // Font zoom has no level of its own; each step is handled by the page.
            m_documentPage.EnlargeFontSize();
        }

        /// <summary>
        /// Delegate to the document page the handling of this event
        /// </summary>
        public override void DecreaseZoomLevel()
        {
            m_documentPage.DecreaseFontSize();
        }

        /// <summary>
        /// At this point there is not image to size down, so we can not do anything.
        /// </summary>
        public override void InitializeImage()
        {
        }
    }
}
