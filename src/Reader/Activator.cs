/*
 * Connects the reader to a native activation engine. The Activator creates a native activator
 * handle, registers managed callbacks on it, and keeps a cached list of ActivationInfo objects
 * with the primary account first. Each activation request stores a completion handler and clears
 * m_currentError before calling native code. ReportWorkflowError then stores a mapped error, and
 * WorkflowsDone calls either the failure or the success handler. The primary user id is shared
 * with PersistentSettings and kept in step with the list order.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.SyncAndAnalytics;


namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Holds the two callbacks that WorkflowsDone chooses between: SuccessHandler takes no
    /// arguments and FailureHandler receives the mapped error.
    /// </summary>
    public class ActivationCompletionHandler
    {
        private readonly Action m_successHandler;
        private readonly Action<RmsdkErrorInformation<ActivationError>> m_failureHandler;

        public Action SuccessHandler { get { return m_successHandler; } }
        public Action<RmsdkErrorInformation<ActivationError>> FailureHandler { get { return m_failureHandler; } }
        
        public ActivationCompletionHandler(Action successHandler, Action<RmsdkErrorInformation<ActivationError>> failureHandler)
        {
            m_successHandler = successHandler;
            m_failureHandler = failureHandler;
        }
    }

    public class ActivationInfo
    {
        private readonly string m_userId;
        private readonly string m_username;
        private readonly string m_authority;

        public string UserId { get { return m_userId; } }
        public string Username { get { return m_username; } }
        public string Authority { get { return m_authority; } }

        /// <summary>
        /// Reads the three strings from a native activation handle once, so later reads need no
        /// native calls. The user id uses a fixed 1024-character buffer, while the username and
        /// authority buffers are sized from the native size queries. An exception here reaches
        /// RefreshUserIDList, which skips that activation.
        /// </summary>
        public ActivationInfo(IntPtr activation)
        {
            var buffer = new System.Text.StringBuilder(1024);
            NativeCommandExecutor.Instance.GetUserId(activation, buffer, buffer.Capacity);
            m_userId = buffer.ToString();

            var usernameSize = NativeCommandExecutor.Instance.GetActivationUsernameSize(activation);
            var usernameBuffer = new System.Text.StringBuilder(usernameSize + 2);
            NativeCommandExecutor.Instance.GetActivationUsername(activation, usernameBuffer, usernameBuffer.Capacity);
            m_username = usernameBuffer.ToString();

            var authoritySize = NativeCommandExecutor.Instance.GetActivationAuthoritySize(activation);
            var authorityBuffer = new System.Text.StringBuilder(authoritySize + 2);
            NativeCommandExecutor.Instance.GetActivationAuthority(activation, authorityBuffer, authorityBuffer.Capacity);
            m_authority = authorityBuffer.ToString();
        }
    }

    public class Activator
    {
        /// <summary>
        /// WorkflowsDone refreshes the list and reports success only when the workflow value equals
        /// this constant and no error is stored.
        /// </summary>
        private const uint c_activateWorkflow = 16;

        private readonly ActivationCompletionHandler m_joinedAccountActivationHandler;
        /// <summary>
        /// The five delegates are kept in fields so they stay reachable while native code holds
        /// them. A delegate passed only as a call argument could be collected while native code
        /// still calls it.
        /// </summary>
        private readonly Interop.NativeCommandExecutor.WorkflowsDone m_workflowsDone;
        private readonly Interop.NativeCommandExecutor.ReportWorkflowProgress m_reportWorkflowProgress;
        private readonly Interop.NativeCommandExecutor.ReportWorkflowError m_reportWorkflowError;
        private readonly Interop.NativeCommandExecutor.RequestPassHash m_requestPassHash;
        private readonly Interop.NativeCommandExecutor.ReportFollowUpURL m_reportFollowUpUrl;
        private readonly IntPtr m_nativeAuthorizer;
        private readonly ActivationErrorDictionary m_errorDictionary;

        /// <summary>
        /// The primary account sits at index 0 whenever it is present. IsActivated,
        /// GetFirstUsername and the index getters read only this cache, never native state.
        /// </summary>
        private List<ActivationInfo> m_activationInfos;

        /// <summary>
        /// ReportWorkflowError sets this and each activation request clears it. WorkflowsDone uses
        /// it to choose failure over success.
        /// </summary>
        private RmsdkErrorInformation<ActivationError> m_currentError;
        private ActivationCompletionHandler m_currentActivationCompletionHandler;

        /// <summary>
        /// Both properties must be assigned before use. Deactivate and ActivateForAuthority call
        /// LibraryViewModel, and a successful joined-account activation calls Fulfiller.
        /// </summary>
        public Fulfiller Fulfiller { private get; set; }
        public LibraryViewModel LibraryViewModel { private get; set; }

        public Activator()
        {
            m_activationInfos = new List<ActivationInfo>();
            m_errorDictionary = new ActivationErrorDictionary();

            m_currentError = null;
            m_currentActivationCompletionHandler = null;
            m_joinedAccountActivationHandler = new ActivationCompletionHandler(HandleSuccessfulJoinedAccountActivation,
                                                                               HandleFailedJoinedAccountActivation);

            m_workflowsDone = WorkflowsDone;
            m_reportWorkflowProgress = ReportWorkflowProgress;
            m_reportWorkflowError = ReportWorkflowError;
            m_requestPassHash = RequestPassHash;
            m_reportFollowUpUrl = ReportFollowUpURL;

            m_nativeAuthorizer = NativeCommandExecutor.Instance.CreateActivator();
            NativeCommandExecutor.Instance.SetDelegateForActivator(m_nativeAuthorizer, m_workflowsDone, m_reportWorkflowProgress,
                                                                m_reportWorkflowError, m_requestPassHash, m_reportFollowUpUrl);

            RefreshUserIDList();
        }

        /// <summary>
        /// Rebuilds the cache from native state: clears the list, refreshes the native cache, then
        /// wraps each activation. A count of zero or less leaves the list empty. The entry matching
        /// PersistentSettings.PrimaryUserId is held aside and inserted at index 0, so native ids A,
        /// B, C with primary B give B, A, C.
        /// </summary>
        private void RefreshUserIDList()
        {
            m_activationInfos.Clear();
            NativeCommandExecutor.Instance.UpdateActivationCache(m_nativeAuthorizer);
            int numberOfIDs = NativeCommandExecutor.Instance.GetNumberOfActivations(m_nativeAuthorizer);
            if (numberOfIDs <= 0) return;

            ActivationInfo primaryId = null;
            for (int i = 0; i < numberOfIDs; i++)
            {
                ActivationInfo activation = null;
                try
                {
                    activation = new ActivationInfo(NativeCommandExecutor.Instance.GetActivationAt(m_nativeAuthorizer, i));
                }
                catch (Exception)
                {
                    continue;
                }

                if (activation.UserId == PersistentSettings.Instance.PrimaryUserId)
                {
                    primaryId = activation;
                }
                else
                {
                    m_activationInfos.Add(activation);
                }
            }

            if (primaryId != null)
            {
                m_activationInfos.Insert(0, primaryId);
            }

            // When no primary id is stored, the first cached account becomes primary. For example,
            // A, B, C with an empty setting makes A primary.
            if (String.IsNullOrEmpty(PersistentSettings.Instance.PrimaryUserId) && m_activationInfos.Count > 0)
            {
                PersistentSettings.Instance.PrimaryUserId = m_activationInfos[0].UserId;
            }
        }

        /// <summary>
        /// Clears both the cache and the stored primary id, so IsActivated returns false until a
        /// later refresh.
        /// </summary>
        public void Deactivate()
        {
            NativeCommandExecutor.Instance.Deactivate(m_nativeAuthorizer);
            m_activationInfos.Clear();

            PersistentSettings.Instance.PrimaryUserId = string.Empty;
            LibraryViewModel.UpdateAuthorizationIndicators();
        }

        public bool IsActivated()
        {
            return m_activationInfos.Count > 0;
        }

        public string GetUserID(int index)
        {
            return m_activationInfos[index].UserId;
        }

        public int GetNumUserIDs()
        {
            return m_activationInfos.Count;
        }

        public string GetFirstUsername()
        {
            if (m_activationInfos.Count <= 0) return string.Empty;
            return m_activationInfos[0].Username;
        }

        public ActivationInfo[] GetActivationInfos()
        {
            return m_activationInfos.ToArray();
        }

        /// <summary>
        /// Throws ArgumentException when no cached account has this id. Otherwise it moves the
        /// account to index 0 and saves it as primary, so list A, B, C with userId C becomes C, A,
        /// B.
        /// </summary>
        public void ChangePrimaryAccount(string userId)
        {
            if (!m_activationInfos.Any(a => a.UserId == userId))
            {
                throw new ArgumentException("The given User ID cannot be found.");
            }

            int indexOfGivenActivation = m_activationInfos.FindIndex(a => a.UserId == userId);
            ActivationInfo givenActivation = m_activationInfos[indexOfGivenActivation];
            m_activationInfos.RemoveAt(indexOfGivenActivation);
            m_activationInfos.Insert(0, givenActivation);

            PersistentSettings.Instance.PrimaryUserId = givenActivation.UserId;
        }

        public void ActivateJoinedAccountsAndFulfill()
        {
            m_currentActivationCompletionHandler = m_joinedAccountActivationHandler;
            m_currentError = null;
            NativeCommandExecutor.Instance.ActivateJoinedAccounts(m_nativeAuthorizer);
        }

        /// <summary>
        /// The handler and error fields are reset before the native call because callbacks from
        /// that call read both.
        /// </summary>
        public void ActivateForAuthority(string authority, string account, string password, 
                                         ActivationCompletionHandler activationHandler)
        {
            m_currentActivationCompletionHandler = activationHandler;
            m_currentError = null;
            NativeCommandExecutor.Instance.ActivateForAuthority(m_nativeAuthorizer, authority, account, password);
            LibraryViewModel.UpdateAuthorizationIndicators();
        }

        private void HandleSuccessfulJoinedAccountActivation()
        {
            Fulfiller.Fulfill();
        }

        private void HandleFailedJoinedAccountActivation(RmsdkErrorInformation<ActivationError> error)
        {
            var message = string.Format(App.GetString("ActivationForFulfillmentErrorMask"), error.Message);
            ErrorHandler.Instance.ShowActivationErrorMessage(message, error.Error, true);
        }

        /// <summary>
        /// An unhandled stored error takes priority: the failure handler runs once and the error is
        /// marked handled. A later signal then calls neither handler, because the error is no
        /// longer null. On success the list is refreshed first, so the success handler already sees
        /// the new account.
        /// </summary>
        private void WorkflowsDone(uint workflows)
        {
            if (m_currentError != null && !m_currentError.WasHandled)
            {
                m_currentActivationCompletionHandler.FailureHandler(m_currentError);
                m_currentError.SetErrorAsHandled();
                return;
            }

            if (m_currentError == null && workflows == c_activateWorkflow)
            {
                RefreshUserIDList();
                m_currentActivationCompletionHandler.SuccessHandler();
            }
        }

        private void ReportWorkflowProgress(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string title, double progress)
        {
        }

        private void ReportWorkflowError(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string errorCode)
        {
            m_currentError = m_errorDictionary.GetErrorInformation(errorCode);
        }

        private void RequestPassHash()
        {
        }

        private void ReportFollowUpURL([MarshalAs(UnmanagedType.LPWStr)] string url)
        {
        }
    }
}
