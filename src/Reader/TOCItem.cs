/*
 * Holds one read-only node of a table-of-contents tree: a title, a document Location, a page
 * position and its child items.
 */
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.Reader
{
    public class TOCItem
    {
        public string Title { get { return m_title; } }
        public Location Location { get { return m_location; } }
        public double PagePosition { get { return m_pagePosition; } }
        public System.Collections.Generic.List<TOCItem> TocItems { get { return m_tocItems; } }

        public TOCItem(string title, Location location, double pagePosition, System.Collections.Generic.List<TOCItem> tocItems)
        {
            m_title = title;
            m_location = location;
            m_pagePosition = pagePosition;
            // The child list is kept by reference, not copied, so later changes the caller makes
            // to it show up here.
            m_tocItems = tocItems;
        }

        private readonly string m_title;
        private readonly Location m_location;
        private readonly double m_pagePosition;
        private readonly System.Collections.Generic.List<TOCItem> m_tocItems;
    }
}
