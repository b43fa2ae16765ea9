/*
 * Thread-safe cancel flag for page-turn uploads. It is set from outside, reset at the start of
 * each upload run and read before the response is awaited, with every access made under a lock on
 * the instance.
 */
namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class SyncUploadWatcher
    {
        private bool m_shouldCancelSyncUpload;

        public bool ShouldCancelSyncUpload
        {
            get
            {
                lock (this)
                    return m_shouldCancelSyncUpload;
            }
        }

        public SyncUploadWatcher()
        {
            m_shouldCancelSyncUpload = false;
        }

        public void ResetShouldCancelSyncUpload()
        {
            lock (this)
                m_shouldCancelSyncUpload = false;
        }

        public void SetShouldCancelSyncUpload()
        {
            lock (this)
                m_shouldCancelSyncUpload = true;
        }
    }
}
