using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Web;
using System.Text;

using Fennovan.JalsaVel;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Handles searching an epub document for its cover image
    /// </summary>    
    public class EpubDocumentCover : DocumentCover
    {
        #region Statics

        /// <summary>
        /// Singleton array of supported image handlers for cover page extraction
        /// </summary>
        private static StreamImageHandler[] s_streamImageHandlers;

        #endregion

        #region Constructors

        static EpubDocumentCover()
        {
            // The first handler that matches wins; the extension lists do not overlap, so the
            // order does not change the result.
            s_streamImageHandlers = 
                new StreamImageHandler[]{ new GifStreamImageHandler(), new PngStreamImageHandler(), new JpegStreamImageHandler() };
        }
        
        /// <summary>
        /// Constructor for an already existing cover thumbnail
        /// </summary>
        /// <param name="filename"></param>
        public EpubDocumentCover(string filename) 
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
        public EpubDocumentCover(IntPtr document, Uri uri)
            : base(document, uri)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Try finding a stream image handler using the given URL as a key
        /// </summary>
        /// <param name="url">URL to seach by</param>
        /// <returns>A valid image handler or null if there isn't one</returns>
        private static StreamImageHandler GetStreamImageHandler(string url)
        {
            // Returns the first handler whose extension matches, or null for unsupported image
            // types.
            foreach (StreamImageHandler handler in s_streamImageHandlers)
            {
                if (handler.MatchExtension(url))
                    return handler;
            }

            return null;
        }

        #endregion
        #region Overrides of DocumentCover

        /// <summary>
        /// searches the first page of the epub document for a cover that is the only image present
        /// </summary>
        /// <param name="document">the document to search for the cover</param>
        /// <param name="renderer">the renderer to rrender the document to determine if a cover is present</param>
        /// <returns>If it exists, returns the bitmap of the cover</returns>
        protected override WriteableBitmap ExtractCoverImage(IntPtr document, IntPtr renderer)
        {
            // Two characters beyond the reported size are reserved, and the full capacity is
            // passed so the native call knows the buffer limit.
            int size = NativeCommandExecutor.Instance.GetDocUrlSize(document);
            StringBuilder documentUrlBuilder = new StringBuilder(size+2);
            NativeCommandExecutor.Instance.GetDocUrl(document, documentUrlBuilder, documentUrlBuilder.Capacity);
            // A trailing slash is added so that only URLs inside the document, and not a sibling
            // prefix, pass the StartsWith check below.
            string documentUrlPrefix = Uri.UnescapeDataString(documentUrlBuilder.ToString()) + "/";
            // Both images and text are requested, because any visible text on the first page
            // disqualifies a cover.
            IntPtr displayElementSet = NativeCommandExecutor.Instance.CreateDisplayElementSet(renderer, (int)(DisplayElementType.IMAGE | DisplayElementType.TEXT));
            int numElements = NativeCommandExecutor.Instance.GetNumDisplayElements(displayElementSet);
            WriteableBitmap bitmap = null;

            try
            {
                for (int i = 0; i < numElements; i++)
                {
                    IntPtr displayElement = NativeCommandExecutor.Instance.GetDisplayElement(displayElementSet, i);
                    int displayElementType = NativeCommandExecutor.Instance.GetDisplayElementType(displayElement);
                    if (displayElementType == (int)DisplayElementType.IMAGE)
                    {
                        StringBuilder buffer = new StringBuilder(NativeCommandExecutor.Instance.GetDisplayElementUrlSize(displayElement) + 2);
                        NativeCommandExecutor.Instance.GetDisplayElementUrl(displayElement, buffer, buffer.Capacity);
                        // Both URLs are percent-decoded before the element URL is compared against
                        // the document URL prefix.
                        string url = Uri.UnescapeDataString(buffer.ToString());
                        // An image that lives outside the document means there is no cover.
                        if (!url.StartsWith(documentUrlPrefix))
                        {
                            return null;
                        }
                        StringBuilder sb = new StringBuilder(url);
                        // Stripping the document prefix leaves the path relative to the document,
                        // which is the key GetStreamData expects.
                        sb.Replace(documentUrlPrefix, "");
                        url = sb.ToString();

                        //determine which supported method matches the given url
                        var handler = GetStreamImageHandler(url);
                        if (handler != null)
                        {
                            // Exactly one supported image with no text qualifies as a cover; a
                            // second supported image rejects the whole page.
                            if (bitmap != null) // more than 1 image so cannot be a cover
                            {
                                return null;
                            }
                            else
                            {
                                // get the stream data from the document and create a bitmap out of it
                                byte[] bitmapData = NativeCommandExecutor.Instance.GetStreamData(document, url);
                                if (bitmapData != null)
                                {
                                    using (MemoryStream imageStream = new MemoryStream(bitmapData))
                                    {
                                        // Only the first frame is used, so an animated GIF gives
                                        // its first frame; disposing the stream afterward requires
                                        // the frame to already be decoded, which this code does
                                        // not force.
                                        bitmap = new WriteableBitmap(handler.CreateDecoder(imageStream).Frames[0]);
                                    }
                                }
                            }
                        }
                    }
                    else if (displayElementType == (int)DisplayElementType.TEXT) // there was some text so it is probably not a cover
                    {
                        if (NativeCommandExecutor.Instance.IsElementNotEmpty(displayElement)) // make sure the text is not just whitespace
                        {
                            return null;
                        }
                    }
                }
            }
            finally
            {
                // The element set is released on every exit path, including the early null returns
                // inside the loop.
                NativeCommandExecutor.Instance.DisposeDisplayElementSet(displayElementSet);
            }

            return bitmap;
        }
        #endregion
    }
}
