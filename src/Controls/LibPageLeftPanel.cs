namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// The library page's left panels; each value is its slot in LibPageLeftPanelController.
    /// </summary>
    public enum LibPageLeftPanel
    {
        NowReading = 0
    }
}
