using System;
using System.Linq;
using System.Windows;

using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Holds information about an internal link.
    /// </summary>
    public class InternalLinkInfo
    {
        #region Fields

        private readonly Rect[] m_rectangles;

        #endregion

        /// <summary>
        /// Create a new link info containing the link index and locations in the given document.
        /// </summary>
        /// <param name="linkIndex">Index of the link in the current document</param>
        /// <param name="doc">Document containing where the links start and end locations.</param>
        /// <param name="renderer">Renderer used to obtain the rectangles used by <see cref="IsPointInLink"/>.</param>
        public InternalLinkInfo(int linkIndex, Document doc, IntPtr renderer)
        {
            // Both locations are disposed once the rectangles have been computed, so only the
            // rectangles are kept.
            using (Location start = new Location(NativeCommandExecutor.Instance.GetLinkStart(renderer, linkIndex)))
            using (Location end = new Location(NativeCommandExecutor.Instance.GetLinkEnd(renderer, linkIndex)))
            {
                m_rectangles = doc.GetRectangles(start, end, true);
            }
        }

        /// <summary>
        /// Determines if the point is within any of the rectangles which make up this link
        /// </summary>
        /// <param name="point">Point to check</param>
        /// <returns>true if the point is within, false otherwise.</returns>
        public bool IsPointInLink(Point point)
        {
            // A link without rectangles never contains a point.
            return
                m_rectangles != null &&
                m_rectangles.Any(r => r.Contains(point));
        }
    }
}
