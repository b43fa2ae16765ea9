/*
 * Base for settings kept encrypted in a Configuration's appSettings: values are protected with
 * Windows DPAPI for the current user plus the caller's extra entropy, Base64-encoded and saved
 * under one setting name. Subclasses only convert their type to and from bytes and call ReadValue
 * and WriteValue.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;

namespace Fennovan.JalsaVel.Settings
{
    public abstract class PersistentProtectedSetting
    {
        private readonly string m_settingName;
        private readonly Configuration m_config;
        /// <summary>
        /// Must be the same bytes on read as on write; different entropy, or another Windows user,
        /// makes Unprotect throw a CryptographicException.
        /// </summary>
        private readonly byte[] m_additionalEntropy;

        public PersistentProtectedSetting(Configuration config, string settingName, byte[] additionalEntropy)
        {
            m_config = config;
            m_settingName = settingName;
            m_additionalEntropy = additionalEntropy;
        }

        /// <summary>
        /// Missing or empty text reads as null; text that is not valid Base64 makes
        /// FromBase64String throw a FormatException, which is not caught here.
        /// </summary>
        protected byte[] ReadValue()
        {
            if (m_config.AppSettings.Settings[m_settingName] == null || string.IsNullOrEmpty(m_config.AppSettings.Settings[m_settingName].Value))
            {
                return null;
            }

            return ProtectedData.Unprotect(Convert.FromBase64String(m_config.AppSettings.Settings[m_settingName].Value), m_additionalEntropy, DataProtectionScope.CurrentUser);
        }

        protected void WriteValue(byte[] newValue)
        {
            // Null removes the entry, and the file is saved only if there was an entry to remove.
            if (newValue == null)
            {
                if (m_config.AppSettings.Settings[m_settingName] != null)
                {
                    m_config.AppSettings.Settings.Remove(m_settingName);
                    m_config.Save(ConfigurationSaveMode.Modified);
                    ConfigurationManager.RefreshSection("appSettings");
                }
                return;
            }

            byte[] protectedValue = ProtectedData.Protect(newValue, m_additionalEntropy, DataProtectionScope.CurrentUser);
            string encodedValue = Convert.ToBase64String(protectedValue);

            if (m_config.AppSettings.Settings[m_settingName] == null)
            {
                m_config.AppSettings.Settings.Add(m_settingName, encodedValue);
            }
            else
            {
                m_config.AppSettings.Settings[m_settingName].Value = encodedValue;
            }

            // Saves only changed entries, and the refresh makes ConfigurationManager re-read
            // appSettings.
            m_config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

    }
}
