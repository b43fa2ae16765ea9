/*
 * Wraps a table-of-contents entry and, recursively at construction, all of its sub-entries, so a
 * tree view can bind to Title and TocItems at every level.
 */
using System.Linq;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// A table-of-contents entry as the document page's tree shows it, with its sub-entries.
    /// </summary>
    public class TocTreeViewItem
    {
        private readonly TOCItem m_tocItem;
        private readonly TocTreeViewItem[] m_tocItems;

        public TocTreeViewItem(TOCItem tocItem)
        {
            m_tocItem = tocItem;
            // A null child list becomes an empty array, so TocItems is never null and a leaf has
            // zero sub-entries.
            m_tocItems = tocItem.TocItems == null
                ? new TocTreeViewItem[0]
                : tocItem.TocItems.Select(t => new TocTreeViewItem(t)).ToArray();
        }

        public TOCItem TocItem
        {
            get { return m_tocItem; }
        }

        public string Title
        {
            get { return m_tocItem.Title; }
        }

        public TocTreeViewItem[] TocItems
        {
            get { return m_tocItems; }
        }
    }
}
