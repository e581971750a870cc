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
    /// An object to update a linear gate that is being created or modified via a mouse gesture
    /// </summary>
    internal class LinearGateUpdater : IPlotElementUpdater
    {
        private PlotInteractionTool Tool;
        /// <summary>
        /// True when the gesture creates a new linear gate. This changes the first Move flag and
        /// lets a click without dragging be discarded.
        /// </summary>
        private bool DefiningNewItem;
        private GateSelection SelectedGate;

        /// <summary>
        /// Constructs a new object to update a linear gate
        /// </summary>
        /// <param name="tool">The plot tool that controls the mouse gestures</param>
        /// <param name="handle">The handle on which the mouse gesture was acted against</param>
        /// <param name="definingNewGate">
        /// A value indicating whether the gesture represents a request to create a new linear gate
        /// </param> 
        public LinearGateUpdater(PlotInteractionTool tool, PlotElementHandle handle, bool definingNewGate)
        {
            DefiningNewItem = definingNewGate;
            Tool = tool;

            // Precondition: the handle's element is tagged with a LinearGate.
            LinearGate gate = handle.Element.Tag as LinearGate;
            SelectedGate = new GateSelection(Tool.View.Presenter, Tool.View.Presenter.Host.WorklistEntryIndex, gate.DataSetRef.Index, gate.Name);
        }

        /// <summary>
        /// Tracks any mouse gestures that act against the plot element handle that this updater is associated with
        /// </summary>
        /// <param name="e">The events raised by the plot element handle that need to be processed</param>
        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            e.Handle.Move(e.TrackingOffset);
            LinearPlotGate plotGate = e.Handle.Element as LinearPlotGate;

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // The action carries absolute X0, X1 and Y values taken after the handle
                    // moved. Later steps replace earlier ones instead of adding up.
                    Tool.ExecuteCancellableOperation(new ModifyLinearGateAction(SelectedGate, plotGate.X0, plotGate.X1, plotGate.Y, !DefiningNewItem));
                    break;

                case TrackEventType.Tracking:
                    Tool.ExecuteCancellableOperation(new ModifyLinearGateAction(SelectedGate, plotGate.X0, plotGate.X1, plotGate.Y, false));
                    break;

                case TrackEventType.TrackingButtonUp:
                case TrackEventType.TrackingButtonDown:
                    Tool.ExecuteCancellableOperation(new ModifyLinearGateAction(SelectedGate, plotGate.X0, plotGate.X1, plotGate.Y, false));
                    e.Layer.StopTrackingElementHandle();
                    break;

                case TrackEventType.EndTracking:
                    // A new full-height gate that was placed without any drag is cancelled, so a
                    // bare click leaves no empty gate behind. An existing gate, a moved gate or a
                    // partial segment is always committed.
                    if ((!DefiningNewItem) || e.HasMoved || (plotGate.Segment != VerticalSegment.None))
                    {
                        // Normalize is requested only on the committed action. Intermediate
                        // tracking steps keep the raw X0 and X1 order while dragging.
                        Tool.FinishCancellableOperation(new ModifyLinearGateAction(SelectedGate, plotGate.X0, plotGate.X1, plotGate.Y, false) { Normalize = true });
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
