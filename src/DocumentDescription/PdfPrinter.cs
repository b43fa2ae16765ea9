using System;
using System.Windows;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Provides PDF specific printer functionality
    /// </summary>
    public class PdfPrinter : DocumentPrinter
    {
        public PdfPrinter(IntPtr document, double printableAreaHeight, double printableAreaWidth)
            : base(document, printableAreaHeight, printableAreaWidth)
        {
        }

        /// <summary>
        /// Figure out the correct scaling to render the pdf to fit the page.
        /// </summary>
        /// <param name="pageNum"></param>
        /// <returns></returns>
        protected override Size PreparePrint(int pageNum)
        {
            NativeCommandExecutor.Instance.NavigateToPagePosition(Document, Renderer, pageNum);
            Size naturalSize = NativeCommandExecutor.Instance.GetNaturalSize(Renderer).Size;
            double widthRatio = PrintableAreaWidth / naturalSize.Width;
            double heightRatio = PrintableAreaHeight / naturalSize.Height;
            double scale;
            // The axis with the smaller ratio is the one that limits the fit; for example in a
            // 600 by 800 area a 500 by 600 page has ratios of 1.2 and 1.33, so the scale is
            // 600/500, which is 1.2.
            if (widthRatio < heightRatio)
            {
                scale = widthRatio;
            }
            else
            {
                scale = heightRatio;
            }
            NativeCommandExecutor.Instance.SetScale(Renderer, scale);
            NativeCommandExecutor.Instance.SetViewport(Renderer, naturalSize.Width, naturalSize.Height);
            // The bitmap is sized to the full printable area, and the scaled page is drawn into
            // it.
            return new Size(PrintableAreaWidth, PrintableAreaHeight);
        }
    }
}
