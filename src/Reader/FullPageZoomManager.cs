/*
 * Keeps a page image's zoom factor in line with a chosen zoom mode: fit to width, fit to page, one
 * of four preset levels, or free zoom, which is a null ZoomMode. The zoom paths store the factor
 * in m_zoomFactor, ask the document to recreate its image at that factor, and set the page's
 * scroll bars to suit the mode. SwitchZoomMode dispatches by mode, and SwitchZoomLevel maps a
 * preset string onto a mode. The increase and decrease methods step the factor and switch to free
 * zoom. Mode changes go through UpdateZoomMode, so the page's zoom check mark follows ZoomMode.
 */
using System;
using Fennovan.JalsaVel.Pages;

using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.DocumentDescription;
using System.Windows;


namespace Fennovan.JalsaVel.Reader
{
    public class FullPageZoomManager : ZoomManager
    {
        #region Fields

        // Private Constants
        private const double c_minimumZoomFactor = 0.25;
        private const double c_maximumZoomFactor = 6;
        /// <summary>
        /// Step size for free zoom. 0.125 is exact in binary, so stepping from a preset such as 1
        /// reaches 6 and 0.25 exactly, and the limit checks below compare without rounding error.
        /// </summary>
        private const double c_zoomStep = 0.125;

        // ZoomLevelMode constants for the zoom percentages
        private static readonly double[] s_zoomLevels = { 1,  1.25, 2, 4 };

        // Private Fields
        private double m_zoomFactor;

        #endregion

        #region Constructor

        public FullPageZoomManager(ZoomManager previousZoomManager, Document document, IDocumentPage documentPage)
            : base(previousZoomManager, document, documentPage)
        {
        }

        #endregion

        #region MenuItemGroup members

        /// <summary>
        /// Reuses LastSelectedZoomMode as the initial mode. It is nullable, and a null ZoomMode is
        /// what this class treats as free zoom.
        /// </summary>
        protected override ZoomModes? InitializeZoomMode()
        {
            return LastSelectedZoomMode;
        }

        /// <summary>
        /// Passes the previous manager's mode, or null when there is no previous manager, together
        /// with this manager's mode, so the page can move its zoom check mark from one to the
        /// other.
        /// </summary>
        protected override void UpdateZoomModeIndicator(ZoomManager previousZoomManager)
        {
            m_documentPage.UpdateZoomModeCheck(
                previousZoomManager == null ? null : previousZoomManager.ZoomMode, ZoomMode);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A set mode is re-entered through SwitchZoomMode, so fit modes recompute against the
        /// current sizes. Free zoom re-renders at m_zoomFactor unchanged.
        /// </summary>
        public override void UpdatePageRender()
        {
            if (this.ZoomMode != null)
            {
                this.SwitchZoomMode(this.ZoomMode.Value);
            }
            else
            {
                this.ApplyZoom();
            }
        }

        /// <summary>
        /// Fit modes compute their factor from sizes. The four preset levels share SetZoom, which
        /// reads the factor from s_zoomLevels. Any other value throws before the base call is
        /// reached.
        /// </summary>
        public override void SwitchZoomMode(ZoomModes zoomMode)
        {
            switch (zoomMode)
            {
                case ZoomModes.FitToWidth:
                    this.SetZoomToFitToWidth();
                    break;
                case ZoomModes.FitToPage:
                    this.SetZoomToFitToPage();
                    break;

                // fall down through all ZoomLevels
                case ZoomModes.ZoomLevel0:
                case ZoomModes.ZoomLevel1:
                case ZoomModes.ZoomLevel2:
                case ZoomModes.ZoomLevel3:
                    this.SetZoom(zoomMode);
                    break;

                default:
                    throw new ArgumentException("Unrecognized zoom mode.");
            }

            base.SwitchZoomMode(zoomMode);
        }

        /// <summary>
        /// Accepts only exact preset values such as "1.25"; parsing uses the invariant culture, and
        /// any other value throws.
        /// </summary>
        public override void SwitchZoomLevel(string zoomLevelStr)
        {
            double zoomLevel;

            if (!double.TryParse(zoomLevelStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out zoomLevel))
            {
                throw new ArgumentException(
                    "SwitchZoomLevel() was called with a string parameter that cannot be parsed as a double.");
            }

            // BinarySearch needs s_zoomLevels sorted in ascending order and matches only exact
            // values: "1.25" gives index 1, while "1.5" gives a negative index and throws.
            int index = Array.BinarySearch<double>(s_zoomLevels, zoomLevel);
            if (index < 0)
            {
                throw new ArgumentException(
                    String.Format("The specified zoom level ({0:0.00}) has not been implemented.", zoomLevel));
            }
        
            // Index 0 to 3 becomes ZoomLevel0 to ZoomLevel3, which relies on those four enum
            // members being consecutive. SetZoom reverses the same arithmetic.
            this.SwitchZoomMode(ZoomModes.ZoomLevel0 + index);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Scales the page so its natural width fills the drawing area: an area 800 wide and a page
        /// 1000 wide give 0.8. The height may overflow, so only the vertical scroll bar is shown.
        /// </summary>
        private void SetZoomToFitToWidth()
        {
            // Get the dimension of the image at 100%
            Size naturalSize = m_document.GetCurrentNaturalSize();

            m_zoomFactor = m_documentPage.ImageDrawingAreaSize.Width / naturalSize.Width;

            m_document.RecreateImage(null, m_zoomFactor);

            this.UpdateZoomMode(ZoomModes.FitToWidth);
            m_documentPage.ShowVerticalScrollBar = true;
            m_documentPage.ShowHorizontalScrollBar = false;
        }

        private void SetZoomToFitToPage()
        {
             // Get the natural size of the image
            Size naturalSize = m_document.GetCurrentNaturalSize();
            
            // Determine which dimension is tighter
            double widthRatio = m_documentPage.ImageDrawingAreaSize.Width / naturalSize.Width;
            // The smaller ratio marks the tighter dimension, and scaling to it keeps the whole
            // page visible.
            double heightRatio = m_documentPage.ImageDrawingAreaSize.Height / naturalSize.Height;

            // Set the zoom factor accordingly
            if (widthRatio < heightRatio)
            {
                // Example: an 800 by 600 area and a 1000 by 1000 page give ratios of 0.8 and 0.6,
                // so 0.6 is used. Equal ratios take the height branch, which holds the same value.
                m_zoomFactor = widthRatio;
            }
            else
            {
                m_zoomFactor = heightRatio;
            }

            // Recreate image according to the calculated zoom factor
            m_document.RecreateImage(null, m_zoomFactor);

            this.UpdateZoomMode(ZoomModes.FitToPage);
            // Both scroll bars are hidden because the smaller ratio makes the whole page fit.
            m_documentPage.ShowHorizontalScrollBar = false;
            m_documentPage.ShowVerticalScrollBar = false;
        }

        /// <summary>
        /// Sets the mode before the factor. The mode's offset from ZoomLevel0 indexes s_zoomLevels,
        /// so ZoomLevel2 gives a factor of 2.
        /// </summary>
        public void SetZoom(ZoomModes zoomMode)
        {
            this.UpdateZoomMode(zoomMode);
        
            m_zoomFactor = s_zoomLevels[(int)zoomMode - (int)ZoomModes.ZoomLevel0];

            ApplyZoom();
        }

        /// <summary>
        /// Renders at m_zoomFactor as it stands and shows both scroll bars. Preset levels, free
        /// zoom steps and re-renders with no mode all use it.
        /// </summary>
        private void ApplyZoom()
        {
            m_document.RecreateImage(null, m_zoomFactor);
            m_documentPage.ShowVerticalScrollBar = true;
            m_documentPage.ShowHorizontalScrollBar = true;
        }

        /// <summary>
        /// The old mode is read before ZoomMode is overwritten, so the page receives both the mode
        /// to uncheck and the mode to check.
        /// </summary>
        private void UpdateZoomMode(ZoomModes? newZoomMode)
        {
            // Store the old zoom mode
            var oldZoomMode = ZoomMode;

            // Set the new zoom mode
            ZoomMode = newZoomMode;

            m_documentPage.UpdateZoomModeCheck(oldZoomMode, ZoomMode);
        }

        #endregion

        #region Event Handlers

        public override void ResizeImage()
        {
            if(this.ZoomMode != null)
            {
                // Preset and free zoom do not react to resize.
                if(ZoomMode.Value == ZoomModes.FitToPage)
                {
                    this.SetZoomToFitToPage();
                }
                else if (this.ZoomMode.Value == ZoomModes.FitToWidth)
                {
                    this.SetZoomToFitToWidth();
                }
        }
        }

        /// <summary>
        /// Switches to free zoom before the limit check, so even a rejected step clears the current
        /// mode. From 5.875 the step reaches 6, which is allowed; the next step would give 6.125,
        /// so the zoom-in button is disabled.
        /// </summary>
        public override void IncreaseZoomLevel()
        {
            this.UpdateZoomMode(null);

            double nextZoomFactor = m_zoomFactor + c_zoomStep;

            // Exit if at maximum zoom
            if (nextZoomFactor > c_maximumZoomFactor)
            {
                return;
            }

            // Otherwise, update the zoom factor
            m_zoomFactor = nextZoomFactor;

            ApplyZoom();

            // After a successful step in, there is always room to step back out.
            m_documentPage.IsZoomOutButtonEnabled = true;

            if (m_zoomFactor + c_zoomStep > c_maximumZoomFactor)
            {
                m_documentPage.IsZoomInButtonEnabled = false;
            }
        }

        /// <summary>
        /// Mirror of IncreaseZoomLevel: from 0.375 the step reaches the minimum of 0.25, and the
        /// zoom-out button is then disabled because a further step would give 0.125.
        /// </summary>
        public override void DecreaseZoomLevel()
        {
            this.UpdateZoomMode(null);

            double nextZoomFactor = m_zoomFactor - c_zoomStep;

            // Exit if at minimum zoom
            if (nextZoomFactor < c_minimumZoomFactor)
            {
                return;
            }

            // Otherwise, update the zoom factor
            m_zoomFactor = nextZoomFactor;

            ApplyZoom();

            m_documentPage.IsZoomInButtonEnabled = true;

            if (m_zoomFactor - c_zoomStep < c_minimumZoomFactor)
            {
                m_documentPage.IsZoomOutButtonEnabled = false;
            }
        }
        /// <summary>
        /// Behaves like UpdatePageRender: a set mode is re-entered, and free zoom renders at the
        /// stored factor.
        /// </summary>
        public override void InitializeImage()
        {
            if (this.ZoomMode != null)
            {
                this.SwitchZoomMode(this.ZoomMode.Value);
            }
            else
            {
                this.ApplyZoom();
            }
        }

        #endregion
    }
}
