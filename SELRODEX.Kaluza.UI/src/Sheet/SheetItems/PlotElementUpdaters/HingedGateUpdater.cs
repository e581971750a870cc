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
    /// An object to update a hinged gate that is being created or modified via a mouse gesture
    /// </summary>
    internal class HingedGateUpdater : IPlotElementUpdater
    {
        /// <summary>
        /// True when the gesture creates the gate. It only changes the flag passed on the first
        /// Move step.
        /// </summary>
        private bool DefiningNewItem;
        private PlotInteractionTool Tool;
        private GateSelection SelectedGate;

        /// <summary>
        /// Constructs a new object to update a hinged gate
        /// </summary>
        /// <param name="tool">The plot tool that controls the mouse gestures</param>
        /// <param name="handle">The handle on which the mouse gesture was acted against</param>
        /// <param name="newItem">
        /// A value indicating whether the gesture represents a request to create a new hinged gate
        /// </param> 
        public HingedGateUpdater(PlotInteractionTool tool, PlotElementHandle handle, bool newItem)
        {
            DefiningNewItem = newItem;
            Tool = tool;

            // Precondition: the handle's element is tagged with a PolygonalGate. The selection is
            // built by data set index and gate name, so it identifies the gate in the worklist
            // entry and not this plot shape.
            PolygonalGate gate = handle.Element.Tag as PolygonalGate;
            SelectedGate = new GateSelection(Tool.View.Presenter, Tool.View.Presenter.Host.WorklistEntryIndex, gate.DataSetRef.Index, gate.Name);
        }

        /// <summary>
        /// Generates a <see cref="SELRODEX.Kaluza.UI.Sheet.Actions.ModifyHingedGateAction"/> to update a hinged gate
        /// </summary>
        /// <param name="plotGate">The plot gate that is being modified</param>
        /// <param name="selection">The selection object that represents the item that is being modified</param>
        /// <param name="newInteraction">
        /// A value indicating whether this action must be merged into the previous interaction
        /// </param> 
        internal static ModifyHingedGateAction GenerateHingedGateUpdateAction(
            PolygonPlotGate plotGate,
            GateSelection selection,
            Boolean newInteraction)
        {
            // Precondition: QuadrantTag holds the partner PolygonPlotGate of the hinged pair. Both
            // gates must use the hinged interaction strategy, or the Shape reads below fail.
            PolygonPlotGate oppositeCorner = plotGate.QuadrantTag as PolygonPlotGate;

            // Based on the gate's current quadrant determine the new hinge points
            Point newX0W, newY0W, newX1W, newY1H, newX0H;
            // The five hinge points come partly from this gate's shape and partly from its
            // partner's. Which vertex index holds which point depends on the quadrant, so each
            // case reads different indices. Every case reads Shape[0] to Shape[2], so both shapes
            // need at least three vertices.
            switch (plotGate.Quadrant)
            {
                case Quadrant.BottomLeft:
                    {
                        PolygonPlotGate.PolygonGateStrategyHinged plotStrategy = (plotGate.InteractionStrategy) as PolygonPlotGate.PolygonGateStrategyHinged;
                        PolygonPlotGate.PolygonGateStrategyHinged cornerStrategy = (oppositeCorner.InteractionStrategy) as PolygonPlotGate.PolygonGateStrategyHinged;

                        // For bottom-left, only X1W and X0H come from the partner. The other three
                        // points are this gate's own vertices.
                        newX0W = PlotUtilities.ToPoint(plotStrategy.Shape[1]);
                        newX1W = PlotUtilities.ToPoint(cornerStrategy.Shape[0]);
                        newY0W = PlotUtilities.ToPoint(plotStrategy.Shape[0]);
                        newY1H = PlotUtilities.ToPoint(plotStrategy.Shape[2]);
                        newX0H = PlotUtilities.ToPoint(cornerStrategy.Shape[2]);
                        break;
                    }
                case Quadrant.BottomRight:
                    {
                        PolygonPlotGate.PolygonGateStrategyHinged plotStrategy = (plotGate.InteractionStrategy) as PolygonPlotGate.PolygonGateStrategyHinged;
                        PolygonPlotGate.PolygonGateStrategyHinged cornerStrategy = (oppositeCorner.InteractionStrategy) as PolygonPlotGate.PolygonGateStrategyHinged;

                        newX0W = PlotUtilities.ToPoint(plotStrategy.Shape[1]);
                        newX1W = PlotUtilities.ToPoint(cornerStrategy.Shape[2]);
                        newY0W = PlotUtilities.ToPoint(plotStrategy.Shape[2]);
                        newY1H = PlotUtilities.ToPoint(cornerStrategy.Shape[0]);
                        newX0H = PlotUtilities.ToPoint(plotStrategy.Shape[0]);
                        break;
                    }
                case Quadrant.TopLeft:
                    {
                        PolygonPlotGate.PolygonGateStrategyHinged plotStrategy = (plotGate.InteractionStrategy) as PolygonPlotGate.PolygonGateStrategyHinged;
                        PolygonPlotGate.PolygonGateStrategyHinged cornerStrategy = (oppositeCorner.InteractionStrategy) as PolygonPlotGate.PolygonGateStrategyHinged;

                        newX0W = PlotUtilities.ToPoint(plotStrategy.Shape[1]);
                        newX1W = PlotUtilities.ToPoint(plotStrategy.Shape[2]);
                        newY0W = PlotUtilities.ToPoint(cornerStrategy.Shape[2]);
                        newY1H = PlotUtilities.ToPoint(plotStrategy.Shape[0]);
                        newX0H = PlotUtilities.ToPoint(cornerStrategy.Shape[0]);
                        break;
                    }
                case Quadrant.TopRight:
                    {
                        PolygonPlotGate.PolygonGateStrategyHinged plotStrategy = (plotGate.InteractionStrategy) as PolygonPlotGate.PolygonGateStrategyHinged;
                        PolygonPlotGate.PolygonGateStrategyHinged cornerStrategy = (oppositeCorner.InteractionStrategy) as PolygonPlotGate.PolygonGateStrategyHinged;

                        newX0W = PlotUtilities.ToPoint(plotStrategy.Shape[1]);
                        newX1W = PlotUtilities.ToPoint(plotStrategy.Shape[0]);
                        newY0W = PlotUtilities.ToPoint(cornerStrategy.Shape[0]);
                        newY1H = PlotUtilities.ToPoint(cornerStrategy.Shape[2]);
                        newX0H = PlotUtilities.ToPoint(plotStrategy.Shape[2]);
                        break;
                    }
                // A gate with no quadrant, such as Quadrant.None, cannot be hinged, so it is
                // rejected rather than producing partial points.
                default:
                    throw new InvalidOperationException();
            }

            // The action carries absolute hinge positions, not deltas. Repeated steps therefore
            // replace each other instead of adding up.
            ModifyHingedGateAction action = new ModifyHingedGateAction(
                selection,
                newInteraction,
                newX0W,
                newX1W,
                newY0W,
                newY1H,
                newX0H);
            return action;
        }

        /// <summary>
        /// Tracks any mouse gestures that act against the plot element handle that this updater is associated with
        /// </summary>
        /// <param name="e">The events raised by the plot element handle that need to be processed</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            // The handle is moved first so the shape read below already reflects this drag step.
            e.Handle.Move(e.TrackingOffset);
            PolygonPlotGateHandle pgateHandle = e.Handle as PolygonPlotGateHandle;
            PolygonPlotGate plotGate = pgateHandle.Element;

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // The first Move step passes true only when an existing gate is being edited.
                    // For a new gate it passes false, like every later step.
                    Tool.ExecuteCancellableOperation(GenerateHingedGateUpdateAction(plotGate, SelectedGate, !DefiningNewItem));
                    break;

                case TrackEventType.Tracking:
                    Tool.ExecuteCancellableOperation(GenerateHingedGateUpdateAction(plotGate, SelectedGate, false));
                    break;

                // Both MouseUp and Deselected record the current shape and end tracking. Neither
                // finishes the operation; only Place does that.
                case TrackEventType.TrackingButtonUp:
                case TrackEventType.TrackingButtonDown:
                    Tool.ExecuteCancellableOperation(GenerateHingedGateUpdateAction(plotGate, SelectedGate, false));
                    e.Layer.StopTrackingElementHandle();
                    break;

                case TrackEventType.EndTracking:
                    // Place commits the cancellable operation. Cancel discards everything recorded
                    // since the gesture began.
                    Tool.FinishCancellableOperation(GenerateHingedGateUpdateAction(plotGate, SelectedGate, false));
                    break;

                case TrackEventType.AbortTracking:
                    Tool.CancelCurrentOperation();
                    break;

                // Any event type not listed here is treated as a programming error.
                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
