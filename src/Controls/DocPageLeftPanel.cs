namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// The document page's left panels; each value is its slot in DocPageLeftPanelController.
    /// </summary>
    public enum DocPageLeftPanel
    {
        TableOfContents = 0,
        Notes = 1,
        Search = 2
    }
}
