/*
 * Base for analytics events. Each event records its UTC creation time and a list of named data
 * pieces that subclasses fill. GenerateJsonAnalyticsEvent turns these into a JsonAnalyticsEvent
 * holding the subclass's event name, a Unix timestamp and a property map keyed by piece name.
 */
using System;
using System.Collections.Generic;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public abstract class AnalyticsEvent
    {
        #region Instance Variables

        private readonly DateTime m_timestamp;
        private readonly List<IAnalyticsData> m_dataPieces;

        #endregion

        #region Properties

        protected abstract string EventName { get; }

        protected List<IAnalyticsData> DataPieces
        {
            get { return m_dataPieces; }
        }

        #endregion

        #region Construction

        public AnalyticsEvent()
        {
            m_timestamp = DateTime.UtcNow;
            m_dataPieces = new List<IAnalyticsData>();
        }

        #endregion

        #region Public Methods

        public JsonAnalyticsEvent GenerateJsonAnalyticsEvent()
        {
            Dictionary<string, JsonAnalyticsProperty> propDictionary = new Dictionary<string, JsonAnalyticsProperty>();

            this.m_dataPieces.ForEach((IAnalyticsData d) =>
            {
                // Dictionary.Add throws on a repeated key, so every piece in one event needs a
                // distinct Name.
                propDictionary.Add(d.Name, d.GenerateJsonAnalyticsProperty());
            });

            return new JsonAnalyticsEvent()
            {
                EventName = this.EventName,
                Timestamp = AppSettings.ConvertDateTimeToUnixTimestamp(this.m_timestamp),
                Properties = propDictionary
            };
        }

        #endregion
    }
}
