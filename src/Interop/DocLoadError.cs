namespace Fennovan.JalsaVel.Interop
{
	/// <summary>
	/// The kinds of error the reading engine reports while it opens a document.
	/// </summary>
	public enum DocLoadError
	{
		PasswordRequired,
		PassHashRequired,
		NoLicense,
		BadFile
	}
}
