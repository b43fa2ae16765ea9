using System;
using System.Windows;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// Base window of the program's dialogs. It tells the application's dialog service when it
    /// opens and when it closes, so that a later launch's argument waits while a dialog is open.
    /// </summary>
    public class ReaderDialog : Window
    {
        private bool m_isReportedOpen;

        /// <summary>
        /// Raised once, when the window is first shown (modal or not).
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            App.Instance.DialogService.NewDialogOpened();
            m_isReportedOpen = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            // Only a dialog that was reported open is reported closed, so the count stays paired.
            if (m_isReportedOpen)
            {
                m_isReportedOpen = false;
                App.Instance.DialogService.DialogClosed();
            }
            base.OnClosed(e);
        }
    }
}
