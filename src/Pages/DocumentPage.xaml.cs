using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// The reading page: the page image, the reading commands and the left panel.
    /// </summary>
    public partial class DocumentPage : Page, IDocumentPage, IKeyProcessor
    {
        public DocumentPage()
        {
            InitializeComponent();
        }

        public Window ContainingWindow { get { throw new NotImplementedException(); } }
        public int SelectedNoteIndex { get { throw new NotImplementedException(); } }
        public DateTime? BookReadingStartTime { get { throw new NotImplementedException(); } }
        public ScrollViewer ScrollViewerControl { get { return PageScrollViewer; } }
        public Size ImageDrawingAreaSize { get { throw new NotImplementedException(); } }
        public bool ShowScrollBar { set { throw new NotImplementedException(); } }
        public bool ShowHorizontalScrollBar { set { throw new NotImplementedException(); } }
        public bool ShowVerticalScrollBar { set { throw new NotImplementedException(); } }
        public bool IsZoomInButtonEnabled { set { throw new NotImplementedException(); } }
        public bool IsZoomOutButtonEnabled { set { throw new NotImplementedException(); } }

        public bool OpenLibraryItem(DocumentLibraryItem libraryItem) { throw new NotImplementedException(); }
        public void EnterFullScreen() { throw new NotImplementedException(); }
        public void ExitFullScreen() { throw new NotImplementedException(); }
        public bool ProcessKey(Key key) { throw new NotImplementedException(); }

        public void DisplayBookmarkToast(string pageNumber) { throw new NotImplementedException(); }
        public void DisplayBackButton(int? pageNumber) { throw new NotImplementedException(); }
        public void SetDrawingTool(DrawingTool drawingTool) { throw new NotImplementedException(); }
        public void ReleaseDrawing(int page, string fileName) { throw new NotImplementedException(); }
        public void LoadDrawing(int page, string fileName) { throw new NotImplementedException(); }
        public void SaveDrawing(int page, string fileName) { throw new NotImplementedException(); }
        public void UpdateLocationSliderPosition(double fraction) { throw new NotImplementedException(); }
        public void InvalidateSelection() { throw new NotImplementedException(); }
        public void ForceLayout() { throw new NotImplementedException(); }
        public void ResetNoteType() { throw new NotImplementedException(); }
        public void SuspendTableOfContentsSelection() { throw new NotImplementedException(); }
        public void ResumeTableOfContentsSelection() { throw new NotImplementedException(); }
        public void ShowSearchResultsList(bool hasHits, bool moreHitsAvailable) { throw new NotImplementedException(); }
        public void ChangeImageContainerMargin(Thickness? margin) { throw new NotImplementedException(); }
        public void ShowZoomButtons(bool show) { throw new NotImplementedException(); }
        public void SetScrollViewerBackground(Brush brush) { throw new NotImplementedException(); }
        public void UpdateZoomModeCheck(ZoomModes? oldZoomMode, ZoomModes? newZoomMode) { throw new NotImplementedException(); }
        public void EnlargeFontSize() { throw new NotImplementedException(); }
        public void DecreaseFontSize() { throw new NotImplementedException(); }
    }
}
