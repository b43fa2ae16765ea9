/*
 * Wraps a native content iterator handle and converts implicitly to IntPtr for native calls.
 * Dispose returns the handle to the native side, and a zero handle counts as invalid.
 */
using System;

namespace Fennovan.JalsaVel.Interop
{
	public class ContentIterator : IDisposable
	{
		readonly IntPtr m_iterator;

		public bool IsValid
		{
			get
			{
				return ( m_iterator != IntPtr.Zero );
			}
		}

		public ContentIterator( IntPtr iterator )
		{
			m_iterator = iterator;
		}

		public static implicit operator IntPtr( ContentIterator iterator )
		{
			return iterator.m_iterator;
		}

		#region IDisposable Members

		public void Dispose()
		{
			if( m_iterator != IntPtr.Zero )
			{
				NativeCommandExecutor.Instance.ReleaseContentIterator( m_iterator );
			}
		}
		#endregion
	}
}
