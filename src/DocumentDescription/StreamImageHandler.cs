using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Abstract class for stream image handling
    /// </summary>
    public abstract class StreamImageHandler
    {
        /// <summary>
        /// Subclasses must overrice the extensions they can handle
        /// </summary>
        protected abstract string[] Extensions { get; }

        /// <summary>
        /// Convenience property for subclasses
        /// </summary>
        protected BitmapCreateOptions BitmapCreateOptions
        {
            // The source pixel format is kept, and Default caching is used for decoders built by
            // the subclasses.
            get { return BitmapCreateOptions.PreservePixelFormat;  }
        }

        /// <summary>
        /// Convenience property for subclasses
        /// </summary>
        protected BitmapCacheOption BitmapCacheOption
        {
            get { return BitmapCacheOption.Default;  }
        }

        /// <summary>
        /// Test if the file referenced by the given URL matches the classes supported file extensions
        /// </summary>
        /// <param name="url">any url</param>
        /// <returns>true if image type is supported</returns>
        public bool MatchExtension(string url)
        {
            // Matching is ordinal and case-sensitive, so "cover.PNG" does not match ".png", and a
            // null url throws.
            return Extensions.Any(e => url.EndsWith(e));
        }

        /// <summary>
        /// Each subclass must implement a method to create the right kind of bitmap decoder
        /// </summary>
        public abstract BitmapDecoder CreateDecoder(System.IO.Stream bitmapStream);
    }

    /// <summary>
    /// Handles GIF images
    /// </summary>
    public class GifStreamImageHandler : StreamImageHandler
    {
        private static readonly string[] s_extensions = new string[] { ".gif" };

        protected override string[] Extensions
        {
            get { return s_extensions; }
        }

        public override BitmapDecoder CreateDecoder(System.IO.Stream bitmapStream)
        {
            return new GifBitmapDecoder(bitmapStream, BitmapCreateOptions, BitmapCacheOption);
        }
    }

    /// <summary>
    /// Handles PNG images
    /// </summary>
    public class PngStreamImageHandler : StreamImageHandler
    {
        private static readonly string[] s_extensions = new string[] { ".png" };

        protected override string[] Extensions
        {
            get { return s_extensions; }
        }

        public override BitmapDecoder CreateDecoder(System.IO.Stream bitmapStream)
        {
            return new PngBitmapDecoder(bitmapStream, BitmapCreateOptions, BitmapCacheOption);
        }
    }

    /// <summary>
    /// Handles JPEG images
    /// </summary>
    public class JpegStreamImageHandler : StreamImageHandler
    {
        /// <summary>
        /// Both common JPEG extensions map to the same decoder.
        /// </summary>
        private static readonly string[] s_extensions = new string[] { ".jpeg", ".jpg" };

        protected override string[] Extensions
        {
            get { return s_extensions; }
        }

        public override BitmapDecoder CreateDecoder(System.IO.Stream bitmapStream)
        {
            return new JpegBitmapDecoder(bitmapStream, BitmapCreateOptions, BitmapCacheOption);
        }
    }
}
