/*
 * Builds a freehand polygon gate by appending vertices to both the plot gate and the model gate as
 * the pointer moves during a drag. A vertex is added only when the tracked vertex is not close to
 * the last recorded point and enough time has passed, which keeps the number of points down, and
 * the count is capped at KM.GatePointList.MaximumCount. PreviousPoint and PreviousTimestamp carry
 * this state between events and are seeded in the constructor from the model gate's first point.
 * EndTracking commits the gate with FinishedDefining set when the drag moved and left at least
 * three points; otherwise the operation is cancelled.
 */
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;
using System.Windows;

using KM = SELRODEX.Kaluza.Model;
using KP = SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    internal class FreehandGateUpdater : IPlotElementUpdater
    {
        #region Constants

        /// <summary>
        /// Minimum gap, in the units of e.Timestamp, between vertices appended during plain
        /// tracking, and the fewest points a committed gate may have.
        /// </summary>
        private const int Minimum_Timestamp_Difference = 5;
        private const int Minimum_Vertex_Count = 3;

        #endregion

        #region Fields

        private Point PreviousPoint;

        private int PreviousTimestamp;

        private PlotInteractionTool Tool;

        private GateSelection SelectedGate;

        #endregion

        #region Constructor

        public FreehandGateUpdater(PlotInteractionTool tool, KP.PlotElementHandle handle)
        {
            this.Tool = tool;          
            KM.Gate modelGate = handle.Element.Tag as KM.Gate;
            this.SelectedGate = new GateSelection(this.Tool.View.Presenter, this.Tool.View.Presenter.Host.WorklistEntryIndex, modelGate.DataSetRef.Index, modelGate.Name);
            // The first model point is converted from world to logical coordinates on the gate's
            // first two axes so it can be compared with plot positions; the model gate must
            // already hold at least one point and two axes.
            KM.GateAxis xAxis = modelGate.Axes[0];
            KM.GateAxis yAxis = modelGate.Axes[1];
            this.PreviousPoint = new Point(xAxis.WorldToLogical(modelGate.Points[0].X), yAxis.WorldToLogical(modelGate.Points[0].Y));
            // Environment.TickCount, in milliseconds, seeds the timer; later values come from
            // e.Timestamp.
            this.PreviousTimestamp = Environment.TickCount;
        }

        #endregion

        #region Update

        public void TrackPlotElement(KP.TrackHandleRoutedEventArgs e)
        {
            // The handle must be a PolygonPlotGateHandle, and point is read after the move so it
            // reflects this event's offset.
            e.Handle.Move(e.TrackingOffset);
            KP.PolygonPlotGateHandle handle = e.Handle as KP.PolygonPlotGateHandle;
            KP.PolygonPlotGate gate = handle.Element;
            Point point = gate.Points[handle.Index];
            // x and y stay null and are only passed on the committing action.
            double? x = null;
            double? y = null;

            switch (e.EventType)
            {
                case KP.TrackEventType.BeginTracking:
                case KP.TrackEventType.Tracking:
                    // Both tests must pass: with the last append at timestamp 1000, an event at
                    // 1003 is skipped however far it moved, while one at 1005 appends if the point
                    // is not close.
                    if (!AreClose(point, this.PreviousPoint) && e.Timestamp - this.PreviousTimestamp >= Minimum_Timestamp_Difference)
                    {
                        if (handle.Element.Points.Count < KM.GatePointList.MaximumCount)
                        {
                            // The plot handle is extended first, then the model gets the
                            // coordinates captured in point before Append; PreviousPoint takes the
                            // pointer position, not the vertex.
                            handle.Append();
                            this.Tool.ExecuteCancellableOperation(new AppendPolygonVertexAction(this.SelectedGate, point.X, point.Y));
                            this.PreviousPoint = e.TrackingPosition;
                            this.PreviousTimestamp = e.Timestamp;
                        }
                        else
                        {
                            // At the cap, no vertex is added and tracking stops instead.
                            e.Layer.StopTrackingElementHandle();
                        }
                    }
                    break;

                case KP.TrackEventType.TrackingButtonUp:
                case KP.TrackEventType.TrackingButtonDown:
                    // Button events skip the time check, append one last vertex if the pointer is
                    // far enough from the previous point and below the cap, and always stop
                    // tracking.
                    if (!AreClose(e.TrackingPosition, this.PreviousPoint) && handle.Element.Points.Count < KM.GatePointList.MaximumCount)
                    {
                        handle.Append();
                        this.Tool.ExecuteCancellableOperation(new AppendPolygonVertexAction(this.SelectedGate, point.X, point.Y));
                        this.PreviousPoint = e.TrackingPosition;
                        this.PreviousTimestamp = e.Timestamp;
                    }
                    e.Layer.StopTrackingElementHandle();
                    break;

                case KP.TrackEventType.EndTracking:
                    // For example, a drag that left only two points cancels the whole operation
                    // rather than committing it.
                    if (e.HasMoved && handle.Element.Points.Count >= Minimum_Vertex_Count)
                    {
                        this.Tool.FinishCancellableOperation(new ModifyPolygonGateVertexAction(this.SelectedGate, false, handle.Index, point.X, point.Y, x, y) { FinishedDefining = true });
                    }
                    else
                    {
                        this.Tool.CancelCurrentOperation();
                    }
                    break;

                case KP.TrackEventType.AbortTracking:
                    this.Tool.CancelCurrentOperation();
                    break;

                default:
                    throw new InvalidOperationException();
            }
        }

        #endregion

        /// <summary>
        /// Compares each coordinate with DoubleUtilities.AreClose; two points count as close only
        /// when both X and Y are.
        /// </summary>
        private static bool AreClose(Point pt1, Point pt2)
        {
            return Kaluza.Core.DoubleUtilities.AreClose(pt1.X, pt2.X) && Kaluza.Core.DoubleUtilities.AreClose(pt1.Y, pt2.Y);
        }
    }
}
