/*
 * Loads the reader's display preferences from a mapped configuration file into typed setting
 * objects when the single instance is first requested. The dialogs and EPubSettings then change
 * these objects in memory only. Reading goes through small helpers that fall back to a default
 * when a value is missing or does not parse, and the range settings clamp whatever they are given.
 * Save turns every setting back into an invariant-culture string, adds or updates its key and
 * writes the file, so nothing reaches disk until Save is called.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Windows.Media;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// The user's reading preferences. Changes stay in memory until Save writes them all to the
    /// user settings file under the per-user Settings folder.
    /// </summary>
    public class UserSettings
    {
        private const string c_configFilename = "UserSettings.config";
        private const string c_themeName = "Theme";
        private const string c_fontFamilyName = "FontFamily";
        private const string c_nightModeName = "NightMode";
        private const string c_pageNumbersInMarginName = "PageNumbersInMargin";
        private const string c_textAlignmentName = "TextAlignment";
        private const string c_backgroundColorName = "BackgroundColor";
        private const string c_fontSizeName = "FontSize";
        private const string c_marginSizeName = "MarginSize";
        private const string c_lineSpacingName = "LineSpacing";
        /// <summary>
        /// Save writes booleans as these strings; reading them back is left to
        /// ConfigurationSettingsUtil.GetBoolSettingValue.
        /// </summary>
        private const string c_trueStringRepresentation = "1";
        private const string c_falseStringRepresentation = "0";

        // Font size is an offset in points added to the book's own default size.
        private const int c_minFontSize = -4;
        /// <summary>
        /// IndividualRangeSetting clamps stored values to this range, so a stored 20 becomes 12 and
        /// -9 becomes -4.
        /// </summary>
        private const int c_maxFontSize = 12;
        private const int c_defaultFontSize = 0;
        private const int c_minMarginSize = 0;
        /// <summary>
        /// With MarginSizeSetting's step of 24, the range 0 to 4 gives left and right margins of 0
        /// to 96, and the default 1 gives 24 on each side.
        /// </summary>
        private const int c_maxMarginSize = 4;
        private const int c_defaultMarginSize = 1;
        // Line spacing 0 keeps the book's own spacing.
        private const int c_minLineSpacing = 0;
        /// <summary>
        /// EPubSettings turns this value n into a line height of 1 + n × 0.25 em, so 1 gives 1.25em
        /// and the maximum 4 gives 2em.
        /// </summary>
        private const int c_maxLineSpacing = 4;
        private const int c_defaultLineSpacing = 0;
        /// <summary>
        /// This default is used only when the key is absent, through ReadBool.
        /// </summary>
        private const bool c_defaultPageNumbersInMargin = true;

        /// <summary>
        /// Guards only the first creation of s_instance; the setting objects themselves take no
        /// lock.
        /// </summary>
        private static readonly object s_instanceLock = new object();
        private static UserSettings s_instance;

        private readonly Configuration m_config;
        private readonly ThemeSetting m_themeSetting;
        private readonly FontFamilySetting m_fontFamilySetting;
        private readonly UserSetting<bool> m_nightModeSetting;
        private readonly UserSetting<bool> m_pageNumbersInMarginSetting;
        private readonly UserSetting<TextAlignment> m_textAlignmentSetting;
        private readonly BackgroundColorSetting m_backgroundColorSetting;
        private readonly IndividualRangeSetting m_fontSizeSetting;
        private readonly MarginSizeSetting m_marginSizeSetting;
        private readonly IndividualRangeSetting m_lineSpacingSetting;

        public static UserSettings Instance
        {
            get
            {
                lock (s_instanceLock)
                {
                    if (s_instance == null)
                    {
                        var fileMap = new ExeConfigurationFileMap();
                        fileMap.ExeConfigFilename = Path.Combine(AppSettings.SettingsPath, c_configFilename);
                        // The first call opens the file and reads every preference.
                        // ThemeSetting.DefaultTheme and FontFamilySetting.DefaultFontFamily, used
                        // in that step, read the app's string resources, so those resources must
                        // be loaded by then.
                        s_instance = new UserSettings(ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None));
                    }

                    return s_instance;
                }
            }
        }

        public ThemeSetting ThemeSetting
        {
            get { return m_themeSetting; }
        }

        public FontFamilySetting FontFamilySetting
        {
            get { return m_fontFamilySetting; }
        }

        public UserSetting<bool> NightModeSetting
        {
            get { return m_nightModeSetting; }
        }

        public UserSetting<bool> PageNumbersInMarginSetting
        {
            get { return m_pageNumbersInMarginSetting; }
        }

        public UserSetting<TextAlignment> TextAlignmentSetting
        {
            get { return m_textAlignmentSetting; }
        }

        public BackgroundColorSetting BackgroundColorSetting
        {
            get { return m_backgroundColorSetting; }
        }

        public IndividualRangeSetting FontSizeSetting
        {
            get { return m_fontSizeSetting; }
        }

        public MarginSizeSetting MarginSizeSetting
        {
            get { return m_marginSizeSetting; }
        }

        public IndividualRangeSetting LineSpacingSetting
        {
            get { return m_lineSpacingSetting; }
        }

        /// <summary>
        /// Reads every preference from the configuration; a missing or unreadable value gives the
        /// preference's default.
        /// </summary>
        private UserSettings(Configuration config)
        {
            m_config = config;

            // Only a missing value falls back to the default name. A stored name that matches no
            // theme is kept, and EPubSettings.FindTheme later maps it to the default theme.
            m_themeSetting = new ThemeSetting(ConfigurationSettingsUtil.GetStringSettingValue(config, c_themeName) ?? ThemeSetting.DefaultTheme.Name);
            m_fontFamilySetting = new FontFamilySetting(ConfigurationSettingsUtil.GetStringSettingValue(config, c_fontFamilyName) ?? FontFamilySetting.DefaultFontFamily);
            // Unlike page numbers, night mode passes no default and takes whatever
            // GetBoolSettingValue returns for an absent key.
            m_nightModeSetting = new UserSetting<bool>(ConfigurationSettingsUtil.GetBoolSettingValue(config, c_nightModeName));
            m_pageNumbersInMarginSetting = new UserSetting<bool>(ReadBool(c_pageNumbersInMarginName, c_defaultPageNumbersInMargin));
            m_textAlignmentSetting = new UserSetting<TextAlignment>(ReadTextAlignment());
            // The default is the default theme's background, which is white.
            m_backgroundColorSetting = new BackgroundColorSetting(ReadColor(c_backgroundColorName, ThemeSetting.DefaultTheme.BackgroundColor));
            // The range setting's constructor clamps the values read here, so a hand-edited file
            // cannot push them outside the limits above.
            m_fontSizeSetting = new IndividualRangeSetting(c_minFontSize, c_maxFontSize, ReadInt(c_fontSizeName, c_defaultFontSize));
            m_marginSizeSetting = new MarginSizeSetting(c_minMarginSize, c_maxMarginSize, ReadInt(c_marginSizeName, c_defaultMarginSize));
            m_lineSpacingSetting = new IndividualRangeSetting(c_minLineSpacing, c_maxLineSpacing, ReadInt(c_lineSpacingName, c_defaultLineSpacing));
        }

        /// <summary>
        /// Writes all preferences to the settings file at once.
        /// </summary>
        public void Save()
        {
            StoreValue(c_themeName, m_themeSetting.Setting);
            StoreValue(c_fontFamilyName, m_fontFamilySetting.Setting);
            StoreValue(c_nightModeName, m_nightModeSetting.Setting ? c_trueStringRepresentation : c_falseStringRepresentation);
            StoreValue(c_pageNumbersInMarginName, m_pageNumbersInMarginSetting.Setting ? c_trueStringRepresentation : c_falseStringRepresentation);
            // The enum is stored as its number, for example Justify as "4", which
            // ReadTextAlignment parses back.
            StoreValue(c_textAlignmentName, ((int)m_textAlignmentSetting.Setting).ToString(CultureInfo.InvariantCulture));
            // Color.ToString gives the #AARRGGBB form, which ColorConverter in ReadColor parses
            // again.
            StoreValue(c_backgroundColorName, m_backgroundColorSetting.Color.ToString(CultureInfo.InvariantCulture));
            StoreValue(c_fontSizeName, m_fontSizeSetting.Setting.ToString(CultureInfo.InvariantCulture));
            StoreValue(c_marginSizeName, m_marginSizeSetting.Setting.ToString(CultureInfo.InvariantCulture));
            StoreValue(c_lineSpacingName, m_lineSpacingSetting.Setting.ToString(CultureInfo.InvariantCulture));

            // Modified mode writes only changed settings. RefreshSection makes
            // ConfigurationManager reload appSettings on its next read instead of serving the
            // cached section.
            m_config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        private void StoreValue(string settingName, string settingValue)
        {
            // The indexer returns null for a key the file lacks, so the first Save adds each key
            // and later saves update it in place.
            if (m_config.AppSettings.Settings[settingName] == null)
            {
                m_config.AppSettings.Settings.Add(settingName, settingValue);
            }
            else
            {
                m_config.AppSettings.Settings[settingName].Value = settingValue;
            }
        }

        private bool ReadBool(string settingName, bool defaultValue)
        {
            // Checking the raw string first separates an absent key, which gets the default, from
            // one that is present.
            if (ConfigurationSettingsUtil.GetStringSettingValue(m_config, settingName) == null)
            {
                return defaultValue;
            }

            return ConfigurationSettingsUtil.GetBoolSettingValue(m_config, settingName);
        }

        private int ReadInt(string settingName, int defaultValue)
        {
            int value;
            // Null, empty or non-numeric text fails TryParse and gives the default; range limits
            // are applied by the setting the caller builds, not here.
            if (!int.TryParse(ConfigurationSettingsUtil.GetStringSettingValue(m_config, settingName), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                return defaultValue;
            }

            return value;
        }

        /// <summary>
        /// A stored number that names no alignment gives Default.
        /// </summary>
        private TextAlignment ReadTextAlignment()
        {
            var alignment = (TextAlignment)ReadInt(c_textAlignmentName, (int)TextAlignment.Default);
            // Enum.IsDefined accepts only 0, 2 and 4, so a stored 3 reads as Default.
            return Enum.IsDefined(typeof(TextAlignment), alignment) ? alignment : TextAlignment.Default;
        }

        private Color ReadColor(string settingName, Color defaultValue)
        {
            string value = ConfigurationSettingsUtil.GetStringSettingValue(m_config, settingName);
            if (String.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            // Only FormatException is caught, so a malformed value such as an unknown colour name
            // falls back to the default.
            try
            {
                return (Color)ColorConverter.ConvertFromString(value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }
    }
}
