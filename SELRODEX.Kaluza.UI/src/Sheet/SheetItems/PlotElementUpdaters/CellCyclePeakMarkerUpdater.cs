/*
 * Turns drag events on the cell cycle peak marker into cancellable ModifyCellCyclePeakAction
 * operations on the sheet item's selection. Each event moves the handle, makes the marker visible
 * and passes its X0, X1 and Y to the action, always with true as the last argument. When a button
 * event stops tracking, the marker is hidden again. EndTracking commits only if the pointer moved,
 * and AbortTracking cancels.
 */
using System;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using KM = SELRODEX.Kaluza.Model;
using KP = SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    public class CellCyclePeakMarkerUpdater : IPlotElementUpdater
    {
        #region Fields
        private PlotInteractionTool Tool;
        private bool DefiningNewItem;
        private SheetItemSelection Selection;
        #endregion

        #region Constructor
        public CellCyclePeakMarkerUpdater(PlotInteractionTool tool,KP.PlotElementHandle handle, bool definingNewItem)
        {
            this.DefiningNewItem = definingNewItem;
            this.Tool = tool;
            // The selection covers the whole sheet item and is built from the presenter cast to
            // BaseSheetItemPresenter, a cast that throws InvalidCastException for any other
            // presenter type.
            Selection = new SheetItemSelection((BaseSheetItemPresenter)this.Tool.View.Presenter);
        }
        #endregion
        #region Update
        public void TrackPlotElement(KP.TrackHandleRoutedEventArgs e)
        {
            e.Handle.Move(e.TrackingOffset);
            KP.CellCyclePeakMarker cellCyclePeakMarker = e.Handle.Element as KP.CellCyclePeakMarker;
            // Visibility is set on every event, so the marker stays shown for the whole drag.
            cellCyclePeakMarker.IsVisible = true;

            switch (e.EventType)
            {
                case KP.TrackEventType.BeginTracking:
                    this.Tool.ExecuteCancellableOperation(new ModifyCellCyclePeakAction(Selection, cellCyclePeakMarker.X0, cellCyclePeakMarker.X1, cellCyclePeakMarker.Y, true));
                    break;
                case KP.TrackEventType.Tracking:
                    this.Tool.ExecuteCancellableOperation(new ModifyCellCyclePeakAction(Selection, cellCyclePeakMarker.X0, cellCyclePeakMarker.X1, cellCyclePeakMarker.Y, true));
                    break;
                case KP.TrackEventType.TrackingButtonUp:
                    this.Tool.ExecuteCancellableOperation(new ModifyCellCyclePeakAction(Selection, cellCyclePeakMarker.X0, cellCyclePeakMarker.X1, cellCyclePeakMarker.Y, true));
                    // Tracking stops right after the last position is recorded, and the marker is
                    // hidden again.
                    e.Layer.StopTrackingElementHandle();
                    cellCyclePeakMarker.IsVisible = false;
                    break;
                case KP.TrackEventType.TrackingButtonDown:
                    this.Tool.ExecuteCancellableOperation(new ModifyCellCyclePeakAction(Selection, cellCyclePeakMarker.X0, cellCyclePeakMarker.X1, cellCyclePeakMarker.Y, true));
                    e.Layer.StopTrackingElementHandle();
                    cellCyclePeakMarker.IsVisible = false;
                    break;
                case KP.TrackEventType.EndTracking:
                    // Unlike the annotation and ellipse updaters, this choice depends only on
                    // movement and not on whether a new item is being defined, so a drag that
                    // never moved always cancels.
                    if (e.HasMoved)
                    {
                        this.Tool.FinishCancellableOperation(new ModifyCellCyclePeakAction(Selection, cellCyclePeakMarker.X0, cellCyclePeakMarker.X1, cellCyclePeakMarker.Y, true));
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
                    // Any other event type throws.
                    throw new InvalidOperationException();
            }
        }
        #endregion
    }
}
