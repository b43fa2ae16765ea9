using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// An abstract class that provides the print functionality
    /// </summary>
    public abstract class DocumentPrinter : IDisposable
    {
        #region Member Variables
        
        /// <summary>
        /// These delegates are stored in fields so they stay alive for as long as this printer
        /// exists, since native code receives them and calls them back later during rendering.
        /// </summary>
        private readonly NativeCommandExecutor.SurfaceCheckout m_surfaceCheckout;
        private readonly NativeCommandExecutor.SurfaceCheckin m_surfaceCheckin;
        private readonly NativeCommandExecutor.RequestRepaint m_requestRepaint;
        private readonly NativeCommandExecutor.ReportNavigation m_reportNavigation;
        private readonly IntPtr m_document;
        private readonly double m_printableAreaHeight;
        private readonly double m_printableAreaWidth;
        private BitmapSource m_page;
        private WriteableBitmap m_currentBitmap;

        #endregion

        #region Properties 

        /// <summary>
        /// This is called in PrintPage to ready the renderer before rendering. Implementations should call
        /// the NativeCommandExecutor to re-size the renderer, perform any wrapping or scaling.  The return
        /// value is the new size for the renderer. 
        /// </summary>
        /// <param name="pageNum">The page to print</param>
        /// <returns>The new size for the renderer</returns>
        protected abstract Size PreparePrint(int pageNum);

        /// <summary>
        /// A pointer to the renderer provided through the native interop interface
        /// </summary>
        protected IntPtr Renderer { get; private set; }

        /// <summary>
        /// Height of the page the intended to print the document
        /// </summary>
        protected double PrintableAreaHeight
        {
            get { return m_printableAreaHeight; }
        }

        /// <summary>
        /// Width of the page the intended to print the document
        /// </summary>
        protected double PrintableAreaWidth
        {
            get { return m_printableAreaWidth; }
        }

        /// <summary>
        /// The native document pointer
        /// </summary>
        protected IntPtr Document
        {
            get { return m_document; }
        }
        
        /// <summary>
        /// The page after calling PrintPage, this image is the whole page regardless of the size of the renderer.
        /// </summary>
        public ImageSource Page
        {
            get { return m_page; }
        }

        #endregion

        #region Constructors

        public DocumentPrinter(IntPtr document, double printableAreaHeight, double printableAreaWidth)
        {
            m_document = document;
            m_printableAreaHeight = printableAreaHeight;
            m_printableAreaWidth = printableAreaWidth;
            m_page = null;
            Renderer = IntPtr.Zero;

            // Each method group is converted to a delegate once here, so the same delegate
            // instances are passed to native code on every print.
            m_surfaceCheckout = SurfaceCheckout;
            m_surfaceCheckin = SurfaceCheckin;
            m_requestRepaint = RequestRepaint;
            m_reportNavigation = ReportNavigation;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The main method, printing a page with default arrangment and setting the
        /// resulting bitmap to the Page which can be used when calling Print on the
        /// PrintDialog.
        /// </summary>
        /// <param name="pageNum">the page to print</param> 
        public void PrintPage(int pageNum)
        {
            // Page is cleared first, so a failure anywhere below leaves Page null and never shows
            // an image from an earlier page.
            m_page = null;
            try
            {
                // The renderer is created lazily on the first print and reused for later pages
                // until Dispose releases it.
                if (Renderer == IntPtr.Zero)
                {
                    Renderer = NativeCommandExecutor.Instance.CreateRenderer(m_document, m_requestRepaint, m_reportNavigation);
                    if (Renderer == IntPtr.Zero)
                        throw new InvalidOperationException("Renderer was not created.");
                }

                //allow the sub classes to prepare the renderer as they wish, i.e. wrap, scale, etc...
                //and return the new size for us to use
                Size newSize = PreparePrint(pageNum);

                //create the bitmap using the new size provied to render the page
                m_currentBitmap = new WriteableBitmap((int) newSize.Width, 
                                                      (int) newSize.Height, 
                                                      96, 
                                                      96, 
                                                      PixelFormats.Bgr32, 
                                                      null);

                //set the returned page BitmapSource to the new WritableBitmap that is zero'd out to print white
                m_page = m_currentBitmap;

                // Height is passed before width here, matching the parameter order of CreateImage.
                CreateImage(Renderer, (int) newSize.Height, (int) newSize.Width);
            }
            catch (Exception)
            {
                m_page = null;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets up the renderer for rendering, gets the data from the renderer and sends it to the WriteableBitmap
        /// </summary>
        /// <param name="renderer">the renderer to render the image</param>
        /// <param name="height">the requested height of the image</param>
        /// <param name="width">the requested width of the image</param>
        private void CreateImage(IntPtr renderer, int height, int width)
        {
            NativeCommandExecutor.Instance.SetViewport(renderer, width, height);
            // The stride argument is the width in pixels, and the native renderer writes into the
            // bitmap only between its checkout and checkin callbacks.
            NativeCommandExecutor.Instance.RenderSurface(renderer, 0, 0, width, height, width, m_surfaceCheckout, m_surfaceCheckin);
        }

        /// <summary>
        /// Lock and add the updated rectangle to the bitmap
        /// </summary>
        /// <param name="minX">min X value for the updated rectangle</param>
        /// <param name="minY">min Y value for the updated rectangle</param>
        /// <param name="maxX">max X value for the updated rectangle</param>
        /// <param name="maxY">max Y value for the updated rectangle</param>
        /// <returns></returns>
        private IntPtr SurfaceCheckout(int minX, int minY, int maxX, int maxY)
        {
            // The bitmap stays locked until SurfaceCheckin runs, so each checkout must be paired
            // with one checkin.
            m_currentBitmap.Lock();
            // The native side passes max coordinates, which are turned into a width and height;
            // for example 10,20 to 110,70 marks a 100 by 50 region.
            m_currentBitmap.AddDirtyRect(new Int32Rect(minX, minY, maxX-minX, maxY-minY));
            return m_currentBitmap.BackBuffer;
        }
        
        /// <summary>
        /// Unlocks the bitmap when the render is finished
        /// </summary>
        private void SurfaceCheckin()
        {
            m_currentBitmap.Unlock();
        }

        /// <summary>
        /// Required by the interop interface, unused in this application
        /// </summary>
        private void ReportNavigation()
        {
        }

        /// <summary>
        /// Required by the interop interface, unused in this application
        /// </summary>
        /// <param name="xMin"></param>
        /// <param name="yMin"></param>
        /// <param name="xMax"></param>
        /// <param name="yMax"></param>
        private void RequestRepaint(int xMin, int yMin, int xMax, int yMax)
        {
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// dispose the created renderer.
        /// </summary>
        public void Dispose()
        {
            // Calling Dispose more than once is harmless, because the renderer handle is zeroed
            // after it is released.
            if (Renderer != IntPtr.Zero)
            {
                NativeCommandExecutor.Instance.DisposeRenderer(Renderer);
                Renderer = IntPtr.Zero;                
            }
        }
        #endregion
    }
}
