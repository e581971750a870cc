using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;
using System.Windows;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// Updates a staggered gate which is being created or updated in response to user actions.
    /// </summary>
    internal class StaggeredGateUpdater : IPlotElementUpdater
    {
        /// <summary>
        /// Update Mode for adjusting the shape of Staggered Gate.
        /// - Simply. Update the point itselt only, just like adjusting single corner of a Rectangle gate.
        /// - Opposite. Update the corresponding point and its opposite one, Just like drag a Corner of a Rectangle Gate.
        /// - Whole. Update severial points as changing a polygon.
        /// </summary>
        internal enum UpdateMode
        {
            Invalid,
            Simply,
            Opposite,
            Whole
        }

        /// <summary>
        /// Indicates whether a new staggered gate is being created.
        /// </summary>
        private bool DefiningNewItem;

        /// <summary>
        /// Plot interaction tool that uses this plot element updater.
        /// </summary>
        private PlotInteractionTool Tool;

        /// <summary>
        /// Selection of the gate being updated.
        /// </summary>
        private GateSelection SelectedGate;

        /// <summary>
        /// Mode that indicates the control of update of gate. Only used for track handle.
        /// </summary>
        private UpdateMode Mode = UpdateMode.Opposite;

        /// <summary>
        /// Initializes a new instance of the <see cref="StaggeredGateUpdater"/> class
        /// based on specified <see cref="PlotInteractionTool"/> and <see cref="PlotElementHandle"/> object.
        /// </summary>
        /// <param name="tool">Plot interaction tool that uses the created plot element updater.</param>
        /// <param name="handle">Rectangle plot gate handle to update.</param>
        /// <param name="newItem">
        /// Indicates whether a new gate is being created.
        /// Pass <b>false</b> to update an existing rectangular gate.
        /// </param>
        public StaggeredGateUpdater(PlotInteractionTool tool, PlotElementHandle handle, bool newItem)
        {
            DefiningNewItem = newItem;
            Tool = tool;
            PolygonalGate polyGate = handle.Element.Tag as PolygonalGate;
            SelectedGate = new GateSelection(Tool.View.Presenter, Tool.View.Presenter.Host.WorklistEntryIndex, polyGate.DataSetRef.Index, polyGate.Name);
        }

        /// <summary>
        /// Determine Mode of staggered gate adjustment operation based on PressedHandle.
        /// </summary>
        /// <param name="handle">Handle that has been pressed.</param>
        /// <param name="simplyMode">Mode when persists CTRL.</param>
        /// <returns>Update mode to use for the adjustment.</returns>
        internal static UpdateMode DetermineMode(PlotElementHandle handle, bool simplyMode)
        {
            // Opposite is the default. Holding Ctrl switches to Simply, and a region-move handle
            // always selects Whole, even with Ctrl held.
            UpdateMode mode = UpdateMode.Opposite;
            if (simplyMode)
            {
                mode = UpdateMode.Simply;
            }

            if (handle != null)
            {
                if (handle.HandleType == PlotElementHandleType.Intersection)
                {
                    mode = UpdateMode.Whole;
                }
            }

            if (mode == UpdateMode.Opposite)
            {
                PolygonPlotGateHandle polyHandle = handle as PolygonPlotGateHandle;
                if (polyHandle != null)
                {
                    // A handle that has no opposite point falls back to Simply.
                    if (!polyHandle.CanOpposite())
                    {
                        mode = UpdateMode.Simply;
                    }
                }
            }

            return mode;
        }

        /// <summary>
        /// Generates an update action for an existing staggered gate.
        /// </summary>
        /// <param name="plotGate">Plot gate with adjusted postion.</param>
        /// <param name="selection">Gate selection.</param>
        /// <param name="newInteraction">Indicates whether the update action is a new interaction.</param>
        /// <returns>New update action for an existing staggered gate</returns>
        internal ModifyStaggeredGateAction GenerateStaggeredGateUpdateAction(PolygonPlotGate plotGate, GateSelection selection, bool newInteraction)
        {
            // When no handle is given, the stored Mode is still used for the bounds.
            return GenerateStaggeredGateUpdateAction(plotGate, selection, newInteraction, null);
        }

        /// <summary>
        /// Generates an update action for an existing staggered gate.
        /// </summary>
        /// <param name="plotGate">Plot gate with adjusted postion.</param>
        /// <param name="selection">Gate selection.</param>
        /// <param name="newInteraction">Indicates whether the update action is a new interaction.</param>
        /// <param name="handle">Handle that is dragged.</param>
        /// <returns>New update action for an existing staggered gate</returns>
        internal ModifyStaggeredGateAction GenerateStaggeredGateUpdateAction(PolygonPlotGate plotGate, GateSelection selection, bool newInteraction, PlotElementHandle handle)
        {
            return GenerateStaggeredGateUpdateAction(plotGate, selection, newInteraction, handle, this.Mode);
        }

        /// <summary>
        /// Generates an update action for an existing staggered gate.
        /// </summary>
        /// <param name="plotGate">Plot gate with adjusted postion.</param>
        /// <param name="selection">Gate selection.</param>
        /// <param name="newInteraction">Indicates whether the update action is a new interaction.</param>
        /// <param name="handle">Handle that is dragged.</param>
        /// <param name="mode">Mode that controls the operation of updating, used for track handle.</param>
        /// <returns>New update action for an existing staggered gate.</returns>
        internal static ModifyStaggeredGateAction GenerateStaggeredGateUpdateAction(PolygonPlotGate plotGate,
            GateSelection selection, bool newInteraction, PlotElementHandle handle, UpdateMode mode)
        {
            // Each quadrant pins different bounds from specific point indices. This assumes the
            // point order the staggered gate is built with, and any other quadrant throws.
            double? minY = null, maxY = null, minX = null, maxX = null;
            switch (plotGate.Quadrant)
            {
                case Quadrant.TopRight:
                    if (mode == UpdateMode.Whole)
                    {
                        // In Whole mode the north-east gate also takes its lower Y bound from the
                        // last point.
                        Point lastPointSingleGate = plotGate.Points[plotGate.Points.Count - 1];
                        minY = lastPointSingleGate.Y;
                    }
                    Point firstPointSingleGate = plotGate.Points[1];
                    minX = firstPointSingleGate.X;
                    break;
                case Quadrant.TopLeft:
                    {
                        Point thirdPoint = plotGate.Points[2];
                        maxY = thirdPoint.Y;
                        if (mode == UpdateMode.Whole)
                        {
                            Point firstPoint = plotGate.Points[0];
                            minX = firstPoint.X;
                        }
                    }
                    break;
                case Quadrant.BottomRight:
                    {
                        Point firstPoint = plotGate.Points[0];
                        minY = firstPoint.Y;
                        if (mode == UpdateMode.Whole)
                        {
                            // Count - 2 is used here, not the last point, for the south-east
                            // maximum X.
                            Point lastPoint = plotGate.Points[plotGate.Points.Count - 2];
                            maxX = lastPoint.X;
                        }
                    }
                    break;
                case Quadrant.BottomLeft:
                    if (mode == UpdateMode.Whole)
                    {
                        Point thirdPointFinal = plotGate.Points[plotGate.Points.Count - 3];
                        maxY = thirdPointFinal.Y;
                    }
                    Point lastPointFinal = plotGate.Points[plotGate.Points.Count - 1];
                    maxX = lastPointFinal.X;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            // In Opposite and Whole modes a missing bound on an axis copies the other bound on
            // that axis. In Simply mode missing bounds stay null.
            if (mode == UpdateMode.Opposite || mode == UpdateMode.Whole)
            {
                if (!minY.HasValue)
                {
                    minY = maxY;
                }
                if (!maxY.HasValue)
                {
                    maxY = minY;
                }
                if (!maxX.HasValue)
                {
                    maxX = minX;
                }
                if (!minX.HasValue)
                {
                    minX = maxX;
                }
            }
            // Bounds are passed as min Y, max Y, min X, max X, in that order.
            ModifyStaggeredGateAction updateAction = new ModifyStaggeredGateAction(selection, newInteraction, minY, maxY, minX, maxX);

            return updateAction;
        }

        /// <summary>
        /// Handles a track event on a plot element.
        /// </summary>
        /// <param name="e">Information about the track event.</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            e.Handle.Move(e.TrackingOffset);
            System.Console.WriteLine("{0},{1}", e.TrackingOffset.X, e.TrackingOffset.Y);

            PolygonPlotGateHandle polyGateHandle = e.Handle as PolygonPlotGateHandle;
            PolygonPlotGate polyGate = polyGateHandle.Element;
            // The mode is recomputed on every event, so pressing or releasing Ctrl during a drag
            // changes the mode from that event onward.
            Mode = DetermineMode(e.Handle, ((e.KeyPress & ModifierKeys.Control) != 0));

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // The action is built from the gate's points after the move above, so it
                    // carries the dragged position.
                    Tool.ExecuteCancellableOperation(GenerateStaggeredGateUpdateAction(polyGate, SelectedGate, !DefiningNewItem, e.Handle));
                    break;

                case TrackEventType.Tracking:
                    Tool.ExecuteCancellableOperation(GenerateStaggeredGateUpdateAction(polyGate, SelectedGate, false, e.Handle));
                    break;

                case TrackEventType.TrackingButtonDown:
                case TrackEventType.TrackingButtonUp:
                    Tool.ExecuteCancellableOperation(GenerateStaggeredGateUpdateAction(polyGate, SelectedGate, false, e.Handle));
                    e.Layer.StopTrackingElementHandle();
                    break;

                case TrackEventType.EndTracking:
                    // The tap always commits, even with no movement, unlike the rectangular and
                    // polygon updaters.
                    Tool.FinishCancellableOperation(GenerateStaggeredGateUpdateAction(polyGate, SelectedGate, false, e.Handle));
                    break;

                case TrackEventType.AbortTracking:
                    Tool.CancelCurrentOperation();
                    break;

                default:

                    // Should never reach here.
                    throw new InvalidOperationException();
            }
        }
    }
}
