/*
 * Runs a radial-menu page that edits which population and per-parameter statistics a statistics
 * sheet item shows. Update reads the first selected sheet item's settings into checkboxes and into
 * a cloned parameter-statistics wrapper. It then rebuilds the grid rows for the checked scale and
 * measurement source. Clicks on grid cells and headers flip flags on the rows and copy them into
 * the clone for the active scale, and CommitAction sends everything to the model as one
 * SetStatisticsAction. The _Updating flag, shared by Update and the commit paths, stops checkbox
 * events fired during a refresh from writing back to the model.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for StatisticsTableSettingPage.xaml
    /// </summary>
    public partial class StatisticsTableSettingPage : UserControl, IRadialPage, IDelayUpdate
    {
        /// <summary>
        /// Selection passed to the last Update call; every model read and every executed action
        /// goes through its first sheet item and its Host.
        /// </summary>
        private SelectionState CurrentState;

        /// <summary>
        /// True only while InitializeComponent runs, so handlers skip any Checked events raised as
        /// the XAML loads.
        /// </summary>
        private bool _IsInitialize;
        /// <summary>
        /// Set for the whole of Update, inside try/finally; CommitAction and StatsVisibleChanged
        /// return early while it is set.
        /// </summary>
        private bool _Updating;

        /// <summary>
        /// The same list instance is the grid's ItemsSource, so it is cleared and refilled in
        /// place, never replaced.
        /// </summary>
        private List<ParameterStatisticsGridRow> ParameterStatisticsList
        {
            get { return _parameterStatisticsList; }
            set { _parameterStatisticsList = value; }
        }

        /// <summary>
        /// 存储参数统计展示的开关
        /// </summary>
        public ParameterStatisticsGridColumn ParameterStatGridColumn
        {
            get { return _ParameterStatGridColumn; }
            set { _ParameterStatGridColumn = value; }
        }

        /// <summary>
        /// Working copy of the item's parameter statistics taken in Update; grid edits are written
        /// here and the whole object is passed to SetStatisticsAction.
        /// </summary>
        private ParameterStatisticsWrapper ViewParameterStatistics
        {
            get;
            set;
        }

        private List<ParameterStatisticsGridRow> _parameterStatisticsList = new List<ParameterStatisticsGridRow>();
        /// <summary>
        /// Header flags start with every constructor argument false.
        /// </summary>
        private ParameterStatisticsGridColumn _ParameterStatGridColumn = new ParameterStatisticsGridColumn(false , false , false , false , false , false , false , false , false);

        public StatisticsTableSettingPage()
        {
            // Raised before InitializeComponent and lowered after it, so that Checked handlers
            // fired while the XAML loads do nothing.
            this._IsInitialize = true;

            InitializeComponent();

            _IsInitialize = false;

            // Binding comes after the flag is cleared; the rows stay empty until Update supplies a
            // selection.
            InitGridBinding();
        }

        private void InitGridBinding()
        {
            try
            {
                // List<T> raises no change notifications, so each rebuild of this list is followed
                // by Items.Refresh to redraw the grid.
                ParameterStatGrid.ItemsSource = _parameterStatisticsList;
                // Grid DataContext is the column-flag object rather than the row list.
                ParameterStatGrid.DataContext = ParameterStatGridColumn;
                ParameterStatGrid.Items.Refresh();
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
        }

        private void SelectAllClick(object sender, RoutedEventArgs e)
        {

        }

        private void ClearSelectionClick(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Stats visibility goes to the model at once as its own SetShowStatisticsAction, apart
        /// from CommitAction; an indeterminate check state sends nothing.
        /// </summary>
        private void StatsVisibleChanged(object sender, RoutedEventArgs e)
        {
            if (_Updating)
                return;
            if (StatsVisible.IsChecked.HasValue)
            {
                this.CurrentState.Host.Model.Execute(new SetShowStatisticsAction(CurrentState.SheetItemSelection, StatsVisible.IsChecked.Value));
            }
        }

        /// <summary>
        /// Handles presses on both column headers and cells. A header press flips that column's
        /// flag in every row. A cell press flips one row/column flag, or the whole row for column
        /// 0. Either path then copies the changed rows into ViewParameterStatistics for the checked
        /// scale and commits.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(sender is DataGridColumnHeader)
            {
                var header = sender as DataGridColumnHeader;
                // Display columns 0 and 1 are not statistic columns, so header presses on them are
                // swallowed without changing anything.
                if(header.Column.DisplayIndex == 1 || header.Column.DisplayIndex == 0)
                {
                    e.Handled = true;
                    return;
                }
                else
                {
                    // Toggle order: rows get the new value and are pushed to
                    // ViewParameterStatistics first, then the header flag itself is flipped.
                    bool displayChecked = this.ParameterStatGridColumn.GetGridColStatBoolValue(header.Column.DisplayIndex);
                    this.ColumnSelectedCheckUncheckEvent(!displayChecked, header.Column.DisplayIndex);
                    this.ParameterStatGridColumn.SetGridColStatBoolValue(header.Column.DisplayIndex, !displayChecked);
                }
            }
            else
            {
                // Cells are handled by hand here because the press is marked handled below, which
                // keeps the grid's own handlers from focusing or selecting the cell.
                var cell = sender as DataGridCell;
                if (cell != null)
                {
                    if (!cell.IsFocused)
                    {
                        cell.Focus();
                    }

                    if (!cell.IsSelected)
                    {
                        cell.IsSelected = true;
                    }

                    // Row index is the position of the cell's data item in the grid's Items, which
                    // matches _parameterStatisticsList because that list is the ItemsSource.
                    int row = DataGridHelper.GetRowIndex(cell);
                    ParameterStatisticsGridRow parameterRowData = this._parameterStatisticsList[row];
                    
                    int col = cell.Column.DisplayIndex;
                    bool isChecked;
                    // Column 0 toggles every statistic in the row, column 1 is ignored, and any
                    // other column flips only that one flag.
                    if (col == 0)
                    {
                        this.RowSelectedCheckUnCheckEvent(row, col);
                    }
                    else if (col == 1)
                    {
                        e.Handled = true;
                        return;
                    }
                    else
                    {
                        isChecked =
                            parameterRowData.GetGridRowStatBoolValue(col);
                        parameterRowData.SetGridRowStatBoolValue(cell.Column.DisplayIndex, !isChecked);
                    }

                    //set row col selected checkbox
                    if(col != 0)
                    {
                        this.SetRowColSeletedCheckboxState(row, col);
                    }
                    List<ParameterStatisticsGridRow> changedRows = new List<ParameterStatisticsGridRow>();
                    changedRows.Add(parameterRowData);


                    // Only the first checked scale box, in the order Linear, Log, Logicle, decides
                    // which scale entry in ViewParameterStatistics receives the row.
                    if (CheckboxLinear.IsChecked.Value)
                    {
                        SetViewParameterStatChanged(changedRows, Scale.Linear);
                    }
                    else if (CheckboxLog.IsChecked.Value)
                    {
                        SetViewParameterStatChanged(changedRows, Scale.Log);
                    }
                    else if (CheckboxLogicle.IsChecked.Value)
                    {
                        SetViewParameterStatChanged(changedRows, Scale.Logicle);
                    }
                }
            }

            //make commit action
            this.CommitAction();
            // Marking the press handled keeps the grid's own handlers of this press from running.
            e.Handled = true;
        }

        private void SetRowColSeletedCheckboxState(int rowIndex, int columnIndex)
        {
            SetRowSelectedCheckboxState(rowIndex);
            SetColSelectedCheckboxState(columnIndex);

        }

        /// <summary>
        /// RowSelected becomes the AND of the row's flags from StatStartIndex to StatEndIndex
        /// inclusive, stopping at the first false. With range 2..10 and column 5 unchecked, it ends
        /// false after reaching index 5.
        /// </summary>
        private void SetRowSelectedCheckboxState(int rowIndex)
        {
            ParameterStatisticsGridRow rowData = this._parameterStatisticsList[rowIndex];
            int startIndex = rowData.StatStartIndex;
            int endIndex = rowData.StatEndIndex;

            bool rowSelected = true;

            for (int i = startIndex; i <= endIndex; i++)
            {
                rowSelected &= rowData.GetGridRowStatBoolValue(i);
                if (rowSelected == false)
                    break;
            }

            this.ParameterStatisticsList[rowIndex].RowSelected = rowSelected;
        }

        /// <summary>
        /// Header flag for a column becomes the AND of that column across all rows. With no rows
        /// the loop never runs and the flag is set to true.
        /// </summary>
        private void SetColSelectedCheckboxState(int colIndex)
        {
            bool isColSelected = true;

            for (int i = 0; i < this._parameterStatisticsList.Count; i++)
            {
                ParameterStatisticsGridRow rowData = this._parameterStatisticsList[i];
                isColSelected &= rowData.GetGridRowStatBoolValue(colIndex);
                if (isColSelected == false)
                {
                    break;
                }
            }

            if (isColSelected == true)
                this.ParameterStatGridColumn.SetGridColStatBoolValue(colIndex, true);
            else
                this.ParameterStatGridColumn.SetGridColStatBoolValue(colIndex, false);
        }

        /// <summary>
        /// Flips the row as a whole: if RowSelected was false (any flag off), every flag in the
        /// range becomes true; if it was true, every flag becomes false. colIndex does not affect
        /// the result.
        /// </summary>
        private void RowSelectedCheckUnCheckEvent(int rowIndex , int colIndex)
        {
            
            //改变行内所有列的CHECK状态
            ParameterStatisticsGridRow rowData = this._parameterStatisticsList[rowIndex];
            int startIndex = rowData.StatStartIndex;
            int endIndex = rowData.StatEndIndex;

            bool rowSelected = rowData.RowSelected;

            for (int i = startIndex; i <= endIndex; i++)
            {
                rowData.SetGridRowStatBoolValue(i, !rowSelected);
            }
            rowData.RowSelected = !rowSelected;
        }

        /// <summary>
        /// Writes the same value into the column for every row, then pushes every row, not just the
        /// changed column, into ViewParameterStatistics for the checked scale.
        /// </summary>
        private void ColumnSelectedCheckUncheckEvent(bool isChecked , int columnIndex)
        {
            for (int i = 0; i < this._parameterStatisticsList.Count; i++)
            {
                var item = this._parameterStatisticsList[i];
                item.SetGridRowStatBoolValue(columnIndex, isChecked);
            }

            if (this.CheckboxLinear.IsChecked.Value)
                this.SetViewParameterStatChanged(this._parameterStatisticsList, Scale.Linear);
            else if (this.CheckboxLog.IsChecked.Value)
                this.SetViewParameterStatChanged(this._parameterStatisticsList, Scale.Log);
            else if (this.CheckboxLogicle.IsChecked.Value)
                this.SetViewParameterStatChanged(
                    this._parameterStatisticsList, Scale.Logicle);
        }

        /// <summary>
        /// Refreshes the page from the selection. CurrentState is stored even when the refresh is
        /// skipped for a null state or while IsUpdatingFromModel is set. Only the first selected
        /// sheet item is read.
        /// </summary>
        public void Update(SelectionState state)
        {
            try
            {
                // Set before any checkbox is touched, so the Checked handlers raised by the
                // assignments below cannot commit a half-loaded state.
                _Updating = true;
                CurrentState = state;
                if (CurrentState == null || this.IsUpdatingFromModel)
                    return;

                PopulationStatistics populationStats =
                    RadialMenuUtilities.GetPopulationStatistics(CurrentState.SheetItems[0].Item);
                ParameterStatisticsWrapper parameterStats =
                    RadialMenuUtilities.GetParameterStatistics(
                        CurrentState.SheetItems[0].Item);
                // Later grid edits change the object returned by Clone, not the wrapper just read
                // from the model.
                this.ViewParameterStatistics = parameterStats.Clone();

                this.StatNumber.IsChecked = populationStats.ShowCount;
                this.StatPctGated.IsChecked = populationStats.ShowPercentGated;
                this.StatPctTotal.IsChecked = populationStats.ShowPercentTotal;
                this.StatAbsCnt.IsChecked = populationStats.ShowAbsCnt;
                var statisticsItem = CurrentState.SheetItems[0].Item as StatisticsSheetItem;
                this.StatsVisible.IsChecked = statisticsItem.ShowStatistics;

                // Rebuilds the rows from the model, since setting the population checkboxes does
                // not touch the grid.
                this.UpdateGridCheckedState();
            }
            finally
            {
                _Updating = false;
            }
        }

        /// <summary>
        /// These are independent ifs, not else-if: if more than one scale box is checked, each
        /// rebuild runs and the last one leaves its rows in the grid.
        /// </summary>
        private void UpdateGridCheckedState()
        {
            if (true == CheckboxLinear.IsChecked)
            {
                SetViewMeasurementLinearStatistics();
            }

            if (CheckboxLog.IsChecked == true)
            {
                SetViewMeasurementLogStatistics();
            }

            if (CheckboxLogicle.IsChecked == true)
            {
                SetViewMeasurementLogicleStatistics();
            }
        }

        /// <summary>
        /// Rebuilds the grid rows for the linear scale. Measurements come from the first checked
        /// source box, in the order Height, Area, HeightAndArea, Time, Width, Unknown. Each row's
        /// flags come from the model's linear entry for that measurement ID.
        /// </summary>
        private void SetViewMeasurementLinearStatistics()
        {
            if (this._IsInitialize||  this.CurrentState == null) return;
            List<Measurement> measuremtns = null;
            if (CheckboxHeight.IsChecked == true)
            {
                measuremtns = GetHeightMeasurement();

            }
            else if (CheckboxArea.IsChecked == true)
            {
                measuremtns = GetAreaMeasurement();
            }
            else if (CheckboxHeightAndArea.IsChecked == true)
            {
                measuremtns = GetHeightAndAreaMeasurement();
            }
            else if (CheckboxTime.IsChecked == true)
            {
                measuremtns = GetTimeMeasurement();
            }
            else if (CheckboxWidth.IsChecked == true)
            {
                measuremtns = GetWidthMeasurement();
            }
            else if (CheckboxUnknown.IsChecked == true)
            {
                measuremtns = GetUnknownMeasurement();
            }
            // Rows are cleared and recreated on each call, so RowSelected and every per-row flag
            // come fresh from the model rather than from ViewParameterStatistics.
            _parameterStatisticsList.Clear();

            foreach (var item in measuremtns)
            {
                int measurementId = item.ID;
                ParameterStatisticsGridRow parameterRow =
                    new ParameterStatisticsGridRow();
                parameterRow.ParameterName = item.Name;
                ScaleStatistics scaleStat =
                    GetModelLinearScaleStatistics(measurementId);
                SetScaleStatistics(parameterRow, scaleStat);
                _parameterStatisticsList.Add(parameterRow);
            }

            ParameterStatGrid.Items.Refresh();
            // Runs after Refresh because it counts rows through ParameterStatGrid.Items.
            SetRowColCheckboxState();
        }

        /// <summary>
        /// Recomputes every row's RowSelected and every statistic column's header flag. The column
        /// range comes from the first row, and the empty-list return guards that index.
        /// </summary>
        private void SetRowColCheckboxState()
        {
            if (_parameterStatisticsList.Count < 1)
            {
                return;
            }
            for (int row = 0; row < ParameterStatGrid.Items.Count; row++)
            {
                SetRowSelectedCheckboxState(row);
            }
            
            var firstRow = _parameterStatisticsList[0];
            for (int i = firstRow.StatStartIndex; i <= firstRow.StatEndIndex; i++)
            {
                SetColSelectedCheckboxState(i);
            }
        }

        /// <summary>
        /// Works like the linear rebuild but reads the Log entry; the Time source throws instead,
        /// which CheckboxLog_Checked tries to prevent by checking Height first.
        /// </summary>
        private void SetViewMeasurementLogStatistics()
        {
            if (this._IsInitialize || this.CurrentState == null) return;
            List<Measurement> measuremtns = null;

            if (CheckboxHeight.IsChecked == true)
            {
                measuremtns = GetHeightMeasurement();

            }
            else if (CheckboxArea.IsChecked == true)
            {
                measuremtns = GetAreaMeasurement();
            }
            else if (CheckboxHeightAndArea.IsChecked == true)
            {
                measuremtns = GetHeightAndAreaMeasurement();
            }
            else if (CheckboxTime.IsChecked == true)
            {
                throw new ArgumentException("Time type can not support log scale statistics");
            }
            else if (CheckboxWidth.IsChecked == true)
            {
                measuremtns = GetWidthMeasurement();
            }
            else if (CheckboxUnknown.IsChecked == true)
            {
                measuremtns = GetUnknownMeasurement();
            }
            _parameterStatisticsList.Clear();

            foreach (var item in measuremtns)
            {
                int measurementId = item.ID;
                ParameterStatisticsGridRow parameterRow =
                    new ParameterStatisticsGridRow();
                parameterRow.ParameterName = item.Name;
                ScaleStatistics scaleStat =
                    GetModelLogScaleStatistics(measurementId);
                SetScaleStatistics(parameterRow, scaleStat);
                _parameterStatisticsList.Add(parameterRow);
            }

            ParameterStatGrid.Items.Refresh();
            SetRowColCheckboxState();
        }

        /// <summary>
        /// Works like the log rebuild but reads the Logicle entry; the Time source likewise throws.
        /// </summary>
        private void SetViewMeasurementLogicleStatistics()
        {
            if (this._IsInitialize || this.CurrentState == null) return;
            List<Measurement> measuremtns = null;

            if (CheckboxHeight.IsChecked == true)
            {
                measuremtns = GetHeightMeasurement();

            }
            else if (CheckboxArea.IsChecked == true)
            {
                measuremtns = GetAreaMeasurement();
            }
            else if (CheckboxHeightAndArea.IsChecked == true)
            {
                measuremtns = GetHeightAndAreaMeasurement();
            }
            else if (CheckboxTime.IsChecked == true)
            {
                throw new ArgumentException("Time type can not support logicle scale statistics");
            }
            else if (CheckboxWidth.IsChecked == true)
            {
                measuremtns = GetWidthMeasurement();
            }
            else if (CheckboxUnknown.IsChecked == true)
            {
                measuremtns = GetUnknownMeasurement();
            }
            _parameterStatisticsList.Clear();

            foreach (var item in measuremtns)
            {
                int measurementId = item.ID;
                ParameterStatisticsGridRow parameterRow =
                    new ParameterStatisticsGridRow();
                parameterRow.ParameterName = item.Name;
                ScaleStatistics scaleStat =
                    GetModelLogicleScaleStatistics(measurementId);
                SetScaleStatistics(parameterRow, scaleStat);
                _parameterStatisticsList.Add(parameterRow);
            }

            ParameterStatGrid.Items.Refresh();
            SetRowColCheckboxState();
        }

        /// <summary>
        /// Copies the nine show flags from the model entry onto the row; with no entry for that
        /// scale, the row keeps the values set by its constructor.
        /// </summary>
        private static void SetScaleStatistics(ParameterStatisticsGridRow item, ScaleStatistics scaleStatistics)
        {
            if (scaleStatistics == null)
            {
                return;
            }

            item.CVStatistics = scaleStatistics.ShowCV;
            item.GMStatistics = scaleStatistics.ShowGeometricMean;
            item.HPCVStatistics = scaleStatistics.ShowHPCV;
            item.MaxStatistics = scaleStatistics.ShowMaximum;
            item.MinStatistics = scaleStatistics.ShowMinimum;
            item.ModeStatistics = scaleStatistics.ShowMode;
            item.StdStatistics = scaleStatistics.ShowStdDev;
            item.MedianStatistics = scaleStatistics.ShowMedian;
            item.MeanStatistics = scaleStatistics.ShowArithmeticMean;
        }

        /// <summary>
        /// Each measurement getter filters the Protocol measurements of the first selected item's
        /// data set by signal type and returns a new list in protocol order.
        /// </summary>
        private List<Measurement> GetHeightMeasurement()
        {
            SheetItem sheetItem = CurrentState.SheetItems[0].Item;
            Protocol protocol = sheetItem.GetDataSetRef().Protocol;
            List<Measurement> measuremtns = protocol.Measurements
                .Where(m => m.MeasurementType == SignalMeasurement.Height).ToList();
            return measuremtns;
        }

        private List<Measurement> GetAreaMeasurement()
        {
            SheetItem sheetItem = CurrentState.SheetItems[0].Item;
            Protocol protocol = sheetItem.GetDataSetRef().Protocol;
            List<Measurement> measuremtns = protocol.Measurements
                .Where(m => m.MeasurementType == SignalMeasurement.Area).ToList();
            return measuremtns;
        }

        /// <summary>
        /// Height and Area measurements are kept in one list, mixed in protocol order rather than
        /// grouped by type.
        /// </summary>
        private List<Measurement> GetHeightAndAreaMeasurement()
        {
            SheetItem sheetItem = CurrentState.SheetItems[0].Item;
            Protocol protocol = sheetItem.GetDataSetRef().Protocol;
            List<Measurement> measuremtns = protocol.Measurements
                .Where(
                    m =>
                    m.MeasurementType == SignalMeasurement.Area ||
                    m.MeasurementType == SignalMeasurement.Height).ToList();

            return measuremtns;
        }

        private List<Measurement> GetWidthMeasurement()
        {
            SheetItem sheetItem = CurrentState.SheetItems[0].Item;
            Protocol protocol = sheetItem.GetDataSetRef().Protocol;
            List<Measurement> measuremtns = protocol.Measurements
                .Where(m => m.MeasurementType == SignalMeasurement.Width).ToList();

            return measuremtns;
        }

        private List<Measurement> GetTimeMeasurement()
        {
            SheetItem sheetItem = CurrentState.SheetItems[0].Item;
            Protocol protocol = sheetItem.GetDataSetRef().Protocol;
            List<Measurement> measuremtns = protocol.Measurements
                .Where(m => m.MeasurementType == SignalMeasurement.Time).ToList();

            return measuremtns;
        }

        private List<Measurement> GetUnknownMeasurement()
        {
            SheetItem sheetItem = CurrentState.SheetItems[0].Item;
            Protocol protocol = sheetItem.GetDataSetRef().Protocol;
            List<Measurement> measuremtns = protocol.Measurements
                .Where(m => m.MeasurementType == SignalMeasurement.Unknown).ToList();

            return measuremtns;
        }

        /// <summary>
        /// Each getter reads the wrapper from the model again through RadialMenuUtilities, so a
        /// rebuild does one read per measurement row.
        /// </summary>
        private ScaleStatistics GetModelLinearScaleStatistics(int paramId)
        {
            ParameterStatisticsWrapper parameterstatistics =
                RadialMenuUtilities.GetParameterStatistics(CurrentState.SheetItems[0].Item);

            return parameterstatistics.GetParameterStatistics(paramId, Scale.Linear);
        }

        private ScaleStatistics GetModelLogScaleStatistics(int paramId)
        {
            ParameterStatisticsWrapper parameterstatistics =
                RadialMenuUtilities.GetParameterStatistics(CurrentState.SheetItems[0].Item);

            return parameterstatistics.GetParameterStatistics(paramId, Scale.Log);
        }

        private ScaleStatistics GetModelLogicleScaleStatistics(int paramId)
        {
            ParameterStatisticsWrapper parameterstatistics =
                RadialMenuUtilities.GetParameterStatistics(CurrentState.SheetItems[0].Item);

            return parameterstatistics.GetParameterStatistics(paramId, Scale.Logicle);
        }

        #region IRadialPage Members

        public string Header
        {
            get
            {
                return Properties.Resources.Sheet_RadialStats;
            }
        }

        public string IconPath
        {
            get
            {
                return "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/percent.png";
            }
        }

        /// <summary>
        /// Switching to the linear scale only rebuilds the rows; nothing is committed until a cell
        /// or header is clicked.
        /// </summary>
        private void CheckboxLinear_Checked(object sender, RoutedEventArgs e)
        {
            if (_IsInitialize)
                return;

            SetViewMeasurementLinearStatistics();
        }

        private void CheckboxLog_Checked(object sender, RoutedEventArgs e)
        {
            if (_IsInitialize)
                return;
            // Height is tested before Time in the rebuild's else-if chain, so checking it steers
            // the rebuild away from the Time branch that throws for Log. Checking Height also
            // fires CheckboxHeight_Checked, which may rebuild the rows once before the call below.
            if (CheckboxTime.IsChecked.Value)
                CheckboxHeight.IsChecked = true;
            SetViewMeasurementLogStatistics();
        }

        private void CheckboxLogicle_Checked(object sender, RoutedEventArgs e)
        {
            if (_IsInitialize)
                return;
            if (CheckboxTime.IsChecked.Value)
                CheckboxHeight.IsChecked = true;
            SetViewMeasurementLogicleStatistics();
        }

        /// <summary>
        /// Shared by the source boxes other than Time: rebuilds rows for the first checked scale in
        /// the order Linear, Log, Logicle.
        /// </summary>
        private void SoureTypeCheckChanged()
        {
            if (_IsInitialize)
            {
                return;
            }

            if (CheckboxLinear.IsChecked.Value)
            {
                SetViewMeasurementLinearStatistics();
            }
            else if (CheckboxLog.IsChecked.Value)
            {
                SetViewMeasurementLogStatistics();
            }
            else if (CheckboxLogicle.IsChecked.Value)
            {
                SetViewMeasurementLogicleStatistics();
            }
        }

        private void CheckboxHeight_Checked(object sender, RoutedEventArgs e)
        {
            SoureTypeCheckChanged();
        }

        private void CheckboxArea_Checked(object sender, RoutedEventArgs e)
        {
            SoureTypeCheckChanged();
        }

        private void CheckboxHeightAndArea_Checked(object sender, RoutedEventArgs e)
        {
            SoureTypeCheckChanged();
        }

        /// <summary>
        /// Time has only linear statistics here, so it forces Linear on and turns Log and Logicle
        /// off before rebuilding. Checking Linear may fire CheckboxLinear_Checked, so the rows can
        /// be rebuilt twice.
        /// </summary>
        private void CheckboxTime_Checked(object sender, RoutedEventArgs e)
        {
            if (_IsInitialize)
                return;

            CheckboxLinear.IsChecked = true;
            CheckboxLog.IsChecked = false;
            CheckboxLogicle.IsChecked = false;
            SetViewMeasurementLinearStatistics();
        }

        private void PopulationStatCheckedChanged()
        {
            this.CommitAction();
        }

        /// <summary>
        /// Sends the visibility, the four population flags and the whole ViewParameterStatistics
        /// object to the model in one SetStatisticsAction. Skipped during Update.
        /// </summary>
        private void CommitAction()
        {
            if (_Updating)
                return;
            
            // Visibility is passed as true or null, never false.
            bool? statsVisible = null;
            if (this.StatsVisible.IsChecked == true)
                statsVisible = true;

            SetStatisticsAction.PopulationStatistics populationStats =
                this.GetViewPopulationStat();

            this.CurrentState.Host.Model.Execute(new SetStatisticsAction(CurrentState.SheetItemSelection, statsVisible, false, populationStats,
                this.ViewParameterStatistics));
        }

        /// <summary>
        /// IsChecked values pass through as bool?, so an indeterminate box reaches the action as
        /// null.
        /// </summary>
        private SetStatisticsAction.PopulationStatistics GetViewPopulationStat()
        {
            SetStatisticsAction.PopulationStatistics populationStats =
                new SetStatisticsAction.PopulationStatistics()
                {
                    ShowCount = StatNumber.IsChecked, 
                    ShowPercentGated = StatPctGated.IsChecked, 
                    ShowPercentTotal = StatPctTotal.IsChecked, 
                    ShowAbsCnt = StatAbsCnt.IsChecked
                };

            return populationStats;
        }

        /// <summary>
        /// Merges row flags into ViewParameterStatistics under each row's ParameterName and the
        /// given scale. An existing entry is overwritten and removed when all nine flags are false.
        /// A missing entry is created from the row whatever its flags are.
        /// </summary>
        private void SetViewParameterStatChanged(List<ParameterStatisticsGridRow> changedRows, Scale scale)
        {
            SheetItem sheetItem = CurrentState.SheetItems[0].Item;
            Protocol protocol = sheetItem.GetDataSetRef().Protocol;

            foreach (ParameterStatisticsGridRow row in changedRows)
            {
                var paraName = row.ParameterName;
                ScaleStatistics scaleStat =
                    this.ViewParameterStatistics.GetParameterStatistics(paraName, scale);
                if (scaleStat != null)
                {
                    
                    scaleStat.ShowArithmeticMean = row.MeanStatistics;
                    scaleStat.ShowMedian = row.MedianStatistics;
                    scaleStat.ShowGeometricMean = row.GMStatistics;

                    scaleStat.ShowMode = row.ModeStatistics;
                    scaleStat.ShowCV = row.CVStatistics;
                    scaleStat.ShowHPCV = row.HPCVStatistics;
                    scaleStat.ShowMinimum = row.MinStatistics;
                    scaleStat.ShowMaximum = row.MaxStatistics;
                    scaleStat.ShowStdDev = row.StdStatistics;
                    

                    if (scaleStat.ShowArithmeticMean == false
                        && scaleStat.ShowMedian == false
                        && scaleStat.ShowGeometricMean == false 
                        && scaleStat.ShowMode == false
                        && scaleStat.ShowCV == false
                        && scaleStat.ShowHPCV == false
                        && scaleStat.ShowMinimum == false
                        && scaleStat.ShowMaximum == false
                        && scaleStat.ShowStdDev == false)
                    {
                        this.ViewParameterStatistics.RemoveScaleStatistics(paraName, scale);
                    }
                    
                }
                else
                {
                    ScaleStatistics newScaleStat = new ScaleStatistics();
                    newScaleStat.ShowArithmeticMean = row.MeanStatistics;
                    newScaleStat.ShowMedian = row.MedianStatistics;
                    newScaleStat.ShowGeometricMean = row.GMStatistics;

                    newScaleStat.ShowMode = row.ModeStatistics;
                    newScaleStat.ShowCV = row.CVStatistics;
                    newScaleStat.ShowHPCV = row.HPCVStatistics;
                    newScaleStat.ShowMinimum = row.MinStatistics;
                    newScaleStat.ShowMaximum = row.MaxStatistics;
                    newScaleStat.ShowStdDev = row.StdStatistics;

                    this.ViewParameterStatistics.SetParameterStatistics(paraName, scale, newScaleStat);
                }
            }
        }

        private void StatNumber_Checked(object sender, RoutedEventArgs e)
        {
            this.PopulationStatCheckedChanged();
        }

        private void StatPctTotal_Checked(object sender, RoutedEventArgs e)
        {
            this.PopulationStatCheckedChanged();
        }

        private void StatPctGated_Checked(object sender, RoutedEventArgs e)
        {
            this.PopulationStatCheckedChanged();
        }

        private void StatAbsCnt_Checked(object sender, RoutedEventArgs e)
        {
            this.PopulationStatCheckedChanged();
        }

        public void UpdateAfterShown(SelectionState state)
        {
            
        }

        #endregion

        #region Implementation of IDelayUpdate

        /// <summary>
        /// While true, Update stores the new selection but leaves the checkboxes and grid as they
        /// are.
        /// </summary>
        public bool IsUpdatingFromModel { get; set; }

        #endregion

        public static class DataGridHelper
        {
            /// <summary>
            /// GetCellContent returns null for a cell that has no generated content, so both
            /// lookups return null then instead of a cell.
            /// </summary>
            public static DataGridCell GetDataGridCell(DataGridCellInfo cellInfo)
            {
                var cellContent = cellInfo.Column.GetCellContent(cellInfo.Item);
                if (cellContent != null)
                    return (DataGridCell)cellContent.Parent;
                return null;
            }

            /// <summary>
            /// Unlike GetDataGridCell, an invalid DataGridCellInfo gives null here rather than
            /// reaching its Column.
            /// </summary>
            public static DataGridCell GetCell(DataGridCellInfo dataGridCellInfo)
            {
                if (!dataGridCellInfo.IsValid)
                    return null;

                var cellContent = dataGridCellInfo.Column.GetCellContent(dataGridCellInfo.Item);
                if (cellContent != null)
                    return (DataGridCell)cellContent.Parent;
                return null;
            }

            /// <summary>
            /// DataGridCell exposes its row item only through the non-public RowDataItem property,
            /// so it is read by reflection and looked up in the owning grid's Items. IndexOf gives
            /// -1 if that item is absent.
            /// </summary>
            public static int GetRowIndex(DataGridCell dataGridCell)
            {
                PropertyInfo pi = dataGridCell.GetType().GetProperty("RowDataItem",
                    BindingFlags.Instance | BindingFlags.NonPublic);
                DataGrid dataGrid = GetDataGridFromChild(dataGridCell);
                return dataGrid.Items.IndexOf(pi.GetValue(dataGridCell, null));
            }

            /// <summary>
            /// Walks up the visual tree one parent at a time until a DataGrid is found, and throws
            /// NullReferenceException on reaching a root with no DataGrid above it.
            /// </summary>
            public static DataGrid GetDataGridFromChild(DependencyObject dataGridPart)
            {
                if (VisualTreeHelper.GetParent(dataGridPart) == null)
                    throw new NullReferenceException("Control is null.");

                if (VisualTreeHelper.GetParent(dataGridPart) is DataGrid)
                    return VisualTreeHelper.GetParent(dataGridPart) as DataGrid;
                return GetDataGridFromChild(VisualTreeHelper.GetParent(dataGridPart));
            }
        }

        private void CheckboxWidth_Checked(object sender, RoutedEventArgs e)
        {
            SoureTypeCheckChanged();
        }

        private void CheckboxUnknown_Checked(object sender, RoutedEventArgs e)
        {
            SoureTypeCheckChanged();
        }
    }
}
