/*
 * Book event named DocumentReadBegin or DocumentReadEnd according to didStartReading, with no
 * extra fields.
 */
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class DocumentReadAnalyticsEvent : BookAnalyticsEvent
    {
          #region Properties

        protected override string EventName
        {
            get { return m_eventName; }
        }

        #endregion

        private readonly string m_eventName;

        public DocumentReadAnalyticsEvent(bool didStartReading, DocumentLibraryItem libraryItem) : base (libraryItem)
        {
            // The name is fixed at construction, so EventName stays constant for the event's
            // lifetime.
            m_eventName = didStartReading ? @"DocumentReadBegin" : @"DocumentReadEnd";
        }
    }
}
