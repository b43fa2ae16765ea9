/*
 * One analytics property as JSON: a type name and its value, both kept as strings.
 */
using Newtonsoft.Json;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class JsonAnalyticsProperty
    {
        [JsonProperty("propertyType")]
        public string Type { get; set; }

        [JsonProperty("propertyValue")]
        public string Value { get; set; }
    }
}
