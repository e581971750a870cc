/*
 * Lets the user choose, for one dataset and gate, which parameter statistics (grid cells) and
 * population statistics (four check boxes) to add to a LIS preview. All selection state lives in a
 * LISExportStatisticPresent presenter, which is built in the constructor from the model and export
 * item. The window writes the user's choices into the presenter and rebinds its controls from it.
 * A dataset change resets the gate list and rebinds everything below it, and a gate change rebinds
 * the grid and check boxes. Adding computes the chosen statistics, pushes both lists to the
 * preview, then clears every selection.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using DevComponents.WpfRibbon;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;


namespace SELRODEX.Kaluza.UI.LIS
{
    /// <summary>
    /// The select statistic parameter event, page and population for export to LIS window.
    /// </summary>
    public partial class LISStatisticSelectWindow : AdvWindow
    {
        private AnalysisModel _Model;
        /// <summary>
        /// Holds the dataset, gate and scale indices and the collections the controls bind to, so
        /// every rebind reads its current state from here.
        /// </summary>
        private readonly LISExportStatisticPresent _presenter;

        public LISStatisticSelectWindow(
            AnalysisModel model,
            LISExportItem exportItem)
        {
            InitializeComponent();

            _Model = model;
            // The presenter must exist before LoadData and BindData run, since both read from it.
            _presenter = new LISExportStatisticPresent(_Model, exportItem);

            // Data is loaded before binding because BindData reads the presenter's collections
            // that LoadData fills.
            LoadData();
            BindData();
        }

        #region DataGridCell Event Handle

        /// <summary>
        /// Marks the click handled so the grid's own left-click handling does not also act on the
        /// cell after the statistic has been toggled.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(
            object sender, 
            MouseButtonEventArgs e)
        {
            OnStatisticChecked(sender);
            e.Handled = true;
        }

        /// <summary>
        /// Flips one boolean statistic on the item in the clicked row, for example the item at row
        /// 3 and the column at display index 2. The cell is focused and selected first so it shows
        /// as current.
        /// </summary>
        private void OnStatisticChecked(object sender)
        {
            var cell = sender as DataGridCell;
            if (null != cell)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }

                if (!cell.IsSelected)
                {
                    cell.IsSelected = true;
                }

                // The row index goes straight into ParameterStatisticCollection, which relies on
                // the grid rows following that collection's order, as set in ReBindStatisticGrid.
                var rowIndex = Sheet.RadialMenu.Pages.StatisticsTableSettingPage.DataGridHelper.GetRowIndex(cell);
                var statisticItem = _presenter.ParameterStatisticCollection[rowIndex];
                // The column's DisplayIndex, not its place in Columns, picks the statistic, so the
                // mapping follows the visible column order.
                var origChecked = statisticItem.GetStatBoolValue(cell.Column.DisplayIndex);
                statisticItem.SetStatBoolValue(
                    cell.Column.DisplayIndex, 
                    !origChecked);
            }
        }

        #endregion

        private void AddToLIS_Button_Click(object sender, RoutedEventArgs e)
        {
            // Both lists are passed by ref to ComputeStatistics, so the preview receives whatever
            // lists that call leaves in the variables.
            var selectParaStatItemList = _presenter.FetchSelectParameterStatistic();
            var selectpopStatItemList = _presenter.FetchPopulationStatisticItem();

            _presenter.ComputeStatistics(
                ref selectParaStatItemList, 
                ref selectpopStatItemList);

            _presenter.AddToLISPreview(selectParaStatItemList);
            _presenter.AddToLISPreview(selectpopStatItemList);

            // Selections are cleared only after both lists are in the preview. The population
            // check boxes are not data-bound, so they are reset by hand from the presenter.
            _presenter.UnSelectAllParameterStatistics();
            _presenter.UnSelectAllPopulationStatistics();
            ReBindPopulationStatisticCheckBox();
        }

        private void _DataSetComboBox_SelectionChanged(
            object sender,
            SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, for example while ItemsSource is being
            // replaced, and such events are ignored.
            if (0 > this._DataSetComboBox.SelectedIndex)
            {
                return;
            }

            // The dataset index must be set first because the gate list, grid and check boxes that
            // follow are read for that dataset.
            this._presenter.SelectDataSetIndex = this._DataSetComboBox.SelectedIndex;
            this._DataSetComboBox.ToolTip = this._presenter.SelectDataSetName;
            // Resets the gate to the first entry of the new dataset's gate list.
            ReBindGateComboBox();
            ReBindStatisticGrid();
            ReBindPopulationStatisticCheckBox();
        }
        
        private void _GateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (0 > this._GateComboBox.SelectedIndex)
            {
                return;
            }
            
            // The grid and population check boxes are rebound so they show the selections stored
            // for the newly chosen gate.
            this._presenter.SelectGateIndex = this._GateComboBox.SelectedIndex;
            ReBindStatisticGrid();
            ReBindPopulationStatisticCheckBox();
        }

        #region Encapsulated methods.

        /// <summary>
        /// Clears the presenter's data and then reloads it from the model and export item.
        /// </summary>
        public void LoadData()
        { 
            this._presenter.ClearData();
            this._presenter.LoadData();
        }

        /// <summary>
        /// With a single dataset only a label is shown; otherwise the dataset combo box is filled
        /// and set to its first entry. The gate, grid and check boxes are bound after this in both
        /// cases.
        /// </summary>
        private void BindData()
        {
            if (this._presenter.IsSingleDataSet)
            {
                SetSingleDataSetLabel();
                ShowSingleDataSet(true);
            }
            else
            {
                ReBindDataSetComboBox();
                ShowSingleDataSet(false);
            }

            ReBindGateComboBox();
            ReBindStatisticGrid();
            ReBindPopulationStatisticCheckBox();
        }

        /// <summary>
        /// Shows exactly one of the two dataset controls: the label when show is true, the combo
        /// box when it is false.
        /// </summary>
        private void ShowSingleDataSet(bool show)
        {
            if (show)
            {
                this._DataSetComboBox.Visibility = Visibility.Collapsed;
                this._DataSetLabel.Visibility = Visibility.Visible;
            }
            else
            {
                this._DataSetComboBox.Visibility = Visibility.Visible;
                this._DataSetLabel.Visibility = Visibility.Collapsed;
            }
        }

        private void ReBindDataSetComboBox()
        {
            this._DataSetComboBox.ItemsSource = this._presenter.DataSetStatisticCollection;
            // Selecting index 0 picks the first dataset and can raise SelectionChanged, which
            // pushes that index into the presenter.
            this._DataSetComboBox.SelectedIndex = 0;
        }

        private void SetSingleDataSetLabel()
        {
            this._DataSetLabel.Content = this._presenter.SingleDataSetName;
            // The label shows SingleDataSetName, while its tooltip uses SelectDataSetName.
            this._DataSetLabel.ToolTip = this._presenter.SelectDataSetName;
        }

        private void ReBindGateComboBox()
        {
            this._GateComboBox.ItemsSource = this._presenter.GateStatisticCollection;
            this._GateComboBox.SelectedIndex = 0;
        }

        //Rebind statistic grid cell with current index.
        private void ReBindStatisticGrid()
        {
            this._StatisticGrid.ItemsSource = this._presenter.ParameterStatisticCollection;
            // Assigning the same collection instance again does not change ItemsSource, so Refresh
            // is needed to make the rows reread their items.
            this._StatisticGrid.Items.Refresh();
        }

        // Bind population statistic checkbox
        private void ReBindPopulationStatisticCheckBox()
        {
            // The check boxes are set one way from the presenter here, and their Click handlers
            // write any changes back.
            this._AbsCountCheckBox.IsChecked = this._presenter.PopulationStatistic.AbsCount;
            this._CountCheckBox.IsChecked = this._presenter.PopulationStatistic.Count;
            this._PctTotalCheckBox.IsChecked = this._presenter.PopulationStatistic.PctTotal;
            this._PctGatedCheckBox.IsChecked = this._presenter.PopulationStatistic.PctGated;
        }

        private void _LinearRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            // Scale indices are 0 for linear, 1 for log and 2 for logicle; the grid is rebound
            // under the new scale.
            this._presenter.SelectScaleIndex = 0;
            ReBindStatisticGrid();
        }

        private void _LogRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            this._presenter.SelectScaleIndex = 1;
            ReBindStatisticGrid();
        }

        private void _LogicleRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            this._presenter.SelectScaleIndex = 2;
            ReBindStatisticGrid();
        }

        private void UncheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears only the parameter statistic selections and leaves the population check boxes
            // unchanged.
            this._presenter.UnSelectParameterStatistics();
        }

        #endregion

        private void _CountCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A null (indeterminate) IsChecked is stored as false, and the same applies to the
            // other three check boxes.
            this._presenter.PopulationStatistic.Count = this._CountCheckBox.IsChecked ?? false;
        }

        private void _PctGatedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this._presenter.PopulationStatistic.PctGated = this._PctGatedCheckBox.IsChecked ?? false; 
        }

        private void _PctTotalCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this._presenter.PopulationStatistic.PctTotal = this._PctTotalCheckBox.IsChecked ?? false; 
        }

        private void _AbsCountCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this._presenter.PopulationStatistic.AbsCount = this._AbsCountCheckBox.IsChecked ?? false; 
        }
    }
}
