#region Using directives

using System;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.ViewModels;


#endregion

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Fennovan Link command that opens a book in the library or triggers a fulfilment of a document if a book is not
    /// found and fulfill arguments are associated to it.
    /// </summary>
    public class FennovanLinkReadCommand : FennovanLinkCommand
    {
        /// <summary>
        /// Delegate used when opening a library item.
        /// </summary>
        /// <param name="selectedBook">the library item to be open</param>
        private delegate void PerformOpenSelectedBook(DocumentLibraryItem selectedBook);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="arguments">the command arguments</param>
        /// <param name="viewModel">the library VM</param>
        /// <param name="dispatcher">the dispatcher to use when delegating execution from worker threads</param>
        /// <param name="isInternalWebBrowsing">true if this command is executed in the context of an internal web browsing drop target; false otherwise</param>
        public FennovanLinkReadCommand(FennovanLinkCommandArguments arguments, LibraryViewModel viewModel, Dispatcher dispatcher, bool isInternalWebBrowsing)
            : base(arguments, viewModel, dispatcher, isInternalWebBrowsing)
        {
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <returns>true if execution ended successfully; false otherwise.</returns>
        public override bool Execute()
        {
            // Is the arguments well formed
            FennovanLinkReadCommandArguments args = Arguments as FennovanLinkReadCommandArguments;
            if (args == null || !args.IsValid)
            {
                return false;
            }

            // Find the book
            DocumentLibraryItem book = ViewModel.QueryLibraryItem(args);
            if (book != null)
            {
                // Invoke the open on the main UI thread
                PerformOpenSelectedBook openSelectedBook = OpenSelectedBook;
                Dispatcher.Invoke(openSelectedBook, book);
                return true;
            }

            // Found nothing, but is there a fulfill argument string
            if (args.FulfillArguments == null || !args.FulfillArguments.IsValid) {
                Dispatcher.Invoke(ShowBookNotFound);
                return true; // processing is considered successful
            }

            // Execute the fulfill command
            FennovanLinkFileAcquisitionCommand fulfillCommand = 
                new FennovanLinkFulfillCommand(args.FulfillArguments, ViewModel, Dispatcher, IsInternalWebBrowsing, true);
            if (!fulfillCommand.Execute()) {
                Dispatcher.Invoke(ShowFulfillmentCouldNotStart);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Goes to the document if found in the library.
        /// </summary>
        /// <param name="selectedBook">the found document</param>
        private void OpenSelectedBook(DocumentLibraryItem selectedBook)
        {
            if (App.Instance.DocumentPage.OpenLibraryItem(selectedBook))
            {
                ViewModel.NowReadingItem = selectedBook;
                (App.Instance.MainWindow as NavigationWindow).NavigationService.Navigate(App.Instance.DocumentPage);
            }
        }

        /// <summary>
        /// Shows a message doxes stating that the book could not be found.
        /// </summary>
        private void ShowBookNotFound()
        {
            App.DisplaySimpleMessage("ReadBookNotFoundTitle", "ReadBookNotFoundMessage");
        }

        /// <summary>
        /// Shows a message box stating that fulfillment could not be started.
        /// </summary>
        private void ShowFulfillmentCouldNotStart()
        {
            App.DisplaySimpleMessage("ReadBookFulfillmentCannotStartTitle", "ReadBookFulfillmentCannotStartMessage");
        }
    }
}
