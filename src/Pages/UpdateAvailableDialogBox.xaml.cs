/*
 * Offers an update. The link button opens the update URL, and Yes downloads the installer into the
 * temp folder behind a modal progress dialog. When the download completes, the handler closes that
 * dialog and queues one of three messages: cancelled, failed, or restart. The installer is
 * started, and the application shut down, only when the download finished, the file exists and
 * IsInstallerTrusted accepts it. Trust requires both a matching signer subject and a successful
 * WinVerifyTrust result.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.Pages
{
    /// <summary>
    /// Interaction logic for UpdateAvailableDialogBox.xaml
    /// </summary>
    public partial class UpdateAvailableDialogBox
    {
        private readonly string m_updateUrl;
        private readonly Dispatcher m_dispatcher;
        private string m_installerPath;
        private DownloadProgressDialogBox m_downloadProgressDialogBox;

        public UpdateAvailableDialogBox(string message, string updateUrl)
        {
            InitializeComponent();
            m_updateUrl = updateUrl;
            // Captured on the constructing thread, so the follow-up messages run there, after the
            // completion handler has returned.
            m_dispatcher = Dispatcher.CurrentDispatcher;
            MessageTextBlock.Text = message;
        }

        private void OnUpdateLinkClick(object sender, RoutedEventArgs e)
        {
            Close();
            System.Diagnostics.Process.Start(m_updateUrl);
        }

        private void OnYesClick(object sender, RoutedEventArgs e)
        {
            Close();

            //Reset last server message timestamp so you keep getting these messages until you update to latest version..
            PersistentSettings.Instance.LastServerMessageTimestamp = null;

            // Download the MSI
            var webClient = new WebClient();
            var uri = new Uri(m_updateUrl);
            // The file name comes from the URL path. For example, a path ending in /dl/Setup.msi
            // gives Setup.msi in the temp folder, and any query string is not part of LocalPath.
            var fileName = Path.GetFileName(uri.LocalPath);
            m_installerPath = Path.Combine(Path.GetTempPath(), fileName);
            // Both handlers are attached before DownloadFileAsync starts, so neither progress nor
            // completion events can be missed.
            webClient.DownloadFileCompleted += OnInstallerDownloadCompleted;
            m_downloadProgressDialogBox = new DownloadProgressDialogBox(webClient, "UpdateDownloadProgressTitle", "UpdateDownloadProgressMessage");
            m_downloadProgressDialogBox.Owner = App.Instance.MainWindow;
            webClient.DownloadProgressChanged += m_downloadProgressDialogBox.OnDownloadProgress;
            webClient.DownloadFileAsync(uri, m_installerPath);
            // ShowDialog blocks here until OnInstallerDownloadCompleted closes the progress
            // dialog.
            m_downloadProgressDialogBox.ShowDialog();
        }

        private void OnNoClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnInstallerDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            m_downloadProgressDialogBox.Close();
            m_downloadProgressDialogBox = null;

            if (e.Cancelled)
            {
                //Reset last server message timestamp so you keep getting these messages until you update to latest version..
                PersistentSettings.Instance.LastServerMessageTimestamp = null;
                m_dispatcher.BeginInvoke(new Action(DisplayDownloadCancelledMessage));
            }
            else if (e.Error != null || !File.Exists(m_installerPath) || !IsInstallerTrusted(m_installerPath))
            {
                //Reset last server message timestamp so you keep getting these messages until you update to latest version..
                PersistentSettings.Instance.LastServerMessageTimestamp = null;
                m_dispatcher.BeginInvoke(new Action(DisplayDownloadErrorMessage));
            }
            else
            {
                // Reached only when the download was not cancelled, reported no error, left a file
                // at m_installerPath, and that file passed IsInstallerTrusted. The || chain stops
                // at the first failing check, so the signature check never runs on a failed
                // download.
                m_dispatcher.BeginInvoke(new Action(DisplayRestartAppMessage));
            }
        }

        private void DisplayDownloadErrorMessage()
        {
            App.DisplaySimpleMessage("UpdateDownloadFailedTitle", "UpdateDownloadFailedMessage");
        }

        private void DisplayDownloadCancelledMessage()
        {
            App.DisplaySimpleMessage("UpdateDownloadCancelledTitle", "UpdateDownloadCancelledMessage");
        }

        private void DisplayRestartAppMessage()
        {
            App.DisplaySimpleMessage("UpdateCloseAppTitle", "UpdateCloseAppMessage");
            // The installer is started only after the message call returns, and the application
            // shuts down right after that.
            System.Diagnostics.Process.Start(m_installerPath);
            App.Instance.Shutdown();
        }

        /// <summary>
        /// A downloaded installer is run only when Windows accepts its Authenticode signature and
        /// it is signed by the same publisher as this program.
        /// </summary>
        private static bool IsInstallerTrusted(string path)
        {
            try
            {
                // The != is an exact, case-sensitive comparison of the two signers' subject names.
                // The second certificate comes from this program's own executable.
                if (X509Certificate.CreateFromSignedFile(path).Subject !=
                    X509Certificate.CreateFromSignedFile(Assembly.GetEntryAssembly().Location).Subject)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // An unsigned installer, or an unsigned program, gives no publisher to compare.
                return false;
            }

            // Both unmanaged blocks are allocated before the try and freed in finally, whatever
            // WinVerifyTrust returns or throws.
            IntPtr pathPointer = Marshal.StringToHGlobalUni(path);
            IntPtr fileInfoPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                WinTrustFileInfo fileInfo = new WinTrustFileInfo();
                fileInfo.cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
                fileInfo.pcwszFilePath = pathPointer;
                // fileInfo is copied into unmanaged memory before data.pFile points at it, because
                // the native call reads the file information through that pointer.
                Marshal.StructureToPtr(fileInfo, fileInfoPointer, false);

                WinTrustData data = new WinTrustData();
                // Each cbStruct must hold its own struct's size. Fields that are not set stay
                // zero.
                data.cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData));
                data.dwUIChoice = c_trustNoUi;
                data.dwUnionChoice = c_trustChoiceFile;
                data.pFile = fileInfoPointer;
                // A window handle of -1 together with the no-UI choice keeps the check silent.
                // Only a return of zero counts as trusted, and every other code rejects the
                // installer.
                return WinVerifyTrust(new IntPtr(-1), s_verifyActionGenericV2, ref data) == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(fileInfoPointer);
                Marshal.FreeHGlobal(pathPointer);
            }
        }

        private const uint c_trustNoUi = 2; // WTD_UI_NONE
        private const uint c_trustChoiceFile = 1; // WTD_CHOICE_FILE
        // WINTRUST_ACTION_GENERIC_VERIFY_V2
        private static readonly Guid s_verifyActionGenericV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Sequential layout keeps the field order and sizes matching the native WinTrust
        /// structures, so fields in these structs must not be reordered, added or removed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// LPStruct marshaling passes the Guid as a pointer to its 16 bytes, which is the form the
        /// native action id parameter takes.
        /// </summary>
        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);
    }
}
