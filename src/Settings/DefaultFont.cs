/*
 * Fallback IFont with a display size of 12, a Segoe UI FontFamily shared by all instances, and its
 * name taken from FontFamilySetting.DefaultFontFamily.
 */
using System.Windows.Media;
using System.Windows.Resources;

namespace Fennovan.JalsaVel.Settings
{
    public class DefaultFont : IFont
    {
        #region Implementation of IFont

        private static FontFamily s_defaultFontFamily;

        static DefaultFont()
        {
            // Created once and returned by every instance.
            s_defaultFontFamily = new FontFamily("Segoe UI");
        }

        public string Name
        {
            get { return FontFamilySetting.DefaultFontFamily; }
        }

        public double DisplaySize
        {
            get { return 12; }
        }

        public FontFamily FontFamily
        {
            get { return s_defaultFontFamily; }
        }
        #endregion
    }
}
