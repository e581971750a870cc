using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    ///   An interaction tool for radar plots.
    /// </summary>
    internal class RadarPlotInteractionTool : PlotTrackingTool
    {
        #region Constants

        /// <summary>
        ///   Defines the rate at which the zoom changes.
        /// </summary>
        private const double Zoom_Increment = 0.1;

        /// <summary>
        ///   Defines the time delta, below which, zoom actions will coalesce.
        /// </summary>
        private static readonly TimeSpan Zoom_Coalesce_Time = new TimeSpan(0, 0, 0, 0, 500);

        #endregion

        #region Fields

        /// <summary>
        ///   Stores the radar plot presenter that this tool interacts with.
        /// </summary>
        private readonly RadarPlotSheetItemPresenter Presenter;

        /// <summary>
        ///   Stores the previous zoom interaction time.
        /// </summary>
        private DateTime PreviousZoomInteractionTime;

        /// <summary>
        ///   The menu that gets displayed when the user clicks the axis.
        /// </summary>
        private AxisParameterSelectionMenu AxisMenu;

        /// <summary>
        ///   Stores the sheet item selection for this tool's axis menu.
        /// </summary>
        private SheetItemSelection Selection;

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref = "RadarPlotInteractionTool" /> class.
        ///   Initializes the radar plot interaction tool.
        /// </summary>
        /// <param name = "view">The view that this tool is being constructed for.</param>
        public RadarPlotInteractionTool(PlotSheetItemView view)
            : base(view)
        {
            // The cast yields null for any other presenter type, and Zoom and Host are then read
            // from it, so this tool only works with a radar presenter.
            Presenter = view.Presenter as RadarPlotSheetItemPresenter;
            // MinValue makes the first wheel spin always count as longer than the coalesce window.
            PreviousZoomInteractionTime = DateTime.MinValue;
            // One selection is built per tool and reused by zoom actions and axis updaters, so
            // they all target the same worklist entry and node.
            Selection = new SheetItemSelection(view.Presenter.Host.WorklistEntryIndex, view.Presenter.Node);
            AxisMenu = new AxisParameterSelectionMenu();
            AxisMenu.SelectionMode = SelectionMode.MultipleSelection;
            AxisMenu.ShowHistogramScale = false;
            AxisMenu.ShowOverlayHistogramScale = false;
            AxisMenu.ShowAxes = true;
            // Only linear and logarithmic scales can be picked for radar axes.
            AxisMenu.AvailableScales = new List<Scale> { Scale.Linear, Scale.Logarithmic };
        }

        #endregion

        #region Methods

        /// <summary>
        ///   Creates a plot element tracking updater for the given plot element.
        /// </summary>
        /// <param name = "handle">A <see cref = "PlotElementHandle" /> representing the plot element to track.</param>
        /// <param name = "newItem">A value indicating whether the plot element is being newly created.</param>
        /// <returns>A plot element updater for the given plot element.</returns>
        /// <exception cref = "NotSupportedException">
        ///   Thrown if the handle type trying to make an updater for, is unknown.
        /// </exception>
        protected override IPlotElementUpdater CreatePlotElementTracker(PlotElementHandle handle, bool newItem)
        {
            // Radar axis handles are checked before the handle type switch so they get the
            // radar-specific updater rather than the generic axis tracker.
            if (handle is RadarAxisHandle)
            {
                return new RadarAxisUpdater(this, Selection);
            }

            switch (handle.HandleType)
            {
                case PlotElementHandleType.Center:
                    return base.CreatePlotElementTracker(handle, newItem);
                case PlotElementHandleType.Label:
                    return new LabelUpdater(this, handle);
                case PlotElementHandleType.ScaleEdge:
                case PlotElementHandleType.ScaleVertex:
                    return new PolygonScaleUpdater(this, handle);
                case PlotElementHandleType.Pivot:
                case PlotElementHandleType.Edge:
                case PlotElementHandleType.Vertex:
                    // Gate handles whose tag is not a radar gate fall through to the base tracker
                    // instead of throwing.
                    var gate = handle.Element.Tag as Gate;
                    if (gate != null)
                    {
                        if (gate is RadarEllipticalGate)
                        {
                            return new EllipticalGateUpdater(this, handle, newItem);
                        }
                        if (gate is RadarPolygonalGate)
                        {
                            // A polygonal gate is edited freehand only while the sheet's Freehand
                            // tool is active; otherwise the point-by-point updater is used.
                            if (Presenter.Host.CurrentSheetToolType == SheetTool.Freehand)
                            {
                                return new FreehandGateUpdater(this, handle);
                            }
                            return new PolygonalGateUpdater(this, handle, newItem);
                        }
                        if (gate is RadarRectangularGate)
                        {
                            return new RectangularGateUpdater(this, handle, newItem);
                        }
                    }
                    return base.CreatePlotElementTracker(handle, newItem);
                default:
                    // Any handle type not listed here is rejected outright.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        ///   Executes the tool on the mouse wheel being spun.
        /// </summary>
        /// <param name = "e">The event args for the mouse wheel spin.</param>
        public override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // The wheel event is marked handled even when ignored, so it never scrolls the sheet
            // behind the plot.
            e.Handled = true;

            // Zooming during a drag or other interaction is skipped.
            if (!CurrentInteraction.IsIdle)
            {
                return;
            }

            try
            {
                UpdateSheetItemSelection(false);

                // Wheel up lowers the zoom value and wheel down raises it by 0.1, so at zoom 1.0 a
                // spin up gives 0.9.
                double newZoom = Presenter.Zoom + (e.Delta > 0 ? -Zoom_Increment : Zoom_Increment);
                newZoom = Math.Max(newZoom, RadarPlotSheetItem.MinimumZoom);
                newZoom = Math.Min(newZoom, RadarPlotSheetItem.MaximumZoom);

                // True when more than 500 ms have passed since the last spin; that value is what
                // the action receives as its coalesce argument.
                bool coalesce = DateTime.Now - PreviousZoomInteractionTime > Zoom_Coalesce_Time;

                View.Model.Execute(new SetRadarPlotZoomAction(Selection, coalesce, newZoom));

                // Stamped only after a successful execute, so a failed zoom does not move the
                // window.
                PreviousZoomInteractionTime = DateTime.Now;
            }
            catch (KaluzaException)
            {
                // Each failure path resets tracking before rethrowing so the tool is not left
                // mid-interaction.
                ResetTrackingTool();
                throw;
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                ResetTrackingTool();
                // Reflection invocation errors are unwrapped into their source error rather than
                // reported as the wrapper.
                throw WrapInvocationExceptionSource(ex);
            }
            catch (Exception ex)
            {
                ResetTrackingTool();
                // Other exceptions are wrapped into a KaluzaException carrying the tracking error
                // message.
                throw new KaluzaException(SheetMessages.PlotElementTrackingError(ex.Message), ex);
            }
        }

        /// <summary>
        ///   Handles when a plot axis is hit.
        /// </summary>
        /// <param name = "e">The event args for the hit plot axis.</param>
        public override void OnPlotAxisHit(HitAxisRoutedEventArgs e)
        {
            UpdateSheetItemSelection(true);
            // A fresh selection is captured so the menu callbacks hold the entry index and node as
            // they are at this click.
            var selection = new SheetItemSelection(View.Presenter.Host.WorklistEntryIndex, View.Presenter.Node);

            AxisMenu.AvailableMeasurements = Presenter.DataSetRef.Protocol.Measurements;
            AxisMenu.DataSetRef = Presenter.DataSetRef;
            // Current axes are passed as selected so the menu toggles show existing axes;
            // deselecting deletes and selecting adds one via undoable actions.
            AxisMenu.SelectedAxes = Presenter.Axes.Cast<AxisSettings>();
            AxisMenu.AxisDeselected = (axis) => View.Model.Execute(new DeleteRadarPlotAxisAction(selection, axis));
            AxisMenu.AxisSelected = (axis) => View.Model.Execute(new AddRadarPlotAxisAction(selection, axis));
            var labeledAxis = View.PlotDisplay.PlotSurface.XAxis1 as LabeledAxis;
            // The menu is anchored under the first label of the labeled X axis, so that axis must
            // have at least one label.
            AxisMenu.Display(labeledAxis.Labels[0], System.Windows.Controls.Primitives.PlacementMode.Bottom);
        }
        #endregion
    }
}
