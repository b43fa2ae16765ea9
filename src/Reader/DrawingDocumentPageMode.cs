using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.ViewModels;
using System.Windows.Input;
using System.IO;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Document page mode for drawing.
    /// </summary>
    public class DrawingDocumentPageMode : DocumentPageMode
    {
        /// <summary>
        /// The drawing surface element.
        /// </summary>
        private readonly Canvas m_drawSurface;

        /// <summary>
        /// The document page instance.
        /// </summary>
        private readonly IDocumentPage m_documentPage;

        /// <summary>
        /// The reader VM instance.
        /// </summary>
        private readonly ReaderViewModel m_viewModel;

        /// <summary>
        /// The current polyline in drawing.
        /// </summary>
        private Polyline m_currentPolyline;

        /// <summary>
        /// Flag informing that a drawign has happened.
        /// </summary>
        private bool m_drawingHappened;

        /// <summary>
        /// The current drawing tool to use when drawing.
        /// </summary>
        public DrawingTool DrawingTool { private get; set; }

        /// <summary>
        /// Accesses the drawing happened flag.
        /// </summary>
        public bool DrawingHappened
        {
            get { return m_drawingHappened; }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="drawSurface">the canvas element on which the drawing happens</param>
        /// <param name="documentPage">the document page instance</param>
        /// <param name="viewModel">the reader VM</param>
        public DrawingDocumentPageMode(Canvas drawSurface, IDocumentPage documentPage, ReaderViewModel viewModel)
        {
            m_drawSurface = drawSurface;
            m_documentPage = documentPage;
            m_viewModel = viewModel;
        }

        /// <summary>
        /// Event handler for the mouse down event. Starts a drawing if the mouse event comes from the drawing surface.
        /// </summary>
        /// <param name="sender">the object raising the event</param>
        /// <param name="e">mouse down details</param>
        public override void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Events bubbling from other elements are ignored, so only presses on the canvas
            // itself start a stroke.
            if (sender != m_drawSurface)
            {
                return;
            }

            // Create a new polyline to drawi on
            m_currentPolyline = new Polyline();
            // DrawingTool must be set before the first press, otherwise this line throws.
            m_currentPolyline.Stroke = DrawingTool.Stroke;
            m_currentPolyline.StrokeThickness = DrawingTool.Thickness;

            // Start with the current point and add it to the drawing surface
            m_currentPolyline.Points.Add(e.GetPosition(m_drawSurface));
            // The polyline goes on the canvas right away, so the stroke shows while it is being
            // drawn.
            m_drawSurface.Children.Add(m_currentPolyline);
        }

        /// <summary>
        /// Event handler for the mouse move event. While the left button is pressed on the drawing surface, the
        /// current point is added to the polyline being drawn.
        /// </summary>
        /// <param name="sender">the object raising the event</param>
        /// <param name="e">mouse move details</param>
        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (sender != m_drawSurface)
            {
                return;
            }

            // Add points to the polyline if necessary
            // A move with the button held after pressing elsewhere has no stroke to add to.
            if (e.LeftButton == MouseButtonState.Pressed && m_currentPolyline != null)
            {
                m_currentPolyline.Points.Add(e.GetPosition(m_drawSurface));
                // A press alone without movement does not count as drawing.
                m_drawingHappened = true;
            }
        }

        /// <summary>
        /// Handles the left mouse button up event, which would end the current drawing stroke.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender != m_drawSurface)
            {
                return;
            }

            // Drawings are keyed by page number and bare file name, so two books with the same
            // file name in different folders share drawings.
            m_documentPage.SaveDrawing((int)m_viewModel.DocumentPageManager.CurrentPage, System.IO.Path.GetFileName(m_viewModel.Filename));
            // Reloading right after saving refreshes the canvas from what was stored.
            m_documentPage.LoadDrawing((int)m_viewModel.DocumentPageManager.CurrentPage, System.IO.Path.GetFileName(m_viewModel.Filename));
        }

        /// <summary>
        /// Event handler for the context menu open event. A noop since we do not need to do anything here.
        /// </summary>
        /// <param name="sender">the object raising the event</param>
        /// <param name="e">context menu opening details</param>
        public override void OnContextMenuOpen(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Resets the drawing happened flag.
        /// </summary>
        public void ResetDrawingHappened()
        {
            m_drawingHappened = false;
        }
    }
}
