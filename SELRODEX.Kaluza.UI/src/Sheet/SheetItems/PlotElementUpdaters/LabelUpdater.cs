using System;
using System.Windows;

using SELRODEX.Kaluza.Core;

using SELRODEX.Kaluza.Model;

using SELRODEX.Kaluza.Plot;

using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// An object to update a gate label that is being created or modified via a mouse gesture
    /// </summary>
    internal class LabelUpdater : IPlotElementUpdater
    {
        private PlotInteractionTool Tool;
        /// <summary>
        /// This holds either an overlay marker selection or a gate selection, depending on the
        /// handle type. ModifyGateLabelPositionAction accepts either one.
        /// </summary>
        private ISelection SelectedItem;

        /// <summary>
        /// Constructs a new object to update a gate label
        /// </summary>
        /// <param name="tool">The plot tool that controls the mouse gestures</param>
        /// <param name="handle">The handle on which the mouse gesture was acted against</param>
        public LabelUpdater(PlotInteractionTool tool, PlotElementHandle handle)
        {
            Tool = tool;

            // Labels on marker gates belong to overlay markers, not to gates, so they need a
            // different selection type. Any other handle must be tagged with a Gate.
            if (handle is MarkerGateHandle)
            {
                OverlayMarker overlayMarker = handle.Element.Tag as OverlayMarker;
                SelectedItem = OverlayMarkerSelection.CreateOverlayMarkerSelection(Tool.View.Presenter, overlayMarker);
            }
            else
            {
                Gate gate = handle.Element.Tag as Gate;
                SelectedItem = new GateSelection(Tool.View.Presenter, Tool.View.Presenter.Host.WorklistEntryIndex, gate.DataSetRef.Index, gate.Name);
            }
        }

        /// <summary>
        /// Tracks any mouse gestures that act against the plot element handle that this updater is associated with
        /// </summary>
        /// <param name="e">The events raised by the plot element handle that need to be processed</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            // Moving the handle updates the label offsets on the plot gate. Those offsets are read
            // back into the action below.
            e.Handle.Move(e.TrackingOffset);
            // Precondition: the element is a PlotGate, marker handles included, because its label
            // offsets are read on every event.
            PlotGate plotGate = e.Handle.Element as PlotGate;

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // A label only ever moves and is never created here, so the first step always
                    // passes true.
                    Tool.ExecuteCancellableOperation(new ModifyGateLabelPositionAction(SelectedItem, true, plotGate.LabelOffsetX, plotGate.LabelOffsetY));
                    break;
                case TrackEventType.Tracking:
                    Tool.ExecuteCancellableOperation(new ModifyGateLabelPositionAction(SelectedItem, false, plotGate.LabelOffsetX, plotGate.LabelOffsetY));
                    break;
                case TrackEventType.TrackingButtonUp:
                case TrackEventType.TrackingButtonDown:
                    Tool.ExecuteCancellableOperation(new ModifyGateLabelPositionAction(SelectedItem, false, plotGate.LabelOffsetX, plotGate.LabelOffsetY));
                    e.Layer.StopTrackingElementHandle();
                    break;
                // Place commits the final offsets. Unlike the gate updaters, a label is committed
                // even if it never moved.
                case TrackEventType.EndTracking:
                    Tool.FinishCancellableOperation(new ModifyGateLabelPositionAction(SelectedItem, false, plotGate.LabelOffsetX, plotGate.LabelOffsetY));
                    break;
                case TrackEventType.AbortTracking:
                    Tool.CancelCurrentOperation();
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
