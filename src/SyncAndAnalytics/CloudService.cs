/*
 * Singleton that talks to the cloud bookmark endpoint: it saves the reader's position and reads
 * back the last saved position for a book. Page turns are coalesced. RegisterPageTurn replaces a
 * single pending set of parameters and enables a one-minute timer; when the timer fires or
 * FlushPageTurn runs, the latest set is taken under a lock and posted with the user's access
 * token. On success the returned save date is queued on the book's private data and saved. The
 * class also owns the AccessTokenKeeper that the analytics engine uses, and IsEnabled gates
 * whether most cloud work is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class CloudService
    {
        // Constants

        private const string c_defaultCloudServer = @"https://cloudsync.example/";

        /// <summary>
        /// Combined with the domain, which must end in a slash, to form the bookmark endpoint.
        /// </summary>
        private const string c_cloudServerMask = @"{0}cloud/bookmark";

        /// <summary>
        /// Interval for the page-turn timer. Turns registered before it fires are merged into one
        /// post that carries the last position.
        /// </summary>
        private const double c_pageTurnWindow = 60 * 1000; // one minute


        // Members

        private static readonly CloudService s_instance = new CloudService();           // Singleton
        /// <summary>
        /// Readers for the two reply shapes: a PageResultToken on success and an
        /// AnalyticsErrorStatus otherwise.
        /// </summary>
        private static readonly DataContractJsonSerializer s_successStatusDeserializer = new DataContractJsonSerializer(typeof(PageResultToken));
        private static readonly DataContractJsonSerializer s_errorStatusDeserializer = new DataContractJsonSerializer(typeof(AnalyticsErrorStatus));

        private readonly AccessTokenKeeper m_accessTokenKeeper;
        /// <summary>
        /// Holds at most one pending page turn. It is also the lock object that makes swapping the
        /// value with the timer thread atomic.
        /// </summary>
        private readonly PageTurnParametersContainer m_pageTurnParametersContainer;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so InnerRegisterPageTurn
        /// runs off the UI thread. AutoReset keeps its default, so the handler turns the timer off
        /// itself.
        /// </summary>
        private readonly Timer m_pageTurnTimer;
        private string m_serverDomain;
        private SyncUploadWatcher m_syncUploadWatcher;


        // Properties

        public static CloudService Instance
        {
            get { return s_instance; }
        }

        public AccessTokenKeeper AccessTokenKeeper
        {
            get { return m_accessTokenKeeper; }
        }

        /// <summary>
        /// Checked by CheckAnalyticsLogin, RegisterPageTurn, FlushPageTurn and
        /// AnalyticsEngine.AddAnalyticsEvent. It is evaluated on each read, so changes to settings
        /// or activation take effect at once.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return App.GetString("AnalyticsAccount") != AppSettings.PlaceholderText &&    // we have a non-placeholder account name
                    PersistentSettings.Instance.SyncEnabled &&                                  // the sync is enabled
                    App.Instance.Activator.IsActivated();                                        // the book was activated
            }
        }

        public string ServerDomain
        {
            get { return m_serverDomain; }
            set { m_serverDomain = value; }
        }

        private string Server
        {
            // With a domain ending in a slash, the mask yields the domain followed by
            // cloud/bookmark.
            get { return string.Format(c_cloudServerMask, m_serverDomain); }
        }


        // Construction

        public CloudService()
        {
            m_accessTokenKeeper = new AccessTokenKeeper();

            // The default domain is set first and then immediately replaced by the configured
            // server for the saved index.
            m_serverDomain = c_defaultCloudServer;
            ResetCloudServer();

            m_pageTurnParametersContainer = new PageTurnParametersContainer();

            m_syncUploadWatcher = new SyncUploadWatcher();

            m_pageTurnTimer = new Timer(c_pageTurnWindow);
            m_pageTurnTimer.Elapsed += InnerRegisterPageTurn;
        }


        // Public methods

        public void ResetCloudServer()
        {
            m_serverDomain = AppSettings.GetCloudServer(PersistentSettings.Instance.AnalyticsServerIndex);
        }

        /// <summary>
        /// Builds a form POST and writes the body right away. GetRequestStream opens the
        /// connection, so network errors can be thrown here before GetResponse. Callers must call
        /// GetResponse to get the reply.
        /// </summary>
        public static HttpWebRequest GenerateCloudRequest(string server, CloudParameterSet parameters)
        {
            HttpWebRequest request = WebRequest.Create(server) as HttpWebRequest;
            request.Method = @"POST";
            request.ContentType = @"application/x-www-form-urlencoded";

            Stream requestStream = request.GetRequestStream();

            byte[] bytes = parameters.GeneratePostData();

            requestStream.Write(bytes, 0, bytes.Length);
            requestStream.Close();

            return request;
        }

        public void CheckAnalyticsLogin()
        {
            // if we are not syncing, do nothing
            if (!this.IsEnabled)
                return;

            // if we already have a token, do nothing
            if (m_accessTokenKeeper.Token != null)
                return;

            m_accessTokenKeeper.RenewToken();
        }

        public void SetShouldCancelSyncUpload()
        {
            // Sets a flag that InnerRegisterPageTurn checks once, between sending the body and
            // reading the response.
            m_syncUploadWatcher.SetShouldCancelSyncUpload();
        }

        public void ResetDefaultAccount()
        {
            // Runs on a task, so erasing files and resetting the token never block the caller.
            Task task = new Task(this.InnerResetDefaultAccount);
            task.Start();
        }

        private void InnerResetDefaultAccount()
        {
            // Files are erased before the token is reset. EraseAllAnalyticsFiles waits for any
            // upload that holds the engine lock.
            AnalyticsEngine.Instance.EraseAllAnalyticsFiles();
            m_accessTokenKeeper.ResetToken();
        }

        /// <summary>
        /// Only stores the latest parameters and enables the timer; nothing is sent here. Each call
        /// creates a new AnalyticsDataContainer for use in a later token renewal.
        /// </summary>
        public void RegisterPageTurn(double location, CloudSyncBookIdentifier cloudSyncBookIdentifier, string cfi, string title, double bookEndLocation, Fennovan.JalsaVel.DocumentDescription.ContentRecord contentRecord)
        {
            if (!this.IsEnabled)
                return;

            AnalyticsDataContainer analyticsDataContainer = new AnalyticsDataContainer();
            PageTurnParameters pageParameters = new PageTurnParameters(location, cloudSyncBookIdentifier, cfi, title, bookEndLocation, analyticsDataContainer, contentRecord);

            lock (m_pageTurnParametersContainer)
                m_pageTurnParametersContainer.PageTurnParameters = pageParameters;

            m_pageTurnTimer.Enabled = true;
        }

        public void FlushPageTurn()
        {
            if (!this.IsEnabled)
                return;

            // Sends any pending page turn now, on a task, instead of waiting for the timer. If the
            // timer fires later, it finds nothing pending and returns.
            Task task = new Task(InnerRegisterPageTurnAdapter);
            task.Start();
        }

        private void InnerRegisterPageTurnAdapter()
        {
            InnerRegisterPageTurn(null, null);
        }

        /// <summary>
        /// Shared by the timer's Elapsed event and FlushPageTurn, so source and e are ignored.
        /// </summary>
        private void InnerRegisterPageTurn(Object source, ElapsedEventArgs e)
        {
            // turn off the timer
            m_pageTurnTimer.Enabled = false;

            // reset the shouldCancelSyncUpload flag, then atomically copy the page turn parameters and reset the shared copy to null
            m_syncUploadWatcher.ResetShouldCancelSyncUpload();

            PageTurnParameters localPageTurnParameters = null;
            lock (m_pageTurnParametersContainer)
            {
                localPageTurnParameters = m_pageTurnParametersContainer.PageTurnParameters;
                // Clearing under the lock means a turn registered during the post is kept for the
                // next run, and two concurrent runs cannot send the same parameters.
                m_pageTurnParametersContainer.PageTurnParameters = null;
            }


            // if there is nothing to do, return
            if (localPageTurnParameters == null)
                return;

            // get a token
            if (m_accessTokenKeeper.Token == null)
            {
                // The container captured when the turn was registered is used for renewal.
                m_accessTokenKeeper.SyncRenewToken(localPageTurnParameters.AnalyticsDataContainer);

                // Without a token the turn is dropped, because it was already cleared from the
                // container.
                if (m_accessTokenKeeper.Token == null)
                    return;
            }

            // form the request
            CloudParameterSet parametersSet = new CloudParameterSet(new List<CloudParameter>{new CloudParameter(@"userId", m_accessTokenKeeper.Token.UserId),
                                                                        new CloudParameter(@"expiration", m_accessTokenKeeper.Token.Expiration),
                                                                        new CloudParameter(@"hmac", m_accessTokenKeeper.Token.Hmac),
                                                                        new CloudParameter(@"operation", @"update"),
                                                                        new CloudParameter(@"bookmark", localPageTurnParameters.Location.ToString()),
                                                                        new CloudParameter(@"hash", localPageTurnParameters.CloudSyncBookIdentifier.Identifier),
                                                                        new CloudParameter(@"deviceName", Environment.MachineName),
                                                                        new CloudParameter(@"accountName", App.GetString("AnalyticsAccount")),
                                                                        new CloudParameter(@"cfi", localPageTurnParameters.Cfi),
                                                                        new CloudParameter(@"userBookTitle", localPageTurnParameters.Title),
                                                                        new CloudParameter(@"bookEndLocation", localPageTurnParameters.BookEndLocation.ToString())
                                                                        }.ToArray()
                                                                    );

            // submit the request
            try
            {
                // The body is sent inside GenerateCloudRequest. A cancel flag set by then stops
                // the run before the response is read.
                HttpWebRequest request = GenerateCloudRequest(Server, parametersSet);
                if (m_syncUploadWatcher.ShouldCancelSyncUpload)
                    return;

                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    // A non-null token is treated as success; otherwise the reply is read as an
                    // error status.
                    PageResultToken token = s_successStatusDeserializer.ReadObject(response.GetResponseStream()) as PageResultToken;
                    if (token != null)
                    {
                        // we succeeded, so write to book, if we have a book
                        if (localPageTurnParameters.ContentRecord != null && localPageTurnParameters.ContentRecord.PrivateData != null)
                        {
                            // The server's save date is queued and the record saved only when a
                            // content record with private data was supplied.
                            localPageTurnParameters.ContentRecord.PrivateData.TimestampQueue.EnqueueTimestamp(token.SaveDate);
                            localPageTurnParameters.ContentRecord.Save();
                        }

                        return;
                    }

                    // if we are here, the cloud service returned an error
                    s_errorStatusDeserializer.ReadObject(response.GetResponseStream());
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Asks the server for the saved position of a book identified by its hash and cfi, and
        /// returns the token, or null on any request or parse failure. It reads
        /// m_accessTokenKeeper.Token directly, so a token must already exist, and it does not check
        /// IsEnabled.
        /// </summary>
        public PageResultToken RetrieveLastPage(CloudSyncBookIdentifier cloudSyncBookIdentifier, string cfi)
        {
            // form the request
            CloudParameterSet parametersSet = new CloudParameterSet(new List<CloudParameter>{new CloudParameter(@"userId", m_accessTokenKeeper.Token.UserId),
                                                                        new CloudParameter(@"expiration", m_accessTokenKeeper.Token.Expiration),
                                                                        new CloudParameter(@"hmac", m_accessTokenKeeper.Token.Hmac),
                                                                        new CloudParameter(@"operation", @"read"),
                                                                        new CloudParameter(@"hash", cloudSyncBookIdentifier.Identifier),
                                                                        new CloudParameter(@"accountName", App.GetString("AnalyticsAccount")),
                                                                        new CloudParameter(@"cfi", cfi)
                                                                        }.ToArray()
                                                                    );

            // submit the request
            try
            {
                // Sends the request and waits for the reply on the calling thread.
                using (HttpWebResponse response = GenerateCloudRequest(Server, parametersSet).GetResponse() as HttpWebResponse)
                {
                    PageResultToken token = s_successStatusDeserializer.ReadObject(response.GetResponseStream()) as PageResultToken;
                    if (token != null)
                        return token;

                    // if we are here, the cloud service returned an error
                    s_errorStatusDeserializer.ReadObject(response.GetResponseStream());

                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
