/*
 * Runs a text search over a document in chunks and tracks which hit is highlighted. The search
 * range starts as the whole book; after each hit, its beginning moves to that hit's end. Each
 * FindMoreHits call therefore resumes where the previous call stopped and adds up to 25 hits.
 * Highlighting works by index into the stored hits, and -1 means no hit is highlighted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.Reader
{
    public class SearchQuery : IDisposable
    {
        private const int c_hitChunkSize  = 25;

        private readonly string m_searchQuery;
        private readonly Document m_doc;

        private readonly List<SearchHit> m_searchHits;

        private int m_currentHighlightedResult;
        private Range m_currentSearchRange;
        private bool m_wasBookFullySearched;

        /// <summary>
        /// Builds new formatted content for every hit each time the property is read.
        /// </summary>
        public SearchResultContent[] Results { get { return m_searchHits.Select( h => h.GenerateContent() ).ToArray(); } }
        public bool NoHits { get { return m_searchHits.Count <= 0; } }
        public bool WasBookFullySearched { get { return m_wasBookFullySearched; } }

        public SearchQuery(string searchQuery, Document doc)
        {
            m_searchQuery = searchQuery;
            m_doc = doc;

            m_searchHits = new List<SearchHit>();
            m_currentSearchRange = m_doc.GetFullBookRange();
            m_wasBookFullySearched = false;

            m_currentHighlightedResult = -1;
        }

        public void FindMoreHits()
        {
            for (int i = 0; i < c_hitChunkSize; ++i)
            {
                // A null result means nothing remains in the range, so the flag is set and the
                // chunk ends early.
                var hitRange = m_doc.FindText(m_currentSearchRange.Beginning, m_currentSearchRange.End, m_searchQuery);
                if (hitRange == null)
                {
                    m_wasBookFullySearched = true;
                    break;
                }
                try
                {
                    m_searchHits.Add(new SearchHit(hitRange, m_doc));
                }
                catch (Exception)
                {
                    // If the search hit cannot be generated for a given instance
                    // just skip it and continue with the search
                }
                // The range advances even when building the hit failed, so a failing hit is
                // skipped rather than found again on the next pass.
                m_currentSearchRange.ResetBeginning(new Location(hitRange.End));
            }
        }

        public Location GetResultLocation(int i)
        {
            return m_searchHits[i].Range.Beginning;
        }

        /// <summary>
        /// Clears the old highlight first, so at most one hit is highlighted at a time. i must be a
        /// valid hit index.
        /// </summary>
        public void HighlightResult(int i)
        {
            LowlightCurrentResult();
            m_currentHighlightedResult = i;
            m_searchHits[m_currentHighlightedResult].Range.HighlightType = HighlightType.Selection;
            m_doc.HighlightRange(m_searchHits[m_currentHighlightedResult].Range);
        }

        public void LowlightCurrentResult()
        {
            // A value of -1 means nothing is highlighted, so there is nothing to remove.
            if (m_currentHighlightedResult >= 0)
            {
                m_doc.RemoveHighlight(m_searchHits[m_currentHighlightedResult].Range);
                m_currentHighlightedResult = -1;
            }
        }

        public void Dispose()
        {
        }
    }
}
