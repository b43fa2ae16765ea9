using System;
using System.Windows;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// Base of the authorization dialogs: it links the dialog to its view model, which loads the
    /// sign-in list and closes the dialog when there is no connection, and it accepts OK only
    /// when a login and a password were given and the dialog's own conditions hold.
    /// </summary>
    public abstract class AuthorizationDialogBox : ReaderDialog, IAuthorizationDialogBox
    {
        protected abstract AuthorizationViewModel ViewModel { get; }

        public abstract string LoginId { get; }

        public abstract string Password { get; }

        public abstract string VendorId { get; }

        protected abstract bool CheckExtraConditions();

        public abstract void DisplayNoInternetConnection();

        public void CloseDialog()
        {
            Close();
        }

        /// <summary>
        /// Called by the derived dialog once its components exist.
        /// </summary>
        protected void Initialize()
        {
            AuthorizationViewModel viewModel = ViewModel;
            viewModel.AuthorizationDialogBox = this;
            viewModel.PopulateSignInDescriptors(Dispatcher);
        }

        protected void DisplayWarningMessage(string titleResourceId, string messageResourceId)
        {
            new AppMessageDialogBox(App.GetString(titleResourceId), App.GetString(messageResourceId))
            {
                Owner = this
            }.ShowDialog();
        }

        /// <summary>
        /// A true result closes the dialog; otherwise it stays open with DialogResult unset.
        /// </summary>
        protected virtual void OnOkClick(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrEmpty(LoginId) || String.IsNullOrEmpty(Password))
            {
                DisplayWarningMessage("MissingCredentialsTitle", "MissingCredentialsMessage");
                return;
            }
            if (!CheckExtraConditions())
            {
                return;
            }
            DialogResult = true;
        }
    }
}
