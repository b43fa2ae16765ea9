/*
 * Shows a progress dialog whose title and message are looked up from resource ids through
 * App.GetString; the class adds no other behaviour.
 */
using System.Windows;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.Reader;

namespace Fennovan.JalsaVel.Pages
{
    public partial class FulfillmentProgressDialogBox : ReaderDialog
    {
        public FulfillmentProgressDialogBox(string progressTitleResourceId, string progressMessageResourceId)
        {
            InitializeComponent();
            ProgressTitle.Text = App.GetString(progressTitleResourceId);
            ProgressMessage.Text = App.GetString(progressMessageResourceId);
        }
    }
}
