/*
 * Turns drag events on a plot's zoom-in marker into cancellable operations on the interaction
 * tool, for either a one-axis (linear) marker or a two-axis (rectangle) marker. The constructor
 * reads the marker model from the handle's element tag, records its type and builds the matching
 * selection object, which `TrackPlotElement` then reuses for every event of the drag. Begin and
 * tracking events push modify-marker actions carrying the marker's current coordinates. A button
 * press or release converts the marker's logical extents to world values, checks them against each
 * axis's measurement and scale, issues one zoom action per accepted axis, then stops tracking and
 * hides the marker. End and abort events only cancel the current operation in the cases described
 * below.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters
{
    /// <summary>
    /// Per-drag updater: one instance holds the marker type, selection and new-item flag for a
    /// single tracked marker, so all events of that drag see the same state.
    /// </summary>
    class ZoomMarkerUpdater : IPlotElementUpdater
    {
        /// <summary>
        /// True when this drag creates the marker rather than editing an existing one; it sets the
        /// flag passed on the begin event and decides whether an end without movement cancels.
        /// </summary>
        bool DefiningNewItem = false;
        /// <summary>
        /// Set only for linear markers; for a rectangle marker it stays null.
        /// </summary>
        LinearZoomMarkerSelection SelectedZoomInMarker;
        /// <summary>
        /// Set only for rectangle markers; for a linear marker it stays null.
        /// </summary>
        ZoomMarkerSelection SelectedRectZoomInMarker;
        PlotInteractionTool Tool;
        /// <summary>
        /// Stays None unless the constructor matches the model's type, and TrackPlotElement
        /// branches on this value alone.
        /// </summary>
        ZoomInMarkerType MarkerType = ZoomInMarkerType.None;

        /// <summary>
        /// The marker type is fixed here from the handle's model. A model that is neither Rectangle
        /// nor Linear leaves MarkerType at None, and tracking then does nothing beyond moving the
        /// handle and showing it.
        /// </summary>
        public ZoomMarkerUpdater(PlotInteractionTool tool, PlotElementHandle handle, bool definingNewMarker)
        {
            this.DefiningNewItem = definingNewMarker;
            this.Tool = tool;

            // The `as` cast yields null when the tag is not a ZoomInMarker, and reading `Type` on
            // the next line then throws a NullReferenceException.
            var zoomModel = handle.Element.Tag as ZoomInMarker;

            if (zoomModel.Type == ZoomInMarkerType.Rectangle)
            {
                this.MarkerType = ZoomInMarkerType.Rectangle;
                // The selection is built from the view's presenter and the model once here, and
                // every modify action of this drag refers to it.
                this.SelectedRectZoomInMarker = ZoomMarkerSelection.CreateMarkerSelection(this.Tool.View.Presenter, zoomModel);
            }
            else if (zoomModel.Type == ZoomInMarkerType.Linear)
            {
                this.MarkerType = ZoomInMarkerType.Linear;
                this.SelectedZoomInMarker = LinearZoomMarkerSelection.CreateMarkerSelection(this.Tool.View.Presenter, zoomModel);
            }
        }

        public void TrackPlotElement(TrackHandleRoutedEventArgs e)
        {
            // The handle is moved before anything reads the marker, so the coordinates used below
            // already include this event's offset.
            e.Handle.Move(e.TrackingOffset);
            PlotZoomInMarker marker = e.Handle.Element as PlotZoomInMarker;
            // Shown on every event, including the button events that hide it again further down
            // once the zoom has been issued.
            marker.IsVisible = true;

            if (this.MarkerType == ZoomInMarkerType.Linear)
            {
                switch (e.EventType)
                {
                    case TrackEventType.BeginTracking:
                        // The final boolean is true only on the begin event of an existing marker;
                        // a new marker and every later tracking step pass false.
                        Tool.ExecuteCancellableOperation(new ModifyLinearZoomInMarkerAction(SelectedZoomInMarker, marker.X0, marker.X1, marker.Y, !DefiningNewItem));
                        break;
                    case TrackEventType.Tracking:
                        Tool.ExecuteCancellableOperation(new ModifyLinearZoomInMarkerAction(SelectedZoomInMarker, marker.X0, marker.X1, marker.Y, false));
                        break;
                    // A press and a release are handled alike: either one ends the gesture and
                    // applies the zoom.
                    case TrackEventType.TrackingButtonUp:
                    case TrackEventType.TrackingButtonDown:
                        {
                            // The zoom target is the host's sheet item, identified by its worklist
                            // entry index and sheet. `ol` collects the measurement names the zoom
                            // action applies to.
                            SheetItemSelection ss = new SheetItemSelection(Tool.Host.WorklistEntryIndex, Tool.Host.Sheet);
                            List<string> ol = new List<string>();

                            // For other plot types no zoom action is issued, but tracking is still
                            // stopped and the marker hidden below.
                            if (this.Tool.View.PlotDisplay.PlotType == PlotType.Histogram || this.Tool.View.PlotDisplay.PlotType == PlotType.Scatter || this.Tool.View.PlotDisplay.PlotType == PlotType.Density)
                            {
                                LinearZoomInMarker linearZoomInMarker = marker.Tag as LinearZoomInMarker;
                                // Normalize runs before X0 and X1 are read, so the world values
                                // come from the normalized extents.
                                linearZoomInMarker.Normalize();

                                // Logical marker positions are mapped through the marker's current
                                // axis; the results are stored on the model and also passed to the
                                // zoom action.
                                double worldX0 = linearZoomInMarker.CurrentAxis.LogicalToWorld(linearZoomInMarker.X0);
                                double worldX1 = linearZoomInMarker.CurrentAxis.LogicalToWorld(linearZoomInMarker.X1);

                                linearZoomInMarker.WorldX0 = worldX0;
                                linearZoomInMarker.WorldX1 = worldX1;

                                // Time and index-sort axes count as Linear for validation. An X
                                // axis of none of the listed types leaves the scale at Unknown.
                                Scale scale = Scale.Unknown;

                                if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LogarithmicAxis)
                                {
                                    scale = Scale.Logarithmic;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LinearAxis)
                                {
                                    scale = Scale.Linear;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LogicleAxis)
                                {
                                    scale = Scale.Logicle;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is TimeAxis)
                                {
                                    scale = Scale.Linear;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is IndexSortAxis)
                                {
                                    scale = Scale.Linear;
                                }

                                // When the range fails the check, the operation is cancelled and
                                // the method returns before StopTrackingElementHandle, so the
                                // handle keeps being tracked and the marker stays visible.
                                bool isValid = MouseUtilities.CheckPositionValid(linearZoomInMarker.CurrentAxis.Measurement, worldX0, worldX1, scale);

                                if (isValid == false)
                                {
                                    Tool.CancelCurrentOperation();
                                    return;
                                }

                                ol.Add(linearZoomInMarker.CurrentAxis.Measurement.Name);

                                // This chain has no Logicle test. Logicle axes, and any axis type
                                // not matched here, fall through to the final else, which uses the
                                // measurement's Logicle coefficients.
                                if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LogarithmicAxis)
                                {
                                    Tool.ExecuteCancellableOperation(new SetLogZoomAction(ss, ol, worldX0, worldX1, false));
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LinearAxis)
                                {
                                    Tool.ExecuteCancellableOperation(new SetLinearZoomAction(ss, ol, worldX0, worldX1, false));
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is TimeAxis)
                                {
                                    Tool.ExecuteCancellableOperation(new SetLinearZoomAction(ss, ol, worldX0, worldX1, false));
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is IndexSortAxis)
                                {
                                    // Index-sort ranges are widened outward to whole indices, e.g.
                                    // 2.3..5.6 becomes 2..6.
                                    Tool.ExecuteCancellableOperation(new SetLinearZoomAction(ss, ol, Math.Floor(worldX0), Math.Ceiling(worldX1), false));
                                }
                                else
                                {
                                    // Decades and width come from the measurement's Logicle
                                    // coefficients; the `as` casts give null, and then an
                                    // exception, if that entry is of another type.
                                    double decades = (linearZoomInMarker.CurrentAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Decades;
                                    double width = (linearZoomInMarker.CurrentAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Width;
                                    
                                    Tool.ExecuteCancellableOperation(new SetLogicleZoomAction(ss, ol, worldX0, worldX1, decades, width, false));
                                }
                            }

                        }
                        // Reached after the zoom actions, or directly for plot types that take no
                        // zoom. It ends handle tracking so no further events of this drag arrive.
                        e.Layer.StopTrackingElementHandle();
                        (e.Handle.Element as PlotZoomInMarker).IsVisible = false;
                        break;
                    case TrackEventType.EndTracking:
                        // Only a drag that creates a marker can be cancelled here: if the handle
                        // never moved, the pending creation is cancelled. An edit of an existing
                        // marker leaves its operations in place.
                        if (DefiningNewItem == true)
                        {
                            if (e.HasMoved == true)
                            { // the new item was beyond a minimum extent. Should have been checked by the event provider
                            }
                            else // cancel
                                Tool.CancelCurrentOperation();
                        }
                        break;
                    case TrackEventType.AbortTracking:
                        // An aborted drag cancels the current operation whatever kind of marker is
                        // being defined.
                        Tool.CancelCurrentOperation();
                        break;
                    default:
                        // Any event type not listed above is rejected with an exception.
                        throw new InvalidOperationException();
                }
            }
            else if (this.MarkerType == ZoomInMarkerType.Rectangle)
            {

                // The rectangle branch reads both X and Y extents, so the marker element is taken
                // as a PlotRectZoomInMarker.
                PlotRectZoomInMarker rectMarker = marker as PlotRectZoomInMarker;

                switch (e.EventType)
                {
                    case TrackEventType.BeginTracking:
                        // Same rule for the boolean as the linear branch, but here it comes
                        // second, before the four coordinates.
                        Tool.ExecuteCancellableOperation(new ModifyRectZoomInMarkerAction(SelectedRectZoomInMarker, !DefiningNewItem, rectMarker.X0, rectMarker.Y0, rectMarker.X1, rectMarker.Y1));
                        break;
                    case TrackEventType.Tracking:
                        Tool.ExecuteCancellableOperation(new ModifyRectZoomInMarkerAction(SelectedRectZoomInMarker, false, rectMarker.X0, rectMarker.Y0, rectMarker.X1, rectMarker.Y1));
                        break;
                    case TrackEventType.TrackingButtonUp:
                    case TrackEventType.TrackingButtonDown:
                        {
                            SheetItemSelection ss = new SheetItemSelection(Tool.Host.WorklistEntryIndex, Tool.Host.Sheet);
                            List<string> ol = new List<string>();

                            // Rectangle zoom applies only to Density and Scatter plots. Other plot
                            // types just stop tracking and hide the marker.
                            if (this.Tool.View.PlotDisplay.PlotType == PlotType.Density || this.Tool.View.PlotDisplay.PlotType == PlotType.Scatter)
                            {
                                RectangleZoomInMarker rmarker = marker.Tag as RectangleZoomInMarker;
                                rmarker.Normalize();

                                // X extents go through CurrentAxis and Y extents through
                                // CurrentYAxis, so each dimension uses its own axis mapping.
                                double worldX0 = rmarker.CurrentAxis.LogicalToWorld(rmarker.X0);
                                double worldX1 = rmarker.CurrentAxis.LogicalToWorld(rmarker.X1);

                                double worldY0 = rmarker.CurrentYAxis.LogicalToWorld(rmarker.Y0);
                                double worldY1 = rmarker.CurrentYAxis.LogicalToWorld(rmarker.Y1);

                                // Same axis-to-scale mapping as in the linear branch, applied to
                                // the X axis.
                                Scale xscale = Scale.Unknown;
                                if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LogarithmicAxis)
                                {
                                    xscale = Scale.Logarithmic;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LinearAxis)
                                {
                                    xscale = Scale.Linear;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LogicleAxis)
                                {
                                    xscale = Scale.Logicle;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is TimeAxis)
                                {
                                    xscale = Scale.Linear;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is IndexSortAxis)
                                {
                                    xscale = Scale.Linear;
                                }

                                // Validity is computed first and used later; a missing X
                                // measurement cancels and returns right after this line.
                                bool xisValid = MouseUtilities.CheckPositionValid(rmarker.CurrentAxis.Measurement, worldX0, worldX1, xscale);

                                if (rmarker.CurrentAxis.Measurement == null)
                                {
                                    Tool.CancelCurrentOperation();
                                    return;
                                }      
                                
                                // All four world values are stored on the model before either zoom
                                // is issued, even when one axis is then rejected.
                                rmarker.WorldX0 = worldX0;
                                rmarker.WorldX1 = worldX1;
                                rmarker.WorldY0 = worldY0;
                                rmarker.WorldY1 = worldY1;

                                // Each axis is zoomed on its own, so a valid X range is applied
                                // even if the Y range is later rejected.
                                if (xisValid)
                                {
                                    ol.Add(rmarker.CurrentAxis.Measurement.Name);

                                    if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LogarithmicAxis)
                                    {
                                        Tool.ExecuteCancellableOperation(new SetLogZoomAction(ss, ol, worldX0, worldX1, false));
                                    }
                                    else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LinearAxis)
                                    {
                                        Tool.ExecuteCancellableOperation(new SetLinearZoomAction(ss, ol, worldX0, worldX1, false));
                                    }
                                    else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is LogicleAxis)
                                    {
                                        // Unlike the linear branch, Logicle is tested explicitly
                                        // here, and an X axis of an unmatched type issues no X
                                        // action.
                                        double decades = (rmarker.CurrentAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Decades;
                                        double width = (rmarker.CurrentAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Width;

                                        Tool.ExecuteCancellableOperation(new SetLogicleZoomAction(ss, ol, worldX0, worldX1, decades, width, false));
                                    }
                                    else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is TimeAxis)
                                    {
                                        Tool.ExecuteCancellableOperation(new SetLinearZoomAction(ss, ol, worldX0, worldX1, false));
                                    }
                                    else if (this.Tool.View.PlotDisplay.PlotSurface.XAxis1 is IndexSortAxis)
                                    {
                                        Tool.ExecuteCancellableOperation(new SetLinearZoomAction(ss, ol, Math.Floor(worldX0), Math.Ceiling(worldX1), false));
                                    }
                                }
                                // Cleared so that the list holds only the Y measurement name when
                                // the Y action is built.
                                ol.Clear();

                                // Same scale mapping again, this time read from the Y axis.
                                Scale yscale = Scale.Unknown;
                                if (this.Tool.View.PlotDisplay.PlotSurface.YAxis1 is LogarithmicAxis)
                                {
                                    yscale = Scale.Logarithmic;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.YAxis1 is LinearAxis)
                                {
                                    yscale = Scale.Linear;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.YAxis1 is LogicleAxis)
                                {
                                    yscale = Scale.Logicle;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.YAxis1 is TimeAxis)
                                {
                                    yscale = Scale.Linear;
                                }
                                else if (this.Tool.View.PlotDisplay.PlotSurface.YAxis1 is IndexSortAxis)
                                {
                                    yscale = Scale.Linear;
                                }

                                // As for X, validity is computed before the null check on the Y
                                // measurement.
                                bool yisValid = MouseUtilities.CheckPositionValid(rmarker.CurrentYAxis.Measurement, worldY0, worldY1, yscale);

                                if (rmarker.CurrentYAxis.Measurement == null)
                                {
                                     Tool.CancelCurrentOperation();
                                     return;
                                }      

                                // Outcomes: both axes valid gives two zoom actions; only one valid
                                // gives that axis alone; neither valid cancels and returns with
                                // tracking still active.
                                if (yisValid)
                                {
                                    ol.Add(rmarker.CurrentYAxis.Measurement.Name);

                                    if (this.Tool.View.PlotDisplay.PlotSurface.YAxis1 is LogarithmicAxis)
                                    {
                                        Tool.ExecuteCancellableOperation(new SetLogZoomAction(ss, ol, worldY0, worldY1, false));
                                    }
                                    else if (this.Tool.View.PlotDisplay.PlotSurface.YAxis1 is LinearAxis)
                                    {
                                        Tool.ExecuteCancellableOperation(new SetLinearZoomAction(ss, ol, worldY0, worldY1, false));
                                    }
                                    else if (this.Tool.View.PlotDisplay.PlotSurface.YAxis1 is LogicleAxis)
                                    {
                                        double decades = (rmarker.CurrentYAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Decades;
                                        double width = (rmarker.CurrentYAxis.Measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients).Width;

                                        Tool.ExecuteCancellableOperation(new SetLogicleZoomAction(ss, ol, worldY0, worldY1, decades, width, false));
                                    }
                                    else if (this.Tool.View.PlotDisplay.PlotSurface.YAxis1 is TimeAxis)
                                    {
                                        Tool.ExecuteCancellableOperation(new SetLinearZoomAction(ss, ol, worldY0, worldY1, false));
                                    }
                                    else if (this.Tool.View.PlotDisplay.PlotSurface.YAxis1 is IndexSortAxis)
                                    {
                                        Tool.ExecuteCancellableOperation(new SetLinearZoomAction(ss, ol, Math.Floor(worldY0), Math.Ceiling(worldY1), false));
                                    }
                                }
                                else if (xisValid == false)
                                {
                                    Tool.CancelCurrentOperation();
                                    return;
                                }
                            
                            }

                            // Reached whenever at least one axis produced a zoom action, or the
                            // plot type takes no zoom; the marker is then hidden.
                            e.Layer.StopTrackingElementHandle();
                            (e.Handle.Element as PlotZoomInMarker).IsVisible = false;

                            break;
                        }
                    case TrackEventType.EndTracking:
                        // Same rule as the linear branch: a new marker whose handle never moved is
                        // cancelled, and edits of existing markers are left as they are.
                        if (DefiningNewItem == true)
                        {
                            if (e.HasMoved == true)
                            { // the new item was beyond a minimum extent. Should have been checked by the event provider
                            }
                            else // cancel
                                Tool.CancelCurrentOperation();
                        }
                        break;
                    case TrackEventType.AbortTracking:
                        // An abort cancels whatever operation the drag had started, for new and
                        // existing markers alike.
                        Tool.CancelCurrentOperation();
                        break;
                    default:
                        // Unknown event types throw, matching the linear branch.
                        throw new InvalidOperationException();
                }
            
            }
        }
    }
}
