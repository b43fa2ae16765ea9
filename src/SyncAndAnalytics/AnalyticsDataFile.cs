using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Newtonsoft.Json;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// A local batch of analytics events in AppSettings.AnalyticsDataPath, stored as a
    /// JsonAnalyticsFile named after its UTC creation time in Unix milliseconds. The newest
    /// unsealed file takes new events; a file is sealed once it holds c_maxNumberOfEvents events
    /// or is older than c_sealingPeriodHours. Callers serialize access by locking the
    /// AnalyticsEngine.
    /// </summary>
    public class AnalyticsDataFile
    {
        // Constants

        private const string c_filenamePrefix = "analytics_";
        private const string c_filenameExtension = ".json";
        private const string c_schemaVersion = "1";
        private const int c_maxNumberOfEvents = 100;
        private const double c_sealingPeriodHours = 24;

        private const string c_mainWindowHeightName = "mainWindowHeight";
        private const string c_mainWindowWidthName = "mainWindowWidth";


        // Members

        private readonly string m_filename;
        private readonly DateTime m_creationDate;
        private readonly JsonAnalyticsFile m_content;


        // Properties

        /// <summary>
        /// Full path of the file.
        /// </summary>
        public string Filename
        {
            get { return m_filename; }
        }

        private bool IsSealed
        {
            get
            {
                return m_content.EventList.Count >= c_maxNumberOfEvents || IsTooOld(m_creationDate);
            }
        }


        // Construction

        /// <summary>
        /// Starts a new, empty batch; nothing is on disk until Write.
        /// </summary>
        private AnalyticsDataFile()
        {
            long timestamp = AppSettings.ConvertDateTimeToUnixTimestamp(DateTime.UtcNow);

            m_filename = Path.Combine(AppSettings.AnalyticsDataPath, c_filenamePrefix + timestamp.ToString(CultureInfo.InvariantCulture) + c_filenameExtension);
            m_creationDate = AppSettings.UnixEpoch.AddMilliseconds(timestamp);
            m_content = new JsonAnalyticsFile() { EventList = new List<JsonAnalyticsEvent>() };
        }

        /// <summary>
        /// Reads an existing batch. A file that cannot be read or parsed is taken as holding no
        /// events; the next Write replaces it.
        /// </summary>
        private AnalyticsDataFile(FileInfo file, long timestamp)
        {
            m_filename = file.FullName;
            m_creationDate = AppSettings.UnixEpoch.AddMilliseconds(timestamp);

            try
            {
                m_content = JsonConvert.DeserializeObject<JsonAnalyticsFile>(File.ReadAllText(m_filename, Encoding.UTF8));
            }
            catch (Exception) { }

            if (m_content == null)
                m_content = new JsonAnalyticsFile();
            if (m_content.EventList == null)
                m_content.EventList = new List<JsonAnalyticsEvent>();
        }


        // Public methods

        /// <summary>
        /// Every analytics file, oldest first. The file table in the same folder is not one of
        /// them.
        /// </summary>
        public static List<FileInfo> GetAllAnalyticsFiles()
        {
            return GetTimestampedFiles().Select(f => f.Key).ToList();
        }

        /// <summary>
        /// The newest file that is not sealed, otherwise a new one. Files sealed by age are skipped
        /// without being read.
        /// </summary>
        public static AnalyticsDataFile GetCurrentAnalyticsFile()
        {
            List<KeyValuePair<FileInfo, long>> files = GetTimestampedFiles();

            for (int i = files.Count - 1; i >= 0; --i)
            {
                if (IsTooOld(AppSettings.UnixEpoch.AddMilliseconds(files[i].Value)))
                    continue;

                AnalyticsDataFile file = new AnalyticsDataFile(files[i].Key, files[i].Value);
                if (!file.IsSealed)
                    return file;
            }

            return new AnalyticsDataFile();
        }

        /// <summary>
        /// The sealed files, oldest first; with forceAllFiles, every file on disk.
        /// </summary>
        public static List<AnalyticsDataFile> GetSealedAnalyticsFiles(bool forceAllFiles)
        {
            return GetTimestampedFiles()
                .Select(f => new AnalyticsDataFile(f.Key, f.Value))
                .Where(f => forceAllFiles || f.IsSealed)
                .ToList();
        }

        public void AddEvent(AnalyticsEvent analyticsEvent)
        {
            m_content.EventList.Add(analyticsEvent.GenerateJsonAnalyticsEvent());
        }

        /// <summary>
        /// Sets the header (account, schema, the token's user id, HMAC and expiration, the UTC
        /// offset in minutes and the main window's size) and writes the whole batch. A null token
        /// leaves the token fields null. A failed write is ignored; the events stay in memory only.
        /// </summary>
        public void Write(HmacAccessToken accessToken, double mainWindowActualHeight, double mainWindowActualWidth)
        {
            m_content.AnalyticsAccount = App.GetString("AnalyticsAccount");
            m_content.SchemaVersion = c_schemaVersion;
            m_content.UserId = accessToken != null ? accessToken.UserId : null;
            m_content.Hmac = accessToken != null ? accessToken.Hmac : null;
            m_content.Expiration = accessToken != null ? accessToken.Expiration : null;
            m_content.UtcOffset = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
            m_content.HeaderProperties = new Dictionary<string, JsonAnalyticsProperty>
            {
                { c_mainWindowHeightName, new AnalyticsData<double>(c_mainWindowHeightName, mainWindowActualHeight).GenerateJsonAnalyticsProperty() },
                { c_mainWindowWidthName, new AnalyticsData<double>(c_mainWindowWidthName, mainWindowActualWidth).GenerateJsonAnalyticsProperty() }
            };

            try
            {
                File.WriteAllText(m_filename, JsonConvert.SerializeObject(m_content), new UTF8Encoding(false));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Adds the seconds to the batch's UserActive event: any earlier UserActive events are
        /// replaced by one event holding their sum plus totalTime.
        /// </summary>
        public void RefreshUserActiveTime(long totalTime)
        {
            long activeTime = totalTime;

            for (int i = m_content.EventList.Count - 1; i >= 0; --i)
            {
                if (UserActiveAnalyticsEvent.IsUserActiveAnalyticsEvent(m_content.EventList[i]))
                {
                    activeTime += UserActiveAnalyticsEvent.GetActiveTime(m_content.EventList[i]);
                    m_content.EventList.RemoveAt(i);
                }
            }

            AddEvent(new UserActiveAnalyticsEvent(activeTime));
        }

        /// <summary>
        /// POSTs the batch to url as a form: userId, expiration and hmac in clear for the session
        /// check, then the UTF-8 JSON batch encrypted with a new AES-256-CBC key ("data", base64),
        /// its IV ("iv", base64) and the AES key encrypted with the server's RSA key, OAEP padding
        /// ("key", base64). Any 2xx reply is success; an HTTP 401 reply means the session has
        /// expired. Every failure returns false.
        /// </summary>
        public bool Upload(string url, RSAParameters rsaKeyInfo, out bool isSessionExpired)
        {
            isSessionExpired = false;

            try
            {
                byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(m_content));
                byte[] encryptedData;
                byte[] encryptedKey;
                byte[] iv;

                using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                {
                    aes.KeySize = 256;
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.PKCS7;
                    aes.GenerateKey();
                    aes.GenerateIV();
                    iv = aes.IV;

                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                        encryptedData = encryptor.TransformFinalBlock(data, 0, data.Length);

                    rsa.ImportParameters(rsaKeyInfo);
                    encryptedKey = rsa.Encrypt(aes.Key, true);
                }

                // WebClient encodes the form itself: a batch's "data" outgrows the length that
                // Uri.EscapeDataString (CloudParameter) accepts.
                using (WebClient webClient = new WebClient())
                {
                    webClient.UploadValues(url, new NameValueCollection {
                        { @"userId", m_content.UserId },
                        { @"expiration", m_content.Expiration },
                        { @"hmac", m_content.Hmac },
                        { @"key", Convert.ToBase64String(encryptedKey) },
                        { @"iv", Convert.ToBase64String(iv) },
                        { @"data", Convert.ToBase64String(encryptedData) }
                    });
                }

                return true;
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    isSessionExpired = response.StatusCode == HttpStatusCode.Unauthorized;
                    response.Close();
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }


        // Private methods

        private static bool IsTooOld(DateTime creationDate)
        {
            return DateTime.UtcNow - creationDate >= TimeSpan.FromHours(c_sealingPeriodHours);
        }

        /// <summary>
        /// The analytics files with the creation time read from their names, oldest first. Names
        /// that do not parse are not analytics files.
        /// </summary>
        private static List<KeyValuePair<FileInfo, long>> GetTimestampedFiles()
        {
            List<KeyValuePair<FileInfo, long>> files = new List<KeyValuePair<FileInfo, long>>();

            foreach (FileInfo file in new DirectoryInfo(AppSettings.AnalyticsDataPath).GetFiles(c_filenamePrefix + "*" + c_filenameExtension))
            {
                string timestampText = Path.GetFileNameWithoutExtension(file.Name).Substring(c_filenamePrefix.Length);
                long timestamp;
                if (long.TryParse(timestampText, NumberStyles.None, CultureInfo.InvariantCulture, out timestamp))
                    files.Add(new KeyValuePair<FileInfo, long>(file, timestamp));
            }

            files.Sort((a, b) => a.Value.CompareTo(b.Value));
            return files;
        }
    }
}
