using System;
using System.Windows;

namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    /// <summary>
    /// Snapshot of an analytics event and the main window's size, taken where the event is raised,
    /// so worker threads never touch the window. The window is read on the UI thread; without an
    /// application or a main window the size is 0.
    /// </summary>
    public class AnalyticsDataContainer
    {
        private readonly AnalyticsEvent m_analyticsEvent;
        private readonly double m_mainWindowActualHeight;
        private readonly double m_mainWindowActualWidth;

        /// <summary>
        /// Null when the container only asks for an upload pass or carries the window size.
        /// </summary>
        public AnalyticsEvent AnalyticsEvent
        {
            get { return m_analyticsEvent; }
        }

        public double MainWindowActualHeight
        {
            get { return m_mainWindowActualHeight; }
        }

        public double MainWindowActualWidth
        {
            get { return m_mainWindowActualWidth; }
        }

        public AnalyticsDataContainer() : this((AnalyticsEvent)null)
        {
        }

        public AnalyticsDataContainer(AnalyticsEvent analyticsEvent)
        {
            m_analyticsEvent = analyticsEvent;

            Application application = Application.Current;
            if (application == null)
                return;

            double height = 0;
            double width = 0;
            Action readMainWindowSize = () =>
            {
                Window mainWindow = application.MainWindow;
                if (mainWindow != null)
                {
                    height = mainWindow.ActualHeight;
                    width = mainWindow.ActualWidth;
                }
            };

            if (application.Dispatcher.CheckAccess())
                readMainWindowSize();
            else
                application.Dispatcher.Invoke(readMainWindowSize);

            m_mainWindowActualHeight = height;
            m_mainWindowActualWidth = width;
        }

        /// <summary>
        /// Copies the snapshot. The event is shared: events do not change once built.
        /// </summary>
        public AnalyticsDataContainer(AnalyticsDataContainer source)
        {
            m_analyticsEvent = source.AnalyticsEvent;
            m_mainWindowActualHeight = source.MainWindowActualHeight;
            m_mainWindowActualWidth = source.MainWindowActualWidth;
        }
    }
}
