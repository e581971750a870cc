/*
 * Handles mouse hits on a tree plot. Axis labels and legend labels open a gate menu or a
 * histogram-scale menu, legend color swatches open a color picker, and left presses on bars record
 * the bar's index, while a double-click toggles whether the plot is maximized. Each menu is filled
 * from the presenter's current gates, colors or scale, and each choice is sent to the model
 * through View.Model.Execute as an action. The action targets a selection built from the active
 * sheet when the choice is made. Most entry points first set SelectedBarIndex to -1, so a bar
 * stays selected only until the next axis, legend or button hit.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using System.Reflection;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Properties;
using ColorMode = SELRODEX.Kaluza.UI.Common.ColorMode;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    internal class TreePlotInteractionTool : PlotTrackingTool
    {
        /// <summary>
        /// Source of the gates, bar colors, scale, data set and protocol that seed every menu. It
        /// is taken from the view once, at construction.
        /// </summary>
        private readonly TreePlotSheetItemPresenter Presenter;

        /// <summary>
        /// A single histogram-scale menu, configured once in the constructor and reused for every
        /// Y1 hit; only its selected scale and callback change per hit.
        /// </summary>
        private AxisParameterSelectionMenu TransformSelectionMenu;

        /// <summary>
        /// Defines a bar selected by PlotRowBand Hit event
        /// </summary>
        public int SelectedBarIndex { get; private set; }

        /// <summary>
        /// Defines the gates displayed in axes interaction menu
        /// </summary>
        private GateSelectionMenu GateSelectionMenu = new GateSelectionMenu();

        internal TreePlotInteractionTool(PlotSheetItemView view)
            : base(view)
        {
            Presenter = view.Presenter as TreePlotSheetItemPresenter;

            // The menu offers single selection of a histogram scale only: overlay scales and axis
            // choices are hidden.
            TransformSelectionMenu = new AxisParameterSelectionMenu();
            TransformSelectionMenu.SelectionMode = SelectionMode.SingleSelection;
            TransformSelectionMenu.ShowHistogramScale = true;
            TransformSelectionMenu.ShowOverlayHistogramScale = false;
            TransformSelectionMenu.ShowAxes = false;
        }

        protected override void ResetTrackingTool()
        {
            // -1 means no bar is selected. This also runs on every error path of OnPlotSurfaceHit.
            SelectedBarIndex = -1;
            base.ResetTrackingTool();
        }

        /// <summary>
        /// Creates and displays a gate selection menu for the plot's leaf gates.
        /// </summary>
        /// <param name="displayTarget">
        /// The element the menu is displayed relative to.
        /// </param>
        /// <param name="displayMode">
        /// The placement of the menu relative to the target.
        /// </param>
        private void DisplayLeafGatePopup(FrameworkElement displayTarget, PlacementMode displayMode)
        {
            // GateSelectionMenu is shared with the branch popup, so every property, the callback
            // included, is reassigned here to keep no settings from the other popup.
            GateSelectionMenu.ShowUngatedEntry = false;
            GateSelectionMenu.SupportsMultipleGateSelection = true;
            GateSelectionMenu.SelectedDataSet = Presenter.DataSetRef;

            GateSelectionMenu.AvailableGates = Presenter.GetAvailableGates();
            GateSelectionMenu.RecentGates = Presenter.Protocol.GateHistory;
            GateSelectionMenu.SelectedGates = Presenter.LeafGates;
            // Leaf and branch gates share one total cap, so the leaf limit is whatever the branch
            // gates leave free; if MaximumTotalGates were 10 and three branch gates were set, at
            // most 7 leaf gates could be chosen.
            GateSelectionMenu.SelectionLimit = SELRODEX.Kaluza.Model.TreePlotSheetItem.MaximumTotalGates - Presenter.BranchGates.Count;
            GateSelectionMenu.MaximumSelectedWarningText = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Format_MaxTreeGatesWarning, SELRODEX.Kaluza.Model.TreePlotSheetItem.MaximumTotalGates);
            GateSelectionMenu.MaximumSelectedWarningDetail = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Format_MaxTreeGatesDetail, SELRODEX.Kaluza.Model.TreePlotSheetItem.MaximumTotalGates);
            // The selection is built when the user changes gates, not when the menu opens, and the
            // change goes through an action rather than editing the presenter's lists.
            GateSelectionMenu.GateSelectionChanged = (gates) =>
            {
                var selection = SheetItemSelection.FromActiveSheet(View.Model);
                View.Model.Execute(new SetLeafGatesAction(selection, gates));
            };

            GateSelectionMenu.Display(displayTarget, displayMode);
        }

        /// <summary>
        /// Creates and displays a gate selection menu for the plot's branch gates.
        /// </summary>
        /// <param name="displayTarget">
        /// The element the menu is displayed relative to.
        /// </param>
        /// <param name="displayMode">
        /// The placement of the menu relative to the target.
        /// </param>
        private void DisplayBranchGatePopup(FrameworkElement displayTarget, PlacementMode displayMode)
        {
            GateSelectionMenu.ShowUngatedEntry = false;
            GateSelectionMenu.SupportsMultipleGateSelection = true;
            GateSelectionMenu.SelectedDataSet = Presenter.DataSetRef;

            GateSelectionMenu.AvailableGates = Presenter.GetAvailableGates();
            GateSelectionMenu.RecentGates = Presenter.Protocol.GateHistory;
            // Mirrors the leaf popup, with the roles swapped: branch gates are edited, and the
            // current leaf gates reduce the limit.
            GateSelectionMenu.SelectedGates = Presenter.BranchGates;
            GateSelectionMenu.SelectionLimit = SELRODEX.Kaluza.Model.TreePlotSheetItem.MaximumTotalGates - Presenter.LeafGates.Count;
            GateSelectionMenu.MaximumSelectedWarningText = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Format_MaxTreeGatesWarning, SELRODEX.Kaluza.Model.TreePlotSheetItem.MaximumTotalGates);
            GateSelectionMenu.MaximumSelectedWarningDetail = string.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_Format_MaxTreeGatesDetail, SELRODEX.Kaluza.Model.TreePlotSheetItem.MaximumTotalGates);
            GateSelectionMenu.GateSelectionChanged = (gates) =>
            {
                var selection = SheetItemSelection.FromActiveSheet(View.Model);
                View.Model.Execute(new SetBranchGatesAction(selection, gates));
            };

            GateSelectionMenu.Display(displayTarget, displayMode);
        }

        /// <summary>
        /// Defines a hitting an axis in plot which opens popups
        /// </summary>
        public override void OnPlotAxisHit(HitAxisRoutedEventArgs e)
        {
            // handler is never assigned, so the ?? below always creates a new callback.
            BinScaleSelection handler = null;
            SelectedBarIndex = -1;
            switch (e.Axis)
            {
                case PlotAxis.X1:
                    UpdateSheetItemSelection(true);
                    var labeledAxis1 = View.PlotDisplay.PlotSurface.XAxis1 as SimpleLabeledAxis;
                    // The leaf popup opens below the first X1 label; the branch popup opens to the
                    // left of the first X2 label.
                    DisplayLeafGatePopup(labeledAxis1.Labels[0], PlacementMode.Bottom);
                    break;
                case PlotAxis.X2: // Hit a gate labels
                    UpdateSheetItemSelection(true);
                    var XAxis2 = View.PlotDisplay.PlotSurface.XAxis2 as TreeBranchAxis;
                    DisplayBranchGatePopup(XAxis2.Labels[0], PlacementMode.Left);
                    break;
                case PlotAxis.Y1: // Hit the histogram scale labels
                    UpdateSheetItemSelection(false);
                    TransformSelectionMenu.SelectedHistogramScale = Presenter.BinScale;
                    TransformSelectionMenu.HistogramScaleSelected = handler
                        ?? new BinScaleSelection((selectedScale) =>
                        {
                            var selection = SheetItemSelection.FromActiveSheet(View.Model);
                            View.Model.Execute(new SetHistogramScaleAction(selection, selectedScale));
                        });

                    var yAxis1 = View.PlotDisplay.PlotSurface.YAxis1 as ScaledAxis;
                    // A zero-width strip at the label's right edge, as tall as the label; for a 40
                    // by 12 label this is Rect(40, 0, 0, 12), and the menu is placed to the left
                    // of it.
                    var placementRect = new Rect(yAxis1.Labels[0].ActualWidth, 0.0, 0.0, yAxis1.Labels[0].ActualHeight);
                    TransformSelectionMenu.Display(yAxis1.Labels[0], placementRect, PlacementMode.Left);
                    break;
                default:
                    // Only X1, X2 and Y1 are handled; any other axis throws.
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Defines a hitting a legend in plot which opens popups
        /// </summary>
        public override void OnPlotLegendHit(HitLegendRoutedEventArgs e)
        {
            SelectedBarIndex = -1;
            UpdateSheetItemSelection(true);
            if (e.Location == HitLegendLocation.Label)
            {
                DisplayLeafGatePopup(e.Element, PlacementMode.Bottom);
            }
            else if (e.Location == HitLegendLocation.Color)
            {
                // The color at open time, used to skip no-op changes. e.Index indexes BarColors,
                // which the presenter always fills with at least one entry.
                ColorPattern color = Presenter.BarColors[e.Index];
                var menu = new Popup();
                menu.Placement = PlacementMode.Bottom;
                menu.PlacementTarget = e.Element;

                var colorPopup = new ColorPicker();
                menu.Child = colorPopup;
                colorPopup.Height = 0.0;
                colorPopup.Mode = ColorMode.ColorPatterns;
                colorPopup.UsedColors = Presenter.BarColors;
                colorPopup.SelectedItem = color;
                colorPopup.SelectionChanged += (sender, args) =>
                {
                    ColorPattern newColor = (ColorPattern)colorPopup.SelectedItem;
                    // Picking the color the bar already had executes no action.
                    if (color != newColor)
                    {
                        var selection = SheetItemSelection.FromActiveSheet(View.Model);
                        View.Model.Execute(new SetTreePlotBarColorAction(selection, e.Index, newColor));
                    }
                };

                colorPopup.Visibility = Visibility.Visible;
                menu.IsOpen = true;
                colorPopup.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Defines a hitting a plot surface in plot which opens popups
        /// </summary>
        public override void OnPlotSurfaceHit(HitPlotRoutedEventArgs e)
        {
            try
            {
                // Allow selecting bars
                bool selectBar = e.Handle.HandleType == PlotElementHandleType.Bar
                    && e.Button == MouseButton.Left
                    && e.ButtonState == MouseButtonState.Pressed;
                // Assumes bar handles hold a TreeBarElement; a failed cast falls into the general
                // catch below and is wrapped.
                SelectedBarIndex = selectBar ? ((TreeBarElement)e.Handle.Element).Index : -1;

                // Double click; maximize or restore the plot
                if (selectBar && e.ClickCount > 1)
                {
                    var sheet = View.Presenter.Host.Sheet as PlotSheet;
                    if (sheet != null)
                    {
                        bool isMaximized = sheet.MaximizedNode != null
                            && sheet.MaximizedNode.ID == View.Presenter.Node.ID;

                        if (isMaximized)
                        {
                            // Restoring clears the node and raises a model change directly, while
                            // maximizing hands both the node and the model to the sheet.
                            sheet.MaximizedNode = null;
                            View.Model.PerformChange();
                        }
                        else
                        {
                            sheet.SetMaximizedNode(View.Presenter.Node, View.Model);
                        }
                    }
                }
                else
                {
                    // Single clicks and non-bar hits fall through to the base tracking behavior.
                    base.OnPlotSurfaceHit(e);
                }
            }
            catch (KaluzaException)
            {
                // Each catch resets tracking before rethrowing, so a failed hit leaves no bar
                // selected. KaluzaException passes through unchanged, reflection errors go through
                // WrapInvocationExceptionSource, and any other error is wrapped in a
                // KaluzaException carrying its message.
                ResetTrackingTool();
                throw;
            }
            catch (TargetInvocationException ex)
            {
                ResetTrackingTool();
                throw WrapInvocationExceptionSource(ex);
            }
            catch (Exception ex)
            {
                ResetTrackingTool();
                throw new KaluzaException(SheetMessages.PlotElementTrackingError(ex.Message), ex);
            }
        }

        public override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Any left-button press clears the bar selection before the base class handles it.
            SelectedBarIndex = -1;
            base.OnMouseLeftButtonDown(e);
        }
    }
}
