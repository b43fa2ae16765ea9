using System;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The reading position as the location slider shows it: a fraction from 0 (first page) to 1
    /// (last page). Moving the slider goes to the matching page.
    /// </summary>
    public class DocumentPosition
    {
        /// <summary>
        /// While false, SetPosition does nothing.
        /// </summary>
        public bool ChangesEnabled
        {
            get { return m_changesEnabled; }
            set { m_changesEnabled = value; }
        }

        /// <summary>
        /// The current page as a fraction of the book, from 0 to 1.
        /// </summary>
        public double HumanReadableFraction
        {
            get
            {
                double lastPage = m_pageManager.TotalPages - 1;
                if (lastPage <= 0)
                {
                    return 0.0;
                }
                return Math.Min(1.0, (m_pageManager.CurrentHumanReadablePage - 1) / lastPage);
            }
        }

        public DocumentPosition(ReaderViewModel viewModel, DocumentPageManager pageManager)
        {
            m_viewModel = viewModel;
            m_pageManager = pageManager;
            m_changesEnabled = false;
        }

        /// <summary>
        /// Makes SetPosition ignore the current fraction once, so that moving the slider to the
        /// current page does not navigate again.
        /// </summary>
        public void TemporarilyDisableChanges()
        {
            m_ignoredFraction = HumanReadableFraction;
        }

        /// <summary>
        /// Goes to the page at the given fraction of the book.
        /// </summary>
        public void SetPosition(double fraction)
        {
            double? ignoredFraction = m_ignoredFraction;
            m_ignoredFraction = null;
            if (!m_changesEnabled || fraction == ignoredFraction)
            {
                return;
            }

            double lastPage = m_pageManager.TotalPages - 1;
            int page = (int)Math.Round(Math.Max(0.0, Math.Min(1.0, fraction)) * Math.Max(0.0, lastPage));
            if (page != m_pageManager.CurrentHumanReadablePage - 1)
            {
                m_viewModel.GoToPage(page, true);
            }
        }

        private readonly ReaderViewModel m_viewModel;
        private readonly DocumentPageManager m_pageManager;
        private bool m_changesEnabled;
        private double? m_ignoredFraction;
    }
}
