/*
 * Reads and writes typed values in the appSettings section of a given Configuration, keeping
 * strings as they are, booleans as "1"/"0" and doubles as culture-formatted text. Each save writes
 * the change to disk and refreshes ConfigurationManager's cached appSettings section, so later
 * reads through ConfigurationManager see the new value.
 */
using System;
using System.Configuration;

namespace Fennovan.JalsaVel.Settings
{
    public static class ConfigurationSettingsUtil
    {
        /// <summary>
        /// Only this exact text reads as true in GetBoolSettingValue; any other text, or a missing
        /// key, reads as false.
        /// </summary>
        private const string c_trueStringRepresentation = "1";
        private const string c_falseStringRepresentation = "0";

        /// <summary>
        /// Returns null for a missing key, so callers can tell a missing setting apart from an
        /// empty value.
        /// </summary>
        public static string GetStringSettingValue(Configuration config, string settingName)
        {
            if (config == null)
            {
                throw new ArgumentNullException("The Configuration object parameter (\"config\") cannot be null.");
            }

            if (config.AppSettings.Settings[settingName] == null)
            {
                return null;
            }
            else
            {
                return config.AppSettings.Settings[settingName].Value;
            }
        }

        public static bool GetBoolSettingValue(Configuration config, string settingName)
        {
            if (config == null)
            {
                throw new ArgumentNullException("The Configuration object parameter (\"config\") cannot be null.");
            }

            if ((config.AppSettings.Settings[settingName] != null) && (config.AppSettings.Settings[settingName].Value == c_trueStringRepresentation))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when the key is missing or its text does not parse. Parsing uses the
        /// current culture, matching the Convert.ToString in the double SaveSetting, so a value
        /// saved under one culture may not read back under another.
        /// </summary>
        public static double? GetDoubleSettingValue(Configuration config, string settingName)
        {
            if (config == null)
            {
                throw new ArgumentNullException("The Configuration object parameter (\"config\") cannot be null.");
            }

            if ((config.AppSettings.Settings[settingName] == null) || (config.AppSettings.Settings[settingName].Value == null))
            {
                return null;
            }

            Double value;

            if (!Double.TryParse(config.AppSettings.Settings[settingName].Value, out value))
            {
                return null;
            }
            return value;
        }

        /// <summary>
        /// Adds the key when it is absent, otherwise overwrites it, then saves only the modified
        /// entries. Each call writes the file, so saving several settings in a row writes it once
        /// per setting.
        /// </summary>
        public static void SaveSetting(Configuration config, string settingName, string settingValue)
        {
            if (config == null)
            {
                throw new ArgumentNullException("The Configuration object parameter (\"config\") cannot be null.");
            }

            if (config.AppSettings.Settings[settingName] == null)
            {
                config.AppSettings.Settings.Add(settingName, settingValue);
            }
            else
            {
                config.AppSettings.Settings[settingName].Value = settingValue;
            }

            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        public static void SaveSetting(Configuration config, string settingName, bool settingValue)
        {
            SaveSetting(config, settingName, settingValue ? c_trueStringRepresentation : c_falseStringRepresentation);
        }

        /// <summary>
        /// Convert.ToString formats with the current culture, which GetDoubleSettingValue relies on
        /// when parsing.
        /// </summary>
        public static void SaveSetting(Configuration config, string settingName, double settingValue)
        {
            SaveSetting(config, settingName, Convert.ToString(settingValue));
        }
    }

}
