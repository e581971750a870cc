using System;
using System.Windows;

using SELRODEX.Kaluza.Core;

using SELRODEX.Kaluza.Model;

using SELRODEX.Kaluza.Plot;

using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// An object to update a marker gate that is being created or modified via a mouse gesture
    /// </summary>
    internal class MarkerGateUpdater : IPlotElementUpdater
    {
        private PlotInteractionTool Tool;
        /// <summary>
        /// True when the gesture creates a new marker. A click without dragging then cancels the
        /// creation.
        /// </summary>
        private bool DefiningNewItem;
        private OverlayMarkerSelection SelectedMarker;

        /// <summary>
        /// Constructs a new object to update a marker gate
        /// </summary>
        /// <param name="tool">The plot tool that controls the mouse gestures</param>
        /// <param name="handle">The handle on which the mouse gesture was acted against</param>
        /// <param name="definingNewMarker">
        /// A value indicating whether the gesture represents a request to create a new gate
        /// </param> 
        public MarkerGateUpdater(PlotInteractionTool tool, PlotElementHandle handle, bool definingNewMarker)
        {
            DefiningNewItem = definingNewMarker;
            Tool = tool;

			// Precondition: the handle's element is tagged with an OverlayMarker, and the element
			// itself is a MarkerGate.
			OverlayMarker marker = handle.Element.Tag as OverlayMarker;
            SelectedMarker  = OverlayMarkerSelection.CreateOverlayMarkerSelection(Tool.View.Presenter, marker);
        }

        /// <summary>
        /// Tracks any mouse gestures that act against the plot element handle that this updater is associated with
        /// </summary>
        /// <param name="e">The events raised by the plot element handle that need to be processed</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            e.Handle.Move(e.TrackingOffset);
            MarkerGate plotGate = e.Handle.Element as MarkerGate;

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // The first Move step passes true only for an existing marker. A new marker
                    // passes false, like the steps after it.
                    Tool.ExecuteCancellableOperation(new ModifyMarkerAction(SelectedMarker, plotGate.X0, plotGate.X1, plotGate.Y, !DefiningNewItem));
                    break;

                case TrackEventType.Tracking:
                    Tool.ExecuteCancellableOperation(new ModifyMarkerAction(SelectedMarker, plotGate.X0, plotGate.X1, plotGate.Y, false));
                    break;

                case TrackEventType.TrackingButtonUp:
                case TrackEventType.TrackingButtonDown:
                    Tool.ExecuteCancellableOperation(new ModifyMarkerAction(SelectedMarker, plotGate.X0, plotGate.X1, plotGate.Y, false));
                    e.Layer.StopTrackingElementHandle();
                    break;

                case TrackEventType.EndTracking:
                    // A new marker placed without a drag is discarded. Otherwise the final range
                    // is committed with Normalize, which intermediate steps leave off.
                    if ((!DefiningNewItem) || e.HasMoved)
                    {
                        Tool.FinishCancellableOperation(new ModifyMarkerAction(SelectedMarker, plotGate.X0, plotGate.X1, plotGate.Y, false) { Normalize = true });
                    }
                    else
                    {
                        Tool.CancelCurrentOperation();
                    }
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
