/*
 * Runs license fulfillment through a native fulfiller handle and turns its callbacks into a true
 * or false result. FulfillFile reads the file and calls Fulfill(byte[]), which starts the native
 * call for the current user ID. ReportWorkflowError records the latest error, and WorkflowsDone
 * then decides whether to show an error, report success or retry the same bytes under another user
 * ID. When a license belongs to another user, it walks the Activator's user IDs in order, then
 * switches to joined accounts and skips IDs already tried. The index, bytes, mode, tried set and
 * current error are shared by these calls and reset when a run finishes.
 */
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.SyncAndAnalytics;
using System.Collections.Generic;
using System.IO;

namespace Fennovan.JalsaVel.Reader
{
    public class Fulfiller
    {
        /// <summary>
        /// WorkflowsDone shows the success message only when it receives exactly this workflows
        /// value.
        /// </summary>
        private const int c_notifyWorkflow = 4096;

        /// <summary>
        /// Each callback is stored in a readonly field before being handed to native code. This
        /// keeps the delegates reachable for as long as this object lives, while the native side
        /// may still call them.
        /// </summary>
        public Fulfiller(Activator activator)
        {
            m_activator = activator;
            // Links back to the Activator, so that both objects refer to each other.
            activator.Fulfiller = this;
            m_errorDictionary = new FulfillmentErrorDictionary();
            m_alreadyTriedUserIDs = new HashSet<string>();
            m_workflowsDone = WorkflowsDone;
            m_reportWorkflowProgress = ReportWorkflowProgress;
            m_reportWorkflowError = ReportWorkflowError;
            m_requestPassHash = RequestPassHash;
            m_reportFollowUpUrl = ReportFollowUpURL;
            m_nativeFulfiller = NativeCommandExecutor.Instance.CreateFulfiller();
            NativeCommandExecutor.Instance.SetDelegateForFulfiller(m_nativeFulfiller, m_workflowsDone, m_reportWorkflowProgress,
                                                                    m_reportWorkflowError, m_requestPassHash, m_reportFollowUpUrl);
            // Every run starts with the first user ID, in plain (not joined) mode, with no
            // recorded error.
            m_currentUserIDIndex = 0;
            m_usingJoinedAccounts = false;
            m_currentError = null;
        }

        /// <summary>
        /// The native call reports back through the callbacks, so m_fulfillmentSucceeded is read
        /// after it returns and holds true only if WorkflowsDone ended without a blocking error.
        /// </summary>
        private bool Fulfill(byte[] bytes)
        {
            m_fulfillmentSucceeded = false;
            // An error reported for an earlier attempt must not fail this one.
            m_currentError = null;
            // Stored so that a retry through TryNextUserID can resend the same bytes with
            // Fulfill().
            m_currentBytes = bytes;
            NativeCommandExecutor.Instance.FulfillForUser(m_nativeFulfiller, m_activator.GetUserID(m_currentUserIDIndex), bytes, bytes.Length);
            return m_fulfillmentSucceeded;
        }

        public bool FulfillFile(string filename, AcquisitionMethodType acquisitionMethodType)
        {
            // Set before reading the file and reset in finally. Content added during this run is
            // tagged with this type, and later content falls back to the default even if reading
            // or fulfilling throws. Exceptions from ReadAllBytes still reach the caller.
            App.Instance.Library.SetAcquisitionMethodType(acquisitionMethodType);
            try
            {
                byte[] bytes = File.ReadAllBytes(filename);
                return Fulfill(bytes);
            }
            finally
            {
                App.Instance.Library.ResetAcquisitionMethodType();
            }
        }

        /// <summary>
        /// Resends the bytes of the run in progress. WorkflowsDone clears them once a run finishes,
        /// so calling this afterwards throws.
        /// </summary>
        public bool Fulfill()
        {
            if (m_currentBytes == null)
            {
                throw new System.InvalidOperationException("Fulfiller.Fulfill() should not be called when Fulfill(byte[] bytes) wasn't called before.");
            }
            return Fulfill(m_currentBytes);
        }

        /// <summary>
        /// Records the failing ID and starts the next attempt. Returns false only in joined mode,
        /// once no untried ID remains. With three IDs, a failure at 0 retries 1, then 2. After 2 it
        /// switches to joined mode at index 0, where IDs already in the tried set are skipped.
        /// </summary>
        private bool TryNextUserID()
        {
            // The failing ID goes into the set first, so in joined mode the loop below steps past
            // the current index.
            m_alreadyTriedUserIDs.Add(m_activator.GetUserID(m_currentUserIDIndex));
            // In plain mode this method always returns true: it either retries with the next ID or
            // hands over to the Activator.
            if (!m_usingJoinedAccounts)
            {
                if (m_currentUserIDIndex < (m_activator.GetNumUserIDs() - 1))
                {
                    m_currentUserIDIndex++;
                    Fulfill();
                }
                else
                {
                    // After the last plain ID, the index goes back to 0 and the Activator takes
                    // over for joined accounts.
                    m_usingJoinedAccounts = true;
                    m_currentUserIDIndex = 0;
                    m_activator.ActivateJoinedAccountsAndFulfill();
                }
                return true;
            }
            else
            {
                while (m_currentUserIDIndex < m_activator.GetNumUserIDs())
                {
                    if (!m_alreadyTriedUserIDs.Contains(m_activator.GetUserID(m_currentUserIDIndex)))
                    {
                        Fulfill();
                        return true;
                    }
                    m_currentUserIDIndex++;
                }
            }
            return false;
        }

        private void DisplayErrorMessage(RmsdkErrorInformation<FulfillmentError> errorInfo)
        {
            // The resource FulfillmentErrorMask is a format string that receives the error message
            // as its only argument.
            string message = string.Format(App.GetString("FulfillmentErrorMask"), errorInfo.Message);
            ErrorHandler.Instance.ShowFulfillmentErrorMessage(message, errorInfo.Error);
        }

        // call-backs

        void WorkflowsDone(uint workflows)
        {
            bool finished = true;
            // An ignorable error is treated like no error. A blocking error is shown, unless the
            // license belongs to another user and another ID can still be tried.
            if (m_currentError != null && !m_currentError.IsIgnorable)
            {
                switch (m_currentError.Error)
                {
                    case FulfillmentError.NotActivated:
                        DisplayErrorMessage(m_currentError);
                        break;
                    case FulfillmentError.LicenseAlreadyFulfilledByAnotherUser:
                        // A retry starts a nested attempt from inside this callback. finished
                        // stays false, so this call neither resets the shared state nor overwrites
                        // the result of that attempt.
                        if (TryNextUserID())
                        {
                            finished = false;
                        }
                        else
                        {
                            DisplayErrorMessage(m_currentError);
                        }
                        break;
                    default:
                        DisplayErrorMessage(m_currentError);
                        break;
                }
            }
            else if (workflows == c_notifyWorkflow)
            {
                // With no blocking error, only the c_notifyWorkflow value shows success and ends
                // the run. Any other value leaves the state as it is and the result false.
                App.DisplaySimpleMessage("SuccessfulFultillmentTitle", "SuccessfulFulfillmentMessage");
            }
            else
            {
                finished = false;
            }
            // "finished" is false when we immediately try to fulfill the license with the next user ID in Fulfill()
            if (finished)
            {
                // Resets the shared state so that the next FulfillFile call starts again from the
                // first user ID with an empty tried set.
                m_currentUserIDIndex = 0;
                m_currentBytes = null;
                m_usingJoinedAccounts = false;
                m_alreadyTriedUserIDs.Clear();
                if (m_currentError == null || m_currentError.IsIgnorable)
                {
                    m_fulfillmentSucceeded = true;
                }
                else
                {
                    // The blocking error has already been shown, so it is cleared and the result
                    // stays false.
                    m_currentError = null;
                }
            }
        }

        void ReportWorkflowProgress(uint workflow,
                                    [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string title,
                                    double progress)
        {
        }

        void ReportWorkflowError(uint workflow,
                                 [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string errorCode)
        {
            // Only the latest error before WorkflowsDone counts; a later report replaces an
            // earlier one.
            m_currentError = m_errorDictionary.GetErrorInformation(errorCode);
        }

        void RequestPassHash()
        {
        }

        void ReportFollowUpURL([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string url)
        {
        }

        private readonly NativeCommandExecutor.WorkflowsDone m_workflowsDone;
        private readonly NativeCommandExecutor.ReportWorkflowProgress m_reportWorkflowProgress;
        private readonly NativeCommandExecutor.ReportWorkflowError m_reportWorkflowError;
        private readonly NativeCommandExecutor.RequestPassHash m_requestPassHash;
        private readonly NativeCommandExecutor.ReportFollowUpURL m_reportFollowUpUrl;
        private readonly System.IntPtr m_nativeFulfiller;
        private readonly Activator m_activator;
        private readonly FulfillmentErrorDictionary m_errorDictionary;
        private int m_currentUserIDIndex;
        private byte[] m_currentBytes;
        private bool m_usingJoinedAccounts;
        /// <summary>
        /// IDs that have already failed in this run. It is cleared when the run finishes.
        /// </summary>
        private HashSet<string> m_alreadyTriedUserIDs;
        private RmsdkErrorInformation<FulfillmentError> m_currentError;
        private bool m_fulfillmentSucceeded;
    }
}
