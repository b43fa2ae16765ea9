/*
 * Models the library page's modes as objects that answer, for each command and each UI event,
 * whether the page should handle it, and whether the item list can be selected.
 * NormalLibraryPageMode allows every command and event and keeps the list selectable.
 * GetNextLibraryPageMode supplies the mode to use after a transition; by default it returns a
 * fresh normal mode bound to the same page.
 */
using System.Windows;
using System.Windows.Controls;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Reader
{
    public abstract class LibraryPageMode
    {
        #region Fields

        /// <summary>
        /// The page this mode belongs to; GetNextLibraryPageMode passes it on to the next mode.
        /// </summary>
        protected readonly ILibraryPage m_libraryPage;

        #endregion

        #region Dependent LibraryPageMode properties

        /// <summary>
        /// Whether items in the library list may be selected while this mode is active.
        /// </summary>
        public abstract bool IsItemListSelectable { get; }

        #endregion

        #region Command Processing

        /// <summary>
        /// Each ShouldProcess member answers whether the matching command should run in this mode.
        /// A mode opts out of a command by returning false.
        /// </summary>
        public abstract bool ShouldProcessOpenAcsmFileCommand();

        public abstract bool ShouldProcessAddBookCommand();

        public abstract bool ShouldProcessDeleteBookCommand();

        public abstract bool ShouldProcessShowItemInfoCommand();

        #endregion

        #region Event Handling

        /// <summary>
        /// The event gates follow the same pattern for clicks, double clicks and order changes on
        /// the page.
        /// </summary>
        public abstract bool ShouldProcessOnViewThumbnailsClick();

        public abstract bool ShouldProcessOnViewListClick();

        public abstract bool ShouldProcessOnListDoubleClick();

        public abstract bool ShouldProcessOnToggleLibraryViewButtonClick();

        public abstract bool ShouldProcessOnDocumentOrderChanged();

        public abstract bool ShouldProcessOnLeftPanelCloseClick();

        public abstract bool ShouldProcessOnOpenNowReadingClick();

        public abstract bool ShouldProcessOnAppPreferencesClick();

        public abstract bool ShouldProcessOnImportBooksClick();

        public abstract bool ShouldProcessOnWebView0Click();
        public abstract bool ShouldProcessOnWebView1Click();

        public abstract bool ShouldProcessOnNowReadingBookClick();

        public abstract bool ShouldProcessOnAboutClick();

        public abstract bool ShouldProcessOnItemRightClick();

        #endregion

        public LibraryPageMode(ILibraryPage libraryPage)
        {
            m_libraryPage = libraryPage;
        }

        //Call this method in LibraryPage class properly to get a LibraryPageMode object after state transition
        public virtual LibraryPageMode GetNextLibraryPageMode()
        {
            return new NormalLibraryPageMode(m_libraryPage);
        }

    }

    /// <summary>
    /// Every gate returns true and the item list is selectable, so nothing is blocked in this mode.
    /// </summary>
    public class NormalLibraryPageMode : LibraryPageMode
    {
        public override bool IsItemListSelectable
        {
            get { return true; }
        }

        public NormalLibraryPageMode(ILibraryPage libraryPage) : base(libraryPage)
        {
            
        }

        #region Command Processing

        public override bool ShouldProcessOpenAcsmFileCommand()
        {
            return true;
        }

        public override bool ShouldProcessAddBookCommand()
        {
            return true;
        }

        public override bool ShouldProcessDeleteBookCommand()
        {
            return true;
        }
        
        public override bool ShouldProcessShowItemInfoCommand()
        {
            return true;
        }
        
        #endregion

        #region Event Handling

        public override bool ShouldProcessOnListDoubleClick()
        {
            return true;
        }
        public override bool ShouldProcessOnToggleLibraryViewButtonClick()
        {
            return true;
        }
        public override bool ShouldProcessOnViewThumbnailsClick()
        {
            return true;
        }
        public override bool ShouldProcessOnViewListClick()
        {
            return true;
        }
        public override bool ShouldProcessOnDocumentOrderChanged()
        {
            return true;
        }
        public override bool ShouldProcessOnLeftPanelCloseClick()
        {
            return true;
        }
        public override bool ShouldProcessOnOpenNowReadingClick()
        {
            return true;
        }
        public override bool ShouldProcessOnAppPreferencesClick()
        {
            return true;
        }

        public override bool ShouldProcessOnWebView0Click()
        {
            return true;
        }

        public override bool ShouldProcessOnWebView1Click()
        {
            return true;
        }

        public override bool ShouldProcessOnImportBooksClick()
        {
            return true;
        }
        public override bool ShouldProcessOnNowReadingBookClick()
        {
            return true;
        }

        public override bool ShouldProcessOnAboutClick()
        {
            return true;
        }

        public override bool ShouldProcessOnItemRightClick()
        {
            return true;
        }

        #endregion
    }

}
