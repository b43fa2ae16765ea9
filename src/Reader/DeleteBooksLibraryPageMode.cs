using System;
using System.Linq;
using System.Diagnostics;
using Fennovan.JalsaVel.Pages;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// When on this page mode we can only delete items from the library and go back to library
    /// mode. While in this mode we will not respond to any event that might take us to the 
    /// document page, open a file in the library or triggers fulfillment, or to any acquisition
    /// type of events.
    /// </summary>
    public class DeleteBooksLibraryPageMode : LibraryPageMode
    {
        /// <summary>
        /// Should selecttion be allowed from the list/thumbnail views when on this page mode?
        /// For now, no.
        /// </summary>
        public override bool IsItemListSelectable { get { return false; } }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="libraryPage">the library page to control</param>
        public DeleteBooksLibraryPageMode(ILibraryPage libraryPage)
            : base(libraryPage)
        {
        }

        /// <summary>
        /// Opening a file from disk, i.e. the Open ACSM File of Open Local Document. This will process the command,
        /// but will cause a return to the Library page mode.
        /// </summary>
        /// <returns>true if should process the command, in this case recovering the library page mode in the process; false otherwise</returns>
        public override bool ShouldProcessOpenAcsmFileCommand()
        {
            // Each override asserts the mode in debug builds only; in release builds a wrong-mode
            // call just falls through to the return value.
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            // The command is let through, but delete mode is left first so the page is back in
            // library mode before the file opens.
            m_libraryPage.ExitDeleteMode();
            return true;
        }

        /// <summary>
        /// Add a book to the library, i.e. the user goes and browse the local disk (/my documents) searching for a file
        /// to add to the library,. This will process the command, but will cause a return to the Library page mode.
        /// </summary>
        /// <returns>true if should process the command, in this case recovering the library page mode in the process; false otherwise</returns>
        public override bool ShouldProcessAddBookCommand()
        {
            // Leaving delete mode before adding keeps a newly added book from appearing while
            // items are still marked for deletion.
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            m_libraryPage.ExitDeleteMode();
            return true;
        }

        /// <summary>
        /// Deletion of a book in the library. It is not only expected, but we need to process it.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessDeleteBookCommand()
        {
            // The one command this mode exists for, so it is processed without leaving the mode.
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            return true;
        }

        /// <summary>
        /// Viewing item properties command. Processed from the context menu item within the library.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessShowItemInfoCommand()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            return true;
        }

        /// <summary>
        /// Double clik within the library list, command that can only be triggered if we are not on the delete page mode, if it were possible.
        /// </summary>
        /// <returns>false</returns>
        public override bool ShouldProcessOnListDoubleClick()
        {
            // Returning false stops a double click from opening a book while in delete mode.
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            return false;
        }

        /// <summary>
        /// When on the delete page mode the user can use this command.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnToggleLibraryViewButtonClick()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            // View and ordering changes only affect presentation, so they are processed and the
            // mode is kept.
            return true;
        }
        /// <summary>
        /// While in library view mode, this event is triggered when the view change to thumbnails requested.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnViewThumbnailsClick()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            return true;
        }

        /// <summary>
        /// While in library view mode, this event is triggered when the view change to list requested.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnViewListClick()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            return true;
        }

        /// <summary>
        /// Command to change the current order of the books shown on the library. 
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnDocumentOrderChanged()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            return true;
        }

        /// <summary>
        /// Command to minimize the left hand side panel if it is visible.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnLeftPanelCloseClick()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            return true;
        }

        /// <summary>
        /// Command to open the current book being read. This prdocedure will navigate to the last book read
        /// this is included here because it simply navigates to another page, and will cause no harm while on
        /// deletion mode, although it could tempt a forced hide of the nav bar at this point.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnOpenNowReadingClick()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            return true;
        }

        /// <summary>
        /// Open the settings/options page from the menu item in the menu bar. Return back to library mode.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnAppPreferencesClick()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            // Commands that move away from the library leave delete mode first, so returning to
            // the library does not land back in it.
            m_libraryPage.ExitDeleteMode();
            return true;
        }

        /// <summary>
        /// Ask for the about box. Return back to library mode.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnAboutClick()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            m_libraryPage.ExitDeleteMode();
            return true;
        }

        /// <summary>
        /// Import books to the library. Return back to library mode. This does not depend on the click coming
        /// from the two settings buttons or from the menu item, as the latter will take precedence.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnImportBooksClick()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            m_libraryPage.ExitDeleteMode();
            return true;
        }

        /// <summary>
        /// Navigate to the first webview item in the menu bar. We are not into any acquisition/fulfillment/reader specific
        /// command, so it requires processing. Return back to library mode.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnWebView0Click()
        {
            // Web views can acquire books, so delete mode is left before navigating there.
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            m_libraryPage.ExitDeleteMode();
            return true;
        }

        /// <summary>
        /// Navigate to the second webview item in the context menu bar. We are not into any acquisition/fulfillment/reader 
        /// specific command, so it requires processing. Return back to library mode.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnWebView1Click()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            m_libraryPage.ExitDeleteMode();
            return true;
        }

        /// <summary>
        /// Bottom left now reading command. We are not into any acquisition/fulfillment/reader 
        /// specific command, so it requires processing. Return back to library mode.
        /// </summary>
        /// <returns>true</returns>
        public override bool ShouldProcessOnNowReadingBookClick()
        {
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            m_libraryPage.ExitDeleteMode();
            return true;
        }

        /// <summary>
        /// Selection from the library view refers to selecting via mouse right click, and triggering the Properties menu
        /// in the context menu, not to selection to deletion etc. We are throwing all those type of options away from
        /// this mode, so it will never happen.
        /// </summary>
        /// <returns>false</returns>
        public override bool ShouldProcessOnItemRightClick()
        {
            // Returning false keeps the right-click properties menu from selecting items in this
            // mode.
            Debug.Assert(m_libraryPage.IsOnDeleteMode, "Being asked to execute this method not on a deletion page mode");
            return false;
        }
    }
}
