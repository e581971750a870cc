using System;
using System.Windows;

using SELRODEX.Kaluza.Core;

using SELRODEX.Kaluza.Model;

using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Plot.Elements;

using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// An object to update a line object that is being created or modified via a mouse gesture
    /// </summary>
    internal class LineUpdater : IPlotElementUpdater
    {
        private PlotInteractionTool Tool;
        /// <summary>
        /// True when the gesture draws a new line. A click without dragging then discards the line
        /// instead of committing it.
        /// </summary>
        private bool DefiningNewItem;
        private LineItemSelection SelectedLine;

        /// <summary>
        /// Constructs a new object to update a line object
        /// </summary>
        /// <param name="tool">The plot tool that controls the mouse gestures</param>
        /// <param name="handle">The handle on which the mouse gesture was acted against</param>
        /// <param name="definingNewLine">
        /// A value indicating whether the gesture represents a request to create a new line object
        /// </param>
        public LineUpdater(PlotInteractionTool tool, PlotElementHandle handle, bool definingNewLine)
        {
            DefiningNewItem = definingNewLine;
            Tool = tool;

            // Precondition: the handle's element is tagged with a LineItem.
            LineItem line = handle.Element.Tag as LineItem;
            SelectedLine = LineItemSelection.CreateLineItemSelection(line, Tool.View.Presenter);
        }

        /// <summary>
        /// Tracks any mouse gestures that act against the plot element handle that this updater is associated with
        /// </summary>
        /// <param name="e">The events raised by the plot element handle that need to be processed</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            e.Handle.Move(e.TrackingOffset);
            PlotLine plotLine = e.Handle.Element as PlotLine;

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // Both end points are sent on every step, whichever end was dragged, so each
                    // action fully describes the line.
                    Tool.ExecuteCancellableOperation(new ModifyLineItemVertexAction(SelectedLine, !DefiningNewItem, plotLine.X0, plotLine.Y0, plotLine.X1, plotLine.Y1));
                    break;

                case TrackEventType.Tracking:
                    Tool.ExecuteCancellableOperation(new ModifyLineItemVertexAction(SelectedLine, false, plotLine.X0, plotLine.Y0, plotLine.X1, plotLine.Y1));
                    break;

                // Recording on MouseUp or Deselected keeps the last position in the pending
                // operation. Only Place commits it.
                case TrackEventType.TrackingButtonUp:
                case TrackEventType.TrackingButtonDown:
                    Tool.ExecuteCancellableOperation(new ModifyLineItemVertexAction(SelectedLine, false, plotLine.X0, plotLine.Y0, plotLine.X1, plotLine.Y1));
                    e.Layer.StopTrackingElementHandle();
                    break;

                case TrackEventType.EndTracking:
                    // A new line placed without moving would have no length from a drag, so it is
                    // cancelled. Edits to an existing line are always committed.
                    if ( (!DefiningNewItem) || e.HasMoved)
                    {
                        Tool.FinishCancellableOperation(new ModifyLineItemVertexAction(SelectedLine, false, plotLine.X0, plotLine.Y0, plotLine.X1, plotLine.Y1));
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
