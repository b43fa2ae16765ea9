/*
 * Analytics event "UserActive" that records the total seconds spent in the app and the current UTC
 * day. Its static helpers recognise such events among JsonAnalyticsEvent objects and read the time
 * back.
 */
using System;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class UserActiveAnalyticsEvent : AnalyticsEvent
    {
        private const string c_eventName = "UserActive";
        private const string c_totalTimeName = "totalTimeSpentInApp";

        protected override string EventName
        {
            get { return c_eventName; }
        }

        public UserActiveAnalyticsEvent(long numberOfSecondsSpentInApp)
        {
            DataPieces.Add(new AnalyticsData<long>(c_totalTimeName, numberOfSecondsSpentInApp));
            // The day is taken in UTC at construction in yyyy-MM-dd form, so near midnight it can
            // differ from the local date.
            DataPieces.Add(new AnalyticsData<string>("day", DateTime.UtcNow.ToString("yyyy-MM-dd")));
        }

        public static bool IsUserActiveAnalyticsEvent(JsonAnalyticsEvent analyticsEvent)
        {
            return analyticsEvent.EventName == c_eventName;
        }

        /// <summary>
        /// Returns 0 when the property is missing or its string value is not a whole number;
        /// Properties must not be null.
        /// </summary>
        public static long GetActiveTime(JsonAnalyticsEvent analyticsEvent)
        {
            JsonAnalyticsProperty property;

            if (!analyticsEvent.Properties.TryGetValue(c_totalTimeName, out property))
            {
                return 0;
            }

            long activeTime;

            if (!long.TryParse(property.Value, out activeTime))
            {
                return 0;
            }

            return activeTime;
        }
    }
}
