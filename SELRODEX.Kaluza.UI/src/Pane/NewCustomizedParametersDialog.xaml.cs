/*
 * Runs a dialog that creates a customized parameter from a typed formula, or edits one when a
 * parameter is passed in. The constructor fills a parameter combo from the current data set's
 * columns and a function combo, each with a prompt entry at index 0. Choosing an entry, or
 * clicking an operator button, splices text into the formula box at the caret. On confirm,
 * OnCreateParameter validates the fields and interprets the formula against the current data set's
 * compute analysis. It then picks the target data sets from ApplyRange, checks names, references
 * and the parameter limit, and hands the new parameter to the presenter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Pane;

using SELRODEX.Kaluza.UI.Properties;

using DevComponents.WpfRibbon;
using System.ComponentModel;


namespace SELRODEX.Kaluza.UI.Pane
{
    public partial class NewCustomizedParametersDialog : AdvWindow, INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Maps each operator character to a precedence level, higher binding tighter, with the '#'
        /// entry ranked below all others; IsOperator only tests membership in its keys.
        /// </summary>
        private static readonly Dictionary<char, int> _OperaPriorities = new Dictionary<char, int>
        {
            {'#',-1},
            {'+',0},
            {'-',0},
            {'*',1},
            {'/',1}
        };

        public NewCustomizedParametersDialog(ParameterPresenter presenter, IList<DataSet> dataSets, int currentDataSetIndex, CustomizedParameter param)
        {
            // The data sets and current index are stored before the parameter list is loaded from
            // them.
            _DataSets = dataSets;
            _CurrentDataSetIndex = currentDataSetIndex;
            
            InitializeComponent();

            LoadParametersFromDataSet(dataSets[currentDataSetIndex]);
            base.DataContext = this;
            base.WindowStyle = WindowStyle.None;

            _Presenter = presenter;
            // A non-null param means edit mode: its values fill the fields, the dialog is
            // relabelled, and the name field is locked.
            if (param != null)
            {
                _CustomizedParameter = param;
                this.Title = Properties.Resources.Parameter_View_Edit_Customized_Param;
                ConfirmBtn.Text = Properties.Resources.Parameter_View_Edit_Customized_Param_OK_Btn;
                _ParameterName.IsEnabled = false;
            }
            else
            {
                this.Title = Properties.Resources.Parameter_View_Add_Customized_Param;
                ConfirmBtn.Text = Properties.Resources.Parameter_View_Add_Customized_Param_OK_Btn;
                _ParameterName.IsEnabled = true;
            }

            InitializeControls();
        }
        #endregion

        #region Private Method(s) 
        private void InitializeControls()
        {
            if (_CustomizedParameter != null)
            {
                _ParameterName.Text = _CustomizedParameter.Name;
                _CustomizedFormular.Text = _CustomizedParameter.PlainFormula;
                _Description.Text = _CustomizedParameter.Description;
            }

            // The apply-range choice is shown only when there is more than one data set to apply
            // to.
            if (_DataSets.Count > 1)
            {
                ApplyToTxt.Visibility = Visibility.Visible;
                ApplyRangePanel.Visibility = Visibility.Visible; 
            }
            else
            {
                ApplyToTxt.Visibility = Visibility.Collapsed;
                ApplyRangePanel.Visibility = Visibility.Collapsed; 
            }
        }

        private void LoadParametersFromDataSet(DataSet dataSet)
        {
            // Offers only enabled, non-characteristic columns whose signal measurement is known.
            List<DataColumn> parameterlist = (from p in dataSet.Columns.AvailableParameters where p.IsEnabled && p.ColumnType != DataColumnType.Characteristic && p.SignalMeasurement != SignalMeasurement.Unknown select p).ToList();

            // The localized prompt sits at index 0 with a null column, and the selection handler
            // treats index 0 as no choice.
            _ParameterComboBoxDict.Add(Properties.Resources.NewCustomizedParameter_Info_Parameter_List, null); 
            foreach (DataColumn item in parameterlist)
            {
                _ParameterComboBoxDict.Add(item.Name, item);
            }
            _ParameterCombox.ItemsSource = _ParameterComboBoxDict;
            _ParameterCombox.SelectedIndex = 0;

            _FunctionCombox.ItemsSource = _Functions;
            _FunctionCombox.SelectedIndex = 0; 

            // An empty property name tells bindings that every property on this object may have
            // changed.
            OnPropertyChanged(string.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
       
        private bool IsOperator(char charactor)
        {
            return _OperaPriorities.ContainsKey(charactor);
        }

        /// <summary>
        /// Checks the name, formula and description in that order, shows one error for the first
        /// empty field and returns false; all three fields are required.
        /// </summary>
        private bool CheckFiledsValidation()
        {
            if (_ParameterName.Text == null || _ParameterName.Text.Length <= 0)
            {
                ShowErrorMessageBox(ModelMessages.CommonStringErrorMessage(Properties.Resources.NewCustomizedParameter_Error_Empty_Name));
                return false;
            }
            if (_CustomizedFormular.Text == null || _CustomizedFormular.Text.Length <= 0)
            {
                ShowErrorMessageBox(ModelMessages.CommonStringErrorMessage(Properties.Resources.NewCustomizedParameter_Error_Empty_Formular));
                return false;
            }
            if (_Description.Text == null || _Description.Text.Length <= 0)
            {
                ShowErrorMessageBox(ModelMessages.CommonStringErrorMessage(Properties.Resources.NewCustomizedParameter_Error_Empty_Description));
                return false;
            }
            return true;
        }

        private void ShowErrorMessageBox(ModelMessage message)
        {
            IList<KaluzaMessage> errors = new List<KaluzaMessage>();
            errors.Add(message);
            ThemedMessageBox.Show(base.Owner, errors);
        }

        private void OnCreateParameter(object sender, RoutedEventArgs e)
        {
            // Check if all the fields are valid.
            bool valid = CheckFiledsValidation();
            if (!valid)
            {
                return;
            }

            // Check whether the formula can be compute.
            List<string> names = _ParameterComboBoxDict.Keys.ToList<string>();

            IComputeEngineAnalysis analysis = KaluzaComputeEngine.Current.Analyses[_DataSets[_CurrentDataSetIndex].EngineID.Value];
            // The formula gets an '=' prefix and is prepared and evaluated against the compute
            // analysis of the current data set, looked up by its EngineID.
            var evalExp = new ParameterFormulaInterpreter("=" + _CustomizedFormular.Text, new ParameterFormulaContext(new ParameterOperator(analysis.DataSet, 0, 1)), new DummyEngine(), names);
            evalExp.Prepare();
            evalExp.Evaluate();

            DataSet currentDataSet = _DataSets[_CurrentDataSetIndex];

            IList<DataSet> dataSetList = null;

            // ApplyRange "1" targets every data set; any other value targets only the current one.
            if ("1".Equals(_ApplyRange, StringComparison.OrdinalIgnoreCase))
            {
                dataSetList = _DataSets;
            }
            else
            {
                dataSetList = new List<DataSet>();
                dataSetList.Add(currentDataSet);
            }

            // Checks run in this order: duplicate name, then referenced columns missing from other
            // targets, then the parameter count limit.
            int canAddParam = CanAddParameter(dataSetList, _ParameterName.Text, evalExp.GetReferencedParameters());
            if (canAddParam == -1)
            {
                ShowErrorMessageBox(ModelMessages.ColumnAlreadyExistsInDataSet(_ParameterName.Text));
                
                return;
            }
            if (canAddParam == -2)
            {
                ShowErrorMessageBox(ModelMessages.ColumnInvalidInAppliedDataSets());
                
                return;
            }
            bool canLoad = CheckIfParameterCanBeLoaded(_ParameterName.Text, dataSetList);
            if (!canLoad)
            {
                ShowErrorMessageBox(ModelMessages.UnableToLoadParamDueToCountLimitation(_ParameterName.Text));
                
            }

            CustomizedParameter param = new CustomizedParameter(_ParameterName.Text, _Description.Text, _CustomizedFormular.Text, evalExp.GetReferencedParameters());
            // The presenter receives the target data sets and the new parameter, and setting
            // DialogResult to true closes the dialog.
            _Presenter.AddCustomizedParameter(dataSetList, param);

            this.DialogResult = true;
        }

        private void AddCustomizedParameterToProtocol(Protocol protocol, ParameterFormulaInterpreter interpreter)
        {
            // Stores the parameter under the typed name in the protocol, replacing any entry
            // already under that name.
            CustomizedParameter parameter = new CustomizedParameter(_ParameterName.Text, _Description.Text, _CustomizedFormular.Text, interpreter.GetReferencedParameters());
            if (protocol.CustomizedParameters.ContainsKey(_ParameterName.Text))
            {
                protocol.CustomizedParameters[_ParameterName.Text] = parameter;
            }
            else
            {
                protocol.CustomizedParameters.Add(_ParameterName.Text, parameter);
            }
        }

        private void AddCustomizedParameterToProtocol(IList<DataSet> dataSets, List<string> referencedParameters)
        {
            // For each data set, first removes the column of the parameter being edited if
            // present, then adds or replaces the entry for the typed name in the owning protocol.
            foreach (DataSet dataSet in dataSets)
            {
                Protocol protocol = dataSet.Owner.Protocol;

                if (_CustomizedParameter != null && dataSet.Columns.ContainsName(_CustomizedParameter.Name))
                {
                    dataSet.Columns.Remove(_CustomizedParameter.Name);
                }

                var parameter = new CustomizedParameter(_ParameterName.Text, _Description.Text, _CustomizedFormular.Text, referencedParameters);
                if (protocol.CustomizedParameters.ContainsKey(_ParameterName.Text))
                {
                    protocol.CustomizedParameters[_ParameterName.Text] = parameter;
                }
                else
                {
                    protocol.CustomizedParameters.Add(_ParameterName.Text, parameter);
                }
            }
        }

        /// <summary>
        /// Checks whether the parameter can be added to the data sets.
        /// 0 - The parameter can be added.
        /// -1 - The name already exists in a data set (not in edit mode).
        /// -2 - A referenced parameter is missing in one of the other data sets.
        /// </summary>
        private int CanAddParameter(IList<DataSet> dataSetList, string name, List<string> referencedParameters)
        {
           
            // In edit mode an existing column with the name is not an error. The current data set
            // skips the reference check because the formula was just evaluated there; every other
            // target must contain each referenced column.
            bool isEditMode = _CustomizedParameter != null;
            foreach (DataSet dataSet in dataSetList)
            {
                if (!isEditMode && dataSet.Columns.ContainsName(name))
                {
                    return -1;
                }
                if (dataSet != _DataSets[_CurrentDataSetIndex])
                {
                    foreach (string parameter in referencedParameters)
                    {
                        if (!dataSet.Columns.ContainsName(parameter))
                        {
                            return -2;
                        }
                    }
                }
            }
            return 0;
        }

        private bool CheckReferedParameterValidation(IList<DataSet> dataSetList, IList<string> referedParamList)
        {
            // Returns false at the first data set missing any referenced column; empty lists give
            // true.
            foreach (DataSet dataSet in dataSetList)
            {
                foreach (string referedParam in referedParamList)
                {
                    if (!dataSet.Columns.ContainsName(referedParam))
                    {
                        return false;

                    }
                }
            }
            return true;
        }

        private bool CheckIfParameterCanBeLoaded(string parameterName, IList<DataSet> dataSetList)
        {
            
            foreach (DataSet dataSet in dataSetList)
            {
                // Excludes a column with the same name, so an edited parameter does not count
                // against itself; any target at or above Constants.MaximumParameterCount fails.
                int number = dataSet.Columns.AvailableParameters.Where(x => x.IsEnabled && !x.Name.Equals(parameterName)).Count(); //The number include all the loaded parameters and UnloadedParameters
                if (number >= Constants.MaximumParameterCount)
                {
                    return false;
                }
            }

            return true;
        }

        #endregion

        #region Event Handlers

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void OnOpearatorBtnClick(object sender, RoutedEventArgs e)
        {
            Button sourceBtn = sender as Button;
            // The inserted text comes from the clicked button's Tag.
            string insertText = sourceBtn.Tag.ToString();
            _AddCustomizedFormular(insertText);
        }

        private void OnParameterSelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_ParameterCombox.SelectedIndex == 0) // The title is always at index 0, no need to insert string
            {
                return;
            }

            // Wraps the selected value in a Parameter('...') reference.
            string insertText = "Parameter('" + _ParameterCombox.SelectedValue + "')";
            _AddCustomizedFormular(insertText);
            _ParameterCombox.SelectedIndex = 0; //Must reset to 0, because combox would not fire the SelChanged eventn

        }

        private void OnFunctionSelChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_FunctionCombox.SelectedIndex == 0) // The title is always at index 0, no need to insert string
            {
                return;
            }

            // Appends a two-argument template to the function name, for example Max( , ).
            string insertText = (_FunctionCombox.SelectedValue as string) + "( , )";
            _AddCustomizedFormular(insertText);
            _FunctionCombox.SelectedIndex = 0; //Must reset to 0, because combox would not fire the SelChanged eventn

        }

        private void _AddCustomizedFormular(string insertText)
        {
            // Inserts at the caret, then removes the old selection, which now follows the inserted
            // text. Example: in "a+b" with "b" selected (start 2, length 1), inserting "Max( , )"
            // gives "a+Max( , )b". Removing 1 character at 10 leaves "a+Max( , )", with the caret
            // at 10.
            int length = _CustomizedFormular.SelectionLength;
            int position = _CustomizedFormular.SelectionStart;
            _CustomizedFormular.Text = _CustomizedFormular.Text.Insert(position, insertText);
            if (length > 0)
            {
                _CustomizedFormular.Text = _CustomizedFormular.Text.Remove(position + insertText.Length, length);
            }
            _CustomizedFormular.Focus();
            _CustomizedFormular.SelectionStart = position + insertText.Length;
        }
        #endregion

        #region Properties
        public string ApplyRange
        {
            get
            {
                return this._ApplyRange;
            }
            set
            {
                // Null is ignored, so the last non-null choice stays; the default "0" targets only
                // the current data set.
                if (value != null)
                {
                    this._ApplyRange = value;
                }
            }
        }
        private string _ApplyRange = "0";
        

        #endregion

        private Dictionary<string, DataColumn> _ParameterComboBoxDict = new Dictionary<string, DataColumn>();

        /// <summary>
        /// Index 0 is the localized prompt, which the function selection handler ignores.
        /// </summary>
        List<string> _Functions = new List<string>
        {
            Properties.Resources.NewCustomizedParameter_Insert_Functions,
            "Max",
            "Min"
        };

        IList<DataSet> _DataSets;
        int _CurrentDataSetIndex;
       
        ParameterPresenter _Presenter;
        CustomizedParameter _CustomizedParameter;

    }
}
