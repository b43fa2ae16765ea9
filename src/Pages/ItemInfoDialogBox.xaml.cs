/*
 * Shows a dialog describing one library item and offers read, return and delete actions on it. The
 * constructor fills the common fields, then picks one of three helpers by ItemType to fill or hide
 * the fields for that kind of item. Each button handler closes the dialog before acting. Return
 * and delete first ask for confirmation through a ConfirmationDialogBox, and a confirmed delete or
 * a successful return removes the item through the view model.
 */
using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Online;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Interaction logic for ItemInfoDialogBox.xaml
    /// </summary>
    public partial class ItemInfoDialogBox : ReaderDialog
    {
        /// <summary>
        /// The item, page and view model are kept from the constructor so the button handlers can
        /// act on them after the fields are filled.
        /// </summary>
        private readonly LibraryItem m_libraryItem;
        private readonly ILibraryPage m_libraryPage;
        private readonly LibraryViewModel m_viewModel;

        public ItemInfoDialogBox(LibraryItem libraryItem, ILibraryPage libraryPage, LibraryViewModel viewModel)
        {
            this.InitializeComponent();

            m_libraryItem = libraryItem;
            m_libraryPage = libraryPage;
            m_viewModel = viewModel;

            TitleTextBox.Text = m_libraryItem.Name;
            FormatTextBox.Text = m_libraryItem.TypeCharacteristics.TypeName;
            AddedDateTextBox.Text = AppSettings.ConvertDateTimeToFormattedString(m_libraryItem.AddDate.ToLocalTime());
            // The return button appears only for items carrying a loan expiration date, so
            // OnReturnClick is reachable only for those.
            ReturnButton.Visibility = m_libraryItem.LoanExpirationDate.HasValue ? Visibility.Visible : Visibility.Collapsed;

            switch (m_libraryItem.ItemType)
            {
                case LibraryItemType.Document:
                    // The `as` cast gives null when the object is not a DocumentLibraryItem, so
                    // each helper relies on ItemType matching the runtime subclass.
                    FillFieldsForValidDocument(m_libraryItem as DocumentLibraryItem);
                    break;

                case LibraryItemType.UnloadedDocument:
                    RemoveFieldsForUnloadedDocument();
                    break;

                case LibraryItemType.BookLink:
                    FillFieldsForBooklink(m_libraryItem as BookLinkLibraryItem);
                    break;

                // Any other ItemType stops construction, so no dialog exists for it.
                default:
                    throw new ArgumentException("The \"libraryItem\" parameter is not of a type that ItemInfoDialogBox can deal with.");
            }
        }

        void FillFieldsForBooklink(BookLinkLibraryItem bookLinkLibraryItem)
        {
            AuthorTextBox.Text = bookLinkLibraryItem.Author;
            PublisherRun.Text = bookLinkLibraryItem.Record.Data.publisher;
            // DateTime.MinValue marks a book link that has never been read; instead of showing
            // that date, the label and box are hidden.
            if (bookLinkLibraryItem.Record.LastRead != System.DateTime.MinValue)
            {
                LastReadDateTextBox.Text = AppSettings.ConvertDateTimeToFormattedString(bookLinkLibraryItem.Record.LastRead);
            }
            else
            {
                LastReadDateLabel.Visibility = Visibility.Hidden;
                LastReadDateTextBox.Visibility = Visibility.Hidden;
            }
            // Book links carry no reading position here, so location and percentage are hidden.
            LocationLabel.Visibility = Visibility.Hidden;
            ItemPercentageTextBox.Visibility = Visibility.Hidden;
        }

        private void FillFieldsForValidDocument(DocumentLibraryItem docItem)
        {
            AuthorTextBox.Text = docItem.Author;
            PublisherRun.Text = docItem.ContentRecord.Metadata.Publisher;
            LoanRemainingDaysTextBox.Text = docItem.GetLoanExpirationTime(false);
            if (docItem.LoanExpirationDate.HasValue)
            {
                //	Now format and display loan expiration date/time and local time.
                //
                System.DateTime loanExpirationDateLocal = docItem.LoanExpirationDate.Value;

                // The ExpirationDateMask resource receives the formatted expiration date as its
                // single argument.
                LoanExpirationDateTextBox.Text = string.Format(
                    App.GetString("ExpirationDateMask"),
                    AppSettings.ConvertDateTimeToFormattedString(loanExpirationDateLocal));
            }

            // A null LastRead means the document has no saved reading state, so the date, position
            // and percentage fields keep their XAML defaults.
            if (docItem.ContentRecord.LastRead != null)
            {
                LastReadDateTextBox.Text = AppSettings.ConvertDateTimeToFormattedString(docItem.ContentRecord.LastRead.Date.ToLocalTime());
                long lastPageNumberAsLong;
                // A stored page number that does not parse throws, which aborts construction of
                // the dialog.
                if (!long.TryParse(docItem.ContentRecord.LastRead.LastPageNumber, out lastPageNumberAsLong))
                    throw new InvalidDataException("Somehow we saved a last page number that cannot be parsed as a number.");

                // Prior to polish, we were saving the last_page number as page you finished on.
                // After polish, the convention is that last_page stores the index of the last
                // page that you're done seeing.  If you've completed your book, the difference is
                // quite obvious: the last_page will be the last index of the book, which is 1 less
                // than the page count.  However, if you're in the middle of a book, you've only read
                // through to the (last_page - 1) index'ed page, despite the fact that you're looking at page last_page.
                // Thus, this display code should consider last_page to be the index of the thing you're reading.
                lastPageNumberAsLong += 1;
                
                ItemPositionRun.Text = string.Format(
                    App.GetString("NowReadingPositionMask"),
                    lastPageNumberAsLong.ToString(), 
                    docItem.ContentRecord.PrivateData.PageCount.ToString());

                // Worked example: a stored index of 9 becomes 10 above; with PageCount 30, 10 / 30
                // * 100 is 33.33, and the cast to long truncates it to 33.
                long percentage = (long)(((double)lastPageNumberAsLong / docItem.ContentRecord.PrivateData.PageCount) * 100.0);
                ItemPercentageRun.Text = string.Format(App.GetString("PercentageMask"), percentage);
            }
        }

        /// <summary>
        /// Publisher, last-read and position fields are hidden because an unloaded document has no
        /// content record to fill them from.
        /// </summary>
        void RemoveFieldsForUnloadedDocument()
        {
            PublisherTextBox.Visibility = Visibility.Hidden;
            LastReadDateLabel.Visibility = Visibility.Hidden;
            LastReadDateTextBox.Visibility = Visibility.Hidden;
            LocationLabel.Visibility = Visibility.Hidden;
            ItemPercentageTextBox.Visibility = Visibility.Hidden;
        }

        private void OnReadClick(object sender, RoutedEventArgs e)
        {
            // The dialog closes first, then the library page opens the item.
            Close();
            m_libraryPage.OpenBook(m_libraryItem);
        }

        private void OnReturnClick(object sender, RoutedEventArgs e)
        {
            bool? userIsSureAboutReturningLoanedBook
                = new ConfirmationDialogBox(ConfirmationDialogs.Return) { Owner = Owner }.ShowDialog();

            // A null result from ShowDialog, as when the confirmation is dismissed, counts as a
            // refusal, just like false.
            if (!userIsSureAboutReturningLoanedBook.HasValue || !userIsSureAboutReturningLoanedBook.Value)
                return;

            Close();
            // The loan id is read from the document's private data, and the using block disposes
            // the LoanReturner after the single return attempt.
            using (LoanReturner loanReturner = new LoanReturner((m_libraryItem as DocumentLibraryItem).ContentRecord.PrivateData.LoanId))
            {
                if (!loanReturner.ReturnLoan())
                    App.DisplaySimpleMessage("LoanedBookMessageTitle", "FailedToReturnLoanedBook");
                else
                {
                    App.DisplaySimpleMessage("LoanedBookMessageTitle", "LoanedBookSuccessfullyReturned");
                    // The book is deleted from the library only after a successful return; on
                    // failure it stays and only a message is shown.
                    m_viewModel.DeleteBook(m_libraryItem);
                }
            }
        }

        private void OnDeleteClick(object sender, RoutedEventArgs e)
        {
            bool? userIsSureAboutDeletingBook = new ConfirmationDialogBox(ConfirmationDialogs.Delete) { Owner = Owner }.ShowDialog();
            // Only an explicit true confirms; after that the dialog closes and the view model
            // deletes the item.
            if (userIsSureAboutDeletingBook.HasValue && userIsSureAboutDeletingBook.Value)
            {
                Close();
                m_viewModel.DeleteBook(m_libraryItem);
            }
        }
    }
}
