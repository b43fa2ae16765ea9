using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.ViewModels;
using System.Linq;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Implementation of DocumentPageMode with ReadingDocumentMode.
    /// <remarks>Responsible for defining events related to the mode and their behavior.</remarks>
    /// </summary>
    public class ReadingDocumentPageMode : DocumentPageMode
    {
        #region States
        
        private readonly ReaderViewModel m_viewModel;
        private readonly Image m_pageImage;

        private bool m_selectionHasBeenMade = false;
        private Location m_dragStartLocation;

        #endregion

        #region Constructor

        public ReadingDocumentPageMode(ReaderViewModel viewModel, Image pageImage)
        {
            m_viewModel = viewModel;
            m_pageImage = pageImage;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// A single click records the drag anchor. A double click on text selects a word and sets
        /// no anchor.
        /// </summary>
        public override void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // remove any text selections
            m_viewModel.RemoveTextSelection();
            m_selectionHasBeenMade = false;

            var mousePoint = e.GetPosition(m_pageImage);
            var location = m_viewModel.HitTest(mousePoint.X, mousePoint.Y);

            // if this is at least a double click and it doesn't correspond to blank space
            // double click: Word selection
            if (e.ClickCount >= 2)
            {
                if (location != null)
                {
                    m_viewModel.SelectWord(location);
                    // A null rectangle list is treated as "nothing selected".
                    m_selectionHasBeenMade = m_viewModel.SelectedRectangles != null;
                }
            }
            // if else, single click, treat as drag start
            else
            {
                // Location may be null on blank space, which turns off drag selection for this
                // press.
                m_dragStartLocation = location;
            }
        }

        public override void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var mousePoint = e.GetPosition(m_pageImage);

            // show a hand icon or a text cursor
            bool isInLinkBox = m_viewModel.IsPointInLinkBox(mousePoint);
            m_pageImage.Cursor = isInLinkBox ? Cursors.Hand : Cursors.IBeam;
            
            // If this is a drag, select the range encompassing the current position and the initial drag start position
            if (m_dragStartLocation != null)
            {
                // The selection is rebuilt on every move, so shrinking the drag also shrinks the
                // selection.
                m_viewModel.RemoveTextSelection();

                var currentLocation = m_viewModel.HitTest(mousePoint.X, mousePoint.Y);
                // Blank space has no location, so nothing is selected there.
                if (currentLocation == null) return;
                var result = NativeCommandExecutor.Instance.CompareLocations(m_dragStartLocation, currentLocation);
                Range range = null;
                // When the start and current locations are equal, the previous selection has
                // already been removed and nothing is selected.
                if (result == 0)
                {
                    currentLocation.Dispose();
                    return;
                }
                // The drag start lies before the current location
                if (result < 0) 
                {
                    // The anchor is copied so that Range does not take over m_dragStartLocation,
                    // which is disposed on button up.
                    range = new Range(new Location(m_dragStartLocation), currentLocation);
                }
                else
                {
                    range = new Range(currentLocation, new Location(m_dragStartLocation));
                }
                m_viewModel.SelectText(range);
            }
        }
        
        /// <summary>
        /// A press that produced no selection counts as a plain click, such as following a link.
        /// </summary>
        public override void OnLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_dragStartLocation != null)
            {
                m_dragStartLocation.Dispose();
                m_dragStartLocation = null;
                m_selectionHasBeenMade = m_viewModel.SelectedRectangles != null; 
            }
            if (!m_selectionHasBeenMade)
            {
                m_viewModel.ProcessMouseClick(e.GetPosition(m_pageImage));
            }
        }

        /// <summary>
        /// The context menu opens only when the cursor is inside a selected rectangle; otherwise it
        /// is suppressed.
        /// </summary>
        public override void OnContextMenuOpen(object sender, ContextMenuEventArgs e)
        {
            if (!m_selectionHasBeenMade)
            {
                e.Handled = true;
                return;
            }

            double x = e.CursorLeft;
            double y = e.CursorTop;

            // Negative coordinates, as with keyboard-invoked menus, suppress the menu.
            if (x < 0 || y < 0)
            {
                e.Handled = true;
                return;
            }

            var cursorPoint = new Point(x, y);

            if (m_viewModel.SelectedRectangles.Any(r => r.Contains(cursorPoint)))
            {
                return;
            }
            e.Handled = true;
        }
        
        #endregion

        #region Public Methods

        /// <summary>
        /// Lets callers clear the selection flag when the selection is removed elsewhere, so clicks
        /// are processed again.
        /// </summary>
        public void InvalidateSelection()
        {
            m_selectionHasBeenMade = false;
        }

        #endregion
    }
}
