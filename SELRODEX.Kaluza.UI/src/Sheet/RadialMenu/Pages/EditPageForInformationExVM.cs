/*
 * Backs a paste-from-spreadsheet command for an information-ex table item. Setting CurrentState
 * decides whether the command is shown: exactly one selected item with the InformationEx selection
 * type. CanPasteFromSpreadsheet checks the data source's clipboard data and column captions
 * against the table's column definitions, and sets the tooltip to the reason when it refuses.
 * Executing the command first runs a title action, then a row-replacement action, both through the
 * host model.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions.InformationEx;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.MicroMvvm;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    internal class EditPageForInformationExVM : ObservableObject
    {
        SelectionState _CurrentState;
        RelayCommand _PasteFromSpreadsheetCmd;
        bool _IsPasteFromSpreadsheetCmdVisible;
        /// <summary>
        /// Supplies the clipboard check, column captions, plot title and table; the one-argument
        /// constructor uses a SpreadSheetDataSource, and the other constructor takes any source.
        /// </summary>
        private readonly ISpreadSheetDataSource _DataSource;
        private string _PasteFromSpreadsheetCmdTooltip;

        public EditPageForInformationExVM(SelectionState currentState)
            : this(currentState, new SpreadSheetDataSource())
        {
        }

        public EditPageForInformationExVM(SelectionState currentState, ISpreadSheetDataSource dataSource)
        {
            // Assigned through the property rather than the field, so command visibility is
            // already computed when construction finishes.
            CurrentState = currentState;
            _DataSource = dataSource;
        }

        public SelectionState CurrentState
        {
            get { return _CurrentState; }
            set
            {
                if (_CurrentState != value)
                {
                    _CurrentState = value;
                    if (value != null)
                    {
                        // For example, two selected tables give a Count of 2, which hides the
                        // command even when the selection type is InformationEx.
                        var isSingleInfoExSelected =
                            (value.SheetItems.Count == 1);
                        IsPasteFromSpreadsheetCmdVisible = isSingleInfoExSelected &&
                                                           (value.SelectionType == SelectionType.InformationEx);
                    }
                    else
                    {
                        IsPasteFromSpreadsheetCmdVisible = false;
                    }
                }
            }
        }

        public RelayCommand PasteFromSpreadsheetCmd
        {
            get
            {
                // Created on first access and then reused, so every binding gets the same command
                // instance.
                if (_PasteFromSpreadsheetCmd == null)
                {
                    _PasteFromSpreadsheetCmd = new RelayCommand(OnPasteFromSpreadsheet,
                                                                CanPasteFromSpreadsheet);
                }
                return _PasteFromSpreadsheetCmd;
            }
        }

        private bool CanPasteFromSpreadsheet()
        {
            // A hidden command returns false without changing the tooltip; each later failing
            // check sets its own tooltip before returning false.
            if (!IsPasteFromSpreadsheetCmdVisible)
                return false;

            if (!_DataSource.ClipboardContainsValidSpreadsheetData)
            {
                PasteFromSpreadsheetCmdTooltip =
                    Properties.InfoTableRes.EditPage_Tooltip_CannotParseSpreadsheetData;
                return false;
            }

            // Visibility requires exactly one selected item with the InformationEx selection type,
            // so the first item is cast to the table item.
            SheetItem item = CurrentState.SheetItems[0].Item;
            InformationExSheetItem infoExSheetItem = item as InformationExSheetItem;
            var columnDefinitions = infoExSheetItem.ColumnDefinitions;

            // Columns must match both in count and by position, with the third argument to
            // EqualOrdinal set to true; for example, table captions [A, B] against spreadsheet
            // captions [B, A] fail at index 0.
            if (columnDefinitions.Count != _DataSource.ColumnCaptionsList.Count)
            {
                PasteFromSpreadsheetCmdTooltip =
                    Properties.InfoTableRes.EditPage_Tooltip_ColumnsAreNotMatched;
                return false;
            }

            for (int i = 0; i < columnDefinitions.Count; i++)
            {
                string capInTableCol = columnDefinitions[i].Caption;
                string capInSpreadsheetCol = _DataSource.ColumnCaptionsList[i];

                if (!Core.Utilities.StringEx.EqualOrdinal(capInTableCol, capInSpreadsheetCol, true))
                {
                    PasteFromSpreadsheetCmdTooltip =
                        Properties.InfoTableRes.EditPage_Tooltip_ColumnsAreNotMatched;
                    return false;
                }
            }

            // Clears any reason left by an earlier failed check.
            PasteFromSpreadsheetCmdTooltip = string.Empty;
            return true;
        }

        private void OnPasteFromSpreadsheet()
        {
            SheetItem item = CurrentState.SheetItems[0].Item;

            // First set the plot title.
            var plotTitle = _DataSource.PlotTitle;
            // The title is set before the table is checked, so a paste with no rows still changes
            // the title.
            var setTitleAction = new SetTitleDisplayPropertiesAction(CurrentState.SheetItemSelection, plotTitle);
            CurrentState.Host.Model.Execute(setTitleAction);

            // Then set the row data.
            var table = _DataSource.Table;

            // A null or row-less table returns before the replace action is created, leaving the
            // existing rows as they were.
            if (table == null || table.Rows.Count == 0)
            {
                return;
            }

            ReplaceRowDataListAction action = new ReplaceRowDataListAction(CurrentState.SheetItemSelection, table);
            CurrentState.Host.Model.Execute(action);
        }

        public bool IsPasteFromSpreadsheetCmdVisible
        {
            get { return _IsPasteFromSpreadsheetCmdVisible; }
            set
            {
                if (_IsPasteFromSpreadsheetCmdVisible != value)
                {
                    _IsPasteFromSpreadsheetCmdVisible = value;
                    RaisePropertyChanged("IsPasteFromSpreadsheetCmdVisible");
                }
            }
        }

        public string PasteFromSpreadsheetCmdTooltip
        {
            get { return _PasteFromSpreadsheetCmdTooltip; }

            set
            {
                // Notifies only when the text differs; CanPasteFromSpreadsheet can set the same
                // text on each query, and this check keeps those repeated assignments from raising
                // notifications.
                if (!Core.Utilities.StringEx.EqualOrdinal(_PasteFromSpreadsheetCmdTooltip, value, false))
                {
                    _PasteFromSpreadsheetCmdTooltip = value;
                    RaisePropertyChanged("PasteFromSpreadsheetCmdTooltip");
                }
            }
        }
    }
}
