/*
 * Analytics event that carries only the name CloudLogin and its timestamp, with no data pieces.
 */
namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class CloudLoginAnalyticsEvent : AnalyticsEvent
    {
        #region Properties

        protected override string EventName
        {
            get { return @"CloudLogin"; }
        }

        #endregion
    }
}
