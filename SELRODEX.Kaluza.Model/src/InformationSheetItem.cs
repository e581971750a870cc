using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>Describes a text-based content area of a sheet.</summary>
  public sealed class InformationSheetItem
    : SheetItem
    , IEnumerable<InformationSheetItemRow>
    , IReadOnlyCollectionSource<InformationSheetItemRow>
    , IEquatable<InformationSheetItem>
    , IInformationDisplay
  {
    /// <summary>
    /// Each flag is a distinct power of two so that the flags can share one BitField. A new flag
    /// must take the next free bit, 16, and must not reuse a value.
    /// </summary>
    const int IS_SELECTED = 1, SHOW_BORDERS = 2, SHOW_CONFIG_LINKS = 4, IS_ALIGN_FOCUS = 8;

    readonly TextFormat _AxisFormat;
    readonly BitField _BitField;
    /// <summary>
    /// Each row holds a label cell and a value cell. GateRenamed rewrites exactly this many cells
    /// per row.
    /// </summary>
    readonly int _ColumnCount = 2;
    ColorPattern _EvenColor;
    InformationSheetItemContext _FormulaContext;
    Geometry _Geometry;
    /// <summary>
    /// Rows are owned by this item. CopyTo and Clone build new rows from these through the row copy
    /// constructor, so the two items never share a row instance.
    /// </summary>
    List<InformationSheetItemRow> _List;
    /// <summary>
    /// This list is not part of CopyTo, Clone, Equals or GetHashCode. Two items that differ only in
    /// their results still compare equal.
    /// </summary>
    List<InformationSheetItemRowResult> _ResultList;
    ColorPattern _OddColor;
    bool _ShowBorders;
    readonly TextFormat _TextFormat;
    string _Title;
    readonly TextFormat _TitleFormat;
    readonly TextFormat _StatisticsFormat;
    /// <summary>
    /// Sizes are read from application settings once per process, when the type is first
    /// initialised. A settings change after that has no effect on these limits.
    /// </summary>
    static readonly Geometry _DefaultGeometry
      = new Geometry(new SizeM
        (Kaluza.Model.Properties.Settings.Default.DefaultInformationSheetItemWidth
        ,Kaluza.Model.Properties.Settings.Default.DefaultInformationSheetItemHeight));
    static readonly SizeM _MaximumSize
      = new SizeM(Kaluza.Model.Properties.Settings.Default.MaximumInformationSheetItemWidth
                 ,Kaluza.Model.Properties.Settings.Default.MaximumInformationSheetItemHeight);
    static readonly SizeM _MinimumSize
      = new SizeM(Kaluza.Model.Properties.Settings.Default.MinimumInformationSheetItemWidth
                 ,Kaluza.Model.Properties.Settings.Default.MinimumInformationSheetItemHeight);

    /// <summary>Gets the formatting applied to the axis labels of the items on the sheet.</summary>
    ///
    /// <value>The <see cref="TextFormat"/> instance.</value>
    public override TextFormat AxisFormat
    {
      get { return _AxisFormat; }
    }

    internal BitField BitField
    {
      get { return _BitField; }
    }

    /// <summary>Gets the number of columns in list.</summary>
    ///
    /// <value>The number of columns in list.</value>
    public int ColumnCount
    {
      get { return _ColumnCount; }
    }

    /// <summary>Gets the count.</summary>
    ///
    /// <value>The count.</value>
    public int Count
    {
      get { return _List.Count; }
    }

    internal string CanonicalGeometry
    {
      get { return _Geometry.Canonical; }
      // The string is parsed against the default size of this item type, so a canonical string
      // produced by another item type is read with this type's default.
      set { _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value); }
    }

    /// <summary>
    /// Gets the default size of an <see cref="InformationSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The default size.</value>
    public static SizeM DefaultSize
    {
      get { return _DefaultGeometry.Size; }
    }

    /// <summary>Gets or sets the color of the even row.</summary>
    ///
    /// <value>The color of the even row.</value>
    public ColorPattern EvenColor
    {
      get { return _EvenColor; }
      set { _EvenColor = value; }
    }

    /// <summary>Gets the formula context.</summary>
    ///
    /// <value>The formula context.</value>
    public InterpreterContext InterpreterContext
    {
      get { return _FormulaContext; }
    }

    /// <summary>Gets the InformationSheetItemRow with the specified index</summary>
    ///
    /// <param name="index">The index.</param>
    ///
    /// <value>The InformationSheetItemRow at the specified index.</value>
    public InformationSheetItemRow this[int index]
    {
      get { return _List[index]; }
    }

    /// <summary>Gets or sets a value that indicates whether this item has been
    /// selected by the user.</summary>
    ///
    /// <value>true if this item is selected, or false.</value>
    public override bool IsSelected
    {
      get { return _BitField.Get(IS_SELECTED); }
      set { _BitField.Set(IS_SELECTED, value); }
    }

    /// <summary>Gets or sets a value that indicates whether text-based items are to be
    /// aligned to the left so that their focus is aligned to the left.</summary>
    ///
    /// <value>true if text-based items are to be aligned to the left or false if left alignment is based on the item's origin.</value>
    public override bool IsAlignFocus
    {
      get { return _BitField.Get(IS_ALIGN_FOCUS); }
      set { _BitField.Set(IS_ALIGN_FOCUS, value); }
    }

    /// <summary>Gets or sets the value of the highest enclosing layer containing the site.</summary>
    ///
    /// <value>The value of the highest enclosing layer containing the site.</value>
    public override int Layer
    {
      get { return _Geometry.Layer; }
      // Geometry is replaced rather than mutated, so an item that received the same Geometry
      // instance through CopyTo does not change along with this one.
      set { _Geometry = _Geometry.CopySetLayer(value); }
    }

    /// <summary>Gets or sets the position of the site.</summary>
    ///
    /// <value>The position of the site.</value>
    public override PointM Location
    {
      get { return _Geometry.Location; }
      set { _Geometry = _Geometry.CopySetLocation(value); }
    }

    /// <summary>
    /// Gets the maximum height of an <see cref="InformationSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The maximum height.</value>
    public static double MaximumHeight
    {
      get { return _MaximumSize.Height; }
    }

    /// <summary>
    /// Gets the maximum width of an <see cref="InformationSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The maximum width.</value>
    public static double MaximumWidth
    {
      get { return _MaximumSize.Width; }
    }

    /// <summary>
    /// Gets the minimum height of an <see cref="InformationSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The minimum height.</value>
    public static double MinimumHeight
    {
      get { return _MinimumSize.Height; }
    }

    /// <summary>
    /// Gets the minimum width of an <see cref="InformationSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The minimum width.</value>
    public static double MinimumWidth
    {
      get { return _MinimumSize.Width; }
    }

    /// <summary>Gets or sets the color of the odd row.</summary>
    ///
    /// <value>The odd row color.</value>
    public ColorPattern OddColor
    {
      get { return _OddColor; }
      set { _OddColor = value; }
    }

    /// <summary>Gets or sets the index of the enclosing page of the site.</summary>
    ///
    /// <value>The index of the enclosing page.</value>
    public override int Page
    {
      get { return _Geometry.Page; }
      set { _Geometry = _Geometry.CopySetPage(value); }
    }

    /// <summary>Gets the Row count.</summary>
    ///
    /// <value>The Row count.</value>
    public int RowCount
    {
      get { return _List.Count; }
    }

    /// <summary>Gets or sets a value that indicates whether borders are drawn around the cells.</summary>
    ///
    /// <value>true if borders are drawn around the cells, or false otherwise.</value>
    public bool ShowBorders
    {
      get { return _BitField.Get(SHOW_BORDERS); }
      set { _BitField.Set(SHOW_BORDERS, value); }
    }

    /// <summary>Gets or sets a value that indicates whether configuration links are shown.</summary>
    ///
    /// <value>true if configuration links are shown, false otherwise.</value>
    public bool ShowConfigLinks
    {
      get { return _BitField.Get(SHOW_CONFIG_LINKS); }
      set { _BitField.Set(SHOW_CONFIG_LINKS, value); }
    }

    /// <summary>Gets or sets the size of the item.</summary>
    ///
    /// <value>The size of the item.</value>
    public override SizeM Size
    {
      get { return _Geometry.Size; }
      // The range is checked before the geometry is replaced. An out-of-range size throws and
      // leaves the current geometry as it was.
      set { if (!CheckSize(value)) { throw new ArgumentOutOfRangeException("value"); } _Geometry = _Geometry.CopySetSize(value); }
    }

    /// <summary>Gets the formatting applied to the body text within the cells on the sheet.</summary>
    ///
    /// <value>The <see cref="TextFormat"/> instance.</value>
    public override TextFormat TextFormat
    {
      get { return _TextFormat; }
    }

    /// <summary>Gets or sets the title.</summary>
    ///
    /// <value>The title.</value>
    public override string Title
    {
      get { return _Title; }
      // IsValidTitle returns an exception instead of throwing it, and null means the title is
      // valid. The assignment runs only after the check and goes through Constrained.
      set { var ex = IsValidTitle(value); if (ex != null) { throw ex; } Constrained(this, o => o._Title = value); }
    }

    /// <summary>Gets the formatting applied to the title on the sheet.</summary>
    ///
    /// <value>The <see cref="TextFormat"/> instance.</value>
    public override TextFormat TitleFormat
    {
      get { return _TitleFormat; }
    }

    /// <summary>Gets the formatting applied to the statistics block on the sheet.</summary>
    ///
    /// <value>The <see cref="TextFormat"/> instance.</value>
    public override TextFormat StatisticsFormat
    {
      get { return _StatisticsFormat; }
    }

    /// <summary>Gets the List of results or null if this item has not been evaluated.</summary>
    ///
    /// <value>The result list.</value>
    public List<InformationSheetItemRowResult> ResultList
    {
      get { return _ResultList; }
    }

    internal InformationSheetItem(SheetItemNode owner)
      : base(owner)
    {
      _AxisFormat = new TextFormat();
      // SHOW_BORDERS and SHOW_CONFIG_LINKS are passed to the BitField at construction. The
      // page-number and date-time items pass an empty set.
      _BitField = new BitField(new[] { SHOW_BORDERS, SHOW_CONFIG_LINKS });
      _EvenColor = new ColorPattern(255, 255, 255);
      // The context holds a reference back to this item, so each item needs its own context.
      // CopyTo and Clone do not copy the context.
      _FormulaContext = new InformationSheetItemContext(this);
      _Geometry = _DefaultGeometry;
      _List = new List<InformationSheetItemRow>();
      _ResultList = new List<InformationSheetItemRowResult>();
      _OddColor = new ColorPattern(255, 255, 255);
      _ShowBorders = true;
      _TextFormat = new TextFormat();
      _Title = String.Empty;
      _TitleFormat = new TextFormat();
      _StatisticsFormat = new TextFormat();
      // The formats are created empty first and then filled from the shared defaults. The item
      // never holds the default instances, so editing its formats leaves the defaults untouched.
      DefaultAxisFormat.CopyTo(_AxisFormat);
      DefaultTextFormat.CopyTo(_TextFormat);
      DefaultTitleFormat.CopyTo(_TitleFormat);
      DefaultStatisticsFormat.CopyTo(_StatisticsFormat);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InformationSheetItem"/> class.
    /// </summary>
    public InformationSheetItem()
      : this(null) { }

    /// <summary>Accepts the specified visitor.</summary>
    ///
    /// <param name="visitor">The visitor.</param>
    public override void Accept(ISheetItemVisitor visitor)
    {
      visitor.Visit(this);
    }

    /// <summary>Adds the specified label and value as a row.</summary>
    ///
    /// <exception cref="ArgumentNullException">
    /// Thrown when one or more required arguments are null.
    ///</exception>
    ///
    /// <param name="label">The label.</param>
    /// <param name="value">The value.</param>
    public void AddRow(string label, string value)
    {
      if (label == null) { throw new ArgumentNullException("label"); }
      if (value == null) { throw new ArgumentNullException("value"); }

      // Both cells must be non-null because GateRenamed passes every cell to the formula context.
      _List.Add(new InformationSheetItemRow(new[] { label, value }));
    }

    /// <summary>Updates the Results</summary>
    ///
    /// <param name="resultlist">The resultlist to set.</param>
    public void UpdateResults(List<InformationSheetItemRowResult> resultlist)
    {
      // The list is stored by reference, not copied. Changes the caller later makes to that list
      // show through ResultList.
      _ResultList = resultlist;
    }

    /// <summary>
    /// Returns a read-only wrapper for the current collection.
    /// </summary>
    ///
    /// <returns>
    /// A <see cref="ReadOnlyCollection{InformationSheetItemRow}"/> instance that acts as a
    /// read-only wrapper around the current <see cref="List{InformationSheetItemRow}"/>.
    /// </returns>
    public ReadOnlyCollection<InformationSheetItemRow> AsReadOnly()
    {
      return _List.AsReadOnly();
    }

    /// <summary>Clears this object to its blank/initial state.</summary>
    public void Clear()
    {
      // Only rows are removed. Title, formats, geometry and results stay as they are.
      _List.Clear();
    }

    /// <summary>Returns true if the specified size is valid.</summary>
    ///
    /// <param name="size">The <see cref="SizeM"/> instance.</param>
    ///
    /// <returns>true if the specified size is valid, or false otherwise.</returns>
    public override bool CheckSize(SizeM size)
    {
      return IsValidSize(size);
    }

    /// <summary>Makes a deep copy to other <see cref="InformationSheetItem"/>.</summary>
    ///
    /// <remarks>Copies the members of this item to the specified <paramref name="other"/>
    /// item. The value of the other's <see cref="SheetItem.Owner"/> property is not changed.</remarks>
    ///
    /// <param name="other">The <see cref="InformationSheetItem"/> to copy to.</param>
    public void CopyTo(InformationSheetItem other)
    {
      if (other == null) { throw new ArgumentNullException("other"); }

      // The formats are copied into the target's own TextFormat instances, because those fields
      // are readonly and must not be shared.
      _AxisFormat.CopyTo(other._AxisFormat);
      _BitField.CopyTo(other._BitField);
      other._EvenColor = _EvenColor;
      other._Geometry = _Geometry;
      other._OddColor = _OddColor;
      // This is set after the BitField copy and writes the same bit again, so the target ends with
      // the source's selection state.
      other.IsSelected = IsSelected;
      other.Layer = Layer;
      // The target's rows are cleared first, so the result is a copy of the source's rows and not
      // the two lists appended.
      other._List.Clear();

      foreach (var row in _List)
      {
        other._List.Add(new InformationSheetItemRow(row));
      }

      other.Location = Location;
      other.Page = Page;
      other._ShowBorders = _ShowBorders;
      // Size goes through the range check. It can only throw if the source holds a size outside
      // this type's limits, for example after the geometry was loaded from a canonical string.
      other.Size = Size;
      _TextFormat.CopyTo(other._TextFormat);
      other._Title = _Title;
      _TitleFormat.CopyTo(other._TitleFormat);
      _StatisticsFormat.CopyTo(other._StatisticsFormat);
    }

    /// <summary>Check for equality of <see cref="InformationSheetItem"/>.</summary>
    ///
    /// <remarks>Checks all the members of this item against the specified <paramref name="other"/>
    /// item for deep equality.</remarks>
    ///
    /// <param name="other">The other <see cref="InformationSheetItem"/> to check against.</param>
    public bool Equals(InformationSheetItem other)
    {
      // Rows are compared in order, so the same rows in a different order are not equal. Selection
      // state takes part through the BitField.
      return other != null
        && Object.Equals(_AxisFormat, other._AxisFormat)
        && Object.Equals(_BitField, other._BitField)
        && Object.Equals(_EvenColor, other._EvenColor)
        && Object.Equals(_Geometry, other._Geometry)
        && _List.SequenceEqual(other._List)
        && Object.Equals(_OddColor, other._OddColor)
        && Object.Equals(_ShowBorders, other._ShowBorders)
        && Object.Equals(_TextFormat, other._TextFormat)
        && Object.Equals(_Title, other._Title)
        && Object.Equals(_TitleFormat, other._TitleFormat)
        && Object.Equals(_StatisticsFormat, other._StatisticsFormat);
    }

    /// <summary>Check for deep equality.</summary>
    ///
    /// <param name="obj">The <see cref="Object"/> to test equality. May be null.</param>
    ///
    /// <returns> true if <paramref name="obj"/> is of the same type as this object, and is
    /// equivalent at the highest level of this object, or false.</returns>
    public override bool Equals(object obj)
    {
      return Equals(obj as InformationSheetItem);
    }

    /// <summary>Checks for deep equality of <see cref="SheetItem"/></summary>
    ///
    /// <param name="other">The <see cref="SheetItem"/> to test equality. May be null.</param>
    ///
    /// <returns> true if other is of the same type as this object, and is equivalent at
    /// the highest level of this object, or false.</returns>
    public override bool Equals(SheetItem other)
    {
      return Equals(other as InformationSheetItem);
    }

    /// <summary>Returns an Enumerator that can iterate through the row collection.</summary>
    ///
    /// <returns>An <see cref="IEnumerator{InformationSheetItemRow}"/>.</returns>
    public IEnumerator<InformationSheetItemRow> GetEnumerator()
    {
      return _List.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>Serves as a hash function.</summary>
    ///
    /// <returns>A hash code for this object.</returns>
    public override int GetHashCode()
    {
      // Row hashes are combined with XOR, which ignores order and makes a pair of equal rows
      // cancel. For example, rows r, r, s hash the same as s alone. Equal items still get equal
      // hashes, because Equals is stricter.
      return base.GetHashCode()
        ^ _AxisFormat.GetHashCode()
        ^ _BitField.GetHashCode()
        ^ _EvenColor.GetHashCode()
        ^ _Geometry.GetHashCode()
        ^ _List.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode())
        ^ _OddColor.GetHashCode()
        ^ _ShowBorders.GetHashCode()
        ^ _TextFormat.GetHashCode()
        ^ _Title.GetHashCode()
        ^ _TitleFormat.GetHashCode()
        ^ _StatisticsFormat.GetHashCode();
    }

    /// <summary>
    /// Gets the maximum height of an <see cref="InformationSheetItem"/> instance.
    /// </summary>
    ///
    /// <returns>The maximum height.</returns>
    public override double GetMaximumHeight()
    {
      return _MaximumSize.Height;
    }

    /// <summary>
    /// Gets the maximum width of an <see cref="InformationSheetItem"/> instance.
    /// </summary>
    ///
    /// <returns>The maximum width.</returns>
    public override double GetMaximumWidth()
    {
      return _MaximumSize.Width;
    }

    /// <summary>
    /// Gets the minimum height of an <see cref="InformationSheetItem"/> instance.
    /// </summary>
    ///
    /// <returns>The minimum height.</returns>
    public override double GetMinimumHeight()
    {
      return _MinimumSize.Height;
    }

    /// <summary>
    /// Gets the minimum width of an <see cref="InformationSheetItem"/> instance.
    /// </summary>
    ///
    /// <returns>The minimum width.</returns>
    public override double GetMinimumWidth()
    {
      return _MinimumSize.Width;
    }

    /// <summary>
    /// Tests if the specified size is valid.
    /// </summary>
    ///
    /// <param name="size">The <see cref="SizeM"/> instance.</param>
    ///
    /// <returns>true if it is a valid <see cref="InformationSheetItem"/> sheet item size, else
    /// false.</returns>
    public static bool IsValidSize(SizeM size)
    {
      // Both bounds are inclusive. A size exactly equal to the minimum or the maximum is valid.
      return size.Height <= _MaximumSize.Height
        && size.Width <= _MaximumSize.Width
        && size.Height >= _MinimumSize.Height
        && size.Width >= _MinimumSize.Width;
    }

    /// <summary>Implements a moving algorithm to move the InformationSheetItemRow from one index to the other</summary>
    ///
    /// <exception cref="ArgumentOutOfRangeException">Thrown when one or more arguments are
    /// outside the required range.</exception>
    ///
    /// <param name="from">Source for the.</param>
    /// <param name="to">Destination for the.</param>
    public void Move(int from, int to)
    {
      // Both indices must address existing rows. This means a row cannot be moved to the position
      // after the last row.
      if (from < 0 || from >= _List.Count) { throw new ArgumentOutOfRangeException("from"); }
      if (to < 0 || to >= _List.Count) { throw new ArgumentOutOfRangeException("to"); }

      if (from != to)
      {
        // The row is inserted first, with the target index shifted when moving down, and then the
        // original entry is removed. For example, with [A,B,C,D] and a move from 0 to 2: inserting
        // at 3 gives [A,B,C,A,D], and removing at 0 gives [B,C,A,D]. A move from 3 to 1 inserts at
        // 1 and then removes at 4, giving [A,D,B,C].
        _List.Insert(to > from ? to + 1 : to, _List[from]);
        _List.RemoveAt(to < from ? from + 1 : from);
      }
    }

    /// <summary>Removes the at described by index.</summary>
    ///
    /// <param name="index">Zero-based index of the.</param>
    public void RemoveAt(int index)
    {
      // An invalid index throws from the list and nothing is changed.
      _List.RemoveAt(index);
    }

    internal override SheetItem Clone(SheetItemNode owner)
    {
      // A clone must be attached to an owner. Only the public constructor creates an item without
      // one.
      if (owner == null) { throw new ArgumentNullException("owner"); }

      // This copies the same members as CopyTo, except that the fresh list does not need clearing.
      var result = new InformationSheetItem(owner);

      _AxisFormat.CopyTo(result._AxisFormat);
      _BitField.CopyTo(result._BitField);
      result._EvenColor = _EvenColor;
      result._Geometry = _Geometry;
      result._OddColor = _OddColor;
      result.IsSelected = IsSelected;
      result.Layer = Layer;

      foreach (var row in _List)
      {
        result._List.Add(new InformationSheetItemRow(row));
      }

      result.Location = Location;
      result.Page = Page;
      result._ShowBorders = _ShowBorders;
      result.Size = Size;
      _TextFormat.CopyTo(result._TextFormat);
      result._Title = _Title;
      _TitleFormat.CopyTo(result._TitleFormat);
      _StatisticsFormat.CopyTo(result._StatisticsFormat);

      return result;
    }

    /// <summary>
    /// Every cell, label as well as value, is rewritten through the formula context. Cells that do
    /// not refer to the renamed gate are passed through it as well.
    /// </summary>
    internal override void GateRenamed(DataSetRef ds, string source, string target)
    {
      foreach (var row in _List)
      {
        for (var i = 0; i < ColumnCount; i++)
        {
          row[i] = _FormulaContext.RenameGate(row[i], ds, source, target);
        }
      }
    }
  }
}
