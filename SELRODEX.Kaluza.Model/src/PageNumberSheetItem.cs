using System;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>Describes a page index sheet item.</summary>
  public sealed class PageNumberSheetItem
    : SheetItem
    , IEquatable<PageNumberSheetItem>
  {
    /// <summary>
    /// Each flag is a distinct power of two within the BitField. These values are separate from the
    /// InformationSheetItem constants, so the same bit means something different in each type.
    /// </summary>
    const int IS_SELECTED = 1, IS_ALIGN_FOCUS = 2;

    readonly TextFormat _AxisFormat;
    readonly BitField _BitField;
    Geometry _Geometry;
    PageNumberFormat _PageNumberFormat;
    readonly TextFormat _TextFormat;
    string _Title;
    readonly TextFormat _TitleFormat;
    readonly TextFormat _StatisticsFormat;
    /// <summary>
    /// The default, maximum and minimum sizes are read from application settings once, when the
    /// type is first initialised.
    /// </summary>
    static readonly Geometry _DefaultGeometry
      = new Geometry(new SizeM
        (Kaluza.Model.Properties.Settings.Default.DefaultPageNumberSheetItemWidth
        ,Kaluza.Model.Properties.Settings.Default.DefaultPageNumberSheetItemHeight));
    static readonly SizeM _MaximumSize
      = new SizeM(Kaluza.Model.Properties.Settings.Default.MaximumPageNumberSheetItemWidth
                 ,Kaluza.Model.Properties.Settings.Default.MaximumPageNumberSheetItemHeight);
    static readonly SizeM _MinimumSize
      = new SizeM(Kaluza.Model.Properties.Settings.Default.MinimumPageNumberSheetItemWidth
                 ,Kaluza.Model.Properties.Settings.Default.MinimumPageNumberSheetItemHeight);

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

    internal string CanonicalGeometry
    {
      get { return _Geometry.Canonical; }
      // The canonical string is parsed against this type's default size.
      set { _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value); }
    }

    /// <summary>
    /// Gets the default size of an <see cref="PageNumberSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The default size.</value>
    public static SizeM DefaultSize
    {
      get { return _DefaultGeometry.Size; }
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
      // CopySetLayer returns a new Geometry, so any other item holding the old instance keeps its
      // layer.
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
    /// Gets the maximum height of an <see cref="PageNumberSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The maximum height.</value>
    public static double MaximumHeight
    {
      get { return _MaximumSize.Height; }
    }

    /// <summary>
    /// Gets the maximum width of an <see cref="PageNumberSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The maximum width.</value>
    public static double MaximumWidth
    {
      get { return _MaximumSize.Width; }
    }

    /// <summary>
    /// Gets the minimum height of an <see cref="PageNumberSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The minimum height.</value>
    public static double MinimumHeight
    {
      get { return _MinimumSize.Height; }
    }

    /// <summary>
    /// Gets the minimum width of an <see cref="PageNumberSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The minimum width.</value>
    public static double MinimumWidth
    {
      get { return _MinimumSize.Width; }
    }

    /// <summary>Gets or sets the index of the enclosing page of the site.</summary>
    ///
    /// <value>The index of the enclosing page.</value>
    public override int Page
    {
      get { return _Geometry.Page; }
      set { _Geometry = _Geometry.CopySetPage(value); }
    }

    /// <summary>Gets or sets the format of the page number.</summary>
    ///
    /// <value>The format.</value>
    public PageNumberFormat PageNumberFormat
    {
      get { return _PageNumberFormat; }
      set { _PageNumberFormat = value; }
    }

    /// <summary>Gets or sets the size of the item.</summary>
    ///
    /// <value>The size of the item.</value>
    public override SizeM Size
    {
      get { return _Geometry.Size; }
      // The size is checked before the geometry is replaced. A size outside the limits throws and
      // leaves the item unchanged.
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
      // The validation result is thrown only when it is non-null. Otherwise the new title is
      // applied through Constrained.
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

    internal PageNumberSheetItem(SheetItemNode owner)
      : base(owner)
    {
      _AxisFormat = new TextFormat();
      // An empty set is passed to the BitField at construction, unlike InformationSheetItem.
      _BitField = new BitField(new int[] { });
      _Geometry = _DefaultGeometry;
      // New items default to the long page-number format.
      _PageNumberFormat = SELRODEX.Kaluza.Model.PageNumberFormat.Long;
      _TextFormat = new TextFormat();
      _Title = String.Empty;
      _TitleFormat = new TextFormat();
      _StatisticsFormat = new TextFormat();
      // The defaults are copied into the item's own format instances, so edits never reach the
      // shared defaults.
      DefaultAxisFormat.CopyTo(_AxisFormat);
      DefaultTextFormat.CopyTo(_TextFormat);
      DefaultTitleFormat.CopyTo(_TitleFormat);
      DefaultStatisticsFormat.CopyTo(_StatisticsFormat);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PageNumberSheetItem"/> class.
    /// </summary>
    public PageNumberSheetItem()
      : this(null) { }

    /// <summary>Accepts the specified visitor.</summary>
    ///
    /// <param name="visitor">The visitor.</param>
    public override void Accept(ISheetItemVisitor visitor)
    {
      visitor.Visit(this);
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

    /// <summary>Makes a deep copy to other <see cref="PageNumberSheetItem"/>.</summary>
    ///
    /// <remarks>Copies the members of this item to the specified <paramref name="other"/>
    /// item. The value of the other's <see cref="SheetItem.Owner"/> property is not changed.</remarks>
    ///
    /// <param name="other">The <see cref="PageNumberSheetItem"/> to copy to.</param>
    public void CopyTo(PageNumberSheetItem other)
    {
      if (other == null) { throw new ArgumentNullException("other"); }

      // The formats are copied into the target's existing instances, because the fields are
      // readonly. The Geometry reference can be shared because setters replace it rather than
      // mutate it.
      _AxisFormat.CopyTo(other._AxisFormat);
      // Selection and alignment state travel with the BitField.
      _BitField.CopyTo(other._BitField);
      other._Geometry = _Geometry;
      other._PageNumberFormat = _PageNumberFormat;
      _TextFormat.CopyTo(other._TextFormat);
      other._Title = _Title;
      _TitleFormat.CopyTo(other._TitleFormat);
      _StatisticsFormat.CopyTo(other._StatisticsFormat);
    }

    /// <summary>Check for deep equality.</summary>
    ///
    /// <param name="obj">The <see cref="Object"/> to test equality. May be null.</param>
    ///
    /// <returns> true if <paramref name="obj"/> is of the same type as this object, and is
    /// equivalent at the highest level of this object, or false.</returns>
    public override bool Equals(object obj)
    {
      return Equals(obj as PageNumberSheetItem);
    }

    /// <summary>Check for equality of <see cref="PageNumberSheetItem"/>.</summary>
    ///
    /// <remarks>Checks all the members of this item against the specified <paramref name="other"/>
    /// item for deep equality.</remarks>
    ///
    /// <param name="other">The other <see cref="PageNumberSheetItem"/> to check against.</param>
    public bool Equals(PageNumberSheetItem other)
    {
      // Every member that CopyTo transfers takes part, so an item is equal to any copy made by
      // CopyTo or Clone.
      return other != null
        && Object.Equals(_AxisFormat, other._AxisFormat)
        && Object.Equals(_BitField, other._BitField)
        && Object.Equals(_Geometry, other._Geometry)
        && Object.Equals(_PageNumberFormat, other._PageNumberFormat)
        && Object.Equals(_TextFormat, other._TextFormat)
        && Object.Equals(_Title, other._Title)
        && Object.Equals(_TitleFormat, other._TitleFormat)
        && Object.Equals(_StatisticsFormat, other._StatisticsFormat);
    }

    /// <summary>Checks for deep equality of <see cref="SheetItem"/></summary>
    ///
    /// <param name="other">The <see cref="SheetItem"/> to test equality. May be null.</param>
    ///
    /// <returns> true if other is of the same type as this object, and is equivalent at
    /// the highest level of this object, or false.</returns>
    public override bool Equals(SheetItem other)
    {
      return Equals(other as PageNumberSheetItem);
    }

    /// <summary>Serves as a hash function.</summary>
    ///
    /// <returns>A hash code for this object.</returns>
    public override int GetHashCode()
    {
      // Each member hash uses the same fields as Equals. The title is never null here, because the
      // constructor sets it to empty and the setter validates every new value.
      return base.GetHashCode()
        ^ _AxisFormat.GetHashCode()
        ^ _BitField.GetHashCode()
        ^ _Geometry.GetHashCode()
        ^ _PageNumberFormat.GetHashCode()
        ^ _TextFormat.GetHashCode()
        ^ _Title.GetHashCode()
        ^ _TitleFormat.GetHashCode()
        ^ _StatisticsFormat.GetHashCode();
    }

    /// <summary>
    /// Gets the maximum height of an <see cref="PageNumberSheetItem"/> instance.
    /// </summary>
    ///
    /// <returns>The maximum height.</returns>
    public override double GetMaximumHeight()
    {
      return _MaximumSize.Height;
    }

    /// <summary>
    /// Gets the maximum width of an <see cref="PageNumberSheetItem"/> instance.
    /// </summary>
    ///
    /// <returns>The maximum width.</returns>
    public override double GetMaximumWidth()
    {
      return _MaximumSize.Width;
    }

    /// <summary>
    /// Gets the minimum height of an <see cref="PageNumberSheetItem"/> instance.
    /// </summary>
    ///
    /// <returns>The minimum height.</returns>
    public override double GetMinimumHeight()
    {
      return _MinimumSize.Height;
    }

    /// <summary>
    /// Gets the minimum width of an <see cref="PageNumberSheetItem"/> instance.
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
    /// <returns>true if it is a valid <see cref="PageNumberSheetItem"/> sheet item size, else
    /// false.</returns>
    public static bool IsValidSize(SizeM size)
    {
      // Both bounds are inclusive in each dimension.
      return size.Height <= _MaximumSize.Height
        && size.Width <= _MaximumSize.Width
        && size.Height >= _MinimumSize.Height
        && size.Width >= _MinimumSize.Width;
    }

    internal override SheetItem Clone(SheetItemNode owner)
    {
      // A clone must be attached to a non-null owner. Only the public constructor leaves the owner
      // null.
      if (owner == null) { throw new ArgumentNullException("owner"); }

      var result = new PageNumberSheetItem(owner);

      // CopyTo does the member copy, so any member added to CopyTo is cloned automatically.
      CopyTo(result);

      return result;
    }
  }
}
