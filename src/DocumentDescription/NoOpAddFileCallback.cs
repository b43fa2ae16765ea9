namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// A No-Op function object for the IAddFileCallback interface.
	/// </summary>
	public class NoOpAddFileCallback : IAddFileCallback
	{
		#region IAddFileCallback Members

		/// <summary>
		/// A no-op ProcessAddFileResult.
		/// </summary>
		/// <param name="succeeded">Whether the file was successfully added or not.</param>
		/// <param name="originalFile">The original file.</param>
		public void ProcessAddFileResult(bool succeeded, OriginalFile originalFile)
		{
		}

		#endregion
	}
}
