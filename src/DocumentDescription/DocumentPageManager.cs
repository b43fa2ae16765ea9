using System;
using System.Linq;
using System.Windows;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Manages internal progress within a page.
	/// </summary>
	public class DocumentPageManager
	{
		/// <summary>
		/// Initializes a new instance of the DocumentPageManager class.
		/// </summary>
		/// <param name="nativeDoc">Handle to the native document.</param>
		/// <param name="renderer">Handle to the native renderer.</param>
		/// <param name="document">The document being managed.</param>
		/// <param name="libraryItem">The library item of the document.</param>
		/// <param name="previousPageManager">A previous page manager whose back page stack is reused (can be null).</param>
		public DocumentPageManager(IntPtr nativeDoc, IntPtr renderer, Document document, DocumentLibraryItem libraryItem, DocumentPageManager previousPageManager)
		{
			m_nativeDoc = nativeDoc;
			m_renderer = renderer;
			m_document = document;
			m_libraryItem = libraryItem;
			m_documentPage = Reader.App.Instance.DocumentPage;
			// Sharing the previous stack keeps back navigation working when the page manager is
			// recreated, for example after a re-layout.
			m_backPageStack = (previousPageManager != null) ? previousPageManager.m_backPageStack : new BackPageStack(m_documentPage);

			// Link boxes are loaded up front so hit-testing works before the first navigation.
			UpdateLinkInfos();
		}

		/// <summary>
		/// Gets or sets the method to call to update page render.
		/// </summary>
		public Action UpdatePageRenderMethod
		{
			get;
			set;
		}
		/// <summary>
		/// Gets or sets the method to call before page change.
		/// </summary>
		public Action BeforePageChangeMethod
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the current location bookmark.
		/// </summary>
		public Fennovan.JalsaVel.Interop.Location CurrentLocation
		{
			get
			{
				if (m_renderer != IntPtr.Zero)
				{
					return NativeCommandExecutor.Instance.GetCurrentLocation(m_renderer);
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the page number from internal representation.
		/// </summary>
		public double CurrentPage
		{
			get
			{
				// With no renderer, position reads as page 0 instead of throwing.
				if (m_renderer != IntPtr.Zero)
				{
					return NativeCommandExecutor.Instance.GetCurrentPagePosition(m_renderer);
				}

				return 0.0;
			}
		}

		/// <summary>
		/// Gets or sets the page number in the form expected to be displayed to the user.
		/// </summary>
		public int CurrentHumanReadablePage
		{
			// Truncates the fractional internal position and then counts from 1: 4.7 gives page 5.
			get { return (int)CurrentPage + 1; }
			// The setter records a back page, unlike PreviousScreen and NextScreen.
			set { JumpToPage(value - 1, true); }
		}

		/// <summary>
		/// Gets the total number of pages in the document.
		/// </summary>
		public double TotalPages
		{
			get
			{
				if (m_nativeDoc == IntPtr.Zero)
				{
					throw new InvalidOperationException();
				}

				// The page count is fetched once and cached for the life of this manager.
				if (m_totalPageCount == null)
				{
					m_totalPageCount = NativeCommandExecutor.Instance.GetPageCount(m_nativeDoc);
				}

				return (double)m_totalPageCount;
			}
		}

		/// <summary>
		/// Gets the percentage through the document, using the internal representation of the page.
		/// </summary>
		public double CurrentPercentage
		{
			get
			{
				// Zero-based, so the first page gives 0%; for example page 9 of 10 gives 90%.
				return (TotalPages > 0) ? CurrentPage / TotalPages * 100.0 : 0.0;
			}
		}

		/// <summary>
		/// Gets the percentage through the document, using the human readable representation of the page.
		/// </summary>
		public double CurrentHumanReadablePercentage
		{
			get
			{
				// One-based, so the last page reaches 100%: 10 of 10 pages gives 100.
				return (TotalPages > 0) ? CurrentHumanReadablePage / TotalPages * 100.0 : 0.0;
			}
		}

		/// <summary>
		/// Gets the current bookmark.
		/// </summary>
		public string CurrentBookmark
		{
			get { return m_document.GetBookmarkFromCurrentLocation(); }
		}

		/// <summary>
		/// Sets the current reading position, using a provided location.
		/// </summary>
		/// <param name="location">Desired new location.</param>
		/// <param name="updateBackPageStack">Indicate whether to update the back page stack.</param>
		public void JumpToLocation(Fennovan.JalsaVel.Interop.Location location, bool updateBackPageStack)
		{
			// It makes no sense to set the page without a renderer.
			if (m_renderer == IntPtr.Zero)
			{
				throw new InvalidOperationException("Cannot set location without renderer.");
			}

			// Check to see whether current loan is still valid:
			if (!CheckIfNavigationIsPossible())
			{
				return;
			}

			// Execute the method to be called before page change
			BeforePageChange();

			// The back page must be captured before navigating, because BackPage reads the current
			// position.
			BackPage backPage = updateBackPageStack ? new BackPage(this) : null;
			NativeCommandExecutor.Instance.NavigateToLocation(m_renderer, location);
			UpdatePositionRelatedItems();

			// Push current back page data onto the stack if requested
			if (updateBackPageStack)
			{
				// The push happens after navigating so the back button shows the page that was
				// left.
				m_backPageStack.Push(backPage);
			}
		}

		/// <summary>
		/// Sets the current reading position, using only a page position and reader.
		/// </summary>
		/// <param name="page">Desired new page.</param>
		/// <param name="updateBackPageStack">Indicate whether to update the back page stack.</param>
		public void JumpToPage(double page, bool updateBackPageStack)
		{
			// Check to see whether current loan is still valid:
			if (!CheckIfNavigationIsPossible())
			{
				return;
			}

			// Ensure page is in valid range.
			if (page < 0)
			{
				page = 0;
			}
			else if (page >= TotalPages)
			{
				page = TotalPages - 1;
			}

			// Execute the method to be called before page change
			BeforePageChange();

			BackPage backPage = updateBackPageStack ? new BackPage(this) : null;
			NativeCommandExecutor.Instance.NavigateToPagePosition(m_nativeDoc, m_renderer, page);
			UpdatePositionRelatedItems();

			// Push current back page data onto the stack if requested
			if (updateBackPageStack)
			{
				m_backPageStack.Push(backPage);
			}
		}

		/// <summary>
		/// Navigate to the last page on the back page stack, and remove it from the back page stack.
		/// </summary>
		public void ReturnToBackPage()
		{
			// It makes no sense to set the page without a renderer.
			if (m_renderer == IntPtr.Zero)
			{
				throw new InvalidOperationException("Cannot set location without renderer.");
			}

			// Check to see whether current loan is still valid:
			if (!CheckIfNavigationIsPossible())
			{
				return;
			}

			// The entry is popped before the bookmark is resolved, so an entry whose bookmark
			// fails to resolve is dropped with no navigation.
			BackPage stackPage = m_backPageStack.Pop();

			if (stackPage != null)
			{
				using (Fennovan.JalsaVel.Interop.Location destination = NativeCommandExecutor.Instance.GetLocationFromBookmark(m_nativeDoc, stackPage.Bookmark))
				{
					if (destination != null)
					{
						// Execute the method to be called before page change
						BeforePageChange();

						NativeCommandExecutor.Instance.NavigateToLocation(m_renderer, destination);
						UpdatePositionRelatedItems();
					}
				}
			}
		}

		/// <summary>
		/// Show a page indicated by a given CFI.
		/// </summary>
		/// <param name="cfi">bookmark that indicates what page to go to.</param>
		/// <param name="updateBackPageStack">if true, the back page info will be queued for the user to return to it later.</param>
		public void JumpToCfi(string cfi, bool updateBackPageStack)
		{
			using (Fennovan.JalsaVel.Interop.Location cfiLocation = m_document.GetLocationFromBookmark(cfi))
			{
				this.JumpToLocation(cfiLocation, updateBackPageStack);
			}
		}

		/// <summary>
		/// Advance to the next screen in the document.
		/// </summary>
		/// <param name="cloudSyncBookIdentifier">The type of cloud sync book identifier for use in registration of a page-turn-forward.</param>
		/// <returns>True if the renderer was able to advance to the next screen, false otherwise.</returns>
		public bool NextScreen(CloudSyncBookIdentifier cloudSyncBookIdentifier)
		{
			// Check to see whether current loan is still valid
			if (!CheckIfNavigationIsPossible())
			{
				return false;
			}

			// Execute the method to be called before page change
			BeforePageChange();

			bool success = NativeCommandExecutor.Instance.NextScreen(m_renderer);

			// The turn only counts toward sync and the stack limit if the renderer actually moved.
			if (success)
			{
				UpdatePositionRelatedItems();

				// Sync with Highlytics cloud, if doing so will not produce an excessive amount of traffic
				RegisterPageForward(cloudSyncBookIdentifier);

				m_backPageStack.RegisterPageTurn();
			}

			return success;
		}

		/// <summary>
		/// Go back to the previous screen in the document.
		/// </summary>
		/// <returns>True if the renderer was able to go back to the previous screen, false otherwise.</returns>
		public bool PreviousScreen()
		{
			// Check to see whether current loan is still valid
			if (!CheckIfNavigationIsPossible())
			{
				return false;
			}

			// Execute the method to be called before page change
			BeforePageChange();

			bool success = NativeCommandExecutor.Instance.PreviousScreen(m_renderer);

			if (success)
			{
				UpdatePositionRelatedItems();
				m_backPageStack.RegisterPageTurn();
			}

			return success;
		}

		/// <summary>
		/// Go to a particular bookmark.
		/// </summary>
		/// <param name="bookmark">The bookmark indicating where to go.</param>
		/// <param name="updateBackPageStack">Indicate whether to update the back page stack.</param>
		public void NavigateToBookmark(string bookmark, bool updateBackPageStack)
		{
			using (Fennovan.JalsaVel.Interop.Location location = Fennovan.JalsaVel.Interop.NativeCommandExecutor.Instance.GetLocationFromBookmark(m_nativeDoc, bookmark))
			{
				JumpToLocation(location, updateBackPageStack);
			}
		}

		/// <summary>
		/// Check if a point is within a link region.
		/// </summary>
		/// <param name="point">The point to check.</param>
		/// <returns>True, if the point is within a link region, false otherwise.</returns>
		public bool IsPointInsideLinkBox(Point point)
		{
			if (m_linkInfos == null)
			{
				return false;
			}

			return m_linkInfos.Any(linkInfo => linkInfo.IsPointInLink(point));
		}

		/// <summary>
		/// Update the link information.
		/// </summary>
		private void UpdateLinkInfos()
		{
			m_linkInfos = m_document.GetCurrentLinkInfos();
		}

		/// <summary>
		/// Updates all items whose state needs to be updated when the page position changes.
		/// </summary>
		public void UpdatePositionRelatedItems()
		{
			// Call external function that that lets DocumentRenderers update things that might be overwritten with the page change
			if (UpdatePageRenderMethod != null)
			{
				UpdatePageRenderMethod();
			}

			UpdateLinkInfos();
			m_libraryItem.TypeCharacteristics.UpdatePagePosition(m_documentPage);
		}

		/// <summary>
		/// Operation to update the back page stack regardless of the context it is called from.
		/// </summary>
		/// <param name="backPage">Back page to register with.</param>
		public void UpdateBackPageStack(BackPage backPage)
		{
			m_backPageStack.Push(backPage);
		}

		/// <summary>
		/// Check to see whether current loan is still valid.
		/// </summary>
		/// <returns>true if navigation should be allowed to proceed, false otherwise.</returns>
		public bool CheckIfNavigationIsPossible()
		{
			// Local time is compared, the same as in the list display.
			if (m_libraryItem.LoanExpirationDate != null)
			{
				DateTime expirationDate = m_libraryItem.LoanExpirationDate.Value;
				if (expirationDate < DateTime.Now)
				{
					// The loan has expired.
					Reader.App.DisplaySimpleMessage("LoanExpiredTitle", "LoanExpiredMessage");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Called before each page change operation to update the document page GUI if needed.
		/// </summary>
		private void BeforePageChange()
		{
			// We call beforePageChangeMethod() to unhighlight any highlighted words when a page change occurs from a swipe event, so
			// we do it regardless of how this method was invoked.
			if (BeforePageChangeMethod != null)
			{
				BeforePageChangeMethod();
			}
		}

		/// <summary>
		/// Update the cloud with the new page position.
		/// </summary>
		/// <param name="cloudSyncBookIdentifier">The type of cloud sync book identifier for use in registration of a page-turn-forward.</param>
		private void RegisterPageForward(CloudSyncBookIdentifier cloudSyncBookIdentifier)
		{
			// Any reporting error is swallowed so that analytics can never block a page turn.
			try
			{
				double documentPage = m_document.GetPageNumberFromCurrentLocation();
				string bookmark = m_document.GetCfiFromCurrentLocation();
				double endBookPage = m_document.GetEndBookPageNumber();
				CloudService.Instance.RegisterPageTurn(
					documentPage,
					cloudSyncBookIdentifier,
					bookmark,
					m_libraryItem.Name,
					endBookPage,
					m_libraryItem.ContentRecord
				);

				// Send a PageTurnAnalyticsEvent + possibly the DocumentProgressTripwireAnalyticsEvent
				// Get the percentage of the book that has been complete, as an int
				int bookPercentageInt = (int)((documentPage / endBookPage) * 100);

				// Send a tripwire analytics event if it's the first page turn that crossed the next tripwire threshold
				if (bookPercentageInt >= m_libraryItem.ContentRecord.PrivateData.LastTripwirePercentage + AnalyticsEngine.Instance.TripwirePercentage)
				{
					DocumentProgressTripwireAnalyticsEvent documentProgressTripwireAnalyticsEvent
						= new DocumentProgressTripwireAnalyticsEvent(bookPercentageInt, m_libraryItem);
					AnalyticsEngine.Instance.AddAnalyticsEvent(documentProgressTripwireAnalyticsEvent);

					// The DocumentProgressTripwireAnalyticsEvent calculates the tripwire percentage it is reporting, so
					// update the book's tripwire percentage value to the book percentage value that caused the DPT event
					m_libraryItem.ContentRecord.PrivateData.LastTripwirePercentage = bookPercentageInt;
				}

				// Insert Page Turn event into the analytics data
				// Get the chapter name. That's hard for fixed layout books, so there might be no enclosing chapter, in which case
				// we use an empty string
				Reader.TOCItem enclosingChapter = m_document.FindEnclosingChapter(documentPage);
				string enclosingChapterName = enclosingChapter != null ? enclosingChapter.Title : string.Empty;
				double chapterStartDocumentPage = enclosingChapter != null ? enclosingChapter.PagePosition : 0;

				// Get the total time spent reading
				int totalTimeSpentReadingSeconds = m_libraryItem.ContentRecord.PrivateData.TotalTimeSpent;
				DateTime? bookReadingStartTime = Reader.App.Instance.DocumentPage.BookReadingStartTime;

				if (bookReadingStartTime.HasValue)
				{
					// Adds the current session to the stored total; it is assumed to start at a
					// UTC time.
					TimeSpan totalReadingTime = DateTime.UtcNow - bookReadingStartTime.Value;
					totalTimeSpentReadingSeconds += (int)totalReadingTime.TotalSeconds;
				}

				// Zero stands for a book that has never been read.
				long firstReadDate = m_libraryItem.ContentRecord.PrivateData.FirstReadDate.HasValue ?
					m_libraryItem.ContentRecord.PrivateData.FirstReadDate.Value : 0;

				// Create the event and insert it
				PageTurnAnalyticsEvent pageTurnAnalyticsEvent = new PageTurnAnalyticsEvent(enclosingChapterName, firstReadDate, chapterStartDocumentPage,
					totalTimeSpentReadingSeconds, bookPercentageInt, m_libraryItem);
				AnalyticsEngine.Instance.AddAnalyticsEvent(pageTurnAnalyticsEvent);
			}
			catch (Exception)
			{
				// Do nothing, not all page turns are reportable-on
			}
		}

		private readonly IntPtr m_nativeDoc;
		private readonly IntPtr m_renderer;
		private readonly Document m_document;
		private readonly DocumentLibraryItem m_libraryItem;
		private readonly IDocumentPage m_documentPage;
		private readonly BackPageStack m_backPageStack;

		/// <summary>
		/// Null until the page count is first read.
		/// </summary>
		private double? m_totalPageCount;
		private InternalLinkInfo[] m_linkInfos;
	}
}
