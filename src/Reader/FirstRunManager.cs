using System;
using System.Windows;
using Microsoft.Win32;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// The manager for the first run experience of the app.
    /// </summary>
    public class FirstRunManager
    {
        /// <summary>
        /// The first run experience registry value.
        /// </summary>
        private const string c_firstRunExperienceRegValue = "FXP";

        /// <summary>
        /// The value indicating the first experience has run successfuly.
        /// </summary>
        private const string c_firstRunExperienceTrueString = "510";

        /// <summary>
        /// String indicating disabling of first run experience.
        /// </summary>
        private const string c_disableFirstRunExperienceTrue = "true";

        /// <summary>
        /// The non skippable set of experiences to run the first time the user 
        /// tries to use the app.
        /// </summary>
        private readonly IFirstRunExperience[] m_nonSkippableExperiences;

        /// <summary>
        /// The skippable set of experiences to run the first time the user 
        /// tries to use the app.
        /// </summary>
        private readonly IFirstRunExperience[] m_skippableExperiences;

        /// <summary>
        /// The window that is opening this manager.
        /// </summary>
        private readonly Window m_ownerWindow;

        /// <summary>
        /// Constructor.
        /// </summary>
        public FirstRunManager(Window ownerWindow)
        {
            m_ownerWindow = ownerWindow;
            // The licence step must complete before the run is recorded; the authorization step
            // runs afterwards and never blocks that record.
            m_nonSkippableExperiences = new IFirstRunExperience[] { new FirstRunEulaExperience() };
            m_skippableExperiences = new IFirstRunExperience[] { new FirstRunActivationExperience() };
        }

        /// <summary>
        /// Runs the first experience to launch when entering the application.
        /// </summary>
        public void Run() 
        {
            // Do we want to run a first run experience?
            if (App.GetString("DisableFirstRunExperience") == c_disableFirstRunExperienceTrue)
            {
                // Setting the resource turns off both the licence and the authorization steps.
                return;
            }

            // Flag indicating the reason for running, we want to get to registry as little as possible,
            // only when we really need to run
            bool exceptionOnReadingRegistry = false;
            RegistryKey settingsKey = null;

            // Did we complete the first time experience already?
            try
            {
                settingsKey = AppSettings.GetAppRegistrykey();
                object firstRunExperienceReg = settingsKey.GetValue(c_firstRunExperienceRegValue);
                string registryValue = firstRunExperienceReg == null ? null : firstRunExperienceReg.ToString();
                // Only this exact string marks completion; any other stored value runs the steps
                // again.
                if (!string.IsNullOrEmpty(registryValue) && registryValue == c_firstRunExperienceTrueString)
                {
                    // We already ran the experience
                    return;
                }
            }
            catch (Exception)
            {
                // Set the flag, we still will ALWAYS execute because we don't want to block the opening
                // because we don't have access to the registry
                exceptionOnReadingRegistry = true;
            }

            // Invoke the experience
            if (!RunFirstRunExperienceSet(m_nonSkippableExperiences, exceptionOnReadingRegistry))
            {
                // When the licence is rejected, nothing is recorded, so it is shown again on the
                // next launch.
                return;
            }

            // Remeber we already did this
            try
            {
                // settingsKey stays null if opening the key failed, and then the run is never
                // recorded and repeats on the next launch.
                if (settingsKey != null)
                {
                    // Written before the skippable steps, so abandoning authorization does not
                    // bring the licence back.
                    settingsKey.SetValue(
                        c_firstRunExperienceRegValue, c_firstRunExperienceTrueString, RegistryValueKind.String);
                }
            }
            catch (Exception)
            {
            }

            // Run the second set of experiences
            RunFirstRunExperienceSet(m_skippableExperiences, exceptionOnReadingRegistry);
        }

        /// <summary>
        /// Runs every experience of the set that asks to be run, stopping at the first one that fails.
        /// </summary>
        /// <param name="experienceSet">the experiences to run</param>
        /// <param name="exceptionOnReadingRegistry">was there an exception reading the registry?</param>
        /// <returns>false if an experience failed; true otherwise</returns>
        private bool RunFirstRunExperienceSet(
            IFirstRunExperience[] experienceSet,
            bool exceptionOnReadingRegistry)
        {
            // We need to do it
            foreach (IFirstRunExperience firstRunExperience in experienceSet)
            {
                // Steps that decline to run are skipped without stopping the ones after them.
                if (firstRunExperience.ShouldRun(exceptionOnReadingRegistry))
                {
                    // Actually launch it
                    if (!firstRunExperience.Run(m_ownerWindow))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
