/*
 * Drives a radial-menu page that edits the selected plots' axis parameters, axis scales, display
 * limits, histogram smoothing and axis swap. Update stores the selection in currentState and
 * rebuilds each section from it. The X and Y builders merge every selected item's axis into one
 * AxisInfo, fill the parameter combos, pick which scale, decade and negative-range blocks show,
 * and clamp the origin and max controls to bounds from GetValidClampValue. While a builder writes
 * to controls it sets _Updating, so change handlers fired by those writes return without acting.
 * User edits flow back the other way: handlers read the controls, convert legacy or Astrios
 * display values to world values through the first axis measurement, and execute a model action on
 * the current selection.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public partial class BasicPlotDataPage : BaseDataRadialPage
    {
        #region Private Members

        /// <summary>
        /// Set for the whole of each control rebuild, inside try/finally so an early return or
        /// exception still clears it. Every change handler that executes a model action checks it,
        /// so values written by a rebuild are not sent back to the model as if the user had typed
        /// them.
        /// </summary>
        private bool _Updating;
        #endregion

        public BasicPlotDataPage()
        {
            InitializeComponent();

            // Registered on the page for the bubbling Button.Click, so a click on any button
            // inside the page reaches ButtonClicked and is marked handled before it can bubble on
            // to the page's ancestors.
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked));

            // Combo items are Pair<string,string> objects. First is the text shown and Second is
            // the value read through SelectedValue, which is the measurement name, or the scale
            // description for the Y bin-scale entries.
            _XParameterComboBox.DisplayMemberPath = "First";
            _XParameterComboBox.SelectedValuePath = "Second";

            _YParameterComboBox.DisplayMemberPath = "First";
            _YParameterComboBox.SelectedValuePath = "Second";
            // Maps each smoothing level's integer value to its display text. The keys are the
            // values that SmoothLevelChanged reads back as int and that UpdateHistogramOptions
            // selects by value. Dictionary.Add throws on a repeated key, so the five configured
            // level values must differ.
            var sSmoothLevelsDictionary = new Dictionary<Int32, string>();
            sSmoothLevelsDictionary.Add(Settings.Default.Smooth_Data_Level_1_Value, Settings.Default.Display_Smooth_Data_Level_1);
            sSmoothLevelsDictionary.Add(Settings.Default.Smooth_Data_Level_2_Value, Settings.Default.Display_Smooth_Data_Level_2);
            sSmoothLevelsDictionary.Add(Settings.Default.Smooth_Data_Level_3_Value, Settings.Default.Display_Smooth_Data_Level_3);
            sSmoothLevelsDictionary.Add(Settings.Default.Smooth_Data_Level_4_Value, Settings.Default.Display_Smooth_Data_Level_4);
            sSmoothLevelsDictionary.Add(Settings.Default.Smooth_Data_Level_5_Value, Settings.Default.Display_Smooth_Data_Level_5);
            _SmoothLevelComboBox.ItemsSource = sSmoothLevelsDictionary;
            // Selecting the first level here raises SmoothLevelChanged, which returns early
            // because this.currentState is still null.
            _SmoothLevelComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Restores both display-limit controls of one axis to the full parameter-value bounds
        /// before each rebuild, so a narrower origin minimum or max bound left by an earlier
        /// selection does not carry over. bXAxis true picks the X controls and false picks the Y
        /// controls.
        /// </summary>
        private void InitTerminalLimitValues(bool bXAxis)
        {
            if (bXAxis)
            {
                _XDisplayOriginControl.Minimum = Constants.MinimumParamenterValue;
                _XDisplayOriginControl.Maximum = Constants.MaximumParamenterValue;
                _XDisplayMaxControl.Minimum = Constants.MinimumParamenterValue;
                _XDisplayMaxControl.Maximum = Constants.MaximumParamenterValue;
            }
            else
            {
                _YDisplayOriginControl.Minimum = Constants.MinimumParamenterValue;
                _YDisplayOriginControl.Maximum = Constants.MaximumParamenterValue;
                _YDisplayMaxControl.Minimum = Constants.MinimumParamenterValue;
                _YDisplayMaxControl.Maximum = Constants.MaximumParamenterValue;
            }
        }

        /// <summary>
        /// The page swallows every button click so that it does not travel past the page.
        /// </summary>
        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Entry point for each selection change. A non-null state must hold at least one sheet
        /// item, because each builder indexes SheetItems[0]. The sections are rebuilt in a fixed
        /// order: X, Y, histogram, then bivariate.
        /// </summary>
        public override void Update(SelectionState state)
        {
            // currentState is assigned before the null check, so a null state leaves it null and
            // every handler then returns early.
            this.currentState = state;
            // Runs before the null check, so it also receives a null state.
            EventSourceConfiguration.Update(state);
            if (this.currentState == null)
                return;

            _YAxisMaximumBlock.Update(state);

            UpdateXParameterOptions(state);
            UpdateYParameterOptions(state);
            UpdateHistogramOptions(state);
            UpdateBivariateOptions(state);
        }

        /// <summary>
        /// Rebuilds the X-axis section. Prompts and bounds are reset first, and the first item's
        /// axis is then normalized. All selected X axes are merged into one AxisInfo, which selects
        /// the time, index-sorted or scaled layout. Finally, for a single selection, the shown
        /// limits are clamped to the valid range and the prompts show it.
        /// </summary>
        private void UpdateXParameterOptions(SelectionState state)
        {
            // Hides and empties the X prompts until the valid range for the new selection is
            // known.
            UpdateAxisControlPrompt(AxisType.XAxisType, isReset: true, dMin: 0, dMax: 0);
            InitTerminalLimitValues(true);

            SheetItem sItem = state.SheetItems[0].Item;
            IPlotAxis iPlotAX = sItem.GetXAxis();
            if (iPlotAX != null && iPlotAX.Measurement != null)
            {
                // Time and index-sorted measurements are forced to a linear scale on the model
                // axis itself, outside any action. Their limit controls then step by whole units
                // with no decimals.
                if (iPlotAX.Measurement.MeasurementType == SignalMeasurement.Time || iPlotAX.Measurement.SortType != SortIndexType.None)
                {
                    if (iPlotAX.Scale != Scale.Linear)
                    {
                        iPlotAX.Scale = Scale.Linear;
                    }
                    _XDisplayOriginControl.Change = 1;
                    _XDisplayOriginControl.DecimalPlaces = 0;
                    _XDisplayMaxControl.Change = 1;
                    _XDisplayMaxControl.DecimalPlaces = 0;
                }
            }
            //initialize AxisInfo using the first SheetItem
            AxisInfo info = new AxisInfo(iPlotAX);
            //merge info with the rest of the SheetItemNode collection
            for (int i = 1; i < state.SheetItems.Count; i++)
            {
                sItem = state.SheetItems[i].Item;
                // Folds each further item's X axis into the info built from the first item. The
                // controls below show the merged values, not any single item's values.
                info.MergeValues(new AxisInfo(sItem.GetXAxis()));
            }

            try
            {
                // From here on, control writes must not trigger actions.
                _Updating = true;
                //Parameter ComboBox
                UpdateParamComboBox(_XParameterComboBox, includeScale: false, state: state,
                    selectedMeasurement: info.Measurement, selectedScale: null, isXAxis: true);

                // Returns true only when more than one item is selected, and also sets which X
                // controls are enabled for that case. It runs after UpdateParamComboBox, so its
                // enable choice replaces the one made by the combo update. A true result skips the
                // final clamp and prompt.
                bool bMultipleMeasurement = UpdateXParamForMultipleSelect(state, info);

                // These stay 0 unless a branch below sets them. For a single selection they drive
                // the final clamp and the prompt: dValidMin is the lowest allowed origin,
                // dValidMax the largest allowed max, and dRecommendMax the max shown in the
                // prompt.
                double dValidMin = 0;
                double dValidMax = 0, dRecommendMax = 0;
                // Time axis: stored limits are multiplied by the dataset's time step for display,
                // and the transform handler divides by the step again when writing back. Example:
                // a stored max of 500 with a step of 0.02 shows as Math.Round(10) = 10. With no
                // step the coefficient stays 1 and the raw values show.
                if (info.IsTime)
                {
                    double? dStepTime = null;
                    double dCoeff = 1;
                    if (iPlotAX.Measurement != null)
                    {
                        dStepTime = iPlotAX.Measurement.GetOrCalculateTimeStepForDataSet(ApplicationState.CurrentState.IsAcquisition);
                    }
                    if (dStepTime != null)
                    {
                        dCoeff = dStepTime.Value;
                    }
                    // Time axes offer no scale choice, decades or negative range, so those blocks
                    // are hidden and linear is checked.
                    _XParameterScaleBlock.Visibility = Visibility.Collapsed;
                    _XDecadesBlock.Visibility = Visibility.Collapsed;
                    _XNegativeRangeBlock.Visibility = Visibility.Collapsed;

                    _XParameterLinear.IsChecked = true;
                    _XParameterLog.IsChecked = false;
                    _XParameterBiExp.IsChecked = false;
                    _XNegativeRangeControl.Value = null;
                    // Without a merged max the control defaults to MaximumLogicalValue, and
                    // without a merged origin it defaults to 0.
                    if (info.DisplayMax != null)
                        _XDisplayMaxControl.Value = Math.Round(info.DisplayMax.Value * dCoeff);
                    else
                        _XDisplayMaxControl.Value = Constants.MaximumLogicalValue;
                    if (info.DisplayOrigin != null)
                        _XDisplayOriginControl.Value = Math.Round(info.DisplayOrigin.Value * dCoeff);
                    else
                        _XDisplayOriginControl.Value = 0;
                    _XAxisMaxBlock.Visibility = Visibility.Visible;
                    _XAxisOriginBlock.Visibility = Visibility.Visible;
                    _XDisplayOriginControl.Visibility = Visibility.Visible;
                    // The max control may not go below the current origin.
                    if (info.DisplayOrigin != null)
                        _XDisplayMaxControl.Minimum = Math.Round(info.DisplayOrigin.Value * dCoeff);
                    _XDisplayOriginControl.Minimum = 0;
                    // The max control's bound rounds the displayed range up, while dValidMax
                    // rounds it down. Example: a range of 1000 with a step of 0.0015 gives 1.5, so
                    // the bound is 2 and the valid max is 1.
                    _XDisplayMaxControl.Maximum = Math.Ceiling(iPlotAX.Measurement.Range * dCoeff);
                    dValidMin = 0;
                    if (dStepTime != null)
                    {
                        dValidMax = Math.Floor(iPlotAX.Measurement.Range * dCoeff);
                    }
                    else
                    {
                        // With no time step, legacy mode caps the valid max at
                        // MaximumLogicalValue. Other modes use the range rounded down.
                        if (iPlotAX.Measurement.Protocol.CurrentMode == ScaleModeType.Legacy)
                            dValidMax = Math.Min(Constants.MaximumLogicalValue, Math.Floor(iPlotAX.Measurement.Range));
                        else
                            dValidMax = Math.Floor(iPlotAX.Measurement.Range);
                    }
                    // For time and index-sorted axes the prompt recommends the valid max itself.
                    dRecommendMax = dValidMax;
                }
                else if (info.IsIndexSorting)
                {
                    _XParameterScaleBlock.Visibility = Visibility.Collapsed;
                    _XDecadesBlock.Visibility = Visibility.Collapsed;
                    _XNegativeRangeBlock.Visibility = Visibility.Collapsed;

                    _XParameterLinear.IsChecked = true;
                    _XParameterLog.IsChecked = false;
                    _XParameterBiExp.IsChecked = false;
                    _XNegativeRangeControl.Value = null;
                    if (info.DisplayMax != null)
                        _XDisplayMaxControl.Value = Math.Round(info.DisplayMax.Value);
                    else
                        _XDisplayMaxControl.Value = Constants.MaximumLogicalValue;
                    if (info.DisplayOrigin != null)
                        _XDisplayOriginControl.Value = Math.Round(info.DisplayOrigin.Value);
                    else
                        _XDisplayOriginControl.Value = 0;
                    _XAxisMaxBlock.Visibility = Visibility.Visible;
                    _XAxisOriginBlock.Visibility = Visibility.Visible;
                    _XDisplayOriginControl.Visibility = Visibility.Visible;
                    if (info.DisplayOrigin != null)
                        _XDisplayMaxControl.Minimum = Math.Round(info.DisplayOrigin.Value);
                    _XDisplayOriginControl.Minimum = 0;
                    _XDisplayMaxControl.Maximum = Math.Ceiling(iPlotAX.Measurement.Range);
                    dValidMin = 0;
                    if (iPlotAX.Measurement.Protocol.CurrentMode == ScaleModeType.Legacy)
                        dValidMax = Math.Min(Constants.MaximumLogicalValue, Math.Floor(iPlotAX.Measurement.Range));
                    else
                        dValidMax = Math.Floor(iPlotAX.Measurement.Range);
                    dRecommendMax = dValidMax;
                }
                else
                {
                    // The scaled layout needs the first item's measurement. Without it the method
                    // returns, keeping the controls as already set, and the finally still clears
                    // _Updating.
                    if (iPlotAX == null || iPlotAX.Measurement == null)
                        return;
                    this._XParameterScaleBlock.Visibility = Visibility.Visible;
                    // Exactly one scale button is checked when the merged scale is known. A null
                    // merged scale leaves all three unchecked.
                    this._XParameterLinear.IsChecked = (info.Scale == Scale.Linear);
                    this._XParameterLog.IsChecked = (info.Scale == Scale.Log);
                    this._XParameterBiExp.IsChecked = (info.Scale == Scale.Logicle);
                    this._XTransformOptionsBlock.Visibility = Visibility.Visible;
                    // Auto is made visible only for a single selection.
                    if (bMultipleMeasurement == false)
                        _XDisplayAutoControl.Visibility = Visibility.Visible;

                    this._XDecadesBlock.Visibility = Visibility.Collapsed;
                    this._XNegativeRangeBlock.Visibility = Visibility.Collapsed;
                    // Decades apply to both log and bi-exp scales, and the negative-range width
                    // applies to bi-exp only.
                    bool bBoth = ((info.Scale == Scale.Logicle) || (info.Scale == Scale.Log)) ? true : false;
                    bool bNegativeRange = ((info.Scale == Scale.Logicle)) ? true : false;
                    // A null merged scale hides the origin and max blocks, because there is no
                    // single scale to express limits in.
                    if (info.Scale != null)
                    {
                        _XAxisOriginBlock.Visibility = Visibility.Visible;
                        _XAxisMaxBlock.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _XAxisOriginBlock.Visibility = Visibility.Collapsed;
                        _XAxisMaxBlock.Visibility = Visibility.Collapsed;
                    }
                    if (bNegativeRange)
                        this._XNegativeRangeBlock.Visibility = Visibility.Visible;
                    else
                        this._XNegativeRangeBlock.Visibility = Visibility.Collapsed;
                    if (bBoth)
                        this._XDecadesBlock.Visibility = Visibility.Visible;
                    else
                        this._XDecadesBlock.Visibility = Visibility.Collapsed;
                    // The negative-range percentage cannot go below 1.
                    _XNegativeRangeControl.Minimum = 1;

                    SetRangeTextBlockValue(info.DisplayOrigin, _XParameterLog, _XDisplayOriginControl);
                    SetRangeTextBlockValue(info.DisplayMax, _XParameterLog, _XDisplayMaxControl);

                    _XDecadesControl.Maximum = Constants.MaximumLogDecades;
                    // Decades come straight from the merged info. Only a single selection falls
                    // back to DefaultLogDecade when that value is null, so a multiple selection
                    // with no merged value leaves the control empty.
                    _XDecadesControl.Value = info.Decades;
                    if (bMultipleMeasurement == false)
                    {
                        if (info.Decades == null)
                            _XDecadesControl.Value = Constants.DefaultLogDecade;
                    }

                    if (info.Width != null)
                    {
                        // Width is stored as a fraction and shown as a percentage, so 0.5 shows as
                        // 50. The handlers divide by 100 when writing back.
                        _XNegativeRangeControl.Value = info.Width.Value * 100;
                    }
                    else
                    {
                        // A multiple selection with no merged width leaves the control empty. A
                        // single selection defaults to 1.
                        if (bMultipleMeasurement == true)
                            _XNegativeRangeControl.Value = info.Width;
                        else
                            _XNegativeRangeControl.Value = 1;
                    }

                    // If the shown limits fail CheckInputValueValid, the method returns before any
                    // clamp or prompt update, and the finally still clears _Updating.
                    var bValidate = CheckInputValueValid(_XDisplayOriginControl, _XDisplayMaxControl, _XParameterLog);
                    if (bValidate == false)
                        return;
                    // After the merge loop, sItem is the last selected item, so that item's
                    // protocol mode picks the clamp case. iPlotAX is still the first item's axis,
                    // and its measurement supplies the range.
                    GetValidClampValue(sItem, iPlotAX, info, _XNegativeRangeControl, _XDecadesControl,
                        ref dValidMin, ref dValidMax, ref dRecommendMax);
                    // GetValidClampValue leaves both limits at 0 when the scale is null, the
                    // bi-exp width or decades differ, or the mode matches no case; the control
                    // bounds are then kept.
                    if (dValidMin != 0 || dValidMax != 0)
                    {
                        // The origin minimum becomes the lowest valid origin, and the max bound
                        // becomes the valid max rounded up.
                        _XDisplayOriginControl.Minimum = dValidMin;
                        _XDisplayMaxControl.Maximum = Math.Ceiling(dValidMax);
                    }
                }
                // Update Display Min Max value
                if (bMultipleMeasurement == false)
                {
                    // Single selection only: a max above dValidMax is pulled down to it, and an
                    // origin below dValidMin is raised to it. Null values are left alone.
                    if (_XDisplayMaxControl.Value != null)
                    {
                        if (dValidMax < _XDisplayMaxControl.Value.Value)
                            _XDisplayMaxControl.Value = dValidMax;
                    }
                    if (_XDisplayOriginControl.Value != null)
                    {
                        if (_XDisplayOriginControl.Value.Value < dValidMin)
                            _XDisplayOriginControl.Value = dValidMin;
                    }
                    // The prompt shows the recommended max, which can be lower than the accepted
                    // max. In full-range mode it is the range rounded up, while the control
                    // accepts up to MaximumParamenterValue.
                    UpdateAxisControlPrompt(AxisType.XAxisType, isReset: false, dMin: dValidMin, dMax: dRecommendMax);
                }
            }
            finally
            {
                _Updating = false;
            }
        }

        /// <summary>
        /// Handles a change to the X decades. When log is not checked the change is passed to the
        /// general transform handler. Under log, the origin control is not read; the lower world
        /// limit comes from the decades instead: Range / 10^decades. Example: a range of 262144
        /// with 4 decades gives 26.2144.
        /// </summary>
        private void _XDecadesControlValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.currentState == null || _Updating) return;
            if (_XParameterLog.IsChecked == false) // linear or bi-exp case
            {
                XTransformOptionsValueChanged(sender, e);
                return;
            }
            var bValidate = CheckInputValueValid(_XDisplayOriginControl, _XDisplayMaxControl, _XParameterLog);
            if (bValidate == false)
                return;
            // Both queries use the same filter, so names and measurements stay index-aligned.
            // AxisMeasurements[0], the first item that has an X measurement, supplies the range
            // and conversions for every named measurement.
            IEnumerable<string> xAxisMeasurementNames = this.currentState.SheetItems
                .Where(N => N.Item.GetXAxis() != null && N.Item.GetXAxis().Measurement != null)
                .Select(N => N.Item.GetXAxis().MeasurementName);
            IEnumerable<Measurement> measurements = this.currentState.SheetItems
                .Where(N => N.Item.GetXAxis() != null && N.Item.GetXAxis().Measurement != null)
                .Select(N => N.Item.GetXAxis().Measurement);
            Measurement[] AxisMeasurements = measurements.ToArray();

            if (_XParameterLog.IsChecked == true) // log case
            {
                double number = Constants.DefaultLogDecade;
                if (_XDecadesControl.Value != null)
                    number = _XDecadesControl.Value.Value;
                // A null max falls back to MaximumParamenterValue before the mode conversion.
                double max = _XDisplayMaxControl.Value != null ? _XDisplayMaxControl.Value.Value : Constants.MaximumParamenterValue;
                var minLog = AxisMeasurements[0].Range / Math.Pow(10, number);
                var mode = this.currentState.SheetItems[0].Item.Protocol.CurrentMode;
                // In legacy and Astrios modes the shown max is in display units and is converted
                // to world units for the chosen decade count. Full-range values are already world
                // values.
                switch (mode)
                {
                    case ScaleModeType.Legacy:
                        max = AxisMeasurements[0].LegacyToWorldForLog(max, number);
                        break;

                    case ScaleModeType.Astrios:
                        max = AxisMeasurements[0].AstriosToWorldForLog(max, number);
                        break;
                }
                // If the decade floor is not below the converted max, the range would be empty, so
                // the max falls back to the full measurement range.
                if (minLog >= max)
                    max = AxisMeasurements[0].Range;

                this.currentState.Host.Model.Execute(
                    new SetLogTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        xAxisMeasurementNames,
                        number, minLog, max, RadialMenuUtilities.IsNewInteraction()));
            }
        }

        /// <summary>
        /// Y counterpart of the X decades handler. It uses the same Range / 10^decades floor and
        /// the same fallback to the full range when the floor reaches the max.
        /// </summary>
        private void _YDecadesControlValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.currentState == null || _Updating) return;
            if (_YParameterLog.IsChecked == false) // linear or bi-exp case
            {
                YTransformOptionsValueChanged(sender, e);
                return;
            }

            var bValidate = CheckInputValueValid(_YDisplayOriginControl, _YDisplayMaxControl, _YParameterLog);
            if (bValidate == false)
                return;
            // Only Y axes that have a measurement are named, and the first of them supplies the
            // range and conversions.
            IEnumerable<string> yAxisMeasurementNames = this.currentState.SheetItems
                .Where(N => N.Item.GetYAxis() != null && N.Item.GetYAxis().Measurement != null)
                .Select(N => N.Item.GetYAxis().MeasurementName);
            IEnumerable<Measurement> measurements = this.currentState.SheetItems
                .Where(N => N.Item.GetYAxis() != null && N.Item.GetYAxis().Measurement != null)
                .Select(N => N.Item.GetYAxis().Measurement);
            Measurement[] AxisMeasurements = measurements.ToArray();

            if (_YParameterLog.IsChecked == true) // log case
            {
                double number = Constants.DefaultLogDecade;
                if (_YDecadesControl.Value != null)
                    number = _YDecadesControl.Value.Value;
                double max = _YDisplayMaxControl.Value != null ? _YDisplayMaxControl.Value.Value : Constants.MaximumParamenterValue;
                var minLog = AxisMeasurements[0].Range / Math.Pow(10, number);
                if (this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Legacy)
                    max = AxisMeasurements[0].LegacyToWorldForLog(max, number);
                else if (this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Astrios)
                    max = AxisMeasurements[0].AstriosToWorldForLog(max, number);

                if (minLog >= max)
                    max = AxisMeasurements[0].Range;

                this.currentState.Host.Model.Execute(
                    new SetLogTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        yAxisMeasurementNames,
                        number, minLog, max, RadialMenuUtilities.IsNewInteraction()));
            }
        }

        /// <summary>
        /// Returns false for a single item and leaves enablement to the combo update. For several
        /// items, any histogram or scatter plot without an X measurement disables every X control.
        /// With no time axes, the controls stay enabled and Auto is enabled only when all
        /// measurements match and the merged scale is known. With at least one time axis, matching
        /// measurements enable everything and mismatching ones disable everything.
        /// </summary>
        private bool UpdateXParamForMultipleSelect(SelectionState state, AxisInfo info)
        {
            if (state.SheetItems.Count > 1)
            {
                // Counts the items whose X measurement is a time measurement. Items that are
                // neither histograms nor scatter plots are skipped.
                int iSortCount = 0;
                foreach (var node in state.SheetItems)
                {
                    if (node.Item is HistogramPlotSheetItem)
                    {
                        var psItem = node.Item as HistogramPlotSheetItem;
                        if (psItem.Axis == null || psItem.Axis.Measurement == null)
                        {
                            SetXParameterEnble(false, false);
                            return true;
                        }
                        if (psItem.Axis.Measurement.MeasurementType == SignalMeasurement.Time)
                            iSortCount++;
                    }
                    else if (node.Item is ScatterPlotSheetItem)
                    {
                        var psItem = node.Item as ScatterPlotSheetItem;
                        if (psItem.XAxis == null || psItem.XAxis.Measurement == null)
                        {
                            SetXParameterEnble(false, false);
                            return true;
                        }
                        if (psItem.XAxis.Measurement.MeasurementType == SignalMeasurement.Time)
                            iSortCount++;
                    }
                }
                bool isSameMeasurement = CheckAllMeasurementSame(true);
                if (iSortCount == 0)
                {
                    if (isSameMeasurement && info.Scale != null)
                    {
                        SetXParameterEnble(true, true);
                    }
                    else
                        SetXParameterEnble(true, false);
                }
                else
                {
                    if (isSameMeasurement)
                        SetXParameterEnble(true, true);
                    else
                        SetXParameterEnble(false, false);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares each histogram or scatter item's measurement with the first one found, using
        /// Equals, and stops at the first mismatch. Histograms always compare their X axis, while
        /// scatter plots use X or Y according to bXAxis. Other item types are passed over, so a
        /// selection with no such items counts as matching.
        /// </summary>
        private bool CheckAllMeasurementSame(bool bXAxis)
        {
            bool bResult = true;
            Measurement preAxisMeasurement = null;
            foreach (var node in this.currentState.SheetItems)
            {
                if (node.Item is HistogramPlotSheetItem)
                {
                    if (preAxisMeasurement == null)
                        preAxisMeasurement = node.Item.GetXAxis().Measurement;
                    else if (preAxisMeasurement.Equals(node.Item.GetXAxis().Measurement) == false)
                    {
                        bResult = false;
                        break;
                    }
                }
                if (node.Item is ScatterPlotSheetItem)
                {
                    if (preAxisMeasurement == null)
                        preAxisMeasurement = (bXAxis==true) ? node.Item.GetXAxis().Measurement : node.Item.GetYAxis().Measurement;
                    else
                    {
                        var measurement = (bXAxis == true) ? node.Item.GetXAxis().Measurement : node.Item.GetYAxis().Measurement;
                        if (preAxisMeasurement.Equals(measurement) == false)
                        {
                            bResult = false;
                            break;
                        }
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// isReset hides and empties both prompts of the axis. Otherwise dMin and dMax are
        /// formatted by SetPromptDisplayFormat and shown beside the origin and range labels. The
        /// log flag is read through IsChecked.Value, so the axis's log button must hold a definite
        /// state whenever prompts are shown.
        /// </summary>
        private void UpdateAxisControlPrompt(AxisType iAxis, bool isReset, double dMin, double dMax)
        {
            string sMinText;
            string sMaxText;
            if (iAxis == AxisType.XAxisType)
            {
                if (isReset)
                {
                    _XMinLabelStart.Text = Properties.Resources.Sheet_DisplayOriginLabel;
                    _XDisplayOriginControlPrompt.Visibility = Visibility.Collapsed;
                    _XDisplayOriginControlPrompt.Content = string.Empty;

                    _XMaxLabelStart.Text = Properties.Resources.Sheet_DisplayRangeLabel;
                    _XDisplayMaxControlPrompt.Visibility = Visibility.Collapsed;
                    _XDisplayMaxControlPrompt.Content = string.Empty;
                }
                else
                {
                    SetPromptDisplayFormat(dMin, dMax, out sMinText, out sMaxText, isLog: _XParameterLog.IsChecked.Value);
                    _XMinLabelStart.Text = Properties.Resources.Sheet_DisplayOriginLabel;
                    _XDisplayOriginControlPrompt.Visibility = Visibility.Visible;
                    _XDisplayOriginControlPrompt.Content = string.Format(CultureInfo.CurrentCulture, "{0}", sMinText);
                    _XMaxLabelStart.Text = Properties.Resources.Sheet_DisplayRangeLabel;
                    _XDisplayMaxControlPrompt.Visibility = Visibility.Visible;
                    _XDisplayMaxControlPrompt.Content = string.Format(CultureInfo.CurrentCulture, "{0}", sMaxText);
                }
            }
            else if (iAxis == AxisType.YAxisType)
            {
                if (isReset)
                {
                    _YMinLabelStart.Text = Properties.Resources.Sheet_DisplayOriginLabel;
                    _YDisplayOriginControlPrompt.Visibility = Visibility.Collapsed;
                    _YDisplayOriginControlPrompt.Content = string.Empty;

                    _YMaxLabelStart.Text = Properties.Resources.Sheet_DisplayRangeLabel;
                    _YDisplayMaxControlPrompt.Visibility = Visibility.Collapsed;
                    _YDisplayMaxControlPrompt.Content = string.Empty;
                }
                else
                {
                    SetPromptDisplayFormat(dMin, dMax, out sMinText, out sMaxText, isLog: _YParameterLog.IsChecked.Value);
                    _YMinLabelStart.Text = Properties.Resources.Sheet_DisplayOriginLabel;
                    _YDisplayOriginControlPrompt.Visibility = Visibility.Visible;
                    _YDisplayOriginControlPrompt.Content = string.Format(CultureInfo.CurrentCulture, "{0}", sMinText);
                    _YMaxLabelStart.Text = Properties.Resources.Sheet_DisplayRangeLabel;
                    _YDisplayMaxControlPrompt.Visibility = Visibility.Visible;
                    _YDisplayMaxControlPrompt.Content = string.Format(CultureInfo.CurrentCulture, "{0}", sMaxText);
                }
            }
        }

        /// <summary>
        /// Legacy mode is taken from the first selected item, and any other mode, or no state,
        /// formats as full range. Legacy log prompts get four fixed decimals, so 12.5 shows as
        /// "12.5000". Outside legacy, log values below 1 use N4 so small floors stay visible:
        /// 0.0262144 shows as "0.0262" and 262144 as "262,144" in an English culture. Every other
        /// case uses N0.
        /// </summary>
        private void SetPromptDisplayFormat(
            double dMin, double dMax,
            out string sMinText, out string sMaxText, bool isLog)
        {
            CultureInfo cultureinfo = CultureInfo.CurrentCulture;
            sMinText = string.Empty;
            sMaxText = string.Empty;
            ScaleModeType iMode = ScaleModeType.FullRange;
            if (this.currentState != null)
            {
                SheetItem sittItem = this.currentState.SheetItems[0].Item;
                if (sittItem.Protocol.CurrentMode == ScaleModeType.Legacy)
                    iMode = ScaleModeType.Legacy;
            }
            if (iMode == ScaleModeType.Legacy)
            {
                if (isLog)
                {
                    sMinText = dMin.ToString("0.0000", cultureinfo);
                    sMaxText = dMax.ToString("0.0000", cultureinfo);
                }
                else
                {
                    sMinText = dMin.ToString("N0", cultureinfo);
                    sMaxText = dMax.ToString("N0", cultureinfo);
                }
            }
            else
            {
                if (isLog)
                {
                    if (dMin < 1)
                        sMinText = dMin.ToString("N4", cultureinfo);
                    else
                        sMinText = dMin.ToString("N0", cultureinfo);

                    if (dMax < 1)
                        sMaxText = dMax.ToString("N4", cultureinfo);
                    else
                        sMaxText = dMax.ToString("N0", cultureinfo);
                }
                else
                {
                    sMinText = dMin.ToString("N0", cultureinfo);
                    sMaxText = dMax.ToString("N0", cultureinfo);
                }
            }
        }

        private void SetXStartPoint(object sender, RoutedEventArgs e)
        {
            Button buttonSender = sender as Button;
            // double.Parse without a culture uses the current culture, so the button's label must
            // be a number written in that culture. The same holds for the other start and end
            // buttons.
            _XDisplayOriginControl.Value = double.Parse(buttonSender.Content.ToString());
        }

        private void SetXEndPoint(object sender, RoutedEventArgs e)
        {
            Button buttonSender = sender as Button;
            // Same as the start button, but sets the X max control.
            _XDisplayMaxControl.Value = double.Parse(buttonSender.Content.ToString());
        }

        #region Y Axis Part

        private void SetYStartPoint(object sender, RoutedEventArgs e)
        {
            Button buttonSender = sender as Button;
            // Y counterpart of the X start button.
            _YDisplayOriginControl.Value = double.Parse(buttonSender.Content.ToString());
        }

        private void SetYEndPoint(object sender, RoutedEventArgs e)
        {
            Button buttonSender = sender as Button;
            // Y counterpart of the X end button.
            _YDisplayMaxControl.Value = double.Parse(buttonSender.Content.ToString());
        }

        /// <summary>
        /// Y counterpart of the X rebuild. The merged info also carries each item's histogram bin
        /// scale, and the combo lists the bin scales before the measurements. When the info says
        /// scale options are hidden, a time axis gets time limits and any other axis hides the
        /// scale and transform blocks and clears its limits. Otherwise index-sorted and scaled axes
        /// are handled as on X.
        /// </summary>
        private void UpdateYParameterOptions(SelectionState state)
        {
            UpdateAxisControlPrompt(AxisType.YAxisType, isReset: true, dMin: 0, dMax: 0);
            InitTerminalLimitValues(false);

            SheetItem sItem = state.SheetItems[0].Item;
            IPlotAxis iPlotAY = sItem.GetYAxis();
            if (iPlotAY != null && iPlotAY.Measurement != null)
            {
                if (iPlotAY.Measurement.MeasurementType == SignalMeasurement.Time || 
                    iPlotAY.Measurement.SortType != SortIndexType.None)
                {
                    // As on X, time and index-sorted Y measurements force the model axis to linear
                    // and whole-unit steps.
                    if (iPlotAY.Scale != Scale.Linear)
                    {
                        iPlotAY.Scale = Scale.Linear;
                    }
                    _YDisplayOriginControl.Change = 1;
                    _YDisplayOriginControl.DecimalPlaces = 0;
                    _YDisplayMaxControl.Change = 1;
                    _YDisplayMaxControl.DecimalPlaces = 0;
                }
            }
            //initialize AxisInfo using the first SheetItem
            AxisInfo info = new AxisInfo(iPlotAY, RadialMenuUtilities.GetBinScale(sItem));

            //merge info with the rest of the SheetItemNode collection
            for (int i = 1; i < state.SheetItems.Count; i++)
            {
                sItem = state.SheetItems[i].Item;
                // Each item's bin scale is merged too, so the combo can preselect a shared scale
                // when no measurement name is shared.
                info.MergeValues(new AxisInfo(sItem.GetYAxis(), RadialMenuUtilities.GetBinScale(sItem)));
            }

            try
            {
                _Updating = true;

                // includeScale puts the bin-scale entries first. The combo selects the merged
                // measurement name when there is one, and otherwise the entry whose index matches
                // the merged bin scale.
                UpdateParamComboBox(_YParameterComboBox, includeScale: true, state: state,
                    selectedMeasurement: info.Measurement, selectedScale: info.BinScale, isXAxis: false);

                bool bMultipleMeasurement = UpdateYParamForMultipleSelect(state, info);

                double dValidMin = 0;
                double dValidMax = 0, dRecommendMax = 0;

                // Hidden scale options lead to two layouts: time limits, or for other measurements
                // a bare auto-only layout.
                if (info.ShowScaleOptions == false)
                {
                    if (info.IsTime)
                    {
                        // UpdateTimeYAxis fills dValidMin and dValidMax by ref, and the prompt
                        // recommends the same max.
                        UpdateTimeYAxis(iPlotAY, info, ref dValidMin, ref dValidMax);
                        dRecommendMax = dValidMax;
                    }
                    else
                    {
                        _YParameterScaleBlock.Visibility = Visibility.Collapsed;
                        _YTransformOptionsBlock.Visibility = Visibility.Collapsed;
                        _YParameterLinear.IsChecked = true;
                        // Both limits are cleared, so the single-selection clamp below has nothing
                        // to adjust, since it only acts on non-null values.
                        _YDisplayOriginControl.Value = null;
                        _YDisplayMaxControl.Value = null;
                        _YDisplayAutoControl.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (info.IsIndexSorting)
                    {
                        _YParameterScaleBlock.Visibility = Visibility.Collapsed;
                        _YDecadesBlock.Visibility = Visibility.Collapsed;
                        _YNegativeRangeBlock.Visibility = Visibility.Collapsed;
                        _YTransformOptionsBlock.Visibility = Visibility.Visible;

                        _YParameterLinear.IsChecked = true;
                        _YParameterLog.IsChecked = false;
                        _YParameterBiExp.IsChecked = false;
                        _YNegativeRangeControl.Value = null;
                        if (info.DisplayOrigin != null)
                            _YDisplayOriginControl.Value = Math.Round(info.DisplayOrigin.Value);
                        else
                            _YDisplayOriginControl.Value = 0;
                        if (info.DisplayMax != null)
                            _YDisplayMaxControl.Value = Math.Round(info.DisplayMax.Value);
                        else
                            _YDisplayMaxControl.Value = Constants.MaximumParamenterValue;
                        if (info.DisplayOrigin != null)
                            _YDisplayMaxControl.Minimum = Math.Round(info.DisplayOrigin.Value);
                        _YDisplayOriginControl.Minimum = 0;
                        _YDisplayMaxControl.Maximum = Math.Ceiling(iPlotAY.Measurement.Range);
                        dValidMin = 0;
                        if (iPlotAY.Measurement.Protocol.CurrentMode == ScaleModeType.Legacy)
                            dValidMax = Math.Min(Constants.MaximumLogicalValue, Math.Floor(iPlotAY.Measurement.Range));
                        else
                            dValidMax = Math.Floor(iPlotAY.Measurement.Range);
                        dRecommendMax = dValidMax;
                    }
                    else
                    {
                        if (iPlotAY == null || iPlotAY.Measurement == null)
                            return;
                        _YParameterScaleBlock.Visibility = Visibility.Visible;
                        _YParameterLinear.IsChecked = (info.Scale == Scale.Linear);
                        _YParameterLog.IsChecked = (info.Scale == Scale.Log);
                        _YParameterBiExp.IsChecked = (info.Scale == Scale.Logicle);

                        _YNegativeRangeControl.Value = ((info.Width == null) ? 1 : info.Width*100);
                        _YTransformOptionsBlock.Visibility = Visibility.Visible;
                        if (bMultipleMeasurement == false)
                            _YDisplayAutoControl.Visibility = Visibility.Visible;

                        _YDecadesBlock.Visibility = Visibility.Collapsed;
                        _YNegativeRangeBlock.Visibility = Visibility.Collapsed;
                        // As on X: the width applies to bi-exp only, decades apply to log and
                        // bi-exp, and a null merged scale hides the origin and max blocks.
                        bool bNegativeRange = ((info.Scale == Scale.Logicle)) ? true : false;
                        bool bBoth = ((info.Scale == Scale.Logicle) || (info.Scale == Scale.Log)) ? true : false;
                        if (info.Scale != null)
                        {
                            _YAxisOriginBlock.Visibility = Visibility.Visible;
                            _YAxisMaxBlock.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            _YAxisOriginBlock.Visibility = Visibility.Collapsed;
                            _YAxisMaxBlock.Visibility = Visibility.Collapsed;
                        }
                        if (bNegativeRange)
                            this._YNegativeRangeBlock.Visibility = Visibility.Visible;
                        else
                            this._YNegativeRangeBlock.Visibility = Visibility.Collapsed;
                        if (bBoth)
                            this._YDecadesBlock.Visibility = Visibility.Visible;
                        else
                            this._YDecadesBlock.Visibility = Visibility.Collapsed;
                        _YNegativeRangeControl.Minimum = 1;

                        SetRangeTextBlockValue(info.DisplayOrigin, _YParameterLog, _YDisplayOriginControl);
                        SetRangeTextBlockValue(info.DisplayMax, _YParameterLog, _YDisplayMaxControl);

                        _YDecadesControl.Maximum = Constants.MaximumLogDecades;
                        // Decades fall back to the default only for a single selection.
                        _YDecadesControl.Value = info.Decades;
                        if (bMultipleMeasurement == false)
                        {
                            if (info.Decades == null)
                                _YDecadesControl.Value = Constants.DefaultLogDecade;
                        }

                        if (info.Width != null)
                        {
                            // The fraction is shown as a percentage, and a missing value stays
                            // empty for a multiple selection or becomes 1 for a single one.
                            _YNegativeRangeControl.Value = info.Width.Value * 100;
                        }
                        else
                        {
                            if (bMultipleMeasurement == true)
                                _YNegativeRangeControl.Value = info.Width;
                            else
                                _YNegativeRangeControl.Value = 1;
                        }
                        var bValidate = CheckInputValueValid(_YDisplayOriginControl, _YDisplayMaxControl, _YParameterLog);
                        if (bValidate == false)
                            return;
                        // As on X, sItem is the last selected item here, and iPlotAY is the first
                        // item's axis.
                        GetValidClampValue(sItem, iPlotAY, info, _YNegativeRangeControl, _YDecadesControl,
                            ref dValidMin, ref dValidMax, ref dRecommendMax);
                        // Bounds change only when GetValidClampValue produced a nonzero limit.
                        if (dValidMin != 0 || dValidMax != 0)
                        {
                            _YDisplayOriginControl.Minimum = dValidMin;
                            _YDisplayMaxControl.Maximum = Math.Ceiling(dValidMax);
                        }
                    }
                }
                // Update Display Min Max value
                if (bMultipleMeasurement == false)
                {
                    // Single selection only: the same clamp and prompt as on X.
                    if (_YDisplayMaxControl.Value != null)
                    {
                        if (dValidMax < _YDisplayMaxControl.Value.Value)
                            _YDisplayMaxControl.Value = dValidMax;
                    }
                    if (_YDisplayOriginControl.Value != null)
                    {
                        if (_YDisplayOriginControl.Value.Value < dValidMin)
                            _YDisplayOriginControl.Value = dValidMin;
                    }
                    UpdateAxisControlPrompt(AxisType.YAxisType, isReset: false, dMin: dValidMin, dMax: dRecommendMax);
                }
            }
            finally
            {
                _Updating = false;
            }
        }

        /// <summary>
        /// Find the limit values for specified Y Axis time info.
        /// </summary>
        /// <param name="iPlotAY">Specified iPlotAY info.</param>
        /// <param name="info">Shared axis info including time info.</param>
        private void UpdateTimeYAxis(IPlotAxis iPlotAY, AxisInfo info,
            ref double dValidMin, ref double dValidMax)
        {
            double? dStepTime = null;
            dStepTime = null;
            // The coefficient stays 1 when the measurement has no time step, so stored limits are
            // shown unscaled.
            double dCoeff = 1;
            if (iPlotAY.Measurement != null)
            {
                dStepTime = iPlotAY.Measurement.GetOrCalculateTimeStepForDataSet(ApplicationState.CurrentState.IsAcquisition);
            }
            if (dStepTime != null)
            {
                dCoeff = dStepTime.Value;
            }
            _YParameterScaleBlock.Visibility = Visibility.Collapsed;
            _YDecadesBlock.Visibility = Visibility.Collapsed;
            _YNegativeRangeBlock.Visibility = Visibility.Collapsed;
            _YTransformOptionsBlock.Visibility = Visibility.Visible;

            _YParameterLinear.IsChecked = true;
            _YParameterLog.IsChecked = false;
            _YParameterBiExp.IsChecked = false;
            _YNegativeRangeControl.Value = null;
            // Stored limits are multiplied by the step and rounded. Example: an origin of 250 with
            // a step of 0.02 shows as 5. Without a stored value the origin is 0 and the max is
            // MaximumParamenterValue.
            if (info.DisplayOrigin != null)
                _YDisplayOriginControl.Value = Math.Round(info.DisplayOrigin.Value * dCoeff);
            else
                _YDisplayOriginControl.Value = 0;
            if (info.DisplayMax != null)
                _YDisplayMaxControl.Value = Math.Round(info.DisplayMax.Value * dCoeff);
            else
                _YDisplayMaxControl.Value = Constants.MaximumParamenterValue;
            if (info.DisplayOrigin != null)
                _YDisplayMaxControl.Minimum = Math.Round(info.DisplayOrigin.Value * dCoeff);
            _YDisplayOriginControl.Minimum = 0;
            // The bound rounds the displayed range up and the valid max rounds it down. Without a
            // step, legacy mode also caps the valid max at MaximumLogicalValue.
            _YDisplayMaxControl.Maximum = Math.Ceiling(iPlotAY.Measurement.Range * dCoeff);
            dValidMin = 0;
            if (dStepTime != null)
            {
                dValidMax = Math.Floor(iPlotAY.Measurement.Range * dCoeff);
            }
            else
            {
                if (iPlotAY.Measurement.Protocol.CurrentMode == ScaleModeType.Legacy)
                    dValidMax = Math.Min(Constants.MaximumLogicalValue, Math.Floor(iPlotAY.Measurement.Range));
                else
                    dValidMax = Math.Floor(iPlotAY.Measurement.Range);
            }
        }

        /// <summary>
        /// Y counterpart of the multiple-selection check. Only scatter plots are examined for a Y
        /// measurement and time axes, so histograms neither disable the block nor add to the count.
        /// </summary>
        private bool UpdateYParamForMultipleSelect(SelectionState state, AxisInfo info)
        {
            if (state.SheetItems.Count > 1)
            {
                int iSortCount = 0;
                foreach (var node in state.SheetItems)
                {
                    if (node.Item is ScatterPlotSheetItem)
                    {
                        var psItem = node.Item as ScatterPlotSheetItem;
                        if (psItem.YAxis == null || psItem.YAxis.Measurement == null)
                        {
                            SetYParameterEnble(false, false);
                            return true;
                        }
                        if (psItem.YAxis.Measurement.MeasurementType == SignalMeasurement.Time)
                            iSortCount++;
                    }
                }
                bool isSameMeasurement = CheckAllMeasurementSame(false);
                if (iSortCount == 0)
                {
                    if (isSameMeasurement && info.Scale != null)
                    {
                        SetYParameterEnble(true, true);
                    }
                    else
                        SetYParameterEnble(true, false);
                }
                else
                {
                    if (isSameMeasurement)
                        SetYParameterEnble(true, true);
                    else
                        SetYParameterEnble(false, false);
                }
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Computes the display-limit bounds for the mode and scale. dValidMin is the lowest origin
        /// that can be shown, dValidMax the largest value the max control accepts, and
        /// dRecommendMax the value offered in the prompt. The legacy and Astrios bounds are in
        /// those modes' display units, scaled by display maximum over the measurement range.
        /// A bi-exp selection whose widths or decades differ leaves the limits unchanged.
        /// </summary>
        private static void GetValidClampValue(SheetItem item, IPlotAxis ipAxis, AxisInfo info,
            NumericUpDown widthControl, NumericUpDown decadesControl,
            ref double dValidMin, ref double dValidMax, ref double dRecommendMax)
        {
            // The limits are left unchanged when the merged scale is unknown or when a bi-exp
            // width or decades control is empty, since the logicle minimum needs both values.
            if (info.Scale == null || (info.Scale == Scale.Logicle && (widthControl.Value == null || decadesControl.Value == null)))
                return;
            switch (item.Protocol.CurrentMode)
            {
                case ScaleModeType.Legacy:
                    switch (info.Scale)
                    {
                        case Scale.Linear:
                            dValidMin = 0;
                            break;
                        case Scale.Log:
                            // The log floor is Range / 10^decades in world units, then converted
                            // to legacy units. Example: a range of 100000 with 5 decades gives 1
                            // before conversion.
                            var logTemp = ipAxis.Measurement.ScaleCoefficients[Scale.Log] as LogarithmicScaleCoefficients;
                            dValidMin = ipAxis.Measurement.Range / Math.Pow(10, logTemp.Decades);
                            dValidMin = ipAxis.Measurement.WorldToLegacy(dValidMin);
                            break;
                        case Scale.Logicle:
                            // The bi-exp origin is the inverse logicle evaluated at 0 on a scale
                            // topped by MaximumLogicalValue, using the width control's percentage
                            // as a fraction (50 becomes 0.5) and the shown decades, then rounded.
                            dValidMin = Math.Round(Compute.KaluzaMath.InverseLogicle(
                                0, Constants.MaximumLogicalValue, widthControl.Value.Value / 100, decadesControl.Value.Value));
                            break;
                    }
                    dRecommendMax = Constants.MaximumLogicalValue;
                    // The accepted max is MaximumParamenterValue expressed in legacy units by the
                    // ratio MaximumLogicalValue / Range. For example, a range twice
                    // MaximumLogicalValue gives half of MaximumParamenterValue.
                    dValidMax = Math.Ceiling(Constants.MaximumParamenterValue * Constants.MaximumLogicalValue / ipAxis.Measurement.Range);
                    break;

                case ScaleModeType.FullRange:
                    switch (info.Scale)
                    {
                        case Scale.Linear:
                            dValidMin = 0;
                            break;
                        case Scale.Log:
                            var logTemp = ipAxis.Measurement.ScaleCoefficients[Scale.Log] as LogarithmicScaleCoefficients;
                            dValidMin = ipAxis.Measurement.Range / Math.Pow(10, logTemp.Decades);
                            break;
                        case Scale.Logicle:
                            dValidMin = Math.Round(Compute.KaluzaMath.InverseLogicle(
                                0, ipAxis.Measurement.Range, widthControl.Value.Value / 100, decadesControl.Value.Value));
                            break;
                    }
                    // Full range works directly in world units: the prompt recommends the range
                    // rounded up, and the control accepts up to MaximumParamenterValue.
                    dRecommendMax = Math.Ceiling(ipAxis.Measurement.Range);
                    dValidMax = Constants.MaximumParamenterValue;
                    break;

                case ScaleModeType.Astrios:
                    switch (info.Scale)
                    {
                        case Scale.Linear:
                            dValidMin = 0;
                            // In Astrios mode a linear prompt recommends MaximumLogicalValue,
                            // while log and bi-exp prompts recommend MaximumAstriosValue.
                            dRecommendMax = Constants.MaximumLogicalValue;
                            break;
                        case Scale.Log:
                            var logTemp = ipAxis.Measurement.ScaleCoefficients[Scale.Log] as LogarithmicScaleCoefficients;
                            dValidMin = ipAxis.Measurement.Range / Math.Pow(10, logTemp.Decades);
                            dValidMin = ipAxis.Measurement.WorldToAstrios(dValidMin);
                            dRecommendMax = Constants.MaximumAstriosValue;
                            break;
                        case Scale.Logicle:
                            dValidMin = Math.Round(Compute.KaluzaMath.InverseLogicle(
                                0, Constants.MaximumAstriosValue, widthControl.Value.Value / 100, decadesControl.Value.Value));
                            dRecommendMax = Constants.MaximumAstriosValue;
                            break;
                    }
                    // The Astrios max bound is MaximumParamenterValue rescaled by
                    // MaximumAstriosValue / Range and rounded up.
                    dValidMax = Math.Ceiling(Constants.MaximumParamenterValue * Constants.MaximumAstriosValue / ipAxis.Measurement.Range);
                    break;
            }
        }

        /// <summary>
        /// Clears and refills a parameter combo. It then sets the axis's enable state from whether
        /// the selected measurement appears in the list and whether the input-gate chain is sound.
        /// Both X and Y rebuilds call it with _Updating set, so the selection change it causes
        /// fires no action.
        /// </summary>
        private void UpdateParamComboBox(Selector box, bool includeScale, SelectionState state,
            string selectedMeasurement, BinScale? selectedScale, bool isXAxis)
        {
            box.Items.Clear();

            if (includeScale)
            {
                // Enum.GetValues lists the scales in value order, and YParameterChanged reads the
                // selected index back as a BinScale. The kept scales must therefore sit at indexes
                // equal to their values.
                foreach (BinScale scale in Enum.GetValues(typeof(BinScale)))
                {
                    if (scale != BinScale.UniformBinnning)
                    {
                        box.Items.Add(new Pair<string, string>(scale.Description(), scale.Description()));
                    }
                }
            }

            //add measurements
            foreach (string measurement in state.Host.WorklistEntry.Protocol.GetAllMeasurementNames())
            {
                // A measurement is listed only when some affected dataset has it and it is valid.
                // The first such dataset supplies the description, which is built with
                // Scale.Unknown.
                var refData = state.AffectedDataSets.FirstOrDefault(D => D.Protocol.Measurements[measurement] != null && D.Protocol.Measurements[measurement].IsValid);
                if (refData != null)
                {
                    box.Items.Add(new Pair<string, string>(
                        AxisParameterSelectionMenu.GenerateParameterDescription(
                        new AxisSettings(refData.Protocol.Measurements[measurement], Scale.Unknown)), measurement));
                }
            }
            // The measurement name takes precedence. Without one, the merged bin scale's integer
            // value is used as the index, and with neither, nothing is selected.
            if (selectedMeasurement != null)
                box.SelectedValue = selectedMeasurement;
            else if (selectedScale != null)
                box.SelectedIndex = (int)selectedScale.Value;
            else
                box.SelectedIndex = -1;

            // A null selectedMeasurement matches no entry, so the axis controls end up disabled.
            bool bContainMeasurements = false;
            foreach (Pair<string, string> item in box.Items)
            {
                if (item.Second.Equals(selectedMeasurement))
                {
                    bContainMeasurements = true;
                    break;
                }
            }
            if (bContainMeasurements == true)
            {
                bool error = false;
                string errorMessage = string.Empty;
                {
                    // Walks the input-gate chain from CurrentInputGate. A gate seen twice, which
                    // means a cycle, or a gate with no input gate engine ID stops the walk and
                    // sets an error naming that gate. The list of visited gates is what detects
                    // the cycle.
                    var nestedGatesLoop = new List<Gate>();
                    for (Gate gate = CurrentInputGate; gate != null; gate = gate.InputGate)
                    {
                        if (gate != null)
                        {
                            if (nestedGatesLoop.Contains(gate) || gate.GetInputGateEngineID() == null)
                            {
                                error = true;
                                errorMessage = String.Format(CultureInfo.CurrentCulture, Properties.Resources.Sheet_InputGate_Error, gate.Name);
                                break;
                            }
                            else
                                nestedGatesLoop.Add(gate);
                        }
                    }
                }
                if (isXAxis)
                {
                    if (error)
                    {
                        // An error keeps the limit controls enabled but disables Auto, with the
                        // message shown as its tooltip. Without an error the tooltip is emptied.
                        _XDisplayAutoControl.ToolTip = errorMessage;
                    }
                    else
                    {
                        _XDisplayAutoControl.ToolTip = string.Empty;
                    }

                    SetXParameterEnble(true, !error);
                }
                else
                {
                    if (error)
                    {
                        _YDisplayAutoControl.ToolTip = errorMessage;
                    }
                    else
                    {
                        _YDisplayAutoControl.ToolTip = string.Empty;
                    }

                    SetYParameterEnble(true, !error);
                }
            }
            else
            {
                // A selected measurement missing from the list disables every control of the axis,
                // including Auto.
                if (isXAxis)
                    SetXParameterEnble(false, false);
                else
                    SetYParameterEnble(false, false);
            }
        }

        /// <summary>
        /// Auto's enable flag is separate, so a selection can keep editable limits while automatic
        /// fitting is off.
        /// </summary>
        private void SetXParameterEnble(bool enable, bool enableAuto)
        {
            _XParameterScaleBlock.IsEnabled = enable;
            _XTransformOptionsBlock.IsEnabled = enable;
            _XAxisOriginBlock.IsEnabled = enable;
            _XAxisMaxBlock.IsEnabled = enable;
            _XDisplayAutoControl.IsEnabled = enableAuto;
        }

        private void SetYParameterEnble(bool enable, bool enableAuto)
        {
            _YParameterScaleBlock.IsEnabled = enable;
            _YTransformOptionsBlock.IsEnabled = enable;
            _YAxisOriginBlock.IsEnabled = enable;
            _YAxisMaxBlock.IsEnabled = enable;
            _YDisplayAutoControl.IsEnabled = enableAuto;
        }

        /// <summary>
        /// Shows the histogram block only when every selected item is a histogram. Smoothing and
        /// clipping start from the first item and are merged across all items with
        /// RadialMenuUtilities.MergeValues, the first item included again. The loop stops early
        /// once both merged values are null.
        /// </summary>
        private void UpdateHistogramOptions(SelectionState state)
        {
            bool? smoothingChecked = null;
            bool? clipHighLowChannels = null;

            // Holds the last visited histogram's smoothing level. The default of 3 remains only if
            // the loop stops before visiting a histogram.
            int iSmoothLevel = 3;
            bool bShow = true;

            {
                //initialize histogram plot options using the first sheet item
                HistogramPlotSheetItem plot = state.SheetItems[0].Item as HistogramPlotSheetItem;
                if (plot != null)
                {
                    smoothingChecked = plot.SmoothData;
                    clipHighLowChannels = plot.ClipHighLowChannels;
                }
                else
                    bShow = false;

                //go through each other histogram plot and compare the show options
                foreach (SheetItemNode node in state.SheetItems)
                {
                    if (!bShow || (smoothingChecked == null && clipHighLowChannels == null))
                        break;

                    plot = node.Item as HistogramPlotSheetItem;
                    if (plot != null)
                    {
                        smoothingChecked = RadialMenuUtilities.MergeValues(smoothingChecked, plot.SmoothData);
                        clipHighLowChannels = RadialMenuUtilities.MergeValues(clipHighLowChannels, plot.ClipHighLowChannels);
                        iSmoothLevel = plot.SmoothLevel;
                    }
                    else
                        bShow = false;
                }
            }

            if (bShow)
            {
                try
                {
                    // These writes raise the checkbox and combo handlers, which return while
                    // _Updating is set.
                    _Updating = true;
                    _HistogramSmoothing.IsChecked = smoothingChecked;
                    _HistogramClipChannels.IsChecked = clipHighLowChannels;
                    _SmoothLevelComboBox.SelectedValue = iSmoothLevel;
                }
                finally
                {
                    _Updating = false;
                }
            }

            // Visibility is set even when nothing was merged, so the block hides for mixed or
            // non-histogram selections.
            _HistogramOptionsBlock.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A bivariate option applies only when no histogram is selected, since swapping axes needs
        /// two axes.
        /// </summary>
        private void UpdateBivariateOptions(SelectionState state)
        {
            //hide the switch axes options if any of the sheet items are histograms
            bool show = !state.SheetItems.Any(node => node.Item is HistogramPlotSheetItem);
            _BivariateOptionsBlock.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Event Handlers

        /// <summary>
        /// Does nothing during rebuilds and when the smoothing box has no definite state. Otherwise
        /// it applies the level to every selected item. SelectedValue is cast to int, so it must be
        /// one of the dictionary keys.
        /// </summary>
        private void SmoothLevelChanged(object sender, RoutedEventArgs e)
        {
            if (this.currentState == null || _Updating || _HistogramSmoothing.IsChecked == null)
                return;
            int iLevel = (int)_SmoothLevelComboBox.SelectedValue;
            this.currentState.Host.Model.Execute(new SetHistogramSmoothLevelAction(this.currentState.SheetItemSelection, iLevel));
        }

        private void HistogramOptionChecked(object sender, RoutedEventArgs e)
        {
            if (this.currentState == null || _Updating || _HistogramOptionsBlock.Visibility != Visibility.Visible)
                return;
            // The nullable check states are passed as they are, so an undetermined box is sent as
            // null.
            this.currentState.Host.Model.Execute(new SetHistogramOptionsAction(this.currentState.SheetItemSelection, _HistogramSmoothing.IsChecked, _HistogramClipChannels.IsChecked));
        }

        /// <summary>
        /// The scale is read only when the scale block is visible, and is null otherwise. A time or
        /// index-sorted measurement then overrides it to linear, consistent with the rebuild, which
        /// forces those axes to linear.
        /// </summary>
        private void XParameterChanged(object sender, RoutedEventArgs e)
        {
            if (this.currentState == null || _Updating || _XParameterBlock.Visibility != Visibility.Visible)
                return;

            Scale? scale = null;
            if (_XParameterScaleBlock.Visibility == Visibility.Visible)
            {
                if (_XParameterLinear.IsChecked == true)
                    scale = Scale.Linear;
                else if (_XParameterLog.IsChecked == true)
                    scale = Scale.Log;
                else if (_XParameterBiExp.IsChecked == true)
                    scale = Scale.Logicle;
            }
            var measurement = GetAxisMeasurement();
            if(measurement!=null)
            {
                if (measurement.MeasurementType == SignalMeasurement.Time || measurement.SortType != SortIndexType.None)
                {
                    scale = Scale.Linear;
                }
            }

            this.currentState.Host.Model.Execute(new SetAxisParameterAction(this.currentState.SheetItemSelection, BivariateAxis.X, _XParameterComboBox.SelectedValue as string, scale));
        }

        /// <summary>
        /// The measurement is looked up by the combo's selected name in the host worklist entry's
        /// protocol, not in the items' datasets.
        /// </summary>
        private Measurement GetAxisMeasurement(bool isX=true)
        {
            Measurement measurement = null;

            var sMeasurementName = isX ? _XParameterComboBox.SelectedValue as string
                            : _YParameterComboBox.SelectedValue as string;

            measurement = this.currentState.Host.WorklistEntry.Protocol.Measurements[sMeasurementName];
            return measurement;
        }

        private void YParameterChanged(object sender, RoutedEventArgs e)
        {
            if (this.currentState == null || _Updating || _YParameterBlock.Visibility != Visibility.Visible)
                return;

            // The first combo entries are the histogram bin scales, so an index equal to one of
            // them changes the binning instead of the parameter. A single histogram draws and
            // saves Count and Percent only; % Max belongs to overlays, so choosing it puts the
            // list back on the plot's own scale.
            if (_YParameterComboBox.SelectedIndex == (int)BinScale.Count || _YParameterComboBox.SelectedIndex == (int)BinScale.Percent)
            {
                this.currentState.Host.Model.Execute(new SetHistogramScaleAction(this.currentState.SheetItemSelection, (BinScale)_YParameterComboBox.SelectedIndex));
            }
            else if (_YParameterComboBox.SelectedIndex == (int)BinScale.PercentMax)
            {
                // Rebuilding reselects the combo from the merged info while _Updating is set, so
                // no action runs for this choice.
                UpdateYParameterOptions(this.currentState);
            }
            else
            {
                // Non-scale entries are measurements, treated exactly like the X parameter change.
                Scale? scale = null;
                if (_YParameterScaleBlock.Visibility == Visibility.Visible)
                {
                    if (_YParameterLinear.IsChecked == true)
                        scale = Scale.Linear;
                    else if (_YParameterLog.IsChecked == true)
                        scale = Scale.Log;
                    else if (_YParameterBiExp.IsChecked == true)
                        scale = Scale.Logicle;
                }
                var measurement = GetAxisMeasurement(false);
                if (measurement != null)
                {
                    if (measurement.MeasurementType == SignalMeasurement.Time || measurement.SortType != SortIndexType.None)
                    {
                        scale = Scale.Linear;
                    }
                }
                this.currentState.Host.Model.Execute(new SetAxisParameterAction(this.currentState.SheetItemSelection, BivariateAxis.Y, _YParameterComboBox.SelectedValue as string, scale));
            }
        }

        private void SwapAxesClick(object sender, RoutedEventArgs e)
        {
            if (this.currentState == null || _Updating || _BivariateOptionsBlock.Visibility != Visibility.Visible)
                return;

            // Ignored during rebuilds or when the swap block is hidden because a histogram is
            // selected.
            this.currentState.Host.Model.Execute(new SwapAxesAction(this.currentState.SheetItemSelection));
        }

        #endregion

        /// <summary>
        /// Acts only under bi-exp. It keeps the first measurement's current logicle min, max and
        /// decades, and replaces only the width with the control's percentage divided by 100, so 25
        /// becomes 0.25.
        /// </summary>
        private void XTransformNegativePercentageValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.currentState == null || _Updating)
                return;

            var bValidate = CheckInputValueValid(_XDisplayOriginControl, _XDisplayMaxControl, _XParameterLog);
            if (bValidate == false)
                return;
            IEnumerable<string> xAxisMeasurementNames = this.currentState.SheetItems
                .Where(N => N.Item.GetXAxis() != null && N.Item.GetXAxis().Measurement != null)
                .Select(N => N.Item.GetXAxis().MeasurementName);
            IEnumerable<Measurement> measurements = this.currentState.SheetItems
                .Where(N => N.Item.GetXAxis() != null && N.Item.GetXAxis().Measurement != null)
                .Select(N => N.Item.GetXAxis().Measurement);
            Measurement[] AxisMeasurements = measurements.ToArray();

            double dMin, dMax, dDecades;
            double? dWidthPercentage;
            if (_XParameterBiExp.IsChecked == true)
            {
                var measurement = AxisMeasurements[0].ScaleCoefficients[Scale.Logicle] as Model.LogicleScaleCoefficients;
                dMin = measurement.Min;
                dMax = measurement.Max;
                dWidthPercentage = _XNegativeRangeControl.Value == null ? null : _XNegativeRangeControl.Value.Value / 100;
                dDecades = measurement.Decades;

                var opAction = new SetLogicleTransformOptionsAction(
                   this.currentState.SheetItemSelection,
                   xAxisMeasurementNames, dMin, dMax, dDecades, dWidthPercentage,
                   RadialMenuUtilities.IsNewInteraction());
                this.currentState.Host.Model.Execute(opAction);
            }
        }

        /// <summary>
        /// Sends the edited X limits to the model for the checked scale. Shown values are in the
        /// protocol's display units and are converted to world values through the first item's
        /// measurement before the action runs.
        /// </summary>
        private void XTransformOptionsValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.currentState == null || _Updating)
                return;

            var bValidate = CheckInputValueValid(_XDisplayOriginControl, _XDisplayMaxControl, _XParameterLog);
            if (bValidate == false)
                return;

            IEnumerable<string> xAxisMeasurementNames = this.currentState.SheetItems
                .Where(N => N.Item.GetXAxis() != null && N.Item.GetXAxis().Measurement != null)
                .Select(N => N.Item.GetXAxis().MeasurementName);
            IEnumerable<Measurement> measurements = this.currentState.SheetItems
                .Where(N => N.Item.GetXAxis() != null && N.Item.GetXAxis().Measurement != null)
                .Select(N => N.Item.GetXAxis().Measurement);
            Measurement[] AxisMeasurements = measurements.ToArray();

            if (_XParameterLog.IsChecked == true) // log case
            {
                // The origin defaults to MinimumLogValue, and an origin above it is used as is.
                // When the control has rounded a small typed value to 0, the raw text is parsed
                // instead so that a positive entry such as 0.001 survives.
                var dMin = Constants.MinimumLogValue;
                if (_XDisplayOriginControl.Value != null)
                {
                    if (DoubleUtilities.GreaterThan(_XDisplayOriginControl.Value.Value, Constants.MinimumLogValue))
                        dMin = _XDisplayOriginControl.Value.Value;
                    else
                    {
                        if ((_XDisplayOriginControl.Value == 0) && (double.Parse(_XDisplayOriginControl.TextBox.Text) > 0))
                            dMin = double.Parse(_XDisplayOriginControl.TextBox.Text, CultureInfo.CurrentCulture);
                    }
                }
                double number = Constants.DefaultLogDecade;
                if (_XDecadesControl.Value != null)
                    number = _XDecadesControl.Value.Value;
                double dMax = _XDisplayMaxControl.Value != null ? _XDisplayMaxControl.Value.Value : Constants.MaximumParamenterValue;
                var mode = this.currentState.SheetItems[0].Item.Protocol.CurrentMode;
                switch (mode)
                {
                    case ScaleModeType.Legacy:
                        dMin = AxisMeasurements[0].LegacyToWorldForLog(dMin, number);
                        dMax = AxisMeasurements[0].LegacyToWorldForLog(dMax, number);
                        break;

                    case ScaleModeType.Astrios:
                        dMin = AxisMeasurements[0].AstriosToWorldForLog(dMin, number);
                        dMax = AxisMeasurements[0].AstriosToWorldForLog(dMax, number);
                        break;
                }
                // After conversion, a minimum at or below the decade floor, compared after
                // rounding the floor to four places, snaps to the exact floor. Example: a range of
                // 262144 with 4 decades has a floor of 26.2144, so an entered 26 becomes 26.2144.
                var minLog = AxisMeasurements[0].Range / Math.Pow(10, number);
                if (dMin <= Math.Round(minLog, 4))
                    dMin = minLog;

                this.currentState.Host.Model.Execute(
                    new SetLogTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        xAxisMeasurementNames,
                        number, dMin, dMax, RadialMenuUtilities.IsNewInteraction()));
            }
            else if (_XParameterBiExp.IsChecked == true) // bi-exp case
            {
                // All four values are nullable. Legacy and Astrios modes read origin and max
                // through .Value, so both must be set there, while full range passes them on
                // unchanged, nulls included.
                double? dMin, dMax, dDecades;
                double? dWidthPercentage;

                dMin = _XDisplayOriginControl.Value == null ? null : _XDisplayOriginControl.Value.Value;
                dMax = _XDisplayMaxControl.Value == null ? null : _XDisplayMaxControl.Value.Value;
                dWidthPercentage = _XNegativeRangeControl.Value == null ? null : _XNegativeRangeControl.Value.Value / 100;
                dDecades = _XDecadesControl.Value == null ? null : _XDecadesControl.Value.Value;
                var mode = this.currentState.SheetItems[0].Item.Protocol.CurrentMode;
                switch (mode)
                {
                    case ScaleModeType.Legacy:
                        dMin = AxisMeasurements[0].LegacyToWorld(dMin.Value);
                        dMax = AxisMeasurements[0].LegacyToWorld(dMax.Value);
                        break;

                    case ScaleModeType.Astrios:
                        dMin = AxisMeasurements[0].AstriosToWorld(dMin.Value);
                        dMax = AxisMeasurements[0].AstriosToWorld(dMax.Value);
                        break;
                }

                var opAction = new SetLogicleTransformOptionsAction(
                   this.currentState.SheetItemSelection,
                   xAxisMeasurementNames, dMin, dMax, dDecades, dWidthPercentage,
                   RadialMenuUtilities.IsNewInteraction());
                this.currentState.Host.Model.Execute(opAction);
            }
            else if (_XParameterLinear.IsChecked == true)
            {
                double? dMin = _XDisplayOriginControl.Value == null ? null : _XDisplayOriginControl.Value.Value;
                double? dMax = _XDisplayMaxControl.Value == null ? null : _XDisplayMaxControl.Value.Value;
                // For non-time, non-index-sorted measurements in legacy or Astrios mode, origin
                // and max are converted with LegacyToWorld. Both must be non-null when that
                // happens.
                if (this.NeedToTransferLegacy(AxisMeasurements[0]))
                {
                    dMin = AxisMeasurements[0].LegacyToWorld(dMin.Value);
                    dMax = AxisMeasurements[0].LegacyToWorld(dMax.Value);
                }

                // Time limits are divided by the step to give stored values, undoing the rebuild's
                // multiplication: 3 with a step of 0.02 becomes 150. Without a step the mode
                // conversion applies instead. Then an origin beyond the range becomes 0 and a max
                // beyond it becomes the range.
                if (AxisMeasurements[0].MeasurementType == SignalMeasurement.Time)
                {
                    var dStepTime = AxisMeasurements[0].GetOrCalculateTimeStepForDataSet(ApplicationState.CurrentState.IsAcquisition);
                    if (dStepTime != null)
                    {
                        dMin = dMin / dStepTime;
                        dMax = dMax / dStepTime;
                    }
                    else
                    {
                        if (this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Legacy)
                        {
                            dMin = AxisMeasurements[0].LegacyToWorld(dMin.Value);
                            dMax = AxisMeasurements[0].LegacyToWorld(dMax.Value);
                        }
                        else if (this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Astrios)
                        {
                            dMin = AxisMeasurements[0].AstriosToWorld(dMin.Value);
                            dMax = AxisMeasurements[0].AstriosToWorld(dMax.Value);
                        }
                    }

                    if (dMin > AxisMeasurements[0].Range)
                        dMin = 0;
                    if (dMax > AxisMeasurements[0].Range)
                        dMax = AxisMeasurements[0].Range;
                }

                this.currentState.Host.Model.Execute(
                    new SetLinearTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        xAxisMeasurementNames,
                        dMin, dMax, RadialMenuUtilities.IsNewInteraction()));
            }
        }

        /// <summary>
        /// True only for measurements that are neither time nor index-sorted when the first item's
        /// protocol is in legacy or Astrios mode. Time and sorted axes always stay in raw units.
        /// </summary>
        private bool NeedToTransferLegacy(Measurement mParameter)
        {
            bool needToTransfer = true;
            if (mParameter.MeasurementType == SignalMeasurement.Time || mParameter.SortType != SortIndexType.None)
            {
                needToTransfer = false;
            }
            else if (this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Legacy ||
                this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Astrios)
            {
                needToTransfer = true;
            }
            else
            {
                needToTransfer = false;
            }
            return needToTransfer;
        }

        /// <summary>
        /// Auto fit. The X measurements, their names and the checked scale (linear if none is
        /// checked) go to GetStatisticsValue, with RefreshXAxisMinMax as the callback that receives
        /// the computed min and max.
        /// </summary>
        private void XTransformAutoOnClick(object sender, RoutedEventArgs e)
        {
            IEnumerable<string> xAxisMeasurementNames = this.currentState.SheetItems
                .Where(N => N.Item.GetXAxis() != null && N.Item.GetXAxis().Measurement != null)
                .Select(N => N.Item.GetXAxis().MeasurementName);
            IEnumerable<Measurement> measurements = this.currentState.SheetItems
                .Where(N => N.Item.GetXAxis() != null && N.Item.GetXAxis().Measurement != null)
                .Select(N => N.Item.GetXAxis().Measurement);
            Measurement[] AxisMeasurements = measurements.ToArray();
            Scale mScale = Scale.Linear;
            if (_XParameterLinear.IsChecked == true)
                mScale = Scale.Linear;
            else if (_XParameterLog.IsChecked == true)
                mScale = Scale.Log;
            else if (_XParameterBiExp.IsChecked == true)
                mScale = Scale.Logicle;
            GetStatisticsValue(AxisMeasurements, xAxisMeasurementNames, mScale, RefreshXAxisMinMax);
        }

        /// <summary>
        /// Discards a result that is NaN, empty or reversed (min &gt;= max), one that arrives with
        /// no state, and, for linear, one whose max does not exceed the max control's minimum. The
        /// accepted range is then turned into one transform action for the checked scale.
        /// </summary>
        private void RefreshXAxisMinMax(IEnumerable<string> measurementNames, Measurement[] meaObjects,
            double min, double max)
        {
            var dDefaultDecade = Constants.DefaultLogicleDecade;
            if (double.IsNaN(min) || double.IsNaN(max) || min >= max || this.currentState == null ||
                (max <= _XDisplayMaxControl.Minimum && _XParameterLinear.IsChecked == true))
                return;
            if (_XParameterLinear.IsChecked == true) // linear case
            {
                // RefineTerminalValue receives min and max by ref, so the action uses whatever
                // values it leaves there.
                RefineTerminalValue(meaObjects,
                    ref min, ref max, Scale.Linear, _XDisplayOriginControl, _XDisplayMaxControl);
                this.currentState.Host.Model.Execute(
                    new SetLinearTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        measurementNames,
                        min, max,
                        RadialMenuUtilities.IsNewInteraction()));
            }
            else if (_XParameterLog.IsChecked == true) // log case
            {
                // The log fallback is DefaultLogicleDecade. FindAutoLogDecade gets min and max by
                // ref along with the first measurement's range, and its result becomes the decade
                // count.
                var number = dDefaultDecade;
                if (_XDecadesControl.Value != null)
                    number = _XDecadesControl.Value.Value;
                var value = FindAutoLogDecade(ref min, ref max, number, meaObjects[0].Range);

                this.currentState.Host.Model.Execute(
                    new SetLogTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        measurementNames,
                        value, min, max, RadialMenuUtilities.IsNewInteraction()));
            }
            else if (_XParameterBiExp.IsChecked == true) // bi-exp case
            {
                // Bi-exp limits are widened to whole numbers, so 3.2 to 987.4 becomes 3 to 988.
                // The width comes from the first range and the floored min.
                min = Math.Floor(min);
                max = Math.Ceiling(max);
                var number = meaObjects[0].Range;
                var negCenter = FindAutoFitableNegWidth(number, min);
                this.currentState.Host.Model.Execute(
                    new SetLogicleTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        measurementNames,
                        min, max, dDefaultDecade, negCenter, RadialMenuUtilities.IsNewInteraction()));
            }
        }

        /// <summary>
        /// Y counterpart of the X Auto button, with RefreshYAxisMinMax as the callback.
        /// </summary>
        private void YTransformAutoOnClick(object sender, RoutedEventArgs e)
        {
            IEnumerable<string> yAxisMeasurementNames = this.currentState.SheetItems
                .Where(N => N.Item.GetYAxis() != null && N.Item.GetYAxis().Measurement != null)
                .Select(N => N.Item.GetYAxis().MeasurementName);
            IEnumerable<Measurement> measurements = this.currentState.SheetItems
                .Where(N => N.Item.GetYAxis() != null && N.Item.GetYAxis().Measurement != null)
                .Select(N => N.Item.GetYAxis().Measurement);
            Measurement[] AxisMeasurements = measurements.ToArray();

            Scale mScale = Scale.Linear;
            if (_YParameterLinear.IsChecked == true)
                mScale = Scale.Linear;
            else if (_YParameterLog.IsChecked == true)
                mScale = Scale.Log;
            else if (_YParameterBiExp.IsChecked == true)
                mScale = Scale.Logicle;
            GetStatisticsValue(AxisMeasurements, yAxisMeasurementNames, mScale, RefreshYAxisMinMax);
        }

        /// <summary>
        /// Same checks as the X refresh, except that the linear rejection compares max with the
        /// origin control's minimum. The bi-exp action is sent with DefaultLogicleDecade and
        /// DefaultLogicleWidth.
        /// </summary>
        private void RefreshYAxisMinMax(IEnumerable<string> measurementNames, Measurement[] meaObjects,
            double min, double max)
        {
            var dDefaultWidth = Constants.DefaultLogicleWidth;
            var dDefaultDecade = Constants.DefaultLogicleDecade;
            if (double.IsNaN(min) || double.IsNaN(max) || min >= max || this.currentState == null ||
                (max <= _YDisplayOriginControl.Minimum && _YParameterLinear.IsChecked == true))
                return;
            if (_YParameterLinear.IsChecked == true) // linear case
            {
                RefineTerminalValue(meaObjects,
                            ref min, ref max, Scale.Linear, _YDisplayOriginControl, _YDisplayMaxControl);
                this.currentState.Host.Model.Execute(
                    new SetLinearTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        measurementNames,
                        min, max,
                        RadialMenuUtilities.IsNewInteraction()));
            }
            else if (_YParameterLog.IsChecked == true) // log case
            {
                var number = dDefaultDecade;
                if (_YDecadesControl.Value != null)
                    number = _YDecadesControl.Value.Value;
                var value = FindAutoLogDecade(ref min, ref max, number, meaObjects[0].Range);

                this.currentState.Host.Model.Execute(
                    new SetLogTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        measurementNames,
                        value, min, max, RadialMenuUtilities.IsNewInteraction()));
            }
            else if (_YParameterBiExp.IsChecked == true) // bi-exp case
            {
                min = Math.Floor(min);
                max = Math.Ceiling(max);
                var number = meaObjects[0].Range;
                var negCenter = FindAutoFitableNegWidth(number, min);
                this.currentState.Host.Model.Execute(
                    new SetLogicleTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        measurementNames,
                        min, max, dDefaultDecade, dDefaultWidth, RadialMenuUtilities.IsNewInteraction()));
            }
        }

        /// <summary>
        /// Without an input gate, iGateID is Ungated and the analysis is the one for the first
        /// plot's dataset, looked up by engine ID. If the first item is not a PlotSheetItem,
        /// analysis stays as passed. With a gate, the first analysis whose protocol holds the
        /// gate's engine ID is chosen and that gate's Id is reported. A missing engine ID returns
        /// with both refs unchanged.
        /// </summary>
        public override void GetAnalysisInfo(ref Int32 iGateID, ref IComputeEngineAnalysis analysis)
        {
            if (CurrentInputGate == null)
            {
                iGateID = ComputeEngineConstants.Ungated;
                var mPlotSheetItem = this.currentState.SheetItems[0].Item as PlotSheetItem;
                if (mPlotSheetItem != null)
                {
                    DataSet data = mPlotSheetItem.DataSetRef.DataSet;
                    analysis = KaluzaComputeEngine.Current.Analyses[data.EngineID.Value];
                    return;
                }
            }
            else
            {
                var engineID = CurrentInputGate.GetInputGateEngineID();
                if (engineID == null)
                    return;
                foreach (IComputeEngineAnalysis a in KaluzaComputeEngine.Current.Analyses)
                {
                    if (a.Protocol.Gates.Contains((int)engineID))
                    {
                        analysis = a;
                        break;
                    }
                }
                iGateID = analysis.Protocol.Gates[(int)engineID].Id;
            }
        }

        /// <summary>
        /// Y counterpart of the X transform handler. The mode is read once from the first item and
        /// used by every branch.
        /// </summary>
        private void YTransformOptionsValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.currentState == null || _Updating)
                return;

            var bValidate = CheckInputValueValid(_YDisplayOriginControl, _YDisplayMaxControl, _YParameterLog);
            if (bValidate == false)
                return;

            IEnumerable<string> yAxisMeasurementNames = this.currentState.SheetItems
                .Where(N => N.Item.GetYAxis() != null && N.Item.GetYAxis().Measurement != null)
                .Select(N => N.Item.GetYAxis().MeasurementName);
            IEnumerable<Measurement> measurements = this.currentState.SheetItems
                .Where(N => N.Item.GetYAxis() != null && N.Item.GetYAxis().Measurement != null)
                .Select(N => N.Item.GetYAxis().Measurement);
            Measurement[] AxisMeasurements = measurements.ToArray();

            ScaleModeType mode = this.currentState.SheetItems[0].Item.Protocol.CurrentMode;

            if (_YParameterLog.IsChecked == true) // log case
            {
                // As on X, the origin defaults to MinimumLogValue, and a value rounded to 0 falls
                // back to the parsed text when that text is positive.
                var dMin = Constants.MinimumLogValue;
                if (_YDisplayOriginControl.Value != null)
                {
                    if (DoubleUtilities.GreaterThan(_YDisplayOriginControl.Value.Value, Constants.MinimumLogValue))
                        dMin = _YDisplayOriginControl.Value.Value;
                    else
                    {
                        if ((_YDisplayOriginControl.Value == 0) && (double.Parse(_YDisplayOriginControl.TextBox.Text) > 0))
                            dMin = double.Parse(_YDisplayOriginControl.TextBox.Text);
                    }
                }
                double dMax = _YDisplayMaxControl.Value != null ? _YDisplayMaxControl.Value.Value : Constants.MaximumParamenterValue;

                double number = Constants.DefaultLogDecade;
                if (_YDecadesControl.Value != null)
                    number = _YDecadesControl.Value.Value;
                switch (mode)
                {
                    case ScaleModeType.Legacy:
                        dMin = AxisMeasurements[0].LegacyToWorldForLog(dMin, number);
                        dMax = AxisMeasurements[0].LegacyToWorldForLog(dMax, number);
                        break;
                    case ScaleModeType.Astrios:
                        dMin = AxisMeasurements[0].AstriosToWorldForLog(dMin, number);
                        dMax = AxisMeasurements[0].AstriosToWorldForLog(dMax, number);
                        break;
                }

                // A converted minimum at or below the rounded decade floor snaps to the exact
                // floor.
                var minLog = AxisMeasurements[0].Range / Math.Pow(10, number);
                if (dMin <= Math.Round(minLog, 4))
                    dMin = minLog;

                this.currentState.Host.Model.Execute(
                    new SetLogTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        yAxisMeasurementNames,
                        number, dMin, dMax, RadialMenuUtilities.IsNewInteraction()));
            }
            else if (_YParameterBiExp.IsChecked == true) // bi-exp case
            {
                double? dMin, dMax, dDecades;
                double? dWidthPercentage;

                dMin = _YDisplayOriginControl.Value == null ? null : _YDisplayOriginControl.Value.Value;
                dMax = _YDisplayMaxControl.Value == null ? null : _YDisplayMaxControl.Value.Value;
                dWidthPercentage = _YNegativeRangeControl.Value == null ? null : _YNegativeRangeControl.Value.Value / 100;
                dDecades = _YDecadesControl.Value == null ? null : _YDecadesControl.Value.Value;
                // Legacy and Astrios read origin and max through .Value, so both must be set in
                // those modes.
                switch (mode)
                {
                    case ScaleModeType.Legacy:
                        dMin = AxisMeasurements[0].LegacyToWorld(dMin.Value);
                        dMax = AxisMeasurements[0].LegacyToWorld(dMax.Value);
                        break;

                    case ScaleModeType.Astrios:
                        dMin = AxisMeasurements[0].AstriosToWorld(dMin.Value);
                        dMax = AxisMeasurements[0].AstriosToWorld(dMax.Value);
                        break;
                }

                var opAction = new SetLogicleTransformOptionsAction(
                   this.currentState.SheetItemSelection,
                   yAxisMeasurementNames, dMin, dMax, dDecades, dWidthPercentage,
                   RadialMenuUtilities.IsNewInteraction());
                this.currentState.Host.Model.Execute(opAction);
            }
            else if (_YParameterLinear.IsChecked == true)
            {
                double? dMin = _YDisplayOriginControl.Value == null ? null : _YDisplayOriginControl.Value.Value;
                double? dMax = _YDisplayMaxControl.Value == null ? null : _YDisplayMaxControl.Value.Value;
                if (this.NeedToTransferLegacy(AxisMeasurements[0]))
                {
                    dMin = AxisMeasurements[0].LegacyToWorld(dMin.Value);
                    dMax = AxisMeasurements[0].LegacyToWorld(dMax.Value);
                }
                // Time limits are divided by the step, or converted by mode when there is no step,
                // and then pulled back inside the measurement range.
                if (AxisMeasurements[0].MeasurementType == SignalMeasurement.Time)
                {
                    var dStepTime = AxisMeasurements[0].GetOrCalculateTimeStepForDataSet(ApplicationState.CurrentState.IsAcquisition);
                    if (dStepTime != null)
                    {
                        dMin = dMin / dStepTime;
                        dMax = dMax / dStepTime;
                    }
                    else
                    {
                        if (mode == ScaleModeType.Legacy)
                        {
                            dMin = AxisMeasurements[0].LegacyToWorld(dMin.Value);
                            dMax = AxisMeasurements[0].LegacyToWorld(dMax.Value);
                        }
                        else if (mode == ScaleModeType.Astrios)
                        {
                            dMin = AxisMeasurements[0].AstriosToWorld(dMin.Value);
                            dMax = AxisMeasurements[0].AstriosToWorld(dMax.Value);
                        }
                    }
                    if (dMin > AxisMeasurements[0].Range)
                        dMin = 0;
                    if (dMax > AxisMeasurements[0].Range)
                        dMax = AxisMeasurements[0].Range;
                }
                this.currentState.Host.Model.Execute(
                    new SetLinearTransformOptionsAction(
                        this.currentState.SheetItemSelection,
                        yAxisMeasurementNames,
                        dMin, dMax, RadialMenuUtilities.IsNewInteraction()));
            }
        }

        /// <summary>
        /// Y counterpart of the negative-range handler. It returns when the first measurement has
        /// no logicle coefficients, and otherwise replaces only the width, as a fraction.
        /// </summary>
        private void YTransformNegativePercentageValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (this.currentState == null || _Updating)
                return;

            var bValidate = CheckInputValueValid(_YDisplayOriginControl, _YDisplayMaxControl, _YParameterLog);
            if (bValidate == false)
                return;
            IEnumerable<string> xAxisMeasurementNames = this.currentState.SheetItems
                .Where(N => N.Item.GetYAxis() != null && N.Item.GetYAxis().Measurement != null)
                .Select(N => N.Item.GetYAxis().MeasurementName);
            IEnumerable<Measurement> measurements = this.currentState.SheetItems
                .Where(N => N.Item.GetYAxis() != null && N.Item.GetYAxis().Measurement != null)
                .Select(N => N.Item.GetYAxis().Measurement);
            Measurement[] AxisMeasurements = measurements.ToArray();

            double dMin, dMax, dDecades;
            double? dWidthPercentage;
            if (_YParameterBiExp.IsChecked == true)
            {
                var measurement = AxisMeasurements[0].ScaleCoefficients[Scale.Logicle] as Model.LogicleScaleCoefficients;
                if (measurement == null)
                    return;
                dMin = measurement.Min;
                dMax = measurement.Max;
                dWidthPercentage = _YNegativeRangeControl.Value == null ? null : _YNegativeRangeControl.Value.Value / 100;
                dDecades = measurement.Decades;

                var opAction = new SetLogicleTransformOptionsAction(
                   this.currentState.SheetItemSelection,
                   xAxisMeasurementNames, dMin, dMax, dDecades, dWidthPercentage,
                   RadialMenuUtilities.IsNewInteraction());
                this.currentState.Host.Model.Execute(opAction);
            }
        }
    }
}
