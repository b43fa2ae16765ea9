using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Fennovan.JalsaVel.ViewModels;
using Fennovan.JalsaVel.Pages;

namespace Fennovan.JalsaVel.DocumentDescription
{
    /// <summary>
    /// Manages passing scroll events to a given reader document page instance.
    /// Provides further conditioning on the scroll events, include delays between
    /// page boundary scroll events and pauses after advancing a page (to protect
    /// against rapid scrolling.)  The manager also decides if a given scroll action
    /// should scroll within the current screen or advance to the next or previous
    /// screen.
    /// </summary>    
    public class PageScrollManager
    {
        #region Constants

        /// <summary>
        /// The wait timer blocks page turns while the user is still scrolling into the page edge,
        /// and the pause timer blocks all scrolling just after a page turn.
        /// </summary>
        private const double c_scrollWait = 500.0;  //ms
        private const double c_scrollPause = 250.0; //ms

        #endregion

        #region Fields

        private Timer m_scrollWaitTimer;
        private Timer m_scrollPauseTimer;
        private double m_lastScrollDownOffset;
        /// <summary>
        /// Starting this value at 1 means that the first upward scroll at the top only starts the
        /// wait, and does not turn the page at once.
        /// </summary>
        private double m_lastScrollUpOffset = 1.0;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public PageScrollManager()
        {
            // These are System.Timers timers, so their Elapsed handlers run on thread-pool threads
            // and not on the UI thread.
            m_scrollWaitTimer = new Timer(c_scrollWait);
            m_scrollWaitTimer.Elapsed += OnScrollWaitElapsed;
            m_scrollPauseTimer = new Timer(c_scrollPause);
            m_scrollPauseTimer.Elapsed += OnScrollPauseElapsed;
        }

        #endregion

        #region Methods

        /// <summary>
        ///  Make sure no further scroll behaviors are conducted until a timer expires
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnScrollWaitElapsed(object source, ElapsedEventArgs e)
        {
            // The wait timer only runs once, because it turns itself off when it fires.
            m_scrollWaitTimer.Enabled = false;
        }

        /// <summary>
        /// Allow scroll events for flipping pages once the expiry of the pause timeout occurs
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnScrollPauseElapsed(object source, ElapsedEventArgs e)
        {
            m_scrollPauseTimer.Enabled = false;
        }

        /// <summary>
        /// Scroll the document left or right or flip pages when horizontal scrolling is prohibited
        /// </summary>
        /// <param name="readerViewModel">our reader view model for calling NextScreen/PreviousScreen behaviors</param>
        /// <param name="documentPage">the page containing the scroll viewer control to scroll within</param>
        /// <param name="isScrollLeft">true when a "scroll left" semantic event occurred</param>
        public void ProcessHorizontalScrolling(ReaderViewModel readerViewModel, IDocumentPage documentPage,
                                               bool isScrollLeft)
        {
            // A visible horizontal scroll bar means the content is wider than the view, so left
            // and right move within the page; otherwise they turn the page.
            if (documentPage.ScrollViewerControl.ComputedHorizontalScrollBarVisibility == Visibility.Visible) // The document fits horizontally within the screen so scroll within each page
            {
                if (isScrollLeft)
                {
                    documentPage.ScrollViewerControl.LineLeft();
                }
                else
                {
                    documentPage.ScrollViewerControl.LineRight();
                }
            }
            else // The document does not fit horizontally within the view so we need to page up and page down for these gestures
            {
                if (isScrollLeft)
                {
                    readerViewModel.PreviousScreen.Execute(null);
                }
                else
                {
                    readerViewModel.NextScreen.Execute(null);
                }
            }
        }

        /// <summary>
        /// Scroll the document up and down or advance the document page to the next or previous screen.
        /// </summary>
        /// <param name="readerViewModel">our reader view model for calling NextScreen/PreviousScreen behaviors</param>
        /// <param name="documentPage">document page instance to utilize the scroll viewer control</param>
        /// <param name="e">mouse event details for scroll wheeel scrolls</param>
        public void ProcessMouseWheelScrolling(ReaderViewModel readerViewModel, IDocumentPage documentPage,
                                               MouseWheelEventArgs e)
        {
            ProcessContinuousScrolling(readerViewModel, documentPage, new MouseWheelScrollEventHandler(e));
        }

        /// <summary>
        /// Scroll the document up and down or advance the document page to the next or previous screen.
        /// </summary>
        /// <param name="readerViewModel">our reader view model for calling NextScreen/PreviousScreen behaviors</param>
        /// <param name="documentPage">document page instance to utilize the scroll viewer control</param>
        /// <param name="isScrollDown">
        /// true when the intent of the application was to scroll down.  Required when advancing pages.
        /// </param>
        public void ProcessKeyboardScrolling(ReaderViewModel readerViewModel, IDocumentPage documentPage,
                                             bool isScrollDown)
        {
            ProcessContinuousScrolling(readerViewModel, documentPage, new KeyboardScrollEventHandler(isScrollDown));
        }

        /// <summary>
        /// Scroll the document up and down or advance the document page to the next or previous screen.
        /// </summary>
        /// <param name="readerViewModel">our reader view model for calling NextScreen/PreviousScreen behaviors</param>
        /// <param name="documentPage">document page instance to utilize the scroll viewer control</param>
        /// <param name="isScrollDown">
        /// true when the intent of the application was to scroll down.  Required when advancing pages.
        /// </param>
        public void ProcessScrollButtonPress(ReaderViewModel readerViewModel, IDocumentPage documentPage,
                                             bool isScrollDown)
        {
            ProcessContinuousScrolling(readerViewModel, documentPage, new ScrollButtonScrollEventHandler(isScrollDown));
        }

        /// <summary>
        /// Scroll the document up and down or advance the document page to the next or previous screen.
        /// </summary>
        /// <param name="readerViewModel">our reader view model for calling NextScreen/PreviousScreen behaviors</param>
        /// <param name="documentPage">the page containing the scroll viewer control to scroll within</param>
        /// <param name="eventHandler">
        /// an event handler instance that knows how to scroll the scroll viewer up and down and is
        /// able to mark events as handled when gestures are completed.
        /// </param>
        private void ProcessContinuousScrolling(ReaderViewModel readerViewModel, IDocumentPage documentPage,
                                                ScrollEventHandler eventHandler)
        {
            // The document fits vertically within the screen so scroll within each page
            if (documentPage.ScrollViewerControl.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                // While the post-turn pause runs, input is consumed and ignored, so a fast wheel
                // spin cannot skip several pages.
                if (!m_scrollPauseTimer.Enabled)
                {
                    if (eventHandler.IsScrollDown)
                    {
                        // This is the largest vertical offset; for example an extent of 1200 with
                        // a viewport of 800 gives 400.
                        double maxVerticalOffset = documentPage.ScrollViewerControl.ExtentHeight -
                                               documentPage.ScrollViewerControl.ViewportHeight;

                        // if the current position is at the bottom of the screen
                        if (documentPage.ScrollViewerControl.VerticalOffset >= maxVerticalOffset
                        )
                        {
                            // if the user is scrolling left at the boarder device the left scroll wheel keep the timer going
                            if (documentPage.ScrollViewerControl.VerticalOffset > m_lastScrollDownOffset
                                )
                            {
                                m_scrollWaitTimer.Enabled = true;
                            }
                            else if (!m_scrollWaitTimer.Enabled
                                )
                            {
                                readerViewModel.NextScreen.Execute(null);
                                eventHandler.MarkEventAsHandled();

                                // reset the offset to zero since we went to the next screen.
                                m_lastScrollDownOffset = 0;
                                m_scrollPauseTimer.Enabled = true;
                                return;
                            }
                        }
                        // The offset is recorded before scrolling, so the next event can tell
                        // whether it moved.
                        m_lastScrollDownOffset = documentPage.ScrollViewerControl.VerticalOffset;
                        eventHandler.ScrollDown(documentPage.ScrollViewerControl);
                    }
                    else
                    {
                        if (documentPage.ScrollViewerControl.VerticalOffset <= 0)
                        {
                            // if the user is scrolling left at the boarder device the left scroll wheel keep the timer going
                            if (documentPage.ScrollViewerControl.VerticalOffset < m_lastScrollUpOffset)
                            {
                                m_scrollWaitTimer.Enabled = true;
                            }
                            // if we're not currently blocked
                            else if (!m_scrollWaitTimer.Enabled)
                            {
                                // go to the previous screen.
                                readerViewModel.PreviousScreen.Execute(null);
                                eventHandler.MarkEventAsHandled();

                                // reset the offset to 1 since we went to the previous screen.  We use 1 instead of 0
                                // because it might take a second for the viewer to change it.
                                m_lastScrollUpOffset = 1;
                                m_scrollPauseTimer.Enabled = true;
                                return;
                            }
                        }
                        m_lastScrollUpOffset = documentPage.ScrollViewerControl.VerticalOffset;
                        eventHandler.ScrollUp(documentPage.ScrollViewerControl);
                    }
                }
                else
                {
                    eventHandler.MarkEventAsHandled();
                }
            }
            else
            {
                if (eventHandler.IsScrollDown)
                {
                    readerViewModel.NextScreen.Execute(null);
                }
                else
                {
                    readerViewModel.PreviousScreen.Execute(null);
                }

                // mark the event as handled to stop further scrolling/timer enablement
                eventHandler.MarkEventAsHandled();
            }
        }
        #endregion
    }
    /// <summary>
    /// Base class for scroll event handling details
    /// </summary>
    abstract class ScrollEventHandler
    {
        private readonly bool m_isScrollDown;

        /// <summary>
        /// Return true if the conductor of the scroll action intended to scroll the document Down
        /// </summary>
        public bool IsScrollDown
        {
            get
            {
                return m_isScrollDown;
            }
        }

        /// <summary>
        /// Construct an event handler with the intent on scroll down boolean
        /// </summary>
        /// <param name="isScrollDown">true if the intended movement is "Down", i.e. right or down</param>
        public ScrollEventHandler(bool isScrollDown)
        {
            m_isScrollDown = isScrollDown;
        }
        /// <summary>
        /// The base methods do nothing, so a handler scrolls or marks events only where a subclass
        /// overrides these methods.
        /// </summary>
        public virtual void MarkEventAsHandled()
        {
        }
        public virtual void ScrollUp(ScrollViewer scrollViewer)
        {
        }

        public virtual void ScrollDown(ScrollViewer scrollViewer)
        {
        }
    }

    /// <summary>
    /// Scroll event handler capable of scrolling using a keyboard like device
    /// </summary>
    class KeyboardScrollEventHandler : ScrollEventHandler
    {
        public KeyboardScrollEventHandler(bool isScrollDown)
            : base(isScrollDown)
        {
        }

        public override void ScrollUp(ScrollViewer scrollViewer)
        {
            scrollViewer.LineUp();    
        }

        public override void ScrollDown(ScrollViewer scrollViewer)
        {
            scrollViewer.LineDown();    
        }
    }

    /// <summary>
    /// Scroll event handler capable of scrolling with a scroll wheel and marking the
    /// scroll wheel event handled after the event is conducted.
    /// </summary>
    class MouseWheelScrollEventHandler : ScrollEventHandler
    {
        private readonly MouseWheelEventArgs m_eventArgs;

        public MouseWheelScrollEventHandler(MouseWheelEventArgs e)
            :base(e.Delta < 0)
        {
            m_eventArgs = e;
        }

        public override void MarkEventAsHandled()
        {
            //Indicate the page turn code was accessed so the middle button scroll code doesn't also get called.
            m_eventArgs.Handled = true;
        }
    }

    /// <summary>
    /// Scroll event handler that doesn't scroll within the ScrollViewer, but rather advances
    /// to the Next or Previous screen.
    /// </summary>
    class ScrollButtonScrollEventHandler : ScrollEventHandler
    {
        public ScrollButtonScrollEventHandler(bool isScrollDown)
            :base(isScrollDown)
        {
        }
    }
}
