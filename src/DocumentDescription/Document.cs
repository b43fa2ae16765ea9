using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The open book: its native document and renderer, the rendered page image, and the text,
    /// location, highlight and link services the reader uses.
    /// </summary>
    public class Document
    {
        #region Fields

        /// <summary>
        /// Held in fields so they live as long as the renderer that calls them.
        /// </summary>
        private readonly NativeCommandExecutor.SurfaceCheckout m_surfaceCheckout;
        private readonly NativeCommandExecutor.SurfaceCheckin m_surfaceCheckin;
        private readonly NativeCommandExecutor.RequestRepaint m_requestRepaint;
        private readonly NativeCommandExecutor.ReportNavigation m_reportNavigation;

        private IntPtr m_nativeDoc;
        private IntPtr m_renderer;
        private DocumentPageManager m_pageManager;
        private List<TOCItem> m_tocItems;
        private WriteableBitmap m_bitmap;
        private Size m_renderedSize;
        private Point m_scaleFactor;
        private bool m_navigated;

        #endregion

        public Document()
        {
            m_surfaceCheckout = SurfaceCheckout;
            m_surfaceCheckin = SurfaceCheckin;
            m_requestRepaint = RequestRepaint;
            m_reportNavigation = ReportNavigation;
            m_tocItems = new List<TOCItem>();
            m_scaleFactor = new Point(1, 1);
        }

        #region Properties

        /// <summary>
        /// Raised after the page image was made anew.
        /// </summary>
        public event EventHandler UpdateImage;

        public DocumentPageManager PageManager
        {
            get { return m_pageManager; }
        }

        public List<TOCItem> TOCItems
        {
            get { return m_tocItems; }
        }

        /// <summary>
        /// The size the page image is shown at.
        /// </summary>
        public Size RenderedSize
        {
            get { return m_renderedSize; }
            set { m_renderedSize = value; }
        }

        /// <summary>
        /// The rendered page; null while no book is open.
        /// </summary>
        public ImageSource Image
        {
            get { return m_bitmap; }
        }

        public Point ScaleFactor
        {
            get { return m_scaleFactor; }
            set { m_scaleFactor = value; }
        }

        #endregion

        #region Opening and closing

        /// <summary>
        /// Opens the item's book with the password kept in its record and builds its page manager.
        /// On recreate the back page stack of the previous page manager is kept. If the book does
        /// not open, the book open before stays open.
        /// </summary>
        public bool Create(DocumentLibraryItem libraryItem, bool recreate)
        {
            DocumentLoader loader = new DocumentLoader(libraryItem.ContentRecord.Uri.ToString(),
                                                       libraryItem.TypeCharacteristics.GetMimeType(), false);
            loader.Password = libraryItem.ContentRecord.PrivateData.Password;
            IntPtr nativeDoc = loader.Load();
            if (nativeDoc == IntPtr.Zero)
            {
                return false;
            }

            IntPtr renderer = NativeCommandExecutor.Instance.CreateRenderer(nativeDoc, m_requestRepaint, m_reportNavigation);
            if (renderer == IntPtr.Zero)
            {
                NativeCommandExecutor.Instance.DisposeDocument(nativeDoc);
                return false;
            }

            DocumentPageManager previousPageManager = recreate ? m_pageManager : null;
            Unload();
            m_nativeDoc = nativeDoc;
            m_renderer = renderer;
            m_tocItems = ReadTocItems(NativeCommandExecutor.Instance.GetTocRoot(m_nativeDoc));
            m_pageManager = new DocumentPageManager(m_nativeDoc, m_renderer, this, libraryItem, previousPageManager);
            return true;
        }

        /// <summary>
        /// Closes the book. The page manager stays, so that a recreate can keep its back pages.
        /// </summary>
        public void Unload()
        {
            if (m_renderer != IntPtr.Zero)
            {
                NativeCommandExecutor.Instance.DisposeRenderer(m_renderer);
                m_renderer = IntPtr.Zero;
            }
            if (m_nativeDoc != IntPtr.Zero)
            {
                NativeCommandExecutor.Instance.DisposeDocument(m_nativeDoc);
                m_nativeDoc = IntPtr.Zero;
            }
            m_tocItems = new List<TOCItem>();
            m_bitmap = null;
        }

        /// <summary>
        /// Null for a book without a licence, which the reader takes as no limits.
        /// </summary>
        public PermissionSet RefreshPermissions()
        {
            if (m_nativeDoc == IntPtr.Zero || PermissionSet.GetDocumentLicense(m_nativeDoc) == IntPtr.Zero)
            {
                return null;
            }
            return new PermissionSet(m_nativeDoc);
        }

        public DocumentPrinter CreateDocumentPrinter(DocumentTypeCharacteristics characteristics, double printableAreaHeight, double printableAreaWidth)
        {
            return characteristics.CreateDocumentPrinter(m_nativeDoc, printableAreaHeight, printableAreaWidth);
        }

        public bool IsSpineRightToLeft()
        {
            return NativeCommandExecutor.Instance.IsSpineRightToLeft(m_nativeDoc);
        }

        private List<TOCItem> ReadTocItems(IntPtr parent)
        {
            List<TOCItem> items = new List<TOCItem>();
            int count = NativeCommandExecutor.Instance.GetTocChildCount(parent);
            for (int i = 0; i < count; i++)
            {
                IntPtr child = NativeCommandExecutor.Instance.GetTocChild(parent, i);
                StringBuilder title = new StringBuilder(NativeCommandExecutor.Instance.GetTocItemTitleSize(child) + 2);
                NativeCommandExecutor.Instance.GetTocItemTitle(child, title, title.Capacity);
                Location location = new Location(NativeCommandExecutor.Instance.GetTocItemLocation(child));
                double pagePosition = NativeCommandExecutor.Instance.GetPagePositionFromLocation(location);
                items.Add(new TOCItem(title.ToString(), location, pagePosition, ReadTocItems(child)));
            }
            return items;
        }

        #endregion

        #region The page image

        /// <summary>
        /// Lays the page out for the size and renders it.
        /// </summary>
        public void RecreateImage(Size size)
        {
            if (m_renderer == IntPtr.Zero)
            {
                return;
            }
            NativeCommandExecutor.Instance.SetScale(m_renderer, 1);
            CreateBitmap(size.Width, size.Height);
        }

        /// <summary>
        /// Renders the page at the scale; without a size, the page's natural size is scaled.
        /// </summary>
        public void RecreateImage(Size? size, double scale)
        {
            if (m_renderer == IntPtr.Zero)
            {
                return;
            }
            Size naturalSize = size ?? GetCurrentNaturalSize();
            NativeCommandExecutor.Instance.SetScale(m_renderer, scale);
            CreateBitmap(naturalSize.Width * scale, naturalSize.Height * scale);
        }

        /// <summary>
        /// The current page's size at 100%.
        /// </summary>
        public Size GetCurrentNaturalSize()
        {
            return NativeCommandExecutor.Instance.GetNaturalSize(m_renderer).Size;
        }

        public void ShowPageNumbers(bool show)
        {
            NativeCommandExecutor.Instance.ShowPageNumbers(m_renderer, show);
        }

        public double GetDefaultFontSize()
        {
            return NativeCommandExecutor.Instance.GetDefaultFontSize(m_renderer);
        }

        public void SetDefaultFontSize(double fontSize)
        {
            NativeCommandExecutor.Instance.SetDefaultFontSize(m_renderer, fontSize);
        }

        /// <summary>
        /// Inverts the pixels of the rectangle; doing it twice restores them.
        /// </summary>
        public void InvertRectangle(Rect rectangle)
        {
            if (m_bitmap == null)
            {
                return;
            }
            int left = Math.Max(0, (int)rectangle.Left);
            int top = Math.Max(0, (int)rectangle.Top);
            int right = Math.Min(m_bitmap.PixelWidth, (int)Math.Ceiling(rectangle.Right));
            int bottom = Math.Min(m_bitmap.PixelHeight, (int)Math.Ceiling(rectangle.Bottom));
            if (right <= left || bottom <= top)
            {
                return;
            }

            m_bitmap.Lock();
            try
            {
                int[] row = new int[right - left];
                for (int y = top; y < bottom; y++)
                {
                    IntPtr address = new IntPtr(m_bitmap.BackBuffer.ToInt64() + (long)y * m_bitmap.BackBufferStride + left * 4);
                    Marshal.Copy(address, row, 0, row.Length);
                    for (int x = 0; x < row.Length; x++)
                    {
                        row[x] ^= 0x00FFFFFF;
                    }
                    Marshal.Copy(row, 0, address, row.Length);
                }
                m_bitmap.AddDirtyRect(new Int32Rect(left, top, right - left, bottom - top));
            }
            finally
            {
                m_bitmap.Unlock();
            }
        }

        private void CreateBitmap(double width, double height)
        {
            int pixelWidth = Math.Max(1, (int)width);
            int pixelHeight = Math.Max(1, (int)height);
            NativeCommandExecutor.Instance.SetViewport(m_renderer, pixelWidth, pixelHeight);
            // The bitmap of the same size is rendered into again, so the image shown stays the same
            // object.
            if (m_bitmap == null || m_bitmap.PixelWidth != pixelWidth || m_bitmap.PixelHeight != pixelHeight)
            {
                m_bitmap = new WriteableBitmap(pixelWidth, pixelHeight, 96, 96, PixelFormats.Bgr32, null);
            }
            m_renderedSize = new Size(pixelWidth, pixelHeight);
            Render();

            if (UpdateImage != null)
            {
                UpdateImage(this, EventArgs.Empty);
            }
        }

        private void Render()
        {
            if (m_bitmap == null || m_renderer == IntPtr.Zero)
            {
                return;
            }
            // As for printing, the stride argument is the width in pixels.
            NativeCommandExecutor.Instance.RenderSurface(m_renderer, 0, 0, m_bitmap.PixelWidth, m_bitmap.PixelHeight,
                                                         m_bitmap.PixelWidth, m_surfaceCheckout, m_surfaceCheckin);
        }

        private IntPtr SurfaceCheckout(int minX, int minY, int maxX, int maxY)
        {
            // Locked until SurfaceCheckin.
            m_bitmap.Lock();
            int left = Math.Max(0, minX);
            int top = Math.Max(0, minY);
            int width = Math.Min(m_bitmap.PixelWidth, maxX) - left;
            int height = Math.Min(m_bitmap.PixelHeight, maxY) - top;
            if (width > 0 && height > 0)
            {
                m_bitmap.AddDirtyRect(new Int32Rect(left, top, width, height));
            }
            return m_bitmap.BackBuffer;
        }

        private void SurfaceCheckin()
        {
            m_bitmap.Unlock();
        }

        /// <summary>
        /// The renderer moved or changed: the page is rendered again.
        /// </summary>
        private void RequestRepaint(int xMin, int yMin, int xMax, int yMax)
        {
            Render();
        }

        private void ReportNavigation()
        {
            m_navigated = true;
        }

        #endregion

        #region Locations, bookmarks and pages

        /// <summary>
        /// Null for a bookmark that does not point into this book. The caller disposes the
        /// location.
        /// </summary>
        public Location GetLocationFromBookmark(string bookmark)
        {
            return NativeCommandExecutor.Instance.GetLocationFromBookmark(m_nativeDoc, bookmark);
        }

        public string GetBookmarkFromCurrentLocation()
        {
            using (Location location = NativeCommandExecutor.Instance.GetCurrentLocation(m_renderer))
            {
                return location.ToString();
            }
        }

        public string GetCfiFromCurrentLocation()
        {
            using (Location location = NativeCommandExecutor.Instance.GetCurrentLocation(m_renderer))
            {
                StringBuilder cfi = new StringBuilder(NativeCommandExecutor.Instance.GetCfiLocationSize(location) + 2);
                NativeCommandExecutor.Instance.GetCfiLocation(location, cfi, cfi.Capacity);
                return cfi.ToString();
            }
        }

        /// <summary>
        /// The zero-based page of the bookmark; 0 for one that does not point into this book.
        /// </summary>
        public double GetPageNumberFromBookmark(string bookmark)
        {
            using (Location location = GetLocationFromBookmark(bookmark))
            {
                return location == null ? 0 : NativeCommandExecutor.Instance.GetPagePositionFromLocation(location);
            }
        }

        public double GetPageNumberFromCurrentLocation()
        {
            return NativeCommandExecutor.Instance.GetCurrentPagePosition(m_renderer);
        }

        public double GetEndBookPageNumber()
        {
            return NativeCommandExecutor.Instance.GetPageCount(m_nativeDoc);
        }

        /// <summary>
        /// The last table of contents entry, in reading order, that starts on or before the page;
        /// null if none does.
        /// </summary>
        public TOCItem FindEnclosingChapter(double pagePosition)
        {
            TOCItem chapter = null;
            foreach (TOCItem item in Flatten(m_tocItems))
            {
                if (item.PagePosition <= pagePosition &&
                    (chapter == null || item.PagePosition >= chapter.PagePosition))
                {
                    chapter = item;
                }
            }
            return chapter;
        }

        private static IEnumerable<TOCItem> Flatten(IEnumerable<TOCItem> items)
        {
            foreach (TOCItem item in items)
            {
                yield return item;
                foreach (TOCItem child in Flatten(item.TocItems))
                {
                    yield return child;
                }
            }
        }

        #endregion

        #region Text, search and annotations

        /// <summary>
        /// Null when the range or one of its locations is missing.
        /// </summary>
        public string GetText(Range range)
        {
            if (range == null || !range.IsValid || !range.Beginning.IsValid || !range.End.IsValid)
            {
                return null;
            }
            StringBuilder text = new StringBuilder(NativeCommandExecutor.Instance.GetTextSize(m_nativeDoc, range.Beginning, range.End) + 2);
            NativeCommandExecutor.Instance.GetText(m_nativeDoc, range.Beginning, range.End, text, text.Capacity);
            return text.ToString();
        }

        /// <summary>
        /// An annotation over the range, which it keeps as its current range; without a range, a
        /// bookmark at the current location.
        /// </summary>
        public Annotation CreateAnnotation(Range range)
        {
            if (range == null)
            {
                return new Annotation(GetBookmarkFromCurrentLocation(), string.Empty, string.Empty, null);
            }
            return new Annotation(range.Beginning.ToString(), range.End.ToString(), GetText(range), range);
        }

        /// <summary>
        /// A new range over the whole book; the caller disposes it.
        /// </summary>
        public Range GetFullBookRange()
        {
            return new Range(new Location(NativeCommandExecutor.Instance.GetBeginningLocation(m_nativeDoc)),
                             new Location(NativeCommandExecutor.Instance.GetEndLocation(m_nativeDoc)));
        }

        /// <summary>
        /// The first match between the locations, or null when there is none.
        /// </summary>
        public Range FindText(Location start, Location end, string text)
        {
            IntPtr matchStart;
            IntPtr matchEnd;
            if (!NativeCommandExecutor.Instance.FindText(m_nativeDoc, start, end, text, out matchStart, out matchEnd))
            {
                return null;
            }
            return new Range(new Location(matchStart), new Location(matchEnd));
        }

        /// <summary>
        /// A new content iterator at the location; the caller releases it.
        /// </summary>
        public IntPtr GetContentIterator(Location location)
        {
            return NativeCommandExecutor.Instance.CreateContentIterator(m_nativeDoc, location);
        }

        /// <summary>
        /// Highlights the range with its highlight type and keeps the highlight's index in it.
        /// </summary>
        public void HighlightRange(Range range)
        {
            if (range == null || !range.IsValid || !range.Beginning.IsValid || !range.End.IsValid)
            {
                return;
            }
            range.Index = NativeCommandExecutor.Instance.AddHighlight(m_renderer, (int)range.HighlightType, range.Beginning, range.End);
        }

        /// <summary>
        /// Removes the highlight that HighlightRange made for the range.
        /// </summary>
        public void RemoveHighlight(Range range)
        {
            if (range == null || !range.IsFull || m_renderer == IntPtr.Zero)
            {
                return;
            }
            NativeCommandExecutor.Instance.RemoveHighlight(m_renderer, (int)range.HighlightType, range.Index);
        }

        /// <summary>
        /// Highlights a range that has no highlight yet as a selection, goes to its start
        /// (recording a back page) and then calls back with the range.
        /// </summary>
        public void HighlightAndNavigateToRange(Range range, Action<object> done)
        {
            if (!range.IsFull)
            {
                range.HighlightType = HighlightType.Selection;
                HighlightRange(range);
            }
            m_pageManager.JumpToLocation(range.Beginning, true);
            if (done != null)
            {
                done(range);
            }
        }

        #endregion

        #region Geometry, links and mouse

        /// <summary>
        /// The location under the point, or null over blank space.
        /// </summary>
        public Location HitTest(double x, double y)
        {
            IntPtr location = NativeCommandExecutor.Instance.HitTest(m_renderer, x, y);
            return location == IntPtr.Zero ? null : new Location(location);
        }

        /// <summary>
        /// The rectangles that the range covers on the current screen.
        /// </summary>
        public Rect[] GetRectangles(Range range)
        {
            return GetRectangles(range.Beginning, range.End, true);
        }

        /// <summary>
        /// The rectangles of the text between the locations; clipped to the current screen, or
        /// laid out beyond it in the same flow.
        /// </summary>
        public Rect[] GetRectangles(Location start, Location end, bool clipToScreen)
        {
            if (start == null || end == null || !start.IsValid || !end.IsValid || m_renderer == IntPtr.Zero)
            {
                return new Rect[0];
            }
            int count = NativeCommandExecutor.Instance.GetRangeRectangleCount(m_renderer, start, end, clipToScreen);
            return Enumerable.Range(0, count)
                .Select(i => NativeCommandExecutor.Instance.GetRangeRectangle(m_renderer, start, end, clipToScreen, i))
                .ToArray();
        }

        /// <summary>
        /// The links that show on the current screen.
        /// </summary>
        public InternalLinkInfo[] GetCurrentLinkInfos()
        {
            if (m_renderer == IntPtr.Zero)
            {
                return new InternalLinkInfo[0];
            }
            int count = NativeCommandExecutor.Instance.GetNumLinks(m_renderer);
            return Enumerable.Range(0, count).Select(i => new InternalLinkInfo(i, this, m_renderer)).ToArray();
        }

        public void ResetNavigationFlag()
        {
            m_navigated = false;
        }

        /// <summary>
        /// True if the renderer navigated since ResetNavigationFlag.
        /// </summary>
        public bool CheckNavigationFlag()
        {
            return m_navigated;
        }

        /// <summary>
        /// Passes a mouse event from CreateMouseEvent to the renderer, which takes it over.
        /// </summary>
        public void HandleEvent(IntPtr mouseEvent)
        {
            NativeCommandExecutor.Instance.HandleEvent(m_renderer, mouseEvent);
        }

        /// <summary>
        /// The link under the last mouse event (owned by the renderer).
        /// </summary>
        public IntPtr GetLastMouseLocationInfo()
        {
            return NativeCommandExecutor.Instance.GetLastMouseLocationInfo(m_renderer);
        }

        #endregion
    }
}
