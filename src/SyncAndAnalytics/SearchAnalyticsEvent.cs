/*
 * Analytics event named "Search" that records the search term under "searchTerm", on top of
 * whatever BookAnalyticsEvent adds for the library item.
 */
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class SearchAnalyticsEvent : BookAnalyticsEvent
    {
        protected override string EventName
        {
            get { return "Search"; }
        }

        public SearchAnalyticsEvent(DocumentLibraryItem libraryItem, string searchTerm) : base(libraryItem)
        {
            DataPieces.Add(new AnalyticsData<string>("searchTerm", searchTerm));
        }
    }
}
