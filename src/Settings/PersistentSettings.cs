/*
 * Gives the rest of the program one lazily created object through which each stored value is read
 * and written by key in a single mapped configuration file. Plain values go through GetString,
 * GetInt and SaveString, or straight to ConfigurationSettingsUtil for the booleans. The
 * server-message and analytics values go through protected-setting objects that the constructor
 * builds once around the same Configuration. Every member takes a lock on the MainWindowSettings
 * instance, so all readers and writers of that Configuration wait on one object. Numbers are
 * written and parsed with the invariant culture, so a file written under one locale reads back the
 * same under another.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// The program's stored state, kept in the appSettings of one configuration file under the
    /// per-user Settings folder. Every change is written at once; analytics tokens, keys and
    /// server-message data are stored protected for the current user.
    /// </summary>
    public class PersistentSettings
    {
        /// <summary>
        /// These strings are the appSettings keys in the file. Renaming one leaves any value
        /// already stored under the old key unfound, so its property then reads as if nothing were
        /// stored.
        /// </summary>
        private const string c_configFilename = "PersistentSettings.config";
        private const string c_syncEnabledName = "SyncEnabled";
        private const string c_primaryUserIdName = "PrimaryUserId";
        private const string c_lastServerMessageCheckName = "LastServerMessageCheck";
        private const string c_lastServerMessageTimestampName = "LastServerMessageTimestamp";
        private const string c_analyticsPublicKeyName = "AnalyticsPublicKey";
        private const string c_analyticsPublicKeyRetrievalDateName = "AnalyticsPublicKeyRetrievalDate";
        private const string c_analyticsAccessUserIdName = "AnalyticsAccessUserId";
        private const string c_analyticsAccessHmacName = "AnalyticsAccessHmac";
        private const string c_analyticsRefreshTokenName = "AnalyticsRefreshToken";
        private const string c_analyticsAccessLoginExpirationName = "AnalyticsAccessLoginExpiration";
        private const string c_analyticsServerIndexName = "AnalyticsServerIndex";
        private const string c_lastDocumentName = "LastDocumentName";
        private const string c_documentOrderName = "DocumentOrder";
        private const string c_lastZoomModeName = "LastZoomMode";
        private const string c_userDocumentFolderName = "UserDocumentFolder";
        private const string c_advancedSettingsActiveName = "AdvancedSettingsActive";

        /// <summary>
        /// The same bytes are handed to every protected setting the constructor builds, so all
        /// eight read and write with identical extra input.
        /// </summary>
        private static readonly byte[] s_additionalEntropy = Encoding.UTF8.GetBytes("Fennovan.JalsaVel.PersistentSettings");
        /// <summary>
        /// Guards only the creation of s_instance; reading and writing values use the
        /// MainWindowSettings lock instead.
        /// </summary>
        private static readonly object s_instanceLock = new object();
        private static PersistentSettings s_instance;

        private readonly Configuration m_config;
        /// <summary>
        /// Besides holding the window settings, this object is the lock that every member here
        /// takes around m_config.
        /// </summary>
        private readonly MainWindowSettings m_mainWindowSettings;
        private readonly PersistentDateTimeProtectedSetting m_lastServerMessageCheck;
        private readonly PersistentLongProtectedSetting m_lastServerMessageTimestamp;
        private readonly PersistentByteArrayProtectedSetting m_analyticsPublicKey;
        private readonly PersistentDateTimeProtectedSetting m_analyticsPublicKeyRetrievalDate;
        private readonly PersistentStringProtectedSetting m_analyticsAccessUserId;
        private readonly PersistentStringProtectedSetting m_analyticsAccessHmac;
        private readonly PersistentStringProtectedSetting m_analyticsRefreshToken;
        private readonly PersistentStringProtectedSetting m_analyticsAccessLoginExpiration;

        public static PersistentSettings Instance
        {
            get
            {
                // Without this lock, two threads making the first call at once could each open the
                // file and end up with separate instances holding separate Configuration objects.
                lock (s_instanceLock)
                {
                    if (s_instance == null)
                    {
                        var fileMap = new ExeConfigurationFileMap();
                        // The mapped open reads this file in AppSettings.SettingsPath rather than
                        // the program's own exe configuration.
                        fileMap.ExeConfigFilename = Path.Combine(AppSettings.SettingsPath, c_configFilename);
                        s_instance = new PersistentSettings(ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None));
                    }

                    return s_instance;
                }
            }
        }

        public MainWindowSettings MainWindowSettings
        {
            get { return m_mainWindowSettings; }
        }

        public bool SyncEnabled
        {
            // Booleans go through ConfigurationSettingsUtil's own read and write calls rather than
            // the string and integer helpers below.
            get { lock (m_mainWindowSettings) { return ConfigurationSettingsUtil.GetBoolSettingValue(m_config, c_syncEnabledName); } }
            set { lock (m_mainWindowSettings) { ConfigurationSettingsUtil.SaveSetting(m_config, c_syncEnabledName, value); } }
        }

        public string PrimaryUserId
        {
            get { return GetString(c_primaryUserIdName); }
            set { SaveString(c_primaryUserIdName, value); }
        }

        public DateTime? LastServerMessageCheck
        {
            // Protected values are read and written only through their setting objects, but under
            // the same lock as the plain values.
            get { lock (m_mainWindowSettings) { return m_lastServerMessageCheck.Read(); } }
            set { lock (m_mainWindowSettings) { m_lastServerMessageCheck.Write(value); } }
        }

        public long? LastServerMessageTimestamp
        {
            get { lock (m_mainWindowSettings) { return m_lastServerMessageTimestamp.Read(); } }
            set { lock (m_mainWindowSettings) { m_lastServerMessageTimestamp.Write(value); } }
        }

        public byte[] AnalyticsPublicKey
        {
            get { lock (m_mainWindowSettings) { return m_analyticsPublicKey.Read(); } }
            set { lock (m_mainWindowSettings) { m_analyticsPublicKey.Write(value); } }
        }

        public DateTime? AnalyticsPublicKeyRetrievalDate
        {
            get { lock (m_mainWindowSettings) { return m_analyticsPublicKeyRetrievalDate.Read(); } }
            set { lock (m_mainWindowSettings) { m_analyticsPublicKeyRetrievalDate.Write(value); } }
        }

        public string AnalyticsAccessUserId
        {
            get { lock (m_mainWindowSettings) { return m_analyticsAccessUserId.Read(); } }
            set { lock (m_mainWindowSettings) { m_analyticsAccessUserId.Write(value); } }
        }

        public string AnalyticsAccessHmac
        {
            get { lock (m_mainWindowSettings) { return m_analyticsAccessHmac.Read(); } }
            set { lock (m_mainWindowSettings) { m_analyticsAccessHmac.Write(value); } }
        }

        public string AnalyticsRefreshToken
        {
            get { lock (m_mainWindowSettings) { return m_analyticsRefreshToken.Read(); } }
            set { lock (m_mainWindowSettings) { m_analyticsRefreshToken.Write(value); } }
        }

        public string AnalyticsAccessLoginExpiration
        {
            get { lock (m_mainWindowSettings) { return m_analyticsAccessLoginExpiration.Read(); } }
            set { lock (m_mainWindowSettings) { m_analyticsAccessLoginExpiration.Write(value); } }
        }

        public int AnalyticsServerIndex
        {
            // A missing or non-numeric value reads as index 0.
            get { return GetInt(c_analyticsServerIndexName) ?? 0; }
            // Written with the invariant culture so that GetInt, which parses with the same
            // culture, reads back exactly this number.
            set { SaveString(c_analyticsServerIndexName, value.ToString(CultureInfo.InvariantCulture)); }
        }

        public string LastDocumentName
        {
            get { return GetString(c_lastDocumentName); }
            set { SaveString(c_lastDocumentName, value); }
        }

        /// <summary>
        /// Nothing stored gives the first order, ByTitle.
        /// </summary>
        public DocumentLibraryOrder DocumentOrder
        {
            // The setter stores the enum's underlying number. The getter casts whatever integer it
            // finds back without checking that it names an order; only a missing or non-numeric
            // value falls back to ByTitle.
            get { return (DocumentLibraryOrder)(GetInt(c_documentOrderName) ?? (int)DocumentLibraryOrder.ByTitle); }
            set { SaveString(c_documentOrderName, ((int)value).ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Null is stored as an empty value and reads back as null.
        /// </summary>
        public ZoomModes? LastZoomMode
        {
            get
            {
                int? value = GetInt(c_lastZoomModeName);
                // GetInt passes the stored text to int.TryParse, which fails on the empty string
                // the setter writes for null, so that value comes back as null here.
                return value.HasValue ? (ZoomModes)value.Value : (ZoomModes?)null;
            }
            set { SaveString(c_lastZoomModeName, value.HasValue ? ((int)value.Value).ToString(CultureInfo.InvariantCulture) : String.Empty); }
        }

        /// <summary>
        /// Null or empty when the user has chosen no folder; AppSettings.DocumentsPath then uses
        /// the default one.
        /// </summary>
        public string UserDocumentFolder
        {
            // There is only a getter; no member of this class writes this key.
            get { return GetString(c_userDocumentFolderName); }
        }

        public bool AdvancedSettingsActive
        {
            get { lock (m_mainWindowSettings) { return ConfigurationSettingsUtil.GetBoolSettingValue(m_config, c_advancedSettingsActiveName); } }
            set { lock (m_mainWindowSettings) { ConfigurationSettingsUtil.SaveSetting(m_config, c_advancedSettingsActiveName, value); } }
        }

        /// <summary>
        /// Every access to the configuration locks the MainWindowSettings object, which locks
        /// itself while it writes the same configuration from the UI and display-change threads.
        /// </summary>
        private PersistentSettings(Configuration config)
        {
            m_config = config;
            m_mainWindowSettings = new MainWindowSettings(config);
            // Each protected setting is bound to one key of the shared Configuration and to
            // s_additionalEntropy, so the protected values live in the same file as the plain
            // ones.
            m_lastServerMessageCheck = new PersistentDateTimeProtectedSetting(config, c_lastServerMessageCheckName, s_additionalEntropy);
            m_lastServerMessageTimestamp = new PersistentLongProtectedSetting(config, c_lastServerMessageTimestampName, s_additionalEntropy);
            m_analyticsPublicKey = new PersistentByteArrayProtectedSetting(config, c_analyticsPublicKeyName, s_additionalEntropy);
            m_analyticsPublicKeyRetrievalDate = new PersistentDateTimeProtectedSetting(config, c_analyticsPublicKeyRetrievalDateName, s_additionalEntropy);
            m_analyticsAccessUserId = new PersistentStringProtectedSetting(config, c_analyticsAccessUserIdName, s_additionalEntropy);
            m_analyticsAccessHmac = new PersistentStringProtectedSetting(config, c_analyticsAccessHmacName, s_additionalEntropy);
            m_analyticsRefreshToken = new PersistentStringProtectedSetting(config, c_analyticsRefreshTokenName, s_additionalEntropy);
            m_analyticsAccessLoginExpiration = new PersistentStringProtectedSetting(config, c_analyticsAccessLoginExpirationName, s_additionalEntropy);
        }

        private string GetString(string settingName)
        {
            lock (m_mainWindowSettings)
            {
                return ConfigurationSettingsUtil.GetStringSettingValue(m_config, settingName);
            }
        }

        private int? GetInt(string settingName)
        {
            int value;
            // int.TryParse fails on null, empty or non-numeric text, so a missing key, an empty
            // value and a malformed one all give null. NumberStyles.Integer still accepts
            // surrounding spaces and a leading sign, so " -2" reads as -2.
            if (!int.TryParse(GetString(settingName), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return null;
            }

            return value;
        }

        private void SaveString(string settingName, string settingValue)
        {
            // Writes take the same lock as reads, so a save cannot interleave with another
            // thread's access to m_config.
            lock (m_mainWindowSettings)
            {
                ConfigurationSettingsUtil.SaveSetting(m_config, settingName, settingValue);
            }
        }
    }
}
