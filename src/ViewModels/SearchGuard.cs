/*
 * Holds one settable flag, false after construction, that callers read and set to mark whether a
 * search is in progress.
 */
namespace Fennovan.JalsaVel.ViewModels
{
    public class SearchGuard
    {
        private bool _currentlySearching;

        public bool CurrentlySearching {
            get { return _currentlySearching; }
            set { _currentlySearching = value; }
        }

        #region Constructors
        public SearchGuard()
        {
            CurrentlySearching = false;
        }
        #endregion
    }
}
