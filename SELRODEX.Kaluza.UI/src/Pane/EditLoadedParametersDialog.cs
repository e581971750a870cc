/*
 * Lets the user choose which of a data set's available parameters are loaded. It keeps one
 * ObservableParameter per column in Parameters and binds the window to itself. Every handler
 * changes IsLoaded flags, then calls UpdateOkButton and raises a change for all properties, so the
 * count text and the OK state follow. Checkbox changes also keep dependencies consistent: a
 * customized parameter stays loaded only together with the parameters it references. Search, Load
 * all and the per-measurement Unload buttons act on groups of rows, and OK closes the dialog with
 * a true result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;




namespace SELRODEX.Kaluza.UI.Pane
{
    public partial class EditLoadedParametersDialog : DevComponents.WpfRibbon.AdvWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Kept so the dependency handlers can read each column's type and referenced names; it is
        /// set at the end of the constructor, before any handler can run.
        /// </summary>
        DataSet _DataSet;

        public EditLoadedParametersDialog(DataSet dataSet)
        {
            // Parameters is filled before InitializeComponent, so the bindings created by the
            // markup find the full list.
            this.LoadParametersFromDataSet(dataSet);
            InitializeComponent();
            this.DataContext = this;
            // Needs OKButton, which exists only after InitializeComponent.
            this.UpdateOkButton();
            // Set after InitializeComponent, so it takes precedence over any style given in the
            // markup.
            this.WindowStyle = WindowStyle.None;
            this._DataSet = dataSet;
        }
        
        void LoadParametersFromDataSet(DataSet dataSet)
        {
            // Clearing first means a reload replaces the list rather than appending duplicate
            // rows.
            this.Parameters.Clear();
            
            foreach (var param in dataSet.Columns.AvailableParameters)
            {
                this.Parameters.Add(new ObservableParameter(param));
            }
            
            // An empty property name tells WPF bindings that every property may have changed.
            this.OnPropertyChanged(string.Empty);
        }

        public static string Instructions
        {
            get
            {
                // Inserts MaximumParameterCount into the localized instruction text; it is static
                // because it reads no instance state.
                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.EditLoadedParameters_Instructions, Constants.MaximumParameterCount);
            }
        }

        public string CurrentCount
        {
            get
            {
                // With no parameters the label is left blank instead of reading zero of zero.
                if (this.Parameters.Count == 0)
                {
                    return "";
                }

                int currentLoaded = this.CurrentLoaded;
                int available = this.Parameters.Count;
                // For example, 3 loaded of 10 available fills the format's two slots with 3 and
                // 10.
                return string.Format(CultureInfo.CurrentCulture, Properties.Resources.EditLoadedParameters_NumberLoadedFormat, currentLoaded, available);
            }
        }
        
        int CurrentLoaded
        {
            get
            {
                // Recounted on every read, so it always reflects the current flags and there is no
                // cached count to keep in step.
                return (from C in this.Parameters
                        where C.IsLoaded
                        select C).Count();
            }
        }

        /// <summary>
        /// Observable so the grid updates on Clear and Add; the collection reference itself never
        /// changes.
        /// </summary>
        ObservableCollection<ObservableParameter> _Parameters = new ObservableCollection<ObservableParameter>();
        public ObservableCollection<ObservableParameter> Parameters
        {
            get { return this._Parameters; }
        }

        string _SearchParameterText;
        public string SearchParameterText
        {
            get { return _SearchParameterText; }
            // Only stores the text; nothing is searched until btSearchParameter_Click runs.
            set
            {
                _SearchParameterText = value;
                this.OnPropertyChanged("SearchParameterText");
            }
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

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdateOkButton();

            if (sender!= null)
            {
                CheckBox ckSender = sender as CheckBox;
                // The checkbox sits inside a row template, so walking up to its ContentPresenter
                // and asking the grid's ItemContainerGenerator recovers the ObservableParameter
                // behind that row.
                var presenter = Kaluza.UI.Common.VisualTreeUtilities.FindVisualParent<ContentPresenter>(ckSender);
                var selParam = ParametersGrid.ItemContainerGenerator.ItemFromContainer(presenter) as ObservableParameter;
                // IsLoaded already holds the new state. Unchecking a standard parameter unloads
                // the customized ones built on it, and checking a customized one loads its inputs.
                if (!selParam.IsLoaded && selParam.ParameterType == DataColumnType.Standard)
                {
                    this.UnLoadRelatedCustomizedParams(selParam.Name);
                }
                else if (selParam.IsLoaded && selParam.ParameterType == DataColumnType.Customized)
                {
                    this.LoadRelatedNormalParams(selParam.Name);
                }
            }

            // The OK state is checked again once the related parameters have changed, so it follows
            // the final count.
            UpdateOkButton();
            this.OnPropertyChanged(string.Empty);
        }

        private void UnLoadRelatedCustomizedParams(string paramName)
        {
            // Only customized columns can reference other parameters, so only they are scanned.
            List<DataColumn> customizedParams = this._DataSet.Columns.AvailableParameters.Where(c => c.ColumnType == DataColumnType.Customized).ToList();
            
            if (customizedParams != null && customizedParams.Count > 0)
            {
                foreach(var param in customizedParams)
                {
                    List<string> referencedParams = param.ReferencedParams;
                    
                    // A customized column is unloaded when its ReferencedParams contains the exact
                    // name, compared case-sensitively with Equals.
                    if (referencedParams.FirstIndex(c => c.Equals(paramName)) != -1)
                    {
                        // Parameters was built from the same AvailableParameters, so each column
                        // name has a matching row.
                        ObservableParameter unloadedParam = this._Parameters.First(c => c.Name.Equals(param.Name));
                        unloadedParam.IsLoaded = false;
                    }
                }
            }
        }

        private void LoadRelatedNormalParams(string paramName)
        {
            // Finds the column for the checked customized parameter in order to read which
            // parameters it references.
            DataColumn customizedParam = this._DataSet.Columns.AvailableParameters.First(c => c.Name.Equals(paramName));

            if (customizedParam != null)
            {
                foreach(var param in customizedParam.ReferencedParams)
                {
                    // Every referenced name is expected to be a row in Parameters; loading it can
                    // push the count past the maximum, which the caller's UpdateOkButton then
                    // reflects.
                    ObservableParameter toLoadedParam = this._Parameters.First(c => c.Name.Equals(param));
                    toLoadedParam.IsLoaded = true;
                }
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a row's label toggles the same flag as its checkbox, found the same way
            // through the row's ContentPresenter.
            TextBlock tbSender = sender as TextBlock;
            var presenter = Kaluza.UI.Common.VisualTreeUtilities.FindVisualParent<ContentPresenter>(tbSender);
            var oParam = ParametersGrid.ItemContainerGenerator.ItemFromContainer(presenter) as ObservableParameter;
            oParam.IsLoaded = !oParam.IsLoaded;
            UpdateOkButton();
            OnPropertyChanged(string.Empty);
        }

        void UpdateOkButton()
        {
            // The limit is inclusive: with a maximum of 20, 20 loaded keeps OK enabled and 21
            // disables it.
            if (this.CurrentLoaded <= Constants.MaximumParameterCount)
                this.OKButton.IsEnabled = true;
            else
                this.OKButton.IsEnabled = false;
        }

        /// <summary>
        /// The Unload handlers and LoadAll call UpdateOkButton, so the OK state follows the new
        /// count.
        /// </summary>
        private void UnloadArea_Click(object sender, RoutedEventArgs e)
        {
            // Only rows measured as Area are cleared; rows of other measurements keep their state.
            foreach (var param in from C in Parameters
                                  where C.SignalMeasurement == SignalMeasurement.Area
                                  select C)
                param.IsLoaded = false;
            UpdateOkButton();
            OnPropertyChanged(string.Empty);
        }

        private void UnloadHeight_Click(object sender, RoutedEventArgs e)
        {
            foreach (var param in from C in Parameters
                                  where C.SignalMeasurement == SignalMeasurement.Height
                                  select C)
                param.IsLoaded = false;
            UpdateOkButton();
            OnPropertyChanged(string.Empty);
        }

        private void UnloadWidth_Click(object sender, RoutedEventArgs e)
        {
            foreach (var param in from C in Parameters
                                  where C.SignalMeasurement == SignalMeasurement.Width
                                  select C)
                param.IsLoaded = false;
            UpdateOkButton();
            OnPropertyChanged(string.Empty);
        }

        private void UnloadUnknown_Click(object sender, RoutedEventArgs e)
        {
            // Unknown is a measurement value of its own, so these rows are unloaded separately
            // from Area, Height and Width.
            foreach (var param in from C in Parameters
                                  where C.SignalMeasurement == SignalMeasurement.Unknown
                                  select C)
                param.IsLoaded = false;
            UpdateOkButton();
            OnPropertyChanged(string.Empty);
        }

        private void LoadAll_Click(object sender, RoutedEventArgs e)
        {
            // Loads every row regardless of the maximum; OK is disabled afterwards if the total
            // exceeds it.
            foreach (var param in Parameters)
                param.IsLoaded = true;
            UpdateOkButton();
            OnPropertyChanged(string.Empty);
        }

        private void btSearchParameter_Click(object sender, RoutedEventArgs e)
        {
            // An empty or null search does nothing, not even a refresh.
            if (string.IsNullOrEmpty(this._SearchParameterText))
                return;

            // Matching ignores case because both the search text and the names are lowercased;
            // commas separate several terms.
            string[] searchTexts = this._SearchParameterText.ToLower().Split(new char[]{','});
            foreach (string txtParam in searchTexts)
            {
                // Spaces around each term are removed, so "peak, area" searches for "peak" and
                // "area".
                string sPureName = txtParam.TrimEnd().TrimStart();
                // A term matches any name that contains it, so "area" loads every parameter with
                // area in its name; searching only loads and never unloads.
                foreach (var param in from p in Parameters where p.Name.ToLower().Contains(sPureName) select p)
                    param.IsLoaded = true;
            }

            UpdateOkButton();
            this.OnPropertyChanged(string.Empty);
        }
    }
}
