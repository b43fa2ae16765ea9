using System;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The word next to a location: with after false the word found by stepping back from it, with
    /// after true the word found by stepping forward. Used to pick the word a click lands on.
    /// </summary>
    public class WordSelection : IDisposable
    {
        /// <summary>
        /// True if a non-empty word was found.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return m_start != null && m_end != null && m_start.IsValid && m_end.IsValid &&
                    NativeCommandExecutor.Instance.CompareLocations(m_start, m_end) < 0;
            }
        }

        /// <summary>
        /// How near the word is to the location: 0 if the location lies within the word, otherwise
        /// minus the number of characters between them. The higher, the nearer.
        /// </summary>
        public int Diff
        {
            get { return m_diff; }
        }

        public WordSelection(Document document, Location location, bool after)
        {
            using (ContentIterator iterator = new ContentIterator(document.GetContentIterator(location)))
            {
                if (!iterator.IsValid)
                {
                    return;
                }

                if (after)
                {
                    NativeCommandExecutor.Instance.MoveIteratorToNext(iterator);
                    m_end = new Location(NativeCommandExecutor.Instance.GetLocationOnIterator(iterator));
                    NativeCommandExecutor.Instance.MoveIteratorToPrevious(iterator);
                    m_start = new Location(NativeCommandExecutor.Instance.GetLocationOnIterator(iterator));
                }
                else
                {
                    NativeCommandExecutor.Instance.MoveIteratorToPrevious(iterator);
                    m_start = new Location(NativeCommandExecutor.Instance.GetLocationOnIterator(iterator));
                    NativeCommandExecutor.Instance.MoveIteratorToNext(iterator);
                    m_end = new Location(NativeCommandExecutor.Instance.GetLocationOnIterator(iterator));
                }
            }

            if (!IsValid)
            {
                return;
            }

            // The gap is the text between the word and the location, on whichever side it lies.
            if (NativeCommandExecutor.Instance.CompareLocations(m_end, location) < 0)
            {
                m_diff = -GetTextLength(document, m_end, location);
            }
            else if (NativeCommandExecutor.Instance.CompareLocations(location, m_start) < 0)
            {
                m_diff = -GetTextLength(document, location, m_start);
            }
        }

        /// <summary>
        /// True if both selections span the same word.
        /// </summary>
        public bool PointsToSameLocations(WordSelection other)
        {
            return NativeCommandExecutor.Instance.CompareLocations(m_start, other.m_start) == 0 &&
                NativeCommandExecutor.Instance.CompareLocations(m_end, other.m_end) == 0;
        }

        /// <summary>
        /// A new range over the word; the caller owns it.
        /// </summary>
        public Range GetRange()
        {
            return new Range(new Location(m_start), new Location(m_end));
        }

        public void Dispose()
        {
            if (m_start != null)
            {
                m_start.Dispose();
            }
            if (m_end != null)
            {
                m_end.Dispose();
            }
        }

        private static int GetTextLength(Document document, Location from, Location to)
        {
            // The range is built from copies, so disposing it leaves the given locations alive.
            using (Range range = new Range(new Location(from), new Location(to)))
            {
                string text = document.GetText(range);
                return text != null ? text.Length : 0;
            }
        }

        private readonly Location m_start;
        private readonly Location m_end;
        private readonly int m_diff;
    }
}
