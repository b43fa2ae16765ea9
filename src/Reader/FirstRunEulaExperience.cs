using Fennovan.JalsaVel.Pages;
using System.Windows;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// The experience to launch when running the app for the first time.
    /// </summary>
    public class FirstRunEulaExperience : IFirstRunExperience
    {
        /// <summary>
        /// Driven only by the resource string; exceptionOnReadingRegistry is ignored, so the
        /// licence shows even when the registry is unreadable.
        /// </summary>
        public bool ShouldRun(bool exceptionOnReadingRegistry)
        {
            return App.GetString("DisplayEula") == "true";
        }

        /// <summary>
        /// Actually run the work flow.
        /// </summary>
        /// <param name="ownerWindow">the window opening the messages</param>
        /// <returns>true if the eula was accepted; false otherwise</returns>
        public bool Run(Window ownerWindow)
        {
            // Display congratulations experience
            bool? indicatedAcceptance = null;
            try
            {
                // ShowDialog returns true only on acceptance; closing the window gives false.
                indicatedAcceptance = new EulaDialogBox() { Owner = ownerWindow }.ShowDialog();
            }
            catch (System.Exception)
            {
                // An exception while showing the licence counts as rejection, so the app shuts
                // down.
                indicatedAcceptance = null;
            }

            if (indicatedAcceptance == null || !(bool)indicatedAcceptance)
            {
                // If the eula was rejected, initiate the shutdown, and immediately return
                Application.Current.Shutdown();
                // Shutdown is only requested here; returning false also stops the remaining
                // first-run steps.
                return false;
            }

            return true;
        }
    }
}
