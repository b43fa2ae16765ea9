namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Kind of annotation event. HighlightAnalyticsEvent indexes its event names by these values,
    /// so they must run from 0 without gaps.
    /// </summary>
    public enum HighlightEventType
    {
        Add = 0,
        Update = 1,
        Delete = 2,
        Share = 3
    }
}
