/*
 * Wraps one annotation for display in a list, taking its name and page number from the view model
 * once, at construction, while Type and Content read through to the annotation on each access.
 */
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Controls
{
    /// <summary>
    /// A note, highlight or bookmark as the document page's notes list shows it.
    /// </summary>
    public class AnnotationListBoxItem
    {
        private readonly Annotation m_annotation;
        private readonly string m_name;
        private readonly string m_pageNumber;

        public AnnotationListBoxItem(Annotation annotation, ReaderViewModel viewModel)
        {
            m_annotation = annotation;
            // Both strings are computed here and kept, so they show what the view model gave at
            // construction and are not recomputed later.
            m_name = annotation.GetName(viewModel);
            m_pageNumber = annotation.GetHumanReadablePageNumber(viewModel);
        }

        public Annotation Annotation
        {
            get { return m_annotation; }
        }

        public AnnotationType Type
        {
            get { return m_annotation.Type; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string PageNumber
        {
            get { return m_pageNumber; }
        }

        public string Content
        {
            get { return m_annotation.Content; }
        }
    }
}
