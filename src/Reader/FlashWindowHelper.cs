using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Fennovan.JalsaVel.Reader
{
    /// <summary>
    /// Flashes the application's main window and its taskbar button to draw the user's eye.
    /// </summary>
    public class FlashWindowHelper
    {
        private const uint c_flashAll = 3; // FLASHW_ALL: caption and taskbar button

        private readonly Application m_application;

        public FlashWindowHelper(Application application)
        {
            m_application = application;
        }

        /// <summary>
        /// Does nothing while the application has no main window.
        /// </summary>
        public void FlashApplicationWindow(int count)
        {
            Window mainWindow = m_application.MainWindow;
            if (mainWindow == null)
            {
                return;
            }

            FlashWindowInfo info = new FlashWindowInfo();
            info.cbSize = (uint)Marshal.SizeOf(typeof(FlashWindowInfo));
            info.hwnd = new WindowInteropHelper(mainWindow).Handle;
            info.dwFlags = c_flashAll;
            info.uCount = (uint)count;
            info.dwTimeout = 0;
            FlashWindowEx(ref info);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FlashWindowInfo
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool FlashWindowEx(ref FlashWindowInfo pwfi);
    }
}
