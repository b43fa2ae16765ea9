/*
 * Data contracts for the cloud service's JSON error reply: a status string plus an error holding a
 * message, type and code, each mapped to the lowercase JSON key given in its DataMember name.
 */
using System.Runtime.Serialization;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    [DataContract]
    public class AnalyticsError
    {
        [DataMember(Name = "message")]
        public string Message { get; set;}

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "code")]
        public int Code { get; set; }
    }

    [DataContract]
    public class AnalyticsErrorStatus
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "error")]
        public AnalyticsError Error { get; set; }

    }
}
