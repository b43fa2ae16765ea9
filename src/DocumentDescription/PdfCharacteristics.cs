/*
 * Supplies the PDF behaviour that DocumentTypeCharacteristics.GetInstance returns for ".pdf"
 * files. Unlike EPUB, it keeps state: a PageScrollManager that Reset creates and that the wheel,
 * cursor-key and scroll-button handlers all use. GetInstance calls Reset each time it hands out
 * this shared instance, so each lookup starts with a fresh scroll manager. Image creation,
 * resizing and render updates are passed to the zoom manager, which CreateZoomManager builds as a
 * FullPageZoomManager. Zoom, printing and ink are enabled.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Pdf characteristics
    /// </summary>
    public class PdfCharacteristics : DocumentTypeCharacteristics
    {
        /// <summary>
        /// Null until Reset runs. The instance is built in the base class's static list, so only
        /// GetInstance's call to Reset sets this before the scroll handlers use it.
        /// </summary>
        private PageScrollManager m_pageScrollManager;

        protected override string Extension
        {
            get { return ".pdf"; }
        }

        protected override string FallbackMimeType
        {
            get { return "application/pdf"; }
        }

        public override string TypeName
        {
            get { return App.GetString( "PdfTypeName" ); }
        }

        public override AnalyticsFileFormat AnalyticsFileFormat
        {
            get { return AnalyticsFileFormat.Pdf; }
        }

        /// <summary>
        /// Overrides the base default of false, which is what turns zooming on for PDF.
        /// </summary>
        public override bool IsZoomAllowed
        {
            get { return true; }
        }

        public override bool IsPrintable
        {
            get { return true; }
        }

        public override bool IsDrawable
        {
            get { return true; }
        }

        public override void Reset()
        {
            // Replaces any earlier manager, dropping the scroll state of the previously opened
            // PDF.
            m_pageScrollManager = new PageScrollManager();
        }

        public override void SetMainWindowControls( IDocumentPage documentPage )
        {
            // set a default margin and show zoom buttons
            documentPage.ChangeImageContainerMargin(null);
            documentPage.ShowZoomButtons(true);

            // Unlike EPUB, this ignores the user's background colour and uses only black in night
            // mode or white otherwise.
            documentPage.SetScrollViewerBackground(UserSettings.Instance.NightModeSetting.Setting ? Brushes.Black : Brushes.White);
        }

    public override void CreateImage(ReaderViewModel viewModel, IDocumentPage documentPage, ZoomManager zoomManager)
    {
      // The zoom manager draws the page image itself, so the view model and page arguments are not
      // used here.
      zoomManager.InitializeImage();
    }

        public override void ResizeImage(ReaderViewModel viewModel, IDocumentPage documentPage, ZoomManager zoomManager)
        {
            zoomManager.ResizeImage();
        }

        public override DocumentSettings CreateSettingsObject( ReaderViewModel readerViewModel, IDocumentPage documentPage )
        {
            return new PdfSettings( readerViewModel, documentPage );
        }

        public override void UpdatePageRender(ReaderViewModel viewModel, ZoomManager zoomManager)
        {
            // Only PDF overrides this hook; the base version does nothing.
            zoomManager.UpdatePageRender();
        }

        public override void ProcessMouseWheel( ReaderViewModel readerViewModel, IDocumentPage documentPage, System.Windows.Input.MouseWheelEventArgs e )
        {
            // Scrolling within a page and any move to another page are left to the scroll manager.
            m_pageScrollManager.ProcessMouseWheelScrolling( readerViewModel, documentPage, e );
        }

        public override DocumentCover CreateDocumentCover( IntPtr document, System.Uri uri )
        {
            return new PdfDocumentCover( document, uri );
        }

        public override DocumentCover CreateDocumentCover( string filename )
        {
            return new PdfDocumentCover( filename );
        }

        public override ZoomManager CreateZoomManager( ZoomManager previousZoomManager, Document document, IDocumentPage documentPage )
        {
            return new FullPageZoomManager( previousZoomManager, document, documentPage );
        }

        public override void UpdatePagePosition(IDocumentPage documentPage)
        {
            // PDF needs to scroll to the top to display the right part of the image
            documentPage.ScrollViewerControl.ScrollToTop();
        }

        public override bool ProcessCursorKey(Key key, ReaderViewModel viewModel, IDocumentPage documentPage)
        {
            // Arrow keys scroll within the page, and the boolean selects direction: true for Left
            // and for Down. Space and Page Down (Key.Next) go to the next screen, and Page Up
            // (Key.Prior) to the previous one. Returns false for any other key.
            switch (key)
            {
                case Key.Right:
                    m_pageScrollManager.ProcessHorizontalScrolling(viewModel, documentPage, false);
                    return true;
                case Key.Down:
                    m_pageScrollManager.ProcessKeyboardScrolling(viewModel, documentPage, true);
                    return true;
                case Key.Space:
                case Key.Next:
                    viewModel.NextScreen.Execute(null);
                    return true;
                case Key.Left:
                    m_pageScrollManager.ProcessHorizontalScrolling(viewModel, documentPage, true);
                    return true;
                case Key.Up:
                    m_pageScrollManager.ProcessKeyboardScrolling(viewModel, documentPage, false);
                    return true;
                case Key.Prior:
                    viewModel.PreviousScreen.Execute(null);
                    return true;
                default:
                    return false;
            }
        }

        public override void ApplyFontSizeSetting(Document doc)
        {
            // Pdf don't need to apply rely on a different font size setting
            // It always chose the best font size for the screen
        }

        public override void ProcessScrollButtonPress( ReaderViewModel readerViewModel, IDocumentPage documentPage, bool isScrollDown )
        {
            m_pageScrollManager.ProcessScrollButtonPress( readerViewModel, documentPage, isScrollDown );
        }

        public override DocumentPrinter CreateDocumentPrinter(IntPtr document, double printableAreaHeight, double printableAreaWidth)
        {
            return new PdfPrinter(document, printableAreaHeight, printableAreaWidth);
        }
    }
}
