/*
 * Queues analytics events into on-disk data files and uploads the files that are ready to the
 * cloud service, handing each upload an RSA public key taken from a server certificate.
 * AddAnalyticsEvent copies the event into a container and runs SyncAddAnalyticsEvent on a task.
 * That method gets an access token, appends the event to the current file, records the accumulated
 * active time and then uploads each ready file. Failed uploads are counted in a persistent table,
 * so a file is dropped after repeated failures, and the public key is cached in persistent
 * settings for a day. File work and uploads run under a lock on the engine instance, so concurrent
 * events are handled one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class AnalyticsEngine
    {
        private const int c_maxNumberOfAnalyticsFiles = 10;
        /// <summary>
        /// A file is deleted once its recorded upload failures reach this count. With 3, the third
        /// failed attempt removes it even though it was never sent.
        /// </summary>
        private const int c_maxNumberOfFailures = 3;

        private const double c_inactivityPeriod = 300 * 1000;   // 5 minutes in milliseconds

        /// <summary>
        /// Within this class it is only read through TripwirePercentage.
        /// </summary>
        private const int c_tripwirePercentage = 10;

        // Cloud URL masks

        private const string c_publicKeyUrlMask = "{0}cloud/cert";
        /// <summary>
        /// Formatted with CloudService.ServerDomain, which must end in a slash because the mask
        /// appends the path directly.
        /// </summary>
        private const string c_dataUrlMask = "{0}cloud/periodic";


        // Members

        private static readonly AnalyticsEngine s_instance = new AnalyticsEngine();

        /// <summary>
        /// Tracks user active time between uploads. SyncAddAnalyticsEvent reads it and zeroes it on
        /// each pass that has a token.
        /// </summary>
        private readonly ActiveTimeCounter m_activeTimeCounter;
        /// <summary>
        /// Persistent per-file upload failure counts, keyed by the data file's Filename.
        /// </summary>
        private readonly AnalyticsEventsFileTable m_fileTable;


        // Properties

        public static AnalyticsEngine Instance
        {
            get
            {
                return AnalyticsEngine.s_instance;
            }
        }

        public int TripwirePercentage
        {
            get
            {
                return AnalyticsEngine.c_tripwirePercentage;
            }
        }


        // Construction

        public AnalyticsEngine()
        {
            m_activeTimeCounter = new ActiveTimeCounter(c_inactivityPeriod);
            m_fileTable = new AnalyticsEventsFileTable();
        }


        // Public methods

        public void StopInactiveTimer()
        {
            m_activeTimeCounter.Stop();
        }

        public void ResetInactiveTimer()
        {
            m_activeTimeCounter.Reset();
        }

        public void MarkTimeHasChanged()
        {
            m_activeTimeCounter.SetTimeWasChanged();
        }

        public void EraseAllAnalyticsFiles()
        {
            // Takes the same lock as SyncAddAnalyticsEvent, so files are not deleted while an
            // event is being written or uploaded.
            lock (this)
            {
                List<FileInfo> analyticsFiles = AnalyticsDataFile.GetAllAnalyticsFiles();
                foreach (FileInfo file in analyticsFiles)
                {
                    // Deletion errors are ignored per file, so one file that cannot be deleted
                    // does not stop the rest from being erased.
                    try
                    {
                        file.Delete();
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Returns at once because the work runs on a thread-pool task. Callers never block on disk
        /// or network, and any exception stays inside that task.
        /// </summary>
        public void AddAnalyticsEvent(AnalyticsEvent analyticsEvent)
        {
            // if the cloud service is not enabled, ignore this event
            if (!CloudService.Instance.IsEnabled)
                return;

            // create a deep copy of the dataContainer and dispatch a new thread
            AnalyticsDataContainer dataContainer = new AnalyticsDataContainer(analyticsEvent);
            // The container is passed as the task's state object, which InnerAddAnalyticsEvent
            // casts back.
            Task task = new Task(InnerAddAnalyticsEvent, dataContainer);
            task.Start();
        }

        private void InnerAddAnalyticsEvent(object analyticsDataContainerObj)
        {
            // The task state arrives as object. Anything other than a container is rejected with
            // an exception that surfaces only in the faulted task.
            AnalyticsDataContainer dataContainer = analyticsDataContainerObj as AnalyticsDataContainer;

            if (dataContainer == null)
                throw new ArgumentException("You can only call AnalyticsEngine.InnerAddAnalyticsEvent() with an AnalyticsDataContainer object as parameter.");

            // forceAllFiles is false here, so only the files GetSealedAnalyticsFiles treats as
            // ready are uploaded.
            SyncAddAnalyticsEvent(dataContainer, false);
        }

        /// <summary>
        /// Runs synchronously on the calling thread. A container with a null AnalyticsEvent skips
        /// the write but still runs the active-time update and the upload pass, which lets callers
        /// flush files. forceAllFiles is handed to GetSealedAnalyticsFiles to choose which files to
        /// upload.
        /// </summary>
        public void SyncAddAnalyticsEvent(AnalyticsDataContainer dataContainer, bool forceAllFiles)
        {
            // get a token (synchronously)
            if (CloudService.Instance.AccessTokenKeeper.Token == null)
                CloudService.Instance.AccessTokenKeeper.SyncRenewToken(new AnalyticsDataContainer(dataContainer));

            // Read after the renewal attempt, so it may still be null. In that case the event is
            // still written locally, but nothing is uploaded.
            HmacAccessToken accessToken = CloudService.Instance.AccessTokenKeeper.Token;


            lock (this)
            {
                // add the event to the current analytics file
                AnalyticsDataFile currentFile = AnalyticsDataFile.GetCurrentAnalyticsFile();

                if (dataContainer.AnalyticsEvent != null)
                {
                    currentFile.AddEvent(dataContainer.AnalyticsEvent);
                    // The file is written right after the event is added and before any upload
                    // attempt, so the event is on disk even if the upload below fails.
                    currentFile.Write(accessToken, dataContainer.MainWindowActualHeight, dataContainer.MainWindowActualWidth);
                }

                // if we have no token, abort the upload
                if (accessToken == null)
                    return;

                // update the user active time and reset the time
                long totalTime;
                // GetTotalTime returning false means there is no time to record.
                if (m_activeTimeCounter.GetTotalTime(out totalTime))
                {
                    currentFile.RefreshUserActiveTime(totalTime);
                    currentFile.Write(accessToken, dataContainer.MainWindowActualHeight, dataContainer.MainWindowActualWidth);
                }

                // Zeroed whether or not time was recorded, so the next pass starts from a fresh
                // count.
                m_activeTimeCounter.ZeroCounter();

                // get the public key used for the upload
                RSAParameters? rsaKeyInfo = GetAnalyticsPublicKey();
                // Without a public key the pass ends here, and the events stay on disk for a later
                // call.
                if (!rsaKeyInfo.HasValue)
                    return;

                string dataUrl = String.Format(c_dataUrlMask, CloudService.Instance.ServerDomain);

                List<AnalyticsDataFile> readyToUploadFiles = AnalyticsDataFile.GetSealedAnalyticsFiles(forceAllFiles);

                foreach (AnalyticsDataFile dataFile in readyToUploadFiles)
                {
                    // Each file is written again with the token in hand, which is the new token
                    // after a renewal below.
                    dataFile.Write(accessToken, dataContainer.MainWindowActualHeight, dataContainer.MainWindowActualWidth);
                    bool shouldDeleteFile = false;
                    bool isSessionExpired;

                    // isSessionExpired is an out value, so Upload sets it on both success and
                    // failure. It is checked after the delete decision.
                    if (dataFile.Upload(dataUrl, rsaKeyInfo.Value, out isSessionExpired))
                        shouldDeleteFile = true;
                    else
                    {
                        // The table writes the count to disk, so failures accumulate across runs
                        // of the program.
                        m_fileTable.IncreaseNumFailuresForFile(dataFile.Filename);
                        if (m_fileTable.GetNumFailuresForFile(dataFile.Filename) >= c_maxNumberOfFailures)
                            shouldDeleteFile = true;
                    }

                    if (shouldDeleteFile)
                    {
                        try
                        {
                            // RemoveFile is only reached after File.Delete succeeds. A file that
                            // could not be deleted keeps its failure entry.
                            File.Delete(dataFile.Filename);
                            m_fileTable.RemoveFile(dataFile.Filename);
                        }
                        catch (Exception) { }    
                    }

                    // take corrective action
                    // if the session is expired, generate a new token and update the accessToken token
                    if (isSessionExpired)
                    {
                        // The token is reset before renewing so that SyncRenewToken fetches a
                        // fresh one. If renewal fails, the remaining files are left for a later
                        // pass.
                        CloudService.Instance.AccessTokenKeeper.ResetToken();
                        CloudService.Instance.AccessTokenKeeper.SyncRenewToken(new AnalyticsDataContainer(dataContainer));
                        if (CloudService.Instance.AccessTokenKeeper.Token == null)
                            return;
                        else
                            accessToken = CloudService.Instance.AccessTokenKeeper.Token;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached key parameters when the stored certificate was retrieved less than 24
        /// hours ago. Otherwise it downloads the certificate again; on failure it clears both
        /// settings so that the next call retries the download.
        /// </summary>
        private RSAParameters? GetAnalyticsPublicKey()
        {
            // if we have a recent version of the key, return that
            if (PersistentSettings.Instance.AnalyticsPublicKey != null)
            {
                if (PersistentSettings.Instance.AnalyticsPublicKeyRetrievalDate.HasValue)
                {
                    // A certificate retrieved at 09:00 UTC is reused until 09:00 UTC the next day
                    // and is fetched again after that.
                    if (PersistentSettings.Instance.AnalyticsPublicKeyRetrievalDate.Value > DateTime.UtcNow.Subtract(new TimeSpan(24, 0, 0)))          // last retrieval within 24 hours ago?
                        return this.GenerateRsaKeyInfo(PersistentSettings.Instance.AnalyticsPublicKey);
                }
            }

            // if not, retrieve from server
            byte[] x509key = RetrieveAnalyticsPublicKey();

            if (x509key == null)
            {
                PersistentSettings.Instance.AnalyticsPublicKeyRetrievalDate = null;
                PersistentSettings.Instance.AnalyticsPublicKey = null;
                return null;
            }

            PersistentSettings.Instance.AnalyticsPublicKeyRetrievalDate = DateTime.UtcNow;
            PersistentSettings.Instance.AnalyticsPublicKey = x509key;

            return this.GenerateRsaKeyInfo(x509key);
        }

        /// <summary>
        /// Downloads the PEM text, strips the BEGIN and END markers and base64-decodes the body
        /// into certificate bytes. Convert.FromBase64String ignores the remaining line breaks. Any
        /// network or decoding error returns null.
        /// </summary>
        private byte[] RetrieveAnalyticsPublicKey()
        {
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    string serverRequest = String.Format(c_publicKeyUrlMask, CloudService.Instance.ServerDomain);
                    StringBuilder encodedKey = new StringBuilder(webClient.DownloadString(serverRequest));
                    encodedKey.Replace("-----BEGIN CERTIFICATE-----", "");
                    encodedKey.Replace("-----END CERTIFICATE-----", "");

                    return Convert.FromBase64String(encodedKey.ToString());
                }
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Loads the certificate and exports only the public RSA parameters, since false excludes
        /// private values. A parse failure or a key that is not an RSA provider ends in the catch
        /// and returns null.
        /// </summary>
        private RSAParameters? GenerateRsaKeyInfo(byte[] x509key)
        {
            try
            {
                X509Certificate2 certificate = new X509Certificate2(x509key);
                RSACryptoServiceProvider rsaProvider = certificate.PublicKey.Key as RSACryptoServiceProvider;
                return rsaProvider.ExportParameters(false);
            }
            catch (Exception) { return null; }
        }
    }
}
