namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// What ConfirmationDialogBox asks the user to confirm.
    /// </summary>
    public enum ConfirmationDialogs
    {
        Delete,
        Return
    }
}
