/*
 * Interaction tool for the cell-cycle plot. A click on an axis label that no base handler has
 * already claimed opens a single-choice measurement menu; picking a measurement runs a
 * SetAxisParameterAction through the sheet model. Plot elements tagged as the G1 or G2 peak get a
 * dedicated marker updater, while all other elements fall back to the base tracker.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Sheet.SheetItems.PlotElementUpdaters;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    internal class CellCyclePlotSheetItemInteractionTool : PlotTrackingTool
    {
        /// <summary>
        /// Created once in the constructor and reused; each menu opening resets its selections and
        /// callback.
        /// </summary>
        AxisParameterSelectionMenu AxisSelectionDisplay;

        #region Fields

        readonly CellCyclePlotSheetItemPresenter Presenter;

        #endregion Fields

        #region Constructors

        public CellCyclePlotSheetItemInteractionTool(PlotSheetItemView view)
            : base(view)
        {
            // Kept so the menu can read the X axis settings and data set of the presenter behind
            // this view.
            Presenter = view.Presenter as CellCyclePlotSheetItemPresenter;
            AxisSelectionDisplay = new AxisParameterSelectionMenu();
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Runs the base handling first and acts only when the event is still unhandled and the hit
        /// was on an axis label; it then marks the event handled.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override void OnPlotAxisHit(HitAxisRoutedEventArgs e)
        {
            base.OnPlotAxisHit(e);

            if (e.Handled)
                return;

            if (e.Location != HitAxisLocation.Label)
                return;

            // Only the X1 axis maps to BivariateAxis.X; a hit on any other axis is treated as Y.
            BivariateAxis axis = e.Axis == PlotAxis.X1
                ? BivariateAxis.X
                : BivariateAxis.Y;

            DisplayAxisTransformMenu(axis);

            e.Handled = true;
        }

        /// <summary>
        /// The menu is always anchored below the first label of the X axis, with an empty placement
        /// rectangle, whatever axis was clicked.
        /// </summary>
        private void DisplayAxisTransformMenu(BivariateAxis axis)
        {
            System.Windows.FrameworkElement target = ((LabeledAxis)View.PlotDisplay.PlotSurface.XAxis1).Labels[0];

            System.Windows.Controls.Primitives.PlacementMode placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            Rect region = Rect.Empty;


            AxisSelectionDisplay.ShowHistogramScale = false;

            AxisSelectionDisplay.SelectedAxes = new List<AxisSettings>() { Presenter.XAxisSettings };
            AxisSelectionDisplay.DataSetRef = Presenter.DataSetRef;
            AxisSelectionDisplay.ShowAxes = true;                                         

            AxisSelectionDisplay.SelectionMode = SelectionMode.SingleSelection;

            AxisSelectionDisplay.AvailableMeasurements = Presenter.DataSetRef.Protocol.Measurements;

            // An empty scale list leaves no scale choice in the menu; the action below always
            // applies Linear.
            AxisSelectionDisplay.AvailableScales = new List<Kaluza.Core.Scale>();

            // The selection is captured when the menu opens, so the callback acts on the items
            // selected at that moment even if the selection changes before a pick is made.
            var selection = SheetItemSelection.FromActiveSheet(View.Model);

            AxisSelectionDisplay.AxisSelected = (selectedAxis) =>
                {
                    View.Model.Execute(new SetAxisParameterAction(selection, axis, selectedAxis.Measurement.Name, Kaluza.Core.Scale.Linear));
                };

            AxisSelectionDisplay.Display(target, region, placement);


        }
        #endregion Event Handlers

        /// <summary>
        /// The G1Peak or G2Peak tag is the value the presenter writes onto the peak marker, which
        /// is how that marker is recognised here.
        /// </summary>
        protected override PlotElementUpdaters.IPlotElementUpdater CreatePlotElementTracker(PlotElementHandle handle, bool newItem)
        {

            if (object.Equals(CellCyclePeakEnum.G1Peak, handle.Element.Tag) || object.Equals(CellCyclePeakEnum.G2Peak, handle.Element.Tag))
            {
                CellCyclePeakMarkerUpdater updater = new CellCyclePeakMarkerUpdater(this, handle, newItem);
                return updater;
            }
            else
            {
                return base.CreatePlotElementTracker(handle, newItem);
            }
        }
    }
}
