/*
 * Maps each highlight type to its color using two lists filled in the static constructor and kept
 * in step by position. A lookup finds the type's position and returns the color at the same place,
 * so adding a type means adding both entries in the same order.
 */
using System.Collections.Generic;
using System.Drawing;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public static class HighlightColor
    {
		static HighlightColor()
		{
			m_highlightTypes = new List<HighlightType>();
			m_colors = new List<Color>();
			m_highlightTypes.Add(HighlightType.Selection);
			m_colors.Add(Color.FromArgb(0x0, 255, 128, 128));
			m_highlightTypes.Add(HighlightType.Annotation);
			m_colors.Add(Color.FromArgb(0x0, 255, 0xFF, 102));
		}

		public static Color GetColor(HighlightType highlightType)
		{
			int index = m_highlightTypes.FindIndex(h => h == highlightType);
			if (index < 0)
			{
				// Any type not registered in the static constructor ends here.
				throw new System.ArgumentOutOfRangeException("You searched for the color of a highlight type that is not defined.");
			}

			return m_colors[index];
		}

		static private List<HighlightType> m_highlightTypes;
		static private List<Color> m_colors;
    }
}
