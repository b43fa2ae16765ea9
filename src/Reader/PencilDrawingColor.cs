/*
 * Turns a named RGB colour into a fully opaque brush with alpha 255, so pencil strokes cover
 * whatever lies under them.
 */
using System.Windows.Media;

namespace Fennovan.JalsaVel.Reader
{
    public class PencilDrawingColor : DrawingColor
    {
        public PencilDrawingColor(string name, byte red, byte green, byte blue)
            : base(name, red, green, blue)
        {
        }

        public override SolidColorBrush CreateColor()
        {
            return new SolidColorBrush( Color.FromArgb(255, Red,Green,Blue));
        }
    }
}
