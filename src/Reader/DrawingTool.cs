using System;
using System.Windows;
using System.Windows.Media;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Class that represents a drawing tool. As this should be an abstract class we only expose
    /// the factory method required to create an instance, which internally will create an instance
    /// of the specific implementation of the tool required.
    /// </summary>
    public abstract class DrawingTool
    {
        /// <summary>
        /// Separator used while serializing this object.
        /// </summary>
        private const char c_separator = '|';

        /// <summary>
        /// Abstracts the property that returns the brush to be used when the stroke is being drawn.
        /// </summary>
        public abstract SolidColorBrush Stroke { get; }

        /// <summary>
        /// Abstracts the property that returns the thickness of the stroke being drawn.
        /// </summary>
        public abstract double Thickness { get; }

        /// <summary>
        /// String separator that needs to be accessible for sub-classes.
        /// </summary>
        protected char Separator
        {
            get { return c_separator; }
        }

        /// <summary>
        /// Factory method to create an instance of a specific drawing tool type.
        /// </summary>
        /// <param name="definition">information about the drawing tool to create</param>
        /// <returns>an instance of the specific tool requested</returns>
        public static DrawingTool CreateDrawingTool(string definition)
        {
            // A definition takes the form "<type>|<argument>", for example "P|..." for a pencil.
            string[] tokens = definition.Split(c_separator);
            // Substring(2) assumes a single-letter type plus a separator; a definition shorter
            // than 2 characters throws ArgumentOutOfRangeException.
            string argument = definition.Substring(2);

            // Check the type of tool requested
            if (tokens[0] == "P")
            {
                return new PencilDrawingTool(argument);
            }
            if (tokens[0] == "H")
            {
                return new HighlighterDrawingTool(argument);
            }
            // An unknown type fails loudly rather than falling back to a default tool.
            throw new ArgumentException(String.Format("Inexistent definition for a drawing tool - \"{0}\"", definition));
        }
    }
}
