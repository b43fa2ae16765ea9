// Stand-in for the native reading engine (document loading and rendering, locations, text and
// search, links, DRM licences and permissions, device activation, fulfilment, loan return), which
// can't be had here. Declarations only for now.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.Interop
{
    /// <summary>
    /// The program's single gateway to the reading engine.
    /// </summary>
    public class NativeCommandExecutor
    {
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

        private static readonly NativeCommandExecutor s_instance = new NativeCommandExecutor();

        public static NativeCommandExecutor Instance
        {
            get { return s_instance; }
        }

        public IntPtr CreateActivator()
        {
            throw new NotImplementedException();
        }

        public void SetDelegateForActivator(IntPtr activator, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress, ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            throw new NotImplementedException();
        }

        public void UpdateActivationCache(IntPtr activator)
        {
            throw new NotImplementedException();
        }

        public int GetNumberOfActivations(IntPtr activator)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetActivationAt(IntPtr activator, int index)
        {
            throw new NotImplementedException();
        }

        public void Deactivate(IntPtr activator)
        {
            throw new NotImplementedException();
        }

        public void ActivateJoinedAccounts(IntPtr activator)
        {
            throw new NotImplementedException();
        }

        public void ActivateForAuthority(IntPtr activator, string authority, string account, string password)
        {
            throw new NotImplementedException();
        }

        public void GetUserId(IntPtr activation, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public int GetActivationUsernameSize(IntPtr activation)
        {
            throw new NotImplementedException();
        }

        public void GetActivationUsername(IntPtr activation, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public int GetActivationAuthoritySize(IntPtr activation)
        {
            throw new NotImplementedException();
        }

        public void GetActivationAuthority(IntPtr activation, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public IntPtr CreateFulfiller()
        {
            throw new NotImplementedException();
        }

        public void SetDelegateForFulfiller(IntPtr fulfiller, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress, ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            throw new NotImplementedException();
        }

        public void FulfillForUser(IntPtr fulfiller, string userId, byte[] acsm, int length)
        {
            throw new NotImplementedException();
        }

        public IntPtr CreateLoanReturner()
        {
            throw new NotImplementedException();
        }

        public void SetDelegateForLoanReturner(IntPtr returner, WorkflowsDone workflowsDone, ReportWorkflowProgress reportWorkflowProgress, ReportWorkflowError reportWorkflowError, RequestPassHash requestPassHash, ReportFollowUpURL reportFollowUpUrl)
        {
            throw new NotImplementedException();
        }

        public void ReturnLoan(IntPtr returner, string loanId)
        {
            throw new NotImplementedException();
        }

        public void DisposeLoanReturner(IntPtr returner)
        {
            throw new NotImplementedException();
        }

        public IntPtr CreateLibrary()
        {
            throw new NotImplementedException();
        }

        public void SetDelegateForLibrary(IntPtr library, LibraryLoaded libraryLoaded, ContentRecordAdded contentRecordAdded, ContentRecordChanged contentRecordChanged, ContentRecordRemoved contentRecordRemoved, ThumbnailChanged thumbnailChanged)
        {
            throw new NotImplementedException();
        }

        public void GetContentUrl(IntPtr contentRecord, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public IntPtr OpenDocument(string url, string mimeType)
        {
            throw new NotImplementedException();
        }

        public int GetDocumentErrorSize(IntPtr document)
        {
            throw new NotImplementedException();
        }

        public void GetDocumentError(IntPtr document, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public void SetDocumentPassword(IntPtr document, string password)
        {
            throw new NotImplementedException();
        }

        public void SetDocumentPassHash(IntPtr document, string username, string password)
        {
            throw new NotImplementedException();
        }

        public void DisposeDocument(IntPtr document)
        {
            throw new NotImplementedException();
        }

        public int GetMetadataSize(IntPtr document, string name)
        {
            throw new NotImplementedException();
        }

        public void GetMetadata(IntPtr document, string name, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public double GetPageCount(IntPtr document)
        {
            throw new NotImplementedException();
        }

        public bool IsSpineRightToLeft(IntPtr document)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetTocRoot(IntPtr document)
        {
            throw new NotImplementedException();
        }

        public int GetTocChildCount(IntPtr tocItem)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetTocChild(IntPtr tocItem, int index)
        {
            throw new NotImplementedException();
        }

        public int GetTocItemTitleSize(IntPtr tocItem)
        {
            throw new NotImplementedException();
        }

        public void GetTocItemTitle(IntPtr tocItem, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetTocItemLocation(IntPtr tocItem)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetBeginningLocation(IntPtr document)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetEndLocation(IntPtr document)
        {
            throw new NotImplementedException();
        }

        public Location GetLocationFromBookmark(IntPtr document, string bookmark)
        {
            throw new NotImplementedException();
        }

        public void AddRefLocation(Location location)
        {
            throw new NotImplementedException();
        }

        public void ReleaseLocation(Location location)
        {
            throw new NotImplementedException();
        }

        public void GetBookmarkLocation(IntPtr location, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public int GetCfiLocationSize(IntPtr location)
        {
            throw new NotImplementedException();
        }

        public void GetCfiLocation(IntPtr location, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public int CompareLocations(Location first, Location second)
        {
            throw new NotImplementedException();
        }

        public int GetPagePositionFromLocation(Location location)
        {
            throw new NotImplementedException();
        }

        public int GetTextSize(IntPtr document, Location start, Location end)
        {
            throw new NotImplementedException();
        }

        public void GetText(IntPtr document, Location start, Location end, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public bool FindText(IntPtr document, Location start, Location end, string text, out IntPtr matchStart, out IntPtr matchEnd)
        {
            throw new NotImplementedException();
        }

        public IntPtr CreateContentIterator(IntPtr document, Location location)
        {
            throw new NotImplementedException();
        }

        public void MoveIteratorToNext(ContentIterator iterator)
        {
            throw new NotImplementedException();
        }

        public void MoveIteratorToPrevious(ContentIterator iterator)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetLocationOnIterator(ContentIterator iterator)
        {
            throw new NotImplementedException();
        }

        public void ReleaseContentIterator(IntPtr iterator)
        {
            throw new NotImplementedException();
        }

        public IntPtr CreateRenderer(IntPtr document, RequestRepaint requestRepaint, ReportNavigation reportNavigation)
        {
            throw new NotImplementedException();
        }

        public void DisposeRenderer(IntPtr renderer)
        {
            throw new NotImplementedException();
        }

        public void SetViewport(IntPtr renderer, double width, double height)
        {
            throw new NotImplementedException();
        }

        public void SetScale(IntPtr renderer, double scale)
        {
            throw new NotImplementedException();
        }

        public void SetMargins(IntPtr renderer, double top, double right, double bottom, double left)
        {
            throw new NotImplementedException();
        }

        public void ShowPageNumbers(IntPtr renderer, bool show)
        {
            throw new NotImplementedException();
        }

        public double GetDefaultFontSize(IntPtr renderer)
        {
            throw new NotImplementedException();
        }

        public void SetDefaultFontSize(IntPtr renderer, double fontSize)
        {
            throw new NotImplementedException();
        }

        public Rect GetNaturalSize(IntPtr renderer)
        {
            throw new NotImplementedException();
        }

        public void RenderSurface(IntPtr renderer, int x, int y, int width, int height, int stride, SurfaceCheckout surfaceCheckout, SurfaceCheckin surfaceCheckin)
        {
            throw new NotImplementedException();
        }

        public void NavigateToPagePosition(IntPtr document, IntPtr renderer, double pagePosition)
        {
            throw new NotImplementedException();
        }

        public void NavigateToLocation(IntPtr renderer, Location location)
        {
            throw new NotImplementedException();
        }

        public bool NextScreen(IntPtr renderer)
        {
            throw new NotImplementedException();
        }

        public bool PreviousScreen(IntPtr renderer)
        {
            throw new NotImplementedException();
        }

        public Location GetCurrentLocation(IntPtr renderer)
        {
            throw new NotImplementedException();
        }

        public double GetCurrentPagePosition(IntPtr renderer)
        {
            throw new NotImplementedException();
        }

        public IntPtr HitTest(IntPtr renderer, double x, double y)
        {
            throw new NotImplementedException();
        }

        public int GetRangeRectangleCount(IntPtr renderer, Location start, Location end)
        {
            throw new NotImplementedException();
        }

        public Rect GetRangeRectangle(IntPtr renderer, Location start, Location end, int index)
        {
            throw new NotImplementedException();
        }

        public int AddHighlight(IntPtr renderer, int highlightType, Location start, Location end)
        {
            throw new NotImplementedException();
        }

        public void RemoveHighlight(IntPtr renderer, int highlightType, int index)
        {
            throw new NotImplementedException();
        }

        public int GetNumLinks(IntPtr renderer)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetLinkStart(IntPtr renderer, int linkIndex)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetLinkEnd(IntPtr renderer, int linkIndex)
        {
            throw new NotImplementedException();
        }

        public IntPtr CreateMouseEvent(int type, int button, int modifiers, int x, int y)
        {
            throw new NotImplementedException();
        }

        public void HandleEvent(IntPtr renderer, IntPtr mouseEvent)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetLastMouseLocationInfo(IntPtr renderer)
        {
            throw new NotImplementedException();
        }

        public int GetLinkUrlSize(IntPtr link)
        {
            throw new NotImplementedException();
        }

        public void GetLinkUrl(IntPtr link, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public int GetDocUrlSize(IntPtr document)
        {
            throw new NotImplementedException();
        }

        public void GetDocUrl(IntPtr document, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public IntPtr CreateDisplayElementSet(IntPtr renderer, int typeFlags)
        {
            throw new NotImplementedException();
        }

        public int GetNumDisplayElements(IntPtr elementSet)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetDisplayElement(IntPtr elementSet, int index)
        {
            throw new NotImplementedException();
        }

        public int GetDisplayElementType(IntPtr element)
        {
            throw new NotImplementedException();
        }

        public int GetDisplayElementUrlSize(IntPtr element)
        {
            throw new NotImplementedException();
        }

        public void GetDisplayElementUrl(IntPtr element, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public bool IsElementNotEmpty(IntPtr element)
        {
            throw new NotImplementedException();
        }

        public void DisposeDisplayElementSet(IntPtr elementSet)
        {
            throw new NotImplementedException();
        }

        public byte[] GetStreamData(IntPtr document, string relativeUrl)
        {
            throw new NotImplementedException();
        }

        public void UpdateLicenseCache(IntPtr document)
        {
            throw new NotImplementedException();
        }

        public int GetNumLicenses(IntPtr document)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetLicenseAtIndex(IntPtr document, int index)
        {
            throw new NotImplementedException();
        }

        public int GetLicenseResourceIdSize(IntPtr license)
        {
            throw new NotImplementedException();
        }

        public void GetLicenseResourceId(IntPtr license, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public void UpdatePermissionCache(IntPtr license, PermissionType permissionType)
        {
            throw new NotImplementedException();
        }

        public uint GetNumberOfPermissions(IntPtr license, PermissionType permissionType)
        {
            throw new NotImplementedException();
        }

        public IntPtr GetPermissionAtIndex(IntPtr license, PermissionType permissionType, uint index)
        {
            throw new NotImplementedException();
        }

        public bool GetPermissionConsumable(IntPtr permission)
        {
            throw new NotImplementedException();
        }

        public ulong GetPermissionExpiration(IntPtr permission)
        {
            throw new NotImplementedException();
        }

        public void GetPermissionDeviceId(IntPtr permission, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public int GetPermissionCurrentCount(IntPtr license, PermissionType permissionType)
        {
            throw new NotImplementedException();
        }

        public void ConsumePermission(IntPtr license, PermissionType permissionType)
        {
            throw new NotImplementedException();
        }

        public void GetPermissionLoanId(IntPtr permission, StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public void ReleasePermission(IntPtr permission)
        {
            throw new NotImplementedException();
        }

        public void ExecuteNativeTask(Func<object, object> task, object parameter, Action<object> callback)
        {
            throw new NotImplementedException();
        }

        public void FireTimer()
        {
            throw new NotImplementedException();
        }

        public int GetUserAgentSize()
        {
            throw new NotImplementedException();
        }

        public void GetUserAgent(StringBuilder buffer, int capacity)
        {
            throw new NotImplementedException();
        }

        public void SetUserAgent(string userAgent, int length)
        {
            throw new NotImplementedException();
        }
    }
}
