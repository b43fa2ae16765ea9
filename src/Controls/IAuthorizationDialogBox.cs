namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// What the authorization view model asks of its dialog when the sign-in list can't be had.
    /// </summary>
    public interface IAuthorizationDialogBox
    {
        void DisplayNoInternetConnection();

        void CloseDialog();
    }
}
