using System;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>Describes a date time stamp sheet item.</summary>
  public sealed class DateTimeSheetItem
    : SheetItem
    , IEquatable<DateTimeSheetItem>
  {
    /// <summary>
    /// The flags are distinct powers of two within this type's BitField. A new flag must take the
    /// next unused bit, 4.
    /// </summary>
    const int IS_SELECTED = 1, IS_ALIGN_FOCUS = 2;

    readonly TextFormat _AxisFormat;
    readonly BitField _BitField;
    DateTimeFormat _DateTimeFormat;
    string _SignaturePrefix;
    string _signatureBy;
    Geometry _Geometry;
    /// <summary>
    /// This is left at the default DateTime value until it is set. It is copied, and it takes part
    /// in equality and the hash.
    /// </summary>
    DateTime _LastUpdate;
    readonly TextFormat _TextFormat;
    string _Title;
    readonly TextFormat _TitleFormat;
    readonly TextFormat _StatisticsFormat;
    /// <summary>
    /// These sizes are read from application settings once, when the type is first initialised.
    /// </summary>
    static readonly Geometry _DefaultGeometry
      = new Geometry(new SizeM
        (Kaluza.Model.Properties.Settings.Default.DefaultDateTimeSheetItemWidth
        ,Kaluza.Model.Properties.Settings.Default.DefaultDateTimeSheetItemHeight));
    static readonly SizeM _MaximumSize
      = new SizeM(Kaluza.Model.Properties.Settings.Default.MaximumDateTimeSheetItemWidth
                 ,Kaluza.Model.Properties.Settings.Default.MaximumDateTimeSheetItemHeight);
    static readonly SizeM _MinimumSize
      = new SizeM(Kaluza.Model.Properties.Settings.Default.MinimumDateTimeSheetItemWidth
                 ,Kaluza.Model.Properties.Settings.Default.MinimumDateTimeSheetItemHeight);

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

    /// <summary>Gets or sets the format of the date time.</summary>
    ///
    /// <value>The format.</value>
    public DateTimeFormat DateTimeFormat
    {
      get { return _DateTimeFormat; }
      set { _DateTimeFormat = value; }
    }

    /// <summary>Gets or sets the signature prefix.</summary>
    ///
    /// <value>The signature prefix.</value>
    public string SignaturePrefix
    {
      get { return _SignaturePrefix; }
      // There is no null check here; the constructor sets an empty string.
      set { _SignaturePrefix = value; }
    }

    /// <summary>Gets or sets the signature secondary text.</summary>
    ///
    /// <value>The signature secondary text.</value>
    public string SignatureBy
    {
      get { return _signatureBy; }
      // The same null rule applies as for SignaturePrefix.
      set { _signatureBy = value; }
    }

    internal string CanonicalGeometry
    {
      get { return _Geometry.Canonical; }
      // The canonical string is parsed against this type's default size.
      set { _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value); }
    }

    /// <summary>
    /// Gets the default size of an <see cref="DateTimeSheetItem"/> instance.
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

    /// <summary>Gets or sets the last update time.</summary>
    ///
    /// <value>The last update time.</value>
    public DateTime LastUpdate
    {
      get { return _LastUpdate; }
      set { _LastUpdate = value; }
    }

    /// <summary>Gets or sets the value of the highest enclosing layer containing the site.</summary>
    ///
    /// <value>The value of the highest enclosing layer containing the site.</value>
    public override int Layer
    {
      get { return _Geometry.Layer; }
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
    /// Gets the maximum height of an <see cref="DateTimeSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The maximum height.</value>
    public static double MaximumHeight
    {
      get { return _MaximumSize.Height; }
    }

    /// <summary>
    /// Gets the maximum width of an <see cref="DateTimeSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The maximum width.</value>
    public static double MaximumWidth
    {
      get { return _MaximumSize.Width; }
    }

    /// <summary>
    /// Gets the minimum height of an <see cref="DateTimeSheetItem"/> instance.
    /// </summary>
    ///
    /// <value>The minimum height.</value>
    public static double MinimumHeight
    {
      get { return _MinimumSize.Height; }
    }

    /// <summary>
    /// Gets the minimum width of an <see cref="DateTimeSheetItem"/> instance.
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

    /// <summary>Gets or sets the size of the item.</summary>
    ///
    /// <value>The size of the item.</value>
    public override SizeM Size
    {
      get { return _Geometry.Size; }
      // The range is checked before the geometry is replaced. An invalid size throws and the item
      // keeps its old geometry.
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
      // The title is applied only after validation succeeds, and the assignment goes through
      // Constrained.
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

    internal DateTimeSheetItem(SheetItemNode owner)
      : base(owner)
    {
      _AxisFormat = new TextFormat();
      // No flags are passed at construction, so selection and focus alignment depend on what the
      // BitField does with an empty set.
      _BitField = new BitField(new int[] { });
      // New stamps default to the long date-and-time format, with empty signature text.
      _DateTimeFormat = SELRODEX.Kaluza.Model.DateTimeFormat.LongDateTime;
      _SignaturePrefix = String.Empty;
      _signatureBy = String.Empty;
      _Geometry = _DefaultGeometry;
      _TextFormat = new TextFormat();
      _Title = String.Empty;
      _TitleFormat = new TextFormat();
      _StatisticsFormat = new TextFormat();
      // The defaults are copied into the item's own format instances, so later edits stay local to
      // this item.
      DefaultAxisFormat.CopyTo(_AxisFormat);
      DefaultTextFormat.CopyTo(_TextFormat);
      DefaultTitleFormat.CopyTo(_TitleFormat);
      DefaultStatisticsFormat.CopyTo(_StatisticsFormat);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DateTimeSheetItem"/> class.
    /// </summary>
    public DateTimeSheetItem()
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

    /// <summary>Makes a deep copy to other <see cref="DateTimeSheetItem"/>.</summary>
    ///
    /// <remarks>Copies the members of this item to the specified <paramref name="other"/>
    /// item. The value of the other's <see cref="SheetItem.Owner"/> property is not changed.</remarks>
    ///
    /// <param name="other">The <see cref="DateTimeSheetItem"/> to copy to.</param>
    public void CopyTo(DateTimeSheetItem other)
    {
      if (other == null) { throw new ArgumentNullException("other"); }

      // The formats are copied into the target's readonly instances, and the value members are
      // assigned directly. The owner of the target is left untouched.
      _AxisFormat.CopyTo(other._AxisFormat);
      _BitField.CopyTo(other._BitField);
      other._DateTimeFormat = _DateTimeFormat;
      other._SignaturePrefix = _SignaturePrefix;
      other._signatureBy = _signatureBy;
      other._Geometry = _Geometry;
      // The timestamp is copied too, so a copy compares equal to its source until either one is
      // updated.
      other._LastUpdate = _LastUpdate;
      _TextFormat.CopyTo(other._TextFormat);
      other._Title = _Title;
      _TitleFormat.CopyTo(other._TitleFormat);
      _StatisticsFormat.CopyTo(other._StatisticsFormat);
    }

    /// <summary>Check for equality of <see cref="DateTimeSheetItem"/>.</summary>
    ///
    /// <remarks>Checks all the members of this item against the specified <paramref name="other"/>
    /// item for deep equality.</remarks>
    ///
    /// <param name="other">The other <see cref="DateTimeSheetItem"/> to check against.</param>
    public bool Equals(DateTimeSheetItem other)
    {
      // LastUpdate takes part in equality. Two stamps that differ only in their update time are
      // not equal.
      return other != null
        && Object.Equals(_AxisFormat, other._AxisFormat)
        && Object.Equals(_BitField, other._BitField)
        && Object.Equals(_DateTimeFormat, other._DateTimeFormat)
        && Object.Equals(_SignaturePrefix, other._SignaturePrefix)
        && Object.Equals(_signatureBy, other._signatureBy)
        && Object.Equals(_Geometry, other._Geometry)
        && Object.Equals(_LastUpdate, other._LastUpdate)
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
      return Equals(obj as DateTimeSheetItem);
    }

    /// <summary>Checks for deep equality of <see cref="SheetItem"/></summary>
    ///
    /// <param name="other">The <see cref="SheetItem"/> to test equality. May be null.</param>
    ///
    /// <returns> true if other is of the same type as this object, and is equivalent at
    /// the highest level of this object, or false.</returns>
    public override bool Equals(SheetItem other)
    {
      return Equals(other as DateTimeSheetItem);
    }

    /// <summary>Serves as a hash function.</summary>
    ///
    /// <returns>A hash code for this object.</returns>
    public override int GetHashCode()
    {
      // This uses the same members as Equals.
      return base.GetHashCode()
        ^ _AxisFormat.GetHashCode()
        ^ _BitField.GetHashCode()
        ^ _DateTimeFormat.GetHashCode()
        ^ (_SignaturePrefix == null ? 0 : _SignaturePrefix.GetHashCode())
        ^ (_signatureBy == null ? 0 : _signatureBy.GetHashCode())
        ^ _Geometry.GetHashCode()
        ^ _LastUpdate.GetHashCode()
        ^ _TextFormat.GetHashCode()
        ^ _Title.GetHashCode()
        ^ _TitleFormat.GetHashCode()
        ^ _StatisticsFormat.GetHashCode();
    }

    /// <summary>
    /// Gets the maximum height of an <see cref="DateTimeSheetItem"/> instance.
    /// </summary>
    ///
    /// <returns>The maximum height.</returns>
    public override double GetMaximumHeight()
    {
      return _MaximumSize.Height;
    }

    /// <summary>
    /// Gets the maximum width of an <see cref="DateTimeSheetItem"/> instance.
    /// </summary>
    ///
    /// <returns>The maximum width.</returns>
    public override double GetMaximumWidth()
    {
      return _MaximumSize.Width;
    }

    /// <summary>
    /// Gets the minimum height of an <see cref="DateTimeSheetItem"/> instance.
    /// </summary>
    ///
    /// <returns>The minimum height.</returns>
    public override double GetMinimumHeight()
    {
      return _MinimumSize.Height;
    }

    /// <summary>
    /// Gets the minimum width of an <see cref="DateTimeSheetItem"/> instance.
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
    /// <returns>true if it is a valid <see cref="DateTimeSheetItem"/> sheet item size, else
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
      // A clone must be attached to a non-null owner.
      if (owner == null) { throw new ArgumentNullException("owner"); }

      var result = new DateTimeSheetItem(owner);

      // CopyTo does the member copy, so members added there are cloned as well.
      CopyTo(result);

      return result;
    }
  }
}
