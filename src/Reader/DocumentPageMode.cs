using System.Windows.Input;
using System.Windows.Controls;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// An abstract class to handle all possible modes that the document page can have.
    /// </summary>
    public abstract class DocumentPageMode
    {
        /// <summary>
        /// Event handler for the mouse left button down event.
        /// </summary>
        /// <param name="sender">the object raising the event</param>
        /// <param name="e">mouse button event information</param>
        public abstract void OnLeftButtonDown(object sender, MouseButtonEventArgs e);

        /// <summary>
        /// Event handler for the mouse move event.
        /// </summary>
        /// <param name="sender">the object raising the event</param>
        /// <param name="e">mouse event information</param>
        public abstract void OnMouseMove(object sender, MouseEventArgs e);

        /// <summary>
        /// Event handler for the mouse left button up event.
        /// </summary>
        /// <param name="sender">the object raising the event</param>
        /// <param name="e">mouse button event information</param>
        public abstract void OnLeftButtonUp(object sender, MouseButtonEventArgs e);

        /// <summary>
        /// Event handler for the context menu open event.
        /// </summary>
        /// <param name="sender">the object raising the event</param>
        /// <param name="e">context menu event information</param>
        public abstract void OnContextMenuOpen(object sender, ContextMenuEventArgs e);
    }
}
