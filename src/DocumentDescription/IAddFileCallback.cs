namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Told when adding an original file to the library has finished.
    /// </summary>
    public interface IAddFileCallback
    {
        /// <summary>
        /// Called with the outcome of adding the file.
        /// </summary>
        /// <param name="succeeded">Whether the file was added.</param>
        /// <param name="originalFile">The original file that was added.</param>
        void ProcessAddFileResult(bool succeeded, OriginalFile originalFile);
    }
}
