using System.Collections.Generic;
using System.Linq;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// The name of the chosen reading font, and the fonts the reader offers: the default font
    /// (the book's own) first, then the system's font families by name.
    /// </summary>
    public class FontFamilySetting : UserSetting<string>
    {
        private static IFont[] s_fonts;

        public static string DefaultFontFamily
        {
            get { return App.GetString("DefaultFontName"); }
        }

        public static IFont[] Fonts
        {
            get { return s_fonts; }
        }

        public static void InitializeFonts()
        {
            var fonts = new List<IFont>();
            fonts.Add(new DefaultFont());
            fonts.AddRange(System.Windows.Media.Fonts.SystemFontFamilies
                .OrderBy(fontFamily => fontFamily.Source)
                .Select(fontFamily => new SystemFont(fontFamily)));
            s_fonts = fonts.ToArray();
        }

        public FontFamilySetting(string setting)
            : base(setting)
        {
        }
    }
}
