using System;
using System.IO;
using System.Threading;
using System.Windows;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// An ACSM original file that may or may not already be in our library.
	/// </summary>
	public class AcsmOriginalFile : OriginalFile
	{
		/// <summary>
		/// Initializes a new instance of the AcsmOriginalFile class.
		/// </summary>
		/// <param name="filename">The filename of the original. (full path)</param>
		/// <param name="viewModel">A handle to the shared library view model.</param>
		/// <param name="isTemporaryFile">True if this is a disposable temporary file.</param>
		/// <param name="isInternalDownload">True if this is a disposable temporary file that has been downloaded, and would therefore be completely secure.</param>
		public AcsmOriginalFile(string filename, Fennovan.JalsaVel.ViewModels.LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
			: base(filename, viewModel, isTemporaryFile, isInternalDownload)
		{
			// Starts with the shared no-op callback so ProcessAddFileResult can be called without
			// null checks even if SetAddFileCallback is never used.
			m_addFileCallback = s_noOpAddFileCallback;
		}

		/// <summary>
		/// Add original file to the library.
		/// </summary>
		/// <returns>True if the addition of the original file was initialized, false otherwise.</returns>
		public override bool AddOriginalFile()
		{
			// A missing file ends the add before any activation prompt or dialog appears.
			if (!FileInfo.Exists)
			{
				return false;
			}

			// Fulfill the ACSM file, if we're not activated for adobe we'll need to do that first
			if (!Fennovan.JalsaVel.Reader.App.Instance.Activator.IsActivated() && !TryToActivate())
			{
				return false;
			}

			// Choose the right acquisition method of the fulfilled book to add to the library
			Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType acquisitionMethodType = Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType.Sideload;
			// Only temporary files count as purchases: an internal download is a store order, and
			// any other temporary file came from a web browser.
			if (IsTemporaryFile)
			{
				acquisitionMethodType = IsInternalDownload ? Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType.BookDiscoveryAndOrder : Fennovan.JalsaVel.SyncAndAnalytics.AcquisitionMethodType.WebBrowserBookOrder;
			}

			// Show a dialog box asking the user to wait while this could take a while
			Fennovan.JalsaVel.Pages.FulfillmentProgressDialogBox progressDlg = new Fennovan.JalsaVel.Pages.FulfillmentProgressDialogBox("FulfillmentProgressTitle", "FulfillmentProgressMessage");
			// Setting Owner keeps the progress dialog above the main window while FulfillFile
			// blocks the UI thread.
			progressDlg.Owner = Fennovan.JalsaVel.Reader.App.Instance.MainWindow;
			progressDlg.Show();

			// Fulfill the book
			bool fulfillmentSucceeded = Fennovan.JalsaVel.Reader.App.Instance.Fulfiller.FulfillFile(FileInfo.FullName, acquisitionMethodType);

			// Close the dialog
			progressDlg.Close();

			// Pass the thread-relevant data as an object to ContinueFulfillment()
			FulfillmentThreadData threadData = new FulfillmentThreadData(fulfillmentSucceeded, acquisitionMethodType);

			// Use a background thread to wait for the fulfiller to have added the file to the library
			m_thread = new Thread(new ParameterizedThreadStart(ContinueFulfillment));
			// The thread is kept in a field so it stays referenced while it waits.
			m_thread.Name = "Fulfillment Thread";
			m_thread.Start(threadData);

			// True means the add was started, not finished; the outcome arrives later through the
			// callback.
			return true;
		}

		/// <summary>
		/// Add the file to our contentless tracking.
		/// </summary>
		/// <param name="callback">The callback function to call once the file has been added.</param>
		public override void SetAddFileCallback(IAddFileCallback callback)
		{
			// Null falls back to the no-op callback so the field never holds null.
			m_addFileCallback = callback ?? s_noOpAddFileCallback;
		}

		/// <summary>
		/// Continue the fulfillment process until the book is in the library.
		/// </summary>
		/// <param name="fulfillmentThreadDataObj">Objected packaged with fulfillment data, cast from a FulfillmentThreadData object.</param>
		private void ContinueFulfillment(object fulfillmentThreadDataObj)
		{
			// Wait for the fulfiller to do its job and put the book in the library
			Thread.Sleep(500);

			// Make sure the fulfillment thread data we're using is correct
			FulfillmentThreadData fulfillmentThreadData = fulfillmentThreadDataObj as FulfillmentThreadData;

			// Without valid data the thread exits, and no callback is made on this path.
			if (fulfillmentThreadData == null)
			{
				return;
			}

			// Continue the fulfillment process in the GUI thread
			Application.Current.Dispatcher.Invoke(new PerformFinishFulfillment(FinishFulfillment), fulfillmentThreadData);

		}

		/// <summary>
		/// Takes the necessary steps to successfully add the book, or notify the user what went wrong.
		/// </summary>
		/// <param name="fulfillmentThreadDataObj">Objected packaged with fulfillment data, cast from a FulfillmentThreadData object.</param>
		private void FinishFulfillment(object fulfillmentThreadDataObj)
		{
			// Make sure the fulfillment thread data we're using is correct
			FulfillmentThreadData fulfillmentThreadData = fulfillmentThreadDataObj as FulfillmentThreadData;

			// A bad argument is reported to the callback as a failure so the caller still gets a
			// result.
			if (fulfillmentThreadData == null)
			{
				// If invalid object was passed, declare failure
				m_addFileCallback.ProcessAddFileResult(false, this);
				return;
			}

			// On failure the temporary file is left in place.
			if (!fulfillmentThreadData.FulfillmentSucceeded)
			{
				m_addFileCallback.ProcessAddFileResult(false, this);
				return;
			}

			// Get the fulfilled item
			m_fulfilledItem = Fennovan.JalsaVel.Reader.App.Instance.Library.LastFulfilledItem;

			// Files that are not temporary belong to the user and are never deleted.
			if (!IsTemporaryFile)
			{
				m_addFileCallback.ProcessAddFileResult(true, this);
				return;
			}

			// Try to delete the file, don't panic if it fails, this is not a crucial point in the application
			try
			{
				// Delete failures are swallowed; the book is already in the library, so the result
				// stays success.
				FileInfo.Delete();
			}
			catch (System.Exception)
			{
				// Don't panic
			}

			// Success is reported only after the delete attempt, so the callback never sees the
			// temporary file still in use.
			m_addFileCallback.ProcessAddFileResult(true, this);
		}

		/// <summary>
		/// Attempt to open the book that resulted from this original file.
		/// </summary>
		public override void OpenOriginalFile()
		{
			// Does nothing until FinishFulfillment has stored the fulfilled item.
			if (m_fulfilledItem != null)
			{
				base.OpenFile(m_fulfilledItem);
			}
		}

		/// <summary>
		/// Attempt to activate for adobe.
		/// </summary>
		/// <returns>True if we were activated, false otherwise.</returns>
		private bool TryToActivate()
		{
			// Reset first so a result from an earlier attempt cannot leak into this one.
			m_activationResult = false;

			// Create a dialog box
			Fennovan.JalsaVel.Reader.SimpleAuthorizationDialogBoxFactory simpleAuthorizationDialogBoxFactory = new Fennovan.JalsaVel.Reader.SimpleAuthorizationDialogBoxFactory(false, true, Application.Current.MainWindow);

			// Create a delegate for activation success and failure.
			Fennovan.JalsaVel.Reader.ActivationCompletionHandler activationCompletionHandler = new Fennovan.JalsaVel.Reader.ActivationCompletionHandler(ActivationSucceededHandler, ActivationFailedHandler);

			// Create a controller for the dialog box
			Fennovan.JalsaVel.Reader.AuthorizationDialogController dlgController = new Fennovan.JalsaVel.Reader.AuthorizationDialogController(simpleAuthorizationDialogBoxFactory, activationCompletionHandler);
			// DisplayDialog is expected to return only once the dialog has closed, so the handlers
			// below have run by the time the result is read.
			dlgController.DisplayDialog();

			// Cancelling is reported separately from a failed activation, and in both cases this
			// returns false.
			if (dlgController.ActivationCancelled)
			{
				Fennovan.JalsaVel.Reader.App.DisplaySimpleMessage("ActivationForFulfillmentDeniedTitle", "ActivationForFulfillmentDeniedMessage");
				return false;
			}

			// The handlers set this value while the dialog runs.
			return m_activationResult;
		}

		/// <summary>
		/// Record the fact that activation succeeded.
		/// </summary>
		private void ActivationSucceededHandler()
		{
			m_activationResult = true;
		}

		/// <summary>
		/// Record the fact that activation failed.
		/// </summary>
		/// <param name="error">An error information structure providing error information.</param>
		private void ActivationFailedHandler(Fennovan.JalsaVel.Interop.RmsdkErrorInformation<Fennovan.JalsaVel.Interop.ActivationError> error)
		{
			// Inform the user that activation failed
			Fennovan.JalsaVel.Reader.App.DisplaySimpleMessage("ActivationForFulfillmentFailedTitle", "ActivationForFulfillmentFailedMessage");
			// The user has already been told why, so the caller only needs the false result.
			m_activationResult = false;
		}

		// Delegate for use with the application dispatcher invoke function
		private delegate void PerformFinishFulfillment(FulfillmentThreadData data);

		// Static instance of the function object for the IAddFileCallback interface
		private static NoOpAddFileCallback s_noOpAddFileCallback = new NoOpAddFileCallback();

		// Member variable fields
		private LibraryItem m_fulfilledItem;
		/// <summary>
		/// Written by the activation handlers and read by TryToActivate after the dialog closes.
		/// </summary>
		private bool m_activationResult;
		private IAddFileCallback m_addFileCallback;
		private Thread m_thread;
	}
}
