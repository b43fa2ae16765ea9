using System;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Counts the time the user is active in the app. Reset marks activity and Stop ends it; a gap
    /// between two activities longer than the inactivity period counts only up to that period (the
    /// idle cut). A clock change voids the count since the last ZeroCounter, because times taken
    /// before and after the change cannot be subtracted. All members are thread-safe.
    /// </summary>
    public class ActiveTimeCounter
    {
        private readonly TimeSpan m_inactivityPeriod;

        private bool m_isRunning;
        private DateTime m_intervalStart;
        private DateTime m_lastActivity;
        private double m_totalMilliseconds;
        private bool m_timeWasChanged;

        public ActiveTimeCounter(double inactivityPeriod)
        {
            m_inactivityPeriod = TimeSpan.FromMilliseconds(inactivityPeriod);
            m_isRunning = false;
            m_totalMilliseconds = 0;
            m_timeWasChanged = false;
        }

        /// <summary>
        /// Marks user activity. After a gap longer than the inactivity period the running interval
        /// is closed at the last activity plus that period, and a new one starts now.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                DateTime now = DateTime.UtcNow;

                if (m_isRunning && now - m_lastActivity > m_inactivityPeriod)
                {
                    CloseInterval(now);
                    m_isRunning = false;
                }

                if (!m_isRunning)
                {
                    m_intervalStart = now;
                    m_isRunning = true;
                }

                m_lastActivity = now;
            }
        }

        /// <summary>
        /// Ends the running interval, at most one inactivity period after the last activity.
        /// </summary>
        public void Stop()
        {
            lock (this)
            {
                if (!m_isRunning)
                    return;

                CloseInterval(DateTime.UtcNow);
                m_isRunning = false;
            }
        }

        public void SetTimeWasChanged()
        {
            lock (this)
                m_timeWasChanged = true;
        }

        /// <summary>
        /// Gives the whole seconds counted since the last ZeroCounter, the running interval
        /// included. Returns false, with 0, when there is no whole second to report or the clock
        /// was changed meanwhile.
        /// </summary>
        public bool GetTotalTime(out long totalTime)
        {
            lock (this)
            {
                totalTime = 0;
                if (m_timeWasChanged)
                    return false;

                double milliseconds = m_totalMilliseconds;
                if (m_isRunning)
                    milliseconds += CountedMilliseconds(DateTime.UtcNow);

                totalTime = (long)(milliseconds / 1000);
                return totalTime > 0;
            }
        }

        /// <summary>
        /// Drops the whole seconds counted, so time already reported is not reported again; the
        /// fraction of a second left over is kept. A running interval goes on from the point counted
        /// so far; after a clock change the count is dropped and the interval starts again now.
        /// </summary>
        public void ZeroCounter()
        {
            lock (this)
            {
                if (m_isRunning)
                {
                    DateTime now = DateTime.UtcNow;
                    if (m_timeWasChanged)
                    {
                        m_intervalStart = now;
                        m_lastActivity = now;
                    }
                    else
                    {
                        m_totalMilliseconds += CountedMilliseconds(now);
                        m_intervalStart = CountedEnd(now);
                    }
                }

                m_totalMilliseconds = m_timeWasChanged ? 0 : m_totalMilliseconds % 1000;

                m_timeWasChanged = false;
            }
        }

        private void CloseInterval(DateTime now)
        {
            m_totalMilliseconds += CountedMilliseconds(now);
        }

        private double CountedMilliseconds(DateTime now)
        {
            return Math.Max(0, (CountedEnd(now) - m_intervalStart).TotalMilliseconds);
        }

        /// <summary>
        /// The running interval counts up to now, or up to the idle cut if that comes first.
        /// </summary>
        private DateTime CountedEnd(DateTime now)
        {
            DateTime idleCut = m_lastActivity + m_inactivityPeriod;
            return now < idleCut ? now : idleCut;
        }
    }
}
