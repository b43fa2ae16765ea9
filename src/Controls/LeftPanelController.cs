namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// Holds a page's left panels in numbered slots and keeps at most one of them active.
    /// </summary>
    public abstract class LeftPanelController
    {
        private readonly LeftPanelItem[] m_items;
        private int? m_currentActiveItemIndex;

        protected LeftPanelController(int slotCount)
        {
            m_items = new LeftPanelItem[slotCount];
        }

        /// <summary>
        /// Null when no panel is active.
        /// </summary>
        public int? CurrentActiveItemIndex
        {
            get { return m_currentActiveItemIndex; }
        }

        public LeftPanelItem CurrentLeftPanelItem
        {
            get { return m_currentActiveItemIndex == null ? null : m_items[m_currentActiveItemIndex.Value]; }
        }

        /// <summary>
        /// A new item starts inactive.
        /// </summary>
        protected void AddLeftPanelItem(int index, LeftPanelItem newItem)
        {
            m_items[index] = newItem;
            newItem.Deactivate();
        }

        /// <summary>
        /// Deactivates the current panel and activates the given one; null leaves none active.
        /// </summary>
        protected void ActivateItem(int? index)
        {
            LeftPanelItem currentItem = CurrentLeftPanelItem;
            if (currentItem != null)
            {
                currentItem.Deactivate();
            }
            m_currentActiveItemIndex = index;
            currentItem = CurrentLeftPanelItem;
            if (currentItem != null)
            {
                currentItem.Activate();
            }
        }
    }
}
