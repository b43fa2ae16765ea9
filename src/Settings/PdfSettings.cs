using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Settings
{
    /// <summary>
    /// Settings of an open PDF: zoom mode and night mode; the page background is set by the PDF
    /// settings dialog.
    /// </summary>
    public class PdfSettings : DocumentSettings
    {
        public PdfSettings(ReaderViewModel readerViewModel, IDocumentPage documentPage)
            : base(readerViewModel, documentPage)
        {
        }
    }
}
