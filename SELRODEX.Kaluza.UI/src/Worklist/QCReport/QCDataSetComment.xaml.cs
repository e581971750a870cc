/*
 * Dialog for one data set's QC settings, driven by a QCDataSetCommentPresenter. Construction fills
 * the name label, the two radio buttons and the comment box from the presenter, and radio clicks
 * write the visibility flag straight to the presenter. Apply copies the comment back and refuses
 * to hide a data set whose comment is empty by showing a hint; otherwise it applies the settings
 * and closes.
 */
using System.Windows;
using System.Windows.Controls;
using DevComponents.WpfRibbon;
namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    /// <summary>
    /// 设置在LJ图中添加数据点与排除通知的相关信息 & 添加comments
    /// </summary>
    public partial class QCDataSetComment : AdvWindow
    {
        QCDataSetCommentPresenter _Presenter;

        public QCDataSetComment(QCDataSetCommentPresenter present)
        {
            InitializeComponent();
            _Presenter = present;
            // Update reads the controls created by InitializeComponent, so it must come after it.
            Update();
        }

        private void Update()
        {
            _HintMessage.Visibility = Visibility.Hidden;
            _DataNameLabel.Content = _Presenter.DataSetName;
            _DataNameLabel.ToolTip = _Presenter.DataSetToolTip;
            if (_Presenter.IsShowInLJPlot)
            {
                _ShowInLJRadioButton.IsChecked = true;
                _HideInLJRadioButton.IsChecked = false;
            }
            else
            {
                _ShowInLJRadioButton.IsChecked = false;
                _HideInLJRadioButton.IsChecked = true;
            }
            _CommemtTextBox.Text = _Presenter.Comment;
        }

        private void _ShowInLJRadioButton_Click(object sender, RoutedEventArgs e)
        {
            _Presenter.IsShowInLJPlot = true;
        }

        private void _HideInLJRadioButton_Click(object sender, RoutedEventArgs e)
        {
            _Presenter.IsShowInLJPlot = false;
        }

        private void _ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // The comment is copied before the check because CanHideDataSet tests the presenter's
            // copy, not the text box.
            _Presenter.Comment = _CommemtTextBox.Text;
            if (!_Presenter.IsShowInLJPlot)
            {
                bool res = _Presenter.CanHideDataSet();
                if (!res)
                {
                    // The window stays open and nothing is applied; the presenter still holds the
                    // copied comment and the hide choice.
                    _HintMessage.Visibility = Visibility.Visible;
                    return;
                }
            }
            else
            {
                _HintMessage.Visibility = Visibility.Hidden;
            }
            _Presenter.ApplyToDataSet();
            this.Close();
        }

    }
}
