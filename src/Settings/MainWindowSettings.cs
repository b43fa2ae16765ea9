/*
 * Persists and restores the main window's bounds and maximized state in a Configuration, with
 * special handling when the primary screen is taller than it is wide. OnMainWindowLoaded must be
 * called first, since it stores the window that OnMainWindowClosed and OnDisplaySettingsChanged
 * use; all three run under a lock on the instance. In portrait mode the window is stretched to the
 * work area and its size is never saved, so the last landscape bounds survive for when the display
 * turns back.
 */
using System.Configuration;
using System.Windows;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Settings
{
    public class MainWindowSettings
    {
        private const string c_isWindowMaximizedName = "IsWindowMaximized";
        private const string c_windowHeightName = "WindowHeight";
        private const string c_windowWidthName = "WindowWidth";
        private const string c_windowTopName = "WindowTop";
        private const string c_windowLeftName = "WindowLeft";

        private readonly Configuration m_config;
        private MainWindow m_mainWindow;

        /// <summary>
        /// Orientation seen at the last load or display change; OnDisplaySettingsChanged compares
        /// against it to detect a switch.
        /// </summary>
        private bool m_isPortraitModeOn;

        /// <summary>
        /// A square screen counts as landscape.
        /// </summary>
        private bool IsDisplayInPortraitMode
        {
            get
            {
                return (SystemParameters.PrimaryScreenHeight > SystemParameters.PrimaryScreenWidth);
            }
        }

        public MainWindowSettings(Configuration config)
        {
            // It's important that this constructor does not execute anything that is time consuming. Otherwise, the initial Reader screen will be displayed after the main library screen.
            m_config = config;
        }

        public void OnMainWindowLoaded(MainWindow mainWindow)
        {
            lock (this)
            {
                m_mainWindow = mainWindow;
                m_isPortraitModeOn = IsDisplayInPortraitMode;

                // A saved maximized flag wins over orientation; otherwise portrait fills the work
                // area and landscape restores the saved bounds.
                if (ConfigurationSettingsUtil.GetBoolSettingValue(m_config, c_isWindowMaximizedName))
                {
                    mainWindow.WindowState = WindowState.Maximized;
                }
                else if (m_isPortraitModeOn)
                {
                    ChangeWindowSizeForPortrait();
                }
                else
                {
                    RestoreWindowSettings();
                }
            }
        }

        public void OnMainWindowClosed()
        {
            lock (this)
            {
                // When maximized only the flag is saved, leaving the earlier bounds in place for
                // the next start that isn't maximized; in portrait nothing is saved.
                if (m_mainWindow.WindowState == WindowState.Maximized)
                {
                    ConfigurationSettingsUtil.SaveSetting(m_config, c_isWindowMaximizedName, true);
                }
                else if (!m_isPortraitModeOn)
                {
                    SaveWindowSettings();
                }
            }
        }

        public void OnDisplaySettingsChanged() {
            lock (this)
            {
                bool wasPortraitModeOn = m_isPortraitModeOn;
                // Updated before the maximized check, so orientation stays tracked while the
                // window is maximized even though no resize happens then.
                m_isPortraitModeOn = IsDisplayInPortraitMode;

                if (m_mainWindow.WindowState == WindowState.Maximized)
                {
                    return;
                }

                // Entering portrait saves the current landscape bounds before stretching the
                // window, so that leaving portrait can restore them.
                if (!wasPortraitModeOn && m_isPortraitModeOn)
                {
                    SaveWindowSettings();
                    ChangeWindowSizeForPortrait();
                }
                else if (wasPortraitModeOn && !m_isPortraitModeOn)
                {
                    RestoreWindowSettings();
                }
                // else, portrait mode hasn't changed. Nothing to do.
            }
        }

        /// <summary>
        /// Also clears the maximized flag, and each value is saved to disk separately.
        /// </summary>
        private void SaveWindowSettings()
        {
            ConfigurationSettingsUtil.SaveSetting(m_config, c_isWindowMaximizedName, false);
            ConfigurationSettingsUtil.SaveSetting(m_config, c_windowHeightName, m_mainWindow.Height);
            ConfigurationSettingsUtil.SaveSetting(m_config, c_windowWidthName, m_mainWindow.Width);
            ConfigurationSettingsUtil.SaveSetting(m_config, c_windowTopName, m_mainWindow.Top);
            ConfigurationSettingsUtil.SaveSetting(m_config, c_windowLeftName, m_mainWindow.Left);
        }

        /// <summary>
        /// Does nothing unless all four values are stored and parse, leaving the window's existing
        /// size and position.
        /// </summary>
        private void RestoreWindowSettings()
        {
            double? height = ConfigurationSettingsUtil.GetDoubleSettingValue(m_config, c_windowHeightName);
            double? width = ConfigurationSettingsUtil.GetDoubleSettingValue(m_config, c_windowWidthName);
            double? top = ConfigurationSettingsUtil.GetDoubleSettingValue(m_config, c_windowTopName);
            double? left = ConfigurationSettingsUtil.GetDoubleSettingValue(m_config, c_windowLeftName);

            if ((height == null) || (width == null) || (top == null) || (left == null))
            {
                return;
            }

            if (height.Value > SystemParameters.VirtualScreenHeight)
            {
                height = SystemParameters.VirtualScreenHeight;
            }

            if (width.Value > SystemParameters.VirtualScreenWidth)
            {
                width = SystemParameters.VirtualScreenWidth;
            }

            // Keeps at least half the window on the virtual screen, measured from 0,0. On a
            // 1080-high screen, a saved top of 700 with height 600 stays (700 + 300 is not over
            // 1080), while a top of 900 gives 1200 and is moved to 480 so the bottom meets the
            // edge.
            if (top.Value + height.Value / 2 > SystemParameters.VirtualScreenHeight)
            {
                top = SystemParameters.VirtualScreenHeight - height.Value;
            }

            // Negative positions are pulled to 0, so a window saved on a monitor left of or above
            // the primary one comes back at 0.
            if (top.Value < 0)
            {
                top = 0;
            }

            if (left.Value + width.Value / 2 > SystemParameters.VirtualScreenWidth)
            {
                left = SystemParameters.VirtualScreenWidth - width.Value;
            }

            if (left.Value < 0)
            {
                left = 0;
            }

            m_mainWindow.Height = height.Value;
            m_mainWindow.Width = width.Value;
            m_mainWindow.Top = top.Value;
            m_mainWindow.Left = left.Value;
        }

        /// <summary>
        /// Stretches the window to the work area's width and height with its corner at 0,0.
        /// </summary>
        private void ChangeWindowSizeForPortrait()
        {
            m_mainWindow.Left = 0;
            m_mainWindow.Top = 0;
            m_mainWindow.Width = SystemParameters.WorkArea.Width;
            m_mainWindow.Height = SystemParameters.WorkArea.Height;
        }
    }
}
