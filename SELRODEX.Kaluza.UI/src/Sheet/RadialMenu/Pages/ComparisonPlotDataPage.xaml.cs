/*
 * Backs a radial-menu page that edits comparison (correlation) plots: the series list of a single
 * selected plot, plus normalization, per-series value transforms and Y axis limits. Update stores
 * a SelectionState in CurrentState and refreshes each section while the Updating flag is set, so
 * control events raised by that refresh return early instead of writing back to the model. User
 * edits arrive through the event handlers. Each one builds an action from
 * CurrentState.SheetItemSelection, or from a series selection indexed by the list box, and runs it
 * through the host model's Execute. Values read from several selected plots are combined with
 * MergeValues, and a null result is shown as no selection or an indeterminate check box.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;

using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using SELRODEX.Kaluza.UI.Sheet.Selections;

using CytoFlow = SELRODEX.Kaluza.Core;
using CorrelationSeries = SELRODEX.Kaluza.Model.CorrelationSeries;

#endregion

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class ComparisonPlotDataPage : BaseDataRadialPage
    {
        #region Construction

        /// <summary>
        /// Registers page-level handlers for click and selection events, then fills the
        /// normalization type combo box with one entry per enum value.
        /// </summary>
        public ComparisonPlotDataPage()
        {
            InitializeComponent();

            // Handlers on child controls run first as these events bubble up. The page then marks
            // the event handled, so ancestors that do not ask for handled events never see clicks
            // or selection changes made inside this page.
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(BubblingEventHandler));
            this.AddHandler(Selector.SelectionChangedEvent, new RoutedEventHandler(BubblingEventHandler));

            // Each enum value is wrapped with its description text. UpdateNormalizationOptions
            // later sets SelectedValue to a raw enum value, and NormalizationChanged casts
            // SelectedValue back to the enum.
            foreach (CorrelationNormalizationMethod method in Enum.GetValues(typeof(CorrelationNormalizationMethod)))
            {
                NormalizationType.Items.Add(new EnumDescriptionWrapper(method, method.Description()));
            }
        }

        /// <summary>
        /// Marks the event handled so it stops here; it does nothing else.
        /// </summary>
        private void BubblingEventHandler(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        #endregion
        #region Public interface

        /// <summary>
        /// Replaces the current selection state and rebuilds every section of the page from it. A
        /// null state is stored but leaves the controls as they were.
        /// </summary>
        public override void Update(SelectionState state)
        {
            // Setting Updating first makes each change handler return early while controls are
            // filled in programmatically. The finally block clears it even if a refresh step
            // throws, so later user edits still reach the model.
            Updating = true;
            try
            {
                CurrentState = state;
                if (CurrentState != null)
                {
                    // This is a lazy query that is enumerated again by each consumer below.
                    // UpdateNormalizationOptions calls First() on it, which needs at least one
                    // CorrelationSheetItem in the selection.
                    IEnumerable<CorrelationSheetItem> plots = CurrentState.SheetItemSelection.GetSheetItems(CurrentState.Host.Model).OfType<CorrelationSheetItem>();

                    UpdateSeriesOptions();
                    UpdateNormalizationOptions(plots);
                    UpdateYAxisLimits(plots);
                }
            }
            finally
            {
                Updating = false;
            }
        }

        #endregion
        #region Series configuration

        /// <summary>
        /// Builds the series editor for exactly one selected plot. With zero or several plots it
        /// collapses the editor and shows an error message instead.
        /// </summary>
        private void UpdateSeriesOptions()
        {
            if (CurrentState == null)
            {
                return;
            }

            if (CurrentState.SheetItemSelection.Count != 1)
            {
                // With the editor collapsed, the minimum height is released so the page can shrink
                // around the error message.
                MinHeight = 0;
                ComparisonPlotSeriesConfiguration.Visibility = Visibility.Collapsed;
                ComparisonPlotSeriesConfigurationErrorMessage.Visibility = Visibility.Visible;
                return;
            }

            MinHeight = 150;
            ComparisonPlotSeriesConfiguration.Visibility = Visibility.Visible;
            ComparisonPlotSeriesConfigurationErrorMessage.Visibility = Visibility.Collapsed;

            CorrelationSheetItem plot = CurrentState.SheetItems[0].Item as CorrelationSheetItem;

            PopulateInputGateComboBox();
            PopulateParameterComboBox();

            // The index is read before Items.Clear, so the same position can be reselected after
            // the list is rebuilt from the plot's current series.
            int selectedIndex = SeriesListBox.SelectedIndex;
            SeriesListBox.Items.Clear();
            foreach (CorrelationSeries series in plot.CorrelationSeries)
            {
                SeriesListBox.Items.Add(new SeriesDisplayInfo(series));
            }

            if (SeriesListBox.Items.Count > 0)
            {
                // Clamps the old index into the new range. For example, 3 with two items gives
                // Min(Max(0,3),1) = 1, and -1 (nothing selected) gives 0. A delete or rebuild
                // therefore still leaves an item selected.
                SeriesListBox.SelectedIndex = Math.Min(Math.Max(0, selectedIndex), SeriesListBox.Items.Count - 1);
            }
            else
            {
                SeriesListBox.SelectedIndex = -1;
            }

            // The add button turns off once the plot holds the collection's maximum series count.
            AddSeriesButton.IsEnabled = SeriesListBox.Items.Count < CorrelationSeriesCollection.MaximumSeriesCount;
            DeleteSeriesButton.IsEnabled = (SeriesListBox.SelectedIndex > -1);
            // Up and Down are enabled together. MoveSeriesButtonClicked does its own bounds check,
            // so a move past either end does nothing.
            DownButton.IsEnabled = (SeriesListBox.Items.Count > 1) && (SeriesListBox.SelectedIndex > -1);
            UpButton.IsEnabled = (SeriesListBox.Items.Count > 1) && (SeriesListBox.SelectedIndex > -1);

            // Called directly with null arguments so the per-series controls match the selection
            // just restored. That method keeps Updating as it is, which is still true here.
            SeriesSelectionChanged(this, null);
        }

        /// <summary>
        /// Fills the input gate list with a leading entry for no gate, then one entry per distinct
        /// gate name across the protocol, sorted by name.
        /// </summary>
        private void PopulateInputGateComboBox()
        {
            SeriesInputGateComboBox.Items.Clear();

            // This entry wraps no gate. SeriesSelectionChanged selects the value "" when a series
            // has no input gate.
            SeriesInputGateComboBox.Items.Add(new GateDisplayInformation(null));

            Protocol protocol = CurrentState.Host.WorklistEntry.Protocol;

            var palette = from gate in protocol.Gates.AllGates
                          group gate by gate.Name into gateGroup
                          orderby gateGroup.Key
                          select gateGroup;

            foreach (var group in palette)
            {
                GateDisplayInformation information = new GateDisplayInformation(group.First());
                // Flags a name whose gate count differs from the number of data sets. For example,
                // a name found in two of three data sets gives 2 != 3, so it is highlighted.
                information.Highlight = (group.Count() != protocol.DataSetRefs.Count);
                foreach (Gate gate in group)
                {
                    // Every gate that shares the name contributes its color information to the
                    // single combined entry.
                    information.MergeColorInfo(gate);
                }
                SeriesInputGateComboBox.Items.Add(information);
            }
        }

        /// <summary>
        /// Lists only measurements whose logicle-scaled axis settings are valid for at least one
        /// data set.
        /// </summary>
        private void PopulateParameterComboBox()
        {
            Protocol protocol = CurrentState.Host.WorklistEntry.Protocol;

            SeriesParameterComboBox.Items.Clear();
            foreach (string measurement in protocol.GetAllMeasurementNames())
            {
                CompositeAxisSettings settings = new CompositeAxisSettings(protocol, measurement, CytoFlow.Scale.Logicle);
                if (settings.IsValidAnyDataSet)
                {
                    SeriesParameterComboBox.Items.Add(new ParameterDisplayInfo(settings));
                }
            }
        }

        /// <summary>
        /// Writes the chosen gate, read from the combo box's SelectedValue as a string, to the
        /// series at the list box's selected index.
        /// </summary>
        private void SeriesInputGateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Updating || (CurrentState == null) || (SeriesInputGateComboBox.SelectedIndex == -1))
            {
                return;
            }

            ComparisonPlotSeriesSelection selection = new ComparisonPlotSeriesSelection(CurrentState.SheetItemSelection, SeriesListBox.SelectedIndex);
            ((BaseModel)CurrentState.Host.Model).Execute(new SetComparisonPlotSeriesInputGateAction(selection, true, (string)SeriesInputGateComboBox.SelectedValue));
            e.Handled = true;
        }

        /// <summary>
        /// Maps the checked scale radio button to a Scale value. It returns null when none is
        /// checked, for example after ClearTransformOptions.
        /// </summary>
        private CytoFlow.Scale? SelectedScale()
        {
            if (SeriesParameterLinear.IsChecked == true)
            {
                return CytoFlow.Scale.Linear;
            }
            else if (SeriesParameterLog.IsChecked == true)
            {
                return CytoFlow.Scale.Log;
            }
            else if (SeriesParameterBiExp.IsChecked == true)
            {
                return CytoFlow.Scale.Logicle;
            }
            return null;
        }

        /// <summary>
        /// Handles a parameter selection event.
        /// </summary>
        private void SeriesParameterChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Updating || (CurrentState == null) || (SeriesListBox.SelectedIndex == -1))
            {
                return;
            }

            // The as-cast gives null when SelectedValue is not a CorrelationSeries, and in that
            // case no action runs.
            CorrelationSeries series = SeriesListBox.SelectedValue as CorrelationSeries;
            if (series != null)
            {
                ComparisonPlotSeriesSelection selection = new ComparisonPlotSeriesSelection(CurrentState.SheetItemSelection, SeriesListBox.SelectedIndex);
                ((BaseModel)CurrentState.Host.Model).Execute(new SetComparisonPlotSeriesParameterAction(selection, true, (string)SeriesParameterComboBox.SelectedValue, SelectedScale()));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles a scale radio button event.
        /// </summary>
        private void SeriesParameterScaleChanged(object sender, RoutedEventArgs e)
        {
            if (Updating || (CurrentState == null) || (SeriesListBox.SelectedIndex == -1))
            {
                return;
            }

            CorrelationSeries series = SeriesListBox.SelectedValue as CorrelationSeries;
            // Each scale radio button must carry its Scale value in Tag, or this cast throws.
            CytoFlow.Scale scale = (CytoFlow.Scale)((RadioButton)sender).Tag;
            // A scale on its own is only sent once the series has a measurement. The null
            // measurement argument below leaves that measurement as it is and changes only the
            // scale.
            if ((series != null) && (series.Measurement != null))
            {
                ComparisonPlotSeriesSelection selection = new ComparisonPlotSeriesSelection(CurrentState.SheetItemSelection, SeriesListBox.SelectedIndex);
                ((BaseModel)CurrentState.Host.Model).Execute(new SetComparisonPlotSeriesParameterAction(selection, true, null, scale));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles a series selection event.
        /// </summary>
        private void SeriesSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This runs both as the list box's event handler and directly from UpdateSeriesOptions
            // with null arguments, so it must not use e.
            if (CurrentState == null)
            {
                return;
            }

            if (SeriesListBox.SelectedIndex == -1)
            {
                SeriesOptionsBlock.Visibility = Visibility.Collapsed;
                SelectionErrorMessage.Visibility = Visibility.Visible;
                // Chooses between two messages: series exist but none is selected, or the plot has
                // no series at all.
                SelectionErrorMessage.Text = (SeriesListBox.Items.Count > 0) ? Properties.Resources.Sheet_ComparisonPlotNoSelectionError : Properties.Resources.Sheet_ComparisonPlotNoSeriesError;
                return;
            }
            else
            {
                SelectionErrorMessage.Visibility = Visibility.Collapsed;
                SeriesOptionsBlock.Visibility = Visibility.Visible;
            }

            // Restores the previous value instead of clearing it. When called from Update,
            // clearing it would let the normalization and Y axis refresh that follows fire
            // handlers and execute actions.
            bool savedUpdating = Updating;
            Updating = true;
            try
            {
                CorrelationSeries series = SeriesListBox.SelectedValue as CorrelationSeries;
                // A null input gate is shown as the "" value so that the list can still match an
                // entry.
                SeriesInputGateComboBox.SelectedValue = series.InputGate == null ? "" : (object)series.InputGate;

                // The parameter and scale controls apply only when the plot's correlation
                // statistic is a parameter statistic; otherwise they are all hidden.
                bool isStatistic = series.Owner.Owner.CorrelationStatistic.IsParameterStatistic();
                if (isStatistic)
                {
                    SeriesParameterLabel.Visibility = Visibility.Visible;
                    SeriesParameterComboBox.Visibility = Visibility.Visible;
                    SeriesParameterScaleBlock.Visibility = Visibility.Visible;

                    if (series.Measurement != null)
                    {
                        CompositeAxisSettings settings = new CompositeAxisSettings(CurrentState.Host.WorklistEntry.Protocol, series.Measurement, series.Scale);

                        SeriesParameterComboBox.SelectedValue = settings.Measurement;

                        // The transform, display range and negative range blocks are collapsed
                        // whenever a series with a measurement is shown.
                        TransformOptionsBlock.Visibility = Visibility.Collapsed;
                        DisplayMinBlock.Visibility = Visibility.Collapsed;
                        DisplayMaxBlock.Visibility = Visibility.Collapsed;
                        DisplayDecadesBlock.Visibility = Visibility.Collapsed;
                        NegativeRangeBlock.Visibility = Visibility.Collapsed;
                        // Time and sort-index measurements get no scale choice, so the radio
                        // buttons are hidden and left unchanged.
                        if (settings.IsTimeMeasurementAnyDataSet || settings.IsSortIndexMeasurementAnyDataSet)
                        {
                            SeriesParameterScaleBlock.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            switch (settings.Scale)
                            {
                                case CytoFlow.Scale.Linear:
                                    // Checking a radio button here raises its scale-changed event,
                                    // but Updating is true, so nothing is written back.
                                    SeriesParameterLinear.IsChecked = true;
                                    break;

                                case CytoFlow.Scale.Log:
                                    SeriesParameterLog.IsChecked = true;
                                    break;

                                case CytoFlow.Scale.Logicle:
                                    SeriesParameterBiExp.IsChecked = true;
                                    break;

                                default:
                                    // Any other scale leaves no radio button checked.
                                    ClearTransformOptions();
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // With no measurement yet, the parameter box shows nothing and no scale is
                        // checked.
                        SeriesParameterComboBox.SelectedIndex = -1;
                        ClearTransformOptions();
                    }
                }
                else
                {
                    SeriesParameterLabel.Visibility = Visibility.Collapsed;
                    SeriesParameterComboBox.Visibility = Visibility.Collapsed;
                    SeriesParameterScaleBlock.Visibility = Visibility.Collapsed;
                    TransformOptionsBlock.Visibility = Visibility.Collapsed;
                }
            }
            finally
            {
                Updating = savedUpdating;
            }
        }

        /// <summary>
        /// Moves the currently selected series in a given direction.
        /// </summary>
        /// <param name="sender">The button that sent the event.</param>
        /// <param name="e">The event parameters.</param>
        private void MoveSeriesButtonClicked(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // Tag holds the step as text or a number, parsed with the invariant culture. For
            // example, 2 selected with a Tag of -1 gives newIndex 1.
            int direction = Convert.ToInt32(button.Tag, CultureInfo.InvariantCulture);
            int newIndex = direction + SeriesListBox.SelectedIndex;
            // Steps past either end are dropped. For example, index 0 with -1 gives -1, and index
            // 2 of 3 with +1 gives 3; neither runs an action.
            if ((newIndex > -1) && (newIndex < SeriesListBox.Items.Count))
            {
                ((BaseModel)CurrentState.Host.Model).Execute(new MoveComparisonPlotSeriesAction(CurrentState.SheetItemSelection, RadialMenuUtilities.IsNewInteraction(), SeriesListBox.SelectedIndex, direction));
                // Moves the selection to the series' new position so that repeated clicks keep
                // moving the same series.
                SeriesListBox.SelectedIndex = newIndex;
                return;
            }
        }

        /// <summary>
        /// Adds a new series to the selected plot.
        /// </summary>
        /// <param name="sender">The button that sent the event.</param>
        /// <param name="e">The event parameters.</param>
        private void AddSeriesButtonClicked(object sender, RoutedEventArgs e)
        {
            if (CurrentState != null)
            {
                ((BaseModel)CurrentState.Host.Model).Execute(new AddComparisonPlotSeriesAction(CurrentState.SheetItemSelection));
                // After the add action runs, the first entry in the list is selected.
                SeriesListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Deletes the currently selected series from the selected plot.
        /// </summary>
        private void DeleteSeriesButtonClicked(object sender, RoutedEventArgs e)
        {
            // Deletes the series at the selected index through the same action that the Delete key
            // uses.
            if ((CurrentState == null) || (SeriesListBox.SelectedIndex == -1))
            {
                return;
            }

            ComparisonPlotSeriesSelection selection = new ComparisonPlotSeriesSelection(CurrentState.SheetItemSelection, SeriesListBox.SelectedIndex);
            DeleteComparisonPlotSeriesAction action = new DeleteComparisonPlotSeriesAction(selection);
            ((BaseModel)CurrentState.Host.Model).Execute(action);
        }

        /// <summary>
        /// Handles a delete keypress event.
        /// </summary>
        /// <param name="e">The event parameters.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                // Delete is marked handled even when nothing is selected, so base handling never
                // receives it. Every other key goes to the base class.
                e.Handled = true;
                if (SeriesListBox.SelectedIndex > -1)
                {
                    ComparisonPlotSeriesSelection selection = new ComparisonPlotSeriesSelection(CurrentState.SheetItemSelection, SeriesListBox.SelectedIndex);
                    DeleteComparisonPlotSeriesAction action = new DeleteComparisonPlotSeriesAction(selection);
                    ((BaseModel)CurrentState.Host.Model).Execute(action);
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        #endregion
        #region Value transform options

        /// <summary>
        /// Converts the minimum and maximum from the transform controls into world units and sends
        /// a transform action for the selected series' measurement, chosen by its scale.
        /// </summary>
        private void TransformOptionsValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (Updating || (CurrentState == null) || (SeriesListBox.SelectedIndex == -1))
            {
                return;
            }

            CorrelationSeries series = SeriesListBox.SelectedValue as CorrelationSeries;
            CompositeAxisSettings settings = new CompositeAxisSettings(CurrentState.Host.WorklistEntry.Protocol, series.Measurement, series.Scale);

            // These raw control values are kept as they are for any scale mode other than Legacy
            // or Astrios.
            double minimum = TransformMinControl.ForceValue;
            double maximum = TransformMaxControl.ForceValue;
            switch (CurrentState.Host.WorklistEntry.Protocol.CurrentMode)
            {
                case CytoFlow.ScaleModeType.Legacy:
                    // In Legacy and Astrios modes the entered values are in those modes' units, so
                    // the measurement converts each one to world units before use.
                    minimum = CurrentState.Host.WorklistEntry.Protocol.Measurements[series.Measurement].LegacyToWorld(TransformMinControl.ForceValue);
                    maximum = CurrentState.Host.WorklistEntry.Protocol.Measurements[series.Measurement].LegacyToWorld(TransformMaxControl.ForceValue);
                    break;

                case CytoFlow.ScaleModeType.Astrios:
                    minimum = CurrentState.Host.WorklistEntry.Protocol.Measurements[series.Measurement].AstriosToWorld(TransformMinControl.ForceValue);
                    maximum = CurrentState.Host.WorklistEntry.Protocol.Measurements[series.Measurement].AstriosToWorld(TransformMaxControl.ForceValue);
                    break;
            }

            switch (settings.Scale)
            {
                case CytoFlow.Scale.Linear:
                {
                    // The action targets a set that holds only this series' measurement, applied
                    // across the selected sheet items.
                    var action = new SetLinearTransformOptionsAction(CurrentState.SheetItemSelection, new HashSet<string> { settings.Measurement }, minimum, maximum, RadialMenuUtilities.IsNewInteraction());
                    ((BaseModel)CurrentState.Host.Model).Execute(action);
                    break;
                }
                
                case CytoFlow.Scale.Log:
                {
                    var action = new SetLogTransformOptionsAction(CurrentState.SheetItemSelection, new HashSet<string> { settings.Measurement }, minimum, maximum, RadialMenuUtilities.IsNewInteraction());
                    ((BaseModel)CurrentState.Host.Model).Execute(action);
                    break;
                }

                case CytoFlow.Scale.Logicle:
                {
                    // The negative range control is in percent, so 25 becomes 0.25 here.
                    double range = NegativeRangeControl.ForceValue / 100;
                    double decades = TransformDecadesControl.ForceValue;
                    var action = new SetLogicleTransformOptionsAction(CurrentState.SheetItemSelection, new HashSet<string> { settings.Measurement }, minimum, maximum, decades, range, RadialMenuUtilities.IsNewInteraction());
                    ((BaseModel)CurrentState.Host.Model).Execute(action);
                    break;
                }
            }
        }

        /// <summary>
        /// Clears the scale selection and hides the transform options.
        /// </summary>
        private void ClearTransformOptions()
        {
            SeriesParameterLinear.IsChecked = false;
            SeriesParameterLog.IsChecked = false;
            SeriesParameterBiExp.IsChecked = false;
            TransformOptionsBlock.Visibility = Visibility.Collapsed;
        }

        #endregion
        #region Normalization

        /// <summary>
        /// Shows the normalization method and reference shared by all selected plots. Reference
        /// choices are listed from the first plot only.
        /// </summary>
        private void UpdateNormalizationOptions(IEnumerable<CorrelationSheetItem> plots)
        {
            if (CurrentState == null)
            {
                return;
            }

            // Seeds the merge with the first plot. The loop merges that first plot again, which
            // leaves the seed unchanged.
            CorrelationNormalizationMethod? normalizationType = plots.First().NormalizationMethod;
            int? normalizationIndex = plots.First().NormalizationReferenceIndex;
            foreach (CorrelationSheetItem item in plots)
            {
                normalizationType = normalizationType.MergeValues(item.NormalizationMethod);
                normalizationIndex = normalizationIndex.MergeValues(item.NormalizationReferenceIndex);
            }

            // A null merged method is handled as no common method: nothing is selected and the
            // option panel is hidden.
            if (normalizationType.HasValue)
            {
                NormalizationType.SelectedValue = normalizationType.Value;
                switch (normalizationType.Value)
                {
                    case CorrelationNormalizationMethod.None:
                        NormalizationOptionPanel.Visibility = Visibility.Collapsed;
                        NormalizationOption.Items.Clear();
                        break;

                    case CorrelationNormalizationMethod.ReferenceDataSet:
                        NormalizationOptionPanel.Visibility = Visibility.Visible;
                        NormalizationOption.Items.Clear();
                        // The entries are plain title strings, so the template is cleared to show
                        // them as text.
                        NormalizationOption.ItemTemplate = null;
                        foreach (var item in plots.First().Protocol.DataSetRefs)
                        {
                            NormalizationOption.Items.Add(PlotTitleSettings.GenerateDataSetTitleText(item));
                        }
                        // If the plots differ in their reference index even when they share a
                        // method, the option box is left without a selection.
                        NormalizationOption.SelectedIndex = normalizationIndex ?? -1;
                        break;

                    case CorrelationNormalizationMethod.ReferenceSeries:
                        NormalizationOptionPanel.Visibility = Visibility.Visible;
                        NormalizationOption.Items.Clear();
                        // Series entries need the series template for their label and color. It is
                        // looked up from the resources reachable from this combo box.
                        NormalizationOption.ItemTemplate = AllStyles.FindResource<DataTemplate>(NormalizationOption, "SeriesTemplate");
                        foreach (var item in plots.First().CorrelationSeries)
                        {
                            NormalizationOption.Items.Add(new SeriesDisplayInfo(item));
                        }
                        NormalizationOption.SelectedIndex = normalizationIndex ?? -1;
                        break;

                    default:
                        NormalizationOptionPanel.Visibility = Visibility.Collapsed;
                        break;
                }
            }
            else
            {
                // The plots do not share a normalization method, so the type box is left blank.
                NormalizationType.SelectedIndex = -1;
                NormalizationOptionPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sends the chosen method with reference index 0, so changing the method also resets the
        /// reference to the first entry.
        /// </summary>
        private void NormalizationChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Updating || (CurrentState == null))
            {
                return;
            }

            if (NormalizationType.SelectedIndex > -1)
            {
                ((BaseModel)CurrentState.Host.Model).Execute(new SetComparisonPlotNormalizationAction(CurrentState.SheetItemSelection, (CorrelationNormalizationMethod)NormalizationType.SelectedValue, 0));
            }
            e.Handled = true;
        }

        /// <summary>
        /// Sends the chosen reference index, which is -1 when the option box has no selection,
        /// together with the currently selected method.
        /// </summary>
        private void NormalizationParameterChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Updating || (CurrentState == null))
            {
                return;
            }

            if (NormalizationType.SelectedIndex > -1)
            {
                ((BaseModel)CurrentState.Host.Model).Execute(new SetComparisonPlotNormalizationAction(CurrentState.SheetItemSelection, (CorrelationNormalizationMethod)NormalizationType.SelectedValue, NormalizationOption.SelectedIndex));
            }
            e.Handled = true;
        }

        #endregion
        #region Y axis configuration

        /// <summary>
        /// Merges the Y axis settings of all selected plots into the manual-limits check box and
        /// the minimum and maximum boxes. Values that differ across plots are shown as null.
        /// </summary>
        private void UpdateYAxisLimits(IEnumerable<CorrelationSheetItem> plots)
        {
            if (CurrentState == null)
            {
                return;
            }

            bool? autoLimits = null;
            double? minimum = null;
            double? maximum = null;

            // The first plot seeds the three values and each later plot is merged into them. With
            // no plots everything stays null.
            bool isFirst = true;
            foreach (CorrelationSheetItem plot in plots)
            {
                if (isFirst)
                {
                    isFirst = false;
                    autoLimits = plot.ComputeYAxisMaximum;
                    minimum = plot.YAxisMinimum;
                    maximum = plot.YAxisMaximum;
                }
                else
                {
                    autoLimits = autoLimits.MergeValues(plot.ComputeYAxisMaximum);
                    minimum = minimum.MergeValues(plot.YAxisMinimum);
                    maximum = maximum.MergeValues(plot.YAxisMaximum);
                }
            }

            // ComputeYAxisMaximum means automatic limits, so the manual box shows its inverse. A
            // null value gives the indeterminate state.
            ManualYAxisLimits.IsChecked = autoLimits == null ? (bool?)null : !autoLimits.Value;
            // The limit inputs are disabled only when every plot computes its maximum
            // automatically. A mixed or null state leaves them enabled.
            YAxisLimits.IsEnabled = !(autoLimits == true);
            YAxisMaximum.Value = maximum;
            YAxisMinimum.Value = minimum;
        }

        private void ManualAxisLimitsChanged(object sender, RoutedEventArgs e)
        {
            if (Updating || (CurrentState == null))
            {
                return;
            }

            // Toggling manual limits sends the check state, which may be null, with no explicit
            // minimum or maximum.
            var action = new SetYAxisLimitsAction(CurrentState.SheetItemSelection, ManualYAxisLimits.IsChecked, null, null);
            ((BaseModel)CurrentState.Host.Model).Execute(action);
            e.Handled = true;
        }

        private void YAxisLimitsChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (Updating || (CurrentState == null))
            {
                return;
            }
            // Any edit to either limit resends both current limit values along with the
            // manual-limits state.
            var action = new SetYAxisLimitsAction(CurrentState.SheetItemSelection, ManualYAxisLimits.IsChecked, YAxisMinimum.Value, YAxisMaximum.Value);
            ((BaseModel)CurrentState.Host.Model).Execute(action);
            e.Handled = true;
        }

        #endregion
        #region Private data members

        /// <summary>
        /// One list entry for a series, holding the label and line color shown for it. The entry is
        /// used both in the series list and in the ReferenceSeries normalization options.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        private class SeriesDisplayInfo
        {
            public SeriesDisplayInfo(CorrelationSeries series)
            {
                Label = ComparisonPlotSheetItemPresenter.CreateSeriesLabel(series);
                Color = ColorPalette.BrushFromPatternColor(series.LineColor);
                Series = series;
            }

            public Brush Color { get; private set; }

            public string Label { get; private set; }

            public CorrelationSeries Series { get; private set; }

            public override string ToString()
            {
                // Returns the label, so any control that shows the entry without a template
                // displays this text.
                return Label;
            }
        }

        /// <summary>
        /// One entry in the parameter combo box. Elsewhere in this class the box's selected value
        /// is handled as a measurement name string.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
        private class ParameterDisplayInfo
        {
            public ParameterDisplayInfo(CompositeAxisSettings settings)
            {
                DisplayName = settings.Header;
                MeasurementName = settings.Measurement;
            }

            public string DisplayName { get; private set; }

            public string MeasurementName { get; private set; }
        }

        /// <summary>
        /// Holds the state passed to the latest Update. Every handler returns early while it is
        /// null, except the move, delete-key and input-gate paths, which read it without checking.
        /// </summary>
        private SelectionState CurrentState;

        /// <summary>
        /// True while controls are being filled in code. Handlers check it so that programmatic
        /// changes do not execute model actions.
        /// </summary>
        private bool Updating;

        #endregion
    }
}
