/*
 * Base for events about a book. The constructor adds the title, loan status, identifier, file
 * format code, publisher and author from the library item, so every derived event carries these
 * fields.
 */
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public abstract class BookAnalyticsEvent : AnalyticsEvent
    {
        public BookAnalyticsEvent(DocumentLibraryItem libraryItem)
        {
            this.DataPieces.Add(new AnalyticsData<string>("title", libraryItem.ContentRecord.Title));
            this.DataPieces.Add(new AnalyticsData<bool>("isLoan", libraryItem.LoanExpirationDate.HasValue));
            this.DataPieces.Add(new AnalyticsData<string>("identifier", libraryItem.ContentRecord.Metadata.Identifier));
            // The format enum is sent as its integer value.
            this.DataPieces.Add(new AnalyticsData<int>("fileFormat", (int)libraryItem.TypeCharacteristics.AnalyticsFileFormat));
            this.DataPieces.Add(new AnalyticsData<string>("publisher", libraryItem.ContentRecord.Metadata.Publisher));
            this.DataPieces.Add(new AnalyticsData<string>("creator", libraryItem.ContentRecord.Metadata.Author));
        }
    }
}
