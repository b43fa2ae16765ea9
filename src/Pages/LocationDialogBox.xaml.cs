/*
 * Dialog that moves the reader to a page number typed by the user. It shows the total page count
 * and accepts only an integer inside the view model's human-readable range. It closes on success
 * and otherwise stays open for another try.
 */
using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Interaction logic for LocationDialogBox.xaml
    /// </summary>
    public partial class LocationDialogBox
    {
        private readonly ReaderViewModel m_viewModel;

        public LocationDialogBox(ReaderViewModel viewModel)
        {
            InitializeComponent();

            m_viewModel = viewModel;
            LastPageText.Text = m_viewModel.TotalPagesText;

            LocationTextBox.Focus();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Only a successful jump closes the dialog. Any rejection keeps it open and puts focus
            // back in the now empty box.
            if (TryGoToLocation())
            {
                Close();
                return;
            }
            LocationTextBox.Focus();
        }

        private bool TryGoToLocation()
        {
            if (string.IsNullOrEmpty(LocationTextBox.Text))
            {
                return false;
            }

            var locationText = LocationTextBox.Text;
            // The box is cleared before parsing, so every rejected entry is wiped. For example,
            // "abc" fails at int.TryParse, and a number outside the range fails at the range
            // check.
            LocationTextBox.Clear();

            int locationNumber;
            if (!int.TryParse(locationText, out locationNumber))
            {
                return false;
            }

            if (!m_viewModel.IsPageWithinHumanReadableRange(locationNumber))
            {
                return false;
            }
            else
            {
                // For example, typing "12" when 12 is inside the range parses to 12, and the view
                // model goes to that page.
                m_viewModel.GoToHumanReadablePage(locationNumber);
                return true;
            }
        }
    }
}
