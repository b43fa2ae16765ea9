using System.Windows;
using System.Windows.Media;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// A document listbox item.
	/// </summary>
	public class DocumentListBoxItem
	{
		/// <summary>
		/// Initializes a new instance of the DocumentListBoxItem class.
		/// </summary>
		/// <param name="libraryItem">Handle to the library item to handle.</param>
		/// <param name="showDeleteButton">True if the listbox item should show the delete button, false otherwise.</param>
		public DocumentListBoxItem(LibraryItem libraryItem, bool showDeleteButton)
		{
			m_libraryItem = libraryItem;

			m_thumbnailSource = libraryItem.CoverImage;
			m_title = libraryItem.Name;
			m_author = libraryItem.Author;
			m_docType = libraryItem.TypeCharacteristics.TypeName;
			m_deleteButtonVisibility = showDeleteButton ? Visibility.Visible : Visibility.Hidden;
			// The false argument gives the value stored as LoanRemainingDays, and true gives the
			// panel text.
			m_loanRemainingDays = libraryItem.GetLoanExpirationTime(false);
			BookLinkVisibility = libraryItem.ItemType == LibraryItemType.BookLink ? Visibility.Visible : Visibility.Hidden;

			if (libraryItem.LoanExpirationDate.HasValue)
			{
				m_loanInfoVisibility = Visibility.Visible;
				m_loanInfoText = libraryItem.GetLoanExpirationTime(true);
				// Uses local time, matching CheckIfNavigationIsPossible; expired loans show white
				// text on red.
				if (libraryItem.LoanExpirationDate.Value < System.DateTime.Now)
				{
					m_loanInfoBackground = Brushes.Firebrick;
					m_loanInfoForeground = Brushes.White;
				}
				else
				{
					m_loanInfoBackground = Brushes.Black;
					m_loanInfoForeground = Brushes.Gray;
				}
			}
			else
			{
				// Without a loan date the text and brushes stay null; the panel is hidden in that
				// case.
				m_loanInfoVisibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Gets image source of the cover image.
		/// </summary>
		public ImageSource ThumbnailSource
		{
			get
			{
				return m_thumbnailSource;
			}
		}

		/// <summary>
		/// Gets the title of the item.
		/// </summary>
		public string Title
		{
			get
			{
				return m_title;
			}
		}

		/// <summary>
		/// Gets the author of the item.
		/// </summary>
		public string Author
		{
			get
			{
				return m_author;
			}
		}

		/// <summary>
		/// Gets the document type of the item.
		/// </summary>
		public string DocType
		{
			get
			{
				return m_docType;
			}
		}

		/// <summary>
		/// Gets the visibility of the delete button.
		/// </summary>
		public Visibility DeleteButtonVisibility
		{
			get
			{
				return m_deleteButtonVisibility;
			}
		}

		/// <summary>
		/// Gets the visibility of the loan info panel.
		/// </summary>
		public Visibility LoanInfoVisibility
		{
			get
			{
				return m_loanInfoVisibility;
			}
		}

		/// <summary>
		/// Gets the visibility of the book link tag.
		/// </summary>
		public Visibility BookLinkVisibility
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the text to display in the loan info panel.
		/// </summary>
		public string LoanInfoText
		{
			get
			{
				return m_loanInfoText;
			}
		}

		/// <summary>
		/// Gets the number (and only the number) of days remaining until expiration.
		/// </summary>
		public string LoanRemainingDays
		{
			get
			{
				return m_loanRemainingDays;
			}
		}

		/// <summary>
		/// Gets the background brush for the loan info panel.
		/// </summary>
		public Brush LoanInfoBackground
		{
			get
			{
				return m_loanInfoBackground;
			}
		}

		/// <summary>
		/// Gets the foreground brush for the loan info panel.
		/// </summary>
		public Brush LoanInfoForeground
		{
			get
			{
				return m_loanInfoForeground;
			}
		}

		/// <summary>
		/// Gets the library item.
		/// </summary>
		public LibraryItem LibraryItem
		{
			get { return m_libraryItem; }
		}

		static DocumentListBoxItem()
		{
			s_loanExpiredText = Reader.App.GetString("ExpiredLoanText");
		}

		private static readonly string s_loanExpiredText;
		private readonly ImageSource m_thumbnailSource;
		private readonly string m_title;
		private readonly string m_author;
		private readonly string m_docType;
		private readonly Visibility m_deleteButtonVisibility;
		private readonly Visibility m_loanInfoVisibility;
		private readonly string m_loanInfoText;
		private readonly string m_loanRemainingDays;
		private readonly Brush m_loanInfoBackground;
		private readonly Brush m_loanInfoForeground;
		private readonly LibraryItem m_libraryItem;
	}
}
