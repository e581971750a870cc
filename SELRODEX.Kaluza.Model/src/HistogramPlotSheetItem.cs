/*
 * Holds the model state of one histogram plot on a sheet, bound to a data set of the owning
 * protocol. On/off options live as bit masks in one BitField, and the rest sits in its own fields:
 * text formats, axis, geometry, gate lists and Y-axis scaling. Setters that change plotted content
 * pass through the inherited Constrained helper, while most title and display flags write the
 * BitField directly. Clone and CopyTo rebuild the state in another owner or data set, finding each
 * gate again by name in the target protocol. Equals and GetHashCode compare the item field by
 * field.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Windows.Media;

using SELRODEX.Kaluza.Core;

using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.Model {
  [Serializable]
  public sealed class HistogramPlotSheetItem: TransformationPlotSheetItem, IEquatable<HistogramPlotSheetItem>, IScalesYAxis {
    /// <summary>
    /// Takes the protocol from the base class built on owner, then settles which data set to bind
    /// to before any other field is set.
    /// </summary>
    internal HistogramPlotSheetItem(SheetItemNode owner, DataSetRef ds): base(owner) {
      if (ds != null) {
        // A data set was given but the base class gives no protocol to resolve it in, so the
        // constructor refuses.
        if (this.Protocol == null) {
          throw new ArgumentException("if owner is null, then ds must be null");
        }
        // The data set belongs to another protocol. It is replaced by the data set at the same
        // Index in this protocol, or by this protocol's Default when that index does not exist.
        if (!System.Object.ReferenceEquals(this.Protocol, ds.Owner.Owner)) {  // working with a different protocol
          ds = this.Protocol.DataSetRefs.Find(ds.Index) ?? this.Protocol.DataSetRefs.Default;
        }
      } else if (this.Protocol != null) {
        ds = this.Protocol.DataSetRefs.Default;
      }

      _Annotations = new AnnotationList(this);
      _Lines = new LineItemList(this);
      _Axis = new PlotAxis<HistogramPlotSheetItem>(this, i => i._Axis);
      _AxisFormat = new TextFormat();
      // Lists the flags that start on. When DefaultIsHighContrast is false, the 0 entry adds no
      // bit. Flags not listed start off, such as IS_SELECTED, SHOW_GRID and USE_CUSTOM_TITLE.
      // Because HIDE_THE_ALL_ITEM is off, ShowTheAllItem starts true.
      _BitField = new BitField(new int[] {
        CLIP_HIGH_LOW_CHANNELS,
        COMPUTE_Y_AXIS_MAXIMUM,
        DefaultIsHighContrast ? IS_HIGH_CONTRAST : 0,
        SHOW_INPUT_GATE_NAME_IN_TITLE,
        SHOW_STATISTICS,
        SHOW_TICK_MARKS,
        SHOW_TRANSFORMATION_DESCRIPTION,
        SHOW_Y_AXIS_LABEL,
        SMOOTH_DATA,
        IS_VISIBLE
      });
      _ColorMode = ColorMode.Event;
      _DataSetRef = ds;
      _Geometry = _DefaultGeometry;
      _Statistics = new PopulationStatistics();
      _TextFormat = new TextFormat();
      _Title = String.Empty;
      _TitleFormat = new TextFormat();
      _VisibleGates = new PlotGateList<HistogramPlotSheetItem>(this, a => a._VisibleGates, a => null);
      _YAxisScale = BinScale.Count;
      _StatisticsFormat = new TextFormat();
      _SmoothLevel = 3;
      // Opacity is a byte, so 180 sits in the 0–255 range.
      this.Opacity = 180;

      _ColorEventEnabled = false;
      _ColorEventList = new PlotGateList<HistogramPlotSheetItem>(this, a => a._ColorEventList, a => null);
      // Copies the shared defaults into this item's own new TextFormat objects, so later edits to
      // one item's formats leave the defaults unchanged.
      DefaultAxisFormat.CopyTo(_AxisFormat);
      DefaultTextFormat.CopyTo(_TextFormat);
      DefaultTitleFormat.CopyTo(_TitleFormat);
      DefaultStatisticsFormat.CopyTo(_StatisticsFormat);

      // The display-event type starts at All, and the percentage and count come from application
      // settings.
      _DisplayEventInfo = new DisplayEventInfo();
      _DisplayEventInfo.Type = DisplayEventType.All;
      _DisplayEventInfo.Percentage = Properties.Settings.Default.DefaultDisplayEventPercentage;
      _DisplayEventInfo.Count = Properties.Settings.Default.DefaultDisplayEventCount;
    }

    public bool ColorEventEnabled {
      get { return _ColorEventEnabled; }
      set { _ColorEventEnabled = value; }
    }

    public IPlotGateList ColorEventList {
      get { return _ColorEventList; }
    }

    /// <summary>
    /// Each mask is a distinct single bit, from 1 &lt;&lt; 0 up to 1 &lt;&lt; 17, in _BitField.
    /// Adding a flag needs an unused bit. HIDE_THE_ALL_ITEM is stored inverted; see ShowTheAllItem.
    /// </summary>
    private const int IS_SELECTED = 1 << 0;
    private const int CLIP_HIGH_LOW_CHANNELS = 1 << 1;
    private const int COMPUTE_Y_AXIS_MAXIMUM = 1 << 2;
    private const int SHOW_DATA_SET_NAME_IN_TITLE = 1 << 3;
    private const int SHOW_GRID = 1 << 4;
    private const int SHOW_INPUT_GATE_NAME_IN_TITLE = 1 << 5;
    private const int SHOW_STATISTICS = 1 << 6;
    private const int SHOW_TICK_MARKS = 1 << 7;
    private const int SHOW_TRANSFORMATION_DESCRIPTION = 1 << 8;
    private const int SHOW_TRANSFORMATION_NAME = 1 << 9;
    private const int SHOW_TRANSFORMATION_SCALE = 1 << 10;
    private const int SHOW_Y_AXIS_LABEL = 1 << 11;
    private const int SMOOTH_DATA = 1 << 12;
    private const int USE_CUSTOM_TITLE = 1 << 13;
    private const int IS_HIGH_CONTRAST = 1 << 14;
    private const int IS_VISIBLE = 1 << 15;
    private const int HIDE_THE_ALL_ITEM = 1 << 16;
    private const int IS_ALIGN_FOCUS = 1 << 17;

    private AnnotationList _Annotations;
    private LineItemList _Lines;
    private PlotAxis<HistogramPlotSheetItem> _Axis;
    /// <summary>
    /// These formats are readonly. CopyTo and the constructor write into them rather than replace
    /// them, so outside holders of the reference see the new values.
    /// </summary>
    private readonly TextFormat _AxisFormat;
    private readonly BitField _BitField;
    private ColorMode _ColorMode;
    private DataSetRef _DataSetRef;
    private Geometry _Geometry;
    private Gate _InputGate;
    private PopulationStatistics _Statistics;
    private readonly TextFormat _TextFormat;
    private string _Title;
    private readonly TextFormat _TitleFormat;
    private readonly TextFormat _StatisticsFormat;
    private PlotGateList<HistogramPlotSheetItem> _VisibleGates;
    private double _YAxisMaximum;
    private double _YAxisMinimum;
    private BinScale _YAxisScale;
    private int _SmoothLevel;

    private bool _ColorEventEnabled;
    private PlotGateList<HistogramPlotSheetItem> _ColorEventList;
    private DisplayEventInfo _DisplayEventInfo;

    /// <summary>
    /// Read once from settings when the type is first used. The bounds apply to every histogram
    /// item through IsValidSize.
    /// </summary>
    private static readonly Geometry _DefaultGeometry = new Geometry(new SizeM(Settings.Default.DefaultHistogramPlotSheetItemWidth, Settings.Default.DefaultHistogramPlotSheetItemHeight));
    private static readonly SizeM _MaximumSize = new SizeM(Settings.Default.MaximumHistogramPlotSheetItemWidth, Settings.Default.MaximumHistogramPlotSheetItemHeight);
    private static readonly SizeM _MinimumSize = new SizeM(Settings.Default.MinimumHistogramPlotSheetItemWidth, Settings.Default.MinimumHistogramPlotSheetItemHeight);

    public override AnnotationList Annotations {
      get { return _Annotations; }
    }
    public override LineItemList Lines {
      get { return _Lines; }
    }
    public IPlotAxis Axis {
      get { return _Axis; }
    }
    public override TextFormat AxisFormat {
      get { return _AxisFormat; }
    }
    public bool ClipHighLowChannels {
      get { return _BitField.Get(CLIP_HIGH_LOW_CHANNELS); }
      // Goes through Constrained, as do ColorMode, ComputeYAxisMaximum, ShowGrid, SmoothData,
      // IsVisible and the Y-axis values. Flags such as ShowStatistics and the title options write
      // the BitField directly.
      set { Constrained(this, a => a._BitField.Set(CLIP_HIGH_LOW_CHANNELS, value)); }
    }
    public ColorMode ColorMode {
      get { return _ColorMode; }
      set { Constrained(this, a => a._ColorMode = value); }
    }
    public byte Opacity { get; set; }
    public bool ComputeYAxisMaximum {
      get { return _BitField.Get(COMPUTE_Y_AXIS_MAXIMUM); }
      set { Constrained(this, a => a._BitField.Set(COMPUTE_Y_AXIS_MAXIMUM, value)); }
    }
    /// <summary>
    /// Checks run in order: the value must be non-null, the item must already have a data set (and
    /// so a protocol), and the value must come from this item's protocol.
    /// </summary>
    public override DataSetRef DataSetRef {
      get { return _DataSetRef; }
      set {
        if (value == null) {
          throw new ArgumentNullException("value");
        }

        if (_DataSetRef == null) {  // does not belong to a protocol yet
          throw new ArgumentException("this sheet item does not belong to a protocol");
        }

        if (!Object.ReferenceEquals(this.Protocol, value.Owner.Owner)) {
          throw new ArgumentException("value does not belong to the same protocol as this sheet item");
        }

        // The old reference is kept so that measurements for the axis's measurement name can be
        // moved from the old data set's protocol. The target is read from _DataSetRef after
        // Constrained runs, so it is whatever value Constrained left there.
        DataSetRef old = _DataSetRef;
        Constrained(this, a => a._DataSetRef = value);
        Protocol.TransferMeasurements(old.Protocol, _DataSetRef.Protocol, _Axis.MeasurementName);
      }
    }
    public static SizeM DefaultSize {
      get { return _DefaultGeometry.Size; }
    }
    public override IEnumerable<ISelectable> Elements {
      get {
        // Visible gates, annotations and lines form one selectable sequence. Union drops any
        // element that appears twice.
        return _VisibleGates.Cast<ISelectable>().Union(_Annotations.Cast<ISelectable>()).Union(_Lines.Cast<ISelectable>());
      }
    }
    public override Gate InputGate {
      get { return _InputGate; }
      set {
        // A null value clears the input gate without any protocol check. A non-null gate must be
        // owned by this item's protocol.
        if (value != null && !this.Protocol.OwnsGate(value)) {
          throw new ArgumentException("value does not belong to the same protocol as this sheet item");
        }

        Constrained(this, a => a._InputGate = value);
      }
    }
    public override bool IsHighContrast {
      get { return _BitField.Get(IS_HIGH_CONTRAST); }
      set { _BitField.Set(IS_HIGH_CONTRAST, value); }
    }
    public override bool IsSelected {
      get { return _BitField.Get(IS_SELECTED); }
      set { _BitField.Set(IS_SELECTED, value); }
    }
    public override bool IsAlignFocus {
        get { return _BitField.Get(IS_ALIGN_FOCUS); }
        set { _BitField.Set(IS_ALIGN_FOCUS, value); }
    }
    public override int Layer {
      get { return _Geometry.Layer; }
      // Geometry is replaced with a copy that carries the new layer; the current one is not
      // changed in place. Location, Page and Size work the same way.
      set { _Geometry = _Geometry.CopySetLayer(value); }
    }
    public override PointM Location {
      get { return _Geometry.Location; }
      set { _Geometry = _Geometry.CopySetLocation(value); }
    }

    public override DisplayEventInfo DisplayEventInfo {
      get { return _DisplayEventInfo; }
      set {
        Constrained(this, a => a._DisplayEventInfo = value);
      }
    }
    public static double MaximumHeight {
      get { return _MaximumSize.Height; }
    }
    public static double MaximumWidth {
      get { return _MaximumSize.Width; }
    }
    public static double MinimumHeight {
      get { return _MinimumSize.Height; }
    }
    public static double MinimumWidth {
      get { return _MinimumSize.Width; }
    }
    public override int Page {
      get { return _Geometry.Page; }
      set { _Geometry = _Geometry.CopySetPage(value); }
    }
    public override bool ShowDataSetNameInTitle {
      get { return _BitField.Get(SHOW_DATA_SET_NAME_IN_TITLE); }
      set { _BitField.Set(SHOW_DATA_SET_NAME_IN_TITLE, value); }
    }
    public bool ShowGrid {
      get { return _BitField.Get(SHOW_GRID); }
      set { Constrained(this, a => a._BitField.Set(SHOW_GRID, value)); }
    }
    public override bool ShowInputGateNameInTitle {
      get { return _BitField.Get(SHOW_INPUT_GATE_NAME_IN_TITLE); }
      set { _BitField.Set(SHOW_INPUT_GATE_NAME_IN_TITLE, value); }
    }
    public override bool ShowStatistics {
      get { return _BitField.Get(SHOW_STATISTICS); }
      set { _BitField.Set(SHOW_STATISTICS, value); }
    }
    public override bool ShowTheAllItem {
      // The bit stores the opposite of this property. A cleared bit, the initial state, means the
      // All item is shown.
      get { return !_BitField.Get(HIDE_THE_ALL_ITEM); }
      set { _BitField.Set(HIDE_THE_ALL_ITEM, !value); }
    }
    public bool ShowTickMarks {
      get { return _BitField.Get(SHOW_TICK_MARKS); }
      set { _BitField.Set(SHOW_TICK_MARKS, value); }
    }
    public override bool ShowTransformationDescriptionInTitle {
      get { return _BitField.Get(SHOW_TRANSFORMATION_DESCRIPTION); }
      set { _BitField.Set(SHOW_TRANSFORMATION_DESCRIPTION, value); }
    }
    public override bool ShowTransformationNameInTitle {
      get { return _BitField.Get(SHOW_TRANSFORMATION_NAME); }
      set { _BitField.Set(SHOW_TRANSFORMATION_NAME, value); }
    }
    public override bool ShowTransformationScaleInTitle {
      get { return _BitField.Get(SHOW_TRANSFORMATION_SCALE); }
      set { _BitField.Set(SHOW_TRANSFORMATION_SCALE, value); }
    }
    public bool ShowYAxisLabel {
      get { return _BitField.Get(SHOW_Y_AXIS_LABEL); }
      set { _BitField.Set(SHOW_Y_AXIS_LABEL, value); }
    }
    public override SizeM Size {
      get { return _Geometry.Size; }
      set {
        // The bounds are inclusive, via IsValidSize. For example, if the maximum width is 10, a
        // width of 10 is accepted and 10.1 throws.
        if (!CheckSize(value)) {
          throw new ArgumentOutOfRangeException("value");
        }

        _Geometry = _Geometry.CopySetSize(value);
      }
    }
    public bool SmoothData {
      get { return _BitField.Get(SMOOTH_DATA); }
      set { Constrained(this, a => a._BitField.Set(SMOOTH_DATA, value)); }
    }
    public int SmoothLevel {
        get { return _SmoothLevel; }
        set { _SmoothLevel = value; }
    }
    public bool IsVisible {
      get { return _BitField.Get(IS_VISIBLE); }
      set { Constrained(this, a => a._BitField.Set(IS_VISIBLE, value)); }
    }
    public override PopulationStatistics Statistics {
      get { return _Statistics; }
    }
    public override TextFormat TextFormat {
      get { return _TextFormat; }
    }
    public override string Title {
      get { return _Title; }
      set {
        Exception e;
        // IsValidTitle returns the exception instead of throwing it. A null result means the title
        // is acceptable.
        if ((e = IsValidTitle(value)) != null) {
          throw e;
        }

        Constrained(this, a => a._Title = value);
      }
    }
    public override TextFormat TitleFormat {
      get { return _TitleFormat; }
    }
    public override TextFormat StatisticsFormat {
      get { return _StatisticsFormat; }
    }
    public override bool UseCustomTitle {
      get { return _BitField.Get(USE_CUSTOM_TITLE); }
      set { _BitField.Set(USE_CUSTOM_TITLE, value); }
    }
    public override IPlotGateList VisibleGates {
      get { return _VisibleGates; }
    }
    public double YAxisMaximum {
      get { return _YAxisMaximum; }
      set { Constrained(this, a => a._YAxisMaximum = value); }
    }
    public double YAxisMinimum {
      get { return _YAxisMinimum; }
      set { Constrained(this, a => a._YAxisMinimum = value); }
    }
    public BinScale YAxisScale {
      get { return _YAxisScale; }
      set { Constrained(this, a => a._YAxisScale = value); }
    }

    public override void Accept(ISheetItemVisitor visitor) {
      visitor.Visit(this);
    }

    public override bool CheckSize(SizeM size) {
      return IsValidSize(size);
    }

    /// <summary>
    /// Overwrites other with this item's settings, rebinding it to destinationDataSet. Gates are
    /// found by name in that data set of the destination's protocol. A missing input gate or
    /// visible gate throws partway through. Fields copied before the throw remain changed in other.
    /// </summary>
    public void CopyTo(HistogramPlotSheetItem other, DataSetRef destinationDataSet) {
      if (other == null) {
        throw new ArgumentNullException("other");
      }
      if (destinationDataSet == null) {
        throw new ArgumentNullException("destinationDataSet");
      }
      Protocol otherProtocol = destinationDataSet.Owner.Owner;

      _Annotations.CopyTo(other._Annotations);
      _AxisFormat.CopyTo(other._AxisFormat);
      _BitField.CopyTo(other._BitField);
      _Lines.CopyTo(other._Lines);
      ZoomMarkers.CopyTo(other.ZoomMarkers);
      other._ColorMode = _ColorMode;
      other._DataSetRef = destinationDataSet;
      other._Geometry = _Geometry;

      other._ColorEventEnabled = _ColorEventEnabled;
      // Color-event gates with no same-named gate in the destination data set are dropped
      // silently, unlike input and visible gates.
      other._ColorEventList.Clear();
      Gate copiedGate;
      foreach (Gate gate in _ColorEventList) {
        if ((copiedGate = otherProtocol.Gates.Find(destinationDataSet, gate.Name)) != null) {
          other._ColorEventList.Add(copiedGate);
        }
      }

      _Axis.CopyTo(other._Axis);

      // Reset first, so that when the source has no input gate, other also ends with none.
      other._InputGate = null;
      if (_InputGate != null) {
        other._InputGate = otherProtocol.Gates.Find(destinationDataSet, _InputGate.Name);
        if (other._InputGate == null) {
          throw new ArgumentException("input gate does not exist in target data set");
        }
      }

      _Statistics.CopyTo(other._Statistics);
      _TextFormat.CopyTo(other._TextFormat);
      other._Title = _Title;
      _TitleFormat.CopyTo(other._TitleFormat);
      _StatisticsFormat.CopyTo(other._StatisticsFormat);
      // other's visible gates are cleared before refilling. If a lookup throws, other is left with
      // only the gates added so far.
      other._VisibleGates.Clear();
      Gate copy;
      foreach (Gate gate in _VisibleGates) {
        copy = otherProtocol.Gates.Find(destinationDataSet, gate.Name);
        if (copy == null) {
          throw new ArgumentException("visible gate does not exist in target protocol");
        }
        other._VisibleGates.Add(copy);
      }

      other._YAxisMaximum = _YAxisMaximum;
      other._YAxisMinimum = _YAxisMinimum;
      other._YAxisScale = _YAxisScale;
      other._SmoothLevel = _SmoothLevel;
      other.Opacity = this.Opacity;
      other._DisplayEventInfo = _DisplayEventInfo;
    }

    /// <summary>
    /// DataSetRef is compared only by index. Items bound to same-position data sets in different
    /// protocols can therefore be equal. The comparison does not include _ColorEventEnabled or
    /// _DisplayEventInfo.
    /// </summary>
    public bool Equals(HistogramPlotSheetItem other) {
      return other != null &&
             Object.Equals(_Annotations, other._Annotations) &&
             Object.Equals(_Axis, other._Axis) &&
             Object.Equals(_AxisFormat, other._AxisFormat) &&
             Object.Equals(_BitField, other._BitField) &&
             Object.Equals(_ColorMode, other._ColorMode) &&
             DataSetRef.IndexEquals(_DataSetRef, other._DataSetRef) &&
             Object.Equals(_Geometry, other._Geometry) &&
             Object.Equals(_InputGate, other._InputGate) &&
             Object.Equals(_Statistics, other._Statistics) &&
             Object.Equals(_TextFormat, other._TextFormat) &&
             Object.Equals(_Title, other._Title) &&
             Object.Equals(_TitleFormat, other._TitleFormat) &&
             Object.Equals(_VisibleGates, other._VisibleGates) &&
             Object.Equals(_ColorEventList, other._ColorEventList) &&
             Object.Equals(_YAxisMaximum, other._YAxisMaximum) &&
             Object.Equals(_YAxisMinimum, other._YAxisMinimum) &&
             Object.Equals(_YAxisScale, other._YAxisScale) &&
             Object.Equals(_StatisticsFormat, other._StatisticsFormat) &&
             Object.Equals(_SmoothLevel, other._SmoothLevel) &&
             Object.Equals(this.Opacity, other.Opacity) &&
             Object.Equals(_Lines, other._Lines);
    }
    /// <summary>
    /// Every Equals overload casts with as. Any other item type becomes null, and the typed Equals
    /// returns false for null.
    /// </summary>
    public override bool Equals(object obj) {
      return this.Equals(obj as HistogramPlotSheetItem);
    }
    public override bool Equals(PlotSheetItem other) {
      return this.Equals(other as HistogramPlotSheetItem);
    }
    public override bool Equals(SheetItem other) {
      return this.Equals(other as HistogramPlotSheetItem);
    }
    public override bool Equals(TransformationPlotSheetItem other) {
      return this.Equals(other as HistogramPlotSheetItem);
    }
    /// <summary>
    /// Mixes field hashes with XOR. The data set contributes only its Index, matching the
    /// index-based comparison in Equals. A null data set or input gate contributes 0.
    /// </summary>
    public override int GetHashCode() {
      return base.GetHashCode() ^
             _Annotations.GetHashCode() ^
             _Axis.GetHashCode() ^
             _AxisFormat.GetHashCode() ^
             _BitField.GetHashCode() ^
             _ColorMode.GetHashCode() ^
             (_DataSetRef == null ? 0 : _DataSetRef.Index.GetHashCode()) ^
             _Geometry.GetHashCode() ^
             (_InputGate == null ? 0 : _InputGate.GetHashCode()) ^
             _Statistics.GetHashCode() ^
             _TextFormat.GetHashCode() ^
             _Title.GetHashCode() ^
             _TitleFormat.GetHashCode() ^
             _VisibleGates.GetHashCode() ^
             _ColorEventList.GetHashCode() ^
             _YAxisMaximum.GetHashCode() ^
             _YAxisMinimum.GetHashCode() ^
             _YAxisScale.GetHashCode() ^
             _StatisticsFormat.GetHashCode() ^
             _Lines.GetHashCode();
    }

    public override double GetMaximumHeight() {
      return _MaximumSize.Height;
    }
    public override double GetMaximumWidth() {
      return _MaximumSize.Width;
    }
    public override double GetMinimumHeight() {
      return _MinimumSize.Height;
    }
    public override double GetMinimumWidth() {
      return _MinimumSize.Width;
    }
    /// <summary>
    /// A size is valid when both dimensions lie within the minimum and maximum settings, with both
    /// ends included. It is invalid as soon as any one dimension falls outside.
    /// </summary>
    public static bool IsValidSize(SizeM size) {
      return !(
        size.Height > _MaximumSize.Height ||
        size.Width > _MaximumSize.Width ||
        size.Height < _MinimumSize.Height ||
        size.Width < _MinimumSize.Width
      );
    }
    /// <summary>
    /// Builds an item with no owner and no data set. Its DataSetRef setter throws until it is built
    /// with an owner that has a protocol.
    /// </summary>
    public HistogramPlotSheetItem(): this(null, null) {}

    #region non-public

    internal BitField BitField {
      get { return _BitField; }
    }
    internal String CanonicalGeometry {
      get { return _Geometry.Canonical; }
      // Rebuilds the geometry from its canonical string form, passing the default geometry's
      // DefaultSize.
      set { _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value); }
    }

    /// <summary>
    /// Builds a new item under owner, whose constructor maps _DataSetRef into the owner's protocol
    /// by index. It then copies every setting. Each gate is found again through the owner's
    /// protocol, using that gate's own data set index and name.
    /// </summary>
    internal override SheetItem Clone(SheetItemNode owner) {
      if (owner == null) {
        throw new ArgumentNullException("owner");
      }

      HistogramPlotSheetItem sheetItem = new HistogramPlotSheetItem(owner, _DataSetRef);
      // Reaches the owner's protocol through the sheet. Every gate lookup below uses this
      // protocol, not the source item's protocol.
      Protocol protocol = owner.Sheet._Owner._Owner;

      _Annotations.CopyTo(sheetItem._Annotations);
      _Axis.CopyTo(sheetItem._Axis);
      _AxisFormat.CopyTo(sheetItem._AxisFormat);
      _BitField.CopyTo(sheetItem._BitField);
      _Lines.CopyTo(sheetItem._Lines);
      ZoomMarkers.CopyTo(sheetItem.ZoomMarkers);
      sheetItem._ColorMode = _ColorMode;
      sheetItem._Geometry = _Geometry;

      sheetItem._ColorEventEnabled = _ColorEventEnabled;
      Gate newGate;
      foreach (Gate colorGate in _ColorEventList) {
        // Unlike CopyTo, each gate keeps its own data set by index instead of moving to a single
        // destination data set. Color-event gates that are not found are skipped.
        if ((newGate = protocol.Gates.Find(protocol.DataSetRefs.Find(colorGate.DataSetRef.Index), colorGate.Name)) != null) {
          sheetItem._ColorEventList.Add(newGate);
        }
      }

      sheetItem._InputGate = null;
      if (_InputGate != null) {
        // A missing input gate makes the clone throw. The half-built copy is discarded, since it
        // is not returned.
        sheetItem._InputGate = protocol.Gates.Find(protocol.DataSetRefs.Find(_InputGate.DataSetRef.Index), _InputGate.Name);
        if (sheetItem._InputGate == null) {
          throw new ArgumentException("input gate does not exist in target protocol");
        }
      }

      _Statistics.CopyTo(sheetItem._Statistics);
      _TextFormat.CopyTo(sheetItem._TextFormat);
      sheetItem._Title = _Title;
      _TitleFormat.CopyTo(sheetItem._TitleFormat);
      _StatisticsFormat.CopyTo(sheetItem._StatisticsFormat);
      foreach (Gate gate in _VisibleGates) {
        Gate copyGate = protocol.Gates.Find(protocol.DataSetRefs.Find(gate.DataSetRef.Index), gate.Name);
        if (copyGate == null) {
          throw new ArgumentException("visible gate does not exist in target protocol");
        }
        sheetItem._VisibleGates.Add(copyGate);
      }

      sheetItem._SmoothLevel = _SmoothLevel;
      sheetItem._YAxisMaximum = _YAxisMaximum;
      sheetItem._YAxisMinimum = _YAxisMinimum;
      sheetItem._YAxisScale = _YAxisScale;
      sheetItem.Opacity = this.Opacity;
      sheetItem._DisplayEventInfo = _DisplayEventInfo;
      return sheetItem;
    }

    #endregion
    #region IPlotSheetItem methods

    /// <summary>
    /// Only X passes through the axis transform, because the histogram has a single measurement
    /// axis. Y is passed through unchanged.
    /// </summary>
    public override PointM LogicalToWorld(PointM logicalPoint) {
      return new PointM(Axis.LogicalToWorld(logicalPoint.X), logicalPoint.Y);
    }
    public override PointM WorldToLogical(PointM worldPoint) {
      return new PointM(Axis.WorldToLogical(worldPoint.X), worldPoint.Y);
    }

    #endregion

    public override IPlotAxis GetXAxis() {
      return _Axis;
    }

        /// <summary>
        /// Replaces the color-event gates with the given gates, in order, with no protocol check.
        /// If value is null, the list is already cleared when the foreach throws.
        /// </summary>
        public void SetColorEventList(List<Gate> value)
        {
            this._ColorEventList.Clear();
            foreach (Gate gate in value)
                this._ColorEventList.Add(gate);
        }
    }
}
