using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.ViewModels
{
    /// <summary>
    /// Base of a view model that shows one document; bookmarks are read through that document.
    /// </summary>
    public abstract class ViewModelDoc : ViewModelBase
    {
        private readonly Document m_document;

        protected ViewModelDoc(Document document, ViewModelLocator locator)
            : base(locator)
        {
            m_document = document;
        }

        public Document Document
        {
            get { return m_document; }
        }

        public double GetPageNumberFromBookmark(string bookmark)
        {
            return m_document.GetPageNumberFromBookmark(bookmark);
        }

        public Location GetLocationFromBookmark(string bookmark)
        {
            return m_document.GetLocationFromBookmark(bookmark);
        }
    }
}
