using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// Updates the position of a radar axis on a plot in response to user events.
    /// </summary>
    internal class RadarAxisUpdater : IPlotElementUpdater
    {
        /// <summary>
        /// Plot tracking tool that uses this plot element updater.
        /// </summary>
        private PlotTrackingTool Tool;

        /// <summary>
        /// Selection of sheet item that contains the radar plot.
        /// </summary>
        private SheetItemSelection Selection;

        /// <summary>
        /// Initializes a new instance of the <see cref="RadarAxisUpdater"/> class
        /// based on specified <see cref="PlotTrackingTool"/> and <see cref="SheetItemSelection"/> object.
        /// </summary>
        /// <param name="tool">Plot tracking tool that uses the created plot element updater.</param>
        /// <param name="selection">Selection of sheet item that contains the radar plot that this handle belongs to.</param>
        public RadarAxisUpdater(PlotTrackingTool tool, SheetItemSelection selection)
        {
            Selection = selection;
            Tool = tool;
        }

        /// <summary>
        /// Handles a track event on a plot element.
        /// </summary>
        /// <param name="e">Information about the track event.</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // The first action opens the undoable interaction. Later moves update it, and
                    // the tap finishes it.
                    Tool.ExecuteCancellableOperation(CreateUpdateAction(true, e, false));
                    break;

                case TrackEventType.Tracking:
                    Tool.ExecuteCancellableOperation(CreateUpdateAction(false, e, false));
                    break;

                case TrackEventType.TrackingButtonDown:
                case TrackEventType.TrackingButtonUp:
                    Tool.ExecuteCancellableOperation(CreateUpdateAction(false, e, false));
                    e.Layer.StopTrackingElementHandle();
                    break;

                case TrackEventType.EndTracking:
                    // Only the committed action asks for the angle to be normalised into 0 to 360
                    // degrees. Intermediate moves keep the raw angle so dragging stays continuous.
                    Tool.FinishCancellableOperation(CreateUpdateAction(false, e, true));
                    break;

                case TrackEventType.AbortTracking:
                    Tool.CancelCurrentOperation();
                    break;

                default:

                    // Should never reach here.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Creates an action to update positioning settings of a radar axis.
        /// </summary>
        /// <param name="newInteraction">Indicates whether this action represents a new interaction with the system.</param>
        /// <param name="e">Information about the track event that occurred on the plot.</param>
        /// <param name="normalizeAngle">Indicates whether to normalize angle value between 0 and 360 degrees.</param>
        /// <returns>Action to handle track event.</returns>
        private IAction CreateUpdateAction(bool newInteraction, TrackHandleRoutedEventArgs e, bool normalizeAngle)
        {
            RadarAxisHandle handle = e.Handle as RadarAxisHandle;
            // The handle is moved inside action creation, so every event path, including the tap,
            // applies the tracking offset before the values are read.
            handle.Move(e.TrackingOffset);
            // Index -1 marks the element that moves the whole radar layer. Its action records only
            // the layer offset, not a single axis.
            if (handle.Element.Index == -1)
            {
                return new ModifyRadarAxisPositionAction(Selection, newInteraction, handle.Element.Layer.OffsetX, handle.Element.Layer.OffsetY);
            }

            // The parameter's Tag is cast directly, so an axis element without RadarAxisSettings
            // in it throws here.
            RadarAxisSettings radarAxisSettings = (RadarAxisSettings)handle.Element.Parameter.Tag;
            return new ModifyRadarAxisPositionAction(Selection, newInteraction,
                radarAxisSettings.Measurement.Name, radarAxisSettings.Scale,
                handle.Element.Parameter.Angle, handle.Element.Parameter.Length) { Normalize = normalizeAngle };
        }
    }
}
