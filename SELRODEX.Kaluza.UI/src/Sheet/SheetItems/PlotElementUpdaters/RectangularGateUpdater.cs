using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// Updates a rectangle gate which is being created or updated in response to user actions.
    /// Could be also used by quadrant gate.
    /// </summary>
    internal class RectangularGateUpdater : IPlotElementUpdater
    {
        /// <summary>
        /// Indicates whether a new rectangular gate is being created.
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
        /// Initializes a new instance of the <see cref="RectangularGateUpdater"/> class
        /// based on specified <see cref="PlotInteractionTool"/> and <see cref="PlotElementHandle"/> object.
        /// </summary>
        /// <param name="tool">Plot interaction tool that uses the created plot element updater.</param>
        /// <param name="handle">Plot element handle to update.</param>
        /// <param name="newItem">
        /// Indicates whether a new rectangular gate is being created.
        /// Pass <b>false</b> to update an existing rectangular gate.
        /// </param>
        public RectangularGateUpdater(PlotInteractionTool tool, PlotElementHandle handle, bool newItem)
        {
            DefiningNewItem = newItem;
            Tool = tool;
            Gate gate = handle.Element.Tag as Gate;
            SelectedGate = new GateSelection(Tool.View.Presenter, Tool.View.Presenter.Host.WorklistEntryIndex, gate.DataSetRef.Index, gate.Name);
        }

        /// <summary>
        /// Handles a track event on a plot element.
        /// </summary>
        /// <param name="e">Information about the track event.</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            // Always move track handle by given offset.
            e.Handle.Move(e.TrackingOffset);
            // The element is cast to RectanglePlotGate for both rectangle and quadrant gates. A
            // quadrant gate shows up through Quadrant being set.
            RectanglePlotGate rectanglePlotHandle = e.Handle.Element as RectanglePlotGate;

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // An existing gate opens a new undo entry on press. A new gate's press
                    // continues the operation already started by its creation.
                    Tool.ExecuteCancellableOperation(new ModifyRectangularGateAction(SelectedGate, rectanglePlotHandle.X0, rectanglePlotHandle.Y0,
                        rectanglePlotHandle.X1, rectanglePlotHandle.Y1, !DefiningNewItem));
                    break;

                case TrackEventType.Tracking:
                    Tool.ExecuteCancellableOperation(new ModifyRectangularGateAction(SelectedGate, rectanglePlotHandle.X0, rectanglePlotHandle.Y0,
                        rectanglePlotHandle.X1, rectanglePlotHandle.Y1, false));
                    break;

                case TrackEventType.TrackingButtonDown:
                case TrackEventType.TrackingButtonUp:
                    Tool.ExecuteCancellableOperation(new ModifyRectangularGateAction(SelectedGate, rectanglePlotHandle.X0, rectanglePlotHandle.Y0,
                        rectanglePlotHandle.X1, rectanglePlotHandle.Y1, false));
                    e.Layer.StopTrackingElementHandle();
                    break;

                case TrackEventType.EndTracking:
                    // A click that never moves while defining a plain rectangle cancels creation
                    // instead of leaving a gate with no area. Quadrant gates are committed even
                    // without movement.
                    if (DefiningNewItem && !e.HasMoved && rectanglePlotHandle.Quadrant == Quadrant.None)
                    {
                        Tool.CancelCurrentOperation();
                    }
                    else
                    {
                        Tool.FinishCancellableOperation(new ModifyRectangularGateAction(SelectedGate, rectanglePlotHandle.X0, rectanglePlotHandle.Y0,
                            rectanglePlotHandle.X1, rectanglePlotHandle.Y1, false) { Normalize = true });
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
