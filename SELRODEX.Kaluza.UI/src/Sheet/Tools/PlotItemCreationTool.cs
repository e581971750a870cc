/*
 * Keeps the view's cursor in step with the active SheetTool and manages when that tool ends. On
 * construction and on each mouse move it picks either the normal cursor name or the "No" cursor
 * name. The "No" cursor shows when no item is under the pointer, when the item does not support
 * the tool, or when the zoom-out, pan or auto gate checks fail. With AutoGate active, each move
 * over a scatter, density or histogram plot builds a fresh AutoGateTool and stores a preview
 * outline on that plot layer. Mouse up switches back to Selection unless Shift is held, a
 * right-click cancels the tool, and pan and zoom tools leave command queries unhandled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Threading;

using SELRODEX.Kaluza.UI.Sheet.SheetItems;

using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    /// <summary>
    /// Holds no state of its own. Every decision reads SheetPresenter.CurrentSheetToolType at the
    /// moment of the event, so a tool change made elsewhere takes effect on the next event.
    /// </summary>
    public class PlotItemCreationTool : BaseSheetTool
    {
        #region Cursor Handling
        /// <summary>
        /// Maps a tool to its cursor resource name. Several tools share a cursor, and an unmapped
        /// tool throws.
        /// </summary>
        public static String GetToolCursorName(SheetTool tool)
        {
            // BasicLine and both cell cycle peak tools reuse "Linear", and RectangleFrame reuses
            // "Rectangle". Only ArrowLine gets a name, "ShapeArrow", that differs from its enum
            // member.
            switch (tool)
            {
                case SheetTool.Vertical:
                    return "Vertical";
                case SheetTool.Linear:
                    return "Linear";
                case SheetTool.Rectangle:
                    return "Rectangle";
                case SheetTool.Polygon:
                    return "Polygon";
                case SheetTool.Quadrant:
                    return "Quadrant";
                case SheetTool.Hinged:
                    return "Hinged";
                case SheetTool.Ellipse:
                    return "Ellipse";
                case SheetTool.Annotation:
                    return "Annotation";
                case SheetTool.Freehand:
                    return "Freehand";
                case SheetTool.Marker:
                    return "Marker";
                case SheetTool.ZoomIn:
                    return "ZoomIn";
                case SheetTool.ZoomOut:
                    return "ZoomOut";
                case SheetTool.PanTool:
                    return "Pan";
                case SheetTool.AutoGate:
                    return "AutoGate";

                case SheetTool.BasicLine:
                    return "Linear";
                case SheetTool.ArrowLine:
                    return "ShapeArrow";
                case SheetTool.RectangleFrame:
                    return "Rectangle";
                case SheetTool.CellCycleG1Peak:
                case SheetTool.CellCycleG2Peak:
                    return "Linear";
            }
            // Any tool without a case reaches this throw, Selection among them. Callers must
            // therefore ask only while a listed tool is active.
            throw new ArgumentOutOfRangeException("tool", "No cursor available.");
        }

        /// <summary>
        /// The variant shown where the tool cannot act. It must list the same tools as
        /// GetToolCursorName.
        /// </summary>
        public static String GetToolNoCursorName(SheetTool tool)
        {
            // Each result is the GetToolCursorName result with "No" appended. For example,
            // ArrowLine gives "ShapeArrow" there and "ShapeArrowNo" here, and PanTool gives "Pan"
            // and "PanNo".
            switch (tool)
            {
                case SheetTool.Vertical:
                    return "VerticalNo";
                case SheetTool.Linear:
                    return "LinearNo";
                case SheetTool.Rectangle:
                    return "RectangleNo";
                case SheetTool.Polygon:
                    return "PolygonNo";
                case SheetTool.Quadrant:
                    return "QuadrantNo";
                case SheetTool.Hinged:
                    return "HingedNo";
                case SheetTool.Ellipse:
                    return "EllipseNo";
                case SheetTool.Annotation:
                    return "AnnotationNo";
                case SheetTool.Freehand:
                    return "FreehandNo";
                case SheetTool.Marker:
                    return "MarkerNo";
                case SheetTool.ZoomIn:
                    return "ZoomInNo";
                case SheetTool.ZoomOut:
                    return "ZoomOutNo";
                case SheetTool.PanTool:
                    return "PanNo";
                case SheetTool.AutoGate:
                    return "AutoGateNo";

                case SheetTool.BasicLine:
                    return "LinearNo";
                case SheetTool.ArrowLine:
                    return "ShapeArrowNo";
                case SheetTool.RectangleFrame:
                    return "RectangleNo";
                case SheetTool.CellCycleG1Peak:
                case SheetTool.CellCycleG2Peak:
                    return "LinearNo";
            }
            // As with the normal names, any unlisted tool throws here, so both lookups fail for
            // the same set of tools.
            throw new ArgumentOutOfRangeException("tool", "No cursor available.");
        }
        #endregion

        /// <summary>
        /// The cursor lookup throws for unlisted tools, so the presenter must already hold a listed
        /// tool type before this constructor runs.
        /// </summary>
        public PlotItemCreationTool(SheetBaseView sheet)
            : base(sheet)
        {
            // Setting the cursor here shows the tool's cursor before the first mouse move.
            KaluzaCursors.CurrentCursors.SetCursor(View, GetToolCursorName(SheetPresenter.CurrentSheetToolType));
        }

        public override void OnMouseMove(MouseEventArgs e)
        {
            // Walks up from the element under the pointer to the nearest sheet item view. The
            // result is null over empty sheet space, which leads to the "No" cursor below.
            var hitSheetItemView = VisualTreeUtilities.FindVisualParent<BaseSheetItemView>(e.OriginalSource as DependencyObject);
            // Only items that support the active tool get a live cursor; elsewhere the "No" cursor
            // shows.
            if ((hitSheetItemView != null) && (hitSheetItemView.Presenter.SupportsActiveTool == true))
            {
                // Only reached when the hit item supports the active tool. The helper may still
                // pick the "No" cursor for tool-specific reasons.
                HandleCurrentSheetTool(hitSheetItemView, e);
            }
            else
            {
                KaluzaCursors.CurrentCursors.SetCursor(
                    View, GetToolNoCursorName(SheetPresenter.CurrentSheetToolType));
            }
            // Runs after the cursor is chosen, on every move, whichever branch was taken.
            base.OnMouseMove(e);
        }

        /// <summary>
        /// Assigns cursors if current tool is a pan, zoom or AutoGate tool.
        /// </summary>
        private void HandleCurrentSheetTool(BaseSheetItemView bsi, MouseEventArgs e)
        {
            // Zoom-out, pan and auto gate need checks beyond SupportsActiveTool. Every other tool
            // gets its normal cursor in the final else.
            if (SheetPresenter.CurrentSheetToolType == SheetTool.ZoomOut)
            {
                // Zoom-out is offered only on items that already have zoom markers to undo.
                if (bsi.Presenter.Node.Item.ZoomMarkers.GetCount() == 0)
                {
                    KaluzaCursors.CurrentCursors.SetCursor(View,
                        GetToolNoCursorName(SheetPresenter.CurrentSheetToolType));
                }
                else
                {
                    KaluzaCursors.CurrentCursors.SetCursor(View,
                        GetToolCursorName(SheetPresenter.CurrentSheetToolType));
                }
            }
            else if (SheetPresenter.CurrentSheetToolType == SheetTool.PanTool)
            {
                // An item with PanEnable false shows the "No" pan cursor even though it supports
                // the pan tool.
                if (bsi.PanEnable == false)
                {
                    KaluzaCursors.CurrentCursors.SetCursor(View,
                        GetToolNoCursorName(SheetPresenter.CurrentSheetToolType));
                }
                else
                {
                    KaluzaCursors.CurrentCursors.SetCursor(View,
                        GetToolCursorName(SheetPresenter.CurrentSheetToolType));
                }
            }
            else if (SheetPresenter.CurrentSheetToolType == SheetTool.AutoGate)
            {
                // This cast requires the hit view to be a PlotSheetItemView whenever AutoGate is
                // active. The layer decides which outline path is used.
                PlotLayer layer = ((PlotSheetItemView)bsi).PlotDisplay.PlotSurface.PlotLayer;

                if (layer is ScatterPlot || layer is DensityPlot)
                {
                    ImageParameterPlot plotObject = layer as ImageParameterPlot;
                    PlotSurfaceLayout plotLayout =
                        ((PlotSheetItemView)bsi).PlotDisplay.PlotSurface.GetLayout();

                    // The helper sets the cursor and the outline itself, so its true or false
                    // result is not needed here.
                    HandleAutoGateCreationTool(plotObject, plotLayout, e);
                }
                else if (layer is Histogram)
                {
                    Histogram hg = layer as Histogram;
                    KaluzaCursors.CurrentCursors.SetCursor(View,
                        GetToolCursorName(SheetPresenter.CurrentSheetToolType));

                    // The position is relative to the element directly under the pointer, so the
                    // bounds check below is made in that element's coordinates.
                    Point curPos = e.MouseDevice.GetPosition(e.MouseDevice.DirectlyOver);
                    PlotSurfaceLayout plotLayout =
                        ((PlotSheetItemView)bsi).PlotDisplay.PlotSurface.GetLayout();

                    Rect bounds = new Rect(new Point(0, 0), new Point(plotLayout.W2, plotLayout.H2));
                    // The outline is computed only while the pointer is over the histogram element
                    // within its plot area. Otherwise any stale outline is cleared.
                    if (!bounds.Contains(curPos) || !(e.MouseDevice.DirectlyOver is Histogram))
                    {
                        KaluzaCursors.CurrentCursors.SetCursor(View,
                        GetToolNoCursorName(SheetPresenter.CurrentSheetToolType));
                        // Clearing the outline and redrawing removes the preview left by an
                        // earlier move.
                        hg.ClusterOutline = null;
                        hg.InvalidateVisual();
                        hg.UpdateLayout();
                        return;
                    }

                    // Maps pixels to logical channel units. Example: a maximum of 1024 with W2 =
                    // 341 gives xScale = 3.
                    double xScale = (Constants.MaximumLogicalValue - 1) / plotLayout.W2;
                    // The vertical scale maps the plot height onto the same logical range as the
                    // horizontal scale.
                    double yScale = (Constants.MaximumLogicalValue - 1) / plotLayout.H2;

                    Point mousePosition = new Point(curPos.X * xScale, curPos.Y * yScale);
                    // A new tool is built on every move. Its sensitivity and movement coefficients
                    // are read from user settings each time, so changed options apply on the next
                    // move.
                    var autoGate = new AutoGateTool();
                    autoGate.ExtentCoefficient = Properties.Settings.Default.User_Options_AutoGate_Sensitivity;
                    autoGate.TrackingCoefficient = Properties.Settings.Default.User_Options_AutoGate_Movement;
                    Point[] outline = autoGate.GetGatePointsForHitogram(hg.Data, mousePosition);

                    // A null result means the tool found nothing to outline at this point, so the
                    // stale preview is removed.
                    if (outline == null)
                    {
                        hg.ClusterOutline = null;
                        hg.InvalidateVisual();
                        hg.UpdateLayout();
                        return;
                    }
                    List<Point> polygonPoints = new List<Point>();
                    foreach (Point pt in outline)
                    {
                        // The histogram outline keeps only X from the tool and draws at the
                        // cursor's Y, so it appears as a horizontal span.
                        Point newPt = new Point(pt.X / xScale, curPos.Y);
                        // Dividing by the scale undoes the mapping above. Example: with xScale 3,
                        // an outline X of 300 returns to pixel 100.
                        polygonPoints.Add(newPt);
                    }
                    // The tool instance is kept on the histogram along with the outline and the
                    // AutoGateMode flag, so all three describe the same preview.
                    hg.AutoGateToolInstance = autoGate;
                    hg.AutoGateMode = true;
                    hg.ClusterOutline = polygonPoints.ToArray();
                    hg.InvalidateVisual();
                    hg.UpdateLayout();
                }
                else
                {
                    // Plot layers other than scatter, density and histogram get the "No" cursor,
                    // and no outline is changed.
                    KaluzaCursors.CurrentCursors.SetCursor(View,
                        GetToolNoCursorName(SheetPresenter.CurrentSheetToolType));
                    return;
                }
            }
            else
            {
                // Tools without extra checks show their normal cursor over any item that supports
                // them.
                KaluzaCursors.CurrentCursors.SetCursor(View,
                    GetToolCursorName(SheetPresenter.CurrentSheetToolType));
            }
        }
        /// <summary>
        /// Handles automated gate creation tool
        /// </summary>

        private bool HandleAutoGateCreationTool(ImageParameterPlot plotObject
            , PlotSurfaceLayout plotLayout, MouseEventArgs e)
        {
            // Sets the normal cursor first. The check below replaces it with the "No" cursor when
            // the pointer is off the plot image.
            KaluzaCursors.CurrentCursors.SetCursor(View,
                        GetToolCursorName(SheetPresenter.CurrentSheetToolType));

            Point curPos = e.MouseDevice.GetPosition(e.MouseDevice.DirectlyOver);
            Rect bounds = new Rect(new Point(0, 0), new Point(plotLayout.W2, plotLayout.H2));
            // The pointer must be directly over the plot's Image inside the W2 by H2 area. Over
            // axes, labels or margins the preview is cleared.
            if (!bounds.Contains(curPos) || !(e.MouseDevice.DirectlyOver is System.Windows.Controls.Image))
            {
                KaluzaCursors.CurrentCursors.SetCursor(View, GetToolNoCursorName(SheetPresenter.CurrentSheetToolType));
                plotObject.ClusterOutline = null;
                plotObject.InvalidateVisual();
                plotObject.UpdateLayout();
                // Returns false whenever no outline is stored and true only after a new outline is
                // set.
                return false;
            }

            // Pixel to data-map cell scale. Example: Size 256 and W2 = 512 give 0.5.
            double xScale = (double)plotObject.Size / plotLayout.W2;
            // Both axes divide the same Size, so the data map has the same cell count along X and
            // Y.
            double yScale = (double)plotObject.Size / plotLayout.H2;

            // X and Y are swapped going in and swapped back below, because the data map is indexed
            // row (Y) first.
            Point mousePosition = new Point(curPos.Y * yScale, curPos.X * xScale);
            var autoGate = new AutoGateTool();
            autoGate.ExtentCoefficient = Properties.Settings.Default.User_Options_AutoGate_Sensitivity;
            autoGate.TrackingCoefficient = Properties.Settings.Default.User_Options_AutoGate_Movement;
            // The map, its size and the swapped cell position go to the dot-plot variant of the
            // gate search.
            Point[] outline = autoGate.GetGatePointsForDot(plotObject.DataMapWithHeight,
                plotObject.Size, mousePosition);
            if (outline == null)
            {
                // No outline was found at this cell, so any earlier preview is removed.
                plotObject.ClusterOutline = null;
                plotObject.InvalidateVisual();
                return false;
            }
            List<Point> polygonPoints = new List<Point>();
            foreach (Point pt in outline)
            {
                // Undoes the swap and the scale together. Example: Size 256 and W2 512 give xScale
                // 0.5, so an outline cell column of 100 maps back to pixel X 200.
                Point newPt = new Point(pt.Y / xScale, pt.X / yScale);
                polygonPoints.Add(newPt);
            }
            // As in the histogram path, the tool, the mode flag and the outline are stored
            // together on the plot.
            plotObject.AutoGateToolInstance = autoGate;
            plotObject.AutoGateMode = true;
            plotObject.ClusterOutline = polygonPoints.ToArray();
            plotObject.InvalidateVisual();
            return true;
        }

        public override void OnMouseUp(MouseButtonEventArgs e)
        {
            // Null when the button is released over empty sheet space. For zoom-out this also
            // reverts to Selection.
            var hitSheetItemView = VisualTreeUtilities.FindVisualParent<BaseSheetItemView>(e.OriginalSource as DependencyObject);
            // Without Shift, any tool other than zoom-out reverts to selection after one use.
            // Zoom-out stays on while the clicked item has markers left, and Shift keeps any tool
            // for repeated use.
            if (ModifierKeys.Shift != (Keyboard.Modifiers & ModifierKeys.Shift))
            {
                if (SheetPresenter.CurrentSheetToolType == SheetTool.ZoomOut)
                {
                    // The null test comes first, so the zoom markers are only read when an item
                    // was actually hit.
                    if ((hitSheetItemView == null)
                        || (hitSheetItemView.Presenter.Node.Item.ZoomMarkers.GetCount() == 0))
                    {
                        SheetPresenter.CurrentSheetToolType = SheetTool.Selection;
                        // Removes the tool cursor set on the view, so the selection tool starts
                        // with the default cursor.
                        KaluzaCursors.CurrentCursors.ClearCursor(View);
                    }
                }
                else
                {
                    SheetPresenter.CurrentSheetToolType = SheetTool.Selection;
                    KaluzaCursors.CurrentCursors.ClearCursor(View);
                }
            }
            // Runs on every release, after any tool switch has been made.
            base.OnMouseUp(e);
        }

        public override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            // Only right-button presses are handled here. Other buttons pass straight to the base
            // handler.
            if (e.ChangedButton == MouseButton.Right)
            {
                // Right-click while left-dragging with pan is part of the pan gesture, so the tool
                // is kept.
                if (e.LeftButton == MouseButtonState.Pressed && SheetPresenter.CurrentSheetToolType == SheetTool.PanTool)
                {
                    // Returns right after the base call, so the pan tool and its cursor are left
                    // unchanged.
                    base.OnPreviewMouseDown(e);
                    return;
                }

                // Any other right-click cancels the creation tool.
                SheetPresenter.CurrentSheetToolType = SheetTool.Selection;
                // Dropping the view's cursor shows the default cursor for the selection tool.
                View.Cursor = null;
            }

            // The right-click still reaches the base handler after the switch, so normal
            // right-click handling continues.
            base.OnPreviewMouseDown(e);
        }

        internal override void OnCanExecuteCommand(CanExecuteRoutedEventArgs e)
        {
            // The base class decides first. The check below only overrides its result for pan and
            // zoom tools.
            base.OnCanExecuteCommand(e);
            // For pan and zoom tools, commands stay unhandled so they can route on to other
            // handlers.
            if (SheetPresenter.CurrentSheetToolType == SheetTool.PanTool ||
                SheetPresenter.CurrentSheetToolType == SheetTool.ZoomIn ||
                SheetPresenter.CurrentSheetToolType == SheetTool.ZoomOut)
            {
                // Leaving the query unhandled lets it keep routing, so handlers further along can
                // answer it.
                e.Handled = false;
            }
        }
    }

}
