/*
 * Lets the user edit an information formula in a text box, add function templates through
 * presenter commands, and add keyword or statistic text picked from popup menus. Every text change
 * and the OK button run the text through the InformationExFormula passed in, showing any error as
 * a style and tooltip. OK closes the dialog only for text that evaluates without error, or with
 * the one error code that is tolerated. The page and presenter share the caret position and
 * selected text: the page writes them on focus loss and selection change, the presenter's insert
 * commands read them, and the presenter calls back into the page to move the caret. After ',' or
 * '(' is typed into a valid formula, the presenter builds a signature hint from the function name
 * to the left of the caret and its parameter count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Plot.Layers.InformationExPlot;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using SELRODEX.MicroMvvm;
using RelayCommand = SELRODEX.MicroMvvm.RelayCommand;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <summary>
    /// Interaction logic for EditExpressionPage.xaml
    /// </summary>
    public partial class EditExpressionPage
    {
        /// <summary>
        /// Presenter and DataContext in one; it holds the same InformationExFormula given to the
        /// constructor, so syntax checks here write into that object.
        /// </summary>
        readonly EditExpressionPagePresenter _Presenter;
        /// <summary>
        /// Receives the text box tooltip each time the signature hint is closed; it is reassigned
        /// on every close.
        /// </summary>
        private ToolTip _ToolTip;
        public SelectionState CurrentState { get; set; }
        /// <summary>
        /// Menus are kept so their ResultValueCalculated handler can be detached when a new menu
        /// replaces them or the window closes.
        /// </summary>
        private InformationKeywordsMenu _MenuKeyword;
        private InformationStatisticsMenu _MenuStatistic;


        public EditExpressionPage(InformationExFormula infoExFormula, ISheetItemHost host)
        {
            InitializeComponent();

            // Passing this page as owner lets the presenter move the caret after it inserts a
            // function template.
            _Presenter = new EditExpressionPagePresenter(this, infoExFormula);
            DataContext = _Presenter;

            // The selection state is built from the host and later handed to the keyword and
            // statistic menus, which read Host.WorklistEntry from it.
            CurrentState = new SelectionState(host);
        }

        /// <summary>
        /// Focus is taken before the caret index is set so editing resumes at that spot. The
        /// presenter calls this after an insertion, with a position just after the template's
        /// opening bracket.
        /// </summary>
        public void MoveCaretPosition(int position)
        {
            tbExpression.Focus();
            tbExpression.CaretIndex = position;
        }

        #region Keyword and Statistic

        /// <summary>
        /// Detaches the previous menu's handler before building a new one, so an older menu can no
        /// longer insert text. The new menu gets the shared selection state, whether the host
        /// worklist entry has children, and the result category, and opens below the parent
        /// element.
        /// </summary>
        private void GetKeywords(object parent, InformationResultCategory ivType)
        {
            if (_MenuKeyword != null)
            {
                _MenuKeyword.ResultValueCalculated -= KeywordResultValueCalculated;
                _MenuKeyword = null;
            }
            _MenuKeyword = new InformationKeywordsMenu(CurrentState, true,
                                           CurrentState.Host.WorklistEntry.Children.Count > 0, ivType);
            _MenuKeyword.ResultValueCalculated += KeywordResultValueCalculated;

            _MenuKeyword.Display(parent as FrameworkElement, PlacementMode.Bottom);
        }

        /// <summary>
        /// Same detach-and-replace sequence as GetKeywords, applied to the statistic menu.
        /// </summary>
        private void GetStatistics(object parent, InformationResultCategory ivType)
        {
            if (_MenuStatistic != null)
            {
                _MenuStatistic.ResultValueCalculated -= StatisticResultValueCalculated;
                _MenuStatistic = null;
            }
            _MenuStatistic = new InformationStatisticsMenu(CurrentState, true,
                                                           CurrentState.Host.WorklistEntry.Children.Count > 0,
                                                           ivType);
            _MenuStatistic.ResultValueCalculated += StatisticResultValueCalculated;
            _MenuStatistic.Display(parent as FrameworkElement, PlacementMode.Bottom);
        }

        /// <summary>
        /// Keyword and statistic results both go through the same insertion logic.
        /// </summary>
        private void KeywordResultValueCalculated(string sValue)
        {
             GiveResultValueFunction(sValue);

        }

        private void StatisticResultValueCalculated(string sValue)
        {
            GiveResultValueFunction(sValue);

        }

        /// <summary>
        /// Inserts text chosen in a menu at the caret, or over the current selection, and then
        /// selects the inserted text. Null or empty values are ignored.
        /// </summary>
        private void GiveResultValueFunction(string value)
        {
            if (String.IsNullOrEmpty(value)) return;

            // A leading '=' is dropped when the box already holds text, so the formula keeps a
            // single '='. Example: inserting "=X" into "=A+" inserts just "X".
            if (!String.IsNullOrEmpty(tbExpression.Text) && value.StartsWith("="))
            {
                value = value.Substring(1);
            }
            if (string.IsNullOrEmpty(tbExpression.SelectedText))
            {
                // no selection, add function directly to current cursor position
                int currentPosition = tbExpression.SelectionStart;
                tbExpression.Text = tbExpression.Text.Insert(currentPosition, value);
                // Selecting the inserted text lets the user see it and overwrite it straight away.
                tbExpression.Select(currentPosition, value.Length);
            }
            else
            {
                // otherwise, replace selection by text
                int start = tbExpression.SelectionStart;
                string removedText = tbExpression.SelectedText;
                // A selection that starts at 0 over a formula beginning with '=' keeps the '=' and
                // replaces only the rest. Example: "=ABC" fully selected and value "X" give start
                // 1 and removed text "ABC", so the text becomes "=X" with "X" selected.
                if (start == 0 && tbExpression.Text.StartsWith("="))
                {
                    start = 1;
                    removedText = tbExpression.SelectedText.Substring(1);
                }
                // Builds the whole new string first and assigns it once, which raises a single
                // text change and so a single validation.
                string text = tbExpression.Text.Remove(start, removedText.Length).Insert(start, value);
                tbExpression.Text =  text;
                tbExpression.Select(start, value.Length);
            }
        }

        private void AddKeywordDesClick(object sender, RoutedEventArgs e)
        {
            GetKeywords(tbExpression, InformationResultCategory.Description);
            e.Handled = true;
        }

        private void AddKeywordValueClick(object sender, RoutedEventArgs e)
        {
            GetKeywords(tbExpression, InformationResultCategory.Value);
            e.Handled = true;
        }

        private void AddStatisticDesClick(object sender, RoutedEventArgs e)
        {
            GetStatistics(tbExpression, InformationResultCategory.Description);
            e.Handled = true;
        }

        private void AddStatisticValueClick(object sender, RoutedEventArgs e)
        {
            GetStatistics(tbExpression, InformationResultCategory.Value);
            e.Handled = true;
        }
        #endregion
        /// <summary>
        /// Shows an interpreter error by switching to the shared error style and a tooltip built
        /// from the error's messages. Null clears both local values, so the box falls back to its
        /// default style and tooltip.
        /// </summary>
        public void DisplayError(InterpreterError error)
        {
            if (error != null)
            {
                tbExpression.Style = FormulaEditor.ErrorStyle;
                tbExpression.ToolTip = error.Messages.ToolTip();
            }
            else
            {
                tbExpression.ClearValue(FrameworkElement.StyleProperty);
                tbExpression.ClearValue(FrameworkElement.ToolTipProperty);
            }
        }

        /// <summary>
        /// Saves the caret so that presenter insertions, which run after focus has left the text
        /// box, know where to insert.
        /// </summary>
        private void TbExpression_OnLostFocus(object sender, RoutedEventArgs e)
        {
            _Presenter.CursorStartPosition = tbExpression.SelectionStart;
        }

        /// <summary>
        /// Validates once more. The dialog result is set only when the text is accepted; otherwise
        /// the window stays open and shows the error.
        /// </summary>
        private void BtOK_OnClick(object sender, RoutedEventArgs e)
        {
            InterpreterError result = ValidateInput();
            if (result == null)
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Runs the syntax check and treats an error whose first message has code 16136 as no
        /// error. It then displays the outcome and returns null when the text is accepted.
        /// </summary>
        private InterpreterError ValidateInput()
        {
            InterpreterError result = CheckSyntax();
            if (result != null && result.Messages.First() != null && (result.Messages.First()).ErrorCode == 16136)
            {
                result = null;
            }
            DisplayError(result);
            return result;
        }

        /// <summary>
        /// Writes the text into the shared formula processor, prepares it and evaluates it. Any
        /// result that is not an InterpreterError counts as success and yields null. Because the
        /// processor is the one passed to the page, its Text holds the edited formula afterwards.
        /// </summary>
        private InterpreterError CheckSyntax()
        {
            _Presenter.FormulaProcessor.Text = tbExpression.Text;
            _Presenter.FormulaProcessor.Prepare();
            return _Presenter.FormulaProcessor.Evaluate() as InterpreterError;
        }

        private void BtCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Revalidates on every change. The signature hint is handled only when the text is valid
        /// and the first change added text. Added text of exactly "," or "(" records the caret and
        /// shows the presenter's hint; any other added text, including a multi-character paste,
        /// closes and removes the tooltip. Changes that only delete text skip this hint step.
        /// </summary>
        private void TbExpression_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = tbExpression.Text;
            if (e.Changes.Count > 0)
            {
                var result = ValidateInput();
                if (result == null)
                {
                    var textChange = e.Changes.First();
                    if (textChange.AddedLength > 0)
                    {
                        int len = textChange.AddedLength;
                        // The added characters are read back from the current text at the change
                        // offset, so a change of one character yields just that character.
                        string append = text.Substring(textChange.Offset, len);

                        if (append == "," || append == "(")
                        {
                            // FindIntellisenseText uses this recorded caret to locate the function
                            // around it.
                            _Presenter.CursorStartPosition = tbExpression.SelectionStart;
                            // When the text is valid, ValidateInput has just cleared the box's
                            // local tooltip, so a fresh ToolTip may be needed here.
                            if (tbExpression.ToolTip == null)
                            {
                                tbExpression.ToolTip = new ToolTip();
                            }
                            // The result is null or empty when no signature is known for the
                            // function name and parameter count found.
                            string intellisenseText = _Presenter.FindIntellisenseText(tbExpression.Text);
                            if (!string.IsNullOrEmpty(intellisenseText))
                            {
                                var tooltip = (ToolTip)tbExpression.ToolTip;
                                tooltip.Content = intellisenseText;

                                tooltip.IsOpen = true;
                            }
                            else
                            {
                                // With no hint to show, the popup is closed and the property
                                // cleared, so an empty tooltip does not appear on hover.
                                _ToolTip = (ToolTip)tbExpression.ToolTip;
                                if (_ToolTip != null)
                                {
                                    _ToolTip.StaysOpen = false;
                                    _ToolTip.IsOpen = false;
                                    tbExpression.ClearValue(FrameworkElement.ToolTipProperty);
                                }
                            }
                        }
                        else
                        {
                            _ToolTip = (ToolTip)tbExpression.ToolTip;
                            if (_ToolTip != null)
                            {
                                _ToolTip.StaysOpen = false;
                                _ToolTip.IsOpen = false;
                                tbExpression.ClearValue(FrameworkElement.ToolTipProperty);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches both menus' handlers while the window closes, so a menu result arriving later
        /// cannot write into this window.
        /// </summary>
        private void EditExpressionPage_OnClosing(object sender, CancelEventArgs e)
        {
            if (_MenuKeyword != null)
            {
                _MenuKeyword.ResultValueCalculated -= KeywordResultValueCalculated;
                _MenuKeyword = null;
            }
            if (_MenuStatistic != null)
            {
                _MenuStatistic.ResultValueCalculated -= StatisticResultValueCalculated;
                _MenuStatistic = null;
            }
        }

        /// <summary>
        /// Passes the selection to the presenter. InsertFunctionToExpression removes that many
        /// characters at the saved cursor before it inserts a template.
        /// </summary>
        private void tbExpression_SelectionChanged(object sender, RoutedEventArgs e)
        {
            var textBox = e.Source as TextBox;
            var selectedContent = textBox.SelectedText;
            _Presenter.SelectedTextContent = selectedContent;
        }
    }

    /// <summary>
    /// Backs the page. It holds the expression text and the caret and selection captured by the
    /// page, exposes one lazily created command for each function template, and builds signature
    /// hints from two lookup tables.
    /// </summary>
    internal class EditExpressionPagePresenter : ObservableObject
    {
        /// <summary>
        /// Templates are inserted exactly as written. The empty slots between ", " are left for the
        /// user to fill in.
        /// </summary>
        const string Maxfunction = "MAX(, , )";
        const string Minfunction = "MIN(, , )";
        const string Pctfunction = "PCT()";
        const string Logfunction = "LOG()";
        /// <summary>
        /// The power operator is inserted with spaces around it and no brackets.
        /// </summary>
        const string Powfunction = " ^ ";
        const string Findfunction = "FIND(, )";
        const string LenFunction = "LEN()";
        const string ColorFunction = "COLORTEXT(, )";
        const string IfFunction = "IF(, , )";
        const string LeftBracketFunction = "(";
        const string RightBracketFunction = ")";
        const string StringCompareFunction = "COMPARESTRING(, )";
        const string GreaterThanFunction = "GREATERTHAN(, )";
        const string LessThanFunction = "LESSTHAN(, )";

        private string _ExpressionText;
        private string _IntellisenseText;
        private SelectionState _CurrentState;
        private string _SelectedTextContent;
        private EditExpressionPage _Owner;
        /// <summary>
        /// Keys are a function name followed by a parameter count, such as "MAX3"; values are the
        /// signature shown as the hint.
        /// </summary>
        private Dictionary<string, string> _FunctionToRemarkMap;
        /// <summary>
        /// Lists the allowed parameter counts for each function name in ascending order. Only the
        /// first and last entries are read, as the minimum and maximum.
        /// </summary>
        private Dictionary<string, List<int>> _FunctionToParameterCountMap;
        /// <summary>
        /// The same object the page validates against. Its Text seeds ExpressionText in the
        /// constructor.
        /// </summary>
        private InformationExFormula _FormulaProcessor;

        /// <summary>
        /// Set by the page on every selection change. InsertFunctionToExpression uses only its
        /// length.
        /// </summary>
        public string SelectedTextContent
        {
            get { return _SelectedTextContent; }
            set { _SelectedTextContent = value; }
        }

        public InformationExFormula FormulaProcessor
        {
            get { return _FormulaProcessor; }
            set { _FormulaProcessor = value; }
        }

        public SelectionState CurrentState
        {
            get { return _CurrentState; }
            set { _CurrentState = value; }
        }

        public string ExpressionText
        {
            get { return _ExpressionText; }
            set
            {
                // Raises PropertyChanged only when StringEx.EqualOrdinal reports a difference, so
                // assigning the same text again sends no notification.
                if (!StringEx.EqualOrdinal(_ExpressionText, value, true))
                {
                    _ExpressionText = value;
                    RaisePropertyChanged("ExpressionText");
                }
            }
        }

        /// <summary>
        /// Starts at -1 until the page reports a caret. InsertFunctionToExpression turns a negative
        /// value into the position after a leading '=', or 0 when there is none.
        /// </summary>
        public int CursorStartPosition
        {
            get;
            set;
        }

        #region  Functions in selected sheet items

        RelayCommand _MaxCommand;
        public RelayCommand MaxCommand
        {
            // Created on first access and then cached, so bindings always get the same command
            // instance; every command below follows this pattern.
            get { return _MaxCommand ?? (_MaxCommand = new RelayCommand(OnAddMaxFunction)); }
        }

        public void OnAddMaxFunction()
        {
            InsertFunctionToExpression(Maxfunction);
        }

        /// <summary>
        /// Works on ExpressionText rather than on the text box directly. Empty text becomes "="
        /// with the cursor after it, and the cursor is then clamped into the text. Example: "=A+"
        /// with cursor 3 and the MAX template gives "=A+MAX(, , )", and the caret moves to 3 + 4 =
        /// 7, just after "MAX(".
        /// </summary>
        private void InsertFunctionToExpression(string functionValueText)
        {
            if (String.IsNullOrEmpty(ExpressionText))
            {
                ExpressionText = "=";
                CursorStartPosition = 1;
            }

            if (CursorStartPosition < 0)
            {
                CursorStartPosition = ExpressionText.StartsWith("=") ? 1 : 0;
            }
            if (CursorStartPosition > ExpressionText.Length)
            {
                CursorStartPosition = ExpressionText.Length;
            }

            var textContent = ExpressionText;
            if (!string.IsNullOrEmpty(SelectedTextContent))
            {
                // Removes as many characters as the page reported as selected, starting at the
                // saved cursor, so the template replaces the selection.
                textContent = ExpressionText.Remove(CursorStartPosition, SelectedTextContent.Length);
            }
            var newText = textContent.Insert(CursorStartPosition, functionValueText);
            ExpressionText = newText;
            var position = GetFunctionTextLength(functionValueText);
            if (_Owner != null)
            {
                // Without an owner, as with the one-argument constructor, the text changes but no
                // caret is moved.
                _Owner.MoveCaretPosition(CursorStartPosition + position);
            }
        }

        /// <summary>
        /// Returns the caret offset into a template, which is the length of its name plus the
        /// opening bracket, so the caret lands on the first argument slot. For example,
        /// "COLORTEXT(" is 10 and "IF(" is 3. The power operator, the bare brackets and any
        /// unlisted text give 0, which leaves the caret at the insertion point.
        /// </summary>
        private int GetFunctionTextLength(string functionValueText)
        {
            int length = 0;
            switch (functionValueText)
            {
                case Maxfunction:
                case Pctfunction:
                case Minfunction:
                case Logfunction:
                case LenFunction:
                    {
                        length = 4;
                        break;
                    }
                case Powfunction:
                    {
                        length = 0;
                        break;
                    }
                case Findfunction:
                    {
                        length = 5;
                        break;
                    }
                case ColorFunction:
                    {
                        length = 10;
                        break;
                    }
                case IfFunction:
                    {
                        length = 3;
                        break;
                    }
                case StringCompareFunction:
                    {
                        length = 14;
                        break;
                    }
                case GreaterThanFunction:
                    {
                        length = 12;
                        break;
                    }
                case LessThanFunction:
                    {
                        length = 9;
                        break;
                    }
                default:
                    {
                        length = 0;
                        break;
                    }
            }

            return length;
        }

        RelayCommand _MinCommand;
        public RelayCommand MinCommand
        {
            get { return _MinCommand ?? (_MinCommand = new RelayCommand(OnAddMinFunction)); }
        }

        public void OnAddMinFunction()
        {
            InsertFunctionToExpression(Minfunction);
        }

        RelayCommand _PctCommand;
        public RelayCommand PctCommand
        {
            get { return _PctCommand ?? (_PctCommand = new RelayCommand(OnAddPctFunction)); }
        }

        public void OnAddPctFunction()
        {
            InsertFunctionToExpression(Pctfunction);
        }

        RelayCommand _LogCommand;
        public RelayCommand LogCommand
        {
            get
            {
                return _LogCommand ?? (_LogCommand = new RelayCommand(OnAddLogFunction));
            }
        }

        public void OnAddLogFunction()
        {
            InsertFunctionToExpression(Logfunction);
        }

        RelayCommand _PowCommand;
        public RelayCommand PowCommand
        {
            get { return _PowCommand ?? (_PowCommand = new RelayCommand(OnAddPowFunction)); }
        }

        public void OnAddPowFunction()
        {
            InsertFunctionToExpression(Powfunction);
        }
        RelayCommand _FindCommand;
        public RelayCommand FindCommand
        {
            get { return _FindCommand ?? (_FindCommand = new RelayCommand(OnAddFindFunction)); }
        }

        public void OnAddFindFunction()
        {
            InsertFunctionToExpression(Findfunction);
        }

        RelayCommand _LenCommand;

        public RelayCommand LengthCommand
        {
            get { return _LenCommand ?? (_LenCommand = new RelayCommand(OnAddLenFunction)); }
        }

        public void OnAddLenFunction()
        {
            InsertFunctionToExpression(LenFunction);
        }

        RelayCommand _ColorCommand;

        public RelayCommand ColorCommand
        {
            get { return _ColorCommand ?? (_ColorCommand = new RelayCommand(OnAddColorFunction)); }
        }

        public void OnAddColorFunction()
        {
            InsertFunctionToExpression(ColorFunction);
        }

        RelayCommand _IfCommand;

        public RelayCommand IfCommand
        {
            get { return _IfCommand ?? (_IfCommand = new RelayCommand(OnAddIfFunction)); }
        }

        public void OnAddIfFunction()
        {
            InsertFunctionToExpression(IfFunction);
        }

        RelayCommand _LeftBracketCommand;

        public RelayCommand LeftBracketCommand
        {
            get { return _LeftBracketCommand ?? (_LeftBracketCommand = new RelayCommand(OnAddLeftBracketFunction)); }
        }

        public void OnAddLeftBracketFunction()
        {
            InsertFunctionToExpression(LeftBracketFunction);
        }

        RelayCommand _RightBracketCommand;
        public RelayCommand RightBracketCommand
        {
            get { return _RightBracketCommand ?? (_RightBracketCommand = new RelayCommand(OnAddRightBracketFunction)); }
        }

        public void OnAddRightBracketFunction()
        {
            InsertFunctionToExpression(RightBracketFunction);
        }

        #endregion Functions in selected sheet items
   
        public string IntellisenseText {
            get { return _IntellisenseText; }
            set { _IntellisenseText = value; }
        }
        /// <summary>
        /// Builds a presenter with no owner page, so its insertions never move a caret.
        /// </summary>
        public EditExpressionPagePresenter(InformationExFormula formulaProcessor)
            : this(null, formulaProcessor)
        {
        }

        /// <summary>
        /// ExpressionText is seeded only when a processor is given. The cursor starts at -1 so that
        /// the first insertion works it out from the text. Both lookup tables are built here before
        /// any hint can be requested.
        /// </summary>
        public EditExpressionPagePresenter(EditExpressionPage owner, InformationExFormula formulaProcessor)
        {
            _Owner = owner;
            _FormulaProcessor = formulaProcessor;
            if (formulaProcessor != null)
            {
                ExpressionText = formulaProcessor.Text;
            }
            CursorStartPosition = -1;
            BuildFunctionToRemarkMap();
            BuildFunctionParameterCountMap();
        }

        private void BuildFunctionParameterCountMap()
        {
            _FunctionToParameterCountMap = new Dictionary<string, List<int>>();
            // The MAX and MIN entries allow three or four arguments, which matches the two remark
            // keys each has.
            _FunctionToParameterCountMap.Add("MAX", new List<int> { 3, 4 });
            _FunctionToParameterCountMap.Add("MIN", new List<int> { 3, 4 });
            _FunctionToParameterCountMap.Add("PCT", new List<int> { 1 });
            _FunctionToParameterCountMap.Add("Log", new List<int> { 1 });
            _FunctionToParameterCountMap.Add("^", new List<int> { 2 });
            _FunctionToParameterCountMap.Add("FIND", new List<int> { 2 });
            _FunctionToParameterCountMap.Add("LEN", new List<int> { 1 });
            _FunctionToParameterCountMap.Add("COLORTEXT", new List<int> { 2 });
            _FunctionToParameterCountMap.Add("IF", new List<int> { 3 });
            _FunctionToParameterCountMap.Add("COMPARESTRING", new List<int> { 2 });
            _FunctionToParameterCountMap.Add("GREATERTHAN", new List<int> { 2 });
            _FunctionToParameterCountMap.Add("LESSTHAN", new List<int> { 2 });
        }

        private void BuildFunctionToRemarkMap()
        {
            _FunctionToRemarkMap = new Dictionary<string, string>();
            // Every key's count must be a value the parameter table can produce for that name;
            // otherwise the lookup in FindIntellisenseText finds nothing.
            _FunctionToRemarkMap.Add("MAX3", "=MAX(gate, parameter, scale)");
            _FunctionToRemarkMap.Add("MAX4", "=MAX(gate, parameter, scale, dataset index)");
            _FunctionToRemarkMap.Add("MIN3", "=MIN(gate, parameter, scale)");
            _FunctionToRemarkMap.Add("MIN4", "=MIN(gate, parameter, scale, dataset index)");
            _FunctionToRemarkMap.Add("PCT1", "=PCT(percentage value)");
            _FunctionToRemarkMap.Add("Log1", "=Log(value)");
            _FunctionToRemarkMap.Add("^2", "= ^ ");
            _FunctionToRemarkMap.Add("FIND2", "=FIND(text, text)");
            _FunctionToRemarkMap.Add("LEN1", "=LEN(text)");
            _FunctionToRemarkMap.Add("COLORTEXT2", "=COLORTEXT(text, color)");
            _FunctionToRemarkMap.Add("IF3", "=IF(expression, text, text)");
            _FunctionToRemarkMap.Add("COMPARESTRING2", "=COMPARESTRING(text, text)");
            _FunctionToRemarkMap.Add("GREATERTHAN2", "=GREATERTHAN(number, number)");
            _FunctionToRemarkMap.Add("LESSTHAN2", "=LESSTHAN(number, number)");
        }

        /// <summary>
        /// Builds the signature hint for the function enclosing CursorStartPosition. The parameter
        /// count and the index of the name's last character come from
        /// FormulaFunctionUtilities.GetFunctionParameterCount. Empty input returns an empty string.
        /// </summary>
        public string FindIntellisenseText(string sFormulaText)
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(sFormulaText))
            {
                return result;
            }

            int indexOf;
            int index = 0;
            int count = FormulaFunctionUtilities.GetFunctionParameterCount(sFormulaText, CursorStartPosition,
                                                                           out indexOf);
            // Walks left from indexOf to just after the nearest '(', ',', space or '=', or to 0 if
            // none is found. The characters up to and including indexOf form the function name.
            // Example: "=MAX(" with indexOf 3 stops at '=' at index 0, which gives start 1 and the
            // name "MAX".
            for (int i = indexOf; i >= 0; i--)
            {
                char currentChar = sFormulaText[i];
                if (currentChar == '(' || currentChar == ',' || currentChar == ' ' || currentChar == '=')
                {
                    index = i + 1;
                    break;
                }
            }
            result = sFormulaText.Substring(index, indexOf - index + 1);
            result = result.Trim();
            // The clamped count is appended to form the remark key. For example, MAX with 2
            // parameters is clamped to 3, giving the key "MAX3" and the hint "=MAX(gate,
            // parameter, scale)". An unknown name gives -1, so the key becomes something like
            // "FOO-1".
            int currentParameterCount = GetValidParameterCount(result, count);
            result += currentParameterCount.ToString();
            // TryGetValue sets result to null when the key is missing, so callers get null rather
            // than an empty string in that case.
            _FunctionToRemarkMap.TryGetValue(result, out result);
            return result;
        }

        /// <summary>
        /// Clamps the counted parameters into the allowed range. For example, MAX with 5 becomes 4,
        /// and MAX with 3 stays 3. Returns -1 for names that are not in the table.
        /// </summary>
        private int GetValidParameterCount(string functionName, int currentParameterCount)
        {
            int validCount = -1;
            if (_FunctionToParameterCountMap.ContainsKey(functionName))
            {
                List<int> parameters = _FunctionToParameterCountMap[functionName];
                if (currentParameterCount < parameters.First())
                {
                    validCount = parameters.First();
                }
                else if (currentParameterCount > parameters.Last())
                {
                    validCount = parameters.Last();
                }
                else
                {
                    validCount = currentParameterCount;
                }
            }

            return validCount;
        }

        #region Commands

        RelayCommand _StringCompareCommand;
        public RelayCommand StringCompareCommand
        {
            get
            {
                // Same lazy creation and caching as the other commands, written with an explicit
                // null check.
                if (_StringCompareCommand == null)
                {
                    _StringCompareCommand = new RelayCommand(OnStringCompareCommand);
                }

                return _StringCompareCommand;
            }
        }

        public void OnStringCompareCommand()
        {
            InsertFunctionToExpression(StringCompareFunction);
        }

        RelayCommand _GreaterThanCommand;
        public RelayCommand GreaterThanCommand
        {
            get
            {
                if (_GreaterThanCommand == null)
                {
                    _GreaterThanCommand = new RelayCommand(OnGreaterThanCommand);
                }

                return _GreaterThanCommand;
            }
        }

        public void OnGreaterThanCommand()
        {
            InsertFunctionToExpression(GreaterThanFunction);
        }

        RelayCommand _LessThanCommand;
        public RelayCommand LessThanCommand
        {
            get
            {
                if( _LessThanCommand == null)
                {
                    _LessThanCommand = new RelayCommand(OnLessThanCommand);
                }

                return _LessThanCommand;
            }
        }

        public void OnLessThanCommand()
        {
            InsertFunctionToExpression(LessThanFunction);
        }
        #endregion Commands
    }
}
