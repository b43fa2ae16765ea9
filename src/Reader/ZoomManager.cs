/*
 * Base class for zoom handling on a document page. It holds the document and the page, and carries
 * the user's last chosen zoom mode across replacement managers. It also persists each new choice.
 * Subclasses supply the starting mode, the indicator update and the zoom and render operations.
 */
using System.Windows;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
    public abstract class ZoomManager
    {
        #region Public Abstraction Methods and Properties

        public ZoomModes? ZoomMode { get; protected set; }
        public ZoomModes LastSelectedZoomMode { get; private set; }

        protected readonly Document m_document;
        protected readonly IDocumentPage m_documentPage;

        protected abstract ZoomModes? InitializeZoomMode();
        protected abstract void UpdateZoomModeIndicator(ZoomManager previousZoomManager);

        public abstract void UpdatePageRender();
        public abstract void SwitchZoomLevel(string zoomLevelStr);
        public abstract void ResizeImage();
        public abstract void IncreaseZoomLevel();
        public abstract void DecreaseZoomLevel();

        public abstract void InitializeImage();

        #endregion

        public ZoomManager(ZoomManager previousZoomManager, Document document, IDocumentPage documentPage)
        {
            m_document = document;
            m_documentPage = documentPage;
            // A replacement manager inherits the last user choice; only the first one reads the
            // persisted setting, falling back to FitToWidth when none is stored.
            if (previousZoomManager != null)
            {
                LastSelectedZoomMode = previousZoomManager.LastSelectedZoomMode;
            }
            else
            {
                LastSelectedZoomMode = (PersistentSettings.Instance.LastZoomMode != null) ? (ZoomModes)PersistentSettings.Instance.LastZoomMode : ZoomModes.FitToWidth;
            }
            // These abstract calls run inside the base constructor, before any subclass
            // constructor body. Overrides can therefore rely only on m_document, m_documentPage
            // and LastSelectedZoomMode at this point.
            ZoomMode = InitializeZoomMode();
            UpdateZoomModeIndicator(previousZoomManager);
        }

        public virtual void SwitchZoomMode(ZoomModes zoomMode)
        {
            // Overrides must call this base version, or the choice is neither remembered nor
            // persisted.
            LastSelectedZoomMode = zoomMode;
            PersistentSettings.Instance.LastZoomMode = LastSelectedZoomMode;
        }
    }
}
