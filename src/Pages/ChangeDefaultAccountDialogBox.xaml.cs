/*
 * Lets the user pick the default account from every activation entry. Each list item pairs the
 * formatted name and authority with the user id. The chosen id is exposed through DefaultUserId
 * once the dialog closes, and stays empty unless OK is clicked with an account selected.
 */
using System;
using System.Windows;
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Pages
{
    public class AccountItem
    {
        private readonly string m_text;
        private readonly string m_userId;

        public string Text
        {
            get { return m_text; }
        }

        public string UserId
        {
            get { return m_userId; }
        }

        /// <summary>
        /// Formats the display text from the app's ChangeDefaultAccountMask string and keeps the
        /// user id for the caller.
        /// </summary>
        public AccountItem(ActivationInfo activationInfo)
        {
            m_text = String.Format(App.GetString("ChangeDefaultAccountMask"),
                activationInfo.Username, activationInfo.Authority);
            m_userId = activationInfo.UserId;
        }
    }

    public partial class ChangeDefaultAccountDialogBox : ReaderDialog
    {
        public string DefaultUserId { get; private set; }

        public ChangeDefaultAccountDialogBox()
        {
            InitializeComponent();

            var activationInfos = App.Instance.Activator.GetActivationInfos();
            // An empty activation list throws, so callers must only open this dialog when accounts
            // exist.
            if (activationInfos.Length < 1)
            {
                throw new InvalidOperationException("You shouldn't call the ChangeDefaultAccount dialog box if you have only one (or less) user account.");
            }
            foreach (var activationInfo in activationInfos)
            {
                AccountList.Items.Add(new AccountItem(activationInfo));
            }
            // The first entry starts selected, so OK normally returns an id.
            AccountList.SelectedIndex = 0;
            // Closing without OK leaves this empty, which callers read as no choice.
            DefaultUserId = String.Empty;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            var accountItem = AccountList.SelectedItem as AccountItem;
            // A missing or non-AccountItem selection also yields the empty string.
            DefaultUserId = accountItem != null ? accountItem.UserId : String.Empty;
            Close();
        }
    }
}
