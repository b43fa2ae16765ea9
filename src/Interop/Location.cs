/*
 * Wraps a reference-counted native location handle and reads its bookmark text through native
 * calls.
 */
using System;
using System.Text;

namespace Fennovan.JalsaVel.Interop
{
	public class Location : IDisposable
	{
		private IntPtr m_loc;

		public Location( IntPtr rmLocation )
		{
			m_loc = rmLocation;
		}

		public bool IsValid
		{
			get
			{
				return ( m_loc != IntPtr.Zero );
			}
		}

		public Location( Location location )
		{
			m_loc = location.m_loc;

			// Both instances now hold the same handle, and the added native reference lets each
			// one be disposed separately.
			NativeCommandExecutor.Instance.AddRefLocation( this );
		}

		public static implicit operator IntPtr( Location loc )
		{
			return loc.m_loc;
		}

		public override string ToString()
		{
			StringBuilder text = new StringBuilder( 64 );

			int hr = 0;
			while( true )
			{
				try
				{
					NativeCommandExecutor.Instance.GetBookmarkLocation( m_loc, text, text.Capacity );
					break;
				}
				catch( System.Runtime.InteropServices.COMException ex )
				{
					hr = ex.ErrorCode;
					if( hr == unchecked( (int) 0x8007007A ) ) //ERROR_INSUFFICIENT_BUFFER
					{
						// The buffer starts at 64 characters and grows to 128, 256 and so on until
						// the native call fits; any other COM error is rethrown.
						text.Capacity *= 2;
						continue;
					}
					else
					{
						throw;
					}
				}
			}

			return text.ToString();
		}

		#region IDisposable Members

		public void Dispose()
		{
			if( m_loc != IntPtr.Zero )
			{
				NativeCommandExecutor.Instance.ReleaseLocation( this );
			}
			// Clearing the handle makes a second Dispose skip the native release.
			m_loc = IntPtr.Zero;
		}

		#endregion
	}
}
