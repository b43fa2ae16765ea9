using System;
using System.Windows.Media.Imaging;

using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    public class PdfDocumentCover : DocumentCover
    {
        public PdfDocumentCover(string filename)
            : base(filename)
        {
        }

        /// <summary>
        /// Constructor for a new cover thumbnail, asynchronously creates it using the given document and print page
        /// callback method.
        /// </summary>
        /// <param name="document">Native document pointer that needs to be pumped (protected until finished).
        /// Otherwise we cannot be sure it will remain valid.</param>
        /// <param name="uri">Source URI of document</param>
        public PdfDocumentCover(IntPtr document, Uri uri)
            : base(document, uri)
        {
        }

        /// <summary>
        /// PDF documents never yield an extracted cover image here.
        /// </summary>
        protected override WriteableBitmap ExtractCoverImage(IntPtr document, IntPtr renderer)
        {
            return null;
        }
    }
}
