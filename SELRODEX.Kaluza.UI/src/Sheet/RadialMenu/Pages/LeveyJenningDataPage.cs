/*
 * Keeps the Levey-Jennings boundary and Y-axis settings of a selected QC sheet item in step with
 * the page's controls. Update reads the item's stored boundary setting into the radio buttons,
 * combo box and numeric boxes, with _IsUpdating raised so the change handlers ignore those
 * programmatic writes. After that, each user change goes through CommitAction, which rebuilds a
 * full LJPlotBoundarySetting from every control and runs it as a ChangeLJPlotDataBoundaryAction on
 * the host model. _AlarmType carries the chosen alarm kind from the radio handlers into
 * CommitAction.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.LeveyJennings.Actions;
using SELRODEX.Kaluza.UI.Common.Controls;

#endregion

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    ///   Radial menu page for Levey-Jennings plot boundary settings
    /// </summary>
    public partial class LeveyJenningDataPage : BaseDataRadialPage
    {
        /// <summary>
        /// Kept from the last Update; QCSheetItem and CommitAction read the selection and the host
        /// model through it.
        /// </summary>
        private SelectionState _CurrentState;
        /// <summary>
        /// Alarm kind copied into every committed setting; Update loads it and each alarm radio
        /// handler overwrites it before committing.
        /// </summary>
        private LJPlotAlarmType _AlarmType;
        /// <summary>
        /// True only while Update copies stored values into the controls, so the change events
        /// those writes raise do not commit them straight back.
        /// </summary>
        private bool _IsUpdating;

        /// <summary>
        ///   Initializes a new instance of the LeveyJenningDataPage class
        /// </summary>
        public LeveyJenningDataPage()
        {
            // Must run first, because the named controls used by the next calls are created here.
            this.InitializeComponent();
            // Registered on the page, so Click events bubbling from any child button reach
            // ButtonClicked and are marked handled.
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(this.ButtonClicked));
            InitBoundaryCombox();
            InitNumericUpDownMaxMin();
        }

        /// <summary>
        /// Gives the mean-offset, custom-value and custom-offset boxes the parameter value range
        /// from the Core constants.
        /// </summary>
        void InitNumericUpDownMaxMin()
        {
            MeanValueOffsetText.Maximum = Core.Constants.MaximumParamenterValue;
            MeanValueOffsetText.Minimum = Core.Constants.MinimumParamenterValue;

            CustomValueText.Maximum = Core.Constants.MaximumParamenterValue;
            CustomValueText.Minimum = Core.Constants.MinimumParamenterValue;

            CustomValueOffsetText.Maximum = Core.Constants.MaximumParamenterValue;
            CustomValueOffsetText.Minimum = Core.Constants.MinimumParamenterValue;
        }

        /// <summary>
        /// Fills the SD boundary combo with one wrapper per AlarmSDBoundary value, in
        /// Enum.GetValues order (ascending underlying value); Update and CommitAction map between
        /// the stored number and SelectedIndex by subtracting or adding one on that order.
        /// </summary>
        private void InitBoundaryCombox()
        {
            // Clearing first keeps the list free of duplicates if this runs again.
            boundaryCombox.Items.Clear();
            boundaryCombox.DisplayMemberPath = "Description";
            boundaryCombox.SelectedValuePath = "Value";
            foreach (AlarmSDBoundary item in Enum.GetValues(typeof(AlarmSDBoundary)))
            {
                // Description throws ArgumentException for any enum value it has no case for, so
                // every enum member needs a case there.
                boundaryCombox.Items.Add(new EnumDescriptionWrapper(item, item.Description()));
            }
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // We want to stop the Button.Click event from bubbling through and 
            // tripping the Events.Defaults.ClickEventHandler.  So we'll handle this event
            // and not call the base to do nothing instead.
            e.Handled = true;
        }

        /// <summary>
        /// Casts the first sheet item of the current selection; it needs a non-null state with at
        /// least one sheet item.
        /// </summary>
        internal QCSheetItem QCSheetItem
        {
            get
            {
                return (QCSheetItem)_CurrentState.SheetItems[0].Item;
            }
        }


        /// <summary>
        ///   Methods that tell the radial menu that the currently selected objects have changed
        /// </summary>
        /// <param name = "state">Selection state</param>
        public override void Update(SelectionState state)
        {
            // Stored before the null check, so a null state also clears it and CommitAction then
            // does nothing.
            this._CurrentState = state;

            if (state == null)
            {
                return;
            }

            _IsUpdating = true;

            var ljBoundarySetting = QCSheetItem.QCSettings.BoundarySetting;

            if (this.MeanPercentageText.Value == null)
            {
                this.MeanPercentageText.Value = 50;
            }

            YAxisMaximum.Value = ljBoundarySetting.MaxScale;
            YAxisMinimum.Value =ljBoundarySetting.MinScale;

            // Checking a radio raises its Checked handler, but _IsUpdating makes that handler
            // return before it changes _AlarmType or commits.
            switch (ljBoundarySetting.AlarmType)
            {
                case LJPlotAlarmType.SD:

                    this.useSD.IsChecked = true;

                    break;
                case LJPlotAlarmType.MeanPercentage:

                    this.useMeanPercentage.IsChecked = true;

                    break;
                case LJPlotAlarmType.MeanOffset:
                    this.useMeanValueOffset.IsChecked = true;

                    break;
                case LJPlotAlarmType.CustomOffset:
                    this.useCustomValueOffset.IsChecked = true;

                    break;
            }

            // Maps the stored SD multiple to a combo index, e.g. a stored 2 selects index 1, the
            // second entry; CommitAction writes index + 1 back, giving 2 again. No stored value
            // selects the first entry.
            this.boundaryCombox.SelectedIndex = ljBoundarySetting.SDBoundaryValue.HasValue ? ((int)ljBoundarySetting.SDBoundaryValue.Value -1): 0;
            this.MeanPercentageText.Value = ljBoundarySetting.MeanPercentageValue;
            this.MeanValueOffsetText.Value = ljBoundarySetting.MeanOffSetValue;
            this.CustomValueText.Value = ljBoundarySetting.CustomBoundaryValue;
            this.CustomValueOffsetText.Value = ljBoundarySetting.CustomBoundaryOffset;

            // auto scale is only applicable for custom indices
            if (QCSheetItem.EvaluatedIndex.IndexType == null
                || (QCSheetItem.EvaluatedIndex.IndexType.IsHardwareIndex
                    && string.IsNullOrEmpty(QCSheetItem.EvaluatedIndex.ParameterName))
                || (!QCSheetItem.EvaluatedIndex.IndexType.IsHardwareIndex
                    && QCIndexType.IsParameterStatistic(QCSheetItem.EvaluatedIndex.IndexType.StatisticIndex)
                    && string.IsNullOrEmpty(QCSheetItem.EvaluatedIndex.ParameterName)))
            {
                // For these index kinds the manual limits are checked and the checkbox disabled,
                // so the user cannot switch to auto scale.
                this.ManualYAxisLimits.IsChecked = true;
                this.YAxisLimits.IsEnabled = true;
                this.ManualYAxisLimits.IsEnabled = false;
            }
            else
            {
                this.ManualYAxisLimits.IsEnabled = true;
                // Otherwise the stored AutoScale flag decides the checkbox, and the limit boxes
                // are enabled only for manual limits.
                if (ljBoundarySetting.AutoScale)
                {
                    this.ManualYAxisLimits.IsChecked = false;
                    this.YAxisLimits.IsEnabled = false;
                }
                else
                {
                    this.ManualYAxisLimits.IsChecked = true;
                    this.YAxisLimits.IsEnabled = true;
                }
            }

            // record the current alarm type
            _AlarmType = ljBoundarySetting.AlarmType;

            _IsUpdating = false;
        }

        /// <summary>
        /// A index of SDBoundary Combox
        /// </summary>
        private AlarmSDBoundary _IndexBoundary
        {
            get;
            set;
        }

        /// <summary>
        /// Like the other value and check handlers below, it ignores events raised during Update
        /// and otherwise commits the whole setting.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_IsUpdating)
            {
                return;
            }
            CommitAction();
        }

        private void CommitAction()
        {
            // Nothing can be committed before Update has supplied a state.
            if (_CurrentState == null) return;
            SheetItemSelection sheetItemSelection = SheetItemSelection.FromActiveSheet(this._CurrentState.Host.Model);

            double? alarmBoundaryValue = null;
            double? customValue = null;

            // Only the first checked radio picks the source of alarmBoundaryValue; if none of the
            // first three is checked, the custom-offset branch runs and also fills customValue.
            if (useSD.IsChecked.Value)
            {
                // The combo index becomes the SD multiple, e.g. index 2 gives 3.
                alarmBoundaryValue = boundaryCombox.SelectedIndex +1;

            }
            else if (useMeanPercentage.IsChecked.Value)
            {
                alarmBoundaryValue = MeanPercentageText.Value;
            }
            else if (useMeanValueOffset.IsChecked.Value)
            {
                alarmBoundaryValue = MeanValueOffsetText.Value;
            }
            else
            {
                customValue = CustomValueText.Value;
                alarmBoundaryValue = CustomValueOffsetText.Value;
            }

            // An unchecked manual-limits box means auto scale.
            var autoScale = !ManualYAxisLimits.IsChecked.Value;
            
            // Both boxes must hold a value; nothing is committed while either is empty.
            if (!YAxisMaximum.Value.HasValue || !YAxisMinimum.Value.HasValue)
            {
                return;
            }
            double maxScale = YAxisMaximum.Value.Value;
            double minScale = YAxisMinimum.Value.Value;
            // Every field is filled from its own control, not only the one for the active alarm
            // type, so values entered for other alarm types are kept.
            var ljBoundarySetting = new LJPlotBoundarySetting();
            {
                ljBoundarySetting.AlarmType = _AlarmType;
                ljBoundarySetting.AlarmBoundaryValue = alarmBoundaryValue;
                ljBoundarySetting.AlarmCustomValue = customValue;
                ljBoundarySetting.AutoScale = autoScale;
                // The cast drops the fraction toward zero, e.g. 12.7 becomes 12 and -3.9 becomes
                // -3.
                ljBoundarySetting.MinScale = (int)minScale;
                ljBoundarySetting.MaxScale = (int)maxScale;
                ljBoundarySetting.SDBoundaryValue = boundaryCombox.SelectedIndex + 1;
                ljBoundarySetting.MeanPercentageValue = MeanPercentageText.Value;
                ljBoundarySetting.MeanOffSetValue = MeanValueOffsetText.Value;
                ljBoundarySetting.CustomBoundaryValue = CustomValueText.Value;
                ljBoundarySetting.CustomBoundaryOffset = CustomValueOffsetText.Value;

                // The change goes through the host model's Execute rather than being written onto
                // QCSheetItem directly.
                var changeAlarmSettingAction = new ChangeLJPlotDataBoundaryAction(sheetItemSelection, ljBoundarySetting);
                this._CurrentState.Host.Model.Execute(changeAlarmSettingAction);
            }
        }

        private void YAxisMinimum_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (_IsUpdating)
            {
                return;
            }
            CommitAction();
        }

        private void YAxisMaximum_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (_IsUpdating)
            {
                return;
            }
            CommitAction();
        }

        private void ManualYAxisLimits_Checked(object sender, RoutedEventArgs e)
        {
            if (_IsUpdating)
            {
                return;
            }
            CommitAction();
        }


        private void ManualYAxisLimits_Unchecked(object sender, RoutedEventArgs e)
        {
            if (_IsUpdating)
            {
                return;
            }
            CommitAction();
        }

        #region Choose Control its own "Value" text action

        /// <summary>
        /// _AlarmType must be set before CommitAction, because CommitAction copies it into the new
        /// setting.
        /// </summary>
        private void useSD_Checked(object sender, RoutedEventArgs e)
        {
            if (_IsUpdating)
            {
                return;
            }
            this._AlarmType = LJPlotAlarmType.SD;
            CommitAction();
        }

        private void useMeanPercentage_Checked(object sender, RoutedEventArgs e)
        {
            if (_IsUpdating)
            {
                return;
            }
            this._AlarmType = LJPlotAlarmType.MeanPercentage;
            CommitAction();
        }

        private void useMeanValueOffset_Checked(object sender, RoutedEventArgs e)
        {
            if (_IsUpdating)
            {
                return;
            }
            this._AlarmType = LJPlotAlarmType.MeanOffset;
            CommitAction();
        }

        private void MeanPercentageText_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (_IsUpdating)
            {
                return;
            }
            CommitAction();
        }

        private void MeanValueOffsetText_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (_IsUpdating)
            {
                return;
            }
            CommitAction();
        }

        #endregion

        #region Custom Offset

        private void useCustomValueOffset_Checked(object sender, RoutedEventArgs e)
        {
            if (_IsUpdating)
            {
                return;
            }
            this._AlarmType = LJPlotAlarmType.CustomOffset;
            CommitAction();
        }

        private void CustomValueText_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (_IsUpdating)
            {
                return;
            }
            CommitAction();
        }

        private void CustomValueOffsetText_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (_IsUpdating)
            {
                return;
            }
            CommitAction();
        }
        #endregion
    }


    /// <summary>
    /// Supplies the combo box text for each SD boundary; the three listed values map to resource
    /// strings and any other value throws ArgumentException.
    /// </summary>
    public static class AlarmBoundaryDescriptionExtension
    {
        public static string Description(this AlarmSDBoundary value)
        {
            switch (value)
            {
                case AlarmSDBoundary.OneS:
                    return Properties.QCReportResources.QC_Plot_EnumOneSD;

                case AlarmSDBoundary.TwoS:
                    return Properties.QCReportResources.QC_Plot_EnumTwoSD;

                case AlarmSDBoundary.ThreeS:
                    return Properties.QCReportResources.QC_Plot_EnumThreeSD;
                default:
                    throw new ArgumentException();
            }
        }
    }
}
