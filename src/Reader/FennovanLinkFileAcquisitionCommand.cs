#region Using directives

using System;
using System.Linq;
using System.Windows.Threading;
using Fennovan.JalsaVel.ViewModels;
using System.Windows;
using System.Net;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.DocumentDescription;
using System.ComponentModel;


#endregion

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// A Fennovan Link command used to acquire files from an HTTP site.
    /// </summary>
    public class FennovanLinkFileAcquisitionCommand : FennovanLinkCommand, IAddFileCallback
    {
        /// <summary>
        /// Model for a handler of actions that download and add tmpfiles.
        /// </summary>
        /// <param name="uri">the uri of the resource to download</param>
        /// <param name="originalFile">the file created when we opened the downloaded resource</param>
        private delegate void PerformDownloadTask(Uri uri, OriginalFile originalFile);

        /// <summary>
        /// Model for a handler of actions that cleanup after resource download was either successful or unsuccessful.
        /// </summary>
        /// <param name="wasError">was an error raised while downloading the resource</param>
        private delegate void PerformShowDownloadAbnormalEnd(bool wasError);

        /// <summary>
        /// The dialog box showing file downloading progress.
        /// </summary>
        private DownloadProgressDialogBox m_downloadProgressDialogBox = null;

        /// <summary>
        /// The original file being downloaded.
        /// </summary>
        private OriginalFile m_originalFile = null;

        /// <summary>
        /// Should the file be opened upon clean download (true) or a dialog box should be popped up for the user to confirm
        /// (false).
        /// </summary>
        protected virtual bool ImmediatelyOpen
        {
            get { return true; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="arguments">the command arguments</param>
        /// <param name="viewModel">the library VM</param>
        /// <param name="dispatcher">the dispatcher to use when delegating execution from worker threads</param>
        /// <param name="isInternalWebBrowsing">true if this command is executed in the context of an internal web browsing drop target; false otherwise</param>
        public FennovanLinkFileAcquisitionCommand(FennovanLinkCommandArguments arguments, LibraryViewModel viewModel,
                                                  Dispatcher dispatcher, bool isInternalWebBrowsing)
            : base(arguments, viewModel, dispatcher, isInternalWebBrowsing)
        {
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <returns>true if execution ended successfully; false otherwise.</returns>
        public override bool Execute()
        {
            // Is the arguments well formed
            FennovanLinkFileAcquisitionCommandArguments args = Arguments as FennovanLinkFileAcquisitionCommandArguments;
            if (args == null || !args.IsValid)
            {
                return false;
            }

            // If we can create an original file we will download it and add it as temp to the library
            OriginalFile tempOriginalFile = OriginalFile.CreateOriginalFile(args.Uri, ViewModel, IsInternalWebBrowsing);
            if (tempOriginalFile == null)
            {
                // Try with a HEAD request
                try {
                    WebRequest req = WebRequest.Create(args.Uri);
                    req.Method = "HEAD";
                    using (WebResponse resp = req.GetResponse()) {
                        HttpWebResponse httpResp = resp as HttpWebResponse;
                        if (httpResp == null) {
                            return false;
                        }
                        tempOriginalFile = OriginalFile.CreateOriginalFile(args.Uri, httpResp.ContentType, ViewModel, IsInternalWebBrowsing);
                        if (tempOriginalFile == null) {
                            return false;
                        }
                    }    
                } catch (Exception) {
                    return false;
                }
            }
            if (!IsExpectedFileType(tempOriginalFile))
            {
                return false;
            }

            // Pass the downloading task to the UI thread
            PerformDownloadTask downloadTask = DownloadFile;
            Dispatcher.Invoke(downloadTask, args.Uri, tempOriginalFile);

            return true;
        }

        /// <summary>
        /// Downloads, adds temporarily to the library, and opens the ACSM file for fulfillment.
        /// </summary>
        /// <param name="uri">the ACSM file Uri</param>
        /// <param name="originalFile">the original file created when the uri is opened</param>
        private void DownloadFile(Uri uri, OriginalFile originalFile)
        {
            // If another downloading is taking place
            if (m_downloadProgressDialogBox != null)
            {
                App.DisplaySimpleMessage("DownloadStillGoingOnTitle", "DownloadStillGoingOnMessage");
                return;
            }

            m_originalFile = originalFile;

            WebClient webClient = new WebClient();
            // Install an event handler for download completion
            webClient.DownloadFileCompleted += OnDownloadComplete;

            // Create a progress dialog box
            m_downloadProgressDialogBox = new DownloadProgressDialogBox(webClient, "DownloadProgressTitle", "DownloadProgressMessage");
            m_downloadProgressDialogBox.Owner = App.Instance.MainWindow;

            // Install the event handler for the progress dialog box
            webClient.DownloadProgressChanged += m_downloadProgressDialogBox.OnDownloadProgress;

            // Fire the download the file
            webClient.DownloadFileAsync(uri, m_originalFile.Filename);

            // Open up the progress dialog box (returns only on download completion or user's cancel
            m_downloadProgressDialogBox.ShowDialog();
        }

        /// <summary>
        /// Handles the client download complete events.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void OnDownloadComplete(object sender, AsyncCompletedEventArgs e)
        {
            // Display error if any
            if (e.Error != null || e.Cancelled)
            {
                PerformShowDownloadAbnormalEnd downloadEnder = ShowDownloadAbnormalEnd;
                Dispatcher.Invoke(downloadEnder, !e.Cancelled);
            }
            else
            {
                // Open the file
                Dispatcher.Invoke(OpenDownloadedFile);
            }
        }

        /// <summary>
        /// Shows either the downloading was cancelled by the user (wasError==false) or that an error occurred while
        /// donwloading the resource. Cleans the in-memory state relating to this download.
        /// </summary>
        /// <param name="wasError">true if the reason for cleaning up is an error; false otherwise</param>
        private void ShowDownloadAbnormalEnd(bool wasError)
        {
            // Clean up
            m_downloadProgressDialogBox.Close();
            m_downloadProgressDialogBox = null;

            // Display error if any
            if (wasError)
            {
                App.DisplaySimpleMessage("DonwloadProgressErrorTitle", "DownloadProgressErrorMessage");
            }
        }

        /// <summary>
        /// Opens the downloaded file and temporarily adds it to the library.
        /// </summary>
        private void OpenDownloadedFile()
        {
            // Hide the download dialog
            m_downloadProgressDialogBox.Close();

            // Add the file as temporary
            m_originalFile.SetAddFileCallback(this);
            m_originalFile.AddOriginalFile();
        }

        /// <summary>
        /// Is this whatever kind of Original File we are expecting.
        /// </summary>
        /// <param name="originalFile">the original file in hand</param>
        /// <returns>true if there it is what we expect; false otherwise</returns>
        public virtual bool IsExpectedFileType(OriginalFile originalFile)
        {
            return originalFile != null;
        }

        /// <summary>
        /// Handles the processing of the adding file result. We copy the file to the library and open it.
        /// </summary>
        /// <param name="succeeded"></param>
        /// <param name="originalFile"></param>
        public void ProcessAddFileResult(bool succeeded, OriginalFile originalFile)
        {
            // This is to clean up the pendantic callback we have setup here for the AddOriginalFile event and returning the result
            originalFile.SetAddFileCallback(null);

            // If it did not succeeded, just return
            if (!succeeded)
            {
                return;
            }

            // We will be able to open it by now
            m_downloadProgressDialogBox = null;

            // Would you like to open the book right away? Only if it is not immendiate mode
            bool readNow = false;
            if (!ImmediatelyOpen)
            {
                OpenDownloadedBookDialogBox openDialog =
                    new OpenDownloadedBookDialogBox(
                        IsInternalWebBrowsing ? "DownloadMoreButton" : "DownloadedBookClose") {Owner = App.Instance.MainWindow};
                openDialog.ShowDialog();
                readNow = openDialog.ReadNow;
            }

            // Is it required to be opened?
            if (readNow || ImmediatelyOpen) {
                m_originalFile.OpenOriginalFile();
            }
        }
    }
}
