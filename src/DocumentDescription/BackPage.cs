namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// An internal-use structure representing pages that can be returned to after clicking on a link.
	/// </summary>
	public class BackPage
	{
		/// <summary>
		/// Initializes a new instance of the BackPage class.
		/// </summary>
		/// <param name="documentPageManager">The page manager whose current position is recorded.</param>
		public BackPage(DocumentPageManager documentPageManager)
		{
			// Captures the position when the object is created, so it must be built before
			// navigating away from the page.
			m_bookmark = documentPageManager.CurrentBookmark;
			m_pageNumber = documentPageManager.CurrentHumanReadablePage;
		}

		/// <summary>
		/// Gets this page's bookmark.
		/// </summary>
		public string Bookmark
		{
			get { return m_bookmark; }
		}

		/// <summary>
		/// Gets this page's human-readable page number.
		/// </summary>
		public int PageNumber
		{
			get { return m_pageNumber; }
		}

		/// <summary>
		/// The bookmark is what navigation uses; the page number is only for the back-button label.
		/// </summary>
		private readonly string m_bookmark;
		private readonly int m_pageNumber;
	}
}
