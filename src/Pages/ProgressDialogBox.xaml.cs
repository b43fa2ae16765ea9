/*
 * Shows a message while a function supplied by the caller runs on a BackgroundWorker. When the
 * work finishes, the dialog closes itself and reports a generic error if the function threw or
 * returned false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.Reader;
using System.Windows.Markup;
using Fennovan.JalsaVel.Controls;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Interaction logic for ProgressDialogBox.xaml
    /// </summary>
    public partial class ProgressDialogBox : ReaderDialog
    {
        private readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
        private Func<bool> workToComplete;

        public ProgressDialogBox()
        {
            InitializeComponent();
        }

        public string Message
        {
            get
            {
                return ProgressMessage.Text;
            }
            set
            {
                ProgressMessage.Text = value;
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
        }

        public void ExecuteWork(Func<bool> work)
        {
            workToComplete = work;
            // Both handlers are attached before RunWorkerAsync starts the work. Show is non-modal,
            // so ExecuteWork returns while the work is still running.
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;
            backgroundWorker.RunWorkerAsync();
            Show();
        }

        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Close();
            // e.Result is read only when e.Error is null, because the || stops first on an error,
            // and reading Result after an exception would throw.
            if (e.Error != null || !(bool)e.Result)
            {
                ErrorHandler.Instance.ShowAppErrorMessage(ErrorCode.UnknownError);
            }
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on a worker thread, so the supplied function must not touch this dialog's
            // controls.
            e.Result = workToComplete();
        }
    }
}
