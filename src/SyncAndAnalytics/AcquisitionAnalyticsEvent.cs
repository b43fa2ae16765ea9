using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Event sent when a book joins the library, with the way it was acquired as an int.
    /// </summary>
    public class AcquisitionAnalyticsEvent : BookAnalyticsEvent
    {
        protected override string EventName
        {
            get { return "Acquisition"; }
        }

        public AcquisitionAnalyticsEvent(AcquisitionMethodType acquisitionMethodType, DocumentLibraryItem libraryItem) : base(libraryItem)
        {
            DataPieces.Add(new AnalyticsData<int>("acquisitionMethod", (int)acquisitionMethodType));
        }
    }
}
