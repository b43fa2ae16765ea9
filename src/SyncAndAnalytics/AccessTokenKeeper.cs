using System;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Obtains, holds and drops the analytics access token. A stored token still valid is reused;
    /// an expired one is refreshed with its refresh token; otherwise the default activated account
    /// logs in. Both requests go to {ServerDomain}cloud/login as forms, and the reply is an
    /// AnalyticsAccessToken. Nothing is requested while CloudService.IsEnabled is false.
    /// </summary>
    public class AccessTokenKeeper
    {
        private const string c_loginUrlMask = "{0}cloud/login";

        private static readonly DataContractJsonSerializer s_tokenDeserializer = new DataContractJsonSerializer(typeof(AnalyticsAccessToken));

        private readonly object m_renewalLock;
        private volatile HmacAccessToken m_token;

        /// <summary>
        /// Null while no token is held. Read without waiting for a renewal in progress.
        /// </summary>
        public HmacAccessToken Token
        {
            get { return m_token; }
        }

        public AccessTokenKeeper()
        {
            m_renewalLock = new object();
            m_token = null;
        }

        /// <summary>
        /// Takes the window snapshot on the calling thread and renews on a thread-pool task.
        /// </summary>
        public void RenewToken()
        {
            AnalyticsDataContainer dataContainer = new AnalyticsDataContainer();
            Task task = new Task(InnerRenewToken, dataContainer);
            task.Start();
        }

        private void InnerRenewToken(object dataContainerObj)
        {
            SyncRenewToken(dataContainerObj as AnalyticsDataContainer);
        }

        /// <summary>
        /// Does nothing while a token is held; callers that want a new one call ResetToken first.
        /// Renewals are serialized, so concurrent callers log in once. A token obtained from the
        /// server is recorded as a CloudLogin event with the window size of dataContainer, on a task
        /// that waits for the engine's lock.
        /// </summary>
        public void SyncRenewToken(AnalyticsDataContainer dataContainer)
        {
            HmacAccessToken newToken = null;

            lock (m_renewalLock)
            {
                if (m_token != null)
                    return;

                if (!CloudService.Instance.IsEnabled)
                    return;

                HmacAccessToken storedToken = HmacAccessToken.RetrieveCurrentInstance();
                if (storedToken != null && storedToken.IsValid)
                {
                    m_token = storedToken;
                    return;
                }

                string accountName = App.GetString("AnalyticsAccount");

                if (storedToken != null)
                {
                    newToken = RequestToken(new CloudParameter[] {
                        new CloudParameter(@"operation", @"refresh"),
                        new CloudParameter(@"userId", storedToken.UserId),
                        new CloudParameter(@"refreshToken", storedToken.RefreshToken),
                        new CloudParameter(@"accountName", accountName)
                    });

                    // A refused refresh token is not offered again.
                    if (newToken == null)
                        storedToken.ResetRefreshToken();
                }

                if (newToken == null)
                {
                    newToken = RequestToken(new CloudParameter[] {
                        new CloudParameter(@"operation", @"login"),
                        new CloudParameter(@"drmUserId", PersistentSettings.Instance.PrimaryUserId),
                        new CloudParameter(@"deviceName", Environment.MachineName),
                        new CloudParameter(@"accountName", accountName)
                    });
                }

                if (newToken == null)
                    return;

                m_token = newToken;
            }

            CloudLoginAnalyticsEvent loginEvent = new CloudLoginAnalyticsEvent();
            Task task = new Task(() => RecordCloudLogin(loginEvent, newToken, dataContainer));
            task.Start();
        }

        /// <summary>
        /// Drops the token, in memory and in the settings.
        /// </summary>
        public void ResetToken()
        {
            m_token = null;
            HmacAccessToken.ClearCurrentInstance();
        }

        /// <summary>
        /// Any failure (network, an HTTP error status, a reply that is not a token) gives null. A
        /// token is persisted through HmacAccessToken.CreateNewInstance.
        /// </summary>
        private static HmacAccessToken RequestToken(CloudParameter[] parameters)
        {
            try
            {
                string loginUrl = String.Format(c_loginUrlMask, CloudService.Instance.ServerDomain);
                HttpWebRequest request = CloudService.GenerateCloudRequest(loginUrl, new CloudParameterSet(parameters));

                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    AnalyticsAccessToken analyticsAccessToken = s_tokenDeserializer.ReadObject(response.GetResponseStream()) as AnalyticsAccessToken;
                    return HmacAccessToken.CreateNewInstance(analyticsAccessToken);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Locks the engine as its own writes do, so the event joins the current file after any
        /// write or upload in progress.
        /// </summary>
        private static void RecordCloudLogin(CloudLoginAnalyticsEvent loginEvent, HmacAccessToken token, AnalyticsDataContainer dataContainer)
        {
            lock (AnalyticsEngine.Instance)
            {
                AnalyticsDataFile currentFile = AnalyticsDataFile.GetCurrentAnalyticsFile();
                currentFile.AddEvent(loginEvent);
                currentFile.Write(token, dataContainer.MainWindowActualHeight, dataContainer.MainWindowActualWidth);
            }
        }
    }
}
