using System;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    ///     Implements tracker host to link the control and the logic
    /// </summary>
    internal class LogicleAxisTrackerHost : ITrackerHost
    {
        #region Members

        /// <summary>
        /// The host keeps no tracking state of its own apart from the handle. Tooltip, started
        /// state and mouse capture are all read from or forwarded to this axis.
        /// </summary>
        private LogicleAxis Axis;
        private LogicleThumbHandle TrackingHandle;

        #endregion

        #region Constructor

        public LogicleAxisTrackerHost(LogicleAxis axis)
        {
            // Every member dereferences Axis, so a null axis is rejected here rather than failing
            // later inside a tracking callback.
            if (axis == null)
            {
                throw new ArgumentNullException(nameof(axis));
            }
            Axis = axis;
        }

        #endregion

        #region ITrackerHost Members

        /// <inheritdoc />
        public ToolTip ToolTip => Axis.Line.ToolTip;

        /// <inheritdoc />
        public bool IsStarted => Axis.ThumbTracker.IsStarted;

        /// <inheritdoc />
        public bool IsMouseCaptured => Axis.IsMouseCaptured;

        /// <inheritdoc />
        public bool CaptureMouse()
        {
            return Axis.CaptureMouse();
        }

        /// <inheritdoc />
        public void ReleaseMouseCapture()
        {
            Axis.ReleaseMouseCapture();
        }

        /// <inheritdoc />
        public void OnBeginTracking()
        {
            // Display thumbs tooltip when tracking starts
            Axis.Line.UpdateToolTipContentAndPosition();

            // The tooltip content and position are refreshed just before this, so the tooltip
            // opens showing the current thumb position.
            ToolTip.IsOpen = true;
            OnTrackThumb(TrackEventType.BeginTracking);
        }

        /// <inheritdoc />
        public void OnStartTracking()
        {
            //Create the handle before hand
            TrackingHandle = new LogicleThumbHandle();
            // The handle is assigned before the parent is notified. The parent then gets the same
            // handle instance that AfterStopTracking later passes back.
            BeforeStartTracking();
        }

        /// <inheritdoc />
        public void OnEndTracking()
        {
            // Hide tooltip
            ToolTip.IsOpen = false;

            OnTrackThumb(TrackEventType.EndTracking);

            // The parent is notified with the handle before it is cleared. Reversing these two
            // steps would pass null to AfterStopTracking.
            AfterStopTracking();
            TrackingHandle = null;
        }

        /// <inheritdoc />
        public void OnAbortTracking()
        {
            // After OnEndTracking the handle is already null, so a later abort does not notify the
            // parent a second time. The parent gets at most one AfterStopTracking per start.
            if (TrackingHandle != null)
            {
                AfterStopTracking();
            }

            // Hide tooltip
            ToolTip.IsOpen = false;
            OnTrackThumb(TrackEventType.AbortTracking);

            TrackingHandle = null;
        }

        /// <inheritdoc />
        public void OnTrackPosition(TrackEventType eventType)
        {
            // Sometimes the mouse move event comes up on a non
            // tracking thumb.  Cull these out so that the
            // tracking event is only generated for the tracking thumb
            if (eventType == TrackEventType.Tracking && !IsStarted)
            {
                // Only Tracking events are culled. Begin, end and abort events always pass
                // through, whatever the started state.
                return;
            }
            OnTrackThumb(eventType);
        }

        #endregion

        #region Helper Methods

        // Calls OnTrackThumb event on the axis control
        private void OnTrackThumb(TrackEventType eventType)
        {
            Axis.OnTrackThumb(eventType);
        }

        //When tracking is started
        private void BeforeStartTracking()
        {

            //Notify the parent
            if (Axis.Parent != null)
            {
                Axis.Parent.BeforeStartTracking(TrackingHandle);
            }

        }

        //When tracking is stopped
        private void AfterStopTracking()
        {
            if (Axis.Parent != null)
            {
                Axis.Parent.AfterStopTracking(TrackingHandle);
            }
        }

        #endregion
    }
}
