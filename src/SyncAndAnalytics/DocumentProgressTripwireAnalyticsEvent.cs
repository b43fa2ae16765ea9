/*
 * Event sent when reading progress crosses a tripwire. It adds percentRead, rounded down to a
 * multiple of ten, to the book fields.
 */
using System;
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class DocumentProgressTripwireAnalyticsEvent : BookAnalyticsEvent
    {
        #region Properties

        protected override string EventName
        {
            get { return @"DocumentProgressTripwire"; }
        }

        #endregion

        public DocumentProgressTripwireAnalyticsEvent(int percentRead, DocumentLibraryItem libraryItem) : base (libraryItem)
        {
            // An input of 37 gives 30, and 100 stays 100.
            int adjustedPercentRead = (int)(Math.Floor(percentRead / 10.0) * 10);

            this.DataPieces.Add(new AnalyticsData<int>("percentRead", adjustedPercentRead));
        }
    }
}
