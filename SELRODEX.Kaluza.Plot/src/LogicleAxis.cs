/*
 * Implements an axis whose thumb, on a LogicleAxisLine, can be dragged with the mouse, and turns
 * the drag into TrackThumb routed events. The mouse button, move and capture-loss handlers feed
 * positions into one shared Tracker. Its IsTracking state decides whether events are marked
 * handled, and whether the thumb shows rollover and a resize cursor. StartThumbTracking may only
 * be called while no drag is in progress. StopThumbTracking, CancelThumbTracking or losing mouse
 * capture ends the drag.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SELRODEX.Kaluza.Plot
{
    public class LogicleAxis : ScaledAxis
    {
        public LogicleAxis()
            : this(string.Empty)
        {
            
        }

        public LogicleAxis(string label)
            : base(label)
        {
            // Line must hold a LogicleAxisLine, because the Line property casts with 'as' and
            // returns null for any other line type, which the mouse handlers then dereference.
            Line = new LogicleAxisLine();
            ThumbTracker = new Tracker(new LogicleAxisTrackerHost(this));
        }

        public new LogicleAxisLine Line
        {
            get
            {
                return base.Line as LogicleAxisLine;
            }

            set
            {
                base.Line = value;
            }
        }

        internal Tracker ThumbTracker
        {
            get;
            private set;
        }

        public static readonly RoutedEvent TrackThumbEvent = EventManager.RegisterRoutedEvent("TrackThumb", RoutingStrategy.Bubble, typeof(EventHandler<TrackThumbRoutedEventArgs>), typeof(LogicleAxis));

        /// <summary>
        /// Throws InvalidOperationException if a drag is already in progress. Anchor and Origin
        /// both start at the given point, the handle area covers the whole axis, and IsStarted is
        /// reset. The tracker then begins at the current mouse position, not at anchor.
        /// </summary>
        public void StartThumbTracking(Point anchor, int timestamp)
        {
            if (ThumbTracker.IsTracking)
                throw new InvalidOperationException();

            ThumbTracker.Anchor = anchor;
            ThumbTracker.Origin = anchor;
            ThumbTracker.HandleRectangle = new Rect(0, 0, ActualWidth, ActualHeight);
            ThumbTracker.IsStarted = false;
            var position = Mouse.GetPosition(this);
            ThumbTracker.Begin(position, position, timestamp);
        }

        public void StopThumbTracking()
        {
            ThumbTracker.End();
        }

        public void CancelThumbTracking()
        {
            ThumbTracker.Cancel();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (null == e)
                throw new ArgumentNullException("e");

            var trackingBefore = ThumbTracker.IsTracking;
            var position = e.GetPosition(this);
            ThumbTracker.UpdatePosition(position, position, TrackEventType.TrackingButtonDown, e.Timestamp);
            // Handled if the tracker was tracking before or after the press, so a press that
            // starts or belongs to a drag is claimed here.
            e.Handled = trackingBefore || ThumbTracker.IsTracking;
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (null == e)
                throw new ArgumentNullException("e");

            var trackingBefore = ThumbTracker.IsTracking;
            var position = e.GetPosition(this);
            ThumbTracker.UpdatePosition(position, position, TrackEventType.TrackingButtonUp, e.Timestamp);
            e.Handled = trackingBefore || ThumbTracker.IsTracking;
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // There are three ways for mouse rollover to be detected
            // 1. The thumb is currently being tracked
            // 2. The mouse is currently over the test in the thumb
            // 3. None of the above 

            var rollover = ThumbTracker.IsTracking || Line.IsPointInThumb(e.GetPosition(Line));
            // Rollover stays on for the whole drag even when the pointer leaves the thumb. Top and
            // Bottom axes get the horizontal resize cursor, Left and Right axes the vertical one.
            Line.Rollover = rollover;

            if (!rollover)
                PlotControl.CursorProvider.ClearCursor(this);
            else
            {
                switch (Orientation)
                {
                    case AxisOrientation.Top:
                    case AxisOrientation.Bottom:
                        PlotControl.CursorProvider.SetCursor(this, PlotConstants.SizeEwCursor);
                        break;
                    case AxisOrientation.Left:
                    case AxisOrientation.Right:
                        PlotControl.CursorProvider.SetCursor(this, PlotConstants.SizeNsCursor);
                        break;
                    default:
                        PlotControl.CursorProvider.ClearCursor(this);
                        break;
                }
                
            }

            var position = e.GetPosition(this);
            // The tracker is updated after the rollover check, so rollover reflects the tracking
            // state from before this move.
            ThumbTracker.UpdatePosition(position, position, TrackEventType.Tracking, e.Timestamp);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            Line.Rollover = false;
            Cursor = null;
        }

        internal override void OnHitAxis(MouseButtonEventArgs e)
        {
            if (null == e)
                throw new ArgumentNullException("e");

            // Only an unhandled press on the thumb with rollover enabled is claimed: it is marked
            // handled and a Thumb hit is raised, so the base call sees e as already handled.
            if (!e.Handled && e.ButtonState == MouseButtonState.Pressed &&
                IsRolloverEnabled && Line.IsPointInThumb(e.GetPosition(Line)))
            {
                // Mouse left button is down and mouse is pointing at the thumb
                e.Handled = true;
                OnHitAxis(new HitAxisRoutedEventArgs(e, Orientation, HitAxisLocation.Thumb));
            }

            base.OnHitAxis(e);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            // Losing capture mid-drag aborts the tracker rather than ending it normally.
            ThumbTracker.Abort(e.Timestamp);
        }

        internal void OnTrackThumb(TrackEventType eventType)
        {
            // The tracker position, in this axis's coordinates, is shifted by the Line's
            // Canvas.Left and Canvas.Top before the line converts it to a distance. IsStarted is
            // passed along with the event.
            var position = ThumbTracker.Position;
            position.X += (double)Line.GetValue(System.Windows.Controls.Canvas.LeftProperty);
            position.Y += (double)Line.GetValue(System.Windows.Controls.Canvas.TopProperty);
            var newDistance = Line.CalculateNegativeWidthFromThumbPosition(position);
            OnTrackThumb(new TrackThumbRoutedEventArgs(eventType, newDistance, ThumbTracker.IsStarted));
        }

        public event EventHandler<TrackThumbRoutedEventArgs> TrackThumb
        {
            add { AddHandler(TrackThumbEvent, value); }
            remove { RemoveHandler(TrackThumbEvent, value); }
        }

        protected virtual void OnTrackThumb(TrackThumbRoutedEventArgs e)
        {
            RaiseEvent(e);
        }
    }
}
