namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// Text alignment the reader applies to flowed documents; Default keeps the book's own
    /// alignment. The values index EPubSettingsDialogBox's alignment tables.
    /// </summary>
    public enum TextAlignment
    {
        Default = 0,
        Left = 2,
        Justify = 4
    }
}
