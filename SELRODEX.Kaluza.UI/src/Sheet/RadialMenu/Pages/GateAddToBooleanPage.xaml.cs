/*
 * Builds a radial page that combines gates into boolean gates. Update rebuilds checkbox panels
 * from the first selected worklist entry's protocol. Selected plain gates without constraints go
 * to the common panels, and gates of selected constraints go to the vertical or quadrant panels.
 * Existing boolean gates on the same data set go into the view model's list. Each operand gate
 * gets two checkboxes: one in an "add" panel feeding _selectedAddingGateList and one in a "create"
 * panel feeding _selectedCreatingGateList. The add button ANDs the chosen gates onto each chosen
 * boolean gate's expression, and the create button builds a new boolean gate from them. Both
 * buttons execute model actions and report problems in a red status label.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for GateAddToBooleanPage.xaml
    /// </summary>
    public partial class GateAddToBooleanPage : UserControl, IRadialPage
    {
        #region Local Variables

        /// <summary>
        /// Last state passed to Update; the button handlers return early while it is null.
        /// </summary>
        SelectionState _currentState;
        /// <summary>
        /// Bound as the DataContext; its BooleanGateList holds the boolean gates offered for
        /// extension.
        /// </summary>
        BooleanGateVM _booleanGateVm;

        /// <summary>
        /// Names of gates checked in the add panels, kept in step by AddingGatesChanged. New
        /// checkboxes start checked, so this list is filled as the panels are built.
        /// </summary>
        private List<string> _selectedAddingGateList;
        /// <summary>
        /// Same as the add list, but for the create panels, kept in step by CreatingGatesChanged.
        /// </summary>
        private List<string> _selectedCreatingGateList;
        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public GateAddToBooleanPage()
        {
            InitializeComponent();

            Init();
        }

        #region Initialization

        /// <summary>
        /// Initialize the component.
        /// </summary>
        private void Init()
        {
            _booleanGateVm = new BooleanGateVM();
            // Set before any panels are built, so the XAML bindings resolve against this view
            // model.
            this.DataContext = _booleanGateVm;
            _selectedAddingGateList = new List<string>();
            _selectedCreatingGateList = new List<string>();

            ClearPanelChildren();
            ShowStatusBar(false);
        }
        #endregion
        #endregion

        #region IRadialPage UserControl Methods

        /// <summary>
        /// Update the page based on the sheet selection state.
        /// </summary>
        /// <param name="state">The state</param>
        public void Update(SelectionState state)
        {
            _currentState = state;

            // && binds tighter than ||, so this returns when the state is null or when there are
            // neither gates nor gate constraints. In either case the previous panels stay as they
            // were.
            if (_currentState == null ||
                _currentState.Gates.Count < 1 && _currentState.GateConstraints.Count < 1)
            {
                return;
            }
            if (ApplicationState.CurrentState.IsAcquisition)
            {
                return;
            }

            // Panels are cleared before the name lists. Each new checkbox then re-adds its name
            // when it is created checked, so the lists match exactly what is shown.
            ClearPanelChildren();
            ShowStatusBar(false);
            ShowAllControls(true);
            ClearSelectedGateData();

            List<BooleanGateItem> booleanGateDataList = new List<BooleanGateItem>();
            // -1 means no selected plain gate has fixed the data set yet.
            int dataIndex = -1;
            try
            {
                // Gates without an Expression are the candidate operands; gates with one are
                // listed as boolean gates in the second loop.
                foreach (Gate gate in _currentState.Host.Model.Worklist.SelectedEntries.First().Protocol.Gates.AllGates)
                {
                    if (gate.Expression == null)
                    {
                        if (gate.IsSelected)
                        {
                            // Constrained gates are not added here but still take part in the data
                            // set check below.
                            if (!gate.Constraints.Any())
                            {
                                AddGateItemToPanel(gate, spCommonGates);

                                AddCreateGateItemToPanel(gate, spCreateCommonGates);
                            }
                            // The first selected gate fixes the data set. A later one from a
                            // different data set, e.g. gates on data sets 0 and 1, hides the add
                            // panel, shows the message and returns, so the boolean list set in
                            // finally stays empty.
                            if (-1 == dataIndex)
                            {
                                dataIndex = gate.DataSetRef.Index;
                            }
                            else if (dataIndex != gate.DataSetRef.Index)
                            {
                                ShowAllControls(false);
                                SetStatusText(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_BooleanGateIsNotInSameDataset);
                                return;
                            }
                        }
                    }
                }

                foreach (Gate gate in _currentState.Host.Model.Worklist.SelectedEntries.First().Protocol.Gates.AllGates)
                {
                    if (gate.Expression != null)
                    {
                        // Boolean gates on any data set other than the one fixed above are left
                        // out.
                        if (gate.DataSetRef.Index != dataIndex)
                        {
                            continue;
                        }
                        // GateExpression keeps the expression text that btAddBooleanGate_Click
                        // later wraps in parentheses.
                        BooleanGateItem booleanItem = new BooleanGateItem { GateName = gate.Name, GateExpression = gate.Expression.ToString(), WorkListIndex = gate.Protocol.Analysis.Worklist.SelectedEntryIndex, DatasetIndex = gate.DataSetRef.Index };
                        booleanItem.BooleanGateText = string.Format("{0} : {1}", gate.Name, gate.Expression);
                        // A gate without an EngineID gets an empty ID string.
                        booleanItem.BooleanGateID = gate.EngineID.HasValue ? gate.EngineID.Value.ToString() : string.Empty;
                        booleanGateDataList.Add(booleanItem);
                    }
                }

                List<Gate> gateList = new List<Gate>();
                List<Gate> innerGatesList;
                foreach (GateConstraint gateConstraint in _currentState.Host.Model.Worklist.SelectedEntries.First().Protocol.GateConstraints)
                {
                    if (gateConstraint.IsGateConstraintSelected())
                    {
                        innerGatesList = new List<Gate>();

                        foreach (var gate in gateConstraint.Gates)
                        {
                            // gateList carries gates across constraints, so a gate shared by two
                            // selected constraints appears only under the first. The filter here
                            // uses the protocol's default data set, not dataIndex.
                            if (!gateList.Contains(gate) && gate.DataSetRef.Index == _currentState.Host.Model.Worklist.SelectedEntries.First().Protocol.DataSetRefs.Default.Index)
                            {
                                innerGatesList.Add(gate);
                            }
                        }

                        gateList.AddRange(innerGatesList);
                        // VerticalGateConstraint goes to the vertical panels; every other
                        // constraint type goes to the quadrant panels.
                        if (gateConstraint is VerticalGateConstraint)
                        {
                            AddGatesItemToPanel(innerGatesList, this.spVerticalGates);

                            AddCreateGatesItemToPanel(innerGatesList, this.spCreateVerticalGates);
                        }
                        else
                        {
                            AddGatesItemToPanel(innerGatesList, this.spQuadrantGates);

                            AddCreateGatesItemToPanel(innerGatesList, this.spCreateQuadrantGates);
                        }
                    }
                }
            }
            finally
            {
                // Runs on the early return too, so the view model always receives this call's
                // list, even when it is empty.
                _booleanGateVm.BooleanGateList = booleanGateDataList;
            }
        }

        private void ShowAllControls(bool bShow)
        {
            this.spAddGatePanel.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }
        #region IRadialPage Members

        public string Header
        {
            get { return SELRODEX.Kaluza.UI.Properties.Resources.Sheet_GatesAddToBooleanTab; }
        }

        public string IconPath
        {
            get
            {
                return "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/logic_and.png";
            }
        }


        #endregion

        #endregion

        #region Event handling

        /// <summary>
        /// Matches on the checkbox text before the first ':', trimmed, which fits BooleanGateText:
        /// "G3 : A AND B" gives "G3". Every item with that name has IsSelected flipped, not set.
        /// Any exception is written to the trace and swallowed.
        /// </summary>
        private void CheckBoxZone_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox chkBox = e.OriginalSource as CheckBox;
                if (null == chkBox)
                {
                    return;
                }
                string chkContent = chkBox.Content.ToString();
                string[] strings = chkContent.Split(new char[] { ':' });
                chkContent = strings[0];
                foreach (BooleanGateItem item in _booleanGateVm.BooleanGateList)
                {
                    if (item.GateName == chkContent.Trim())
                    {
                        item.IsSelected = !item.IsSelected;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("CheckBoxZone_Checked failed, due to {0}", ex.Message));
            }
        }
        /// <summary>
        /// Add selected gates to a boolean gate.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void btAddBooleanGate_Click(object sender, RoutedEventArgs e)
        {
            if (_currentState == null)
            {
                return;
            }
            // Same precedence as in Update: returns if Gates is null, or if both collections are
            // empty.
            if (_currentState.Gates == null || _currentState.Gates.Count < 1 && _currentState.GateConstraints.Count < 1)
            {
                return;
            }

            // The click is marked handled only once the state checks pass.
            e.Handled = true;

            if (_selectedAddingGateList.Count == 0)
            {
                SetStatusText(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_NoSelectedGate);
                return;
            }

            // At least one boolean gate must be selected to receive the new terms.
            bool bChecked = false;
            foreach (var item in _booleanGateVm.BooleanGateList)
            {
                if (item.IsSelected)
                {
                    bChecked = true;
                }
            }

            if (!bChecked)
            {
                SetStatusText(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_NoSelectedBooleanGate);
                return;
            }

            // Each selected gate adds its own " AND " prefix, because the text is appended to an
            // existing expression, e.g. "A" with gates G1, G2 gives "(A) AND G1 AND G2".
            string addString = string.Empty;
            int dataIndex = -1;
            // When the entry has compensation, every gate name is quoted, not only those with
            // whitespace.
            var worklistEntry = _currentState.Host.Model.Worklist.SelectedEntries.First();
            foreach (Gate gate in _currentState.Host.Model.Worklist.SelectedEntries.First().Protocol.Gates.AllGates)
            {
                // Gates are matched by name. The first match fixes the data set, and matches from
                // other data sets are skipped silently.
                if (_selectedAddingGateList.Contains(gate.Name))
                {
                    if (-1 == dataIndex)
                    {
                        dataIndex = gate.DataSetRef.Index;
                    }
                    else if (dataIndex != gate.DataSetRef.Index)
                    {
                        continue;
                    }
                    addString += " AND ";
                    // Example: "CD4 pos" is appended as "\"CD4 pos\"", while "G1" without
                    // compensation is appended bare.
                    if (worklistEntry.HasCompensation || gate.Name.Any(char.IsWhiteSpace))
                    {
                        addString = addString + "\"" + gate.Name + "\"";
                    }
                    else
                    {
                        addString += gate.Name;
                    }
                }
            }
            // No chosen name matched a gate, so nothing is changed.
            if (-1 == dataIndex)
            {
                return;
            }
            // Items are checked in list order, and any item on another data set, selected or not,
            // stops the loop with a message; items before it have already been processed.
            foreach (BooleanGateItem gate in _booleanGateVm.BooleanGateList)
            {
                if (gate.DatasetIndex != dataIndex)
                {
                    SetStatusText(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_BooleanGateIsNotInSameDataset);
                    return;
                }
                if (gate.IsSelected)
                {
                    // Identifies the boolean gate by worklist index, data set index and name.
                    GateSelection gateSelection = new GateSelection(null, gate.WorkListIndex, gate.DatasetIndex, gate.GateName);
                    _currentState.Host.Model.Execute(new SetBooleanGateLogicAction(gateSelection, "(" + gate.GateExpression + ")" + addString));

                }
            }
        }

        private void btCreateBooleanGate_Click(object sender, RoutedEventArgs e)
        {
            if (_currentState == null)
            {
                return;
            }
            if (_currentState.Gates == null || _currentState.Gates.Count < 1 && _currentState.GateConstraints.Count < 1)
            {
                return;
            }

            e.Handled = true;

            if (_selectedCreatingGateList.Count == 0)
            {
                SetStatusText(SELRODEX.Kaluza.UI.Properties.Resources.Sheet_NoSelectedGate);
                return;
            }
            
            var activeWorklistEntry = _currentState.Host.Model.Worklist.SelectedEntries.First();
            // The new gate takes the protocol's next generated name.
            string newGateName = activeWorklistEntry.Protocol.Gates.GenerateNextName().Base;
            string expression = string.Empty;
            WorklistModelSelection selection = new WorklistModelSelection(activeWorklistEntry);
            int dataIndex = -1;
            foreach (Gate gate in _currentState.Host.Model.Worklist.SelectedEntries.First().Protocol.Gates.AllGates)
            {
                if (_selectedCreatingGateList.Contains(gate.Name))
                {
                    if (-1 == dataIndex)
                    {
                        dataIndex = gate.DataSetRef.Index;
                    }
                    else if (dataIndex != gate.DataSetRef.Index)
                    {
                        continue;
                    }
                    // Unlike the add path, the separator goes only between names, e.g. G1 and G2
                    // give "G1 AND G2".
                    if (!string.IsNullOrEmpty(expression))
                    {
                        expression += " AND ";
                    }
                    if (activeWorklistEntry.HasCompensation || gate.Name.Any(char.IsWhiteSpace))
                    {
                        expression = expression + "\"" + gate.Name + "\"";
                    }
                    else
                    {
                        expression += gate.Name;
                    }
                }
            }
            // The action runs only if at least one chosen gate matched, and the new gate goes on
            // the data set of the first match.
            if (-1 != dataIndex)
            {
                _currentState.Host.Model.Execute(new AddNewBooleanGateAction(selection, dataIndex, newGateName, expression));
            }
        }

        /// <summary>
        /// Add selected gate item to use list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddingGatesChanged(object sender, RoutedEventArgs e)
        {
            // The checkbox text is the gate name; a duplicate name is not added twice, and a
            // sender that is not a CheckBox is ignored.
            CheckBox gateButton = sender as CheckBox;
            if (null != gateButton)
            {
                string gateName = gateButton.Content.ToString();
                if (gateButton.IsChecked != null && gateButton.IsChecked.Value)
                {
                    if (!_selectedAddingGateList.Contains(gateName))
                    {
                        _selectedAddingGateList.Add(gateName);
                    }
                }
                else
                {
                    if (_selectedAddingGateList.Contains(gateName))
                    {
                        _selectedAddingGateList.Remove(gateName);
                    }
                }
            }
        }

        /// <summary>
        /// Add selected gate item to use list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreatingGatesChanged(object sender, RoutedEventArgs e)
        {
            // Mirrors AddingGatesChanged for the create list.
            CheckBox gateButton = sender as CheckBox;
            if (null == gateButton)
            {
                return;
            }
            string gateName = gateButton.Content.ToString();
            if (gateButton.IsChecked != null && gateButton.IsChecked.Value)
            {
                if (!_selectedCreatingGateList.Contains(gateName))
                {
                    _selectedCreatingGateList.Add(gateName);
                }
            }
            else
            {
                if (_selectedCreatingGateList.Contains(gateName))
                {
                    _selectedCreatingGateList.Remove(gateName);
                }
            }
        }

        #endregion

        #region private functions

        private void AddGateItemToPanel(Gate gate, WrapPanel panel)
        {
            // Gates without an EngineID all get the name "gate0". Handlers are attached before
            // IsChecked is set to true, so the Checked event adds the gate to the add list right
            // away.
            CheckBox gateButton = new CheckBox { Name = string.Format("gate{0}", gate.EngineID ?? 0), Content = gate.Name };
            gateButton.Checked += new RoutedEventHandler(AddingGatesChanged);
            gateButton.Unchecked += new RoutedEventHandler(AddingGatesChanged);
            gateButton.IsChecked = true;
            gateButton.Margin = new Thickness(3, 2, 3, 2);
            panel.Children.Add(gateButton);
        }

        private void AddGatesItemToPanel(IEnumerable<Gate> gateList, Panel panel)
        {
            // Each call adds one nested wrap panel, capped at 400 by 300, holding one constraint's
            // gates.
            WrapPanel innerPanel = new WrapPanel { Orientation = Orientation.Horizontal, MaxHeight = 400 , MaxWidth=300};
            foreach (Gate gate in gateList)
            {
                AddGateItemToPanel(gate, innerPanel);
            }

            panel.Children.Add(innerPanel);
        }

        private void AddCreateGateItemToPanel(Gate gate, StackPanel panel)
        {
            // Same as AddGateItemToPanel, but feeds the create list through CreatingGatesChanged.
            CheckBox gateButton = new CheckBox { Name = string.Format("gate{0}", gate.EngineID ?? 0), Content = gate.Name };
            gateButton.Checked += new RoutedEventHandler(CreatingGatesChanged);
            gateButton.Unchecked += new RoutedEventHandler(CreatingGatesChanged);
            gateButton.IsChecked = true;
            gateButton.Margin = new Thickness(3, 2, 3, 2);
            panel.Children.Add(gateButton);
        }

        private void AddCreateGatesItemToPanel(IEnumerable<Gate> gateList, Panel panel)
        {
            // One horizontal row per constraint in the create panels.
            StackPanel innerPanel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (Gate gate in gateList)
            {
                AddCreateGateItemToPanel(gate, innerPanel);
            }

            panel.Children.Add(innerPanel);
        }

        #region UI Related

        /// <summary>
        /// Removing the checkboxes does not change the name lists; ClearSelectedGateData does that.
        /// </summary>
        private void ClearPanelChildren()
        {
            spCommonGates.Children.Clear();
            spQuadrantGates.Children.Clear();
            spVerticalGates.Children.Clear();
            spCreateCommonGates.Children.Clear();
            spCreateVerticalGates.Children.Clear();
            spCreateQuadrantGates.Children.Clear();
        }

        private void ClearSelectedGateData()
        {
            _selectedAddingGateList.Clear();
            _selectedCreatingGateList.Clear();
        }

        private void ShowStatusBar(bool bShow)
        {
            this.spStatusPanel.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Every message makes the status bar visible and is styled red and italic.
        /// </summary>
        private void SetStatusText(string sText)
        {
            ShowStatusBar(true);
            this.lbStatus.Content = sText;
            this.lbStatus.Foreground = System.Windows.Media.Brushes.Red;
            this.lbStatus.FontStyle = FontStyles.Italic;
        }

        #endregion



        #endregion
    }
}
