using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Dialog service implementation.
    /// </summary>
    public class DialogService : IDialogService
    {
        /// <summary>
        /// Number of concurrent open dialogs.
        /// </summary>
        private int m_numActiveDialogs;

        /// <summary>
        /// A new dialog has been opened, increment the open dialogs count.
        /// </summary>
        public void NewDialogOpened()
        {
            // Not synchronized; calls are assumed to come from the UI thread.
            m_numActiveDialogs++;
        }

        /// <summary>
        /// A dialog has been closed, decrement the open dialogs count.
        /// </summary>
        public void DialogClosed()
        {
            // Every opened dialog must report its close exactly once; a missed or repeated call
            // leaves the count wrong for good.
            m_numActiveDialogs--;
        }

        /// <summary>
        /// Are there open dialogs?
        /// </summary>
        /// <returns>true if dialogs are open; false otherwise</returns>
        public bool AreThereActiveDialogs()
        {
            // Compares with > 0, so a count pushed below zero by extra closes reads as no dialogs
            // open.
            return m_numActiveDialogs > 0;
        }
    }
}
