/*
 * Pairs the formatted excerpt shown for one search hit with the location where the hit begins, so
 * each displayed result carries its match start with it.
 */
using System.Windows.Controls;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.Reader
{
    public class SearchResultContent
    {
        #region Fields
        private readonly TextBlock m_textBlock;
        private readonly Location m_location;
        #endregion

        #region Properties
        public TextBlock FormattedSearchText { get { return m_textBlock; } }
        public Location Location { get { return m_location; } }
        #endregion

        #region Constructor
        public SearchResultContent(TextBlock textBlock, Location location)
        {
            m_textBlock = textBlock;

            m_location = location;
        }
        #endregion
    }
}
