using System;

namespace Fennovan.JalsaVel.Interop
{
	/// <summary>
	/// The kinds of display element a renderer reports for its current screen; combined as flags
	/// when a set of elements is requested.
	/// </summary>
	[Flags]
	public enum DisplayElementType
	{
		IMAGE = 1,
		TEXT = 2
	}
}
