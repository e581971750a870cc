using System;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    /// <summary>
    /// The scroll timer wrapper returns a singleton instance of the dispatcher timer used for drag scroll functionality. This
    /// is a static wrapper around the single instance of the timer, but it is not be be accessed directly by system users. 
    /// Access the dispatcher by simply calling a tool method such as Start() or Stop().
    /// 
    /// The reason for creating this wrapper is that one there is only one mouse location at any given time on screen, simultaneous
    /// drag selection and resizing operations are not possible anyway; so rather than launching multiple timer instances it seems
    /// more efficient to use a singleton.
    /// </summary>
    internal static class ScrollTimerWrapper
    {
        // Each timer tick with equal to scroll{whatever} ticks in the view, where 15, 20 or 30 are good starting values
        private const int ScrollMultiplier = 20;

        /// <summary>
        /// The view whose panel is being scrolled; null while the timer is stopped.
        /// </summary>
        private static SheetBaseView _View;
        private static DispatcherTimer _ScrollTimer;

        /// <summary>
        /// Call this method when the application is first launched to give the timer a chance to register its mouse capture handlers
        /// with the SheetItemPanel class. Calling this multiple times will be a no-operation, per only one instance of this class
        /// should ever be created.
        /// </summary>
        public static void Initialize()
        {
            // If timer object is already instantiated ...
            if (_ScrollTimer != null)
            {
                // ... nothing to do for this call
                return;
            }

            // ... otherwise create and initialize the instance
            EventManager.RegisterClassHandler(typeof(SheetItemPanel), Mouse.GotMouseCaptureEvent, new MouseEventHandler(GotMouseCapture), true);
            // Registered with handledEventsToo, so capture changes still start or stop scrolling
            // when another handler has already marked the event handled.
            EventManager.RegisterClassHandler(typeof(SheetItemPanel), Mouse.LostMouseCaptureEvent, new MouseEventHandler(LostMouseCapture), true);

            _ScrollTimer = new DispatcherTimer();
            // At 50 ms a tick fires about 20 times a second, for as long as the mouse is held
            // captured outside the panel.
            _ScrollTimer.Interval = TimeSpan.FromMilliseconds(50);
            _ScrollTimer.Tick += new EventHandler(ScrollTimerTick);
        }

        private static void ScrollTimerTick(object sender, EventArgs e)
        {
            // Scrolling stops when the view is unloaded, unlinked or its panel is hidden, because
            // the panel must not be touched then.
            if (!_View.IsLoaded || !_View.IsMVPLinked || _View.ItemPanel.Visibility != Visibility.Visible)
            {
                Stop();
                return;
            }

            // This scrolling algorithm is based on that used by CommandBarContextmenu.cs, an internal class in the Framework
            // assemblies; several aspects of that code appear to be incomplete or contain bugs, so care needs to be taken if
            // this algorithm is replaced with an alternative solution, to ensure that specific issues do not occur.

            Point posInPanel = MousePosition.GetMousePosition(_View.ItemPanel);

            if (posInPanel.Y < 0)
            {
                // The scroll step grows with the distance outside the panel. For example, 45
                // pixels above it gives Ceiling(45 / 20) = 3 lines per tick.
                _View.ItemPanel.LinesUp((int)Math.Ceiling(-posInPanel.Y / ScrollMultiplier));
            }
            else if (posInPanel.Y > _View.ItemPanel.ActualHeight)
            {
                _View.ItemPanel.LinesDown((int)Math.Ceiling((posInPanel.Y - _View.ItemPanel.ActualHeight) / ScrollMultiplier));
            }

            if (posInPanel.X < 0)
            {
                _View.ItemPanel.LinesLeft((int)Math.Ceiling(-posInPanel.X / ScrollMultiplier));
            }
            else if (posInPanel.X > _View.ItemPanel.ActualWidth)
            {
                _View.ItemPanel.LinesRight((int)Math.Ceiling((posInPanel.X - _View.ItemPanel.ActualWidth) / ScrollMultiplier));
            }

            // Notify the tool that the mouse position has changed; the tool may update the drag operation being performed
            _View.Tool.UpdateScrollPoint();
        }

        private static void LostMouseCapture(object sender, MouseEventArgs e)
        {
            Stop();
        }

        private static void GotMouseCapture(object sender, MouseEventArgs e)
        {
            // Only SheetItemPanel registers this handler, so the cast always succeeds.
            Start(((SheetItemPanel)sender).SheetParent);
        }

        public static void Start(SheetBaseView view)
        {
            // We will only have one timer running at a time, so if already active stop and re-start
            if (_View != null)
            {
                // Stopping first leaves only one view scrolling when capture moves to another
                // panel.
                _View = null;
                _ScrollTimer.Stop();
            }

            _View = view;
            _ScrollTimer.Start();
        }

        public static void Stop()
        {
            _ScrollTimer.Stop();
            _View = null;
        }
    }
}
