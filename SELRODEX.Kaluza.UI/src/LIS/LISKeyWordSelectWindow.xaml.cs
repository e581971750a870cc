/*
 * Code-behind for a window that lets the user pick keywords of the current analysis and add them
 * to the LIS export item. All data lives in an LISExportKeyWordPresenter built in the constructor,
 * which is cleared and reloaded before binding. With one dataset a label shows its name; otherwise
 * a combo box bound to the presenter selects the dataset and rebinds the keyword grid. Row check
 * boxes set IsSelected on keyword items found by the ID in their Tag, and the add button sends the
 * selected keywords to the preview and unchecks them all.
 */
using SELRODEX.Kaluza.Model;
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;

namespace SELRODEX.Kaluza.UI.LIS
{
    /// <summary>
    /// LISKeyWordSelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LISKeyWordSelectWindow : AdvWindow
    {
        AnalysisModel _Model;
        LISExportKeyWordPresenter _Presenter;

        public LISKeyWordSelectWindow(AnalysisModel model, LISExportItem exportItem)
        {
            InitializeComponent();
            this._Model = model;
            this._Presenter = new LISExportKeyWordPresenter(_Model, exportItem);
            this._DataSetComboBox.DataContext = this._Presenter;
            LoadData();
            BindData();
        }

    #region 相关内部方法

        private void LoadData()
        {
            // Clearing first keeps a reload from stacking on data already held by the presenter.
            _Presenter.ClearData();
            _Presenter.LoadData();
        }

        private void BindData()
        {
            if (_Presenter.IsSingleDataSet)
            {
                SetSingleDataSetName();
                ShowSingleDataSetLabel(true);
            }
            else
            {
                BindDataSetComboBox();
                ShowSingleDataSetLabel(false);
            }
            BindKeyWordGrid();
        }

        private void ShowSingleDataSetLabel(bool show)
        {
            if (show)
            {
                _DataSetLabel.Visibility = Visibility.Visible;
                _DataSetComboBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                _DataSetComboBox.Visibility = Visibility.Visible;
                _DataSetLabel.Visibility = Visibility.Collapsed;
            }
        }

        private void SetSingleDataSetName()
        {
            _DataSetLabel.Content = _Presenter.SingleDataSetName;
            _DataSetLabel.ToolTip = _Presenter.SelectDataSetName;

        }

        private void BindDataSetComboBox()
        {
            // When this changes the selection it raises SelectionChanged, which stores the index
            // in the presenter and binds the grid for that dataset.
            _DataSetComboBox.SelectedIndex = 0;
        }

        private void BindKeyWordGrid()
        {
            this._KeyWordDataGrid.ItemsSource = _Presenter.KeyWordItemList;
            // Refresh redraws the rows even when the same list instance is assigned again.
            this._KeyWordDataGrid.Items.Refresh();
        }

        // 选择某个数据集时刷新选项
        private void _DataSetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // -1 arrives when the selection is cleared; nothing is updated then.
            if (_DataSetComboBox.SelectedIndex < 0)
            {
                return;
            }

            _Presenter.SelectDataSetIndex = _DataSetComboBox.SelectedIndex;
            _DataSetComboBox.ToolTip = _Presenter.SelectDataSetName;
            BindKeyWordGrid();
        }

    #endregion

    #region 事件处理

        private void rowSelectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox == null)
            {
                return;
            }

            // Tag is bound to the row's ID, the int the presenter finds the keyword by.
            int index = (int)checkBox.Tag;
            var keyWord = _Presenter.GetKeyWordItem(index);
            keyWord.IsSelected = true;
        }

        private void rowSelectCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox == null)
            {
                return;
            }

            int index = (int)checkBox.Tag;
            var keyWord = _Presenter.GetKeyWordItem(index);
            keyWord.IsSelected = false;
        }

        private void AddToLISButton_Click(object sender, RoutedEventArgs e)
        {
            var selectedKeyWords = _Presenter.GetSelectKeyWord();
            _Presenter.AddToLISPreview(selectedKeyWords);
            // Unchecking after the add lets the next add start from an empty selection.
            _Presenter.UncheckAllKeyWord();

        }


        private void UncheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            _Presenter.SetAllSelectKeyWords(false);
        }

        private void CheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            _Presenter.SetAllSelectKeyWords(true);
        }
        #endregion



    }
}
