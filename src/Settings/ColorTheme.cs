/*
 * Holds a theme's name with its background and text colours, which are fixed once constructed,
 * since every field is readonly and each property only returns its field.
 */
using System.Windows.Media;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// A named pair of page background and text colours.
    /// </summary>
    public class ColorTheme
    {
        private readonly string m_name;
        private readonly Color m_backgroundColor;
        private readonly Color m_textColor;

        public string Name
        {
            get { return m_name; }
        }

        public Color BackgroundColor
        {
            get { return m_backgroundColor; }
        }

        public Color TextColor
        {
            get { return m_textColor; }
        }

        /// <summary>
        /// No argument is checked, so a null or empty name is stored as given.
        /// </summary>
        public ColorTheme(string name, Color backgroundColor, Color textColor)
        {
            m_name = name;
            m_backgroundColor = backgroundColor;
            m_textColor = textColor;
        }
    }
}
