/*
 * Backs the column-editing pages of an information table: it copies the table's column definitions
 * into an observable list, offers commands to append, insert, delete and reorder columns, and
 * exposes the selected column's header and cell formatting as bindable properties. Every edit ends
 * in ExecuteAction, which hands the whole current list and a description to a
 * ModifyColumnsDefinitionAction run on the host's model. Selection is kept in two properties,
 * SelectedColumn and SelectedColumnIndex, which are set separately: the commands read and write
 * the index, while the formatting properties read and write through the column object. The
 * constructor sets CurrentState, which fills the list and selects the first column before any
 * command or property is used.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Model.Utility;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions.InformationEx;
using SELRODEX.MicroMvvm;
using RelayCommand = SELRODEX.MicroMvvm.RelayCommand;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// The InformationExColumnsPageVM class is the ViewModel for the Columns
    /// Tab and Table Columns Menu pages.
    /// </summary>
    class InformationExColumnsPageVM : ObservableObject
    {
        #region Fields (private)

        /// <summary>
        /// Upper bound on the column count: append and insert are both disabled once the list holds
        /// this many columns.
        /// </summary>
        private const int MaxColumnCount = 10;
        /// <summary>
        /// Delete is disabled when the list holds this many columns or fewer, so the delete command
        /// cannot take the list below this size.
        /// </summary>
        private const int MinColumnCount = 2;
        /// <summary>
        /// Turns the value bound to a font family property into the string stored on the column;
        /// one instance serves both the header and the cell setters.
        /// </summary>
        private readonly FontFamilyConverter _FontFamilyConverter = new FontFamilyConverter();
        /// <summary>
        /// The command fields start null and are filled on the first read of their properties.
        /// </summary>
        private RelayCommand _AppendColumnCmd;
        private RelayCommand _InsertColumnCmd;
        private RelayCommand _DeleteColumnCmd;
        private RelayCommand _MoveUpColumnCmd;
        private RelayCommand _MoveDownColumnCmd;
        /// <summary>
        /// Working list of column definitions; replaced whenever CurrentState changes, and passed
        /// whole to every recorded action.
        /// </summary>
        private ObservableCollection<InformationExColumnDefinition> _ColumnsList = new ObservableCollection<InformationExColumnDefinition>();
        private InformationExColumnDefinition _SelectedColumn;
        /// <summary>
        /// Index used by the commands; it is stored apart from _SelectedColumn and is not derived
        /// from it.
        /// </summary>
        private int _SelectedColumnIndex;
        private SelectionState _CurrentState;

        #endregion

        #region Constructors

        /// <summary>
        /// The selection's first item is the table whose columns are edited; assigning CurrentState
        /// here loads them.
        /// </summary>
        public InformationExColumnsPageVM(SelectionState currentState)
        {
            CurrentState = currentState;
        }
        #endregion
        
        #region Properties

        public SelectionState CurrentState {
            get { return _CurrentState; }
            set
            {
                // Reloading happens only for a different state, so assigning the same
                // SelectionState again keeps the current list and selection.
                if (_CurrentState != value)
                {
                    _CurrentState = value;
                    // Only the first selected item is read, and the as-cast below expects an
                    // InformationExSheetItem; any other item type gives null.
                    SheetItem item = CurrentState.SheetItems[0].Item;
                    InformationExSheetItem infoTableItem = item as InformationExSheetItem;
                    // Copies the definitions into a new collection owned by this view model;
                    // adding, removing and moving entries then reach the model through
                    // ExecuteAction.
                    var reference = new ObservableCollection<InformationExColumnDefinition>(infoTableItem.ColumnDefinitions);
                    ColumnsList = reference;
                    // Selecting the first column raises the formatting notifications, so bound
                    // controls show its values; an empty column list makes this indexing throw.
                    SelectedColumn = ColumnsList[0];
                }
            }
        }
        #endregion

        #region Commands

        public RelayCommand AppendColumnCmd
        {
            get
            {
                // Created once and cached, with OnAppendColumn as the action and CanAppendColumn
                // as its enabled check; the other four commands follow the same pattern.
                if (_AppendColumnCmd == null)
                {
                    _AppendColumnCmd = new RelayCommand(OnAppendColumn, CanAppendColumn);
                }

                return _AppendColumnCmd;
            }
        }

        public RelayCommand InsertColumnCmd
        {
            get
            {
                if (_InsertColumnCmd == null)
                {
                    _InsertColumnCmd = new RelayCommand(OnInsertColumnm, CanInsertColumn);
                }

                return _InsertColumnCmd;
            }
        }

        public RelayCommand DeleteColumnCmd
        {
            get
            {
                if (_DeleteColumnCmd == null)
                {
                    _DeleteColumnCmd = new RelayCommand(OnDeleteColumn, CanDeleteColumn);
                }

                return _DeleteColumnCmd;
            }
        }

        public RelayCommand MoveUpColumnCmd
        {
            get
            {
                if (_MoveUpColumnCmd == null)
                {
                    _MoveUpColumnCmd = new RelayCommand(OnMoveUpColumn, CanMoveUpColumn);
                }

                return _MoveUpColumnCmd;
            }
        }

        public RelayCommand MoveDownColumnCmd
        {
            get
            {
                if (_MoveDownColumnCmd == null)
                {
                    _MoveDownColumnCmd = new RelayCommand(OnMoveDownColumn, CanMoveDownColumn);
                }

                return _MoveDownColumnCmd;
            }
        }
        
        private bool CanAppendColumn()
        {
            // Example: with 9 columns this returns true and the append yields 10; at 10 columns it
            // returns false.
            return ColumnsList.Count < MaxColumnCount;
        }

        private void OnAppendColumn()
        {
            var column = new InformationExColumnDefinition(true);
            ColumnsList.Add(column);
            // The action is recorded before the selection moves, and it carries the full list
            // including the new column.
            ExecuteAction(InfoTableRes.Columns_ActionDesc_AppendColumn);
            // Selects the new last column: with 4 columns before the append, the index becomes 4.
            SelectedColumnIndex = ColumnsList.Count - 1;
        }

        private bool CanInsertColumn()
        {
            // Needs a selected slot to insert before, and room below MaxColumnCount.
            return SelectedColumnIndex >= 0 && ColumnsList.Count < MaxColumnCount;
        }

        private void OnInsertColumnm()
        {
            int currentIndex = SelectedColumnIndex;
            var column = new InformationExColumnDefinition(true);
            // Inserts before the selected column, shifting it and every later column one place
            // right. Example: columns A, B, C with index 1 become A, new, B, C.
            ColumnsList.Insert(SelectedColumnIndex, column);
            ExecuteAction(InfoTableRes.Columns_ActionDesc_InsertColumn);
            // Keeps the saved index, so in the example index 1 now refers to the new column rather
            // than to B.
            SelectedColumnIndex = currentIndex;
        }

        private bool CanDeleteColumn()
        {
            // The index must point at an existing column.
            bool isSelectedIndexValid = (SelectedColumnIndex >= 0) && (SelectedColumnIndex < ColumnsList.Count - 0);
            // The selected column itself must allow deletion.
            bool isSelectedColumnValid = SelectedColumn != null && SelectedColumn.CanBeDeleted;
            // True at exactly MinColumnCount as well, so with 3 columns delete is allowed and with
            // 2 it is not.
            bool isTableColumnsBelowMinimumSize = ColumnsList.Count <= MinColumnCount;
            return isSelectedIndexValid && isSelectedColumnValid && !isTableColumnsBelowMinimumSize;
        }

        private void OnDeleteColumn()
        {
            int currentIndex = SelectedColumnIndex;
            // Worked out before the removal, because the count drops afterwards.
            bool wasLastColumnSelected = currentIndex == (ColumnsList.Count - 1);
            ColumnsList.RemoveAt(SelectedColumnIndex);
            ExecuteAction(InfoTableRes.Columns_ActionDesc_DeleteColumn);

            // After removing the last column nothing remains at the old index, so the selection
            // steps back one: 4 columns at index 3 become 3 columns at index 2. Otherwise the same
            // index now holds the column that followed, e.g. index 1 of A, B, C, D holds C once B
            // is deleted.
            if (wasLastColumnSelected)
            {
                SelectedColumnIndex = currentIndex - 1;
            }
            else
            {
                SelectedColumnIndex = currentIndex;
            }
        }

        private bool CanMoveUpColumn()
        {
            // The first column cannot move up.
            return (SelectedColumnIndex) > 0;
        }

        private void OnMoveUpColumn()
        {
            // Moves the selected column one place toward the start; the action then records the
            // reordered list.
            ColumnsList.Move(SelectedColumnIndex, SelectedColumnIndex - 1);
            ExecuteAction(InfoTableRes.Columns_ActionDesc_MoveUpColumn);
        }

        private bool CanMoveDownColumn()
        {
            // The index must be valid and not the last one: with 5 columns, indexes 0 to 3
            // qualify.
            return SelectedColumnIndex >= 0 && SelectedColumnIndex < (ColumnsList.Count - 1);
        }

        private void OnMoveDownColumn()
        {
            // Moves the selected column one place toward the end; the action then records the
            // reordered list.
            ColumnsList.Move(SelectedColumnIndex, SelectedColumnIndex + 1);
            ExecuteAction(InfoTableRes.Columns_ActionDesc_MoveDownColumn);
        }
        #endregion

        #region Properties (public)

        public ObservableCollection<InformationExColumnDefinition> ColumnsList
        {
            get
            {
                return _ColumnsList;
            }

            set
            {
                // Every assignment raises the notification, even when the same collection is
                // assigned again.
                _ColumnsList = value;

                RaisePropertyChanged("ColumnsList");
            }
        }

        /// <summary>
        /// The currently selected column.
        /// </summary>
        public InformationExColumnDefinition SelectedColumn
        {
            get 
            {
                return _SelectedColumn; 
            }

            set
            {
                // Both null and non-null values notify SelectedColumn, but only a non-null column
                // refreshes the formatting properties, so clearing the selection leaves their
                // bound values unrefreshed.
                if (_SelectedColumn != value)
                {
                    _SelectedColumn = value;
                    RaisePropertyChanged("SelectedColumn");
                    if (value == null)
                    {
                        return;
                    }

                    // Each header and cell formatting property reads from SelectedColumn, so each
                    // is announced again to make bound controls read the new column's values.
                    RaisePropertyChanged("SelectedHeaderCaptionAlignment");
                    RaisePropertyChanged("SelectedColumnHeaderBackgroundColor");
                    RaisePropertyChanged("SelectedColumnHeaderFontFamily");
                    RaisePropertyChanged("SelectedColumnHeaderFontSize");
                    RaisePropertyChanged("SelectedColumnHeaderFontColor");
                    RaisePropertyChanged("IsSelectedColumnHeaderFontInBold");

                    RaisePropertyChanged("SelectedColumnCellsBackgroundColor");
                    RaisePropertyChanged("SelectedColumnCellsFontFamily");
                    RaisePropertyChanged("SelectedColumnCellsFontSize");
                    RaisePropertyChanged("SelectedColumnCellsFontColor");
                    RaisePropertyChanged("IsSelectedColumnCellsFontInBold");
                }
            }
        }
        
        public int SelectedColumnIndex
        {
            get
            {
                return _SelectedColumnIndex;
            }

            set
            {
                // Raises only on an actual change, and it does not update SelectedColumn.
                if (_SelectedColumnIndex != value)
                {
                    _SelectedColumnIndex = value;
                    RaisePropertyChanged("SelectedColumnIndex");
                }
            }
        }

        /// <summary>
        /// The available column alignment options.
        /// </summary>
        public IEnumerable<EnumerationPair> CaptionAlignmentModes
        {
            get
            {
                return EnumHelper.GetAllValuesAndDescriptions<CaptionAlignment>();
            }
        }
        
        /// <summary>
        /// The selected column's header text alignment.
        /// </summary>
        public CaptionAlignment SelectedHeaderCaptionAlignment
        {
            get
            {
                // With no selected column the getter reports Left.
                if (SelectedColumn == null)
                {
                    return CaptionAlignment.Left;
                }
                return SelectedColumn.HeaderTextAlignment;
            }

            set 
            {
                // The formatting setters all share this pattern: change the column only when the
                // value differs, notify, then record an action; assigning an equal value records
                // nothing.
                if (SelectedColumn.HeaderTextAlignment != value)
                {
                    SelectedColumn.HeaderTextAlignment = value;
                    RaisePropertyChanged("SelectedHeaderCaptionAlignment");
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeHeaderAlignment);
                }
            }
        }
        
        /// <summary>
        /// The selected column's header background color.
        /// </summary>
        public ColorPattern SelectedColumnHeaderBackgroundColor
        {
            get
            {
                // default(ColorPattern) is returned when no column is selected.
                return SelectedColumn == null ? default(ColorPattern) : SelectedColumn.HeaderBackgroundColor;
            }

            set
            {
                if (!SelectedColumn.HeaderBackgroundColor.Equals(value))
                {
                    SelectedColumn.HeaderBackgroundColor = value;
                    RaisePropertyChanged("SelectedColumnHeaderBackgroundColor");
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeHeaderBkgColor);
                }
            }
        }

        /// <summary>
        /// The selected column's header font family.
        /// </summary>
        public object SelectedColumnHeaderFontFamily
        {
            get 
            {
                // Null when no column is selected; otherwise the stored name goes through
                // FontFamilyClass() before it reaches the binding.
                return SelectedColumn == null ? null : SelectedColumn.HeaderFontFamilyName.FontFamilyClass();
            }

            set 
            {
                string converted = null;

                // A null value stays null, so the column's family name can be cleared.
                if (value != null)
                {
                    // ConvertToInvariantString gives the culture-independent string form of the
                    // value, which is what the column stores.
                    converted = _FontFamilyConverter.ConvertToInvariantString(value);
                }

                // The names are compared with StringEx.EqualOrdinal, flag set to true; only when
                // they differ is the new name stored and an action recorded.
                if (!StringEx.EqualOrdinal(SelectedColumn.HeaderFontFamilyName, converted, true))
                {
                    SelectedColumn.HeaderFontFamilyName = converted;
                    RaisePropertyChanged("SelectedColumnHeaderFontFamily");
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeHeaderFont);
                }
            }
        }

        /// <summary>
        /// The selected column's header font size.
        /// </summary>
        public double SelectedColumnHeaderFontSize
        {
            get
            {
                // 0 is returned when no column is selected.
                return SelectedColumn == null ? 0 : SelectedColumn.HeaderFontSize;
            }

            set
            {
                // Sizes are compared with DoubleUtilities.AreClose rather than ==, so a value
                // close enough to the current size counts as unchanged and records nothing.
                if (!DoubleUtilities.AreClose(SelectedColumn.HeaderFontSize, value))
                {
                    SelectedColumn.HeaderFontSize = value;
                    RaisePropertyChanged("SelectedColumnHeaderFontSize");
                    // Header family, size, colour and bold all record the same ChangeHeaderFont
                    // description.
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeHeaderFont);
                }
            }
        }

        /// <summary>
        /// The selected column's header color pattern.
        /// </summary>
        public ColorPattern SelectedColumnHeaderFontColor
        {
            get
            {
                return SelectedColumn == null ? default(ColorPattern) : SelectedColumn.HeaderFontColor;
            }

            set
            {
                if (!SelectedColumn.HeaderFontColor.Equals(value))
                {
                    SelectedColumn.HeaderFontColor = value;
                    RaisePropertyChanged("SelectedColumnHeaderFontColor");
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeHeaderFont);
                }
            }
        }

        /// <summary>
        /// Whether the selected column's header font is in bold.
        /// </summary>
        public bool IsSelectedColumnHeaderFontInBold
        {
            get
            {
                // False when no column is selected.
                return SelectedColumn != null && SelectedColumn.IsHeaderFontInBold;
            }

            set
            {
                if (SelectedColumn.IsHeaderFontInBold != value)
                {
                    SelectedColumn.IsHeaderFontInBold = value;
                    RaisePropertyChanged("IsSelectedColumnHeaderFontInBold");
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeHeaderFont);
                }
            }
        }

        /// <summary>
        /// The selected column's cells background color.
        /// </summary>
        public ColorPattern SelectedColumnCellsBackgroundColor
        {
            get
            {
                return SelectedColumn == null ? default(ColorPattern) : SelectedColumn.CellsBackgroundColor;
            }

            set
            {
                if (!SelectedColumn.CellsBackgroundColor.Equals(value))
                {
                    SelectedColumn.CellsBackgroundColor = value;
                    RaisePropertyChanged("SelectedColumnCellsBackgroundColor");
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeCellsBkgColor);
                }
            }
        }

        /// <summary>
        /// The selected column's cells font family.
        /// </summary>
        public object SelectedColumnCellsFontFamily
        {
            get 
            {
                return SelectedColumn == null ? null : SelectedColumn.CellsFontFamilyName.FontFamilyClass();
            }

            set 
            {
                string converted = null;

                if (value != null)
                {
                    // Same conversion and comparison as the header font family, applied to the
                    // cell font name.
                    converted = _FontFamilyConverter.ConvertToInvariantString(value);
                }

                if (!StringEx.EqualOrdinal(SelectedColumn.CellsFontFamilyName, converted, true))
                {
                    SelectedColumn.CellsFontFamilyName = converted;
                    RaisePropertyChanged("SelectedColumnCellsFontFamily");
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeCellsFont);
                }
            }
        }

        /// <summary>
        /// The selected column's cells font size.
        /// </summary>
        public double SelectedColumnCellsFontSize
        {
            get
            {
                return SelectedColumn == null ? 0 : SelectedColumn.CellsFontSize;
            }

            set
            {
                if (!DoubleUtilities.AreClose(SelectedColumn.CellsFontSize, value))
                {
                    SelectedColumn.CellsFontSize = value;
                    RaisePropertyChanged("SelectedColumnCellsFontSize");
                    // Cell family, size, colour and bold all record the same ChangeCellsFont
                    // description.
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeCellsFont);
                }
            }
        }

        /// <summary>
        /// The selected column's cells color pattern.
        /// </summary>
        public ColorPattern SelectedColumnCellsFontColor
        {
            get
            {
                return SelectedColumn == null ? default(ColorPattern) : SelectedColumn.CellsFontColor;
            }

            set
            {
                if (!SelectedColumn.CellsFontColor.Equals(value))
                {
                    SelectedColumn.CellsFontColor = value;
                    RaisePropertyChanged("SelectedColumnCellsFontColor");
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeCellsFont);
                }
            }
        }
        
        public bool IsSelectedColumnCellsFontInBold
        {
            get
            {
                return SelectedColumn != null && SelectedColumn.IsCellsFontInBold;
            }

            set
            {
                if (SelectedColumn.IsCellsFontInBold != value)
                {
                    SelectedColumn.IsCellsFontInBold = value;
                    RaisePropertyChanged("IsSelectedColumnCellsFontInBold");
                    ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeCellsFont);
                }
            }
        }
        #endregion

        #region Methods (public)

        /// <summary>
        /// This method is used to update column caption properties.
        /// </summary>
        public void UpdateColumnCaption()
        {
            // Changes nothing itself; it records the list as it stands, so it captures whatever
            // caption values the columns hold when it is called.
            ExecuteAction(InfoTableRes.Columns_ActionDesc_ChangeCaption);
        }
        #endregion

        #region Methods (private)

        private void ExecuteAction(string actionDescription)
        {
            // Each action gets the full ColumnsList and the selection from CurrentState, never a
            // single changed column, so the model receives the complete column layout with every
            // edit.
            var action = new ModifyColumnsDefinitionAction(CurrentState.SheetItemSelection, ColumnsList, actionDescription);
            // Structural changes and formatting edits both run through the host's model on this
            // same path.
            CurrentState.Host.Model.Execute(action);
        }
        #endregion
    }
}
