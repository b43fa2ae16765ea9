using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The open book: its native document and renderer, the rendered page image, and the text,
    /// location and highlight services the reader uses.
    /// </summary>
    public class Document
    {
        public event EventHandler UpdateImage;

        public DocumentPageManager PageManager { get { throw new NotImplementedException(); } }
        public List<TOCItem> TOCItems { get { throw new NotImplementedException(); } }
        public Size RenderedSize { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public ImageSource Image { get { throw new NotImplementedException(); } }
        public Point ScaleFactor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public bool Create(DocumentLibraryItem libraryItem, bool recreate) { throw new NotImplementedException(); }
        public void Unload() { throw new NotImplementedException(); }
        public void RecreateImage(Size size) { throw new NotImplementedException(); }
        public void RecreateImage(Size? size, double scale) { throw new NotImplementedException(); }
        public Size GetCurrentNaturalSize() { throw new NotImplementedException(); }
        public Annotation CreateAnnotation(Range range) { throw new NotImplementedException(); }
        public string GetText(Range range) { throw new NotImplementedException(); }
        public DocumentPrinter CreateDocumentPrinter(DocumentTypeCharacteristics characteristics, double printableAreaHeight, double printableAreaWidth) { throw new NotImplementedException(); }
        public Location GetLocationFromBookmark(string bookmark) { throw new NotImplementedException(); }
        public void HighlightRange(Range range) { throw new NotImplementedException(); }
        public void RemoveHighlight(Range range) { throw new NotImplementedException(); }
        public void HighlightAndNavigateToRange(Range range, Action<object> done) { throw new NotImplementedException(); }
        public Location HitTest(double x, double y) { throw new NotImplementedException(); }
        public Rect[] GetRectangles(Range range) { throw new NotImplementedException(); }
        public Rect[] GetRectangles(Location start, Location end, bool currentScreenOnly) { throw new NotImplementedException(); }
        public void InvertRectangle(Rect rectangle) { throw new NotImplementedException(); }
        public InternalLinkInfo[] GetCurrentLinkInfos() { throw new NotImplementedException(); }
        public string GetBookmarkFromCurrentLocation() { throw new NotImplementedException(); }
        public string GetCfiFromCurrentLocation() { throw new NotImplementedException(); }
        public double GetPageNumberFromBookmark(string bookmark) { throw new NotImplementedException(); }
        public double GetPageNumberFromCurrentLocation() { throw new NotImplementedException(); }
        public double GetEndBookPageNumber() { throw new NotImplementedException(); }
        public TOCItem FindEnclosingChapter(double pagePosition) { throw new NotImplementedException(); }
        public void ShowPageNumbers(bool show) { throw new NotImplementedException(); }
        public double GetDefaultFontSize() { throw new NotImplementedException(); }
        public void SetDefaultFontSize(double fontSize) { throw new NotImplementedException(); }
        public void ResetNavigationFlag() { throw new NotImplementedException(); }
        public void HandleEvent(IntPtr mouseEvent) { throw new NotImplementedException(); }
        public bool CheckNavigationFlag() { throw new NotImplementedException(); }
        public IntPtr GetLastMouseLocationInfo() { throw new NotImplementedException(); }
        public bool IsSpineRightToLeft() { throw new NotImplementedException(); }
        public PermissionSet RefreshPermissions() { throw new NotImplementedException(); }
        public IntPtr GetContentIterator(Location location) { throw new NotImplementedException(); }
        public Range GetFullBookRange() { throw new NotImplementedException(); }
        public Range FindText(Location start, Location end, string text) { throw new NotImplementedException(); }
    }
}
