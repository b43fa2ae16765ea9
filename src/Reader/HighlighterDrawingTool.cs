/*
 * Builds a highlighter tool from a definition string that holds a thickness index and a colour
 * name joined by Separator. It resolves both against fixed tables into a stroke width and a
 * translucent brush.
 */
using System;
using System.Windows.Media;

namespace Fennovan.JalsaVel.Reader
{
    public class HighlighterDrawingTool : DrawingTool
    {
        #region Private Static Data
        //Private Static Data
        private static double[] s_thicknesses = new double[] { 10, 15, 20 };

        //Note: A HighlighterDrawingColor must be visually distinct from PencilDrawingColors
        private static HighlighterDrawingColor[] s_colors =
        {
            new HighlighterDrawingColor("Yellow", 255, 255, 0),
            new HighlighterDrawingColor("Green", 173, 255, 47),
            new HighlighterDrawingColor("Cyan", 0, 255, 255),
            new HighlighterDrawingColor("Pink", 255, 192, 203),
            new HighlighterDrawingColor("Magenta", 255, 0, 255)
        };

        #endregion

        #region Fields
        //Private Fields
        private readonly SolidColorBrush m_stroke;
        private readonly double m_thickness;
        #endregion
        
        #region Public DrawingTool members

        public override SolidColorBrush Stroke
        {
            get { return m_stroke; }
        }

        public override double Thickness
        {
            get { return m_thickness; }
        }

        #endregion

        #region Constructor

        public HighlighterDrawingTool(string definition)
        {
            string[] parsedDefinition = definition.Split(Separator);
            // The first part indexes s_thicknesses, so "1" gives 15. A non-number throws
            // FormatException, and an index outside 0 to 2 throws IndexOutOfRangeException.
            m_thickness = s_thicknesses[int.Parse(parsedDefinition[0])];
            bool isColorValid = false;
            foreach (var color in s_colors)
            {
                // Names match exactly and case-sensitively, so "yellow" is rejected. Each tool
                // gets its own new brush from CreateColor.
                if (parsedDefinition[1] == color.Name)
                {
                    m_stroke = color.CreateColor();
                    isColorValid = true;
                    break;
                }
            }
            // Reached only when no table name matched. A definition with no second part has
            // already thrown at the comparison.
            if (!isColorValid)
                throw new ArgumentException(
                    String.Format("Non existing color for HighlighterDrawingTool - \"{0}\"", parsedDefinition[1]));
        }

	    #endregion
    }
}
