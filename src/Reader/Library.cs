/*
 * Wraps a native library handle and turns its content callbacks into library items. When the
 * native side reports that a content record was added or changed, ShowNewContent reads the
 * record's URL and checks that the local file exists. It then adds a book through the
 * LibraryViewModel, tagged with the acquisition type the Fulfiller set for the current run, or
 * Sideload when none is set. The item added last is exposed as LastFulfilledItem.
 */
using Fennovan.JalsaVel.Interop;
using Fennovan.JalsaVel.SyncAndAnalytics;
using Fennovan.JalsaVel.ViewModels;
using System;
using System.IO;
using System.Text;
using Fennovan.JalsaVel.DocumentDescription;

namespace Fennovan.JalsaVel.Reader
{
    public class Library
    {
        /// <summary>
        /// Null when the most recently reported record had no existing local file.
        /// </summary>
        public LibraryItem LastFulfilledItem { get { return m_lastFulfilledLibraryItem; } }

        public Library()
        {
            m_library = NativeCommandExecutor.Instance.CreateLibrary();
            m_libraryLoaded = LibraryLoaded;
            m_contentRecordAdded = ContentRecordAdded;
            m_contentRecordChanged = ContentRecordChanged;
            m_contentRecordRemoved = ContentRecordRemoved;
            m_thumbnailChanged = ThumbnailChanged;
            // The delegates are kept in fields so they stay reachable while the native library can
            // call them.
            NativeCommandExecutor.Instance.SetDelegateForLibrary(m_library, m_libraryLoaded, m_contentRecordAdded,
                                                                    m_contentRecordChanged, m_contentRecordRemoved, m_thumbnailChanged);
        }

        public void SetAcquisitionMethodType(AcquisitionMethodType acquisitionMethodType)
        {
            m_acquisitionMethodType = acquisitionMethodType;
        }

        public void ResetAcquisitionMethodType()
        {
            m_acquisitionMethodType = null;
        }

        private void ShowNewContent(System.IntPtr contentRecord)
        {
            // Cleared first, so a record that fails the checks below leaves no stale item behind.
            m_lastFulfilledLibraryItem = null;
            StringBuilder sb = new StringBuilder(1024);
            // The native call writes the URL into this buffer, with its capacity of 1024
            // characters passed as the size limit.
            NativeCommandExecutor.Instance.GetContentUrl(contentRecord, sb, sb.Capacity);
            Uri uri = new Uri(sb.ToString());
            FileInfo fileInfo = null;

            try
            {
                // An invalid path or a missing file returns here, leaving LastFulfilledItem null.
                fileInfo = new FileInfo(uri.LocalPath);
                if (!fileInfo.Exists)
                {
                    return;
                }
            }
            catch (Exception)
            {              
                return;
            }

            var locator = (ViewModelLocator)App.Instance.FindResource("viewModelLocator");
            // Sideload is the fallback when no acquisition type is set, for example for content
            // reported outside a FulfillFile call.
            m_lastFulfilledLibraryItem = locator.LibraryViewModel.AddNewBook(uri, fileInfo, m_acquisitionMethodType != null ? (AcquisitionMethodType)m_acquisitionMethodType : AcquisitionMethodType.Sideload, true);
        }

        private void LibraryLoaded(System.IntPtr library)
        {
        }

        private void ContentRecordAdded(System.IntPtr contentRecord, System.IntPtr library)
        {
            ShowNewContent(contentRecord);
        }

        private void ContentRecordChanged(System.IntPtr contentRecord, System.IntPtr library)
        {
            // A changed record is handled exactly like a new one.
            ShowNewContent(contentRecord);
        }

        private void ContentRecordRemoved(System.IntPtr contentRecord, System.IntPtr library)
        {
        }

        private void ThumbnailChanged(System.IntPtr contentRecord, System.IntPtr library)
        {
        }

        private NativeCommandExecutor.LibraryLoaded m_libraryLoaded;
        private NativeCommandExecutor.ContentRecordAdded m_contentRecordAdded;
        private NativeCommandExecutor.ContentRecordChanged m_contentRecordChanged;
        private NativeCommandExecutor.ContentRecordRemoved m_contentRecordRemoved;
        private NativeCommandExecutor.ThumbnailChanged m_thumbnailChanged;
        private readonly System.IntPtr m_library;
        private LibraryItem m_lastFulfilledLibraryItem;
        private AcquisitionMethodType? m_acquisitionMethodType;
    }
}
