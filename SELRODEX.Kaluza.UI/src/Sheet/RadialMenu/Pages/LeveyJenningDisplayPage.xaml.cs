/*
 * Radial-menu page that shows and edits the Levey-Jennings plot preferences of the selected QC
 * sheet item: six colors, a date range, the axis mode and the statistics summary. Update copies
 * the item's LJPlotPreferenceSetting into the controls while _Updating is set, so the controls'
 * change events do not write anything back. After that, each user change runs CommitAction.
 * CommitAction reads every control afresh and executes one UpdateLJPlotPreferenceCompoundAction on
 * the host model against the active sheet's selection. When a statistic checkbox handler runs with
 * its box ticked, it also ticks the legend box before committing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using SELRODEX.Kaluza;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.LeveyJennings.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public partial class LeveyJenningDisplayPage : BaseDisplayRadialPage
    {
        /// <summary>
        /// Stays null until Update runs. CommitAction returns at once while it is null, and Update
        /// also stores a null state, which stops later commits.
        /// </summary>
        private SelectionState _CurrentState;
        /// <summary>
        /// Set while code is filling controls, during Update and during the legend tick in the
        /// statistic handlers. While it is set, handlers skip CommitAction, so programmatic changes
        /// create no model actions.
        /// </summary>
        private bool _Updating;

        public LeveyJenningDisplayPage()
            : base()
        {
            InitializeComponent();
            // Passing false registers the handler for unhandled clicks only. ButtonClicked then
            // marks each such click as handled inside this page.
            this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked), false);
            OverBoundaryColorPicker.SelectionChanged += new SelectionChangedEventHandler(OverBoundaryColorChanged);
            InBoundaryColorPicker.SelectionChanged += new SelectionChangedEventHandler(InBoundaryColorChanged);
            DataSetCommentColorPicker.SelectionChanged += new SelectionChangedEventHandler(DataSetCommentColorPicker_SelectionChanged);
            MeanColorPicker.SelectionChanged += new SelectionChangedEventHandler(MeanColorPicker_SelectionChanged);
            BoundaryColorPicker.SelectionChanged += new SelectionChangedEventHandler(BoundaryColorPicker_SelectionChanged);
            QCLineColorPicker.SelectionChanged += new SelectionChangedEventHandler(QCLineColorPicker_SelectionChanged);
            StartDatePicker.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(StartDatePicker_SelectedDateChanged);
            EndDatePicker.SelectedDateChanged += new EventHandler<SelectionChangedEventArgs>(EndDatePicker_SelectedDateChanged);
            // Short format matches the ToShortDateString text that Update writes into both
            // pickers.
            StartDatePicker.SelectedDateFormat = DatePickerFormat.Short;
            EndDatePicker.SelectedDateFormat = DatePickerFormat.Short;
        }

        /// <summary>
        /// Each date and color handler follows the same pattern. It commits only when _Updating is
        /// false, meaning the change came from the user, and it always marks the event handled,
        /// even when it skips the commit.
        /// </summary>
        private void EndDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }

        private void StartDatePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private void OverBoundaryColorChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }

        private void MeanColorPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }

        private void BoundaryColorPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }

        private void QCLineColorPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }

        private void InBoundaryColorChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }

        private void DataSetCommentColorPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Sends the whole preference state read from the controls, not just the control that
        /// changed, so every commit rewrites all fields of the setting.
        /// </summary>
        private void CommitAction()
        {
            if (_CurrentState == null) return;
            // The selection comes from the host model's active sheet, not from the items in
            // _CurrentState.
            SheetItemSelection selection = SheetItemSelection.FromActiveSheet(_CurrentState.Host.Model);

            StatisticsSummary summary = new StatisticsSummary();
            // IsChecked.Value needs each box to hold true or false. A box left in the
            // indeterminate (null) state would throw InvalidOperationException here.
            summary.ShowLJPlotStatistics = ShowLegendCheckBox.IsChecked.Value;
            summary.ShowMean = ShowMean.IsChecked.Value;
            summary.ShowCV = ShowCV.IsChecked.Value;
            summary.ShowSD = ShowSD.IsChecked.Value;
            summary.ShowMin = ShowMin.IsChecked.Value;
            summary.ShowMax = ShowMax.IsChecked.Value;

            // Each cast expects the picker's SelectedItem to be a ColorPattern or null; any other
            // item type throws InvalidCastException.
            ColorPattern inBoundaryColor = (ColorPattern)InBoundaryColorPicker.SelectedItem;
            ColorPattern overBoundaryColor = (ColorPattern)OverBoundaryColorPicker.SelectedItem;
            ColorPattern dataSetCommentColor = (ColorPattern)DataSetCommentColorPicker.SelectedItem;
            ColorPattern meanColor = (ColorPattern)MeanColorPicker.SelectedItem;
            ColorPattern boundaryColor = (ColorPattern)BoundaryColorPicker.SelectedItem;
            ColorPattern qcLineColor = (ColorPattern)QCLineColorPicker.SelectedItem;
            // If no date is selected, the picker's DisplayDate is used instead. Update sets
            // DisplayDate from the stored filter range, or to today when there is none.
            DateTime startTime = StartDatePicker.SelectedDate ?? StartDatePicker.DisplayDate;
            DateTime endTime = EndDatePicker.SelectedDate ?? EndDatePicker.DisplayDate;
            bool followByDataSetRange = FullTimeRangeChcckbox.IsChecked.Value;
            // Only a DateFormat box that is explicitly checked gives Date. Unchecked or null gives
            // DataSetNumber.
            AxisDisplayMode displayMode = DateFormat.IsChecked == true ? AxisDisplayMode.Date : AxisDisplayMode.DataSetNumber;

            UpdateLJPlotPreferenceCompoundAction action = new UpdateLJPlotPreferenceCompoundAction(selection, inBoundaryColor, overBoundaryColor,
                dataSetCommentColor, meanColor, boundaryColor, qcLineColor, startTime, endTime, followByDataSetRange, displayMode, summary);
            ((BaseModel)_CurrentState.Host.Model).Execute(action);
        }

        /// <summary>
        /// Expects at least one selected item, with the first one being a QCSheetItem. An empty
        /// selection throws on the index, and any other item type throws on the cast.
        /// </summary>
        internal QCSheetItem QCSheetItem
        {
            get { return (QCSheetItem)_CurrentState.SheetItems[0].Item; }
        }

        /// <summary>
        /// The state is stored before the null check, so passing null also disables CommitAction.
        /// The finally block clears _Updating even if loading throws, so handlers do not stay
        /// muted.
        /// </summary>
        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            if (_CurrentState == null) return;

            try
            {
                _Updating = true;
                LJPlotPreferenceSetting setting = QCSheetItem.QCSettings.PerferenceSetting;

                ColorPattern inBoundaryColor = setting.ColorInAlarmBoundary;
                ColorPattern overBoundaryColor = setting.ColorAboveAlarmBoundary;
                ColorPattern dataSetCommentColor = setting.DataSetCommentColor;
                ColorPattern meanColor = setting.MeanColor;
                ColorPattern boundaryColor = setting.BoundaryColor;
                ColorPattern qcLineColor = setting.QCLineColor;

                // Each picker's UsedColors is replaced with a one-item list holding the stored
                // color, and then that color is selected.
                OverBoundaryColorPicker.UsedColors = new List<ColorPattern> { overBoundaryColor };
                OverBoundaryColorPicker.SelectedItem = overBoundaryColor;
                InBoundaryColorPicker.UsedColors = new List<ColorPattern> { inBoundaryColor };
                InBoundaryColorPicker.SelectedItem = inBoundaryColor;
                DataSetCommentColorPicker.UsedColors = new List<ColorPattern> { dataSetCommentColor };
                DataSetCommentColorPicker.SelectedItem = dataSetCommentColor;
                MeanColorPicker.UsedColors = new List<ColorPattern> { meanColor };
                MeanColorPicker.SelectedItem = meanColor;
                BoundaryColorPicker.UsedColors = new List<ColorPattern> { boundaryColor };
                BoundaryColorPicker.SelectedItem = boundaryColor;
                QCLineColorPicker.UsedColors = new List<ColorPattern> { qcLineColor };
                QCLineColorPicker.SelectedItem = qcLineColor;

                // With no stored filter range, both pickers show today's date.
                if (setting.FilterTime != null)
                {
                    StartDatePicker.DisplayDate = setting.FilterTime.StartTime;
                    EndDatePicker.DisplayDate = setting.FilterTime.EndTime;
                }
                else
                {
                    StartDatePicker.DisplayDate = DateTime.Now;
                    EndDatePicker.DisplayDate = DateTime.Now;
                }
                StartDatePicker.Text = StartDatePicker.DisplayDate.ToShortDateString();
                EndDatePicker.Text = EndDatePicker.DisplayDate.ToShortDateString();

                FullTimeRangeChcckbox.IsChecked = setting.FollowByDataSetRange;
                // The date pickers are enabled only when the range does not follow the data set.
                // The two FullTimeRange handlers apply the same rule when the user toggles the
                // box.
                if (FullTimeRangeChcckbox.IsChecked == true)
                {
                    StartDatePicker.IsEnabled = false;
                    EndDatePicker.IsEnabled = false;
                }
                else
                {
                    StartDatePicker.IsEnabled = true;
                    EndDatePicker.IsEnabled = true;
                }

                // Both boxes are set from a single mode value. A mode other than Date or
                // DataSetNumber leaves both boxes unchecked.
                DateFormat.IsChecked = setting.AxisDisplayMode == AxisDisplayMode.Date;
                DatesetNumberFormat.IsChecked = setting.AxisDisplayMode == AxisDisplayMode.DataSetNumber;

                StatisticsSummary summary = setting.StatSummary;
                // A missing summary turns the legend box and all five statistic boxes off.
                if (summary != null)
                {
                    ShowLegendCheckBox.IsChecked = summary.ShowLJPlotStatistics;
                    ShowMean.IsChecked = summary.ShowMean;
                    ShowSD.IsChecked = summary.ShowSD;
                    ShowCV.IsChecked = summary.ShowCV;
                    ShowMin.IsChecked = summary.ShowMin;
                    ShowMax.IsChecked = summary.ShowMax;
                }
                else
                {
                    ShowLegendCheckBox.IsChecked = false;
                    ShowMean.IsChecked = false;
                    ShowSD.IsChecked = false;
                    ShowCV.IsChecked = false;
                    ShowMin.IsChecked = false;
                    ShowMax.IsChecked = false;
                }
            }
            finally
            {
                _Updating = false;
            }
        }

        /// <summary>
        /// Following the data-set range only disables the date pickers. CommitAction still reads
        /// their dates and sends them along with followByDataSetRange set to true.
        /// </summary>
        private void FullTimeRangeChcckbox_Checked(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                StartDatePicker.IsEnabled = false;
                EndDatePicker.IsEnabled = false;
                CommitAction();
            }
            e.Handled = true;
        }

        private void FullTimeRangeChcckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                StartDatePicker.IsEnabled = true;
                EndDatePicker.IsEnabled = true;
                CommitAction();
            }
            e.Handled = true;
        }

        private void DateFormat_Checked(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }

        private void DatesetNumberFormat_Checked(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }

        private void ShowMean_Checked(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                // _Updating is raised around the legend tick, so ShowLegendCheckBox_Checked does
                // not commit on its own. It is cleared again before the single commit. For
                // example, ticking ShowMean while the legend is off sends one action with both
                // ShowLJPlotStatistics and ShowMean true, instead of two actions.
                _Updating = true;
                if (ShowMean.IsChecked.Value)
                {
                    ShowLegendCheckBox.IsChecked = true;
                }
                _Updating = false;
                CommitAction();
            }
            e.Handled = true;
        }

        private void ShowSD_Checked(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                // Same pattern as ShowMean_Checked, applied to the SD box.
                _Updating = true;
                if (ShowSD.IsChecked.Value)
                {
                    ShowLegendCheckBox.IsChecked = true;
                }
                _Updating = false;
                CommitAction();
            }
            e.Handled = true;
        }

        private void ShowCV_Checked(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                // Same pattern as ShowMean_Checked, applied to the CV box.
                _Updating = true;
                if (ShowCV.IsChecked.Value)
                {
                    ShowLegendCheckBox.IsChecked = true;
                }
                _Updating = false;
                CommitAction();
            }
            e.Handled = true;
        }

        private void ShowMin_Checked(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                // Same pattern as ShowMean_Checked, applied to the Min box.
                _Updating = true;
                if (ShowMin.IsChecked.Value)
                {
                    ShowLegendCheckBox.IsChecked = true;
                }
                _Updating = false;
                CommitAction();
            }
            e.Handled = true;
        }

        private void ShowMax_Checked(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                // Same pattern as ShowMean_Checked, applied to the Max box.
                _Updating = true;
                if (ShowMax.IsChecked.Value)
                {
                    ShowLegendCheckBox.IsChecked = true;
                }
                _Updating = false;
                CommitAction();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Commits the legend state alone and leaves the five statistic boxes as they are.
        /// </summary>
        private void ShowLegendCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!_Updating)
            {
                CommitAction();
            }
            e.Handled = true;
        }
    }
}
