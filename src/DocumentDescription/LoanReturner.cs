using System;
using System.Runtime.InteropServices;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Returns a loaned book to its licence server through the engine's loan return workflow.
    /// </summary>
    public class LoanReturner : IDisposable
    {
        /// <param name="loanId">The loan id of the book's licence.</param>
        public LoanReturner(string loanId)
        {
            m_loanId = loanId;
            // Callbacks are held in fields so the delegates stay referenced while native code can
            // still call them.
            m_workflowsDone = WorkflowsDone;
            m_reportWorkflowProgress = ReportWorkflowProgress;
            m_reportWorkflowError = ReportWorkflowError;
            m_requestPassHash = RequestPassHash;
            m_reportFollowUpUrl = ReportFollowUpURL;
            m_nativeReturner = NativeCommandExecutor.Instance.CreateLoanReturner();
            NativeCommandExecutor.Instance.SetDelegateForLoanReturner(m_nativeReturner, m_workflowsDone, m_reportWorkflowProgress,
                                                                      m_reportWorkflowError, m_requestPassHash, m_reportFollowUpUrl);
        }

        /// <summary>
        /// Asks the server to take the loan back. The workflow reports through the callbacks before
        /// the native call returns.
        /// </summary>
        /// <returns>True only if the workflow finished without an error.</returns>
        public bool ReturnLoan()
        {
            m_workflowFinished = false;
            m_errorReported = false;
            NativeCommandExecutor.Instance.ReturnLoan(m_nativeReturner, m_loanId);
            return m_workflowFinished && !m_errorReported;
        }

        public void Dispose()
        {
            if (m_nativeReturner != IntPtr.Zero)
            {
                NativeCommandExecutor.Instance.DisposeLoanReturner(m_nativeReturner);
                m_nativeReturner = IntPtr.Zero;
            }
        }

        // call-backs

        private void WorkflowsDone(uint workflows)
        {
            m_workflowFinished = true;
        }

        private void ReportWorkflowProgress(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string title, double progress)
        {
        }

        private void ReportWorkflowError(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string errorCode)
        {
            m_errorReported = true;
        }

        private void RequestPassHash()
        {
        }

        private void ReportFollowUpURL([MarshalAs(UnmanagedType.LPWStr)] string url)
        {
        }

        private readonly NativeCommandExecutor.WorkflowsDone m_workflowsDone;
        private readonly NativeCommandExecutor.ReportWorkflowProgress m_reportWorkflowProgress;
        private readonly NativeCommandExecutor.ReportWorkflowError m_reportWorkflowError;
        private readonly NativeCommandExecutor.RequestPassHash m_requestPassHash;
        private readonly NativeCommandExecutor.ReportFollowUpURL m_reportFollowUpUrl;
        private readonly string m_loanId;
        private IntPtr m_nativeReturner;
        private bool m_workflowFinished;
        private bool m_errorReported;
    }
}
