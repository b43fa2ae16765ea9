using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.ViewModels
{
    /// <summary>
    /// The application resource "viewModelLocator": it holds the one library view model, the one
    /// reader view model and the authorization dialog's view model. Each is made on first use,
    /// because the library view model takes the library page that exists by then.
    /// </summary>
    public class ViewModelLocator
    {
        private LibraryViewModel m_libraryViewModel;
        private ReaderViewModel m_readerViewModel;
        private AuthorizationViewModel m_authorizationViewModel;

        public LibraryViewModel LibraryViewModel
        {
            get
            {
                if (m_libraryViewModel == null)
                {
                    m_libraryViewModel = new LibraryViewModel(this);
                }
                return m_libraryViewModel;
            }
        }

        public ReaderViewModel ReaderViewModel
        {
            get
            {
                if (m_readerViewModel == null)
                {
                    m_readerViewModel = new ReaderViewModel(new Document(), this);
                }
                return m_readerViewModel;
            }
        }

        public AuthorizationViewModel AuthorizationViewModel
        {
            get
            {
                if (m_authorizationViewModel == null)
                {
                    m_authorizationViewModel = new AuthorizationViewModel(this);
                }
                return m_authorizationViewModel;
            }
        }
    }
}
