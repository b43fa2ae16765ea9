/*
 * Captures one search match with a short surrounding excerpt and turns it into a formatted result
 * line. The constructor records the match's zero-based page and reads a prefix by stepping a
 * content iterator backwards. It then reads the match text, and finally reads forward after the
 * match until the combined excerpt nears 200 characters. GenerateContent lays these out as a bold
 * grey page label followed by the prefix, the bold match and the suffix. It hands the TextBlock
 * and the match start to a SearchResultContent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Text;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.Reader
{
    public class SearchHit : IDisposable
    {
        #region Constant
        private const string c_fontFamily = "Segoe UI";
        private const double c_pagePrefixFontSize = 11;
        private const double c_excerptFontSize = 14;
        /// <summary>
        /// Size caps for the result TextBlock. With wrapping on, an excerpt taller than 48 units is
        /// clipped rather than enlarging the line.
        /// </summary>
        private const int c_textBlockMaxWidth = 310;
        private const int c_textBlockMaxHeight = 48;
        #endregion

        #region Fields
        private readonly int m_page;
        private readonly string m_prefixText;
        private readonly string m_searchText;
        private readonly string m_suffixText;
        private readonly Range m_range;
        #endregion

        #region Properties
        public Range Range { get { return m_range; } }
        #endregion

        #region Constructor
        public SearchHit(Range range, Document doc)
        {
            m_range = range;
            // Zero-based page index; GenerateContent adds one for display.
            m_page = NativeCommandExecutor.Instance.GetPagePositionFromLocation(m_range.Beginning);
            int charCount;
            // charCount comes back as the prefix length and starts the suffix budget, so a long
            // prefix leaves less room after the match.
            m_prefixText = GetPrefixExcerptText(m_range.Beginning, doc, out charCount);
            m_searchText = doc.GetText(m_range);
            m_suffixText = GetSuffixExcerptText(m_range.End, doc, charCount);
        }
        #endregion

        #region Brushes

        private static readonly SolidColorBrush s_pageBrush = Brushes.Gray;

        #endregion

        private static readonly char[] s_whitespaceChars = { ' ', '\t', '\n', '\r' };

        #region Public Methods

        public SearchResultContent GenerateContent()
        {
            var formattedSearchText = new TextBlock
                                          {
                                              TextWrapping = TextWrapping.Wrap,
                                              MaxHeight = c_textBlockMaxHeight,
                                              MaxWidth = c_textBlockMaxWidth
                                          };

            // The page label fills the SearchResultPageMask resource with the one-based page
            // number, at size 11.
            var pageRun = BuildFormattedRun(String.Format(App.GetString("SearchResultPageMask"), m_page + 1),
                                                 c_pagePrefixFontSize);
            pageRun.Foreground = s_pageBrush;

            formattedSearchText.Inlines.Add(new Bold(pageRun));
            // A space run separates the label from the excerpt. The prefix and suffix are normal
            // weight and the match is bold, all at size 14.
            formattedSearchText.Inlines.Add(BuildFormattedRun(" ", c_excerptFontSize));
            formattedSearchText.Inlines.Add(BuildFormattedRun(m_prefixText, c_excerptFontSize));
            formattedSearchText.Inlines.Add(new Bold(BuildFormattedRun(m_searchText, c_excerptFontSize)));
            formattedSearchText.Inlines.Add(BuildFormattedRun(m_suffixText, c_excerptFontSize));

            return new SearchResultContent(formattedSearchText, m_range.Beginning);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Walks backwards from the match start one iterator step at a time, reading the chunk
        /// between the iterator and writingLocation. It stops at 50 characters, after 100 steps,
        /// when writingLocation equals IntPtr.Zero, when text cannot be read, or when a chunk
        /// contains a period. It returns the text from the chosen start to the match, or an empty
        /// string.
        /// </summary>
        private string GetPrefixExcerptText(Location location, Document doc, out int charCount)
        {
            charCount = 0;
            int savedCharCount = 0;

            Location writingLocation = new Location(location);

            Location lastPeriodLocation = null;
            Location prevLocation = null;

            using (ContentIterator iterator = new ContentIterator(doc.GetContentIterator(location)))
            {
                for (int idx = 0; charCount < 50 && idx < 100 && writingLocation != IntPtr.Zero; idx++)
                {
                    NativeCommandExecutor.Instance.MoveIteratorToPrevious(iterator);
                    Location iteratorLocation = new Location(NativeCommandExecutor.Instance.GetLocationOnIterator(iterator));
                    Range localRange = new Range(iteratorLocation, writingLocation);
                    string newText = doc.GetText(localRange);
                    // we failed this iteration, stop reading
                    if (newText == null)
                    {
                        iteratorLocation.Dispose();
                        break;
                    }

                    // we have a period in the string, 
                    if (newText.Contains("."))
                    {
                        // The chunk holding the period is not included: the prefix starts at the
                        // boundary just after it, and charCount covers only earlier chunks. A
                        // period in the first chunk leaves charCount at 0 and therefore gives an
                        // empty prefix.
                        lastPeriodLocation = writingLocation;
                        iteratorLocation.Dispose();
                        break;
                    }

                    charCount += newText.Length;

                    // The previous boundary is released and the iterator's location becomes the
                    // new one, so only one boundary is owned at a time.
                    writingLocation.Dispose();
                    writingLocation = iteratorLocation;

                    // A fallback start exists only once five steps have completed. Example: chunks
                    // of 12 characters reach 60 on the fifth step, so prevLocation is set and 60
                    // characters are kept. Chunks of 20 reach 60 on the third step, leave
                    // prevLocation null and yield an empty prefix.
                    if (idx >= 4)
                    {
                        // from the fifth iteration read on, remember the location and its char count
                        prevLocation = writingLocation;
                        savedCharCount = charCount;
                    }
                }
            }

            Location startPositionLocation = null;
            // A stop at a period takes priority. Otherwise the fallback start and its count are
            // used, and if there is neither, the count is cleared so that the empty result below
            // is returned.
            if (lastPeriodLocation != null)
            {
                startPositionLocation = lastPeriodLocation;
            }
            else if (prevLocation != null)
            {
                startPositionLocation = prevLocation;
                charCount = savedCharCount;
            }
            else
            {
                charCount = 0;
            }

            if (charCount <= 0)
            {
                writingLocation.Dispose();
                return String.Empty;
            }

            // The start is writingLocation itself, so it is released once the text is read.
            var text = RemoveWhiteSpacesFromExcerpt(doc.GetText(new Range(startPositionLocation, location)));
            writingLocation.Dispose();

            // trim starting wtihe space
            text = text.TrimStart(s_whitespaceChars);

            // trim starting with , or ; or " or ’ or ” followed by a space
            if (text.Length >= 2)
            {
                char first = text[0];
                char second = text[1];

                // Example: ", the cat" loses its first two characters and becomes "the cat". A
                // mark that is not followed by a space is kept.
                if (second == ' ')
                {
                    switch (first)
                    {
                        case ',':
                        case ';':
                        case '"':
                        case '’':
                        case '”':
                            text = text.Substring(2);
                            break;
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// Walks forward from the match end, adding each chunk to the count passed in, until the
        /// count reaches 200, 100 steps pass, or text cannot be read. The excerpt runs from the
        /// match end to the last readable boundary. Example: a prefix of 60 leaves the suffix to
        /// gather about 140 characters.
        /// </summary>
        private string GetSuffixExcerptText(Location location, Document doc, int charCount)
        {
            Location writingLocation = new Location(location);

            Location nextLocation = null;

            using (ContentIterator iterator = new ContentIterator(doc.GetContentIterator(location)))
            { 
                // The increment moves writingLocation to nextLocation after the body has released
                // the old boundary. On failure, nextLocation is released instead and
                // writingLocation stays at the last good boundary.
                for (int idx = 0; charCount < 200 && idx < 100 && writingLocation != IntPtr.Zero; writingLocation = nextLocation, idx++)
                {
                    NativeCommandExecutor.Instance.MoveIteratorToNext(iterator);
                    nextLocation = new Location(NativeCommandExecutor.Instance.GetLocationOnIterator(iterator));
                    Range localRange = new Range(writingLocation, nextLocation);
                    string newText = doc.GetText(localRange);
                    // we failed, stop reading
                    if (newText == null)
                    {
                        nextLocation.Dispose();
                        break;
                    }
                    charCount += newText.Length;
                    writingLocation.Dispose();
                }
            }

            var excerpt = new Range(location, writingLocation);
            string text = RemoveWhiteSpacesFromExcerpt(doc.GetText(excerpt)).TrimEnd(s_whitespaceChars);
            writingLocation.Dispose();
            return text;
        }

        /// <summary>
        /// Newlines and carriage returns become spaces, and then two passes halve runs of spaces.
        /// "\r\n" becomes two spaces and then one. Runs of up to four spaces end as one space,
        /// while longer runs can keep more than one.
        /// </summary>
        private string RemoveWhiteSpacesFromExcerpt(string excerpt)
        {
            var builder = new StringBuilder(excerpt);
            builder.Replace("\n", " ");
            builder.Replace("\r", " ");
            builder.Replace("  ", " ");
            builder.Replace("  ", " ");
            return builder.ToString();
        }

        /// <summary>
        /// Each run gets its own FontFamily built from the fixed font name, and the size that is
        /// passed in.
        /// </summary>
        private Run BuildFormattedRun(string text, double fontSize)
        {
            return new Run(text)
                {
                    FontFamily = new FontFamily(c_fontFamily),
                    FontSize = fontSize
                };
        }
        #endregion

        public void Dispose()
        {
        }
    }
}
