namespace Fennovan.JalsaVel.Interop
{
	/// <summary>
	/// The outcome of opening a document; kept as an int in the record of a book that did not
	/// open.
	/// </summary>
	public enum DocLoadResult
	{
		Success,
		LockedFile,
		LoadError
	}
}
