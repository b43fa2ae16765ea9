/*
 * Builds a pencil tool from a definition string that holds a thickness index and a colour name
 * joined by Separator. It resolves each part against fixed tables into a stroke width and an
 * opaque brush.
 */
using System;
using System.Windows.Media;

namespace Fennovan.JalsaVel.Reader
{
    public class PencilDrawingTool : DrawingTool
    {
        #region Private Static Data
        //Private Static Data
        private static double[] s_thicknesses = new double[] {2, 4, 6};

        //Note: A HighlighterDrawingColor must be visually distinct from PencilDrawingColors
        private static PencilDrawingColor[] s_colors =
        {
            new PencilDrawingColor("Red", 255, 0, 0),
            new PencilDrawingColor("Violet", 238, 130, 238),
            new PencilDrawingColor("Green", 0, 128, 0),
            new PencilDrawingColor("Blue", 0, 0, 255),
            new PencilDrawingColor("Black", 0, 0, 0),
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

        public PencilDrawingTool(string definition)
        {
            string[] parsedDefinition = definition.Split(Separator);
            // Index "0" gives width 2 and "2" gives 6. A non-number, or an index past 2, throws
            // before the colour is looked up.
            m_thickness = s_thicknesses[int.Parse(parsedDefinition[0])];
            bool isColorValid = false;
            foreach (var color in s_colors)
            {
                // The match is exact and case-sensitive and checks only this table, so "Green"
                // here is 0, 128, 0 rather than the highlighter's green.
                if (parsedDefinition[1] == color.Name)
                {
                    m_stroke = color.CreateColor();
                    isColorValid = true;
                    break;
                }
            }
            // Reached only when no table name matched, so the colour name is reported in the
            // exception.
            if(!isColorValid)
                throw new ArgumentException(
                    String.Format("Non existing color for PencilDrawingTool - \"{0}\"", parsedDefinition[1]));
        }

        #endregion
    }
}
