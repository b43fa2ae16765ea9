using System.Runtime.Serialization;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// JSON reply of the cloud login, read through DataContract serialization. Expiration is a
    /// string holding whole milliseconds since the Unix epoch, as HmacAccessToken expects.
    /// </summary>
    [DataContract]
    public class AnalyticsAccessToken
    {
        [DataMember(Name = "userId")]
        public string UserId { get; set; }

        [DataMember(Name = "hmac")]
        public string Hmac { get; set; }

        [DataMember(Name = "refreshToken")]
        public string RefreshToken { get; set; }

        [DataMember(Name = "expiration")]
        public string Expiration { get; set; }
    }
}
