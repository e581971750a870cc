/*
 * Drives the radial-menu page that shows and edits display settings for the currently selected
 * gates: name, colour, statistics label, gate name visibility, rare events and auto-gate sliders.
 * Update receives a SelectionState, merges each gate's values into one per control, and fills the
 * controls while _Updating is set. The control event handlers then turn user edits into model
 * actions executed on the host model for the whole gate selection. Most handlers return early
 * while _Updating is true or when no state is held, so filling the controls does not echo back as
 * actions. The rare-event and slider handlers compare against the gates' current values instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public partial class BasicGateDisplayPage : BaseDisplayRadialPage
    {
        /// <summary>
        /// Selection last passed to Update; every handler reads the gates, host and model through
        /// it and returns early (or fails inside its try) while it is null.
        /// </summary>
        private SelectionState _CurrentState;
        /// <summary>
        /// True only inside the try/finally of Update, so guarded handlers can tell programmatic
        /// control changes from user edits.
        /// </summary>
        private bool _Updating;

        public BasicGateDisplayPage()
        {
            InitializeComponent();
            // Registered on the page for bubbling Click events, so clicks from any child button
            // reach ButtonClicked after the button's own handler has run.
            AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));

            _SensitivitySlider.ValueChanged += SensitivitySlider_ValueChanged;

            // Populated in the constructor so the statistics combo has its items before the first
            // Update sets its selected items.
            InitializeStatComboBox();
        }

        private void InitializeStatComboBox()
        {
            // Keys are the display text from Description() and values are the enum members.
            // MultiSelectCombo_SelectionChanged casts these values back to int, so only
            // GateStatistics values may be stored here.
            Dictionary<string, object> itemSource = new Dictionary<string, object>()
                                                        {
                                                            {GateStatistics.Count.Description(), GateStatistics.Count},
                                                            {GateStatistics.Median.Description(), GateStatistics.Median},
                                                            {GateStatistics.Percent.Description(), GateStatistics.Percent}
                                                        };

            _GateStatComboM.ItemsSource = itemSource;

            // The combo's Text property is watched through a property descriptor, and any change
            // to it is treated as a change of the checked statistics. The descriptor passes the
            // combo itself as sender.
            var dpd = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ComboWithCheckbox.TextProperty, typeof(ComboWithCheckbox));
            dpd.AddValueChanged(_GateStatComboM, this.MultiSelectCombo_SelectionChanged);
        }

        /// <summary>
        /// Marks each routed Click as handled so it stops bubbling past this page.
        /// </summary>
        private void ButtonClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            e.Handled = true;
        }

        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            // A null state leaves every control as it was, but _CurrentState is still cleared, so
            // the event handlers stop issuing actions.
            if (_CurrentState == null)
                return;

            // The first gate seeds each merged value; the loop below merges every gate, including
            // this first one again, into these values.
            ColorPattern? color = _CurrentState.Gates[0].Color;
            bool? isColorEnabled = _CurrentState.Gates[0].IsColorEnabled;
            bool? gateStatLabel = _CurrentState.Gates[0].ShowGateStatisticsLabel;
            GateStatistics? gateStat = _CurrentState.Gates[0].GateStatistics;
            bool? gateShowName = _CurrentState.Gates[0].ShowName;
            // Stays null unless the first gate is polygonal or linear, since only those two gate
            // types take part in the auto-gate merge.
            bool? gateIsAutoGate = null;
            Gate currentGate = _CurrentState.Gates[0];
            if (currentGate is PolygonalGate || currentGate is LinearGate)
            {
                gateIsAutoGate = currentGate.IsAutoGate;
            }

            foreach (var gate in _CurrentState.Gates)
            {
                color = color.MergeValues(gate.Color);
                isColorEnabled = isColorEnabled.MergeValues(gate.IsColorEnabled);
                gateStatLabel = gateStatLabel.MergeValues(gate.ShowGateStatisticsLabel);
                gateStat = gateStat.MergeValues(gate.GateStatistics);
                gateShowName = gateShowName.MergeValues(gate.ShowName);

                // spAutoGate is set on every pass, so its final visibility is the one chosen for
                // the last gate in the list.
                if (gate is PolygonalGate || gate is LinearGate)
                {
                    spAutoGate.Visibility = Visibility.Visible;
                    gateIsAutoGate = gateIsAutoGate.MergeValues(gate.IsAutoGate);
                    if (gateIsAutoGate.HasValue && gateIsAutoGate.Value)
                    {
                        // With no auto tool on the gate, the sliders fall back to the user's saved
                        // default sensitivity and movement. Setting them here, before _Updating is
                        // raised, can fire the slider handlers, which compare against the model
                        // rather than check _Updating.
                        if (null != gate.AutoTool)
                        {
                            _SensitivitySlider.Value = gate.AutoTool.ExtentCoefficient;
                            _MovementSlider.Value = gate.AutoTool.TrackingCoefficient;
                        }
                        else
                        {
                            _SensitivitySlider.Value = Settings.Default.User_Options_AutoGate_Sensitivity;
                            _MovementSlider.Value = Settings.Default.User_Options_AutoGate_Movement;
                        }
                    }
                    else
                    {
                        spAutoGate.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    spAutoGate.Visibility = Visibility.Collapsed;
                }
            }
            try
            {
                _Updating = true;
                UpdateGateNameBox();
                UpdateGateColorBox(isColorEnabled, color);
                UpdateGateRareEventBox();
                // The statistics label checkbox is usable only when a statistic is selected: a
                // null merged value or zero means none.
                _ShowStatLabel.IsEnabled = gateStat != null && gateStat != 0;
                // A disabled checkbox is always shown unchecked, whatever the gates store.
                _ShowStatLabel.IsChecked = _ShowStatLabel.IsEnabled ? gateStatLabel : false;
                // Converts the merged flag value into the dictionary of checked entries the combo
                // expects; its Text change fires MultiSelectCombo_SelectionChanged, which returns
                // because _Updating is set.
                _GateStatComboM.SelectedItems = ParseGateStatSelectedItems(gateStat);
                if (_GateStatComboM.SelectedItems.Count < 1)
                    _GateStatComboM.SelectedItems.Clear();
                _ShowGateName.IsChecked = gateShowName;
                // The sensitivity slider and its label show only when the merged auto-gate value
                // is true; null (mixed, or no polygonal/linear first gate) hides them.
                if (gateIsAutoGate.HasValue && gateIsAutoGate.Value)
                {
                    _SensitivitySlider.Visibility = Visibility.Visible;
                    _SensitivityLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    _SensitivitySlider.Visibility = Visibility.Collapsed;
                    _SensitivityLabel.Visibility = Visibility.Collapsed;
                }
            }
            finally
            {
                // Reset in finally so an exception while filling the controls cannot leave the
                // handlers switched off.
                _Updating = false;
            }
        }

        /// <summary>
        /// Builds the combo's selected items from a flag value by testing each member with a
        /// bitwise AND. For Count combined with Median the result holds the Count and Median
        /// entries, in that order. A null gateStat makes each AND null, so the result is empty.
        /// </summary>
        private Dictionary<string, object> ParseGateStatSelectedItems(GateStatistics? gateStat)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();

            if ((GateStatistics.Count & gateStat) == GateStatistics.Count)
            {
                result.Add(GateStatistics.Count.Description(), GateStatistics.Count);
            }
            if ((GateStatistics.Percent & gateStat) == GateStatistics.Percent)
            {
                result.Add(GateStatistics.Percent.Description(), GateStatistics.Percent);
            }
            if ((GateStatistics.Median & gateStat) == GateStatistics.Median)
            {
                result.Add(GateStatistics.Median.Description(), GateStatistics.Median);
            }
            return result;
        }

        private void UpdateGateRareEventBox()
        {
            // do not show if mutil selected.
            if (_CurrentState.Gates.Count != 1)
            {
                spShowRareEvent.Visibility = Visibility.Collapsed;
                return;
            }

            // do not show if color isn't shown.
            if (!_CurrentState.Gates[0].IsColorEnabled)
            {
                spShowRareEvent.Visibility = Visibility.Collapsed;
                return;
            }

            // do not show if in radar plot.
            foreach (SheetItemNode item in _CurrentState.SheetItems)
            {
                // The sheet item is matched by the first identifier of the sheet item selection;
                // if that item is a radar plot the rare-event panel stays hidden.
                if (item.ID == _CurrentState.SheetItemSelection.Identifiers.First() && item.Item is RadarPlotSheetItem)
                {
                    spShowRareEvent.Visibility = Visibility.Collapsed;
                    return;
                }
            }

            // do not show if is linear gate.
            if (_CurrentState.Gates[0] is LinearGate)
            {
                spShowRareEvent.Visibility = Visibility.Collapsed;
                return;
            }

            spShowRareEvent.Visibility = Visibility.Visible;
            // When rare events are on, the extent slider is shown and loaded with RareEventInfo
            // cast to int. Setting it fires sdExtendFactor_ValueChanged, which commits nothing
            // when every gate already holds that value.
            if (_CurrentState.Gates[0].ShowRareEvent)
            {
                cbShowRareEvents.Visibility = Visibility.Visible;
                lbExtentFactor.Visibility = Visibility.Visible;
                sdExtendFactor.Visibility = Visibility.Visible;
                cbShowRareEvents.IsChecked = true;
                sdExtendFactor.Value = (int)_CurrentState.Gates[0].RareEventInfo;
            }
            else
            {
                cbShowRareEvents.Visibility = Visibility.Visible;
                lbExtentFactor.Visibility = Visibility.Collapsed;
                sdExtendFactor.Visibility = Visibility.Collapsed;
                cbShowRareEvents.IsChecked = false;
            }
        }

        private void UpdateGateNameBox()
        {
            // Both are reset first so that a multi-gate selection keeps no name or validator from
            // an earlier single-gate selection.
            _GateName.Validator = null;
            _GateName.Value = null;

            if (_CurrentState.Gates.Count == 1)
            {
                _GateName.Value = _CurrentState.Gates[0].Name;
                GateSelection sel = _CurrentState.GateSelection;
                // The validator captures the selection as it is now but reads _CurrentState when
                // it runs, so it rejects every name once the state is cleared or the host model is
                // invalid.
                _GateName.Validator = a => _CurrentState != null &&
                    _CurrentState.Host.IsModelValid &&
                    SetGateNameAction.CanExecute(_CurrentState.Host.Model, sel, a);
                _GateName.IsEnabled = true;
            }
            else
                _GateName.IsEnabled = false;
        }

        private void UpdateGateColorBox(bool? enabled, ColorPattern? color)
        {
            // The checkbox stays usable when colour is already on, or when
            // SetIsColorEnabledAction.CanEnableGates allows it for these gates. Otherwise a
            // tooltip built from Constants.MaximumColorEnabledCount is shown instead.
            bool enableCheck = enabled != null && enabled.Value || SetIsColorEnabledAction.CanEnableGates(_CurrentState.Gates);
            _GateColorEnabled.IsChecked = enabled;

            _GateColorEnabled.IsEnabled = enableCheck;
            _GateColorEnabled.ToolTip = _GateColorEnabled.IsEnabled
                                            ? null
                                            : String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Common_EnableGatesError,
                                                            Constants.MaximumColorEnabledCount);
            if (enabled != null && enabled.Value)
            {
                // The used-colour list comes from the colour-enabled gates in the first affected
                // data set, plus the protocol's default event colour, and is handed to the picker
                // as UsedColors.
                DataSetRef filter = _CurrentState.AffectedDataSets.First();
                List<ColorPattern> colors = _CurrentState.Host.WorklistEntry.Protocol.Gates.GetGatesIn(filter).
                                                                          Where(a => a.IsColorEnabled).
                                                                          ConvertAll(a => a.Color);
                colors.Add(_CurrentState.Host.WorklistEntry.Protocol.DefaultEventColor);
                _GateColor.UsedColors = colors;
                _GateColor.SelectedItem = color;
                _GateColor.IsEnabled = true;
            }
            else
            {
                // With colour off or mixed, the picker is cleared and disabled; GateColorMouseDown
                // turns a click on the disabled picker into enabling colour.
                _GateColor.SelectedItem = null;
                _GateColor.IsEnabled = false;
            }
        }

        private void GateColorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_Updating || _CurrentState == null || _GateColor.SelectedItem == null)
                return;

            _CurrentState.Host.Model.Execute(new SetGateColorAction(_CurrentState.GateSelection, (ColorPattern)_GateColor.SelectedItem));
        }

        private void GateColorEnabledChecked(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null || _GateColorEnabled.IsChecked == null)
                return;

            // A null (indeterminate) checkbox state is skipped above, so only a definite true or
            // false reaches the action.
            _CurrentState.Host.Model.Execute(new SetIsColorEnabledAction(_CurrentState.GateSelection, _GateColorEnabled.IsChecked.Value));
        }

        private void GateStatChanged(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null)
                return;

            // Sends the label checkbox state with a null statistic and true, whereas the combo
            // handler sends the chosen statistic with false.
            _CurrentState.Host.Model.Execute(new SetGateStatisticAction(_CurrentState.GateSelection, _ShowStatLabel.IsChecked, null, true));
        }

        private void GateNameTextCommitted(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // Renaming applies only to a single enabled gate, matching when UpdateGateNameBox
            // enables the box.
            if (_CurrentState == null || _Updating || !_GateName.IsEnabled || _CurrentState.Gates.Count != 1)
                return;

            _CurrentState.Host.Model.Execute(new SetGateNameAction(_CurrentState.GateSelection, _GateName.Value));
        }

        private void GateColorMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only when the picker is disabled, colour is not already checked, and the
            // checkbox itself is usable. In that case a click on the greyed picker enables colour
            // for the selection.
            if (_Updating || _CurrentState == null || _GateColor.IsEnabled || _GateColorEnabled.IsChecked == true || !_GateColorEnabled.IsEnabled)
                return;

            _CurrentState.Host.Model.Execute(new SetIsColorEnabledAction(_CurrentState.GateSelection, true));
        }

        private void ShowGateNameChanged(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null || _ShowGateName.IsChecked == null)
                return;

            _CurrentState.Host.Model.Execute(new SetIsGateNameVisibleAction(_CurrentState.GateSelection, _ShowGateName.IsChecked));
        }

        private void MultiSelectCombo_SelectionChanged(object sender, EventArgs e)
        {
            if (_Updating || _CurrentState == null)
                return;

            ComboWithCheckbox combo = sender as ComboWithCheckbox;
            int sum = 0;
            if (combo == null)
                return;

            // The checked entries are combined by adding their integer values and casting the sum
            // back to GateStatistics.
            foreach (KeyValuePair<string, object> selectedItem in combo.SelectedItems)
            {
                sum += (int)selectedItem.Value;
            }
            GateStatistics gateStat = (GateStatistics)sum;
            
            _CurrentState.Host.Model.Execute(new SetGateStatisticAction(_CurrentState.GateSelection, _ShowStatLabel.IsChecked, gateStat, false));
        }

        private void ShowRareEventChanged(object sender, RoutedEventArgs e)
        {
            // Panel visibility follows the checkbox first, so the extent controls react even when
            // no state is held.
            if (cbShowRareEvents.IsChecked.Value)
            {
                lbExtentFactor.Visibility = Visibility.Visible;
                sdExtendFactor.Visibility = Visibility.Visible;
            }
            else
            {
                lbExtentFactor.Visibility = Visibility.Collapsed;
                sdExtendFactor.Visibility = Visibility.Collapsed;
            }

            if (_CurrentState == null)
                return;

            bool needCommit = false;
            // The action runs only if at least one gate's ShowRareEvent differs from the checkbox,
            // so values pushed in by UpdateGateRareEventBox issue no action.
            foreach (Gate gate in _CurrentState.Gates)
            {
                if (gate.ShowRareEvent != cbShowRareEvents.IsChecked)
                {
                    needCommit = true;
                }
            }
            if (needCommit)
            {
                _CurrentState.Host.Model.Execute(new SetGateShowRareEventAction(_CurrentState.GateSelection, cbShowRareEvents.IsChecked));
            }
        }

        private void sdExtendFactor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_CurrentState == null)
                return;

            bool needCommit = false;
            foreach (Gate gate in _CurrentState.Gates)
            {
                // The slider value is formatted with the invariant culture and parsed as an int,
                // so it expects whole-number values: 3.0 becomes "3" and compares with
                // RareEventInfo cast to int. The action itself receives the unrounded double.
                if ((int)gate.RareEventInfo != int.Parse(sdExtendFactor.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)))
                {
                    needCommit = true;
                }
            }

            if (needCommit)
            {
                _CurrentState.Host.Model.Execute(new SetRareEventExtentFactor(_CurrentState.GateSelection, sdExtendFactor.Value));
            }
        }

        private void SensitivitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                var model = _CurrentState.Host.Model;
                var singleGate = _CurrentState.GateSelection.GetSingleGate(model);
                // The new value is truncated by the int cast, so 4.7 compares and is sent as 4; a
                // match with the gate's ExtentCoefficient returns without an action, which stops
                // values set by Update from being echoed.
                if (singleGate.AutoTool.ExtentCoefficient == (int)e.NewValue)
                    return;
                _CurrentState.Host.Model.Execute(new SetAutoGateSensitivityAction(_CurrentState.GateSelection, (int)e.NewValue));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("SensitivitySlider_ValueChanged throw exception : {0}", ex.Message));
            }

        }

        private void MovementSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                var model = _CurrentState.Host.Model;
                var singleGate = _CurrentState.GateSelection.GetSingleGate(model);
                // Same truncate-and-compare as the sensitivity slider, against
                // TrackingCoefficient, so a value already on the gate issues no action.
                if (singleGate.AutoTool.TrackingCoefficient == (int)e.NewValue)
                    return;

                _CurrentState.Host.Model.Execute(new SetAutoGateMovementAction(_CurrentState.GateSelection, (int)e.NewValue));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("MovementSlider_ValueChanged throw exception : {0}", ex.Message));
            }
        }
    }
}
