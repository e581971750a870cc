using System;
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// The PlotLayerTrackerHost class is an implementation of the ITrackerHost
    /// interface. An instance of this class is constructed when required to host
    /// a tracker for a PlotLayer instance.
    /// </summary>
    internal class PlotLayerTrackerHost : ITrackerHost
    {
        private PlotLayer Layer; // Layer reference

        /// <summary>
        /// Constructs an instance with the given PlotLayer.
        /// </summary>
        /// <param name="layer">Required PlotLayer instance</param>
        public PlotLayerTrackerHost(PlotLayer layer)
        {
            if (layer == null)
            {
                throw new ArgumentNullException("layer");
            }
            Layer = layer;
        }

        /// <summary>
        /// Get or set tracking handle for underlying plot layer.
        /// </summary>
        public PlotElementHandle TrackingHandle
        {
            get { return Layer.TrackingHandle; }
            set { Layer.TrackingHandle = value; }
        }
        /// <summary>
        /// Get IsStarted flag of underlying plot layer tracker.
        /// </summary>
        public bool IsStarted
        {
            get { return Layer.Tracker.IsStarted; }
        }
        /// <summary>
        /// Get IsMouseCaptured flag of underlying plot layer.
        /// </summary>
        public bool IsMouseCaptured
        {
            get { return Layer.IsMouseCaptured; }
        }
        /// <summary>
        /// Capture mouse on the underlying plot layer.
        /// </summary>
        public bool CaptureMouse()
        {
            return Layer.CaptureMouse();
        }
        /// <summary>
        /// Release mouse capture.
        /// </summary>
        public void ReleaseMouseCapture()
        {
            Layer.ReleaseMouseCapture();
        }
        /// <summary>
        /// Dispatch a BeginTracking event to plot layer.
        /// </summary>
        public void OnBeginTracking()
        {
            OnTrackHandle(TrackEventType.BeginTracking);
        }
        /// <summary>
        /// Handle the start of tracking by hilighting handle and notifying the parent plot.
        /// </summary>
        public void OnStartTracking()
        {
            // Label handles are never flagged as tracking, but the parent plot is still notified.
            if (TrackingHandle.HandleType != PlotElementHandleType.Label)
            {
                TrackingHandle.Element.IsTracking = true;
            }
            // The parent is notified after the element is flagged, with the handle still set.
            BeforeStartTracking();
        }
        /// <summary>
        /// Handle the end of tracking by de-hilighting handle and notifying registered listeners.
        /// </summary>
        public void OnEndTracking()
        {
            OnTrackHandle(TrackEventType.EndTracking);
            TrackingHandle.Element.IsTracking = false;
            // The parent must see the handle before it is cleared on the next line.
            AfterStopTracking();
            TrackingHandle = null;
        }
        /// <summary>
        /// Terminate current tracking by de-highlighting handle and notifying
        /// registered listeners. 
        /// </summary>
        public void OnAbortTracking()
        {
            // The guard makes repeated or late aborts harmless once the handle has been cleared.
            if (TrackingHandle != null)
            {
                // The parent is told before listeners here, which is the reverse of the order used
                // in OnEndTracking.
                AfterStopTracking();
                OnTrackHandle(TrackEventType.AbortTracking);
                TrackingHandle.Element.IsTracking = false;
                // Clearing the handle lets a later abort or end see that no tracking is in
                // progress.
                TrackingHandle = null;
            }
        }
        /// <summary>
        /// Handle tracking of point by notifying registered listeners.
        /// Avoid notifying registered listeners after typically asynchronous
        /// abort of tracking by only passing tracking events on if tracker
        /// is still started.
        /// </summary>
        /// <param name="eventType">Tracking event type to be processed</param>

        public void OnTrackPosition(TrackEventType eventType)
        {
            // Only Tracking events are dropped once the tracker has stopped; begin, end and abort
            // events always pass through.
            if (eventType != TrackEventType.Tracking || IsStarted)
            {
                OnTrackHandle(eventType);
            }
        }
        /// <summary>
        /// Handle new start tracking event by dispatching to parent plot.
        /// </summary>
        private void BeforeStartTracking()
        {
            // A layer with no parent plot skips the notification silently.
            if (Layer.Parent != null)
            {
                Layer.Parent.BeforeStartTracking(TrackingHandle);
            }
        }
        /// <summary>
        /// Handle new after stop tracking event by dispatching to parent plot.
        /// </summary>
        private void AfterStopTracking()
        {
            if (Layer.Parent != null)
            {
                Layer.Parent.AfterStopTracking(TrackingHandle);
            }
        }
        /// <summary>
        /// Invoke tracking method on tracking handle.
        /// </summary>
        /// <param name="eventType">Track event type</param>
        private void OnTrackHandle(TrackEventType eventType)
        {
            Layer.OnTrackHandle(eventType);
        }
    }
}
