/*
 * Gives native code a timer through the SetTimeout and Cancel delegates. It runs
 * NativeCommandExecutor.FireTimer on the dispatcher of the thread that last called SetTimeoutImpl.
 */
using System;
using System.Windows.Threading;
using System.Timers;

namespace Fennovan.JalsaVel.Interop
{
	internal class TimerCallback
	{
		public delegate void FireTimer();
		private readonly NativeCommandExecutor.SetTimeout m_setTimeout;
		private readonly NativeCommandExecutor.Cancel m_cancel;
		private readonly System.Timers.Timer m_timer;
		private Dispatcher m_currentDispatcher;

		public NativeCommandExecutor.SetTimeout SetTimeout
		{
			get
			{
				return this.m_setTimeout;
			}
		}
				
		public NativeCommandExecutor.Cancel Cancel
		{
			get
			{
				return this.m_cancel;
			}
		}

		public TimerCallback()
		{
			m_setTimeout = SetTimeoutImpl;
			m_cancel = CancelImpl;

			m_timer = new System.Timers.Timer();
			m_timer.Elapsed += OnTimedEvent;
		}

		#region SetTimeoutMethods

		public void SetTimeoutImpl(int milliseconds)
		{
			// The dispatcher is captured on each call because System.Timers.Timer raises Elapsed
			// on a pool thread, and the firing has to run back on the caller's thread.
			m_currentDispatcher = Dispatcher.CurrentDispatcher;
			if (milliseconds > 0)
			{
				// For example, 250 arms the timer for one firing after 250 ms, while zero or less
				// queues the callback on the dispatcher straight away.
				m_timer.Interval = milliseconds;
				m_timer.Enabled = true;
			}
			else
			{
				m_currentDispatcher.BeginInvoke(new FireTimer(FireTimerImpl), null);
			}
		}

		public void CancelImpl()
		{
		}

		private void OnTimedEvent(Object source, ElapsedEventArgs e)
		{
			// Disabling the timer makes each SetTimeoutImpl call produce a single firing.
			m_timer.Enabled = false;
			m_currentDispatcher.BeginInvoke(new FireTimer(FireTimerImpl), null);
		}

		#endregion SetTimeoutMethods

		#region FireTimerMethods

		private void FireTimerImpl()
		{
			NativeCommandExecutor.Instance.FireTimer();
		}

		#endregion FireTimerMethods
	}
}
