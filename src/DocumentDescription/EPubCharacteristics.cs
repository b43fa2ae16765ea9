/*
 * Supplies the EPUB behaviour that DocumentTypeCharacteristics.GetInstance returns when a file's
 * lowercased extension is ".epub". The class keeps no state, so Reset has nothing to clear. Pages
 * are reflowed rather than zoomed: creating or resizing the image asks the view model to redraw at
 * the page's drawing-area size, zoom goes through a FontSizeZoomManager, and the user's font-size
 * offset is added to the document default. Wheel and cursor keys move a whole screen at a time,
 * and scroll bars and zoom buttons are hidden.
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
    /// EPub characteristics
    /// </summary>
    public class EPubCharacteristics : DocumentTypeCharacteristics
    {
        /// <summary>
        /// GetInstance compares this against the lowercased result of Path.GetExtension, so it must
        /// stay lowercase with its leading dot. The base constructor also reads it to open the
        /// registry key that holds the mime type.
        /// </summary>
        protected override string Extension
        {
            get { return ".epub"; }
        }

        /// <summary>
        /// Used by the base constructor only when the registry has no "Content Type" value for
        /// ".epub".
        /// </summary>
        protected override string FallbackMimeType
        {
            get { return "application/epub+zip"; }
        }

        public override string TypeName
        {
            get { return App.GetString( "EPubTypeName" ); }
        }

        public override AnalyticsFileFormat AnalyticsFileFormat
        {
            get { return AnalyticsFileFormat.EPub2; }
        }

        public override bool IsPrintable
        {
            get { return false; }
        }

        public override bool IsDrawable
        {
            get { return false; }
        }

        /// <summary>
        /// Resets the state of the characteristics.
        /// </summary>
        public override void Reset()
        {
        }

        /// <summary>
        /// Hides both bars here as well as in SetMainWindowControls, so a visibility update that
        /// goes through this override keeps them hidden.
        /// </summary>
        public override void UpdateScrollBarVisibility( IDocumentPage documentPage )
        {
            // no scrollbars for epubs
            documentPage.ShowHorizontalScrollBar = false;
            documentPage.ShowVerticalScrollBar = false;
        }

        public override void SetMainWindowControls( IDocumentPage documentPage )
        {
            documentPage.ShowHorizontalScrollBar = false;
            documentPage.ShowVerticalScrollBar = false;

          // The margin comes from the user's margin setting, whereas PDF passes null for a default
          // margin.
          documentPage.ChangeImageContainerMargin(UserSettings.Instance.MarginSizeSetting.MarginSize);
            documentPage.ShowZoomButtons(false);

            // set the background color of the text visible in the scrollviewer to black in night mode and
            // set the background color to the user-selected color otherwise
            documentPage.SetScrollViewerBackground(UserSettings.Instance.NightModeSetting.Setting ? Brushes.Black : new SolidColorBrush(UserSettings.Instance.BackgroundColorSetting.Color));
        }

        public override void CreateImage(ReaderViewModel viewModel, IDocumentPage documentPage, ZoomManager zoomManager)
        {
            // Recreates the page image at the current drawing-area size, then applies the
            // page-numbers-in-margin setting.
            viewModel.RecreateImage( documentPage.ImageDrawingAreaSize );
            viewModel.ShowPageNumbers( UserSettings.Instance.PageNumbersInMarginSetting.Setting );
        }

        public override void ResizeImage( ReaderViewModel viewModel, IDocumentPage documentPage, ZoomManager zoomManager )
        {
            // A resize only redraws at the new size and leaves the page-number display as
            // CreateImage set it.
            viewModel.RecreateImage( documentPage.ImageDrawingAreaSize );
        }

        public override DocumentSettings CreateSettingsObject( ReaderViewModel readerViewModel, IDocumentPage documentPage )
        {
             return new EPubSettings( readerViewModel, documentPage );
        }

        public override void ProcessMouseWheel( ReaderViewModel readerViewModel, IDocumentPage documentPage, System.Windows.Input.MouseWheelEventArgs e )
        {
            // A negative Delta means the wheel was rolled toward the user, so -120 moves to the
            // next screen and +120 to the previous one; a Delta of 0 falls into the
            // previous-screen branch. The event is marked handled so later handlers in the route
            // do not act on it again.
            if( e.Delta < 0 )
            {
                readerViewModel.NextScreen.Execute( null );
            }
            else
            {
                readerViewModel.PreviousScreen.Execute( null );
            }
            e.Handled = true;
        }

        public override DocumentCover CreateDocumentCover( IntPtr document, System.Uri uri )
        {
            return new EpubDocumentCover( document, uri );
        }

        public override DocumentCover CreateDocumentCover( string filename )
        {
            return new EpubDocumentCover( filename );
        }

        public override ZoomManager CreateZoomManager( ZoomManager previousZoomManager, Document document, IDocumentPage documentPage )
        {
            // The previous zoom manager is passed on so the new FontSizeZoomManager is built with
            // it.
            return new FontSizeZoomManager( previousZoomManager, document, documentPage );
        }

        public override void UpdatePagePosition(IDocumentPage documentPage)
        {
            // Noop, viewmodel updates when page number is updated
        }

        public override bool ProcessCursorKey(Key key, ReaderViewModel viewModel, IDocumentPage documentPage)
        {
            // Returns true when the key was used, false so the caller can handle other keys.
            // Key.Next and Key.Prior are Page Down and Page Up; unlike PDF, the arrow keys here
            // turn screens instead of scrolling.
            switch (key)
            {
                case Key.Right:
                case Key.Down:
                case Key.Next:
                case Key.Space:
                    viewModel.NextScreen.Execute(null);
                    return true;
                case Key.Left:
                case Key.Up:
                case Key.Prior:
                    viewModel.PreviousScreen.Execute(null);
                    return true;
                default:
                    return false;
            }
        }

        public override void ApplyFontSizeSetting(Document doc)
        {
            // The offset is added to the document's current default, not to a stored base size.
            // For example, a default of 12 with a setting of 2 gives 14, and a second call on the
            // same document would give 16.
            double currentFontSize = doc.GetDefaultFontSize();
            double newFontSize = currentFontSize + UserSettings.Instance.FontSizeSetting.Setting;

            doc.SetDefaultFontSize(newFontSize);
        }

        public override void ProcessScrollButtonPress( ReaderViewModel readerViewModel, IDocumentPage documentPage, bool isScrollDown )
        {
            // Not supported
        }

        public override DocumentPrinter CreateDocumentPrinter(IntPtr document, double printableAreaHeight, double printableAreaWidth)
        {
            return new EpubPrinter(document, printableAreaHeight, printableAreaWidth);
        }
    }
}
