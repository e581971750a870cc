using System;
using System.Collections.Generic;
using System.Windows;

using SELRODEX.Kaluza.Core;

using SELRODEX.Kaluza.Model;

using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Plot.Elements;

using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// Updates for all plot elements selected in the plot.  Implemented within the framework
    /// of <see cref="IPlotElementUpdater"/>.
    /// </summary>
    internal class MoveElementsUpdater : IPlotElementUpdater
    {
        /// <summary>
        /// Handles, ItemSelections and StartingBounds are parallel lists matched by index. Their
        /// counts must agree.
        /// </summary>
        private PlotTrackingTool Tool;
        private IList<PlotElementHandle> Handles;
        private IList<ISelection> ItemSelections;
        private IList<Rect> StartingBounds;
        /// <summary>
        /// This is the drag start point. Each step measures its offset from here instead of from
        /// the previous step, so rounding does not build up over a long drag.
        /// </summary>
        private Point LogicalOrigin;

        /// <summary>
        /// Constructs a new object to update all plot elements selected in the plot
        /// </summary>
        /// <param name="tool">The plot tool that controls the mouse gestures</param>
        /// <param name="handles">Handles for all elements selected in the plot</param>
        /// <param name="selections">Worklist selections corresponding to the handles</param>
        /// <param name="trackingOrigin">Original start point for the drag gesture</param>
        public MoveElementsUpdater(PlotTrackingTool tool, IList<PlotElementHandle> handles, IList<ISelection> selections, Point trackingOrigin)
        {
            this.Tool = tool;
            this.Handles = handles;
            this.ItemSelections = selections;
            this.LogicalOrigin = trackingOrigin;

            // Find the logical bounds for all handles
            StartingBounds = new List<Rect>(handles.Count);
            // The bounds are captured once, before anything moves. Move amounts are then computed
            // against the original rectangles; with the live ones, each step would be applied on
            // top of the last.
            foreach (var handle in handles)
            {
                StartingBounds.Add(handle.HandleRectangle);
            }
        }

        #region PlotElementUpdater Methods

        /// <summary>
        /// Tracks any mouse gestures that act against the plot element handle that this updater is associated with
        /// </summary>
        /// <param name="e">The events raised by the plot element handle that need to be processed</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // Only the first Move step passes true. Later steps pass false, so the whole
                    // drag forms one operation.
                    this.Tool.ExecuteCancellableOperation(GenerateTrackingAction(true, e.TrackingPosition));
                    break;
                case TrackEventType.Tracking:
                    this.Tool.ExecuteCancellableOperation(GenerateTrackingAction(false, e.TrackingPosition));
                    break;
                case TrackEventType.TrackingButtonUp:
                case TrackEventType.TrackingButtonDown:
                    this.Tool.ExecuteCancellableOperation(GenerateTrackingAction(false, e.TrackingPosition));
                    e.Layer.StopTrackingElementHandle();
                    break;
                case TrackEventType.EndTracking:
                    // Place commits the combined action for every handle at once. Cancel discards
                    // the moves for all of them.
                    this.Tool.FinishCancellableOperation(GenerateTrackingAction(false, e.TrackingPosition));
                    break;
                case TrackEventType.AbortTracking:
                    this.Tool.CancelCurrentOperation();
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        #endregion PlotElementUpdater Methods

        #region Helper Methods

        /// <summary>
        /// Generates an action that describes handle movement
        /// </summary>
        /// <param name="newInteraction">Flag indicating whether this action should be merged with the previous action</param>
        /// <param name="xDisplayOffset">The amount by which this handle should be moved along the x-axis</param>
        /// <param name="yDisplayOffset">The amount by which this handle should be moved along the y-axis</param>
        /// <returns>The compound action that describes the handle movement</returns>
        internal IAction GenerateAction(bool newInteraction, int xDisplayOffset, int yDisplayOffset)
        {
            // This variant applies a fixed display offset instead of a tracked point. It uses no
            // starting bounds.
            List<IAction> actions = new List<IAction>(this.Handles.Count);
            for (int i = 0; i < this.Handles.Count; i++)
            {
                PlotElementHandle handle = this.Handles[i];
                Vector moveAmount = handle.CalculateMoveAmount(new Vector(xDisplayOffset, yDisplayOffset));
                // Any handle type other than Move reshapes a quadrant, hinged, staggered or linear
                // gate. Its selection must then be a GateSelection, or the cast throws.
                if (handle.HandleType != PlotElementHandleType.Center)
                {
                    actions.Add(GenerateQuadMoveAction(handle, (GateSelection)this.ItemSelections[i], moveAmount, newInteraction));
                }
                else
                {
                    actions.Add(new MoveGateAction(this.ItemSelections[i], newInteraction, moveAmount));
                }
            }

            // With an empty handle list, actions[0] throws. Callers must pass at least one handle.
            if (actions.Count > 1)
            {
                // Several handles are wrapped in one compound action so they undo as one step
                // under a plural name.
                return new CompoundMoveAction(Properties.Resources.Sheet_Action_MoveGate_Plural, actions);
            }
            else
            {
                return actions[0];
            }
        }

        /// <summary>
        /// Generates an action that describes how the handles should be moved in the plot
        /// </summary>
        /// <param name="newInteraction">Flag indicating whether this action should be merged with the previous action</param>
        /// <param name="trackingPoint">The active point in the tracking operation</param>
        /// <returns>The compound action that describes the handle movement</returns>
        internal IAction GenerateTrackingAction(bool newInteraction, Point trackingPoint)
        {
            List<IAction> actions = new List<IAction>(this.Handles.Count);
            for (int i = 0; i < this.Handles.Count; i++)
            {
                PlotElementHandle handle = this.Handles[i];
                // The move amount comes from the drag origin, the current point and that handle's
                // starting bounds. The handle can therefore limit or snap its own movement.
                Vector moveAmount = handle.CalculateMoveAmount(this.LogicalOrigin, trackingPoint, this.StartingBounds[i]);
                if (handle.HandleType != PlotElementHandleType.Center)
                {
                    actions.Add(GenerateQuadMoveAction(handle, (GateSelection)this.ItemSelections[i], moveAmount, newInteraction));
                }
                else
                {
                    actions.Add(new MoveGateAction(this.ItemSelections[i], newInteraction, moveAmount));
                }
            }

            if (actions.Count > 1)
            {
                return new CompoundMoveAction(Properties.Resources.Sheet_Action_MoveGate_Plural, actions);
            }
            else
            {
                return actions[0];
            }
        }

        /// <summary>
        /// Generates a quad gate action that describes the user operation that requires the movement of a gate where it's locations determines the quad division
        /// </summary>
        /// <param name="handle">The handle being moved to generate an action</param>
        /// <param name="selection">The selection associated with the handle</param>
        /// <param name="logicalOffset">The amount by which the handle has been moved</param>
        /// <param name="newInteraction">Flag indicating whether the action must be merged into the previous action</param>
        /// <returns>The quad action the describes the operation</returns>
        private static BaseAction GenerateQuadMoveAction(PlotElementHandle handle, GateSelection selection, Vector logicalOffset, bool newInteraction)
        {
            // Only quadrant gates reach this method. Each branch moves the handle first and then
            // reads the moved coordinates into an absolute action.
            RectanglePlotGate rectanglePlotGate = handle.Element as RectanglePlotGate;
            if ((rectanglePlotGate != null) && (rectanglePlotGate.Quadrant != Quadrant.None))
            {
                handle.Move(logicalOffset);
                return new ModifyRectangularGateAction(selection, rectanglePlotGate.X0, rectanglePlotGate.Y0, rectanglePlotGate.X1, rectanglePlotGate.Y1, newInteraction);
            }

            PolygonPlotGate polygonGate = handle.Element as PolygonPlotGate;
            if ((polygonGate != null) && (polygonGate.Quadrant != Quadrant.None))
            {
                handle.Move(logicalOffset);

                PolygonalGate gate = polygonGate.Tag as PolygonalGate;
                // A quadrant polygon must carry a hinged or a staggered constraint. With neither,
                // it falls through and ends at the exception below.
                if (gate.HingedGateConstraint != null)
                {
                    return HingedGateUpdater.GenerateHingedGateUpdateAction(polygonGate, selection, newInteraction);
                }
                else if (gate.StaggeredGateConstraint != null)
                {
                    // The mode comes from the handle with the flag false. A multi-item move is
                    // treated like a drag of that handle.
                    return StaggeredGateUpdater.GenerateStaggeredGateUpdateAction(
                        polygonGate,
                        selection,
                        newInteraction,
                        handle,
                        StaggeredGateUpdater.DetermineMode(handle, false));
                }
            }

            LinearPlotGate linearGate = handle.Element as LinearPlotGate;
            // A full-height linear gate does not split the plot, so it is not handled here and
            // falls through to the exception.
            if ((linearGate != null) && (linearGate.Segment != VerticalSegment.None))
            {
                handle.Move(logicalOffset);

                return new ModifyLinearGateAction(selection, linearGate.X0, linearGate.X1, linearGate.Y, newInteraction);
            }

            // Reached for any handle whose element is not one of the quadrant shapes handled
            // above.
            throw new InvalidOperationException();
        }

        #endregion Helper Methods
    }
}
