/*
 * Pairs a beginning and an end Location with an optional highlight type and index. The range owns
 * both locations and disposes them with itself.
 */
using System;

namespace Fennovan.JalsaVel.Interop
{
	public class Range : IDisposable
	{
		Location m_beginning;
		readonly Location m_end;

		HighlightType? m_highlightType;
		int? m_index;

		public Location Beginning
		{
			get
			{
				return m_beginning;
			}
		}

		public Location End
		{
			get
			{
				return m_end;
			}
		}

		public HighlightType HighlightType
		{
			get
			{
				// Reading this before it is set throws InvalidOperationException from
				// Nullable.Value, and the same holds for Index; check IsFull first.
				return m_highlightType.Value;
			}
			set
			{
				m_highlightType = value;
			}
		}

		public int Index
		{
			get
			{
				return m_index.Value;
			}
			set
			{
				m_index = value;
			}
		}

		public bool IsValid
		{
			get
			{
				return Beginning != null && End != null;
			}
		}

		public bool IsFull
		{
			get
			{
				return IsValid && m_highlightType.HasValue && m_index.HasValue;
			}
		}

		public Range( Location beginning, Location end )
		{
			m_beginning = beginning;
			m_end = end;
		}

		public void ResetBeginning( Location beginning )
		{
			// The old beginning is disposed before it is replaced, so the caller hands ownership
			// of the new location to this range.
			m_beginning.Dispose();

			m_beginning = beginning;
		}

		public override string ToString()
		{
			return Beginning.ToString() + " : " + End.ToString();
		}

		#region IDisposable Members

		public void Dispose()
		{
			if( m_beginning != null )
			{
				m_beginning.Dispose();
			}
			if( m_end != null )
			{
				m_end.Dispose();
			}
		}
		#endregion
	}
}
