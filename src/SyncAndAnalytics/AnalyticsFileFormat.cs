namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// File type code sent as an int in the "fileFormat" property of every book event.
    /// </summary>
    public enum AnalyticsFileFormat
    {
        EPub2 = 0,
        Pdf = 1
    }
}
