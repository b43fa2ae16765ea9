using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.DocumentDescription
{
	/// <summary>
	/// Factory responsible for instatiating DocumentOriginalFile objects.
	/// </summary>
	public class DocumentOriginalFileFactory : OriginalFileFactory
	{
		static DocumentOriginalFileFactory()
		{
			// Array size must match the number of entries assigned below.
			s_originalFileTypes = new OriginalFileType[2];
			s_originalFileTypes[0] = new OriginalFileType(".epub", "application/epub+zip");
			s_originalFileTypes[1] = new OriginalFileType(".pdf", "application/pdf");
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
		public override OriginalFile CreateInstance(string filename, LibraryViewModel viewModel, bool isTemporaryFile, bool isInternalDownload)
		{
			return new DocumentOriginalFile(filename, viewModel, isTemporaryFile, isInternalDownload);
		}

		/// <summary>
		/// Conditionally add an extension to the file.
		/// </summary>
		/// <param name="filename">The filename (full path) to which a known file extension may be appended.</param>
		/// <param name="contentType">The content type of the filename, which defines the known extension to be appended to the filename.</param>
		/// <returns>The original filename with the known file extension if contentType was known, or the original filename if contentType was not known.</returns>
		public override string AddExtension(string filename, string contentType)
		{
			// The first type whose MIME type matches wins; an unknown type leaves the filename
			// unchanged.
			foreach (OriginalFileType originalFileType in s_originalFileTypes)
			{
				if (originalFileType.MatchMimeType(contentType))
				{
					return originalFileType.AddExtension(filename);
				}
			}

			return filename;
		}

		private static readonly OriginalFileType[] s_originalFileTypes;
	}
}
