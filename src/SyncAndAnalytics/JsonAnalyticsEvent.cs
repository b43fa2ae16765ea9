/*
 * JSON shape of one analytics event for Newtonsoft.Json: the event name, a numeric timestamp, and
 * a map from property name to a typed string value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class JsonAnalyticsEvent
    {
        [JsonProperty("eventName")]
        public string EventName { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("properties")]
        public IDictionary<string, JsonAnalyticsProperty> Properties { get; set; }
    }
}
