/*
 * Models a resizable sheet item that shows a table: an ordered list of column definitions and a
 * list of rows, where each row is a dictionary from a column Id to the cell text. Two columns with
 * fixed Ids hold a row's name and value, so AddRow, UpdateName and UpdateValue can reach them
 * wherever those columns sit. Placement lives in a Geometry that is replaced by a modified copy on
 * each layer, location, page or size change. Flags such as selection and border display live in a
 * BitField. Column edits through UpdateColumnsDefinition reconcile row keys with the new Ids, and
 * the row-move methods rebuild the selected-row index list so it follows the moved rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Core.Utilities;
using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.Model
{
    public sealed class InformationExSheetItem : SheetItem, IEquatable<InformationExSheetItem>, IInformationDisplay
    {
        /// <summary>
        /// Owner may be null, which is what the public constructor passes. Columns and the row list
        /// are created here before anything reads them. Each of the three text formats is a new
        /// object filled from the defaults with CopyTo, so every item owns separate format objects.
        /// </summary>
        internal InformationExSheetItem(SheetItemNode owner) : base(owner)
        {
            _AxisFormat = new TextFormat();
            _BitField = new BitField(SHOW_BORDERS, SHOW_CONFIG_LINKS);
            _FormulaContext = new InformationSheetItemContext(this);
            _Geometry = _DefaultGeometry;
            this.InitializeColumns();
            _ShowBorders = true;
            _TextFormat = new TextFormat();
            _Title = String.Empty;
            _TitleFormat = new TextFormat();

            DefaultAxisFormat.CopyTo(_AxisFormat);
            DefaultTextFormat.CopyTo(_TextFormat);
            DefaultTitleFormat.CopyTo(_TitleFormat);
        }

        /// <summary>
        /// Creates an item without an owner; Clone, by contrast, requires one.
        /// </summary>
        public InformationExSheetItem() : this(null)
        {
        }

        #region IInformationDisplay

        public override TextFormat AxisFormat
        {
            get
            {
                return _AxisFormat;
            }
        }

        public int ColumnCount
        {
            get {  return _ColumnDefinitions.Count; }
        }

        /// <summary>
        /// Same value as RowCount: the number of rows, not of cells or columns.
        /// </summary>
        public int Count
        {
            get { return _RowDataList.Count;  }
        }

        public static SizeM DefaultSize
        {
            get
            {
                return _DefaultGeometry.Size;
            }
        }

        /// <summary>
        /// Part of IInformationDisplay but not supported; any get or set throws, as OddColor and
        /// StatisticsFormat also do.
        /// </summary>
        public ColorPattern EvenColor
        {
            get
            {
                throw new NotSupportedException("Information Sheet plot does not need the EvenColor.");
            }

            set
            {
                throw new NotSupportedException("Information Sheet plot does not need the EvenColor.");
            }
        }

        public InterpreterContext InterpreterContext
        {
            get
            {
                return _FormulaContext;
            }
        }

        public override bool IsSelected
        {
            get
            {
                return _BitField.Get(IS_SELECTED);
            }
            // Deselecting also empties the selected-row index list so stale row indexes do not
            // remain; setting true leaves that list unchanged.
            set
            {
                _BitField.Set(IS_SELECTED, value);
                if (!value)
                {
                    _SelectedRowsIndexList.Clear();
                }
            }
        }

        public override bool IsAlignFocus
        {
            get
            {
                return _BitField.Get(IS_ALIGN_FOCUS);
            }

            set
            {
                _BitField.Set(IS_ALIGN_FOCUS, value);
            }
        }

        public override int Layer
        {
            get
            {
                return _Geometry.Layer;
            }
            set
            {
                // Geometry is replaced by a modified copy rather than changed in place, here and
                // in Location, Page and Size.
                _Geometry = _Geometry.CopySetLayer(value);
            }
        }

        public override PointM Location
        {
            get
            {
                return _Geometry.Location;
            }
            set
            {
                _Geometry = _Geometry.CopySetLocation(value);
            }
        }

        public static double MaximumHeight
        {
            get
            {
                return _MaximumSize.Height;
            }
        }

        public static double MaximumWidth
        {
            get
            {
                return _MaximumSize.Width;
            }
        }

        public static double MinimumHeight
        {
            get
            {
                return _MinimumSize.Height;
            }
        }

        public static double MinimumWidth
        {
            get
            {
                return _MinimumSize.Width;
            }
        }

        public ColorPattern OddColor
        {
            get
            {
                throw new NotSupportedException("Information Sheet plot does not need the OddColor.");
            }

            set
            {
                throw new NotSupportedException("Information Sheet plot does not need the OddColor.");
            }
        }

        public override int Page
        {
            get
            {
                return _Geometry.Page;
            }
            set
            {
                _Geometry = _Geometry.CopySetPage(value);
            }
        }

        public int RowCount
        {
            get { return _RowDataList.Count;  }
        }

        public bool ShowBorders
        {
            get
            {
                return _BitField.Get(SHOW_BORDERS);
            }
            set
            {
                _BitField.Set(SHOW_BORDERS, value);
            }
        }

        public bool ShowConfigLinks
        {
            get
            {
                return _BitField.Get(SHOW_CONFIG_LINKS);
            }
            set
            {
                _BitField.Set(SHOW_CONFIG_LINKS, value);
            }
        }


        public override SizeM Size
        {
            get
            {
                return _Geometry.Size;
            }

            set
            {
                // Bounds are inclusive: a width equal to MaximumWidth is accepted, while one above
                // it throws before the geometry changes.
                if (!this.CheckSize(value))
                {
                    throw new ArgumentOutOfRangeException("value");
                }

                _Geometry = _Geometry.CopySetSize(value);
            }
        }

        public override TextFormat TextFormat
        {
            get
            {
                return _TextFormat;
            }
        }

        public override string Title
        {
            get
            {
                return _Title;
            }

            set
            {
                // IsValidTitle returns the exception instead of throwing it, so an invalid title
                // leaves _Title untouched.
                Exception exc = IsValidTitle(value);
                if (exc != null)
                {
                    throw exc;
                }

                Constrained(this, _this =>
                {
                    _this._Title = value;
                });
            }
        }

        public override TextFormat TitleFormat
        {
            get
            {
                return _TitleFormat;
            }
        }

        public override TextFormat StatisticsFormat
        {
            get
            {
                throw new NotSupportedException("Information Sheet plot does not need the StatisticsFormat.");
            }
        }

        public override void Accept(ISheetItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Adds new row.
        /// Columns with 'name' and 'caption' are set to name and value respectively.
        /// </summary>
        /// <param name="name">Name of the row that will be displayed in Information Sheet Item.</param>
        /// <param name="value">Value of the statistic that will be displayed in Information Sheet Item. It can contain nested IntelliLogic formulas</param>
        public void AddRow(string name, string value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Every current column first gets an empty cell, so the new row has the same keys as
            // the column list. For example, with the name, value and one added column, AddRow("A",
            // "1") yields "A", "1" and an empty string.
            var row = new Dictionary<Guid, String>();
            foreach (var column in ColumnDefinitions)
            {
                row.Add(column.Id, String.Empty);
            }

            // Indexer assignment adds the name and value keys even if those columns were removed
            // from ColumnDefinitions, so such a row then holds keys that no column describes.
            row[_NameColumnId] = name;
            row[_ValueColumnId] = value;

            _RowDataList.Add(row);
        }

        public void AddRow(Dictionary<Guid, String> row)
        {
            // Stores the caller's dictionary itself without checking its keys, so later changes to
            // that dictionary show in this item.
            _RowDataList.Add(row);
        }
        public void ClearRowsData()
        {
            _RowDataList.Clear();
        }

        public override bool CheckSize(SizeM size)
        {
            return IsValidSize(size);
        }

        public void CopyTo(InformationExSheetItem other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            _AxisFormat.CopyTo(other._AxisFormat);
            _BitField.CopyTo(other._BitField);
            other._Geometry = _Geometry;
            // Setting false on the target also clears the target's selected-row indexes.
            other.IsSelected = IsSelected;
            other.Layer = Layer;
            other.Location = Location;
            other.Page = Page;
            other._ShowBorders = _ShowBorders;
            other.Size = Size;
            _TextFormat.CopyTo(other._TextFormat);
            other._Title = _Title;
            _TitleFormat.CopyTo(other._TitleFormat);

            // Rows are cleared before the columns are replaced, so UpdateColumnsDefinition sees no
            // rows and only swaps the list instead of reconciling keys. The cloned rows are then
            // added as they are.
            other.ClearRowsData();
            var columnDefinitions = InformationExUtils.CloneNewCollection(this.ColumnDefinitions);
            var otherDef = InformationExUtils.CloneNewCollection(this.RowDataList);

            other.UpdateColumnsDefinition(columnDefinitions);
            foreach (var row in otherDef)
            {
                other.AddRow(row);
            }
        }

        public bool Equals(InformationExSheetItem other)
        {
            // Compares formats, flags, geometry, title and both collections through
            // CollectionEquals; the owner and the selected-row indexes are not part of the
            // comparison.
            return 
                other != null &&
                Object.Equals(_AxisFormat, other._AxisFormat) &&
                Object.Equals(_BitField, other._BitField) &&
                Object.Equals(_Geometry, other._Geometry) &&
                Object.Equals(_ShowBorders, other._ShowBorders) &&
                Object.Equals(_TextFormat, other._TextFormat) &&
                Object.Equals(_Title, other._Title) &&
                Object.Equals(_TitleFormat, other._TitleFormat) &&
                InformationExUtils.CollectionEquals(this.ColumnDefinitions, other.ColumnDefinitions) && 
                InformationExUtils.CollectionEquals(this.RowDataList, other.RowDataList);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as InformationExSheetItem);
        }

        public override bool Equals(SheetItem other)
        {
            return this.Equals(other as InformationExSheetItem);
        }

        public override int GetHashCode()
        {
            // Combined by XOR: reordering columns or rows does not change the aggregated part, and
            // two entries with equal hashes cancel each other to zero. Unlike Equals, this
            // includes the base hash.
            return base.GetHashCode() ^
                _AxisFormat.GetHashCode() ^
                _BitField.GetHashCode() ^
                _Geometry.GetHashCode() ^
                this.ColumnDefinitions.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode()) ^
                this.RowDataList.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode()) ^
                _ShowBorders.GetHashCode() ^
                _TextFormat.GetHashCode() ^
                _Title.GetHashCode() ^
                _TitleFormat.GetHashCode();
        }

        public static bool IsValidSize(SizeM size)
        {
            // Inclusive on both ends for each dimension; the bounds come from settings.
            return
                size.Height <= _MaximumSize.Height &&
                size.Width <= _MaximumSize.Width &&
                size.Height >= _MinimumSize.Height &&
                size.Width >= _MinimumSize.Width;
        }

        public void RemoveAt(int index)
        {
            // Throws from List.RemoveAt for an index outside 0 to Count-1; the selected-row
            // indexes are not adjusted.
            _RowDataList.RemoveAt(index);
        }

        public override double GetMaximumHeight()
        {
            return _MaximumSize.Height;
        }

        public override double GetMaximumWidth()
        {
            return _MaximumSize.Width;
        }

        public override double GetMinimumHeight()
        {
            return _MinimumSize.Height;
        }

        public override double GetMinimumWidth()
        {
            return _MinimumSize.Width;
        }

        #endregion // IInformationDisplay

        #region Properties for Information Ex Sheet Item

        public List<InformationExColumnDefinition> ColumnDefinitions
        {
            get
            {
                // Returns the live list, so callers can add or remove definitions directly,
                // bypassing the row reconciliation that UpdateColumnsDefinition performs.
                return _ColumnDefinitions;
            }
        }
        /// <summary>
        /// List od dictionaries, where each list element is a row and distionary key is an column id and a value is a cell's content.
        /// </summary>
        public IReadOnlyList<Dictionary<Guid, string>> RowDataList 
        {
            get
            {
                // AsReadOnly blocks adding or removing rows through this property, but the row
                // dictionaries themselves stay writable.
                return _RowDataList.AsReadOnly();
            }
        }

        public IReadOnlyList<int> SelectedRowsIndexList
        {
            get
            {
                // Exposes the internal list, which the move methods rewrite and a deselect clears.
                return _SelectedRowsIndexList;
            }
        }

        #endregion

        #region Information Ex Sheet Item public methods

        public void UpdateName(int rowIndex, String newName)
        {
            // Writes under the fixed name column Id. An out-of-range row index throws from the
            // list indexer, and the key is added if the row lacks it.
            var row = _RowDataList[rowIndex];
            row[_NameColumnId] = newName;
        }

        public void UpdateValue(int rowIndex, String newValue)
        {
            var row = _RowDataList[rowIndex];
            row[_ValueColumnId] = newValue;
        }

        #endregion

        #region Information Ex Sheet Item private methods

        private void InitializeColumns()
        {
            _ColumnDefinitions = new List<InformationExColumnDefinition>();
            // The name column gets width 245 and the value column keeps the constructor default of
            // 100. Both can be deleted, and the row list starts empty.
            var nameColumn = new InformationExColumnDefinition(_NameColumnId, canBeDeleted:true)
                {
                    Caption = Resources.InfoEx_Columns_DefaultCaptionForNameColumn,
                    ColumnWidth = NameColumnDefaultWidth
                };
            var valueColumn = new InformationExColumnDefinition(_ValueColumnId, canBeDeleted:true)
                { Caption = Resources.InfoEx_Columns_DefaultCaptionForValueColumn};
            _ColumnDefinitions.Add(nameColumn);
            _ColumnDefinitions.Add(valueColumn);

            _RowDataList = new List<Dictionary<Guid, String>>();
        }

        #endregion

        #region Nested Item Users

        internal BitField BitField
        {
            get { return _BitField; }
        }

        internal string CanonicalGeometry
        {
            get
            {
                return _Geometry.Canonical;
            }
            set
            {
                // Rebuilds the geometry from the canonical string, passing the default geometry's
                // default size along with it.
                _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value);
            }
        }

        internal override SheetItem Clone(SheetItemNode owner)
        {
            // Requires an owner, then fills a fresh item through CopyTo, so the clone gets the
            // same column Ids and copies of the row data made through CloneNewCollection.
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            InformationExSheetItem other = new InformationExSheetItem(owner);
            this.CopyTo(other);
            return other;
        }

        internal override void GateRenamed(DataSetRef ds, string source, string target)
        {
            // Rewrites every cell by position through the formula context's gate renaming.
            // GetCellValue throws if any row lacks a key for a defined column, so rows must hold a
            // key for every column before this runs.
            for (int rowIndex = 0; rowIndex < this.RowCount; ++rowIndex)
            {
                for (int columnIndex = 0; columnIndex < this.ColumnCount; ++columnIndex)
                {
                    var oldValue = this.GetCellValue(rowIndex, columnIndex);
                    var newValue = _FormulaContext.RenameGate(oldValue, ds, source, target);
                    this.UpdateCellValue(rowIndex, columnIndex, newValue);
                }
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Distinct single-bit flags that are combined in _BitField.
        /// </summary>
        private const int IS_SELECTED = 1;
        private const int SHOW_BORDERS = 2;
        private const int SHOW_CONFIG_LINKS = 4;
        private const int IS_ALIGN_FOCUS = 8;
        /// <summary>
        /// Number of blank rows that AddDefaultRows appends.
        /// </summary>
        private const int DefaultRowsCount = 8;

        /// <summary>
        /// Read from settings once, when the type initializes; later settings changes do not affect
        /// the default geometry or the size bounds.
        /// </summary>
        private readonly static Geometry _DefaultGeometry = new Geometry(
            new SizeM(Settings.Default.InformationExSheetItemWidth, Settings.Default.InformationExSheetItemHeight));

        private readonly static SizeM _MaximumSize = new SizeM(
            Settings.Default.MaximumInformationExSheetItemWidth, Settings.Default.MaximumInformationExSheetItemHeight);

        private readonly static SizeM _MinimumSize = new SizeM(
            Settings.Default.MinimumInformationExSheetItemWidth, Settings.Default.MinimumInformationExSheetItemHeight);

        /// <summary>
        /// Fixed Ids, so the name and value columns of every item and of its copies use the same
        /// keys; AddRow, UpdateName and UpdateValue depend on them.
        /// </summary>
        private readonly Guid _NameColumnId = new Guid("00000000-0000-0000-0000-000000000001");
        private readonly Guid _ValueColumnId = new Guid("00000000-0000-0000-0000-000000000002");
        private const double NameColumnDefaultWidth = 245.0;

        private readonly TextFormat _AxisFormat;
        private readonly BitField _BitField;
        private InformationSheetItemContext _FormulaContext;
        private Geometry _Geometry;
        private bool _ShowBorders;
        private readonly TextFormat _TextFormat;
        private string _Title;
        private readonly TextFormat _TitleFormat;
        private List<InformationExColumnDefinition> _ColumnDefinitions;
        private List<Dictionary<Guid, String>> _RowDataList;

        private readonly List<int> _SelectedRowsIndexList = new List<int>();
        #endregion

        #region Cell Manipulation
        public void UpdateCellValue(int rowIndex, int columnIndex, string newValue)
        {
            // Only upper bounds are checked here; a negative index reaches the list indexer, which
            // throws ArgumentOutOfRangeException.
            if (columnIndex >= _ColumnDefinitions.Count)
            {
                throw new ArgumentOutOfRangeException("columnIndex", String.Format("Column index '{0}' is out of range.", columnIndex));
            }

            if(rowIndex >= _RowDataList.Count)
            {
                throw new ArgumentOutOfRangeException("rowIndex", String.Format("Row index '{0}' is out of range.", rowIndex));
            }

            var column = _ColumnDefinitions[columnIndex];
            var columnGuid = column.Id;

            var row = _RowDataList[rowIndex];
            // If the row has no key for this column, the call does nothing and raises no error.
            if (row.ContainsKey(columnGuid))
            {
                row[columnGuid] = newValue;
            }
        }

        public string GetCellValue(int rowIndex, int columnIndex)
        {
            if (columnIndex >= _ColumnDefinitions.Count)
            {
                throw new ArgumentOutOfRangeException("columnIndex", String.Format("Column index '{0}' is out of range.", columnIndex));
            }

            if (rowIndex >= _RowDataList.Count)
            {
                throw new ArgumentOutOfRangeException("rowIndex", String.Format("Row index '{0}' is out of range.", rowIndex));
            }

            var column = _ColumnDefinitions[columnIndex];
            var columnGuid = column.Id;

            var row = _RowDataList[rowIndex];
            // Unlike UpdateCellValue, a missing key here throws rather than being ignored.
            if (!row.ContainsKey(columnGuid))
            {
                throw new ArgumentException(String.Format("Cannot find the specified column."));
            }

            return row[columnGuid];
        }

        public void AppendEmptyRow()
        {
            var row = new Dictionary<Guid, String>();
            // Adds keys only for the current columns, so unlike AddRow it does not reintroduce
            // name or value keys for columns that were removed.
            foreach (var column in ColumnDefinitions)
            {
                row.Add(column.Id, String.Empty);
            }

            _RowDataList.Add(row);
        }

        public void AddDefaultRows()
        {
            for (int i = 0; i < DefaultRowsCount; i++)
            {
                // Uses AddRow with empty text, so each of the 8 rows gets a cell for every column
                // plus the name and value keys.
                this.AddRow(String.Empty, String.Empty);
            }
        }

        #endregion

        #region Column Manipulation
        
        public void UpdateColumnsDefinition(IReadOnlyList<InformationExColumnDefinition> columnsDefinition)
        {
            // The list is replaced before any row work, so if a later step throws,
            // ColumnDefinitions already shows the new columns.
            _ColumnDefinitions = columnsDefinition.ToList();

            // With no rows there is nothing to reconcile, and the new list applies to rows added
            // later.
            if (_RowDataList.Count == 0)
            {
                return;
            }

            // The first row's keys stand for every row. For example, old keys A and B with new
            // columns B and C leave A in oldColumns and put C in newColumns. Each row then gains C
            // as an empty cell and loses A, while B keeps its text. An Id listed twice reaches
            // newColumns on a later pass, and row.Add then throws because that key already exists.
            var oldColumns = _RowDataList[0].Keys.ToList();
            var newColumns = new List<Guid>();
            foreach (var columnDefinition in columnsDefinition)
            {
                if (oldColumns.Contains(columnDefinition.Id))
                {
                    oldColumns.Remove(columnDefinition.Id);
                }
                else
                {
                    newColumns.Add(columnDefinition.Id);
                }
            }

            foreach (var row in _RowDataList)
            {
                foreach (var newColumn in newColumns)
                {
                    row.Add(newColumn, String.Empty);
                }

                foreach (var removedColumn in oldColumns)
                {
                    row.Remove(removedColumn);
                }
            }
        }

        public void ChangeColumnWidth(Guid columnId, double columnWidth)
        {
            // An Id with no matching column is ignored without error.
            var column = ColumnDefinitions.FirstOrDefault(x => x.Id == columnId);
            if (column == null)
            {
                return;
            }
            // Goes through the column's setter, so a change notification is raised only when the
            // width actually changes.
            column.ColumnWidth = columnWidth;
        }

        public void ChangeColumnWidth(Dictionary<Guid, double> columnsWidthDictionary)
        {
            foreach (var item in columnsWidthDictionary)
            {
                var columnGuid = item.Key;
                var columnWidth = item.Value;
                // Applies each entry in turn; Ids with no column are skipped.
                this.ChangeColumnWidth(columnGuid, columnWidth);
            }
        }

        #endregion

        #region Models manipulation

        public void MoveSelectedRowsUp(IReadOnlyList<Int32> highlightedRowsIndexList)
        {
            InformationExUtils.MoveSelectedRowsUp(highlightedRowsIndexList, _RowDataList);
            _SelectedRowsIndexList.Clear();
            // The selection becomes each given index minus one; for example, rows 2 and 5 end up
            // selected as 1 and 4. This assumes every listed row moved up by exactly one.
            _SelectedRowsIndexList.AddRange(highlightedRowsIndexList.Select(x => x - 1));
        }

        public void MoveSelectedRowsToTop(IReadOnlyList<Int32> highlightedRowsIndexList)
        {
            InformationExUtils.MoveSelectedRowsToTop(highlightedRowsIndexList, _RowDataList);
            _SelectedRowsIndexList.Clear();
            // The selection becomes the first count indexes; for example, three highlighted rows
            // give 0, 1 and 2, whatever their old positions were.
            for (var i = 0; i < highlightedRowsIndexList.Count; ++i)
            {
                _SelectedRowsIndexList.Add(i);
            }
        }

        public void MoveSelectedRowsDown(IReadOnlyList<Int32> highlightedRowsIndexList)
        {
            InformationExUtils.MoveSelectedRowsDown(highlightedRowsIndexList, _RowDataList);
            _SelectedRowsIndexList.Clear();
            // The selection becomes each given index plus one; for example, rows 2 and 5 end up
            // selected as 3 and 6.
            _SelectedRowsIndexList.AddRange(highlightedRowsIndexList.Select(x => x + 1));
        }

        public void MoveSelectedRowsToBottom(IReadOnlyList<Int32> highlightedRowsIndexList)
        {
            InformationExUtils.MoveSelectedRowsToBottom(highlightedRowsIndexList, _RowDataList);
            _SelectedRowsIndexList.Clear();
            var count = highlightedRowsIndexList.Count;
            // The selection becomes the last count rows; for example, 10 rows with 3 highlighted
            // give 7, 8 and 9.
            var start = this.RowCount - count;
            for (var i = start; i < this.RowCount; ++i)
            {
                _SelectedRowsIndexList.Add(i);
            }
        }

        public void DeleteSelectedRows(IReadOnlyList<Int32> highlightedRowsIndexList)
        {
            // The selected-row index list is left as it was.
            InformationExUtils.DeleteSelectedRows(highlightedRowsIndexList, _RowDataList);
        }

        public void PasteSelectedRows(IReadOnlyList<Int32> highlightedRowsIndexList)
        {
            // Also leaves the selected-row index list as it was.
            InformationExUtils.PasteSelectedRows(highlightedRowsIndexList, _RowDataList);
        }

        /// <summary>
        /// Replaces the current Information Ex Sheet RowDataList with the DataTable.<br />
        /// Also it updates the column names (ColumnDefinitions) if there is needed extension of columns number.
        /// </summary>
        /// <param name="newData"></param>
        public void ReplaceRowDataList(DataTable newData)
        {
            // Both checks run before anything is cleared, so a mismatch throws and leaves the rows
            // untouched. Columns are matched by position and by caption ignoring case, not by Id.
            if (this.ColumnCount != newData.Columns.Count)
            {
                throw new ArgumentException("The columns count are different.");
            }

            for (int columnIndex = 0; columnIndex < this.ColumnCount; ++columnIndex)
            {
                var captionInCurrentModel = this.ColumnDefinitions[columnIndex].Caption;
                var captionInDataTable = newData.Columns[columnIndex].Caption;
                if (!captionInCurrentModel.EqualOrdinal(captionInDataTable, ignoreCase:true))
                {
                    throw new ArgumentException(String.Format("The column captions are not matched ({0} v.s. {1}).", captionInCurrentModel, captionInDataTable));
                }
            }

            this._RowDataList.Clear();
            for (int rowIndex = 0; rowIndex < newData.Rows.Count; ++rowIndex)
            {
                // Each new row starts with an empty cell for every column. Each cell is then
                // filled with the DataTable value's ToString, which gives an empty string for
                // DBNull.Value.
                AppendEmptyRow();
                for (int columnIndex = 0; columnIndex < newData.Columns.Count; ++columnIndex)
                {
                    var currentCellData = newData.Rows[rowIndex][columnIndex];
                    this.UpdateCellValue(rowIndex, columnIndex, currentCellData.ToString());
                }
            }
        }

        #endregion

    }
}
