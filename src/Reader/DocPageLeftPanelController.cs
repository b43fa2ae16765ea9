using System;
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// The controller handling the available items on the Document page's left side panel.
    /// </summary>
    public class DocPageLeftPanelController : LeftPanelController
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DocPageLeftPanelController()
            : base(Enum.GetValues(typeof(DocPageLeftPanel)).Length)
        {
        }

        /// <summary>
        /// Adds the specified left panel item.
        /// </summary>
        /// <param name="itemId">id of the left panel item to add</param>
        /// <param name="newItem">the left panel item to add</param>
        public void AddLeftPanelItem(DocPageLeftPanel itemId, LeftPanelItem newItem)
        {
            // The enum value is the slot index, so the enum members must stay numbered 0 to count
            // minus 1, matching the size passed to the base.
            AddLeftPanelItem((int)itemId, newItem);
        }

        /// <summary>
        /// Activates a left side panel item.
        /// </summary>
        /// <param name="itemToActivate">id of the left panel item to activate</param>
        public void ActivateItem(DocPageLeftPanel? itemToActivate)
        {
            // A null item passes on as a null index rather than slot 0.
            int? index = itemToActivate == null ? (int?)null : (int)itemToActivate;
            ActivateItem(index);
        }
    }
}
