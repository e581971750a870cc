/*
 * Keeps a combo box of the presenter's data sets in step with the presenter's current data set
 * index and passes user picks back to it. Setting AttributesPresenter moves the property and
 * collection subscriptions from the old presenter to the new one, rebinds the list, then shows the
 * current index. While the code itself sets the list or selection, _Refreshing is raised so
 * DataSetsSelectionChanged ignores those changes and only user picks reach SetSelectedChildIndex.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Lists the data sets of an attributes pane's entry by name and selects the one the pane
    /// shows; choosing another makes it the entry's selected child.
    /// </summary>
    public class DataSetSelectionBox : UserControl
    {
        private readonly ComboBox _DataSets = new ComboBox { DisplayMemberPath = "Name" };
        private AttributesPresenter _AttributesPresenter;
        private bool _Refreshing;

        public DataSetSelectionBox()
        {
            _DataSets.SelectionChanged += DataSetsSelectionChanged;
            Content = _DataSets;
        }

        /// <summary>
        /// The pane's presenter, whose data sets are listed.
        /// </summary>
        public AttributesPresenter AttributesPresenter
        {
            get { return _AttributesPresenter; }
            set
            {
                // Unhooking the old presenter first keeps its later events from moving this box
                // once it is replaced.
                if (_AttributesPresenter != null)
                {
                    _AttributesPresenter.PropertyChanged -= PresenterPropertyChanged;
                    var oldSets = _AttributesPresenter.GenericDataSets as INotifyCollectionChanged;
                    // The list is watched for changes only when GenericDataSets implements
                    // INotifyCollectionChanged; otherwise added or removed sets do not refresh the
                    // selection.
                    if (oldSets != null)
                        oldSets.CollectionChanged -= DataSetsCollectionChanged;
                }
                _AttributesPresenter = value;
                if (_AttributesPresenter != null)
                {
                    _AttributesPresenter.PropertyChanged += PresenterPropertyChanged;
                    var sets = _AttributesPresenter.GenericDataSets as INotifyCollectionChanged;
                    if (sets != null)
                        sets.CollectionChanged += DataSetsCollectionChanged;
                }
                // Rebinding ItemsSource can raise SelectionChanged, and the flag keeps that from
                // being taken as a user choice.
                _Refreshing = true;
                try
                {
                    _DataSets.ItemsSource = _AttributesPresenter == null ? null : _AttributesPresenter.GenericDataSets;
                }
                finally
                {
                    _Refreshing = false;
                }
                ShowCurrentDataSet();
            }
        }

        private void PresenterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name means every property may have changed, so it is
            // handled like a change of CurrentDataSetIndex.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "CurrentDataSetIndex")
                ShowCurrentDataSet();
        }

        private void DataSetsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ShowCurrentDataSet();
        }

        private void ShowCurrentDataSet()
        {
            _Refreshing = true;
            try
            {
                int index = _AttributesPresenter == null ? -1 : _AttributesPresenter.CurrentDataSetIndex;
                // An index at or past the end, such as 3 with three items, shows no selection
                // instead of one the list lacks.
                _DataSets.SelectedIndex = index < _DataSets.Items.Count ? index : -1;
            }
            finally
            {
                _Refreshing = false;
            }
        }

        /// <summary>
        /// A choice the model refuses is taken back.
        /// </summary>
        private void DataSetsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index means nothing is selected, so there is no set to pass on.
            if (_Refreshing || _AttributesPresenter == null || _DataSets.SelectedIndex < 0)
                return;
            // Picking the set already current makes no call to the presenter.
            if (_DataSets.SelectedIndex != _AttributesPresenter.CurrentDataSetIndex
                && !_AttributesPresenter.SetSelectedChildIndex(_DataSets.SelectedIndex))
                ShowCurrentDataSet();
        }
    }
}
