using System.IO;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// A standard original file in a supported document format that may or may not already be in our library.
	/// </summary>
	public class DocumentOriginalFile : OriginalFile
	{
		/// <summary>
		/// Initializes a new instance of the DocumentOriginalFile class.
		/// </summary>
		/// <param name="filename">The filename of the original. (full path)</param>
		/// <param name="viewModel">A handle to the shared library view model.</param>
		/// <param name="isTemporaryFile">True if this is a disposable temporary file.</param>
		/// <param name="isInternalDownload">True if this is a disposable temporary file that has been downloaded, and would therefore be completely secure.</param>
		public DocumentOriginalFile(string filename, Fennovan.JalsaVel.ViewModels.LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload) : base(filename, viewModel, isTemporaryFile, isInternalDownload)
		{
			m_addFileCallback = new NoOpAddFileCallback();
		}

		/// <summary>
		/// Add the file to the library.
		/// </summary>
		/// <returns>True if the addition of the original file was initialized, false otherwise.</returns>
		public override bool AddOriginalFile()
		{
			if (!FileInfo.Exists)
			{
				m_addFileCallback.ProcessAddFileResult(false, this);
				return false;
			}

			// If the file is already in the library, it's all done; otherwise it must be added
			m_itemToOpen = ViewModel.IsIdenticalOriginalFilePresent(FileInfo);
			if (m_itemToOpen == null)
			{
				Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType acquisitionMethodType = Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType.Sideload;
				// Uses the same acquisition rules as AcsmOriginalFile.
				if (IsTemporaryFile)
				{
					acquisitionMethodType = IsInternalDownload ? Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType.BookDiscoveryAndOrder : Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType.WebBrowserBookOrder;
				}

				m_itemToOpen = ViewModel.AddNewBook(FileInfo, acquisitionMethodType, IsTemporaryFile);
			}

			// Returns true for both a new book and a duplicate, so either one can be opened.
			m_addFileCallback.ProcessAddFileResult(m_itemToOpen != null, this);
			return true;
		}

		/// <summary>
		/// Sets the callback told of the outcome of AddOriginalFile.
		/// </summary>
		/// <param name="callback">The callback function to call once the file has been added.</param>
		public override void SetAddFileCallback(IAddFileCallback callback)
		{
			m_addFileCallback = callback ?? new NoOpAddFileCallback();
		}

		/// <summary>
		/// Open the book that resulted from this original file.
		/// </summary>
		public override void OpenOriginalFile()
		{
			if (m_itemToOpen != null)
			{
				OpenFile(m_itemToOpen);
			}
		}

		private LibraryItem m_itemToOpen;
		private IAddFileCallback m_addFileCallback;
	}
}
