using System.Windows.Media;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// The page background colour, set from the chosen theme.
    /// </summary>
    public class BackgroundColorSetting
    {
        public Color Color { get; set; }

        public BackgroundColorSetting(Color color)
        {
            Color = color;
        }
    }
}
