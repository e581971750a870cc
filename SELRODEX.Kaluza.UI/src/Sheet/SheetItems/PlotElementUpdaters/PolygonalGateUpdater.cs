using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// Updates a polygonal gate which is being created or updated in response to user actions.
    /// </summary>
    internal class PolygonalGateUpdater : IPlotElementUpdater
    {
        /// <summary>
        /// Minimum number of vertices that can ever exist in a polygonal gate.
        /// </summary>
        private const int Minimum_Vertex_Count = 3;

        /// <summary>
        /// Indicates whether a new polygonal gate is being created.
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
        /// Two-stage confirm rect.
        /// Once the polygon click the first point, the cross cursor will be re-set at its position, whether the is clicked or not, 
        /// the first Point does not been deleated. Just only when the user focus on the first point and click it, the first point
        /// be deleated and the polygon ends.
        /// </summary>
        private Rect PolygonTerminationRegion;

        /// <summary>
        /// Previous vertex region.
        /// When new polygonal gate is being created, clicking mouse in this region does not add a new vertex.
        /// </summary>
        private Rect PreviousVertexRegion;

        /// <summary>
        /// Indicates whether polygon tracking handle should be cleared.
        /// </summary>
        private bool ClearPolygonTrackingHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonalGateUpdater"/> class
        /// based on specified <see cref="PlotInteractionTool"/> and <see cref="PlotElementHandle"/> object.
        /// </summary>
        /// <param name="tool">Plot interaction tool that uses the created plot element updater.</param>
        /// <param name="handle">Plot element handle to update.</param>
        /// <param name="newItem">
        /// Indicates whether a new polygonal gate is being created.
        /// Pass <b>false</b> to update an existing polygonal gate.
        /// </param>
        public PolygonalGateUpdater(PlotInteractionTool tool, PlotElementHandle handle, bool newItem)
        {
            // Stored once at construction, so every event in this tracking session is treated as
            // either defining a new gate or editing an existing one.
            DefiningNewItem = newItem;
            Tool = tool;
            Gate gate = handle.Element.Tag as Gate;
            // The selection is captured by worklist entry, data set index and gate name rather
            // than by object, so each action can find the gate again on undo and redo.
            SelectedGate = new GateSelection(Tool.View.Presenter, Tool.View.Presenter.Host.WorklistEntryIndex, gate.DataSetRef.Index, gate.Name);
        }

        /// <summary>
        /// Determines the rectangular region that a vertex overlaps.
        /// </summary>
        /// <param name="layer">Plot layer that the plot gate resides on.</param>
        /// <param name="vertex">Vertex in logical coordinates from which to determine the overlap region.</param>
        /// <returns>Rectangular region in logical coordinates that is used to determine if a vertex overlap occurs.</returns>
        private static Rect DetermineVertexOverlapRegion(GateLayer layer, Point vertex)
        {
            // The handle size is scaled to the display and padded by the click slop, so the
            // overlap box grows with zoom and always has at least the slop's width.
            Size displaySize1 = new Size(
                layer.HandleWidth * layer.Scale + layer.ClickSlop,
                layer.HandleHeight * layer.Scale + layer.ClickSlop);
            Size layerSize1 = layer.DisplayToLogical(displaySize1);
            Rect vertexRect = new Rect(vertex, layerSize1);
            // Offsetting by half the size centres the box on the vertex. For example, a 10 by 10
            // logical size around (50, 50) yields the box from (45, 45) to (55, 55).
            vertexRect.Offset(-layerSize1.Width / 2, -layerSize1.Height / 2);
            return vertexRect;
        }

        /// <summary>
        /// Determines the hit region in display coordinates from which to test if a cursor press resulted in a hit on a point.
        /// </summary>
        /// <param name="layer">Plot layer that the region is computed for.</param>
        /// <param name="logicalPoint">Logical point from which to determine the hit region for.</param>
        /// <returns>Hit region rectangle in display coordinates.</returns>
        private static Rect DetermineDisplayCoordinateHitRegion(GateLayer layer, Point logicalPoint)
        {
            // The box is built in display coordinates because it is compared against the cursor
            // position of the event, not against a logical point.
            Point displayPoint = layer.LogicalToDisplay(logicalPoint);
            double handleWidth = layer.HandleWidth * layer.Scale + layer.ClickSlop;
            double handleHeight = layer.HandleHeight * layer.Scale + layer.ClickSlop;
            return new Rect(
                displayPoint.X - handleWidth / 2,
                displayPoint.Y - handleHeight / 2,
                handleWidth, handleHeight);
        }

        /// <summary>
        /// Handles a track event on a plot element.
        /// </summary>
        /// <param name="e">Information about the track event.</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            PolygonPlotGateHandle polyHandle = e.Handle as PolygonPlotGateHandle;
            PolygonPlotGate polyGate = e.Handle.Element as PolygonPlotGate;

            // The handle is only moved once a specific vertex is being tracked. Before that, the
            // press has to pick the vertex first.
            if (polyHandle.SpecificHandleIsSpecified)
            {
                e.Handle.Move(e.TrackingOffset);
            }

            // This is read after the move, so it holds the vertex's new position for the actions
            // below.
            Point handlePosition = polyGate.Points[polyHandle.Index];

            // Necessary to determine whether to do transformation on the polygonal gate or not.
            double? gateX = null, gateY = null;
            // Any edit other than a rotation resets the rotated centre, so a later rotation pivots
            // on the reshaped polygon.
            if (e.Handle.HandleType != PlotElementHandleType.Pivot)
            {
                polyGate.ResetRotatedCenter();
            }

            double gateDispX = polyGate.X;
            gateX = gateDispX;
            double gateDispY = polyGate.Y;
            gateY = gateDispY;

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:

                    if (!polyHandle.SpecificHandleIsSpecified)
                    {
                        // The first press pins the handle to a vertex at the cursor. The insert
                        // action then records that vertex as a new point at its current position.
                        polyHandle.SpecifyHandleAt(e.Handle.Index, e.TrackingPosition);
                        Point position = polyGate.Points[polyHandle.Index];
                        Tool.ExecuteCancellableOperation(new ModifyPolygonGateVertexAction(SelectedGate, false, polyHandle.Index, position.X, position.Y,
                            TrackingPointOptions.Insert, gateX, gateY));
                    }
                    else
                    {
                        if (DefiningNewItem)
                        {
                            ClearPolygonTrackingHandle = true;
                            // Minimum_Vertex_Count - 3 is index 0, the first vertex. A double
                            // click inside this box ends the polygon.
                            PolygonTerminationRegion = DetermineDisplayCoordinateHitRegion(polyGate.Layer, polyGate.Points[Minimum_Vertex_Count - 3]);
                            // The first vertex also starts the overlap check, so a double click
                            // right on it does not append a duplicate point.
                            PreviousVertexRegion = DetermineVertexOverlapRegion(polyGate.Layer, polyGate.Points[Minimum_Vertex_Count - 3]);
                        }
                        // For an existing gate this press begins a new undo entry. While defining,
                        // it continues the entry opened by the insert.
                        Tool.ExecuteCancellableOperation(new ModifyPolygonGateVertexAction(SelectedGate, !DefiningNewItem, polyHandle.Index, handlePosition.X, handlePosition.Y, gateX, gateY));
                    }

                    break;

                case TrackEventType.Tracking:
                    Tool.ExecuteCancellableOperation(new ModifyPolygonGateVertexAction(SelectedGate, false, polyHandle.Index, handlePosition.X, handlePosition.Y, gateX, gateY));
                    break;

                case TrackEventType.TrackingButtonDown:
                    // Reaching GatePointList.MaximumCount ends tracking and keeps the tracking
                    // vertex, because no further point can be added.
                    if (polyGate.Points.Count == GatePointList.MaximumCount)
                    {
                        ClearPolygonTrackingHandle = false;
                        e.Layer.StopTrackingElementHandle();
                    }
                    else if (PolygonTerminationRegion.Contains(e.Position))
                    {
                        // Closing on the first vertex flags the trailing tracking vertex for
                        // removal when the mouse is released.
                        ClearPolygonTrackingHandle = true;
                        e.Layer.StopTrackingElementHandle();
                    }

                    // Determine if the cursor has clicked on any previous vertex and hence should be appended.
                    else if (!PreviousVertexRegion.Contains(handlePosition))
                    {
                        // The overlap box moves to the vertex just placed, so a second double
                        // click at the same spot adds nothing.
                        PreviousVertexRegion = DetermineVertexOverlapRegion(polyGate.Layer, handlePosition);
                        polyHandle.Append();
                        // Append advances the handle to a fresh tracking vertex. The point just
                        // placed is therefore at Index - 1.
                        Tool.ExecuteCancellableOperation(new ModifyPolygonGateVertexAction(SelectedGate, false, polyHandle.Index - 1, handlePosition.X, handlePosition.Y,
                                TrackingPointOptions.Add, gateX, gateY));
                    }

                    break;

                case TrackEventType.TrackingButtonUp:
                    // Skip double click when defining new gate in order to avoid adding too many entries
                    // in the undo/redo operation when the user quickly applies a number of clicks on the plot.
                    if (!DefiningNewItem)
                    {
                        e.Layer.StopTrackingElementHandle();
                    }

                    break;

                case TrackEventType.EndTracking:
                    polyGate.IsShowRotationBand = true;

                    if (DefiningNewItem && ClearPolygonTrackingHandle)
                    {
                        if (e.HasMoved && polyHandle.Element.Points.Count > Minimum_Vertex_Count)
                        {
                            // The trailing tracking vertex is removed only when more than the
                            // minimum of three points would remain and the mouse moved. Otherwise
                            // the whole creation is cancelled.
                            Tool.FinishCancellableOperation(new ModifyPolygonGateVertexAction(SelectedGate, false, polyHandle.Index, null, null, TrackingPointOptions.Remove, gateX, gateY)
                                {
                                    FinishedDefining = true
                                });
                        }
                        else
                        {
                            Tool.CancelCurrentOperation();
                        }
                    }
                    else
                    {
                        // Editing an existing gate, or defining one without a closing click,
                        // commits the vertex at its current position.
                        Tool.FinishCancellableOperation(new ModifyPolygonGateVertexAction(SelectedGate, false, polyHandle.Index, handlePosition.X, handlePosition.Y, gateX, gateY)
                            {
                                FinishedDefining = true
                            });
                    }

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
