/*
 * Backs the advanced settings dialog. It wraps each tab's panels in an ISettingTab so switching
 * tabs only toggles visibility, and it pairs each of three cloud servers with its radio button.
 * Authorization, sync, default-account and server changes feed into shared activation and
 * cloud-service singletons. Server choice and sync state are held in fields and written to
 * persistent settings only when Save is clicked. Tab order in the list box must match the order of
 * the tab objects, because the selected index is used directly as an index into m_tabs.
 */
using System;
using System.Windows;
using System.Text;
using System.Windows.Controls;
using System.Web;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Documents;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;



namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// A tab backed by a single panel.
    /// </summary>
    public class RegularSettingTab : ISettingTab
    {
        private readonly StackPanel m_settingTab;

        public bool IsVisible
        {
            get { return m_settingTab.Visibility == Visibility.Visible; }
            set
            {
                // Hidden keeps the panel's layout space; it only stops drawing it.
                m_settingTab.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public RegularSettingTab(StackPanel settingTab)
        {
            m_settingTab = settingTab;
        }
    }

    public class AuthorizationSettingTab : ISettingTab
    {
        private readonly StackPanel m_authorizeSettingTab;
        private readonly StackPanel m_deauthorizeSettingTab;

        public bool IsVisible
        {
            // The tab counts as visible if either of its two panels is showing.
            get { return m_authorizeSettingTab.Visibility == Visibility.Visible || m_deauthorizeSettingTab.Visibility == Visibility.Visible; }
            set
            {
                if (!value)
                {
                    m_authorizeSettingTab.Visibility = Visibility.Collapsed;
                    m_deauthorizeSettingTab.Visibility = Visibility.Collapsed;
                    return;
                }
                // Setting true picks a panel from the current activation state, so setting it
                // again after activation changes swaps the authorize and deauthorize panels.
                bool activated = App.Instance.Activator.IsActivated();
                if (activated)
                {
                    m_deauthorizeSettingTab.Visibility = Visibility.Visible;
                    m_authorizeSettingTab.Visibility = Visibility.Collapsed;
                    return;
                }
                m_authorizeSettingTab.Visibility = Visibility.Visible;
                m_deauthorizeSettingTab.Visibility = Visibility.Collapsed;
            }
       }

        public AuthorizationSettingTab(StackPanel authorizeSettingTab, StackPanel deauthorizeSettingTab)
        {
            m_authorizeSettingTab = authorizeSettingTab;
            m_deauthorizeSettingTab = deauthorizeSettingTab;
        }
    }

    /// <summary>
    /// Pairs a server address from AppSettings with the radio button that selects it.
    /// </summary>
    public class CloudServerChoice
    {
        private readonly string m_server;
        private readonly RadioButton m_radioButton;

        public string Server
        {
            get { return m_server; }
        }

        public CloudServerChoice(string server, RadioButton radioButton)
        {
            m_server = server;
            m_radioButton = radioButton;
        }

        public void SetChecked()
        {
            m_radioButton.IsChecked = true;
        }
    }

    public partial class AdvancedSettingsDialogBox : ReaderDialog
    {
        /// <summary>
        /// Index of the first tab added in the constructor, which is always the authorization tab.
        /// </summary>
        private const int c_defaultTabIndex = 0;
        private readonly ISettingTab[] m_tabs;
        private int m_currentlyActiveTab;
        /// <summary>
        /// Index into m_servers of the last radio button checked, with 0, 1 and 2 matching the
        /// three handlers below; it is saved only if m_serverSelected is set.
        /// </summary>
        private int m_currentlyCheckedServer;
        private CloudServerChoice[] m_servers;
        /// <summary>
        /// Set when a server radio button is checked, so that Save writes the index and resets the
        /// cloud server only after a real choice.
        /// </summary>
        private bool m_serverSelected;

        public AdvancedSettingsDialogBox()
        {
            InitializeComponent();

            var tabs = new List<ISettingTab>();

            // Each item added to TabList is followed by its matching tab object, which keeps the
            // list index and the array index aligned.
            TabList.Items.Add(App.GetString("AuthorizationTab"));
            tabs.Add(new AuthorizationSettingTab(AuthorizationTab, DeauthorizationTab));

            string suppressSyncSetting = App.GetString("SuppressSyncTab");
            // Any value other than exactly "true", including null or empty, shows the sync tab.
            if (string.IsNullOrEmpty(suppressSyncSetting) || suppressSyncSetting != "true")
            {
                TabList.Items.Add(App.GetString("SyncTab"));
                tabs.Add(new RegularSettingTab(SyncTab));
            }

            // The updates tab appears only when a message server URL is configured.
            if (!String.IsNullOrEmpty(App.GetString("MessageServerUrl")))
            {
                TabList.Items.Add(App.GetString("UpdateTab"));
                tabs.Add(new RegularSettingTab(UpdatesTab));
            }

            m_tabs = tabs.ToArray();
            m_servers = new[] { new CloudServerChoice(AppSettings.GetCloudServer(0), MainSyncServerRadioButton),
                                new CloudServerChoice(AppSettings.GetCloudServer(1), TestSyncServerRadioButton),
                                new CloudServerChoice(AppSettings.GetCloudServer(2), TimSyncServerRadioButton) };
            // Pre-checks the radio button for the stored server index; the array order fixes 0, 1
            // and 2 as the main, test and Tim servers.
            m_servers[PersistentSettings.Instance.AnalyticsServerIndex].SetChecked();
            m_currentlyActiveTab = c_defaultTabIndex;
            m_tabs[m_currentlyActiveTab].IsVisible = true;
            TabList.SelectedIndex = m_currentlyActiveTab;
        }

        /// <summary>
        /// Rebuilds the account list. The first activation entry is drawn in bold inside a
        /// TextBlock and the rest are added as plain strings. For three accounts, that gives one
        /// bold line, two plain lines and a visible change-default button.
        /// </summary>
        private void RefreshUserIdsList()
        {
            IdsList.Items.Clear();

            ActivationInfo[] activationInfos = App.Instance.Activator.GetActivationInfos();

            if (activationInfos.Length > 0)
            {
                TextBlock txtBlock = new TextBlock();
                txtBlock.Inlines.Add(new Bold(new Run(" " + String.Format(
                    App.GetString("AddAccountUsernameMask"), 
                    activationInfos[0].Username, activationInfos[0].Authority))));
                IdsList.Items.Add(txtBlock);
                
                for (int i = 1; i < activationInfos.Length; i++)
                {
                     IdsList.Items.Add(" " + String.Format(
                    App.GetString("AddAccountUsernameMask"),
                    activationInfos[i].Username, activationInfos[i].Authority));
                }
            }
            // Choosing a default only makes sense when more than one account exists.
            ChangeDefaultButton.Visibility = ( activationInfos.Length > 1 ) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            PageSyncCheckBox.IsChecked = PersistentSettings.Instance.SyncEnabled;
            SyncAdobeIdTextBlock.Text = App.Instance.Activator.GetFirstUsername();
            RefreshUserIdsList();
            RefreshSyncCheckBoxVisibility();
        }

        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection yields -1, which would be an invalid array index, so it is
            // ignored and the current tab stays shown.
            if (TabList.SelectedIndex < 0)
            {
                return;
            }
            m_tabs[m_currentlyActiveTab].IsVisible = false;
            m_currentlyActiveTab = TabList.SelectedIndex;
            m_tabs[m_currentlyActiveTab].IsVisible = true;
        }

        private void OnChangeDefaultClick(object sender, RoutedEventArgs e)
        {
            var dialogBox = new ChangeDefaultAccountDialogBox{Owner = this};
            dialogBox.ShowDialog();
            // An empty id means no account was chosen, and picking the account that is already
            // primary is also skipped. In either case the list and the cloud default are left
            // untouched.
            if (!String.IsNullOrEmpty(dialogBox.DefaultUserId) &&
                PersistentSettings.Instance.PrimaryUserId != dialogBox.DefaultUserId)
            {
                App.Instance.Activator.ChangePrimaryAccount(dialogBox.DefaultUserId);
                RefreshUserIdsList();
                CloudService.Instance.ResetDefaultAccount();
            }
        }

        private void OnDeauthorizeClick(object sender, RoutedEventArgs e)
        {
            App.Instance.Activator.Deactivate();
            CloudService.Instance.AccessTokenKeeper.ResetToken();

            // Re-setting the current tab visible makes the authorization tab re-read the
            // now-deactivated state and show its authorize panel.
            m_tabs[m_currentlyActiveTab].IsVisible = true;
            RefreshSyncCheckBoxVisibility();
        }

        private void OnAuthorizeClick(object sender, RoutedEventArgs e)
        {
            var authController = new AuthorizationDialogController(new SimpleAuthorizationDialogBoxFactory(false, false, this), null);
            authController.DisplayDialog();
            // A cancelled authorization leaves all of the dialog's state as it was.
            if(!authController.ActivationCancelled)
            {
                SyncAdobeIdTextBlock.Text = App.Instance.Activator.GetFirstUsername();
                RefreshUserIdsList();

                m_tabs[m_currentlyActiveTab].IsVisible = true;
                RefreshSyncCheckBoxVisibility();
                // Sync is switched on by default only when authorization actually left the app
                // activated.
                if (App.Instance.Activator.IsActivated())
                {
                    PageSyncCheckBox.IsChecked = true;
                }
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // The window closes first; the settings below are still written from the control
            // values afterwards.
            Close();

            if (m_serverSelected)
            {
                PersistentSettings.Instance.AnalyticsServerIndex = m_currentlyCheckedServer;
                m_serverSelected = false;
                CloudService.Instance.ResetCloudServer();
            }

            // The checkbox is disabled whenever the app is not activated, so in that state the
            // stored sync setting is left unchanged.
            if (PageSyncCheckBox.IsEnabled)
            {
                bool oldSetting = PersistentSettings.Instance.SyncEnabled;
                // A null (indeterminate) checkbox state counts as off.
                PersistentSettings.Instance.SyncEnabled = PageSyncCheckBox.IsChecked.HasValue &&
                                                          PageSyncCheckBox.IsChecked.Value;

                // The login check runs only on a change from off to on. For example, saving with
                // sync already on does nothing, and turning sync off never triggers a login.
                if (oldSetting != PersistentSettings.Instance.SyncEnabled &&
                    PersistentSettings.Instance.SyncEnabled)
                {
                    // Don't sync anything, just login. 
                    CloudService.Instance.CheckAnalyticsLogin();
                }
            }
        }

        private void OnMainServerRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            SwitchCheckedCloudServer(0);
        }

        private void OnTestServerRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            SwitchCheckedCloudServer(1);
        }

        private void OnTimServerRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            SwitchCheckedCloudServer(2);
        }

        /// <summary>
        /// Shows the chosen server's address and records it as a pending change for Save.
        /// </summary>
        private void SwitchCheckedCloudServer(int newIndex)
        {
            m_currentlyCheckedServer = newIndex;
            SyncServerTextBox.Text = m_servers[m_currentlyCheckedServer].Server;
            m_serverSelected = true;
        }

        /// <summary>
        /// Sends an empty analytics container through the analytics engine's synchronous add-event
        /// call.
        /// </summary>
        private void OnUploadMetricsClick(object sender, RoutedEventArgs e)
        {
            AnalyticsDataContainer analyticsDataContainer = new AnalyticsDataContainer();
            AnalyticsEngine.Instance.SyncAddAnalyticsEvent(analyticsDataContainer, true);
        }


        private void OnViewMeticsClick(object sender, RoutedEventArgs e)
        {
            // Without an access token there is no user id or signature to build the URL, so the
            // click does nothing.
            if (CloudService.Instance.AccessTokenKeeper.Token == null)
            {
                return;
            }
            // The mask receives the server domain, user id, URL-encoded HMAC and expiration. Only
            // the HMAC is encoded, so any characters reserved in URLs survive inside the query.
            string accessInfoUrl = String.Format(App.GetString("ViewMetricsUrlMask"),
                                                 CloudService.Instance.ServerDomain,
                                                 CloudService.Instance.AccessTokenKeeper.Token.UserId,
                                                 HttpUtility.UrlEncode(CloudService.Instance.AccessTokenKeeper.Token.Hmac),
                                                 CloudService.Instance.AccessTokenKeeper.Token.Expiration);
            Process.Start(accessInfoUrl);
        }

        private void OnCheckForUpdatesClick(object sender, RoutedEventArgs e)
        {
            // Asks the library page's message center to check for messages now, passing true.
            App.Instance.LibraryPage.MessageCenter.CheckMessages(true);
        }

        /// <summary>
        /// Besides toggling the labels, this unchecks and disables the sync checkbox when not
        /// activated. That is what keeps OnSaveClick from writing a sync setting.
        /// </summary>
        private void RefreshSyncCheckBoxVisibility()
        {
            bool isActivated = App.Instance.Activator.IsActivated();
            if (isActivated)
            {
                DeactivatedSyncTextBox.Visibility = Visibility.Collapsed;
                AdobeIdLabelPanel.Visibility = Visibility.Visible;
                PageSyncCheckBox.IsEnabled = true;
            }
            else
            {
                AdobeIdLabelPanel.Visibility = Visibility.Collapsed;
                DeactivatedSyncTextBox.Visibility = Visibility.Visible;
                PageSyncCheckBox.IsChecked = false;
                PageSyncCheckBox.IsEnabled = false;
            }
        }
    }
}
