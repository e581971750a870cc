/*
 * Turns drag events on an annotation handle into cancellable ModifyAnnotationPositionAction
 * operations on the selected annotation. Each event first moves the handle, then reads the plot
 * annotation's X0, Y0, X1 and Y1 and passes them to the action. Begin, tracking and button events
 * execute the operation, EndTracking finishes or cancels it, and AbortTracking cancels it.
 */
using SELRODEX.Kaluza.UI.Sheet.Actions;
using KM = SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using System;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    class AnnotationUpdater : IPlotElementUpdater
    {
        #region Fields

        private bool DefiningNewItem;

        private PlotInteractionTool Tool;

        private AnnotationSelection SelectedAnnotation;

        #endregion

        #region Constructor

        /// <summary>
        /// The selection is built once from the model annotation in the handle element's Tag and
        /// the view's presenter, and every action of this drag reuses it.
        /// </summary>
        public AnnotationUpdater(PlotInteractionTool tool, PlotElementHandle handle, bool newItem)
        {
            this.DefiningNewItem = newItem;
            this.Tool = tool;
            KM.Annotation modelAnnotation = handle.Element.Tag as KM.Annotation;
            this.SelectedAnnotation = AnnotationSelection.CreateAnnotationSelection(modelAnnotation, this.Tool.View.Presenter);
        }

        #endregion

        #region Update

        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            // The handle is moved before the coordinates are read, so each action carries the
            // position after this event's offset, including on EndTracking.
            e.Handle.Move(e.TrackingOffset);
            PlotAnnotation plotAnnotation = e.Handle.Element as PlotAnnotation;

            switch (e.EventType)
            {
                case TrackEventType.BeginTracking:
                    // Only the first action of a drag passes true as the second argument, and only
                    // when an existing annotation is edited; later actions pass false.
                    this.Tool.ExecuteCancellableOperation(new ModifyAnnotationPositionAction(this.SelectedAnnotation, !this.DefiningNewItem, plotAnnotation.X0, plotAnnotation.Y0, plotAnnotation.X1, plotAnnotation.Y1));
                    break;

                case TrackEventType.Tracking:
                    this.Tool.ExecuteCancellableOperation(new ModifyAnnotationPositionAction(this.SelectedAnnotation, false, plotAnnotation.X0, plotAnnotation.Y0, plotAnnotation.X1, plotAnnotation.Y1));                   
                    break;

                case TrackEventType.TrackingButtonUp:
                // A button press or release during tracking records the latest position and then
                // stops tracking on the layer.
                case TrackEventType.TrackingButtonDown:
                    this.Tool.ExecuteCancellableOperation(new ModifyAnnotationPositionAction(this.SelectedAnnotation, false, plotAnnotation.X0, plotAnnotation.Y0, plotAnnotation.X1, plotAnnotation.Y1));                    
                    e.Layer.StopTrackingElementHandle();
                    break;

                case TrackEventType.EndTracking:
                    // A new annotation that never moved is dropped by cancelling; otherwise the
                    // final position is committed.
                    if (this.DefiningNewItem && !e.HasMoved)
                    {
                        this.Tool.CancelCurrentOperation();
                    }
                    else
                    {
                        this.Tool.FinishCancellableOperation(new ModifyAnnotationPositionAction(this.SelectedAnnotation, false, plotAnnotation.X0, plotAnnotation.Y0, plotAnnotation.X1, plotAnnotation.Y1));                        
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
