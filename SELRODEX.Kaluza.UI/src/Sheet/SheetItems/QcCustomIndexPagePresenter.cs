using System;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.MicroMvvm;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Holds the editable list of custom QC indices taken from the first worklist entry's protocol.
    /// Add and delete go through model actions so the protocol stays in step with the list.
    /// </summary>
    internal class QcCustomIndexPagePresenter : ObservableObject
    {
        private const string Logfunction = "LOG()";
        private const string Powfunction = " ^ ";
        private const string IfFunction = "IF(, , )";

        const string LeftBracketFunction = "(";
        const string RightBracketFunction = ")";
        /// <summary>
        /// Upper limit on how many custom indices a protocol may hold; the append command is
        /// disabled once it is reached.
        /// </summary>
        const int MaxCustomIndexCount = 6;

        /// <summary>
        /// -1 means no caret position is known yet; insertion then falls back to the end of the
        /// expression.
        /// </summary>
        private int _cursorStartPosition = -1; // cursor position in Expression textbox
        private SelectionState _currentState;
        private string _intellisenseText;
        private string _expressionText;

        private Dictionary<string, string> _functionToRemarkMap;
        private Dictionary<string, List<int>> _functionToParameterCountMap;
        private RelayCommand _rightBracketCommand;
        private RelayCommand _leftBracketCommand;
        private RelayCommand _ifCommand;
        private RelayCommand _powCommand;       
        private RelayCommand _logCommand;

        public QcCustomIndexPagePresenter(SelectionState currentState)
        {
            _currentState = currentState;
            // Without worklist entries the list starts empty, and the other members that index
            // Worklist[0] will throw.
            AnalysisModel model = _currentState.Host.Model;
            if (model.Worklist.Count > 0)
                _customQCIndexList = new ObservableCollection<CustomQCIndex>(model.Worklist[0].Protocol.CustomQCList);
            else
                _customQCIndexList = new ObservableCollection<CustomQCIndex>();
        }

        /// <summary>
        /// Returns null both for a valid expression and when the host is not a linked plot sheet,
        /// so null does not always mean the syntax was checked.
        /// </summary>
        public InterpreterError CheckSyntax(string expression)
        {
            PlotSheetPresenter plot = _currentState.Host as PlotSheetPresenter;
            if (plot == null || !plot.IsMVPLinked) return null;

            WorklistEntry worklistEntry = _currentState.Host.Model.Worklist[0];

            QCSheetItemContext qcContext = new QCSheetItemContext(worklistEntry.Protocol, true);
            
            StatisticsInterpreterEngine engine = new StatisticsInterpreterEngine();
            // "all" is replaced by the one-based position of the selected child entry so the
            // formula can be evaluated against one real entry. For example, selected index 2 gives
            // "3". Only the standalone word "all" is replaced, not one inside a longer name.
            int pos = worklistEntry.Children.SelectedEntryIndex + 1;
            expression = Regex.Replace(expression, @"\ball\b", pos.ToString());
            using (Interpreter interpreter = new Interpreter(expression, qcContext, engine))
            {
                interpreter.Prepare();
                InterpreterError error = interpreter.Evaluate() as InterpreterError;
                return error;
            }
        }

        /// <summary>
        /// Gets or sets the current state.
        /// </summary>
        /// <value>
        /// The current state.
        /// </value>
        public SelectionState CurrentState
        {
            get { return _currentState; }
            set { _currentState = value; }
        }
        
        /// <summary>
        /// Gets or sets the cursor start position.
        /// </summary>
        /// <value>
        /// The cursor start position.
        /// </value>
        public int CursorStartPosition
        {
            get
            {
                return this._cursorStartPosition;
            }
            set
            {
                this._cursorStartPosition = value;
            }
        }

        /// <summary>
        /// Gets or sets the intellisense text.
        /// </summary>
        /// <value>
        /// The intellisense text.
        /// </value>
        public string IntellisenseText
        {
            get
            {
                return _intellisenseText;
            }
            set
            {
                _intellisenseText = value;
            }
        }

        /// <summary>
        /// Gets or sets the expression text.
        /// </summary>
        /// <value>
        /// The expression text.
        /// </value>
        public string ExpressionText
        {
            get
            {
                return _expressionText;
            }
            set
            {
                _expressionText = value;
                RaisePropertyChanged("ExpressionText");
            }
        }

        /// <summary>
        /// Insert a string to the expression
        /// </summary>
        /// <param name="functionValueText"></param>
        private void InsertFunctionToExpression(string functionValueText)
        {
            if (SelectedColumn == null)
                return;

            // An empty expression is first seeded with "=" and the caret is moved past it, so
            // inserted functions always follow the leading "=".
            string defaultStartString = "=";
            if (String.IsNullOrEmpty(SelectedColumn.Expression))
            {
                SelectedColumn.Expression = defaultStartString;
                CursorStartPosition = defaultStartString.Length;
            }
            // A caret outside the current text, whether it is unset or the text has since become
            // shorter, is clamped to the end so that Insert cannot throw.
            if (CursorStartPosition < 0 || CursorStartPosition > SelectedColumn.Expression.Length)
            {               
                CursorStartPosition = SelectedColumn.Expression.Length;
            }
            string expr = SelectedColumn.Expression.Insert(CursorStartPosition, functionValueText);
            SelectedColumn.Expression = expr;

            // Advances the caret past the inserted text so repeated button presses append in
            // sequence. For example, caret 1 plus "LOG()" gives 6.
            CursorStartPosition += functionValueText.Length;
        }


        /// <summary>
        /// Gets the log command.
        /// </summary>
        /// <value>
        /// The log command.
        /// </value>
        public RelayCommand LogCommand
        {
            get
            {
                if (_logCommand == null)
                {
                    _logCommand = new RelayCommand(OnAddLogFunction, CanAddLogFunction);
                }

                return _logCommand;
            }
        }

        /// <summary>
        /// Determines whether the can add log function.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can add log function] the specified  can add log function; otherwise, <c>false</c>.
        /// </returns>
        private bool CanAddLogFunction()
        {
            return true;
        }

        /// <summary>
        /// Called when [add log function].
        /// </summary>
        public void OnAddLogFunction()
        {
            InsertFunctionToExpression(Logfunction);
        }

        /// <summary>
        /// Gets the pow command.
        /// </summary>
        /// <value>
        /// The pow command.
        /// </value>
        public RelayCommand PowCommand
        {
            get
            {
                if (_powCommand == null)
                {
                    _powCommand = new RelayCommand(OnAddPowFunction, CanAddPowFunction);
                }

                return _powCommand;
            }
        }

        /// <summary>
        /// Determines whether the can add pow function.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can add pow function] the specified  can add pow function; otherwise, <c>false</c>.
        /// </returns>
        private bool CanAddPowFunction()
        {
            return true;
        }

        /// <summary>
        /// Called when [add pow function].
        /// </summary>
        public void OnAddPowFunction()
        {
            InsertFunctionToExpression(Powfunction);
        }

        /// <summary>
        /// Gets the if command.
        /// </summary>
        /// <value>
        /// The if command.
        /// </value>
        public RelayCommand IfCommand
        {
            get
            {
                if (_ifCommand == null)
                {
                    _ifCommand = new RelayCommand(OnAddIfFunction, CanAddIfFunction);
                }

                return _ifCommand;
            }
        }

        /// <summary>
        /// Determines whether the can add if function.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can add if function] the specified  can add if function; otherwise, <c>false</c>.
        /// </returns>
        private bool CanAddIfFunction()
        {
            return true;
        }

        /// <summary>
        /// Called when [add if function].
        /// </summary>
        public void OnAddIfFunction()
        {
            InsertFunctionToExpression(IfFunction);
        }

        /// <summary>
        /// Gets the left bracket command.
        /// </summary>
        /// <value>
        /// The left bracket command.
        /// </value>
        public RelayCommand LeftBracketCommand
        {
            get
            {
                if (_leftBracketCommand == null)
                {
                    _leftBracketCommand = new RelayCommand(OnAddLeftBracketFunction,
                        CanAddLeftBracketFunction);
                }

                return _leftBracketCommand;
            }
        }

        /// <summary>
        /// Determines whether the can add left bracket function.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can add left bracket function] the specified  can add left bracket function; otherwise, <c>false</c>.
        /// </returns>
        private bool CanAddLeftBracketFunction()
        {
            return true;
        }

        /// <summary>
        /// Called when [add left bracket function].
        /// </summary>
        public void OnAddLeftBracketFunction()
        {
            InsertFunctionToExpression("(");
        }

        #region Right Bracket

        /// <summary>
        /// Gets the right bracket command.
        /// </summary>
        /// <value>
        /// The right bracket command.
        /// </value>
        public RelayCommand RightBracketCommand
        {
            get
            {
                if (_rightBracketCommand == null)
                {
                    _rightBracketCommand = new RelayCommand(OnAddRightBracketFunction,
                        CanAddRightBracketFunction);
                }

                return _rightBracketCommand;
            }
        }

        /// <summary>
        /// Determines whether the can add right bracket function.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance [can add right bracket function] the specified  can add right bracket function; otherwise, <c>false</c>.
        /// </returns>
        private bool CanAddRightBracketFunction()
        {
            return true;
        }

        /// <summary>
        /// Called when [add right bracket function].
        /// </summary>
        public void OnAddRightBracketFunction()
        {
            InsertFunctionToExpression(RightBracketFunction);
        }
        #endregion

        #region Columns

        private RelayCommand _appendColumnCmd;
        /// <summary>
        /// Gets the append column command.
        /// </summary>
        public RelayCommand AppendColumnCmd
        {
            get
            {
                if (_appendColumnCmd == null)
                    _appendColumnCmd = new RelayCommand(OnAppendColumn, CanAppendColumn);

                return _appendColumnCmd;
            }
        }

        private RelayCommand _deleteColumnCmd;
        /// <summary>
        /// Gets the delete column command.
        /// </summary>
        public RelayCommand DeleteColumnCmd
        {
            get
            {
                if (_deleteColumnCmd == null)
                    _deleteColumnCmd = new RelayCommand(OnDeleteColumn, CanDeleteColumn);

                return _deleteColumnCmd;
            }
        }

        public string MakeUniqueCustomIndexName(string name)
        {
            string newName = name;
            int index = 1;
            // Appends 1, 2, and so on until the name is free. For example, "Index" taken and
            // "Index1" taken gives "Index2". Names are compared exactly and are case-sensitive.
            while (CustomQCIndexList.ToList().FindIndex(ci => string.Equals(ci.Name, newName)) >= 0)
            {
                newName = name + index.ToString();
                index++;
            }
            return newName;
        }

        private bool CanAppendColumn()
        {
            return CustomQCIndexList.Count < MaxCustomIndexCount;
        }

        private void OnAppendColumn()
        {
            string name = MakeUniqueCustomIndexName(Properties.QCReportResources.QC_Custom_Index_DefaultCaption);

            CustomQCIndex qci = new CustomQCIndex(name, "") ;
            CustomQCIndexList.Add(qci);

            // Records the list change as an action on the model so the protocol receives the new
            // list.
            ExecuteAction(Properties.QCReportResources.Columns_ActionDesc_AppendColumn);

            // Selects the new index so it can be edited at once.
            SelectedColumnIndex = CustomQCIndexList.Count - 1;
        }

        private bool CanDeleteColumn()
        {
            bool isIndexInRange = SelectedColumnIndex >= 0 && SelectedColumnIndex < CustomQCIndexList.Count;
            bool hasSelectedColumn = SelectedColumn != null;
            if (isIndexInRange)
            {
                return hasSelectedColumn;
            }
            return false;
        }

        private void OnDeleteColumn()
        {
            // The flag is true when the user answers No, so true means the delete is cancelled.
            bool isDeleteCancelled = Common.ThemedMessageBox.Show(null, false, "", Properties.QCReportResources.QC_Custom_Index_Delete_Prompt,
                Properties.Resources.Confirm_Dialog_Title,
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.No;

            if (isDeleteCancelled)
                return;

            int selIndex = SelectedColumnIndex;
            // Captured before removal so that selection can move to the previous item when the
            // last one is deleted.
            bool isLast = (SelectedColumnIndex == CustomQCIndexList.Count - 1);
            CustomQCIndex item = CustomQCIndexList[SelectedColumnIndex];

            // Removes the stored QC values of the index from every dataset first. The keys are
            // collected first because removing them while enumerating the dictionary would throw.
            AnalysisModel model = _currentState.Host.Model;
            //
            // remove QCIndex from all dataset
            //
            foreach (DataSetRef dr in model.Worklist[0].Protocol.DataSetRefs)
            {
                List<QCIndex> qcKeys = new List<QCIndex>();
                foreach (QCIndex key in dr.DataSet.QCResult.QCValues.Keys)
                {
                    var cqi = key.IndexType.CustomQcIndex;
                    if (cqi != null && cqi.Id.Equals(item.Id))
                    {
                        qcKeys.Add(key);
                    }
                }

                foreach (QCIndex key in qcKeys)
                {
                    dr.DataSet.QCResult.QCValues.Remove(key);
                }
            }

            //
            // remove the sheet item which using the custom index defined in this column.
            //
            List<int> removeSheetItem = new List<int>();
            // Every QC plot item that evaluates this index is also deleted, in one action, so that
            // no plot refers to a removed index.
            foreach (SELRODEX.Kaluza.Model.Sheet sheet in model.Worklist[0].Protocol.Sheets)
            {
                if (sheet.IsQCPlotSheet)
                {
                    foreach (SheetItemNode node in sheet)
                    {
                        if (node.Item is QCSheetItem)
                        {
                            QCSheetItem qcItem = node.Item as QCSheetItem;
                            var index = qcItem.EvaluatedIndex;
                            if (index.IndexType != null && index.IndexType.CustomQcIndex != null
                                && index.IndexType.CustomQcIndex.Id.Equals(item.Id))
                            {
                                removeSheetItem.Add(node.ID);
                            }
                        }
                    }
                }
            }

            if (removeSheetItem.Count > 0)
                model.Execute(new DeleteSheetItemsAction(new WorklistModelSelection(model.Worklist[0]), removeSheetItem, true));

            // Removed only after the cleanup above, which still needs the Id of the item.
            CustomQCIndexList.RemoveAt(SelectedColumnIndex);
            ExecuteAction(Properties.QCReportResources.Columns_ActionDesc_AppendColumn);

            // For a list of one, the new index is -1, which leaves nothing selected.
            if (isLast)
                SelectedColumnIndex = selIndex - 1;
            else
                SelectedColumnIndex = selIndex;
        }

        private ObservableCollection<CustomQCIndex> _customQCIndexList;
        public ObservableCollection<CustomQCIndex> CustomQCIndexList
        {
            get
            {
                return _customQCIndexList;
            }
            set
            {
                _customQCIndexList = value;
                RaisePropertyChanged("CustomQCIndexList");
            }
        }

        private CustomQCIndex _selectedColumn;
        public CustomQCIndex SelectedColumn
        {
            get
            {
                return _selectedColumn;
            }
            set
            {
                if (_selectedColumn != value)
                {
                    _selectedColumn = value;
                    RaisePropertyChanged("SelectedColumn");
                    RaisePropertyChanged("HasSelectedColumn");
                }                
            }
        }

        public bool HasSelectedColumn
        {
            get
            {
                return SelectedColumn != null;
            }
        }

        private int _selectedColumnIndex;
        public int SelectedColumnIndex
        {
            get
            {
                return _selectedColumnIndex;
            }
            set
            {
                if (_selectedColumnIndex != value)
                {                    
                    _selectedColumnIndex = value;
                    RaisePropertyChanged("SelectedColumnIndex");                    
                }
            }
        }
        #endregion // Columns

        private void ExecuteAction(string actionDescription)
        {
            // Passes the whole current list; the action replaces the protocol's list with it.
            ModifyCustomQCIndexAction action = new ModifyCustomQCIndexAction(CurrentState.SheetItemSelection, CustomQCIndexList, actionDescription);
            CurrentState.Host.Model.Execute(action);
        }

        /// <summary>
        /// The argument is not used; every index in the protocol is scanned.
        /// </summary>
        public void UpdateCustomIndex(CustomQCIndex item)
        {
            AnalysisModel model = _currentState.Host.Model;
            if (model.Worklist.Count < 1) return;
            List<CustomQCIndex> changed = new List<CustomQCIndex>();
            foreach (CustomQCIndex cqi in model.Worklist[0].Protocol.CustomQCList)
            {
                // New indices have no plots or statistics yet, so their flags are only reset.
                if (cqi.IsNew)
                {
                    cqi.IsNew = false;
                    cqi.IsExpressionChanged = false;
                    cqi.IsNameChanged = false;
                }
                else if (cqi.IsExpressionChanged || cqi.IsNameChanged)
                {
                    changed.Add(cqi);
                }
            }

            if (changed.Count == 0)
                return;

            SheetItemSelection sel = new SheetItemSelection(CurrentState.Host.WorklistEntryIndex,
                CurrentState.Host.Sheet);

            // Plots are updated for every renamed or re-expressed index, but statistics are
            // recomputed only when some expression changed.
            model.Execute(new LeveyJennings.Actions.UpdateLJPlotCustomIndexAction(CurrentState.Host, changed));

            if (changed.FindIndex(cqi => cqi.IsExpressionChanged) >= 0)
                model.Execute(new LeveyJennings.Actions.ComputeLJSatatisticsDataAction(sel));

            // Flags are cleared after the actions run so the same changes are not applied again on
            // the next close.
            foreach (CustomQCIndex index in changed)
            {
                index.IsNameChanged = false;
                index.IsExpressionChanged = false;
            }
        }
    }
}
