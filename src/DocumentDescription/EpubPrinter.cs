/*
 * Prepares an EPUB page for the base printer: it moves the renderer to the requested page, shows
 * page numbers and clears the margins, and the bitmap takes the renderer's natural size.
 */
using System;
using System.Windows;
using Fennovan.JalsaVel.Interop;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Provides Epub document specific printer functionality
    /// </summary>
    public class EpubPrinter : DocumentPrinter
    {
        public EpubPrinter(IntPtr document, double printableAreaHeight, double printableAreaWidth)
            : base(document, printableAreaHeight, printableAreaWidth)
        {
        }
        protected override Size PreparePrint(int pageNum)
        {
            NativeCommandExecutor.Instance.NavigateToPagePosition(Document, Renderer, pageNum);
            NativeCommandExecutor.Instance.ShowPageNumbers(Renderer, true);
            NativeCommandExecutor.Instance.SetMargins(Renderer, 0, 0, 0, 0);

            // The printable area is not consulted here, so the page is not scaled to fit it.
            return NativeCommandExecutor.Instance.GetNaturalSize(Renderer).Size;
        }
    }
}
