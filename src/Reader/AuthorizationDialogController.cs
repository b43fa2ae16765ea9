using System;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Reader
{
    public class AuthorizationDialogController
    {
        private enum AuthorizationStatus
        {
            Initialized,
            DisplayingDialog,
            AuthorizationCancelled,
            AuthorizationSucceeded,
            AuthorizationFailed
        }

        private readonly AuthorizationDialogBoxFactory m_authorizationDialogBoxFactory;
        private readonly ActivationCompletionHandler m_externalActivationCompletionHandler;

        private AuthorizationStatus m_status;

        public bool ActivationCancelled
        {
           get { return m_status == AuthorizationStatus.AuthorizationCancelled; }
        }

        public bool ActivationSucceeded
        {
            get { return m_status == AuthorizationStatus.AuthorizationSucceeded; }
        }

        public AuthorizationDialogController(AuthorizationDialogBoxFactory authorizationDialogBoxFactory, ActivationCompletionHandler activationCompletionHandler)
        {
            m_authorizationDialogBoxFactory = authorizationDialogBoxFactory;
            m_externalActivationCompletionHandler = activationCompletionHandler;

            m_status = AuthorizationStatus.Initialized;
        }

        /// <summary>
        /// Main function for displaying the DRM authorization dialog to user; 
        /// external users should only be calling this function.
        /// 
        /// Calling this function from outside will result in attempts to
        /// authorize the DRM.
        /// 
        /// If the user attempts to authorize with an incorrect pair of credentials, 
        /// the dialog box will be re-displayed to give the user options to make the 
        /// following:
        /// 
        ///      i) retry 
        ///      ii) cancel (equivalent to using "Later" button)
        ///      
        /// Otherwise, the only way to adjust the parameters of this function is to
        /// change the passed-in parameters to the constructor of this object.
        /// </summary>
        public void DisplayDialog()
        {
            // The loop shows the dialog again only when a failure handler sets the status back to
            // DisplayingDialog (wrong credentials).
            m_status = AuthorizationStatus.DisplayingDialog;

            while (m_status == AuthorizationStatus.DisplayingDialog)
            {
                AuthorizationDialogBox dialog = m_authorizationDialogBoxFactory.CreateNewInstance();

                var result = dialog.ShowDialog();

                // A false or null result (Continue, close or Escape) ends the loop as a cancel.
                if (result != true)
                {
                    m_status = AuthorizationStatus.AuthorizationCancelled;
                    return;
                }

                var activationHandler = new ActivationCompletionHandler(ActivationSucceededHandler, ActivationFailedHandler);

                // NOTE: The authority (i.e. vendor id) must always be the Adobe ID vendor id,
                // which is hard-coded (not provided by the user in any way) in the dialog send
                // to this controller.
                App.Instance.Activator.ActivateForAuthority(dialog.VendorId,
                                                            dialog.LoginId,
                                                            dialog.Password,
                                                            activationHandler);

                // This check only sees the status set by ActivateForAuthority's callbacks if they
                // ran before the call returned; if the status is still DisplayingDialog, the
                // dialog is shown again.
                if (m_status == AuthorizationStatus.AuthorizationSucceeded)
                {
                    PersistentSettings.Instance.SyncEnabled = true;
                    CloudService.Instance.CheckAnalyticsLogin();
                }
            }
        }

        private void ActivationSucceededHandler()
        {
            m_status = AuthorizationStatus.AuthorizationSucceeded;

            if (m_externalActivationCompletionHandler != null)
            {
                m_externalActivationCompletionHandler.SuccessHandler();
            }
            else
            {
                // Without an external handler, the user is told that activation succeeded.
                App.DisplaySimpleMessage("SuccessfulActivationTitle", "SuccessfulActivationMessage");    
            }
        }

        private void ActivationFailedHandler(RmsdkErrorInformation<ActivationError> error)
        {
            // When activation details were wrong: display the dialog again and retry
            if (ActivationError.AuthError == error.Error)
            {
                // Only authentication errors allow a retry; the error is shown every time, even
                // when an external handler was supplied.
                m_status = AuthorizationStatus.DisplayingDialog;
                DisplayErrorMessage(error);
            }
            else
            {
                // Any other error ends the loop; an external failure handler, when given, replaces
                // the built-in message.
                m_status = AuthorizationStatus.AuthorizationFailed;

                if (m_externalActivationCompletionHandler != null) 
                {
                    m_externalActivationCompletionHandler.FailureHandler(error);
                }
                else 
                {
                    DisplayErrorMessage(error);
                }
            }
        }

        private static void DisplayErrorMessage(RmsdkErrorInformation<ActivationError> error)
        {
            var message = string.Format(App.GetString("ActivationErrorMask"), error.Message);
            ErrorHandler.Instance.ShowActivationErrorMessage(message, error.Error, false);
        }
    }
}
