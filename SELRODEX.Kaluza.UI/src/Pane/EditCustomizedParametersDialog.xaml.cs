/*
 * Dialog that lists the protocol's customized parameters for the current data set. It marks each
 * parameter valid or invalid depending on whether the data set has a customized column of that
 * name, and lets the user add, edit or delete parameters. New and Edit open
 * NewCustomizedParametersDialog modally and reload the list when it returns true. Delete asks for
 * confirmation and then passes the selected parameters to the presenter before reloading. Each
 * reload clears and refills the one Parameters collection bound to ParameterList, and
 * UpdateBtnStatus keeps the Edit and Delete buttons in step with the selection count.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using SELRODEX.Kaluza.Model;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// Interaction logic for EditCustomizedParametersDialog.xaml
    /// </summary>
    public partial class EditCustomizedParametersDialog : DevComponents.WpfRibbon.AdvWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// This instance is never replaced, only cleared and refilled, so the ItemsSource assigned
        /// in the constructor stays valid after each reload.
        /// </summary>
        private ObservableCollection<CustomizedParameter> _Parameters = new ObservableCollection<CustomizedParameter>();
        private IList<DataSet> _DataSets;
        private int _CurrentDataSetIndex;
        private ParameterPresenter _Presenter;
        private Protocol _Protocol;

        public EditCustomizedParametersDialog(ParameterPresenter presenter, IList<DataSet> dataSets, int currentDataSetIndex, Protocol protocol)
        {
            _Presenter = presenter;
            _DataSets = dataSets;
            _Protocol = protocol;
            _CurrentDataSetIndex = currentDataSetIndex;
            // The load runs before InitializeComponent and touches only the collection, not the
            // list control; currentDataSetIndex must be a valid index into dataSets.
            LoadParametersFromDataSet(dataSets[currentDataSetIndex]);

            InitializeComponent();
            this.DataContext = this;

            ParameterList.ItemsSource = _Parameters;
            // Selects the first row when there are any parameters, otherwise leaves nothing
            // selected.
            ParameterList.SelectedIndex = _Parameters.Count > 0 ? 0 : -1;
            ParameterList.Focus();
            this.WindowStyle = WindowStyle.None;
            // init button status
            UpdateBtnStatus();
        }

        private void UpdateBtnStatus()
        {
            // Several selected rows enable only Delete, one row enables Edit and Delete, and no
            // selection disables both.
            if (ParameterList.SelectedItems.Count > 1)
            {
                _EditBtn.IsEnabled = false;
                _DeleteBtn.IsEnabled = true;
            }
            else if (ParameterList.SelectedIndex != -1)
            {
                _EditBtn.IsEnabled = true;
                _DeleteBtn.IsEnabled = true;
            }
            else
            {
                _EditBtn.IsEnabled = false;
                _DeleteBtn.IsEnabled = false;
            }
        }

        private void LoadParametersFromDataSet(DataSet dataSet)
        {
            Parameters.Clear();
            // Parameters are read from the protocol reached through dataSet.Owner, and Status is
            // written onto those shared objects. For example, a parameter whose name matches an
            // ordinary, non-customized column stays invalid.
            foreach(CustomizedParameter p in dataSet.Owner.Protocol.CustomizedParameters.Values)
            {
                p.Status = String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Customized_Parameter_Invalid_Status);
                int index = dataSet.Columns.IndexOfName(p.Name);
                if (index != -1 && dataSet.Columns[index].ColumnType == DataColumnType.Customized)
                {
                    p.Status = String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Customized_Parameter_Valid_Status);
                }
                Parameters.Add(p);
            }
            // An empty property name tells bindings that every property of the dialog may have
            // changed.
            OnPropertyChanged(string.Empty);
        }
        
        public ObservableCollection<CustomizedParameter> Parameters
        {
            get { return _Parameters; }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #region Button Events

        void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        void OnNewParameter(object sender, RoutedEventArgs e)
        {
            // Passing null as the parameter opens the dialog for creating a new parameter; with a
            // parameter, as in OnEditParameter, it edits that one.
            bool? result = new NewCustomizedParametersDialog(_Presenter, _DataSets, _CurrentDataSetIndex, null)
            { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();
            if (result.HasValue && result.Value == true)
            {
                LoadParametersFromDataSet(_DataSets[_CurrentDataSetIndex]);
                updateColumnsWidth(ParameterList.Columns);
                // After the reload, selects the last row of the refilled list.
                ParameterList.SelectedIndex = _Parameters.Count - 1;
            }

        }

        void OnEditParameter(object sender, RoutedEventArgs e)
        {
            if (ParameterList.SelectedItems.Count == 0)
            {
                return;
            }
            // Editing applies to a single parameter, so a multi-row selection only shows a
            // one-button notice and returns.
            if (ParameterList.SelectedItems.Count > 1)
            {
                List<string> buttons = new List<string>();
                buttons.Add(String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Parameter_Edit_OK));
                ConfirmMessageBox(Properties.Resources.Parameter_Edit_Title, Properties.Resources.Parameter_Edit_Details, buttons);
                return;
            }
            else
            {
                CustomizedParameter parameter = ParameterList.SelectedItem as CustomizedParameter;
                // The row index is saved before any reload so that the same position can be
                // selected again after the collection is refilled.
                int index = ParameterList.SelectedIndex;

                if (parameter != null)
                {
                    bool? result = new NewCustomizedParametersDialog(_Presenter, _DataSets, _CurrentDataSetIndex, parameter)
                    { Owner = System.Windows.Application.Current.MainWindow }.ShowDialog();

                    if (result.HasValue && result.Value == true)
                    {
                        LoadParametersFromDataSet(_DataSets[_CurrentDataSetIndex]);
                    }
                }
                // This runs whether or not the edit dialog returned true.
                updateColumnsWidth(ParameterList.Columns);
                ParameterList.SelectedIndex = index;
                UpdateBtnStatus();
            }
        }

        #region cutsomized_parameters_deleteCP
        private int ConfirmMessageBox(String title, String details, List<String> buttons)
        {  
            // Returns the position of the chosen button within buttons; OnDeleteParameter treats
            // 0, its first, continue button, as consent.
            return ThemedMessageBox.Show(Application.Current.MainWindow
                                    , false
                                    , null
                                    , String.Format(System.Globalization.CultureInfo.CurrentCulture, details)
                                    , String.Format(System.Globalization.CultureInfo.CurrentCulture, title)
                                    , buttons
                                    , MessageBoxImage.Warning
                                    , 1);
        }
        #endregion
        
        void OnDeleteParameter(object sender, RoutedEventArgs e)
        {
            if (ParameterList.SelectedItems.Count == 0)
            {
                return;
            }
            #region cp
            if (ConfirmMessageBox(Properties.Resources.Parameter_DeleteWarningTitle
                    , Properties.Resources.Parameter_DeleteWarningDetails
                    , new List<string>() { String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Parameter_DeleteContinue),
                                           String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Parameter_DeleteCancel) }) != 0)
            {
                // Any answer other than the first button, including the cancel button, aborts the
                // delete.
                return;
            }
            #endregion
            System.Collections.IList items = ParameterList.SelectedItems;
            if (items != null)
            {
                // The selection is copied into a separate list before the presenter call, because
                // the reload that follows clears the collection that SelectedItems is drawn from.
                var customizedParams = new List<CustomizedParameter>();
                foreach (CustomizedParameter p in items)
                {
                    customizedParams.Add(p);
                }
                _Presenter.DeleteCustomizedParameter(_DataSets[_CurrentDataSetIndex], customizedParams);
                LoadParametersFromDataSet(_DataSets[_CurrentDataSetIndex]);
                updateColumnsWidth(ParameterList.Columns);
            }
            
        }


        /// <summary>
        /// Each column is switched to Auto before SizeToCells, so the second assignment is always a
        /// real change and the column re-measures to its refreshed content.
        /// </summary>
        private void updateColumnsWidth(ObservableCollection<DataGridColumn> columns)
        {
            foreach (DataGridColumn col in columns)
            {
                col.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                col.Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
            }
            ParameterList.Focus();
        }
        #endregion

        /// <summary>
        /// Selection changes, including those caused by reloads, keep the button states current.
        /// </summary>
        private void OnParameterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateBtnStatus();
        }

    }
}
