namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Factory responsible for instatiating AcsmOriginalFile objects.
	/// </summary>
	public class AcsmOriginalFileFactory : OriginalFileFactory
	{
		/// <summary>
		/// The ACSM factory recognises exactly one type, identified both by extension and by MIME
		/// type.
		/// </summary>
		static AcsmOriginalFileFactory()
		{
			// Array size must match the number of entries assigned below, or the lookup will hit a
			// null element.
			s_originalFileTypes = new OriginalFileType[1];
			s_originalFileTypes[0] = new OriginalFileType(".acsm", "application/vnd.adobe.adept+xml" );
		}

		/// <summary>
		/// Find out what filetypes are supported by the factory.
		/// </summary>
		protected override OriginalFileType[] OriginalFileTypes
		{
			get { return s_originalFileTypes; }
		}

		/// <summary>
		/// Create a document using an original file already existing on the filesystem.
		/// </summary>
		/// <param name="filename">The name of the original file that exists on the filesystem. (full path)</param>
		/// <param name="viewModel">A handle to the shared library view model.</param>
		/// <param name="isTemporaryFile">Whether the original file is a disposable temporary file.</param>
		/// <param name="isInternalDownload">Whether the original file is a disposable temporary file that has been downloaded, and would therefore be completely secure.</param>
		/// <returns>An original file.</returns>
		public override OriginalFile CreateInstance(string filename, Fennovan.JalsaVel.ViewModels.LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
		{
			// No duplicate check is made here; AcsmOriginalFile decides what happens once
			// fulfillment finishes.
			return new AcsmOriginalFile(filename, viewModel, isTemporaryFile, isInternalDownload);
		}

		private static readonly OriginalFileType[] s_originalFileTypes;
	}
}
