namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// One named, typed value of an analytics event or of a file header.
    /// </summary>
    public interface IAnalyticsData
    {
        string Name { get; }

        JsonAnalyticsProperty GenerateJsonAnalyticsProperty();
    }
}
