/*
 * Turns drag events on an ellipse gate handle into cancellable ModifyEllipseGateAction operations
 * carrying the plot gate's X, Y, A, B and Angle. Each event moves the handle first. Begin and
 * tracking events execute the operation, and button events also stop tracking. EndTracking either
 * cancels a new gate that never moved or finishes with Normalize set, and AbortTracking cancels.
 */
using System;
using System.Windows;

using SELRODEX.Kaluza.Plot;

using KM = SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    internal class EllipticalGateUpdater : IPlotElementUpdater
    {
        #region Fields

        private PlotInteractionTool Tool;

        private bool DefiningNewItem;


        private GateSelection SelectedGate;

        #endregion

        #region Constructor

        public EllipticalGateUpdater(PlotInteractionTool tool, PlotElementHandle handle, bool definingNewGate)
        {
            this.DefiningNewItem = definingNewGate;
            this.Tool = tool;
            KM.Gate modelGate = handle.Element.Tag as KM.Gate;         
            // The gate is identified by the host's worklist entry index, the model gate's data set
            // index and its name, all read once here; the handle element's Tag must therefore be a
            // KM.Gate with a DataSetRef.
            this.SelectedGate = new GateSelection(this.Tool.View.Presenter, this.Tool.View.Presenter.Host.WorklistEntryIndex, modelGate.DataSetRef.Index, modelGate.Name);
        }

        #endregion

        #region Update

        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            e.Handle.Move(e.TrackingOffset);
            EllipsePlotGate gate = e.Handle.Element as EllipsePlotGate;

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // The second argument is true only on the first action of a drag on an
                    // existing gate.
                    this.Tool.ExecuteCancellableOperation(new ModifyEllipseGateAction(this.SelectedGate, !this.DefiningNewItem, gate.X, gate.Y, gate.A, gate.B, gate.Angle));
                    break;

                case TrackEventType.Tracking:
                    this.Tool.ExecuteCancellableOperation(new ModifyEllipseGateAction(this.SelectedGate, false,gate.X, gate.Y, gate.A, gate.B, gate.Angle));                   
                    break;

                case TrackEventType.TrackingButtonUp:
                case TrackEventType.TrackingButtonDown:
                    // A button press or release records the latest shape and then stops tracking
                    // on the layer.
                    this.Tool.ExecuteCancellableOperation(new ModifyEllipseGateAction(this.SelectedGate,false,gate.X, gate.Y, gate.A, gate.B, gate.Angle));
                    e.Layer.StopTrackingElementHandle();
                    break;

                case TrackEventType.EndTracking:
                    if (this.DefiningNewItem && !e.HasMoved)
                    {
                        this.Tool.CancelCurrentOperation();
                    }
                    else
                    {
                        // Normalize is set only on the committing action; the intermediate actions
                        // leave it unset.
                        this.Tool.FinishCancellableOperation(new ModifyEllipseGateAction(this.SelectedGate, false, gate.X, gate.Y, gate.A, gate.B, gate.Angle) { Normalize = true });
                    }
                    break;

                case TrackEventType.AbortTracking:
                    this.Tool.CancelCurrentOperation();
                    break;

                default:
                    // Any other event type throws.
                    throw new InvalidOperationException();
            }          
        }

        #endregion
    }
}
