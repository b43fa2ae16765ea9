/*
 * Shows an annotation's excerpt and lets the user enter or edit its text. OK writes changed text
 * into the annotation, then either adds a new annotation to the view model or saves the annotation
 * file for an existing one. Closing in any other way removes a new annotation's highlight.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Fennovan.JalsaVel.Controls;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.Reader
{
    public partial class AnnotationDialogBox : ReaderDialog
    {
        private readonly ReaderViewModel m_viewModel;
        private readonly Annotation m_currentAnnotation;
        private readonly bool m_isNewAnnotation;
        /// <summary>
        /// Starts true so that every close except OK counts as a cancel.
        /// </summary>
        private bool m_isCancelling;

        public AnnotationDialogBox(
            ReaderViewModel viewModel,
            Annotation annotation,
            bool isNewAnnotation
        )
        {
            InitializeComponent();

            m_viewModel = viewModel;
            m_currentAnnotation = annotation;
            m_isNewAnnotation = isNewAnnotation;
            m_isCancelling = true;
        }

        /// <summary>
        /// A new annotation keeps the dialog's default title and label, while an existing one gets
        /// the view strings and its saved content.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.ExcerptText.Text = m_currentAnnotation.GetName(m_viewModel);

            if (!m_isNewAnnotation)
            {
                this.AnnotationDialogTitle.Text = App.GetString(
                    "ViewAnnotationDialogBoxTitle"
                );

                this.AnnotationTextBlock.Text =
                    App.GetString("ViewAnnotationTextBlock");

                this.AnnotationText.Text = m_currentAnnotation.Content;
            }
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Must be cleared before Close, because OnClosed runs during Close and would otherwise
            // remove a new annotation's highlight.
            m_isCancelling = false;
            Close();

            bool isAnnotationChanged = false;
            // Only update the existing annotation content if it actually has changed
            if (String.Compare(
                    m_currentAnnotation.Content,
                    AnnotationText.Text
                ) != 0)
            {
                m_currentAnnotation.UpdateContent(AnnotationText.Text);
                isAnnotationChanged = true;
            }

            // A new annotation goes to UpdateAnnotations. An existing one is saved, and the
            // analytics update event is raised only when its text changed.
            if (m_isNewAnnotation)
            {
                m_viewModel.UpdateAnnotations(m_currentAnnotation);
            }
            else
            {
                m_viewModel.SaveAnnotationFile();
                if (isAnnotationChanged)
                {
                    m_viewModel.RegisterAnnotationUpdateAnalyticsEvent(
                        m_currentAnnotation
                    );
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // On cancel a new annotation's highlight is removed; an existing one keeps its own.
            if (m_isCancelling && m_isNewAnnotation)
            {
                m_viewModel.RemoveAnnotationHighlight(m_currentAnnotation);
            }
        }
    }
}
