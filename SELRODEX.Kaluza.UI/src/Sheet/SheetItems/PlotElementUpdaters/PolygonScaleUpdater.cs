using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// Updates a polygonal gate which is being scaled (reshapen) in response to user actions.
    /// Shared for polygon Gate and Staggered Gate.
    /// </summary>
    internal class PolygonScaleUpdater : IPlotElementUpdater
    {
        /// <summary>
        /// Plot tracking tool that uses this plot element updater.
        /// </summary>
        private PlotTrackingTool Tool;

        /// <summary>
        /// Selection of the gate being scaled.
        /// </summary>
        private GateSelection Selection;

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygonScaleUpdater"/> class
        /// based on specified <see cref="PlotTrackingTool"/> and <see cref="PlotElementHandle"/> object.
        /// </summary>
        /// <param name="tool">Plot tracking tool that uses the created plot element updater.</param>
        /// <param name="handle">Plot element handle to update.</param>
        public PolygonScaleUpdater(PlotTrackingTool tool, PlotElementHandle handle)
        {
            Tool = tool;
            PlotSheetItemPresenter presenter = Tool.View.Presenter;
            SELRODEX.Kaluza.Model.Gate gate = handle.Element.Tag as SELRODEX.Kaluza.Model.Gate;
            Selection = new GateSelection(presenter, presenter.Host.WorklistEntryIndex, gate.DataSetRef.Index, gate.Name);
        }

        /// <summary>
        /// Handles a track event on a plot element.
        /// </summary>
        /// <param name="e">Information about the track event.</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            // Always move track handle by given offset.
            e.Handle.Move(e.TrackingOffset);
            // The element is cast to PolygonPlotGate because this updater is also used for
            // staggered gates.
            PolygonPlotGate plotGate = e.Handle.Element as PolygonPlotGate;
            if (e.Handle.HandleType != PlotElementHandleType.Pivot)
            {
                // A rotation keeps its pivot. Any other scale resets it so later rotations centre
                // on the new shape.
                plotGate.ResetRotatedCenter();
            }

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // Only the press starts a new interaction, so a whole drag becomes one undo
                    // entry.
                    Tool.ExecuteCancellableOperation(new ScalePolygonGateAction(Selection, true, plotGate.Points, plotGate.Angle, plotGate.Center));
                    break;

                case TrackEventType.Tracking:
                    Tool.ExecuteCancellableOperation(new ScalePolygonGateAction(Selection, false, plotGate.Points, plotGate.Angle, plotGate.Center));
                    break;

                case TrackEventType.TrackingButtonDown:
                case TrackEventType.TrackingButtonUp:
                    // The final shape is pushed before tracking stops, so nothing from the last
                    // move is lost.
                    Tool.ExecuteCancellableOperation(new ScalePolygonGateAction(Selection, false, plotGate.Points, plotGate.Angle, plotGate.Center));
                    e.Layer.StopTrackingElementHandle();
                    break;

                case TrackEventType.EndTracking:
                    // A press and release without movement cancels the operation, so a plain click
                    // leaves no undo entry.
                    if (e.HasMoved)
                    {
                        plotGate.IsShowRotationBand = true;
                        // Rotation state is cleared when a moved scale is committed, and the
                        // rotation band is shown again.
                        plotGate.IsRotating = false;
                        Tool.FinishCancellableOperation(new ScalePolygonGateAction(Selection, false, plotGate.Points, plotGate.Angle, plotGate.Center));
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

                    // Should never reach here.
                    throw new InvalidOperationException();
            }          
        }
    }
}
