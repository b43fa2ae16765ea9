// Stand-in for the native reading engine, which can't be had here.
//
// The real engine loads and renders documents, keeps locations, text, search and links, and does
// the DRM work: licences and permissions, device activation, fulfilment and loan return. This
// class keeps the program's calls to it and works from its input:
//  - Handles are IntPtr values that index this class's own objects; the Release/Dispose calls
//    free them, and locations are reference counted.
//  - An EPUB is read as a zip (META-INF/container.xml, then the OPF's metadata, manifest and
//    spine); its spine documents with the tags stripped give the text, and the nav document or
//    the NCX gives the table of contents. A PDF is scanned for its page objects (the page count
//    and sizes) and its Info dictionary (title and author where they stand as plain text); it has
//    no text here. A password-protected PDF is opened with the standard security handler's user
//    password check.
//  - A location is a position in that text: a spine item (a page for PDF) and a character offset.
//    Its bookmark and CFI strings are this class's own text forms, which GetLocationFromBookmark
//    reads back (null for any other string).
//  - A screen holds a fixed number of characters of an EPUB, laid out as a grid of lines, and one
//    page of a PDF. Rendering fills the checked-out surface with a blank white page.
//  - It holds no licence and no activation: a document carries no licence, and every device
//    activation, fulfilment and loan return is refused through ReportWorkflowError, followed by
//    WorkflowsDone, before the call returns.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// The program's single gateway to the reading engine; here a managed stand-in for it.
    /// </summary>
    public class NativeCommandExecutor
    {
        #region Callback types

        public delegate void WorkflowsDone(uint workflows);
        public delegate void ReportWorkflowProgress(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string title, double progress);
        public delegate void ReportWorkflowError(uint workflow, [MarshalAs(UnmanagedType.LPWStr)] string errorCode);
        public delegate void RequestPassHash();
        public delegate void ReportFollowUpURL([MarshalAs(UnmanagedType.LPWStr)] string url);
        public delegate void LibraryLoaded(IntPtr library);
        public delegate void ContentRecordAdded(IntPtr contentRecord, IntPtr library);
        public delegate void ContentRecordChanged(IntPtr contentRecord, IntPtr library);
        public delegate void ContentRecordRemoved(IntPtr contentRecord, IntPtr library);
        public delegate void ThumbnailChanged(IntPtr contentRecord, IntPtr library);
        public delegate IntPtr SurfaceCheckout(int minX, int minY, int maxX, int maxY);
        public delegate void SurfaceCheckin();
        public delegate void RequestRepaint(int xMin, int yMin, int xMax, int yMax);
        public delegate void ReportNavigation();
        public delegate void SetTimeout(int milliseconds);
        public delegate void Cancel();

        #endregion

        #region Constants

        // Workflow flags reported to WorkflowsDone; Activator expects 16 for activation.
        private const uint c_activateWorkflow = 16;
        private const uint c_fulfillWorkflow = 32;
        private const uint c_loanReturnWorkflow = 128;

        // Error codes; the activation and fulfilment codes are those that src/Interop's
        // dictionaries map.
        private const string c_authFailed = "E_AUTH_FAILED";
        private const string c_notActivated = "E_ACT_NOT_READY";
        private const string c_passwordRequired = "E_DOC_PASSWORD_REQUIRED";
        private const string c_passwordWrong = "E_DOC_PASSWORD_WRONG";
        private const string c_passHashRequired = "E_DOC_PASSHASH_REQUIRED";
        private const string c_noLicense = "E_DRM_NO_LICENSE";

        private const int c_errorInsufficientBuffer = unchecked((int)0x8007007A);
        private const int c_errorInvalidHandle = unchecked((int)0x80070006);
        private const int c_errorPointer = unchecked((int)0x80004003);

        // An EPUB screen is a grid of this many lines of this many characters.
        private const int c_columnsPerScreen = 60;
        private const int c_linesPerScreen = 25;
        private const int c_charactersPerScreen = c_columnsPerScreen * c_linesPerScreen;

        private const double c_defaultWidth = 600;
        private const double c_defaultHeight = 800;
        private const double c_defaultFontSize = 16;
        // PDF user space units are 1/72 inch; the program works in 1/96 inch.
        private const double c_pdfUnitsToPixels = 96.0 / 72.0;

        private const string c_bookmarkPrefix = "jv:";
        private const string c_cfiPrefix = "epubcfi(";

        private static readonly Regex s_offsetBookmark = new Regex(@"^jv:(?<href>.+)#offset\((?<offset>\d+)\)$");
        private static readonly Regex s_pageBookmark = new Regex(@"^jv:page\((?<page>\d+)\)$");
        private static readonly Regex s_cfi = new Regex(@"^epubcfi\(/6/(?<step>\d+)!:(?<offset>\d+)\)$");

        #endregion

        #region Fields

        private static readonly NativeCommandExecutor s_instance = new NativeCommandExecutor();

        private readonly object m_lock = new object();
        private readonly Dictionary<long, object> m_handles = new Dictionary<long, object>();
        private readonly Dictionary<TocNode, IntPtr> m_tocHandles = new Dictionary<TocNode, IntPtr>();
        private long m_nextHandle = 0x1000;
        private string m_userAgent = "ReadingEngineStandIn/1.0";

        #endregion

        public static NativeCommandExecutor Instance
        {
            get { return s_instance; }
        }

        private NativeCommandExecutor()
        {
        }

        #region Objects behind the handles

        /// <summary>
        /// An opened document: its text model, metadata and table of contents.
        /// </summary>
        private class Book
        {
            public string Url;
            public string FilePath;
            public bool IsPdf;
            public string Error = string.Empty;
            public bool RightToLeft;
            public readonly Dictionary<string, string> Metadata = new Dictionary<string, string>();
            public readonly List<SpineItem> Spine = new List<SpineItem>();
            public readonly TocNode TocRoot;
            public PdfSecurity Security;
            public int[] PageStarts = new int[0];
            public int PageCount;

            public Book()
            {
                TocRoot = new TocNode { Book = this };
            }

            public bool IsOpen
            {
                get { return Error.Length == 0; }
            }
        }

        /// <summary>
        /// A spine document of an EPUB, or a page of a PDF.
        /// </summary>
        private class SpineItem
        {
            public string Href = string.Empty;
            public string Text = string.Empty;
            public double Width;
            public double Height;
            public readonly Dictionary<string, int> Anchors = new Dictionary<string, int>();
            public readonly List<LinkSpan> Links = new List<LinkSpan>();
            public readonly List<ImageSpan> Images = new List<ImageSpan>();
        }

        private class LinkSpan
        {
            public int Start;
            public int End;
            public string Url;          // set for a link that leaves the book
            public string TargetHref;   // set for a link inside the book
            public string TargetAnchor;
        }

        private class ImageSpan
        {
            public int Offset;
            public string Path;
        }

        private class TocNode
        {
            public Book Book;
            public string Title = string.Empty;
            public int Spine;
            public int Offset;
            public readonly List<TocNode> Children = new List<TocNode>();
        }

        private class LocationObject
        {
            public Book Book;
            public int Spine;
            public int Offset;
            public int References = 1;
        }

        private class IteratorObject
        {
            public Book Book;
            public int Spine;
            public int Offset;
            public bool Valid = true;
        }

        private class RendererObject
        {
            public Book Book;
            public int Page;
            public double Width = c_defaultWidth;
            public double Height = c_defaultHeight;
            public double Scale = 1;
            public double FontSize = c_defaultFontSize;
            public RequestRepaint RequestRepaint;
            public ReportNavigation ReportNavigation;
            public readonly Dictionary<int, HighlightObject> Highlights = new Dictionary<int, HighlightObject>();
            public int NextHighlight;
            public IntPtr LastMouseLink = IntPtr.Zero;
        }

        private class HighlightObject
        {
            public int Type;
        }

        private class MouseEventObject
        {
            public int Type;
            public int X;
            public int Y;
        }

        private class LinkObject
        {
            public string Url = string.Empty;
        }

        private class DisplayElementObject
        {
            public int Type;
            public string Url = string.Empty;
            public string Text = string.Empty;
        }

        private class DisplayElementSetObject
        {
            public readonly List<IntPtr> Elements = new List<IntPtr>();
        }

        /// <summary>
        /// An activator, fulfiller or loan returner with the callbacks it reports through.
        /// </summary>
        private class WorkflowObject
        {
            public WorkflowsDone WorkflowsDone;
            public ReportWorkflowError ReportWorkflowError;
        }

        /// <summary>
        /// A library; the stand-in's holds no content records, so it keeps nothing.
        /// </summary>
        private class LibraryObject
        {
        }

        /// <summary>
        /// The standard security handler's entries of an encrypted PDF.
        /// </summary>
        private class PdfSecurity
        {
            public int Revision;
            public int KeyLength = 40;
            public byte[] Owner;
            public byte[] User;
            public int Permissions;
            public byte[] FileId = new byte[0];
            public bool EncryptMetadata = true;
        }

        #endregion

        #region Handles

        private IntPtr AddHandle(object value)
        {
            lock (m_lock)
            {
                long handle = m_nextHandle++;
                m_handles.Add(handle, value);
                return new IntPtr(handle);
            }
        }

        private T Get<T>(IntPtr handle) where T : class
        {
            lock (m_lock)
            {
                object value;
                if (handle != IntPtr.Zero && m_handles.TryGetValue(handle.ToInt64(), out value))
                {
                    T typed = value as T;
                    if (typed != null)
                    {
                        return typed;
                    }
                }
            }
            throw new COMException("The handle does not name an object of the reading engine.", c_errorInvalidHandle);
        }

        private T Find<T>(IntPtr handle) where T : class
        {
            lock (m_lock)
            {
                object value;
                if (handle != IntPtr.Zero && m_handles.TryGetValue(handle.ToInt64(), out value))
                {
                    return value as T;
                }
            }
            return null;
        }

        private void RemoveHandle(IntPtr handle)
        {
            lock (m_lock)
            {
                m_handles.Remove(handle.ToInt64());
            }
        }

        private Book GetOpenBook(IntPtr document)
        {
            Book book = Get<Book>(document);
            if (!book.IsOpen)
            {
                throw new COMException("The document is not open: " + book.Error, c_errorInvalidHandle);
            }
            return book;
        }

        private IntPtr NewLocation(Book book, int spine, int offset)
        {
            return AddHandle(new LocationObject { Book = book, Spine = spine, Offset = offset });
        }

        private LocationObject GetLocation(IntPtr location)
        {
            return Get<LocationObject>(location);
        }

        private LocationObject GetLocation(Location location)
        {
            if (location == null)
            {
                throw new COMException("No location was given.", c_errorPointer);
            }
            return Get<LocationObject>(location);
        }

        /// <summary>
        /// Copies the text into the caller's buffer, cut to its capacity less a terminator.
        /// </summary>
        private static void Fill(StringBuilder buffer, int capacity, string value)
        {
            buffer.Clear();
            int length = Math.Min(value.Length, Math.Max(0, capacity - 1));
            buffer.Append(value, 0, length);
        }

        /// <summary>
        /// For handles of a kind the stand-in never makes: activations, licences, permissions and
        /// content records.
        /// </summary>
        private static COMException NoSuchObject(string kind)
        {
            return new COMException("The reading engine holds no " + kind + ", so no handle names one.", c_errorInvalidHandle);
        }

        #endregion

        #region Device activation

        public IntPtr CreateActivator()
        {
            return AddHandle(new WorkflowObject());
        }

        public void SetDelegateForActivator(IntPtr activator, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress,
                                            ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            SetWorkflowDelegates(activator, workflowsDone, reportWorkflowProgress, reportWorkflowError, requestPassHash, reportFollowUpUrl);
        }

        /// <summary>
        /// The stand-in keeps no activation record, so there is nothing to read in.
        /// </summary>
        public void UpdateActivationCache(IntPtr activator)
        {
            Get<WorkflowObject>(activator);
        }

        public int GetNumberOfActivations(IntPtr activator)
        {
            Get<WorkflowObject>(activator);
            return 0;
        }

        public IntPtr GetActivationAt(IntPtr activator, int index)
        {
            Get<WorkflowObject>(activator);
            throw new ArgumentOutOfRangeException("index", "The device holds no activation.");
        }

        /// <summary>
        /// No activation is held, so deactivating leaves nothing to remove.
        /// </summary>
        public void Deactivate(IntPtr activator)
        {
            Get<WorkflowObject>(activator);
        }

        /// <summary>
        /// Activation is the licence server's work; the stand-in refuses it.
        /// </summary>
        public void ActivateJoinedAccounts(IntPtr activator)
        {
            RefuseWorkflow(activator, c_activateWorkflow, c_authFailed);
        }

        /// <summary>
        /// Activation is the licence server's work; the stand-in refuses it whatever the account.
        /// </summary>
        public void ActivateForAuthority(IntPtr activator, string authority, string account, string password)
        {
            RefuseWorkflow(activator, c_activateWorkflow, c_authFailed + " " + authority);
        }

        public void GetUserId(IntPtr activation, StringBuilder buffer, int capacity)
        {
            throw NoSuchObject("activation");
        }

        public int GetActivationUsernameSize(IntPtr activation)
        {
            throw NoSuchObject("activation");
        }

        public void GetActivationUsername(IntPtr activation, StringBuilder buffer, int capacity)
        {
            throw NoSuchObject("activation");
        }

        public int GetActivationAuthoritySize(IntPtr activation)
        {
            throw NoSuchObject("activation");
        }

        public void GetActivationAuthority(IntPtr activation, StringBuilder buffer, int capacity)
        {
            throw NoSuchObject("activation");
        }

        #endregion

        #region Fulfilment, loan return and the library

        public IntPtr CreateFulfiller()
        {
            return AddHandle(new WorkflowObject());
        }

        public void SetDelegateForFulfiller(IntPtr fulfiller, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress,
                                            ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            SetWorkflowDelegates(fulfiller, workflowsDone, reportWorkflowProgress, reportWorkflowError, requestPassHash, reportFollowUpUrl);
        }

        /// <summary>
        /// Fulfilment needs an activated device and the licence server; the stand-in has neither
        /// and refuses it.
        /// </summary>
        public void FulfillForUser(IntPtr fulfiller, string userId, byte[] acsm, int length)
        {
            RefuseWorkflow(fulfiller, c_fulfillWorkflow, c_notActivated);
        }

        public IntPtr CreateLoanReturner()
        {
            return AddHandle(new WorkflowObject());
        }

        public void SetDelegateForLoanReturner(IntPtr returner, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress,
                                               ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            SetWorkflowDelegates(returner, workflowsDone, reportWorkflowProgress, reportWorkflowError, requestPassHash, reportFollowUpUrl);
        }

        /// <summary>
        /// Returning a loan is the licence server's work; the stand-in refuses it.
        /// </summary>
        public void ReturnLoan(IntPtr returner, string loanId)
        {
            RefuseWorkflow(returner, c_loanReturnWorkflow, c_notActivated);
        }

        public void DisposeLoanReturner(IntPtr returner)
        {
            Get<WorkflowObject>(returner);
            RemoveHandle(returner);
        }

        public IntPtr CreateLibrary()
        {
            return AddHandle(new LibraryObject());
        }

        /// <summary>
        /// The stand-in's library holds no content records (nothing can be fulfilled), so it is
        /// loaded as soon as it is listened to.
        /// </summary>
        public void SetDelegateForLibrary(IntPtr library, LibraryLoaded libraryLoaded, ContentRecordAdded contentRecordAdded,
                                          ContentRecordChanged contentRecordChanged, ContentRecordRemoved contentRecordRemoved, ThumbnailChanged thumbnailChanged)
        {
            Get<LibraryObject>(library);
            if (libraryLoaded != null)
            {
                libraryLoaded(library);
            }
        }

        public void GetContentUrl(IntPtr contentRecord, StringBuilder buffer, int capacity)
        {
            // No content record is ever reported, so no handle names one.
            throw NoSuchObject("content record");
        }

        private void SetWorkflowDelegates(IntPtr handle, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress,
                                          ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            // A refusal reports only the error and the end of the workflow.
            WorkflowObject workflow = Get<WorkflowObject>(handle);
            workflow.WorkflowsDone = workflowsDone;
            workflow.ReportWorkflowError = reportWorkflowError;
        }

        /// <summary>
        /// Reports the error and then the end of the workflow, before returning.
        /// </summary>
        private void RefuseWorkflow(IntPtr handle, uint workflowFlag, string errorCode)
        {
            WorkflowObject workflow = Get<WorkflowObject>(handle);
            if (workflow.ReportWorkflowError != null)
            {
                workflow.ReportWorkflowError(workflowFlag, errorCode);
            }
            if (workflow.WorkflowsDone != null)
            {
                workflow.WorkflowsDone(workflowFlag);
            }
        }

        #endregion

        #region Licences and permissions

        /// <summary>
        /// Documents opened here carry no licence, so there is nothing to read in.
        /// </summary>
        public void UpdateLicenseCache(IntPtr document)
        {
            Get<Book>(document);
        }

        public int GetNumLicenses(IntPtr document)
        {
            Get<Book>(document);
            return 0;
        }

        public IntPtr GetLicenseAtIndex(IntPtr document, int index)
        {
            Get<Book>(document);
            throw new ArgumentOutOfRangeException("index", "The document carries no licence.");
        }

        public int GetLicenseResourceIdSize(IntPtr license)
        {
            throw NoSuchObject("licence");
        }

        public void GetLicenseResourceId(IntPtr license, StringBuilder buffer, int capacity)
        {
            throw NoSuchObject("licence");
        }

        public void UpdatePermissionCache(IntPtr license, PermissionType permissionType)
        {
            throw NoSuchObject("licence");
        }

        public uint GetNumberOfPermissions(IntPtr license, PermissionType permissionType)
        {
            throw NoSuchObject("licence");
        }

        public IntPtr GetPermissionAtIndex(IntPtr license, PermissionType permissionType, uint index)
        {
            throw NoSuchObject("licence");
        }

        public bool GetPermissionConsumable(IntPtr permission)
        {
            throw NoSuchObject("permission");
        }

        public ulong GetPermissionExpiration(IntPtr permission)
        {
            throw NoSuchObject("permission");
        }

        public void GetPermissionDeviceId(IntPtr permission, StringBuilder buffer, int capacity)
        {
            throw NoSuchObject("permission");
        }

        public int GetPermissionCurrentCount(IntPtr license, PermissionType permissionType)
        {
            throw NoSuchObject("licence");
        }

        public void ConsumePermission(IntPtr license, PermissionType permissionType)
        {
            throw NoSuchObject("licence");
        }

        public void GetPermissionLoanId(IntPtr permission, StringBuilder buffer, int capacity)
        {
            throw NoSuchObject("permission");
        }

        public void ReleasePermission(IntPtr permission)
        {
            throw NoSuchObject("permission");
        }

        #endregion

        #region Tasks, timers and the user agent

        /// <summary>
        /// Runs the task and hands its result to the callback, on the calling thread.
        /// </summary>
        public void ExecuteNativeTask(Func<object, object> task, object parameter, Action<object> callback)
        {
            new TaskContext(task, parameter, callback).ExecuteTask();
        }

        /// <summary>
        /// The stand-in never asks for a timeout, so a fired timer has no work waiting.
        /// </summary>
        public void FireTimer()
        {
        }

        public int GetUserAgentSize()
        {
            lock (m_lock)
            {
                return m_userAgent.Length;
            }
        }

        public void GetUserAgent(StringBuilder buffer, int capacity)
        {
            lock (m_lock)
            {
                Fill(buffer, capacity, m_userAgent);
            }
        }

        public void SetUserAgent(string userAgent, int length)
        {
            lock (m_lock)
            {
                m_userAgent = userAgent.Substring(0, Math.Min(Math.Max(length, 0), userAgent.Length));
            }
        }

        #endregion

        #region Opening documents

        /// <summary>
        /// Opens the file behind the URL. The handle is returned even when the file could not be
        /// opened; GetDocumentError then tells why.
        /// </summary>
        public IntPtr OpenDocument(string url, string mimeType)
        {
            Book book = new Book { Url = url };
            try
            {
                book.FilePath = new Uri(url).LocalPath;
                string type = (mimeType ?? string.Empty).ToLowerInvariant();
                book.IsPdf = type.Contains("pdf") ||
                    (!type.Contains("epub") && Path.GetExtension(book.FilePath).ToLowerInvariant() == ".pdf");
                if (!File.Exists(book.FilePath))
                {
                    book.Error = "E_IO_FILE_NOT_FOUND";
                }
                else if (book.IsPdf)
                {
                    OpenPdf(book);
                }
                else
                {
                    OpenEpub(book);
                }
            }
            catch (UriFormatException)
            {
                book.Error = "E_IO_BAD_URL";
            }
            catch (IOException)
            {
                book.Error = "E_IO_READ_ERROR";
            }
            catch (UnauthorizedAccessException)
            {
                book.Error = "E_IO_ACCESS_DENIED";
            }
            catch (Exception e) when (e is InvalidDataException || e is FormatException || e is OverflowException || e is XmlException)
            {
                book.Error = "E_FILE_CORRUPT";
            }
            return AddHandle(book);
        }

        public int GetDocumentErrorSize(IntPtr document)
        {
            return Get<Book>(document).Error.Length;
        }

        /// <summary>
        /// The reason the document is not open, empty when it is.
        /// </summary>
        public void GetDocumentError(IntPtr document, StringBuilder buffer, int capacity)
        {
            Fill(buffer, capacity, Get<Book>(document).Error);
        }

        /// <summary>
        /// Tries the password on a document that asked for one.
        /// </summary>
        public void SetDocumentPassword(IntPtr document, string password)
        {
            Book book = Get<Book>(document);
            if (book.Security == null || book.IsOpen)
            {
                return;
            }
            if (CheckPdfPassword(book.Security, password ?? string.Empty))
            {
                book.Error = string.Empty;
                ReadPdfInfo(book, File.ReadAllBytes(book.FilePath));
            }
            else
            {
                book.Error = c_passwordWrong;
            }
        }

        /// <summary>
        /// A passhash only opens a book together with the key that its licence holds; the stand-in
        /// holds no licence, so the book stays locked.
        /// </summary>
        public void SetDocumentPassHash(IntPtr document, string username, string password)
        {
            Book book = Get<Book>(document);
            if (book.Error == c_passHashRequired)
            {
                book.Error = c_noLicense;
            }
        }

        /// <summary>
        /// Frees the document with its table of contents handles. Locations keep the text they
        /// point into until they are released.
        /// </summary>
        public void DisposeDocument(IntPtr document)
        {
            Book book = Get<Book>(document);
            lock (m_lock)
            {
                foreach (TocNode node in m_tocHandles.Keys.Where(n => n.Book == book).ToList())
                {
                    m_handles.Remove(m_tocHandles[node].ToInt64());
                    m_tocHandles.Remove(node);
                }
                m_handles.Remove(document.ToInt64());
            }
        }

        public int GetDocUrlSize(IntPtr document)
        {
            return Get<Book>(document).Url.Length;
        }

        public void GetDocUrl(IntPtr document, StringBuilder buffer, int capacity)
        {
            Fill(buffer, capacity, Get<Book>(document).Url);
        }

        /// <summary>
        /// The bytes of a file inside an EPUB, by its path relative to the book; null if there is
        /// none.
        /// </summary>
        public byte[] GetStreamData(IntPtr document, string relativeUrl)
        {
            Book book = GetOpenBook(document);
            if (book.IsPdf)
            {
                return null;
            }
            using (ZipArchive zip = ZipFile.OpenRead(book.FilePath))
            {
                ZipArchiveEntry entry = zip.GetEntry(relativeUrl.TrimStart('/'));
                if (entry == null)
                {
                    return null;
                }
                using (Stream stream = entry.Open())
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }

        public int GetMetadataSize(IntPtr document, string name)
        {
            return GetMetadataValue(document, name).Length;
        }

        /// <summary>
        /// The Dublin Core value by its name ("DC.title", "DC.creator", ...), empty if unknown.
        /// </summary>
        public void GetMetadata(IntPtr document, string name, StringBuilder buffer, int capacity)
        {
            Fill(buffer, capacity, GetMetadataValue(document, name));
        }

        private string GetMetadataValue(IntPtr document, string name)
        {
            string value;
            return GetOpenBook(document).Metadata.TryGetValue(name, out value) ? value : string.Empty;
        }

        public double GetPageCount(IntPtr document)
        {
            return GetOpenBook(document).PageCount;
        }

        public bool IsSpineRightToLeft(IntPtr document)
        {
            return GetOpenBook(document).RightToLeft;
        }

        /// <summary>
        /// Numbers the screens: each spine item starts a new one.
        /// </summary>
        private static void Paginate(Book book)
        {
            book.PageStarts = new int[book.Spine.Count];
            int page = 0;
            for (int i = 0; i < book.Spine.Count; i++)
            {
                book.PageStarts[i] = page;
                // Page counts come only from text length: each EPUB spine item takes (length +
                // 1499) / 1500 screens, at least one, so 3001 characters give 4500 / 1500 = 3
                // screens and an empty item gives 1; each PDF page is one screen. Viewport, font
                // size and images play no part here, though in a laid-out book the page count
                // changes with them.
                page += book.IsPdf ? 1 : Math.Max(1, (book.Spine[i].Text.Length + c_charactersPerScreen - 1) / c_charactersPerScreen);
            }
            book.PageCount = page;
        }

        #endregion

        #region EPUB

        private static void OpenEpub(Book book)
        {
            ZipArchive zip;
            try
            {
                zip = ZipFile.OpenRead(book.FilePath);
            }
            catch (InvalidDataException)
            {
                book.Error = "E_EPUB_NOT_ZIP";
                return;
            }

            using (zip)
            {
                XDocument container = LoadXml(zip, "META-INF/container.xml");
                XElement rootFile = container == null ? null : container.Descendants().FirstOrDefault(e => e.Name.LocalName == "rootfile");
                string opfPath = rootFile == null ? null : (string)rootFile.Attribute("full-path");
                XDocument opf = string.IsNullOrEmpty(opfPath) ? null : LoadXml(zip, opfPath);
                if (opf == null)
                {
                    book.Error = container == null ? "E_EPUB_NO_CONTAINER" : "E_EPUB_NO_PACKAGE";
                    return;
                }

                string encryptionError = CheckEpubEncryption(zip);
                if (encryptionError != null)
                {
                    book.Error = encryptionError;
                    return;
                }

                ReadEpubPackage(book, zip, opf.Root, opfPath);
                if (book.Spine.Count == 0)
                {
                    book.Error = "E_EPUB_NO_SPINE";
                    return;
                }
                Paginate(book);
            }
        }

        /// <summary>
        /// Null when the book's content can be read; otherwise the reason it cannot. Font
        /// obfuscation is not encryption of the content.
        /// </summary>
        private static string CheckEpubEncryption(ZipArchive zip)
        {
            XDocument encryption = LoadXml(zip, "META-INF/encryption.xml");
            if (encryption == null)
            {
                return null;
            }
            bool encrypted = encryption.Descendants().Where(e => e.Name.LocalName == "EncryptionMethod")
                .Select(e => (string)e.Attribute("Algorithm") ?? string.Empty)
                .Any(a => a != "http://www.idpf.org/2008/embedding" && !a.EndsWith("/pdf/enc#RC", StringComparison.Ordinal));
            if (!encrypted)
            {
                return null;
            }

            // A licence issued to a user needs that user's activation; one issued to no user asks
            // for the reader's passhash.
            XDocument rights = LoadXml(zip, "META-INF/rights.xml");
            if (rights != null && !rights.Descendants().Any(e => e.Name.LocalName == "user"))
            {
                return c_passHashRequired;
            }
            return c_noLicense;
        }

        private static void ReadEpubPackage(Book book, ZipArchive zip, XElement package, string opfPath)
        {
            string opfFolder = GetFolder(opfPath);

            XElement metadata = Child(package, "metadata");
            if (metadata != null)
            {
                string uniqueId = (string)package.Attribute("unique-identifier");
                XElement identifier = Children(metadata, "identifier").FirstOrDefault(e => (string)e.Attribute("id") == uniqueId)
                    ?? Children(metadata, "identifier").FirstOrDefault();
                book.Metadata["DC.title"] = TextOf(Children(metadata, "title").FirstOrDefault());
                book.Metadata["DC.creator"] = string.Join(", ", Children(metadata, "creator").Select(TextOf).Where(s => s.Length > 0));
                book.Metadata["DC.identifier"] = TextOf(identifier);
                book.Metadata["DC.publisher"] = TextOf(Children(metadata, "publisher").FirstOrDefault());
            }

            Dictionary<string, XElement> manifest = new Dictionary<string, XElement>();
            XElement manifestElement = Child(package, "manifest");
            if (manifestElement != null)
            {
                foreach (XElement item in Children(manifestElement, "item"))
                {
                    string id = (string)item.Attribute("id");
                    if (id != null && !manifest.ContainsKey(id))
                    {
                        manifest.Add(id, item);
                    }
                }
            }

            XElement spine = Child(package, "spine");
            if (spine == null)
            {
                return;
            }
            book.RightToLeft = (string)spine.Attribute("page-progression-direction") == "rtl";
            foreach (XElement itemRef in Children(spine, "itemref"))
            {
                XElement item;
                string idRef = (string)itemRef.Attribute("idref");
                if (idRef == null || !manifest.TryGetValue(idRef, out item))
                {
                    continue;
                }
                string href = ResolvePath(opfFolder, (string)item.Attribute("href"));
                ZipArchiveEntry entry = zip.GetEntry(href);
                if (entry == null)
                {
                    continue;
                }
                SpineItem spineItem = new SpineItem { Href = href };
                using (StreamReader reader = new StreamReader(entry.Open(), Encoding.UTF8, true))
                {
                    ReadMarkup(spineItem, reader.ReadToEnd());
                }
                book.Spine.Add(spineItem);
            }

            // The EPUB 3 navigation document first, then the EPUB 2 NCX.
            XElement nav = manifest.Values.FirstOrDefault(i => (" " + (string)i.Attribute("properties") + " ").Contains(" nav "));
            if (nav != null)
            {
                string navPath = ResolvePath(opfFolder, (string)nav.Attribute("href"));
                XDocument navDocument = LoadXml(zip, navPath);
                XElement tocNav = navDocument == null ? null : navDocument.Descendants().FirstOrDefault(e => e.Name.LocalName == "nav" &&
                    e.Attributes().Any(a => a.Name.LocalName == "type" && ((string)a).Split(' ').Contains("toc")));
                XElement list = tocNav == null ? null : tocNav.Elements().FirstOrDefault(e => e.Name.LocalName == "ol");
                if (list != null)
                {
                    ReadNavList(book, list, GetFolder(navPath), book.TocRoot);
                }
            }
            if (book.TocRoot.Children.Count == 0)
            {
                string ncxId = (string)spine.Attribute("toc");
                XElement ncx = null;
                if (ncxId == null || !manifest.TryGetValue(ncxId, out ncx))
                {
                    ncx = manifest.Values.FirstOrDefault(i => (string)i.Attribute("media-type") == "application/x-dtbncx+xml");
                }
                if (ncx != null)
                {
                    string ncxPath = ResolvePath(opfFolder, (string)ncx.Attribute("href"));
                    XDocument ncxDocument = LoadXml(zip, ncxPath);
                    XElement navMap = ncxDocument == null ? null : ncxDocument.Descendants().FirstOrDefault(e => e.Name.LocalName == "navMap");
                    if (navMap != null)
                    {
                        ReadNavPoints(book, navMap, GetFolder(ncxPath), book.TocRoot);
                    }
                }
            }
        }

        private static void ReadNavList(Book book, XElement list, string folder, TocNode parent)
        {
            foreach (XElement entry in list.Elements().Where(e => e.Name.LocalName == "li"))
            {
                XElement label = entry.Elements().FirstOrDefault(e => e.Name.LocalName == "a" || e.Name.LocalName == "span");
                XElement childList = entry.Elements().FirstOrDefault(e => e.Name.LocalName == "ol");
                TocNode node = label == null ? null : CreateTocNode(book, CollapseWhiteSpace(label.Value), folder, (string)label.Attribute("href"));
                TocNode childParent = node ?? parent;
                if (childList != null)
                {
                    ReadNavList(book, childList, folder, childParent);
                }
                if (node != null)
                {
                    parent.Children.Add(node);
                }
            }
        }

        private static void ReadNavPoints(Book book, XElement container, string folder, TocNode parent)
        {
            foreach (XElement point in container.Elements().Where(e => e.Name.LocalName == "navPoint"))
            {
                XElement label = point.Elements().FirstOrDefault(e => e.Name.LocalName == "navLabel");
                XElement content = point.Elements().FirstOrDefault(e => e.Name.LocalName == "content");
                TocNode node = CreateTocNode(book, label == null ? string.Empty : CollapseWhiteSpace(label.Value), folder,
                                             content == null ? null : (string)content.Attribute("src"));
                ReadNavPoints(book, point, folder, node ?? parent);
                if (node != null)
                {
                    parent.Children.Add(node);
                }
            }
        }

        /// <summary>
        /// Null for an entry whose target is not a spine document.
        /// </summary>
        private static TocNode CreateTocNode(Book book, string title, string folder, string href)
        {
            if (string.IsNullOrEmpty(href))
            {
                return null;
            }
            int hash = href.IndexOf('#');
            string path = ResolvePath(folder, hash < 0 ? href : href.Substring(0, hash));
            string anchor = hash < 0 ? null : href.Substring(hash + 1);
            int spine = book.Spine.FindIndex(s => s.Href == path);
            if (spine < 0)
            {
                return null;
            }
            int offset;
            if (anchor == null || !book.Spine[spine].Anchors.TryGetValue(anchor, out offset))
            {
                offset = 0;
            }
            return new TocNode { Book = book, Title = title, Spine = spine, Offset = offset };
        }

        /// <summary>
        /// Tags are matched by pattern rather than parsed as XHTML, and no CSS is applied, so text
        /// that a style would hide still counts here in the text, its offsets and the pages.
        /// </summary>
        private static readonly Regex s_tag = new Regex(@"<!--.*?-->|<!\[CDATA\[(?<cdata>.*?)\]\]>|<[!?][^>]*>|<(?<close>/)?(?<name>[A-Za-z][\w:.-]*)(?<attributes>(?:[^>""']|""[^""]*""|'[^']*')*?)(?<empty>/)?>", RegexOptions.Singleline | RegexOptions.Compiled);
        private static readonly Regex s_attribute = new Regex(@"(?<name>[\w:.-]+)\s*=\s*(?:""(?<value>[^""]*)""|'(?<value>[^']*)'|(?<value>[^\s>]+))", RegexOptions.Compiled);
        private static readonly HashSet<string> s_blockElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "p", "div", "br", "li", "tr", "h1", "h2", "h3", "h4", "h5", "h6", "blockquote", "section", "article",
            "aside", "header", "footer", "pre", "dt", "dd", "table", "ul", "ol", "hr", "figure", "figcaption"
        };
        private static readonly HashSet<string> s_skippedElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "head", "script", "style"
        };

        /// <summary>
        /// Strips the tags of a spine document, keeping its text (white space collapsed, a line
        /// break after each block), its anchors, links and images at their offsets.
        /// </summary>
        private static void ReadMarkup(SpineItem item, string markup)
        {
            StringBuilder text = new StringBuilder();
            Stack<LinkSpan> openLinks = new Stack<LinkSpan>();
            string skipUntil = null;
            int position = 0;
            foreach (Match tag in s_tag.Matches(markup))
            {
                if (skipUntil == null)
                {
                    AppendText(text, WebUtility.HtmlDecode(markup.Substring(position, tag.Index - position)));
                    if (tag.Groups["cdata"].Success)
                    {
                        AppendText(text, tag.Groups["cdata"].Value);
                    }
                }
                position = tag.Index + tag.Length;
                if (!tag.Groups["name"].Success)
                {
                    continue;
                }

                string name = tag.Groups["name"].Value;
                string localName = name.Substring(name.IndexOf(':') + 1).ToLowerInvariant();
                bool closing = tag.Groups["close"].Success;
                if (skipUntil != null)
                {
                    if (closing && localName == skipUntil)
                    {
                        skipUntil = null;
                    }
                    continue;
                }
                if (!closing && !tag.Groups["empty"].Success && s_skippedElements.Contains(localName))
                {
                    skipUntil = localName;
                    continue;
                }
                if (s_blockElements.Contains(localName))
                {
                    AppendLineBreak(text);
                }
                if (closing)
                {
                    if (localName == "a" && openLinks.Count > 0)
                    {
                        LinkSpan link = openLinks.Pop();
                        link.End = text.Length;
                        if (link.End > link.Start)
                        {
                            item.Links.Add(link);
                        }
                    }
                    continue;
                }

                Dictionary<string, string> attributes = new Dictionary<string, string>();
                foreach (Match attribute in s_attribute.Matches(tag.Groups["attributes"].Value))
                {
                    string attributeName = attribute.Groups["name"].Value;
                    attributes[attributeName.Substring(attributeName.IndexOf(':') + 1).ToLowerInvariant()] = WebUtility.HtmlDecode(attribute.Groups["value"].Value);
                }
                string value;
                if ((attributes.TryGetValue("id", out value) || (localName == "a" && attributes.TryGetValue("name", out value))) &&
                    !item.Anchors.ContainsKey(value))
                {
                    item.Anchors.Add(value, text.Length);
                }
                if (localName == "a" && attributes.TryGetValue("href", out value) && !tag.Groups["empty"].Success)
                {
                    openLinks.Push(CreateLinkSpan(item.Href, value, text.Length));
                }
                if ((localName == "img" && attributes.TryGetValue("src", out value)) ||
                    (localName == "image" && attributes.TryGetValue("href", out value)))
                {
                    item.Images.Add(new ImageSpan { Offset = text.Length, Path = ResolvePath(GetFolder(item.Href), value) });
                }
            }
            if (skipUntil == null)
            {
                AppendText(text, WebUtility.HtmlDecode(markup.Substring(position)));
            }
            item.Text = text.ToString().TrimEnd();
        }

        private static LinkSpan CreateLinkSpan(string documentHref, string href, int start)
        {
            LinkSpan link = new LinkSpan { Start = start };
            int colon = href.IndexOf(':');
            int slash = href.IndexOfAny(new[] { '/', '#', '?' });
            if (colon > 0 && (slash < 0 || colon < slash))
            {
                link.Url = href;
                return link;
            }
            int hash = href.IndexOf('#');
            string path = hash < 0 ? href : href.Substring(0, hash);
            link.TargetHref = path.Length == 0 ? documentHref : ResolvePath(GetFolder(documentHref), path);
            link.TargetAnchor = hash < 0 ? null : href.Substring(hash + 1);
            return link;
        }

        private static void AppendText(StringBuilder text, string value)
        {
            foreach (char c in value)
            {
                if (char.IsWhiteSpace(c))
                {
                    if (text.Length > 0 && !char.IsWhiteSpace(text[text.Length - 1]))
                    {
                        text.Append(' ');
                    }
                }
                else
                {
                    text.Append(c);
                }
            }
        }

        private static void AppendLineBreak(StringBuilder text)
        {
            if (text.Length == 0)
            {
                return;
            }
            if (text[text.Length - 1] == ' ')
            {
                text.Length--;
            }
            if (text.Length > 0 && text[text.Length - 1] != '\n')
            {
                text.Append('\n');
            }
        }

        private static XDocument LoadXml(ZipArchive zip, string path)
        {
            ZipArchiveEntry entry = zip.GetEntry(path);
            if (entry == null)
            {
                return null;
            }
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (Stream stream = entry.Open())
                using (XmlReader reader = XmlReader.Create(stream, settings))
                {
                    return XDocument.Load(reader);
                }
            }
            catch (XmlException)
            {
                return null;
            }
        }

        private static XElement Child(XElement parent, string localName)
        {
            return parent.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        private static IEnumerable<XElement> Children(XElement parent, string localName)
        {
            return parent.Elements().Where(e => e.Name.LocalName == localName);
        }

        private static string TextOf(XElement element)
        {
            return element == null ? string.Empty : CollapseWhiteSpace(element.Value);
        }

        private static string CollapseWhiteSpace(string value)
        {
            return Regex.Replace(value, @"\s+", " ").Trim();
        }

        private static string GetFolder(string path)
        {
            int slash = path.LastIndexOf('/');
            return slash < 0 ? string.Empty : path.Substring(0, slash + 1);
        }

        /// <summary>
        /// A path inside the zip from a (percent-encoded) reference relative to a folder.
        /// </summary>
        private static string ResolvePath(string folder, string reference)
        {
            List<string> parts = new List<string>();
            foreach (string part in (folder + Uri.UnescapeDataString(reference ?? string.Empty)).Split('/'))
            {
                if (part == "..")
                {
                    if (parts.Count > 0)
                    {
                        parts.RemoveAt(parts.Count - 1);
                    }
                }
                else if (part.Length > 0 && part != ".")
                {
                    parts.Add(part);
                }
            }
            return string.Join("/", parts);
        }

        #endregion

        #region PDF

        private static readonly Regex s_pageObject = new Regex(@"/Type\s*/Page(?![A-Za-z])", RegexOptions.Compiled);
        private static readonly Regex s_pagesCount = new Regex(@"/Type\s*/Pages\b[^>]*?/Count\s+(\d+)|/Count\s+(\d+)[^>]*?/Type\s*/Pages\b", RegexOptions.Compiled);
        private static readonly Regex s_mediaBox = new Regex(@"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]", RegexOptions.Compiled);
        private static readonly Regex s_objectStream = new Regex(@"/Type\s*/ObjStm\b", RegexOptions.Compiled);

        private static void OpenPdf(Book book)
        {
            byte[] bytes = File.ReadAllBytes(book.FilePath);
            string text = Latin1(bytes, 0, bytes.Length);
            int header = text.IndexOf("%PDF-", StringComparison.Ordinal);
            if (header < 0 || header > 1024)
            {
                book.Error = "E_PDF_NOT_PDF";
                return;
            }

            // Page objects may sit in compressed object streams; those are read too.
            string scanned = text + InflateObjectStreams(bytes, text);
            List<SpineItem> pages = new List<SpineItem>();
            Size defaultSize = new Size(612, 792);
            // The first MediaBox found anywhere in the file, inflated object streams included,
            // becomes the size of every page that has none of its own. A PDF page inherits its
            // MediaBox from its parent in the page tree, but that inheritance is not followed
            // here, so such a page can get the size of another branch.
            Match pagesBox = s_mediaBox.Match(scanned);
            if (pagesBox.Success)
            {
                defaultSize = ToSize(pagesBox);
            }
            // Pages are found by scanning the raw and inflated text for page objects, in the order
            // they stand in the file, and not by walking the Kids arrays of the page tree. Page
            // objects kept from earlier revisions of an incrementally updated file are counted as
            // well.
            foreach (Match page in s_pageObject.Matches(scanned))
            {
                int start = scanned.LastIndexOf(" obj", page.Index, StringComparison.Ordinal);
                int end = scanned.IndexOf("endobj", page.Index, StringComparison.Ordinal);
                string dictionary = scanned.Substring(start < 0 ? page.Index : start, (end < 0 ? scanned.Length : end) - (start < 0 ? page.Index : start));
                Match box = s_mediaBox.Match(dictionary);
                Size size = box.Success ? ToSize(box) : defaultSize;
                pages.Add(new SpineItem { Href = "page" + (pages.Count + 1), Width = size.Width * c_pdfUnitsToPixels, Height = size.Height * c_pdfUnitsToPixels });
            }
            if (pages.Count == 0)
            {
                // When no page object is seen, for example because it sits in a stream that is not
                // Flate-compressed, the largest Count of a Pages object gives the number of pages,
                // and all of them take the default size.
                int count = s_pagesCount.Matches(scanned).Cast<Match>()
                    .Select(m => int.Parse(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value, CultureInfo.InvariantCulture))
                    .DefaultIfEmpty(0).Max();
                for (int i = 0; i < count; i++)
                {
                    pages.Add(new SpineItem { Href = "page" + (i + 1), Width = defaultSize.Width * c_pdfUnitsToPixels, Height = defaultSize.Height * c_pdfUnitsToPixels });
                }
            }
            if (pages.Count == 0)
            {
                book.Error = "E_PDF_NO_PAGES";
                return;
            }
            book.Spine.AddRange(pages);
            Paginate(book);

            book.Metadata["DC.title"] = string.Empty;
            book.Metadata["DC.creator"] = string.Empty;
            book.Metadata["DC.identifier"] = string.Empty;
            book.Metadata["DC.publisher"] = string.Empty;

            Match encrypt = Regex.Match(scanned, @"/Encrypt\s+(\d+)\s+(\d+)\s+R");
            if (encrypt.Success)
            {
                string dictionary = FindObject(scanned, encrypt.Groups[1].Value, encrypt.Groups[2].Value);
                book.Security = ReadPdfSecurity(dictionary, scanned);
                if (book.Security == null)
                {
                    // Another security handler than the standard one: a DRM licence locks it.
                    book.Error = c_noLicense;
                    return;
                }
                if (!CheckPdfUserPassword(book.Security, string.Empty))
                {
                    book.Error = c_passwordRequired;
                    return;
                }
            }
            ReadPdfInfo(book, bytes);
        }

        /// <summary>
        /// Title and author from the Info dictionary, where they stand as plain literal strings of
        /// an unencrypted file.
        /// </summary>
        private static void ReadPdfInfo(Book book, byte[] bytes)
        {
            // An encrypted file's strings are encrypted too, and nothing here decrypts them, so an
            // encrypted PDF gets no title or author here, even after SetDocumentPassword accepts
            // its password.
            if (book.Security != null)
            {
                return;
            }
            string text = Latin1(bytes, 0, bytes.Length);
            Match info = Regex.Match(text, @"/Info\s+(\d+)\s+(\d+)\s+R");
            string dictionary = info.Success ? FindObject(text, info.Groups[1].Value, info.Groups[2].Value) : null;
            if (dictionary == null)
            {
                return;
            }
            book.Metadata["DC.title"] = ReadPdfString(dictionary, "Title");
            book.Metadata["DC.creator"] = ReadPdfString(dictionary, "Author");
        }

        private static string FindObject(string text, string number, string generation)
        {
            Match start = Regex.Match(text, @"(?<![0-9])" + number + @"\s+" + generation + @"\s+obj\b");
            if (!start.Success)
            {
                return null;
            }
            int end = text.IndexOf("endobj", start.Index, StringComparison.Ordinal);
            return text.Substring(start.Index, (end < 0 ? text.Length : end) - start.Index);
        }

        /// <summary>
        /// A literal string entry, unescaped; UTF-16 when it begins with a byte order mark.
        /// </summary>
        private static string ReadPdfString(string dictionary, string key)
        {
            // Only literal strings are read for the Info entries; a title or author written as a
            // hex string, which the PDF format also allows, gives an empty value here.
            byte[] value = ReadPdfBytes(dictionary, key, false);
            if (value == null)
            {
                return string.Empty;
            }
            if (value.Length >= 2 && value[0] == 0xFE && value[1] == 0xFF)
            {
                return Encoding.BigEndianUnicode.GetString(value, 2, value.Length - 2).Trim();
            }
            // Bytes without the UTF-16 mark are read as Latin-1 and not as PDFDocEncoding, so
            // characters that the two encodings place differently, such as those PDFDocEncoding
            // puts between 0x80 and 0x9F, do not get their PDFDocEncoding meaning.
            return Latin1(value, 0, value.Length).Trim();
        }

        /// <summary>
        /// The bytes of a string entry; hex strings only where allowed.
        /// </summary>
        private static byte[] ReadPdfBytes(string dictionary, string key, bool allowHex)
        {
            Match entry = Regex.Match(dictionary, "/" + key + @"\s*([(<])");
            if (!entry.Success)
            {
                return null;
            }
            int position = entry.Groups[1].Index + 1;
            List<byte> bytes = new List<byte>();
            if (entry.Groups[1].Value == "<")
            {
                if (!allowHex)
                {
                    return null;
                }
                int end = dictionary.IndexOf('>', position);
                string hex = Regex.Replace(dictionary.Substring(position, (end < 0 ? dictionary.Length : end) - position), @"\s", string.Empty);
                if (hex.Length % 2 == 1)
                {
                    hex += "0";
                }
                for (int i = 0; i + 1 < hex.Length; i += 2)
                {
                    bytes.Add(byte.Parse(hex.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                }
                return bytes.ToArray();
            }

            int depth = 1;
            while (position < dictionary.Length)
            {
                char c = dictionary[position++];
                if (c == '\\' && position < dictionary.Length)
                {
                    char escaped = dictionary[position++];
                    switch (escaped)
                    {
                        case 'n': bytes.Add((byte)'\n'); break;
                        case 'r': bytes.Add((byte)'\r'); break;
                        case 't': bytes.Add((byte)'\t'); break;
                        case 'b': bytes.Add((byte)'\b'); break;
                        case 'f': bytes.Add((byte)'\f'); break;
                        case '\r':
                            if (position < dictionary.Length && dictionary[position] == '\n')
                            {
                                position++;
                            }
                            break;
                        case '\n': break;
                        default:
                            if (escaped >= '0' && escaped <= '7')
                            {
                                int code = escaped - '0';
                                for (int i = 0; i < 2 && position < dictionary.Length && dictionary[position] >= '0' && dictionary[position] <= '7'; i++)
                                {
                                    code = code * 8 + (dictionary[position++] - '0');
                                }
                                bytes.Add((byte)code);
                            }
                            else
                            {
                                bytes.Add((byte)escaped);
                            }
                            break;
                    }
                    continue;
                }
                if (c == '(')
                {
                    depth++;
                }
                else if (c == ')' && --depth == 0)
                {
                    break;
                }
                bytes.Add((byte)c);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// The decoded contents of the Flate-compressed object streams, for scanning.
        /// </summary>
        private static string InflateObjectStreams(byte[] bytes, string text)
        {
            StringBuilder result = new StringBuilder();
            foreach (Match match in s_objectStream.Matches(text))
            {
                int stream = text.IndexOf("stream", match.Index, StringComparison.Ordinal);
                int objectEnd = text.IndexOf("endobj", match.Index, StringComparison.Ordinal);
                if (stream < 0 || (objectEnd >= 0 && stream > objectEnd))
                {
                    continue;
                }
                int start = stream + "stream".Length;
                if (start < text.Length && text[start] == '\r')
                {
                    start++;
                }
                if (start < text.Length && text[start] == '\n')
                {
                    start++;
                }
                int end = text.IndexOf("endstream", start, StringComparison.Ordinal);
                // Two bytes of zlib header precede the deflate data.
                if (end < 0 || end - start <= 2)
                {
                    continue;
                }
                try
                {
                    using (MemoryStream input = new MemoryStream(bytes, start + 2, end - start - 2))
                    using (DeflateStream inflater = new DeflateStream(input, CompressionMode.Decompress))
                    using (MemoryStream output = new MemoryStream())
                    {
                        inflater.CopyTo(output);
                        byte[] inflated = output.ToArray();
                        result.Append('\n').Append(Latin1(inflated, 0, inflated.Length));
                    }
                }
                catch (InvalidDataException)
                {
                    // Not Flate data, or cut short: its objects stay unseen.
                }
            }
            return result.ToString();
        }

        private static Size ToSize(Match box)
        {
            double x0 = double.Parse(box.Groups[1].Value, CultureInfo.InvariantCulture);
            double y0 = double.Parse(box.Groups[2].Value, CultureInfo.InvariantCulture);
            double x1 = double.Parse(box.Groups[3].Value, CultureInfo.InvariantCulture);
            double y1 = double.Parse(box.Groups[4].Value, CultureInfo.InvariantCulture);
            return new Size(Math.Abs(x1 - x0), Math.Abs(y1 - y0));
        }

        private static string Latin1(byte[] bytes, int index, int count)
        {
            char[] chars = new char[count];
            for (int i = 0; i < count; i++)
            {
                chars[i] = (char)bytes[index + i];
            }
            return new string(chars);
        }

        /// <summary>
        /// The standard security handler's entries; null for any other handler.
        /// </summary>
        private static PdfSecurity ReadPdfSecurity(string dictionary, string text)
        {
            if (dictionary == null || !Regex.IsMatch(dictionary, @"/Filter\s*/Standard\b"))
            {
                return null;
            }
            PdfSecurity security = new PdfSecurity();
            Match revision = Regex.Match(dictionary, @"/R\s+(\d+)");
            // The crypt filter's /Length may come first and counts bytes rather than bits.
            Match length = Regex.Match(dictionary, @"/Length\s+(\d+)");
            Match permissions = Regex.Match(dictionary, @"/P\s+(-?\d+)");
            security.Revision = revision.Success ? int.Parse(revision.Groups[1].Value, CultureInfo.InvariantCulture) : 2;
            if (length.Success)
            {
                int value = int.Parse(length.Groups[1].Value, CultureInfo.InvariantCulture);
                security.KeyLength = value < 40 ? value * 8 : value;
            }
            if (security.Revision == 4)
            {
                security.KeyLength = 128;
            }
            security.Permissions = permissions.Success ? (int)long.Parse(permissions.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
            security.Owner = ReadPdfBytes(dictionary, "O", true);
            security.User = ReadPdfBytes(dictionary, "U", true);
            security.EncryptMetadata = !Regex.IsMatch(dictionary, @"/EncryptMetadata\s+false");
            Match id = Regex.Match(text, @"/ID\s*\[\s*<([0-9A-Fa-f\s]*)>");
            if (id.Success)
            {
                security.FileId = ReadPdfBytes("/ID <" + id.Groups[1].Value + ">", "ID", true);
            }
            if (security.Owner == null || security.User == null || security.Revision < 2 || security.Revision > 6)
            {
                return null;
            }
            return security;
        }

        private static readonly byte[] s_passwordPadding =
        {
            0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
            0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A
        };

        /// <summary>
        /// The standard security handler's check of a password: the user password, or the owner
        /// password, which opens the document too.
        /// </summary>
        private static bool CheckPdfPassword(PdfSecurity security, string password)
        {
            return CheckPdfUserPassword(security, password) || CheckPdfOwnerPassword(security, password);
        }

        private static bool CheckPdfOwnerPassword(PdfSecurity security, string password)
        {
            if (security.Revision >= 5)
            {
                byte[] passwordBytes = Encoding.UTF8.GetBytes(password).Take(127).ToArray();
                if (security.Owner.Length < 48 || security.User.Length < 48)
                {
                    return false;
                }
                byte[] salt = security.Owner.Skip(32).Take(8).ToArray();
                byte[] userKey = security.User.Take(48).ToArray();
                byte[] hash = security.Revision == 5
                    ? Sha256(passwordBytes.Concat(salt).Concat(userKey).ToArray())
                    : HashRevision6(passwordBytes, salt, userKey);
                return hash.Take(32).SequenceEqual(security.Owner.Take(32));
            }

            // The owner password's key decrypts the owner entry to the user password.
            byte[] padded = Encoding.GetEncoding(28591).GetBytes(password).Concat(s_passwordPadding).Take(32).ToArray();
            int keyLength = security.Revision == 2 ? 5 : Math.Max(5, Math.Min(16, security.KeyLength / 8));
            byte[] key;
            using (MD5 md5 = MD5.Create())
            {
                key = md5.ComputeHash(padded);
                if (security.Revision >= 3)
                {
                    for (int i = 0; i < 50; i++)
                    {
                        key = md5.ComputeHash(key);
                    }
                }
            }
            key = key.Take(keyLength).ToArray();
            byte[] userPassword = security.Owner.Take(32).ToArray();
            if (security.Revision == 2)
            {
                userPassword = Rc4(key, userPassword);
            }
            else
            {
                for (int i = 19; i >= 0; i--)
                {
                    userPassword = Rc4(key.Select(b => (byte)(b ^ i)).ToArray(), userPassword);
                }
            }
            return CheckPdfUserPassword(security, Encoding.GetEncoding(28591).GetString(userPassword));
        }

        /// <summary>
        /// The standard security handler's check of a user password (revisions 2 to 6).
        /// </summary>
        private static bool CheckPdfUserPassword(PdfSecurity security, string password)
        {
            if (security.Revision >= 5)
            {
                byte[] utf8 = Encoding.UTF8.GetBytes(password);
                byte[] passwordBytes = utf8.Take(127).ToArray();
                if (security.User.Length < 48)
                {
                    return false;
                }
                byte[] salt = security.User.Skip(32).Take(8).ToArray();
                byte[] hash = security.Revision == 5
                    ? Sha256(passwordBytes.Concat(salt).ToArray())
                    : HashRevision6(passwordBytes, salt, new byte[0]);
                return hash.Take(32).SequenceEqual(security.User.Take(32));
            }

            byte[] padded = Encoding.GetEncoding(28591).GetBytes(password).Concat(s_passwordPadding).Take(32).ToArray();
            int keyLength = security.Revision == 2 ? 5 : Math.Max(5, Math.Min(16, security.KeyLength / 8));
            byte[] key;
            using (MD5 md5 = MD5.Create())
            {
                List<byte> input = new List<byte>(padded);
                input.AddRange(security.Owner.Take(32));
                input.AddRange(BitConverter.GetBytes(security.Permissions));
                input.AddRange(security.FileId);
                if (security.Revision >= 4 && !security.EncryptMetadata)
                {
                    input.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF });
                }
                key = md5.ComputeHash(input.ToArray());
                if (security.Revision >= 3)
                {
                    for (int i = 0; i < 50; i++)
                    {
                        key = md5.ComputeHash(key, 0, keyLength);
                    }
                }
                key = key.Take(keyLength).ToArray();

                if (security.Revision == 2)
                {
                    return Rc4(key, s_passwordPadding).SequenceEqual(security.User.Take(32));
                }
                byte[] value = Rc4(key, md5.ComputeHash(s_passwordPadding.Concat(security.FileId).ToArray()));
                for (int i = 1; i <= 19; i++)
                {
                    value = Rc4(key.Select(b => (byte)(b ^ i)).ToArray(), value);
                }
                return value.SequenceEqual(security.User.Take(16));
            }
        }

        /// <summary>
        /// The iterated hash of revision 6.
        /// </summary>
        private static byte[] HashRevision6(byte[] password, byte[] salt, byte[] userKey)
        {
            byte[] k = Sha256(password.Concat(salt).Concat(userKey).ToArray());
            for (int round = 0; ; round++)
            {
                byte[] sequence = password.Concat(k).Concat(userKey).ToArray();
                byte[] k1 = new byte[sequence.Length * 64];
                for (int i = 0; i < 64; i++)
                {
                    Buffer.BlockCopy(sequence, 0, k1, i * sequence.Length, sequence.Length);
                }
                byte[] e;
                using (Aes aes = Aes.Create())
                {
                    aes.Mode = CipherMode.CBC;
                    aes.Padding = PaddingMode.None;
                    aes.Key = k.Take(16).ToArray();
                    aes.IV = k.Skip(16).Take(16).ToArray();
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    {
                        e = encryptor.TransformFinalBlock(k1, 0, k1.Length);
                    }
                }
                int sum = e.Take(16).Sum(b => b) % 3;
                using (HashAlgorithm hash = sum == 0 ? (HashAlgorithm)SHA256.Create() : sum == 1 ? (HashAlgorithm)SHA384.Create() : SHA512.Create())
                {
                    k = hash.ComputeHash(e);
                }
                if (round + 1 >= 64 && e[e.Length - 1] <= round + 1 - 32)
                {
                    return k.Take(32).ToArray();
                }
            }
        }

        private static byte[] Sha256(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(data);
            }
        }

        private static byte[] Rc4(byte[] key, byte[] data)
        {
            byte[] s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 0xFF;
                byte swap = s[i];
                s[i] = s[j];
                s[j] = swap;
            }
            byte[] result = new byte[data.Length];
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                byte swap = s[i];
                s[i] = s[j];
                s[j] = swap;
                result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF]);
            }
            return result;
        }

        #endregion

        #region Table of contents

        public IntPtr GetTocRoot(IntPtr document)
        {
            return AddTocHandle(GetOpenBook(document).TocRoot);
        }

        public int GetTocChildCount(IntPtr tocItem)
        {
            return Get<TocNode>(tocItem).Children.Count;
        }

        /// <summary>
        /// A table of contents handle lives as long as its document; asking again gives the same
        /// handle.
        /// </summary>
        public IntPtr GetTocChild(IntPtr tocItem, int index)
        {
            return AddTocHandle(Get<TocNode>(tocItem).Children[index]);
        }

        public int GetTocItemTitleSize(IntPtr tocItem)
        {
            return Get<TocNode>(tocItem).Title.Length;
        }

        public void GetTocItemTitle(IntPtr tocItem, StringBuilder buffer, int capacity)
        {
            Fill(buffer, capacity, Get<TocNode>(tocItem).Title);
        }

        /// <summary>
        /// A new location, which the caller releases.
        /// </summary>
        public IntPtr GetTocItemLocation(IntPtr tocItem)
        {
            TocNode node = Get<TocNode>(tocItem);
            if (node == node.Book.TocRoot)
            {
                throw new COMException("The root of the table of contents has no location.", c_errorInvalidHandle);
            }
            return NewLocation(node.Book, node.Spine, node.Offset);
        }

        private IntPtr AddTocHandle(TocNode node)
        {
            lock (m_lock)
            {
                IntPtr handle;
                if (!m_tocHandles.TryGetValue(node, out handle))
                {
                    handle = AddHandle(node);
                    m_tocHandles.Add(node, handle);
                }
                return handle;
            }
        }

        #endregion

        #region Locations

        public IntPtr GetBeginningLocation(IntPtr document)
        {
            return NewLocation(GetOpenBook(document), 0, 0);
        }

        public IntPtr GetEndLocation(IntPtr document)
        {
            Book book = GetOpenBook(document);
            int last = book.Spine.Count - 1;
            return NewLocation(book, last, book.Spine[last].Text.Length);
        }

        /// <summary>
        /// Reads back a bookmark or CFI that this stand-in wrote for the document; null for any
        /// other string.
        /// </summary>
        public Location GetLocationFromBookmark(IntPtr document, string bookmark)
        {
            Book book = GetOpenBook(document);
            if (string.IsNullOrEmpty(bookmark))
            {
                return null;
            }
            int spine = -1;
            int offset = 0;
            Match match;
            if ((match = s_offsetBookmark.Match(bookmark)).Success && !book.IsPdf)
            {
                string href = match.Groups["href"].Value;
                spine = book.Spine.FindIndex(s => s.Href == href);
                offset = ParseNumber(match.Groups["offset"].Value);
            }
            else if ((match = s_pageBookmark.Match(bookmark)).Success && book.IsPdf)
            {
                spine = ParseNumber(match.Groups["page"].Value);
            }
            else if ((match = s_cfi.Match(bookmark)).Success && !book.IsPdf)
            {
                int step = ParseNumber(match.Groups["step"].Value);
                spine = step % 2 == 0 ? step / 2 - 1 : -1;
                offset = ParseNumber(match.Groups["offset"].Value);
            }
            if (spine < 0 || spine >= book.Spine.Count || offset < 0 || offset > book.Spine[spine].Text.Length)
            {
                return null;
            }
            return new Location(NewLocation(book, spine, offset));
        }

        private static int ParseNumber(string value)
        {
            int number;
            return int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out number) ? number : -1;
        }

        public void AddRefLocation(Location location)
        {
            LocationObject value = GetLocation(location);
            lock (m_lock)
            {
                value.References++;
            }
        }

        /// <summary>
        /// Frees the location with its last reference; an unknown handle is let go silently.
        /// </summary>
        public void ReleaseLocation(Location location)
        {
            IntPtr handle = location;
            LocationObject value = Find<LocationObject>(handle);
            if (value == null)
            {
                return;
            }
            lock (m_lock)
            {
                if (--value.References <= 0)
                {
                    m_handles.Remove(handle.ToInt64());
                }
            }
        }

        /// <summary>
        /// The bookmark: "jv:" with the spine document and offset for EPUB, the page for PDF.
        /// Throws ERROR_INSUFFICIENT_BUFFER when it does not fit with its terminator.
        /// </summary>
        public void GetBookmarkLocation(IntPtr location, StringBuilder buffer, int capacity)
        {
            LocationObject value = GetLocation(location);
            string bookmark = value.Book.IsPdf
                ? c_bookmarkPrefix + "page(" + value.Spine.ToString(CultureInfo.InvariantCulture) + ")"
                : c_bookmarkPrefix + value.Book.Spine[value.Spine].Href + "#offset(" + value.Offset.ToString(CultureInfo.InvariantCulture) + ")";
            if (bookmark.Length + 1 > capacity)
            {
                throw new COMException("The buffer is too small for the bookmark.", c_errorInsufficientBuffer);
            }
            Fill(buffer, capacity, bookmark);
        }

        public int GetCfiLocationSize(IntPtr location)
        {
            return GetCfi(GetLocation(location)).Length;
        }

        /// <summary>
        /// The CFI: the spine step and the character offset for EPUB; the page bookmark for PDF.
        /// </summary>
        public void GetCfiLocation(IntPtr location, StringBuilder buffer, int capacity)
        {
            Fill(buffer, capacity, GetCfi(GetLocation(location)));
        }

        private static string GetCfi(LocationObject value)
        {
            if (value.Book.IsPdf)
            {
                return c_bookmarkPrefix + "page(" + value.Spine.ToString(CultureInfo.InvariantCulture) + ")";
            }
            // Unlike an EPUB CFI, no element steps follow the "!". The offset counts characters of
            // the tag-stripped text of the whole spine document, so another reading system would
            // not resolve it to the same point. Spine index 2 gives step (2 + 1) * 2 = 6 and
            // "epubcfi(/6/6!:120)", and GetLocationFromBookmark maps step 6 back to 6 / 2 - 1 = 2.
            return c_cfiPrefix + "/6/" + ((value.Spine + 1) * 2).ToString(CultureInfo.InvariantCulture) + "!:" +
                value.Offset.ToString(CultureInfo.InvariantCulture) + ")";
        }

        /// <summary>
        /// Below zero, zero or above zero as the first location comes before, at or after the
        /// second. A missing location comes before any other.
        /// </summary>
        public int CompareLocations(Location first, Location second)
        {
            LocationObject a = first == null ? null : Find<LocationObject>(first);
            LocationObject b = second == null ? null : Find<LocationObject>(second);
            if (a == null || b == null)
            {
                return (a == null ? 0 : 1) - (b == null ? 0 : 1);
            }
            return a.Spine != b.Spine ? a.Spine.CompareTo(b.Spine) : a.Offset.CompareTo(b.Offset);
        }

        public int GetPagePositionFromLocation(Location location)
        {
            LocationObject value = GetLocation(location);
            return PageOf(value.Book, value.Spine, value.Offset);
        }

        private static int PageOf(Book book, int spine, int offset)
        {
            if (book.IsPdf)
            {
                return spine;
            }
            int pages = PageCountOf(book, spine);
            return book.PageStarts[spine] + Math.Min(offset / c_charactersPerScreen, pages - 1);
        }

        private static int PageCountOf(Book book, int spine)
        {
            int next = spine + 1 < book.Spine.Count ? book.PageStarts[spine + 1] : book.PageCount;
            return next - book.PageStarts[spine];
        }

        #endregion

        #region Text, search and iterators

        public int GetTextSize(IntPtr document, Location start, Location end)
        {
            return ReadText(GetOpenBook(document), GetLocation(start), GetLocation(end)).Length;
        }

        /// <summary>
        /// The text between two locations; spine documents are joined by a line break.
        /// </summary>
        public void GetText(IntPtr document, Location start, Location end, StringBuilder buffer, int capacity)
        {
            Fill(buffer, capacity, ReadText(GetOpenBook(document), GetLocation(start), GetLocation(end)));
        }

        private static string ReadText(Book book, LocationObject start, LocationObject end)
        {
            StringBuilder text = new StringBuilder();
            for (int spine = start.Spine; spine <= end.Spine && spine < book.Spine.Count; spine++)
            {
                string itemText = book.Spine[spine].Text;
                int from = spine == start.Spine ? Math.Min(start.Offset, itemText.Length) : 0;
                int to = spine == end.Spine ? Math.Min(end.Offset, itemText.Length) : itemText.Length;
                if (spine > start.Spine)
                {
                    text.Append('\n');
                }
                if (to > from)
                {
                    text.Append(itemText, from, to - from);
                }
            }
            return text.ToString();
        }

        /// <summary>
        /// The first match of the text (ignoring case) between two locations.
        /// </summary>
        public bool FindText(IntPtr document, Location start, Location end, string text, out IntPtr matchStart, out IntPtr matchEnd)
        {
            Book book = GetOpenBook(document);
            LocationObject from = GetLocation(start);
            LocationObject to = GetLocation(end);
            matchStart = IntPtr.Zero;
            matchEnd = IntPtr.Zero;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            for (int spine = from.Spine; spine <= to.Spine && spine < book.Spine.Count; spine++)
            {
                string itemText = book.Spine[spine].Text;
                int first = spine == from.Spine ? Math.Min(from.Offset, itemText.Length) : 0;
                int last = spine == to.Spine ? Math.Min(to.Offset, itemText.Length) : itemText.Length;
                int index = last - first >= text.Length
                    ? itemText.IndexOf(text, first, last - first, StringComparison.OrdinalIgnoreCase)
                    : -1;
                if (index >= 0)
                {
                    matchStart = NewLocation(book, spine, index);
                    matchEnd = NewLocation(book, spine, index + text.Length);
                    return true;
                }
            }
            return false;
        }

        public IntPtr CreateContentIterator(IntPtr document, Location location)
        {
            Book book = GetOpenBook(document);
            LocationObject value = GetLocation(location);
            return AddHandle(new IteratorObject { Book = book, Spine = value.Spine, Offset = value.Offset });
        }

        /// <summary>
        /// Moves to the end of the next word; past the last word the iterator has no location.
        /// </summary>
        public void MoveIteratorToNext(ContentIterator iterator)
        {
            IteratorObject value = Get<IteratorObject>(iterator);
            if (!value.Valid)
            {
                return;
            }
            int spine = value.Spine;
            int offset = value.Offset;
            while (spine < value.Book.Spine.Count)
            {
                string text = value.Book.Spine[spine].Text;
                while (offset < text.Length && !IsWordCharacter(text[offset]))
                {
                    offset++;
                }
                if (offset < text.Length)
                {
                    while (offset < text.Length && IsWordCharacter(text[offset]))
                    {
                        offset++;
                    }
                    value.Spine = spine;
                    value.Offset = offset;
                    return;
                }
                spine++;
                offset = 0;
            }
            value.Valid = false;
        }

        /// <summary>
        /// Moves to the start of the previous word; before the first word the iterator has no
        /// location.
        /// </summary>
        public void MoveIteratorToPrevious(ContentIterator iterator)
        {
            IteratorObject value = Get<IteratorObject>(iterator);
            if (!value.Valid)
            {
                return;
            }
            int spine = value.Spine;
            int offset = value.Offset;
            while (spine >= 0)
            {
                string text = value.Book.Spine[spine].Text;
                offset = Math.Min(offset, text.Length);
                while (offset > 0 && !IsWordCharacter(text[offset - 1]))
                {
                    offset--;
                }
                if (offset > 0)
                {
                    while (offset > 0 && IsWordCharacter(text[offset - 1]))
                    {
                        offset--;
                    }
                    value.Spine = spine;
                    value.Offset = offset;
                    return;
                }
                spine--;
                offset = spine >= 0 ? value.Book.Spine[spine].Text.Length : 0;
            }
            value.Valid = false;
        }

        /// <summary>
        /// A new location, which the caller releases; zero when the iterator ran off the text.
        /// </summary>
        public IntPtr GetLocationOnIterator(ContentIterator iterator)
        {
            IteratorObject value = Get<IteratorObject>(iterator);
            return value.Valid ? NewLocation(value.Book, value.Spine, value.Offset) : IntPtr.Zero;
        }

        public void ReleaseContentIterator(IntPtr iterator)
        {
            if (Find<IteratorObject>(iterator) != null)
            {
                RemoveHandle(iterator);
            }
        }

        private static bool IsWordCharacter(char c)
        {
            return char.IsLetterOrDigit(c) || c == '\'' || c == '’' || c == '-';
        }

        #endregion

        #region Renderer

        public IntPtr CreateRenderer(IntPtr document, RequestRepaint requestRepaint, ReportNavigation reportNavigation)
        {
            Book book = GetOpenBook(document);
            return AddHandle(new RendererObject { Book = book, RequestRepaint = requestRepaint, ReportNavigation = reportNavigation });
        }

        public void DisposeRenderer(IntPtr renderer)
        {
            RendererObject value = Get<RendererObject>(renderer);
            if (value.LastMouseLink != IntPtr.Zero)
            {
                RemoveHandle(value.LastMouseLink);
            }
            RemoveHandle(renderer);
        }

        public void SetViewport(IntPtr renderer, double width, double height)
        {
            RendererObject value = Get<RendererObject>(renderer);
            // The viewport only sets the size of a grid cell, width / 60 by height / 25. Pages
            // stay as Paginate numbered them: nothing reflows when the viewport changes.
            value.Width = Math.Max(1, width);
            value.Height = Math.Max(1, height);
        }

        public void SetScale(IntPtr renderer, double scale)
        {
            // The scale is stored but read nowhere else, so rendering, hit testing and range
            // rectangles all work at scale 1.
            Get<RendererObject>(renderer).Scale = scale;
        }

        /// <summary>
        /// The blank page has nothing to place inside margins.
        /// </summary>
        public void SetMargins(IntPtr renderer, double top, double right, double bottom, double left)
        {
            Get<RendererObject>(renderer);
        }

        /// <summary>
        /// The blank page has no page numbers to show.
        /// </summary>
        public void ShowPageNumbers(IntPtr renderer, bool show)
        {
            Get<RendererObject>(renderer);
        }

        public double GetDefaultFontSize(IntPtr renderer)
        {
            return Get<RendererObject>(renderer).FontSize;
        }

        public void SetDefaultFontSize(IntPtr renderer, double fontSize)
        {
            // The font size is only kept for GetDefaultFontSize. Pagination and the character grid
            // stay fixed, so changing it moves no text here.
            Get<RendererObject>(renderer).FontSize = fontSize;
        }

        /// <summary>
        /// The size of the current page at scale 1: the page's media box for PDF, the viewport for
        /// EPUB, whose text flows into it.
        /// </summary>
        public Rect GetNaturalSize(IntPtr renderer)
        {
            RendererObject value = Get<RendererObject>(renderer);
            if (value.Book.IsPdf)
            {
                SpineItem page = value.Book.Spine[value.Page];
                return new Rect(0, 0, page.Width, page.Height);
            }
            return new Rect(0, 0, value.Width, value.Height);
        }

        /// <summary>
        /// Fills the checked-out BGRA32 surface (stride in pixels) with a blank white page.
        /// </summary>
        public void RenderSurface(IntPtr renderer, int x, int y, int width, int height, int stride,
                                  SurfaceCheckout surfaceCheckout, SurfaceCheckin surfaceCheckin)
        {
            Get<RendererObject>(renderer);
            if (width <= 0 || height <= 0)
            {
                return;
            }
            IntPtr surface = surfaceCheckout(x, y, x + width, y + height);
            try
            {
                if (surface == IntPtr.Zero)
                {
                    return;
                }
                int[] row = new int[width];
                for (int i = 0; i < width; i++)
                {
                    row[i] = unchecked((int)0xFFFFFFFF);
                }
                for (int line = 0; line < height; line++)
                {
                    long offset = ((long)(y + line) * stride + x) * 4;
                    Marshal.Copy(row, 0, new IntPtr(surface.ToInt64() + offset), width);
                }
            }
            finally
            {
                surfaceCheckin();
            }
        }

        public void NavigateToPagePosition(IntPtr document, IntPtr renderer, double pagePosition)
        {
            Book book = GetOpenBook(document);
            RendererObject value = Get<RendererObject>(renderer);
            if (value.Book != book)
            {
                throw new COMException("The renderer shows another document.", c_errorInvalidHandle);
            }
            ShowPage(value, (int)Math.Floor(pagePosition));
        }

        public void NavigateToLocation(IntPtr renderer, Location location)
        {
            RendererObject value = Get<RendererObject>(renderer);
            LocationObject target = GetLocation(location);
            ShowPage(value, PageOf(target.Book, target.Spine, target.Offset));
        }

        public bool NextScreen(IntPtr renderer)
        {
            RendererObject value = Get<RendererObject>(renderer);
            if (value.Page + 1 >= value.Book.PageCount)
            {
                return false;
            }
            ShowPage(value, value.Page + 1);
            return true;
        }

        public bool PreviousScreen(IntPtr renderer)
        {
            RendererObject value = Get<RendererObject>(renderer);
            if (value.Page <= 0)
            {
                return false;
            }
            ShowPage(value, value.Page - 1);
            return true;
        }

        /// <summary>
        /// A new location at the start of the current screen, which the caller releases.
        /// </summary>
        public Location GetCurrentLocation(IntPtr renderer)
        {
            RendererObject value = Get<RendererObject>(renderer);
            int spine;
            int offset;
            ScreenStart(value, out spine, out offset);
            return new Location(NewLocation(value.Book, spine, offset));
        }

        public double GetCurrentPagePosition(IntPtr renderer)
        {
            return Get<RendererObject>(renderer).Page;
        }

        private void ShowPage(RendererObject renderer, int page)
        {
            renderer.Page = Math.Max(0, Math.Min(page, renderer.Book.PageCount - 1));
            if (renderer.ReportNavigation != null)
            {
                renderer.ReportNavigation();
            }
            if (renderer.RequestRepaint != null)
            {
                renderer.RequestRepaint(0, 0, (int)Math.Ceiling(renderer.Width), (int)Math.Ceiling(renderer.Height));
            }
        }

        /// <summary>
        /// The spine item and character offset where the renderer's screen starts; the screen
        /// runs for c_charactersPerScreen characters or to the end of the spine item.
        /// </summary>
        private static void ScreenStart(RendererObject renderer, out int spine, out int offset)
        {
            Book book = renderer.Book;
            spine = Array.FindLastIndex(book.PageStarts, start => start <= renderer.Page);
            offset = book.IsPdf ? 0 : (renderer.Page - book.PageStarts[spine]) * c_charactersPerScreen;
        }

        private static int ScreenEnd(RendererObject renderer, int spine, int offset)
        {
            return renderer.Book.IsPdf ? 0 : Math.Min(offset + c_charactersPerScreen, renderer.Book.Spine[spine].Text.Length);
        }

        #endregion

        #region Geometry, highlights and links

        /// <summary>
        /// The location of the character under the point, or zero over blank space.
        /// </summary>
        public IntPtr HitTest(IntPtr renderer, double x, double y)
        {
            RendererObject value = Get<RendererObject>(renderer);
            int spine;
            int offset;
            ScreenStart(value, out spine, out offset);
            int index = CharacterAt(value, x, y);
            if (index < 0 || offset + index >= ScreenEnd(value, spine, offset))
            {
                return IntPtr.Zero;
            }
            return NewLocation(value.Book, spine, offset + index);
        }

        private static int CharacterAt(RendererObject renderer, double x, double y)
        {
            if (renderer.Book.IsPdf || x < 0 || y < 0)
            {
                return -1;
            }
            int column = (int)(x / (renderer.Width / c_columnsPerScreen));
            int line = (int)(y / (renderer.Height / c_linesPerScreen));
            if (column >= c_columnsPerScreen || line >= c_linesPerScreen)
            {
                return -1;
            }
            return line * c_columnsPerScreen + column;
        }

        public int GetRangeRectangleCount(IntPtr renderer, Location start, Location end, bool clipToScreen)
        {
            return GetRangeRectangles(Get<RendererObject>(renderer), GetLocation(start), GetLocation(end), clipToScreen).Count;
        }

        public Rect GetRangeRectangle(IntPtr renderer, Location start, Location end, bool clipToScreen, int index)
        {
            return GetRangeRectangles(Get<RendererObject>(renderer), GetLocation(start), GetLocation(end), clipToScreen)[index];
        }

        /// <summary>
        /// One rectangle per line of the range's text in the screen's grid. Unclipped, the grid goes
        /// on above and below the screen within the same spine item.
        /// </summary>
        private static List<Rect> GetRangeRectangles(RendererObject renderer, LocationObject start, LocationObject end, bool clipToScreen)
        {
            List<Rect> rectangles = new List<Rect>();
            int spine;
            int screenStart;
            ScreenStart(renderer, out spine, out screenStart);
            if (renderer.Book.IsPdf || start.Spine > spine || end.Spine < spine)
            {
                return rectangles;
            }
            int from = start.Spine < spine ? 0 : start.Offset;
            int to = end.Spine > spine ? renderer.Book.Spine[spine].Text.Length : end.Offset;
            if (clipToScreen)
            {
                from = Math.Max(from, screenStart);
                to = Math.Min(to, ScreenEnd(renderer, spine, screenStart));
            }
            double cellWidth = renderer.Width / c_columnsPerScreen;
            double cellHeight = renderer.Height / c_linesPerScreen;
            for (int position = from; position < to; )
            {
                int relative = position - screenStart;
                int line = (int)Math.Floor((double)relative / c_columnsPerScreen);
                int column = relative - line * c_columnsPerScreen;
                int count = Math.Min(to - position, c_columnsPerScreen - column);
                rectangles.Add(new Rect(column * cellWidth, line * cellHeight, count * cellWidth, cellHeight));
                position += count;
            }
            return rectangles;
        }

        /// <summary>
        /// Records a highlight of the range (the blank page draws none); the index returned
        /// removes it again.
        /// </summary>
        public int AddHighlight(IntPtr renderer, int highlightType, Location start, Location end)
        {
            RendererObject value = Get<RendererObject>(renderer);
            GetLocation(start);
            GetLocation(end);
            int index = value.NextHighlight++;
            value.Highlights.Add(index, new HighlightObject { Type = highlightType });
            return index;
        }

        public void RemoveHighlight(IntPtr renderer, int highlightType, int index)
        {
            RendererObject value = Get<RendererObject>(renderer);
            HighlightObject highlight;
            if (value.Highlights.TryGetValue(index, out highlight) && highlight.Type == highlightType)
            {
                value.Highlights.Remove(index);
            }
        }

        /// <summary>
        /// The number of links that show on the current screen.
        /// </summary>
        public int GetNumLinks(IntPtr renderer)
        {
            return ScreenLinks(Get<RendererObject>(renderer)).Count;
        }

        public IntPtr GetLinkStart(IntPtr renderer, int linkIndex)
        {
            RendererObject value = Get<RendererObject>(renderer);
            LinkSpan link = ScreenLinks(value)[linkIndex];
            int spine;
            int offset;
            ScreenStart(value, out spine, out offset);
            return NewLocation(value.Book, spine, link.Start);
        }

        public IntPtr GetLinkEnd(IntPtr renderer, int linkIndex)
        {
            RendererObject value = Get<RendererObject>(renderer);
            LinkSpan link = ScreenLinks(value)[linkIndex];
            int spine;
            int offset;
            ScreenStart(value, out spine, out offset);
            return NewLocation(value.Book, spine, link.End);
        }

        private static List<LinkSpan> ScreenLinks(RendererObject renderer)
        {
            int spine;
            int offset;
            ScreenStart(renderer, out spine, out offset);
            int end = ScreenEnd(renderer, spine, offset);
            return renderer.Book.Spine[spine].Links.Where(l => l.End > offset && l.Start < end).ToList();
        }

        public IntPtr CreateMouseEvent(int type, int button, int modifiers, int x, int y)
        {
            return AddHandle(new MouseEventObject { Type = type, X = x, Y = y });
        }

        /// <summary>
        /// Handles (and frees) a mouse event. A left click (type 3) on a link inside the book goes
        /// to its target; on a link that leaves the book it keeps the link's URL as the last mouse
        /// location info.
        /// </summary>
        public void HandleEvent(IntPtr renderer, IntPtr mouseEvent)
        {
            RendererObject value = Get<RendererObject>(renderer);
            MouseEventObject click = Get<MouseEventObject>(mouseEvent);
            RemoveHandle(mouseEvent);

            LinkObject info = new LinkObject();
            int index = click.Type == 3 ? CharacterAt(value, click.X, click.Y) : -1;
            if (index >= 0)
            {
                int spine;
                int offset;
                ScreenStart(value, out spine, out offset);
                LinkSpan link = ScreenLinks(value).FirstOrDefault(l => offset + index >= l.Start && offset + index < l.End);
                if (link != null && link.Url != null)
                {
                    info.Url = link.Url;
                }
                else if (link != null)
                {
                    int targetSpine = value.Book.Spine.FindIndex(s => s.Href == link.TargetHref);
                    if (targetSpine >= 0)
                    {
                        int targetOffset;
                        if (link.TargetAnchor == null || !value.Book.Spine[targetSpine].Anchors.TryGetValue(link.TargetAnchor, out targetOffset))
                        {
                            targetOffset = 0;
                        }
                        ShowPage(value, PageOf(value.Book, targetSpine, targetOffset));
                    }
                }
            }
            if (value.LastMouseLink != IntPtr.Zero)
            {
                RemoveHandle(value.LastMouseLink);
            }
            value.LastMouseLink = AddHandle(info);
        }

        /// <summary>
        /// The link info of the last mouse event, kept by the renderer; zero before any event.
        /// </summary>
        public IntPtr GetLastMouseLocationInfo(IntPtr renderer)
        {
            return Get<RendererObject>(renderer).LastMouseLink;
        }

        public int GetLinkUrlSize(IntPtr link)
        {
            LinkObject value = Find<LinkObject>(link);
            return value == null ? 0 : value.Url.Length;
        }

        /// <summary>
        /// The URL of a link that leaves the book; empty for any other link or none.
        /// </summary>
        public void GetLinkUrl(IntPtr link, StringBuilder buffer, int capacity)
        {
            LinkObject value = Find<LinkObject>(link);
            Fill(buffer, capacity, value == null ? string.Empty : value.Url);
        }

        #endregion

        #region Display elements

        /// <summary>
        /// The images and the text of the current screen, as the flags ask.
        /// </summary>
        public IntPtr CreateDisplayElementSet(IntPtr renderer, int typeFlags)
        {
            RendererObject value = Get<RendererObject>(renderer);
            DisplayElementSetObject set = new DisplayElementSetObject();
            if (!value.Book.IsPdf)
            {
                int spine;
                int offset;
                ScreenStart(value, out spine, out offset);
                int end = ScreenEnd(value, spine, offset);
                SpineItem item = value.Book.Spine[spine];
                bool lastScreen = end >= item.Text.Length;
                if ((typeFlags & (int)DisplayElementType.IMAGE) != 0)
                {
                    foreach (ImageSpan image in item.Images.Where(i => i.Offset >= offset && (i.Offset < end || lastScreen)))
                    {
                        set.Elements.Add(AddHandle(new DisplayElementObject { Type = (int)DisplayElementType.IMAGE, Url = value.Book.Url + "/" + image.Path }));
                    }
                }
                if ((typeFlags & (int)DisplayElementType.TEXT) != 0 && end > offset)
                {
                    set.Elements.Add(AddHandle(new DisplayElementObject { Type = (int)DisplayElementType.TEXT, Text = item.Text.Substring(offset, end - offset) }));
                }
            }
            return AddHandle(set);
        }

        public int GetNumDisplayElements(IntPtr elementSet)
        {
            return Get<DisplayElementSetObject>(elementSet).Elements.Count;
        }

        public IntPtr GetDisplayElement(IntPtr elementSet, int index)
        {
            return Get<DisplayElementSetObject>(elementSet).Elements[index];
        }

        public int GetDisplayElementType(IntPtr element)
        {
            return Get<DisplayElementObject>(element).Type;
        }

        public int GetDisplayElementUrlSize(IntPtr element)
        {
            return Get<DisplayElementObject>(element).Url.Length;
        }

        public void GetDisplayElementUrl(IntPtr element, StringBuilder buffer, int capacity)
        {
            Fill(buffer, capacity, Get<DisplayElementObject>(element).Url);
        }

        public bool IsElementNotEmpty(IntPtr element)
        {
            DisplayElementObject value = Get<DisplayElementObject>(element);
            return value.Type == (int)DisplayElementType.IMAGE || value.Text.Any(c => !char.IsWhiteSpace(c));
        }

        /// <summary>
        /// Frees the set with its elements.
        /// </summary>
        public void DisposeDisplayElementSet(IntPtr elementSet)
        {
            DisplayElementSetObject set = Get<DisplayElementSetObject>(elementSet);
            foreach (IntPtr element in set.Elements)
            {
                RemoveHandle(element);
            }
            RemoveHandle(elementSet);
        }

        #endregion
    }
}
