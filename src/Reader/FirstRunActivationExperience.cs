using System.Windows;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Launches the first run activation experience if needed.
    /// </summary>
    public class FirstRunActivationExperience : IFirstRunExperience
    {
        /// <summary>
        /// Sees if there is any activation in place. If there is, this object will request to not be
        /// displayed. If the activation test throws and exception this will testify against launching
        /// the work flow, because we can not know if there is an activation in place or not.
        /// </summary>
        /// <param name="exceptionOnReadingRegistry">was there an exception reading the registry?</param>
        /// <returns>false if an activation has been found or if there was an exception; true if there was not activation and we didn't have problems testing for it</returns>
        public bool ShouldRun(bool exceptionOnReadingRegistry)
        {
            // Return right now
            if (exceptionOnReadingRegistry)
            {
                // If the registry could not be read, the authorization dialog is skipped rather
                // than risk asking an already activated user.
                return false;
            }

            // Iterate through the current activation infos
            ActivationInfo[] activationInfos = App.Instance.Activator.GetActivationInfos();
            string verndorID = App.GetString("AuthorizationVendorId");
            foreach (ActivationInfo info in activationInfos)
            {
                // Only activations from this app's configured vendor count; activations from other
                // authorities still trigger the setup.
                if (info.Authority == verndorID)
                {
                    // Return right now
                    return false;
                }
            }

            // An empty activation list also leads here, so the dialog runs.
            return true;
        }

        /// <summary>
        /// Actually run the work flow.
        /// </summary>
        /// <param name="ownerWindow">the window opening the messages</param>
        /// <returns>true</returns>
        public bool Run(Window ownerWindow)
        {
            // Closing or cancelling the dialog does not fail this step; Run always reports
            // success.
            AuthorizationDialogController controller =
                new AuthorizationDialogController(
                    new SimpleAuthorizationDialogBoxFactory(true, false, ownerWindow), null);

            controller.DisplayDialog();
            return true;
        }
    }
}
