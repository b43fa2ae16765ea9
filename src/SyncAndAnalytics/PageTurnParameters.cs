/*
 * Immutable snapshot of one page turn, captured by CloudService.RegisterPageTurn and read later by
 * the timer or flush path. It holds the reading position, the book end position, the sync
 * identifier, the cfi and the title for the bookmark post. It also holds the data container used
 * if a token must be renewed, and the content record that receives the server's save date.
 */
using System.Windows.Controls;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;
using Newtonsoft.Json;
using System.Runtime.Serialization.Json;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class PageTurnParameters
    {
        private readonly double m_location;
        /// <summary>
        /// The reference is stored as given, so later ResetIdentifier calls on the same object
        /// change the identifier that is sent.
        /// </summary>
        private readonly CloudSyncBookIdentifier m_cloudSyncBookIdentifier;
        private readonly string m_cfi;
        private readonly string m_title;
        private readonly double m_bookEndLocation;
        private readonly AnalyticsDataContainer m_analyticsDataContainer;
        /// <summary>
        /// May be null, in which case CloudService skips storing the save date.
        /// </summary>
        private readonly ContentRecord m_contentRecord;

        public double Location
        {
            get { return m_location; }
        }

        public CloudSyncBookIdentifier CloudSyncBookIdentifier
        {
            get { return m_cloudSyncBookIdentifier; }
        }

        public string Cfi
        {
            get { return m_cfi; }
        }

        public string Title
        {
            get { return m_title; }
        }

        public double BookEndLocation
        {
            get { return m_bookEndLocation; }
        }

        public AnalyticsDataContainer AnalyticsDataContainer
        {
            get { return m_analyticsDataContainer; }
        }

        public ContentRecord ContentRecord
        {
            get { return m_contentRecord; }
        }

        public PageTurnParameters(double location, CloudSyncBookIdentifier cloudSyncBookIdentifier, string cfi, string title, double bookEndLocation, AnalyticsDataContainer analyticsDataContainer, ContentRecord contentRecord)
        {
            m_location = location;
            m_cloudSyncBookIdentifier = cloudSyncBookIdentifier;
            m_cfi = cfi;
            m_title = title;
            m_bookEndLocation = bookEndLocation;
            m_analyticsDataContainer = analyticsDataContainer;
            m_contentRecord = contentRecord;
        }
    }
}
