using System.Windows.Media;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// A font family installed on the system, named by its family name.
    /// </summary>
    public class SystemFont : IFont
    {
        private const double c_displaySize = 12;

        private readonly FontFamily m_fontFamily;

        public SystemFont(FontFamily fontFamily)
        {
            m_fontFamily = fontFamily;
        }

        public string Name
        {
            get { return m_fontFamily.Source; }
        }

        public double DisplaySize
        {
            get { return c_displaySize; }
        }

        public FontFamily FontFamily
        {
            get { return m_fontFamily; }
        }
    }
}
