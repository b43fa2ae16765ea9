/*
 * JSON shape of a batch of analytics events: account, schema version, user id, HMAC and expiration
 * fields, then the event list and shared header properties. The JsonProperty attributes fix the
 * camel-case names used in the JSON.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class JsonAnalyticsFile
    {
        [JsonProperty("analyticsAccount")]
        public string AnalyticsAccount { get; set; }

        [JsonProperty("schemaVersion")]
        public string SchemaVersion { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("hmac")]
        public string Hmac { get; set; }

        [JsonProperty("expiration")]
        public string Expiration { get; set; }

        [JsonProperty("utcOffset")]
        public int UtcOffset { get; set; }

        [JsonProperty("eventList")]
        public IList<JsonAnalyticsEvent> EventList { get; set; }

        [JsonProperty("headerProperties")]
        public IDictionary<string, JsonAnalyticsProperty> HeaderProperties { get; set; }
    }
}
