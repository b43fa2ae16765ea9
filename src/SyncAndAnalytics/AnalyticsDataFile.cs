using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// A local batch of analytics events under AppSettings.AnalyticsDataPath.
    /// </summary>
    public class AnalyticsDataFile
    {
        public string Filename
        {
            get { throw new NotImplementedException(); }
        }

        public static List<FileInfo> GetAllAnalyticsFiles()
        {
            throw new NotImplementedException();
        }

        public static AnalyticsDataFile GetCurrentAnalyticsFile()
        {
            throw new NotImplementedException();
        }

        public static List<AnalyticsDataFile> GetSealedAnalyticsFiles(bool forceAllFiles)
        {
            throw new NotImplementedException();
        }

        public void AddEvent(AnalyticsEvent analyticsEvent)
        {
            throw new NotImplementedException();
        }

        public void Write(HmacAccessToken accessToken, double mainWindowActualHeight, double mainWindowActualWidth)
        {
            throw new NotImplementedException();
        }

        public void RefreshUserActiveTime(long totalTime)
        {
            throw new NotImplementedException();
        }

        public bool Upload(string url, RSAParameters rsaKeyInfo, out bool isSessionExpired)
        {
            throw new NotImplementedException();
        }
    }
}
