using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;


namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// A tool tip monitor watches mouse events on a host to automatically display
    /// a tool tip after the mouse has hovered over a given location for some threshold
    /// </summary>
    public class ToolTipMonitor
    {
        /// <summary>
        /// Creates a new tool tip monitor
        /// </summary>
        public ToolTipMonitor(FrameworkElement host)
        {
            Host = host;
            // The setter installs the tool tip on the host and turns off the built-in service, so
            // the tool tip opens only when this monitor opens it.
            ToolTip = new ToolTip();
            Locations = new List<ToolTipLocation>();
            // The delay is read from the host's ToolTipService once, at construction; later
            // changes do not reach the timer.
            Timer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 0, InitialShowDelay)
            };
            Timer.Tick += TimerTick;
            Host.MouseEnter += HostMouseEnter;
            Host.MouseLeave += HostMouseLeave;
            Host.MouseMove += HostMouseMove;
            Host.MouseDown += HostMouseDown;
            Host.MouseUp += HostMouseUp;
        }

        /// <summary>
        /// Gets the tooltip that will be displayed when hovering over 
        /// a particular location.
        /// </summary>
        public ToolTip ToolTip
        {
            get { return Host.ToolTip as ToolTip; }
            private set
            {
                Host.ToolTip = value;
                ToolTipService.SetIsEnabled(Host, false);
                // With relative placement, the offsets set on a tick are in host coordinates.
                value.Placement = PlacementMode.Relative;
                value.PlacementTarget = Host;
            }
        }

        private readonly FrameworkElement Host;
        private readonly DispatcherTimer Timer;
        // keep track of the last shown location so we do not refresh too aggressively
        // while the mouse moves around within the same location
        private ToolTipLocation LastLocation;

        /// <summary>
        /// Gets the amount of time that the mouse should stay over a location
        /// before the tooltip appears.
        /// </summary>
        public int InitialShowDelay
        {
            get { return ToolTipService.GetInitialShowDelay(Host); } 
        }

        /// <summary>
        /// Gets the list of locations that will be checked
        /// </summary>
        public IList<ToolTipLocation> Locations { get; private set; }

        /// <summary>
        /// Gets whether the mouse button (any button) is currently pressed
        /// </summary>
        public static bool IsMouseButtonPressed
        {
            get
            {
                return Mouse.LeftButton == MouseButtonState.Pressed
                    || Mouse.MiddleButton == MouseButtonState.Pressed
                    || Mouse.RightButton == MouseButtonState.Pressed;
            }
        }

        private void StartMouseHoverTimer()
        {
            // The timer does not start while any button is held, so no tool tip appears during a
            // drag. It is closed either way.
            if (!IsMouseButtonPressed)
                Timer.Start();
            ToolTip.IsOpen = false;
        }

        private void StopMouseHoverTimer()
        {
            Timer.Stop();
            ToolTip.IsOpen = false;
        }

        private void HostMouseEnter(object sender, MouseEventArgs e)
        {
            // Only consider this event if it pertains to the host itself.  If the mouse
            // just entered a descendent child then ignore it here.  We're going to
            // handle mouse move events as well to have the same effect.
            if (!Object.ReferenceEquals(e.Source, Host))
                return;

            StartMouseHoverTimer();
            LastLocation = null;
        }

        private void HostMouseMove(object sender, MouseEventArgs e)
        {
            // Moving within the location already shown keeps the tool tip open without restarting
            // the timer.
            if (LastLocation != null)
            {
                Point point = e.GetPosition(Host);
                if (LastLocation.Bounds.Contains(point))
                    return;
            }

            LastLocation = null;
            StopMouseHoverTimer();

            // Only consider this event if it pertains to the host itself.  If the mouse
            // just moved within a descendent child then ignore it here.  We're going to
            // handle mouse enter events as well to have the same effect.
            // we'll stop the initial timer because it's obviously hovering over a different location
            // now, so we need a fresh tool tip
            if (!Object.ReferenceEquals(e.Source, Host))
                return;

            StartMouseHoverTimer();
        }

        private void HostMouseLeave(object sender, MouseEventArgs e)
        {
            StopMouseHoverTimer();
            LastLocation = null;
        }

        /// <summary>
        /// A press closes any open tool tip and cancels a pending one; the matching release on the
        /// host starts the timer again.
        /// </summary>
        private void HostMouseDown(object sender, MouseButtonEventArgs e)
        {
            StopMouseHoverTimer();
            LastLocation = null;
        }

        private void HostMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Only consider this event if it pertains to the host itself.  This works just as
            // it does for mouse enter and move events.
            if (!Object.ReferenceEquals(e.Source, Host))
                return;

            StartMouseHoverTimer();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            // while the timer is running, ensure that we cancel it if any
            // mouse buttons are pressed because we don't want tool tips to
            // pop up while dragging the mouse
            StopMouseHoverTimer();
            // The tick is a one-shot: the timer stops before the location search, and a later move
            // or release starts it again.
            if (IsMouseButtonPressed)
                return;

            // look up the ToolTipLocation that corresponds to the mouse position, if any
            // and show its message as the tool tip
            Point point = Mouse.GetPosition(Host);
            // The first location in list order that contains the point wins, so overlaps resolve
            // by insertion order.
            foreach (var entry in Locations)
            {
                if (entry.Bounds.Contains(point))
                {
                    // Only refresh if we are at a different location, that way nice
                    // tooltips that have animations won't reset themselves simply
                    // by the mouse moving a little bit.
                    if (!Object.ReferenceEquals(LastLocation, entry))
                    {
                        // The tool tip is offset from the cursor by the click slop, so it does not
                        // sit under the pointer.
                        ToolTip.HorizontalOffset = point.X + PlotConstants.DefaultClickSlop;
                        ToolTip.VerticalOffset = point.Y + PlotConstants.DefaultClickSlop;
                        ToolTip.Content = entry.Message;
                        ToolTip.IsOpen = true;
                        LastLocation = entry;
                    }
                    return;
                }
            }

            // we failed to find a location entry matching the point, so it must
            // be nowhere near a tooltip.. clear last location
            LastLocation = null;
        }
    }
}
