/*
 * Analytics event named "PageTurn" that adds five values to the DataPieces collection that
 * BookAnalyticsEvent sets up for the library item.
 */
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class PageTurnAnalyticsEvent : BookAnalyticsEvent
    {
        protected override string EventName
        {
            get { return "PageTurn"; }
        }

        public PageTurnAnalyticsEvent(string chapterName,
            long firstReadDate,
            double chapterStartLocation,
            int timeSpent,
            double percentageRead,
            DocumentLibraryItem libraryItem) : base(libraryItem)
        {
            // The first argument of each AnalyticsData is its key, so renaming a key changes the
            // name the value is recorded under; the five additions follow the order of the
            // constructor parameters.
            DataPieces.Add(new AnalyticsData<string>("chapter", chapterName));
            DataPieces.Add(new AnalyticsData<long>("firstReadDate", firstReadDate));
            DataPieces.Add(new AnalyticsData<double>("chapterStartLocation", chapterStartLocation));
            DataPieces.Add(new AnalyticsData<int>("timeSpent", timeSpent));
            DataPieces.Add(new AnalyticsData<double>("percentageRead", percentageRead));
        }
    }
}
