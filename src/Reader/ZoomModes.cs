namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Zoom modes of a page image: fit to page, fit to width, then the preset zoom levels in
    /// increasing order. The values run 0..n-1 in this order, because the PDF settings list shows
    /// them by index and the zoom levels are reached by adding an offset to ZoomLevel0.
    /// </summary>
    public enum ZoomModes
    {
        FitToPage = 0,
        FitToWidth,
        ZoomLevel0,
        ZoomLevel1,
        ZoomLevel2,
        ZoomLevel3
    }
}
