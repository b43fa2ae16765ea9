using System.Collections.Generic;
using System.Windows.Media;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// The name of the chosen colour theme, and the themes the reader offers; the first theme is
    /// the default.
    /// </summary>
    public class ThemeSetting : UserSetting<string>
    {
        private static ColorTheme[] s_existingThemes;

        public static IEnumerable<ColorTheme> ExistingThemes
        {
            get { return Themes; }
        }

        public static ColorTheme DefaultTheme
        {
            get { return Themes[0]; }
        }

        /// <summary>
        /// Built on first use, since the names come from the app's string resources.
        /// </summary>
        private static ColorTheme[] Themes
        {
            get
            {
                if (s_existingThemes == null)
                {
                    s_existingThemes = new[]
                        {
                            new ColorTheme(App.GetString("ThemeDefaultName"), Colors.White, Colors.Black),
                            new ColorTheme(App.GetString("ThemeSepiaName"), Color.FromRgb(0xF4, 0xEC, 0xD8), Color.FromRgb(0x5B, 0x46, 0x36)),
                            new ColorTheme(App.GetString("ThemeSlateName"), Color.FromRgb(0x3A, 0x3F, 0x44), Color.FromRgb(0xDD, 0xDD, 0xDD))
                        };
                }

                return s_existingThemes;
            }
        }

        public ThemeSetting(string setting)
            : base(setting)
        {
        }
    }
}
