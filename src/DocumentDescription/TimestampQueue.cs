using System;
using System.Linq;
using System.Text;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Creates a representation of a round-robin timestamp queue.  This queue maintains a set beginning with the timestamp of the
    /// original downloaded document, through 5 timestamps of uploads.
    /// </summary>
    public class TimestampQueue
    {
        #region Constants
        /// <summary>
        /// The queue holds five timestamps, and the text form is the five values joined by "|"
        /// followed by "/" and the next write index, for example "1|2|0|0|0/2".
        /// </summary>
        private const int c_queueSize = 5;
        private const string c_itemSeparator = "|";
        private const string c_halfSeparator = "/";
        #endregion

        #region Fields
        private readonly long[] m_queue;
        private int m_currentIndex;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a timestamp queue from a string.  This can be used when recreating the object stored in the .xml file, as well as creating
        /// the object received from the server.
        /// </summary>
        /// <param name="stringValue">String value representing a timestamp queue.</param>
        public TimestampQueue(string stringValue)
        {
            m_queue = new long[c_queueSize];
            // Allocate the queue and fill in 0 in the rest
            if (string.IsNullOrEmpty(stringValue))
            {
                for (int i = 0; i < m_queue.Length; i++)
                {
                    m_queue[i] = 0;
                }
                m_currentIndex = 0;
            }
            else
            {
                // Sanity check a place to split the string.
                string[] splitString = stringValue.Split(new[]{c_halfSeparator}, StringSplitOptions.RemoveEmptyEntries);
                if (splitString.Length != 2)
                {
                    // This object is improperly formatted.
                    throw new ArgumentException("The string passed to the constructor of TimestampQueue is not properly formatted.");
                }
                // Verify the number of timestamps in this object.
                string[] timestampList = splitString[0].Split(new[] {c_itemSeparator}, StringSplitOptions.RemoveEmptyEntries);
                // Copy the timestamps read from the object into the queue, filling in 0s where appropriate
                for (int i = 0; i < m_queue.Length; i++)
                {
                    if (i < timestampList.Length)
                    {
                        long timestamp;
                        if (!long.TryParse(timestampList[i], out timestamp))
                        {
                            throw new ArgumentException("The string passed to the constructor of TimestrampQueue contains a number that cannot be parsed.");
                        }
                        m_queue[i] = timestamp;
                    }
                    else
                    {
                        m_queue[i] = 0;
                    }
                }
                int index;
                // The index is not range-checked here, so a value outside 0 to 4 makes the next
                // EnqueueTimestamp throw.
                if (!int.TryParse(splitString[1], out index))
                {
                    throw new ArgumentException("The string passed to the constructor of TimestampQueue contains an index that cannot be parsed.");
                }
                m_currentIndex = index;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// This function adds a timestmap to the queue.
        /// </summary>
        /// <param name="timestamp">Timestamp to add to the queue.</param>
        public void EnqueueTimestamp(long timestamp)
        {
            lock (this)
            {
                // The oldest slot is overwritten in turn, so only the last five timestamps are
                // kept.
                m_queue[m_currentIndex] = timestamp;
                // Increment the queue index and wrap around when we've inserted
                m_currentIndex++;
                if (m_currentIndex >= m_queue.Length)
                {
                    m_currentIndex = 0;
                }
            }
        }
        /// <summary>
        /// This function checks to see if a timestamp is present in the queue.
        /// </summary>
        /// <param name="timestamp">Timestamp to check for</param>
        /// <returns>True if the timestamp is present, false otherwise.</returns>
        public bool IsTimestampPresent(long timestamp)
        {
            lock (this)
            {
                // Zero fills the empty slots, so looking up zero is true for any queue that is not
                // full.
                return m_queue.Any(l => l == timestamp);
            }
        }
        /// <summary>
        /// This function generates a string representing this timestamp queue.  This object can be parsed by the constructor from the same class.
        /// </summary>
        /// <returns>A string representing this timestamp queue.</returns>
        public override string ToString()
        {
            lock (this)
            {
                StringBuilder builder = new StringBuilder();
                if (m_queue.Length == 0)
                {
                    return string.Empty;
                }
                // Insert the first timestamp.
                builder.Append(m_queue[0].ToString());
                // For all of the rest, insert an item separator, then the timestamp.
                for (int i = 1; i < m_queue.Length; i++)
                {
                    builder.Append(c_itemSeparator);
                    builder.Append(m_queue[i].ToString());
                }
                // Finally, insert the index separator, then the current index.
                builder.Append(c_halfSeparator);
                builder.Append(m_currentIndex.ToString());
                return builder.ToString();
            }
        }
        #endregion
    }
}
