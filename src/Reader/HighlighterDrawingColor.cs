/*
 * Turns a named RGB colour into a brush with alpha 76 of 255, about 30 percent opaque, so
 * highlighter strokes let the text under them show through.
 */
using System.Windows.Media;

namespace Fennovan.JalsaVel.Reader
{
    public class HighlighterDrawingColor : DrawingColor
    {
        public HighlighterDrawingColor(string name, byte red, byte green, byte blue)
            : base(name, red, green, blue)
        {
        }

        public override SolidColorBrush CreateColor()
        {
            return new SolidColorBrush( Color.FromArgb(76, Red, Green, Blue));
        }
    }
}
