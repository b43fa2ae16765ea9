/*
 * Book event for annotation actions, named through a static lookup table indexed by
 * HighlightEventType. It adds the enclosing chapter's title and start position, the start and end
 * page positions and the highlighted excerpt.
 */
using System;
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class HighlightAnalyticsEvent : BookAnalyticsEvent
    {
        #region Constants

        private static readonly string[] s_eventNames;

        #endregion

        #region Properties

        protected override string EventName
        {
            get { return m_eventName; }
        }

        #endregion

        private readonly string m_eventName;

        #region Construction

        static HighlightAnalyticsEvent()
        {
            // The array is sized by the number of enum values and indexed by their integer values,
            // so Add, Update, Delete and Share must have values within that range. Any entry not
            // set here stays null.
            s_eventNames = new string[Enum.GetValues(typeof(HighlightEventType)).Length];
            s_eventNames[(int)HighlightEventType.Add] = @"AnnotationAdd";
            s_eventNames[(int)HighlightEventType.Update] = @"AnnotationUpdate";
            s_eventNames[(int)HighlightEventType.Delete] = @"AnnotationDelete";
            s_eventNames[(int)HighlightEventType.Share] = @"Share";
        }

        public HighlightAnalyticsEvent(HighlightEventType eventType, Annotation annotation, Document doc, DocumentLibraryItem libraryItem) : base (libraryItem)
        {
            m_eventName = s_eventNames[(int)eventType];

            double startPageNum = doc.GetPageNumberFromBookmark(annotation.Start);
            // An annotation without an End reports an endLocation of 0.
            double endPageNum = !String.IsNullOrEmpty(annotation.End) ? doc.GetPageNumberFromBookmark(annotation.End) : 0;

            // With no enclosing chapter, the event reports an empty chapter title and a chapter
            // start of 0.
            var enclosingChapter = doc.FindEnclosingChapter(startPageNum);

            string chapterTitle = (enclosingChapter != null) ? enclosingChapter.Title : String.Empty;
            double chapterStartPage = (enclosingChapter != null) ? enclosingChapter.PagePosition : 0;

            this.DataPieces.Add(new AnalyticsData<string>("chapter", chapterTitle));
            this.DataPieces.Add(new AnalyticsData<double>("chapterStartLocation", chapterStartPage));
            this.DataPieces.Add(new AnalyticsData<double>("endLocation", endPageNum));
            this.DataPieces.Add(new AnalyticsData<double>("startLocation", startPageNum));
            this.DataPieces.Add(new AnalyticsData<string>("highlightedString", annotation.Excerpt));
        } 

        #endregion
    }
}
