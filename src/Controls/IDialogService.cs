namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// Keeps count of the dialogs that are open, so work that would open another can wait.
    /// </summary>
    public interface IDialogService
    {
        void NewDialogOpened();

        void DialogClosed();
    }
}
