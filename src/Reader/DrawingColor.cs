using System.Windows.Media;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Class that represents a color to use when drawing. This is an abstract class; sub-classes decide
    /// how the brush for the color is created.
    /// </summary>
    public abstract class DrawingColor
    {
        /// <summary>
        /// The red component.
        /// </summary>
        private readonly byte m_red;

        /// <summary>
        /// The green component.
        /// </summary>
        private readonly byte m_green;

        /// <summary>
        /// The blue component.
        /// </summary>
        private readonly byte m_blue;

        /// <summary>
        /// The name of this color.
        /// </summary>
        private readonly string m_name;

        /// <summary>
        /// Abstract method to create a color.
        /// </summary>
        /// <returns>the newly created color</returns>
        public abstract SolidColorBrush CreateColor();

        /// <summary>
        /// Accesses the red component.
        /// </summary>
        protected byte Red
        {
            // The components are exposed only to subclasses, which build the brush from them in
            // CreateColor.
            get { return m_red; }
        }

        /// <summary>
        /// Accesses the green component.
        /// </summary>
        protected byte Green
        {
            get { return m_green; }
        }

        /// <summary>
        /// Accesses the blue component.
        /// </summary>
        protected byte Blue
        {
            get { return m_blue; }
        }

        /// <summary>
        /// Accesses the name.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Constructor for subclassing.
        /// </summary>
        /// <param name="name">the drawing color name</param>
        /// <param name="red">red component</param>
        /// <param name="green">green component</param>
        /// <param name="blue">blue component</param>
        public DrawingColor(string name, byte red, byte green, byte blue)
        {
            // No validation is done; any byte is a valid channel value from 0 to 255.
            m_name = name;
            m_red = red;
            m_green = green;
            m_blue = blue;
        }
    }
}
