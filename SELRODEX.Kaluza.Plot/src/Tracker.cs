using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;


namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Helper class to manage track events when the mouse is captured.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The tracker uses a concept called delayed tracking to differentiate between
    /// motion, clicking and dragging.  In effect, tracking does not actually
    /// start until <see cref="ITrackerHost.CaptureMouse" /> is called and
    /// either of the following occur:
    /// <list type="bullet">
    /// <item>The mouse is significantly displaced from its original anchor position</item>
    /// <item>A timer expires</item>
    /// </list>
    /// </para>
    /// <para>
    /// About delayed tracking.  Why would we use this?
    /// Usually the reason for doing this is to delay the capturing of the mouse
    /// cursor in case the user's action is not a drag, but is instead a click
    /// or stable hover operation in which we certainly do not want to capture
    /// the mouse.
    /// </para>
    /// <para>
    /// One key design decision for this helper to have been written this way is
    /// to minimize the amount of data that needs to be saved for the tracker to
    /// work.  Delayed tracking would have been much more complicated if we had
    /// chosen to save state about all mouse events while the mouse is not captured.
    /// For now, it's only important to track the Anchor position (i.e.
    /// <see cref="Anchor"/>) until the tracking operation begins.
    /// </para>
    /// <para>
    /// In addition, if a click gesture is denoted by the first <see cref="ITrackerHost.OnTrackPosition"/>
    /// call being accompanied by an up event then we just won't bother to
    /// raise it.  The assumption here is that TrackPosition should inspect the event
    /// to look for click events.
    /// </para><para>
    /// Of course, since this is a two step process...  There are some additional
    /// gotchas to be aware of:
    /// <list type="bullet">
    /// <item>
    /// Do not use <see cref="ITrackerHost.CaptureMouse"/> to capture the mouse!  Instead, call
    /// <see cref="Begin"/>, which captures it.
    /// </item>
    /// </list>
    /// </para>
    /// </remarks>
    public class Tracker
    {
        #region Constructor

        /// <summary>
        /// Initialize a new Tracker instance.
        /// </summary>
        /// <param name="host">The hosting element associated with the tracker.</param>
        public Tracker(ITrackerHost host)
        {
            if (host == null)
                throw new ArgumentNullException("host");
            Host = host;
            Timer = new DispatcherTimer();
            // Holding the mouse still for 250 ms after capture starts tracking even with no
            // movement.
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            Timer.Tick += Timer_Tick;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the host associated with the tracker.
        /// </summary>
        public ITrackerHost Host { get; private set; }

        /// <summary>
        /// Gets whether the tracker is tracking.
        /// </summary>
        public bool IsTracking
        {
            get
            {
                Debug.Assert(Host != null);
                return Host.IsMouseCaptured;
            }
        }

        /// <summary>
        /// Gets or sets the original mouse position when tracking begins.
        /// </summary>
        /// <remarks>
        /// The anchor is the position at which the mouse button was pressed and
        /// marks the beginning of the tracking operation.
        /// </remarks>
        public Point Anchor { get;set; }

        /// <summary>
        /// Gets or sets the original position of the object being manipulated when
        /// the track begins.
        /// </summary>
        /// <remarks>
        /// The origin is the value of the expression that is being tracked at
        /// the time that the tracking operation begins.
        /// </remarks>
        public Point Origin { get; set; }

        /// <summary>
        /// Gets the last position reported.
        /// </summary>
        public Point Position
        {
            get { return _Position; }
        }

        private Point _Position;

        /// <summary>
        /// Gets the timestamp associated with the last position recorded by the mouse.
        /// </summary>
        public int Timestamp
        {
            get { return _Timestamp; }
        }

        private int _Timestamp;

        /// <summary>
        /// Gets or sets the rectangle that can be used for screen position capture.
        /// </summary>
        public Rect HandleRectangle { get; set; }

        /// <summary>
        /// Gets or sets whether tracking has actually started.
        /// </summary>
        /// <remarks>
        /// Setting this property to true raises <see cref="ITrackerHost.OnStartTracking"/>.
        /// </remarks>
        public bool IsStarted
        {
            get { return _IsStarted; }
            set
            {
                if (IsStarted != value)
                {
                    // Set before the callback is raised, so OnStartTracking already sees IsStarted
                    // as true. Clearing the flag raises nothing.
                    _IsStarted = value;
                    if (IsStarted)
                    {
                        Debug.Assert(Host != null);
                        Host.OnStartTracking();
                    }
                }
            }
        }

        private bool _IsStarted;

        /// <summary>
        /// Gets the dispatcher timer used to delay tracking.
        /// </summary>
        public DispatcherTimer Timer
        {
            get;
            private set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Prepares for mouse capture and initializes tracking.
        /// </summary>
        public void Begin(Point logicalPosition, Point displayPosition, int timestamp)
        {
            // validate
            if (IsTracking)
                throw new InvalidOperationException();

            // initialize the tracker's position to the original position so we
            // don't fire an initial position changed event
            UpdatePosition(Origin, Anchor, timestamp);

            // start the delay timer
            StartTimer();

            // prepare
            Host.OnBeginTracking();

            // capture the mouse
            Host.CaptureMouse();

            // update position
            // in this step we will also detect whether the mouse has moved
            // and begin a real tracking operation if it needs to.
            UpdatePosition(logicalPosition, displayPosition, timestamp);
        }

        /// <summary>
        /// Updates the mouse position during tracking.
        /// </summary>
        /// <param name="logicalPosition">The point in logical space.</param>
        /// <param name="displayPosition">The point in display space.</param>
        /// <param name="eventType">The event type associated with the track position update.</param>
        /// <param name="timestamp">The timestamp associated with the mouse input.</param>
        public void UpdatePosition(Point logicalPosition, Point displayPosition, TrackEventType eventType, int timestamp)
        {
            // While tracking, any event that is not a plain Tracking event is forwarded even with
            // no movement, so press and release are not lost. Before capture, updates only record
            // the position.
            if (Position != logicalPosition
                    // every time there is a timestamp change, assume
                    // either a mouse movement event or a click event.
                    // this is important because otherwise we may miss mouse
                    // events as we ignore the track events while track is
                    // not active.
                    // though this may cause extra lag in the first press on a button
                    // before the drag kicks in.. bummer :(
                    || (IsTracking && eventType != TrackEventType.Tracking))
            {
                UpdatePosition(logicalPosition, displayPosition, timestamp);

                if (IsTracking)
                    Host.OnTrackPosition(eventType);
            }
        }

        /// <summary>
        /// Ends tracking successfully with whatever result has been calculated.
        /// </summary>
        public void End()
        {
            if (IsTracking)
            {
                // stop the timer
                StopTimer();

                // raise track end
                Host.OnEndTracking();

                // Reset
                IsStarted = false;

                // release the mouse
                Host.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Cancels tracking and restores the original state.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Releasing the mouse causes an event to be raised asynchronously.
        /// </para>
        /// </remarks>
        public void Cancel()
        {
            if (IsTracking)
                Host.ReleaseMouseCapture();
        }

        /// <summary>
        /// Aborts the current tracking operation if any and cancels the timer
        /// (does not restore the original state if the operation has changed).
        /// </summary>
        public void Abort(int timestamp)
        {
            // Does nothing unless tracking has started or the delay timer is still pending. It
            // does not release mouse capture.
            if (IsStarted || Timer.IsEnabled)
            {
                StopTimer();

                // Position is reset to Origin; with no capture, the threshold test does not run.
                UpdatePosition(Origin, Anchor, timestamp);

                Host.OnAbortTracking();

                IsStarted = false;
            }
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        public void StartTimer()
        {
            // Calling this twice without stopping throws, which also stops a second Begin while a
            // delay is pending.
            if (Timer.IsEnabled)
                throw new InvalidOperationException();
            Timer.Start();
        }

        /// <summary>
        /// Stops the timer.
        /// </summary>
        public void StopTimer()
        {
            Timer.Stop();
        }

        /// <summary>
        /// Calculates the threshold movement required to actually consider a tracking operation.
        /// </summary>
        /// <remarks>
        /// The behavior of this function matches that of the DragStarting feature of WPF.
        /// </remarks>
        public bool ExceededMinimumTrackingThreshold(Point displayPosition)
        {
            // Displacement is measured in display space from Anchor; reaching either axis
            // threshold counts, not the diagonal distance.
            return Math.Abs(displayPosition.X - Anchor.X) >= SystemParameters.MinimumHorizontalDragDistance
                || Math.Abs(displayPosition.Y - Anchor.Y) >= SystemParameters.MinimumVerticalDragDistance;
        }

        #endregion

        #region Helpers

        private void UpdatePosition(Point logicalPosition, Point displayPosition, int timestamp)
        {
            // An unchanged logical position leaves both the position and the timestamp as they
            // were.
            if (Position != logicalPosition)
            {
                _Position = logicalPosition;
                _Timestamp = timestamp;

                // Only between capture and start is the drag threshold checked; once started, the
                // timer is stopped so the tick cannot start the track again.
                if (IsTracking && !IsStarted)
                {
                    // If we haven't started tracking then we should check whether
                    // the mouse has moved sufficiently to begin the track.
                    if (ExceededMinimumTrackingThreshold(displayPosition))
                    {
                        StopTimer();
                        IsStarted = true;
                    }
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // The tick fires once; if capture was lost in the meantime, tracking does not start.
            StopTimer();
            if (IsTracking)
                IsStarted = true;
        }

        #endregion
    }
}
