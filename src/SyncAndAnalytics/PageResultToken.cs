/*
 * Data contract with status, server location, save date, device name and a position string;
 * serialization uses the DataMember names, so Cfi is read from and written as "serverCfi".
 */
using System.Runtime.Serialization;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    [DataContract]
    public class PageResultToken
    {
        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "serverLocation")]
        public double ServerLocation { get; set; }

        [DataMember(Name = "saveDate")]
        public long SaveDate { get; set; }

        [DataMember(Name = "deviceName")]
        public string DeviceName { get; set; }

        [DataMember(Name = "serverCfi")]
        public string Cfi { get; set; }
    }
}
