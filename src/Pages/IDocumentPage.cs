using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// The reading page as the view model, the page managers, the document characteristics and the
    /// zoom managers see it.
    /// </summary>
    public interface IDocumentPage
    {
        /// <summary>
        /// The window that shows the page; dialogs opened from the page take it as their owner.
        /// </summary>
        Window ContainingWindow { get; }

        /// <summary>
        /// Index of the selected note in the notes list, or -1 when none is selected.
        /// </summary>
        int SelectedNoteIndex { get; }

        /// <summary>
        /// UTC time at which the current reading session started, or null when no book is being read.
        /// </summary>
        DateTime? BookReadingStartTime { get; }

        ScrollViewer ScrollViewerControl { get; }

        /// <summary>
        /// The room the page image may take inside the scroll viewer.
        /// </summary>
        Size ImageDrawingAreaSize { get; }

        bool ShowScrollBar { set; }
        bool ShowHorizontalScrollBar { set; }
        bool ShowVerticalScrollBar { set; }
        bool IsZoomInButtonEnabled { set; }
        bool IsZoomOutButtonEnabled { set; }

        void DisplayBookmarkToast(string pageNumber);

        /// <summary>
        /// Shows the back button with the page it returns to, or hides it when null.
        /// </summary>
        void DisplayBackButton(int? pageNumber);

        void SetDrawingTool(DrawingTool drawingTool);
        void ReleaseDrawing(int page, string fileName);
        void LoadDrawing(int page, string fileName);
        void SaveDrawing(int page, string fileName);

        void UpdateLocationSliderPosition(double fraction);
        void InvalidateSelection();
        void ForceLayout();
        void ResetNoteType();
        void SuspendTableOfContentsSelection();
        void ResumeTableOfContentsSelection();
        void ShowSearchResultsList(bool hasHits, bool moreHitsAvailable);

        /// <summary>
        /// Sets the margin around the page image; null gives the default margin.
        /// </summary>
        void ChangeImageContainerMargin(Thickness? margin);
        void ShowZoomButtons(bool show);
        void SetScrollViewerBackground(Brush brush);

        /// <summary>
        /// Moves the zoom mode check from the old mode to the new one; either may be null.
        /// </summary>
        void UpdateZoomModeCheck(ZoomModes? oldZoomMode, ZoomModes? newZoomMode);
        void EnlargeFontSize();
        void DecreaseFontSize();
    }
}
