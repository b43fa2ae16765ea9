using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Fennovan.JalsaVel.Pages;
using Fennovan.JalsaVel.Reader;
using Fennovan.JalsaVel.Settings;
using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.SyncAndAnalytics;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// A factory that returns all properties for a specific document type.
    /// </summary>
    public abstract class DocumentTypeCharacteristics
    {
        // The cached list of all document descriptions.
        private static List<DocumentTypeCharacteristics> s_characteristics;

        // The mime type associated with this document type.
        private readonly string m_mimeType;

        /// <summary>
        /// Performs static initialization for the DocumentTypeCharacteristics class.
        /// </summary>
        static DocumentTypeCharacteristics()
        {
            // The list holds one shared instance per document type. GetInstance hands out these
            // same objects, so per-document state must live in fields that Reset reinitializes,
            // not in new instances.
            s_characteristics = new List<DocumentTypeCharacteristics>();

            // If two types ever share an extension, the one added first wins, because GetInstance
            // returns the first match.
            s_characteristics.Add(new EPubCharacteristics());
            s_characteristics.Add(new PdfCharacteristics());
        }

        /// <summary>
        /// The file extension associated with this document type.
        /// </summary>
        protected abstract string Extension { get; }

        /// <summary>
        /// The fallback mime type to use if one cannot be acquired elsewhere.
        /// </summary>
        protected abstract string FallbackMimeType { get; }

        /// <summary>
        /// The human readable type name of this document, as shown in the UI.
        /// </summary>
        public abstract string TypeName { get;}

        /// <summary>
        /// The enum type of this document, as used for analytics.
        /// </summary>
        public abstract AnalyticsFileFormat AnalyticsFileFormat { get; }

        /// <summary>
        /// The ability to be printed.
        /// </summary>
        public abstract bool IsPrintable { get; }

        /// <summary>
        /// Whether or not this document can be drawn on with ink.
        /// </summary>
        public abstract bool IsDrawable  { get; }

        /// <summary>
        /// Gets an instance of the document description for a document.
        /// </summary>
        public static DocumentTypeCharacteristics GetInstance( string filename )
        {
            // Lowercasing lets ".PDF" match. Extension values must therefore be lowercase and
            // include the leading dot, as Path.GetExtension returns them. A file name without an
            // extension gives an empty string, which matches nothing and ends in the exception
            // below.
            string extension = Path.GetExtension( filename ).ToLower();
            foreach(DocumentTypeCharacteristics characteristics in s_characteristics)
            {
                if( extension == characteristics.Extension )
                {
                    // The returned instance is shared across documents, so Reset runs on every
                    // lookup. For PDF this replaces the page scroll manager, so scrolling state
                    // does not carry over from the previously opened document.
                    characteristics.Reset();
                    return characteristics;
                }
            }

            // Reached for any extension not in the list, including an empty one.
            string exceptionMessage = String.Format( "A document with the extension '{0}' is not currently supported.", extension );
            throw new InvalidFileTypeException( exceptionMessage );
        }

        /// <summary>
        /// Gets the value indicating how this document handles zooming.
        /// </summary>
        public virtual bool IsZoomAllowed
        {
            get
            {
                // Default for types that do not override it; only PDF returns true.
                return false;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentTypeCharacteristics"/> class.
        /// </summary>
        protected DocumentTypeCharacteristics()
        {
            // This runs in the base constructor, so Extension and FallbackMimeType are read
            // through virtual calls before the derived constructor body runs. Overrides must
            // return constants and must not depend on fields of the derived class.
            using( RegistryKey extensionKey = Registry.ClassesRoot.OpenSubKey( Extension ) )
            {
                // A missing registry key and a key without a "Content Type" value both fall back
                // to FallbackMimeType.
                object mimeType = extensionKey != null ? extensionKey.GetValue( "Content Type" ) : null;
                m_mimeType = mimeType != null ? mimeType.ToString() : FallbackMimeType;
            }
        }

        /// <summary>
        /// Resets the state of the characteristics.
        /// </summary>
        public abstract void Reset();

        /// <summary>
        /// Retrieves the mime type associated with this document type.
        /// </summary>
        public string GetMimeType()
        {
            return m_mimeType;
        }
      
        /// <summary>
        /// Update the scroll bar visibility based on the document type.
        /// </summary>
        /// <param name="documentPage">The reader window.</param>
        public virtual void UpdateScrollBarVisibility( IDocumentPage documentPage ) { }

        /// <summary>
        /// Sets the main window controls based on the document type.
        /// </summary>
        /// <param name="documentPage">The document page.</param>
        public abstract void SetMainWindowControls( IDocumentPage documentPage );

        /// <summary>
        /// Creates the image for a document.
        /// </summary>
        /// <param name="viewModel">The reader view model.</param>
        /// <param name="documentPage">The document page.</param>
        /// <param name="zoomManager">The manager that handles the zoom level of the current document.</param>
        public abstract void CreateImage( ReaderViewModel viewModel, IDocumentPage documentPage, ZoomManager zoomManager );

        /// <summary>
        /// Handles the resizing of images.
        /// </summary>
        /// <param name="viewModel">Current view model</param>
        /// <param name="documentPage">Handle to the main document view</param>
        /// <param name="zoomManager">The manager that handles the zoom level of the current document.</param>
        public abstract void ResizeImage( ReaderViewModel viewModel, IDocumentPage documentPage, ZoomManager zoomManager );

        /// <summary>
        /// Updates the rendering of the current page, as necessary.
        /// </summary>
        /// <param name="viewModel">The reader window view model.</param>
        /// <param name="zoomManager">The manager that handles the zoom level of the current document.</param>
        public virtual void UpdatePageRender( ReaderViewModel viewModel, ZoomManager zoomManager ) { }

        /// <summary>
        /// Creates the settings object for a document.
        /// </summary>
        /// <param name="readerViewModel">Reader window view model.</param>
        /// <param name="documentPage">Reader window.</param>
        public abstract DocumentSettings CreateSettingsObject( ReaderViewModel readerViewModel, IDocumentPage documentPage );

        /// <summary>
        /// Processes the mouse wheel scroll event.
        /// </summary>
        public abstract void ProcessMouseWheel( ReaderViewModel readerViewModel, IDocumentPage documentPage, MouseWheelEventArgs e );

        /// <summary>
        /// Creates a document cover object.
        /// </summary>
        /// <param name="document">Native document object.</param>
        /// <param name="uri">The Uri of the document.</param>
        /// <returns>The created document cover.</returns>
        public abstract DocumentCover CreateDocumentCover( IntPtr document, System.Uri uri );

        /// <summary>
        /// Creates a document cover object.
        /// </summary>
        /// <param name="filename">The document's filename.</param>
        /// <returns>The created document cover.</returns>
        public abstract DocumentCover CreateDocumentCover( string filename );

        /// <summary>
        /// Creates a zoom manager for the document
        /// </summary>
        public abstract ZoomManager CreateZoomManager(ZoomManager previousZoomManager, Document document, IDocumentPage documentPage);

        /// <summary>
        /// Called to reposition the view after a page change. EPUB does nothing here; PDF scrolls
        /// to the top.
        /// </summary>
        public abstract void UpdatePagePosition(IDocumentPage documentPage);

        /// <summary>
        /// Returns true when the key was handled, so the caller can stop further handling; false
        /// leaves the key to others.
        /// </summary>
        public abstract bool ProcessCursorKey(Key key, ReaderViewModel viewModel, IDocumentPage documentPage);

        public abstract void ApplyFontSizeSetting(Document doc);

        public abstract void ProcessScrollButtonPress(ReaderViewModel readerViewModel, IDocumentPage documentPage, bool isScrollDown );

        /// <summary>
        /// The native document handle is passed to the printer unchanged.
        /// </summary>
        public abstract DocumentPrinter CreateDocumentPrinter(IntPtr document, double printableAreaHeight, double printableAreaWidth);
    }
}
