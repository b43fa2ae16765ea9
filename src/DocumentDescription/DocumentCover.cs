using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Settings;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// The cover thumbnail of a book, kept as a PNG file in the covers folder under the book's file
    /// name. A new book gets the image its document type extracts, or else its first page.
    /// </summary>
    public abstract class DocumentCover
    {
        /// <summary>
        /// The thumbnail, or null if the book has none.
        /// </summary>
        public ImageSource Image
        {
            get
            {
                // Loaded on first use; the file is read whole and closed, so it can be deleted later.
                if (m_image == null && File.Exists(m_coverFilename))
                {
                    try
                    {
                        BitmapImage image = new BitmapImage();
                        image.BeginInit();
                        image.CacheOption = BitmapCacheOption.OnLoad;
                        image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                        image.UriSource = new Uri(m_coverFilename);
                        image.EndInit();
                        image.Freeze();
                        m_image = image;
                    }
                    catch (Exception)
                    {
                    }
                }
                return m_image;
            }
        }

        /// <summary>
        /// For a book whose thumbnail already exists.
        /// </summary>
        /// <param name="filename">The book's file name.</param>
        protected DocumentCover(string filename)
        {
            m_coverFilename = CreateCoverFilename(filename);
        }

        /// <summary>
        /// For a new book: the thumbnail is made from the document before the constructor returns,
        /// so the caller may release the document afterwards.
        /// </summary>
        /// <param name="document">Native document pointer.</param>
        /// <param name="uri">Source URI of the document.</param>
        protected DocumentCover(IntPtr document, Uri uri)
        {
            m_coverFilename = CreateCoverFilename(uri.LocalPath);
            m_requestRepaint = RequestRepaint;
            m_reportNavigation = ReportNavigation;
            m_surfaceCheckout = SurfaceCheckout;
            m_surfaceCheckin = SurfaceCheckin;
            CreateCover(document);
        }

        /// <summary>
        /// Finds the cover image of the document laid out at its first page.
        /// </summary>
        /// <returns>The cover, or null if the first page is to be used.</returns>
        protected abstract WriteableBitmap ExtractCoverImage(IntPtr document, IntPtr renderer);

        /// <summary>
        /// Deletes the thumbnail file.
        /// </summary>
        public void Delete()
        {
            try { File.Delete(m_coverFilename); }
            catch (Exception)
            { }
        }

        private static string CreateCoverFilename(string bookFilename)
        {
            return Path.Combine(AppSettings.CoversPath, Path.GetFileName(bookFilename) + c_coverExtension);
        }

        private void CreateCover(IntPtr document)
        {
            IntPtr renderer = IntPtr.Zero;
            // A book whose cover cannot be made still joins the library, without a thumbnail.
            try
            {
                renderer = NativeCommandExecutor.Instance.CreateRenderer(document, m_requestRepaint, m_reportNavigation);
                if (renderer == IntPtr.Zero)
                {
                    return;
                }

                NativeCommandExecutor.Instance.SetViewport(renderer, c_coverWidth, c_coverHeight);
                NativeCommandExecutor.Instance.NavigateToPagePosition(document, renderer, 0);

                BitmapSource cover = ExtractCoverImage(document, renderer);
                if (cover == null)
                {
                    cover = RenderFirstPage(renderer);
                }
                SaveCover(cover);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (renderer != IntPtr.Zero)
                {
                    NativeCommandExecutor.Instance.DisposeRenderer(renderer);
                }
                m_bitmap = null;
            }
        }

        /// <summary>
        /// Renders the current page scaled to fit the thumbnail size.
        /// </summary>
        private BitmapSource RenderFirstPage(IntPtr renderer)
        {
            Size naturalSize = NativeCommandExecutor.Instance.GetNaturalSize(renderer).Size;
            int width = c_coverWidth;
            int height = c_coverHeight;
            if (naturalSize.Width > 0 && naturalSize.Height > 0)
            {
                double scale = Math.Min(c_coverWidth / naturalSize.Width, c_coverHeight / naturalSize.Height);
                NativeCommandExecutor.Instance.SetScale(renderer, scale);
                width = Math.Max(1, (int)(naturalSize.Width * scale));
                height = Math.Max(1, (int)(naturalSize.Height * scale));
            }

            m_bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
            NativeCommandExecutor.Instance.SetViewport(renderer, width, height);
            // As for printing, the stride argument is the width in pixels.
            NativeCommandExecutor.Instance.RenderSurface(renderer, 0, 0, width, height, width, m_surfaceCheckout, m_surfaceCheckin);
            return m_bitmap;
        }

        /// <summary>
        /// Writes the cover as PNG, shrunk to the thumbnail size if it is larger.
        /// </summary>
        private void SaveCover(BitmapSource cover)
        {
            double scale = Math.Min((double)c_coverWidth / cover.PixelWidth, (double)c_coverHeight / cover.PixelHeight);
            if (scale < 1.0)
            {
                cover = new TransformedBitmap(cover, new ScaleTransform(scale, scale));
            }

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(cover));
            using (FileStream stream = new FileStream(m_coverFilename, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }

        private IntPtr SurfaceCheckout(int minX, int minY, int maxX, int maxY)
        {
            // The bitmap stays locked until SurfaceCheckin.
            m_bitmap.Lock();
            m_bitmap.AddDirtyRect(new Int32Rect(minX, minY, maxX - minX, maxY - minY));
            return m_bitmap.BackBuffer;
        }

        private void SurfaceCheckin()
        {
            m_bitmap.Unlock();
        }

        private void RequestRepaint(int xMin, int yMin, int xMax, int yMax)
        {
        }

        private void ReportNavigation()
        {
        }

        private const string c_coverExtension = ".png";
        private const int c_coverWidth = 300;
        private const int c_coverHeight = 400;

        /// <summary>
        /// The delegates are held in fields so they stay alive while native code may call them.
        /// </summary>
        private readonly NativeCommandExecutor.RequestRepaint m_requestRepaint;
        private readonly NativeCommandExecutor.ReportNavigation m_reportNavigation;
        private readonly NativeCommandExecutor.SurfaceCheckout m_surfaceCheckout;
        private readonly NativeCommandExecutor.SurfaceCheckin m_surfaceCheckin;
        private readonly string m_coverFilename;
        private WriteableBitmap m_bitmap;
        private ImageSource m_image;
    }
}
