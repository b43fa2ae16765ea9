/*
 * Describes the BookLink document type to the reader: it is counted as PDF in analytics, cannot be
 * drawn on or printed, and uses "BookLink" as type name, extension and fallback MIME type. Input,
 * reset, resize and page-position hooks do nothing, while every factory for covers, printers,
 * images, settings and zoom managers throws NotImplementedException, so any path that asks this
 * type for rendering objects fails.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Fennovan.JalsaVel.DocumentDescription;
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;

namespace Fennovan.JalsaVel.Online
{
	//	Boilerplate ...
	
	public class BookLinkDocumentProperties : DocumentTypeCharacteristics
	{
		public override AnalyticsFileFormat AnalyticsFileFormat
		{
			get { return AnalyticsFileFormat.Pdf; }
		}

		public override bool IsDrawable
		{
			get { return false; }
		}

		public override bool IsPrintable
		{
			get { return false; }
		}

		public override string TypeName
		{
			get { return "BookLink"; }
		}

        protected override string Extension
        {
            // Extension and FallbackMimeType both return the type name itself, with no leading
            // dot.
            get { return TypeName; }
        }

        protected override string FallbackMimeType
        {
            get { return TypeName; }
        }

        /// <summary>
        /// No font size applies to this type, so the call does nothing.
        /// </summary>
        public override void ApplyFontSizeSetting(Document doc)
        {
        }

        public override DocumentCover CreateDocumentCover(string filename)
		{
			// BookLink covers come from BookLinkLibraryItem.CoverImage reading the downloaded
			// file, not from these factories.
			throw new NotImplementedException();
		}

		public override DocumentCover CreateDocumentCover(IntPtr document, Uri uri)
		{
			throw new NotImplementedException();
		}

		public override DocumentPrinter CreateDocumentPrinter(IntPtr document, double printableAreaHeight, double printableAreaWidth)
		{
			throw new NotImplementedException();
		}

		public override void CreateImage(ReaderViewModel viewModel, IDocumentPage documentPage, ZoomManager zoomManager)
		{
			throw new NotImplementedException();
		}

		public override DocumentSettings CreateSettingsObject(ReaderViewModel readerViewModel, IDocumentPage documentPage)
		{
			throw new NotImplementedException();
		}

		public override ZoomManager CreateZoomManager(ZoomManager previousZoomManager, Document document, IDocumentPage documentPage)
		{
			throw new NotImplementedException();
		}

	    public override bool ProcessCursorKey(Key key, ReaderViewModel viewModel, IDocumentPage documentPage)
	    {
	        // Reports true for every key without acting on it.
	        return true;
	    }

	    public override void ProcessMouseWheel(ReaderViewModel readerViewModel, IDocumentPage documentPage, MouseWheelEventArgs e)
		{
		}

	    public override void ProcessScrollButtonPress(ReaderViewModel readerViewModel, IDocumentPage documentPage, bool isScrollDown)
		{
        }

        public override void Reset()
		{
		}

		public override void ResizeImage(ReaderViewModel viewModel, IDocumentPage documentPage, ZoomManager zoomManager)
		{
		}

		public override void SetMainWindowControls(IDocumentPage documentPage)
		{
		}

		public override void UpdatePagePosition(IDocumentPage documentPage)
		{
		}
    }
}
