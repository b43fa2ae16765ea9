/*
 * Lets a library page's left panel items carry an optional second-click action, and routes
 * activation requests through it. The controller works with LibPageLeftPanel values and converts
 * them to and from the integer indexes that the base LeftPanelController uses.
 */
using System;
using System.Windows.Controls;
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Reader
{
    public class LibPageLeftPanelItem : StackPanelLeftPanelItem
    {
        readonly Action m_onSecondClick;
        public Action OnSecondClick { get { return m_onSecondClick;} }

        public LibPageLeftPanelItem(StackPanel panelContent, TextBlock titleTextBlock, string titleResourceKey)
            : this(panelContent, titleTextBlock, titleResourceKey, null)
        { }

        public LibPageLeftPanelItem(StackPanel panelContent, TextBlock titleTextBlock, string titleResourceKey, Action onSecondClick)
            : base(panelContent, titleTextBlock, titleResourceKey)
        {
            m_onSecondClick = onSecondClick;
        }
    }

    public class LibPageLeftPanelController : LeftPanelController
    {
        /// <summary>
        /// Casts the base's active index back to the enum; null means no item is active.
        /// </summary>
        public LibPageLeftPanel? CurrentPanel
        {
            get
            {
                var currentActiveItemIndex = CurrentActiveItemIndex;
                if (currentActiveItemIndex == null)
                    return null;
                return (LibPageLeftPanel) currentActiveItemIndex;
            }
        }

        public LibPageLeftPanelController()
            : base(Enum.GetValues(typeof(DocPageLeftPanel)).Length)
        { }

        public void AddLeftPanelItem(LibPageLeftPanel itemId, LibPageLeftPanelItem newItem)
        {
            AddLeftPanelItem((int)itemId, newItem);
        }

        /// <summary>
        /// Requesting the panel that is already open runs its OnSecondClick instead of activating
        /// the panel again. If there is no such action, or the request is for another panel or for
        /// null, it goes to the base with the index or null.
        /// </summary>
        public void ActivateItem(LibPageLeftPanel? itemToActivate)
        {
            int? itemIndex = itemToActivate == null ? (int?)null : (int) itemToActivate;
            if (itemToActivate != null)
            {
                if (itemToActivate.Value == CurrentPanel)
                {
                    var currentActiveItem = CurrentLeftPanelItem as LibPageLeftPanelItem;
                    if (currentActiveItem.OnSecondClick != null)
                    {
                        currentActiveItem.OnSecondClick();
                        return;
                    }
                }
            }
            base.ActivateItem(itemIndex);
        }
        
    }
}
