/*
 * Radial-menu data page for editing the name/value rows of a single selected information sheet
 * item. Update mirrors the item's rows into a list box of InformationRow objects and copies the
 * selected row into two formula editors. Edits, adds, removes and moves go to the model as actions
 * through Model.Execute, and only Update rebuilds the list. IsUpdating is raised while the page
 * writes its own controls, so the selection and text changes this causes do not become model
 * actions. Each editor reaches the page through an InformationDataPageFormulaEditorContext for its
 * column.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public partial class InformationDataPage : BaseDataRadialPage, IFormulaEditorHost
    {
        public InformationDataPage()
        {
            InitializeComponent();
            // With handledEventsToo false, ButtonClicked only sees Click events that no handler
            // has marked handled by the time they bubble to the page.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked), false);
            // Column 0 is the row name and column 1 its value; these indices come back through
            // UpdateInformationRowChanges and AbortInformationRowChanges.
            NameFormulaContext = new InformationDataPageFormulaEditorContext(this, 0, _InformationRowName);
            ValueFormulaContext = new InformationDataPageFormulaEditorContext(this, 1, _InformationRowValue);
        }

        private SheetItemSelection SheetItemSelection
        {
            get { return CurrentState.SheetItemSelection; }
        }

        /// <summary>
        /// True only with exactly one selected sheet item; handlers check it before using
        /// InformationSheetItem, which casts item 0.
        /// </summary>
        public bool IsValidCurrentState
        {
            get { return (CurrentState != null && CurrentState.SheetItems.Count == 1); }
        }

        internal AnalysisModel Model
        {
            get { return CurrentState.Host.Model; }
        }

        internal InformationSheetItem InformationSheetItem
        {
            get { return (InformationSheetItem)CurrentState.SheetItems[0].Item; }
        }

        private int SelectedRowIndex
        {
            get { return _InformationRowListBox.SelectedIndex; }
            set { _InformationRowListBox.SelectedIndex = value; }
        }

        public override void Update(SelectionState state)
        {
            // This commit has to run before CurrentState is replaced, because
            // UpdateInformationRowChanges checks IsValidCurrentState against the state being left.
            if (state == null)
            {
                // If this page is being hidden, then commit any changes to allow any slow timer updates to finalise.
                UpdateInformationRowChanges(0, _InformationRowName.Text);
                UpdateInformationRowChanges(1, _InformationRowValue.Text);
            }
            base.Update(state);
            CurrentState = state;
            // The earlier flag is restored rather than cleared, so an Update nested in another
            // updating section leaves that guard in place.
            bool previousUpdateState = IsUpdating;
            try
            {
                IsUpdating = true;
                if (CurrentState == null)
                {
                    return;
                }

                if (CurrentState.SheetItems.Count != 1)
                {
                    _SheetItemSelectionErrorMessage.Visibility = Visibility.Visible;
                    _RootGrid.Visibility = Visibility.Hidden;
                }
                else
                {
                    _SheetItemSelectionErrorMessage.Visibility = Visibility.Hidden;
                    _RootGrid.Visibility = Visibility.Visible;

                    UpdateInformationRowListBox(InformationSheetItem);
                }
            }
            finally
            {
                IsUpdating = previousUpdateState;
            }
        }

        /// <summary>
        /// Reuses existing InformationRow objects by index, adds or removes items to match
        /// RowCount, then picks a selection and loads it. Example: with 5 items and RowCount 3,
        /// rows 0 to 2 are updated in place and items 4 then 3 are removed.
        /// </summary>
        private void UpdateInformationRowListBox(InformationSheetItem informationSheetItem)
        {
            // Store the previous selected item.
            int selectedRowIndex = SelectedRowIndex;

            // Update the named columns.
            for (int i = 0; i < informationSheetItem.RowCount; i++)
            {
                var rowData = informationSheetItem[i];
                InformationRow item;
                if (i >= _InformationRowListBox.Items.Count)
                {
                    item = new InformationRow(rowData[0], rowData[1]);
                    _InformationRowListBox.Items.Add(item);
                }
                else
                {
                    item = (InformationRow)_InformationRowListBox.Items[i];
                    item.Name = rowData[0];
                    item.Value = rowData[1];
                }
                // CheckSyntax returns null when there is no error, so each flag is true when the
                // text parses.
                item.IsNameValid = (informationSheetItem.InterpreterContext.CheckSyntax(item.Name) == null);
                item.IsValueValid = (informationSheetItem.InterpreterContext.CheckSyntax(item.Value) == null);
            }

            // Remove any of the extra columns that are not currently in use, updating the selection in the process.
            for (int i = _InformationRowListBox.Items.Count; i > informationSheetItem.RowCount; )
            {
                _InformationRowListBox.Items.RemoveAt(--i);
            }
            if (informationSheetItem.RowCount > 0)
            {
                // After an add, or when the old index is past the end, the last row is selected;
                // e.g. 3 rows with row 2 selected, after a delete RowCount is 2 and row 1 is
                // selected.
                if (UpdateSelectionToNewRow || selectedRowIndex >= informationSheetItem.RowCount)
                {
                    SelectedRowIndex = informationSheetItem.RowCount - 1;
                    _InformationRowListBox.ScrollIntoView(_InformationRowListBox.SelectedItem);
                }
                else if (selectedRowIndex < 0)
                {
                    SelectedRowIndex = 0;
                    _InformationRowListBox.ScrollIntoView(_InformationRowListBox.SelectedItem);
                }
            }
            // Runs even with zero rows, so the no-rows message and disabled buttons are shown.
            UpdateFromSelectedRow();
        }

        private void UpdateFromSelectedRow()
        {
            int selectedRowIndex = SelectedRowIndex;
            // The message tells an empty table apart from rows with nothing selected, and all row
            // controls are disabled.
            if (selectedRowIndex < 0)
            {
                if (_InformationRowListBox.Items.Count == 0)
                {
                    _SelectionErrorMessage.Text = Properties.Resources.Sheet_InformationTableRadialNoRowsError;
                }
                else
                {
                    _SelectionErrorMessage.Text = Properties.Resources.Sheet_InformationTableRadialNoSelectionError;
                }
                _RemoveButton.IsEnabled = false;
                _UpButton.IsEnabled = false;
                _DownButton.IsEnabled = false;
                _SelectionErrorMessage.Visibility = Visibility.Visible;
                _InformationRowParameterBlock.IsEnabled = false;
                return;
            }
            _RemoveButton.IsEnabled = true;
            // Up is off on the first row and Down on the last; e.g. with 3 rows and index 2
            // selected only Up is enabled.
            _UpButton.IsEnabled = selectedRowIndex > 0;
            _DownButton.IsEnabled = selectedRowIndex < (_InformationRowListBox.Items.Count - 1);
            _SelectionErrorMessage.Visibility = Visibility.Hidden;
            _InformationRowParameterBlock.IsEnabled = true;

            bool previousUpdateState = IsUpdating;
            try
            {
                // With IsUpdating set, any commit through UpdateInformationRowChanges triggered by
                // loading this text is ignored.
                IsUpdating = true;
                InformationRow row = (InformationRow)_InformationRowListBox.SelectedItem;
                _InformationRowName.Text = row.Name;
                _InformationRowValue.Text = row.Value;
            }
            finally
            {
                IsUpdating = previousUpdateState;
            }
        }

        /// <summary>
        /// Executes the move and then selects the row at its new position, clamped to the list;
        /// e.g. offset -1 on index 0 stays at 0.
        /// </summary>
        private void MoveButtonClick(int rowOffset)
        {
            if (!IsValidCurrentState || SelectedRowIndex < 0) { return; }
            int selectedRowIndex = SelectedRowIndex;
            MoveInformationTableRowAction action = new MoveInformationTableRowAction(SheetItemSelection, selectedRowIndex, rowOffset);
            Model.Execute(action);
            SelectedRowIndex = Math.Max(0, Math.Min(_InformationRowListBox.Items.Count - 1, selectedRowIndex + rowOffset));
        }

        private void AddNewRow()
        {
            try
            {
                // Set only around Execute, so a list refresh during the add selects the new last
                // row; finally clears it even if Execute throws.
                UpdateSelectionToNewRow = true;
                AddInformationTableRowAction action = new AddInformationTableRowAction(SheetItemSelection);
                Model.Execute(action);
                _InformationRowName.SelectAll();
                _InformationRowName.Focus();
            }
            finally
            {
                UpdateSelectionToNewRow = false;
            }
        }

        /// <summary>
        /// Commits editor text into column columnIndex of the selected row; skipped while the page
        /// loads its own controls, and no action runs when the text equals the stored value.
        /// </summary>
        internal void UpdateInformationRowChanges(int columnIndex, string text)
        {
            if (!IsValidCurrentState || IsUpdating || SelectedRowIndex < 0) { return; }
            if (InformationSheetItem[SelectedRowIndex][columnIndex] != text)
            {
                ModifyInformationTableRowAction action = new ModifyInformationTableRowAction(SheetItemSelection, SelectedRowIndex, columnIndex, text);
                Model.Execute(action);
            }
        }

        /// <summary>
        /// Discards an edit by putting the stored text back into the editor, then moves focus to
        /// the list box.
        /// </summary>
        internal void AbortInformationRowChanges(int columnIndex, TextBox textBox)
        {
            if (!IsValidCurrentState || IsUpdating || SelectedRowIndex < 0) { return; }
            textBox.Text = InformationSheetItem[SelectedRowIndex][columnIndex];
            _InformationRowListBox.Focus();
        }

        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // Marks each button click reaching the page as handled, so it bubbles no further.
            e.Handled = true;
        }

        private void InformationRowListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes made by the page during Update are ignored here, since
            // UpdateInformationRowListBox already calls UpdateFromSelectedRow.
            if (!IsValidCurrentState || IsUpdating) { return; }
            UpdateFromSelectedRow();
        }

        private void MoveUpButtonClick(object sender, RoutedEventArgs e)
        {
            MoveButtonClick(-1);
        }

        private void MoveDownButtonClick(object sender, RoutedEventArgs e)
        {
            MoveButtonClick(+1);
        }

        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            if (!IsValidCurrentState) { return; }
            AddNewRow();
        }

        private void RemoveButtonClick(object sender, RoutedEventArgs e)
        {
            // The list is not touched here; it shows the deletion on the next Update.
            if (!IsValidCurrentState || SelectedRowIndex < 0) { return; }
            DeleteInformationTableRowAction action = new DeleteInformationTableRowAction(SheetItemSelection, SelectedRowIndex);
            Model.Execute(action);
        }

        private void AddKeywordsClick(object sender, RoutedEventArgs e)
        {
            if (!IsValidCurrentState) { return; }
            InformationPlotSheetItemInteractionTool.AddKeywords(sender, PlacementMode.Bottom, CurrentState, false);
            e.Handled = true;
        }

        private void AddStatisticsClick(object sender, RoutedEventArgs e)
        {
            if (!IsValidCurrentState) { return; }
            InformationPlotSheetItemInteractionTool.AddStatistics(sender, PlacementMode.Bottom, CurrentState, false);
            e.Handled = true;
        }

        /// <summary>
        /// Recomputes the text block's tooltip whenever its size changes; other senders are
        /// ignored.
        /// </summary>
        private void TextBlockSizeChanged(object sender, SizeChangedEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock != null)
            {
                CommonExtensionMethods.AdjustTextBlockToolTip(textBlock);
            }
        }

        /// <summary>
        /// Null when the page is hidden; only Update sets it.
        /// </summary>
        private SelectionState CurrentState;

        private bool IsUpdating;

        /// <summary>
        /// Read by UpdateInformationRowListBox; true only during AddNewRow's Execute call.
        /// </summary>
        private bool UpdateSelectionToNewRow;

        // Retrieves the value used to scale the font size of the formula editors inside this object.
        public double Scale
        {
            // Fixed at 1, so the editors use the page's font size unscaled.
            get { return 1; }
        }

        /// <summary>
        /// These explicit IFormulaEditorHost members forward to the control's own font properties
        /// and its Unloaded and LayoutUpdated events.
        /// </summary>
        System.Windows.Media.FontFamily IFormulaEditorHost.FontFamily
        {
            get { return FontFamily; }
        }
        System.Windows.FontStretch IFormulaEditorHost.FontStretch
        {
            get { return FontStretch; }
        }
        System.Windows.FontStyle IFormulaEditorHost.FontStyle
        {
            get { return FontStyle; }
        }
        System.Windows.FontWeight IFormulaEditorHost.FontWeight
        {
            get { return FontWeight; }
        }
        double IFormulaEditorHost.FontSize
        {
            get { return FontSize; }
        }
        event RoutedEventHandler IFormulaEditorHost.Unloaded
        {
            add { Unloaded += value; }
            remove { Unloaded -= value; }
        }
        event EventHandler IFormulaEditorHost.LayoutUpdated
        {
            add { LayoutUpdated += value; }
            remove { LayoutUpdated -= value; }
        }
        public UIElementCollection Children
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Created in the constructor for the name editor (column 0) and value editor (column 1).
        /// </summary>
        private InformationDataPageFormulaEditorContext NameFormulaContext;

        private InformationDataPageFormulaEditorContext ValueFormulaContext;
    }
}
