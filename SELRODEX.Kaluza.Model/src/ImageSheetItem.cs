/*
 * A sheet item that holds image pixel data in a file cache item, together with its geometry, fit
 * style, title and text formats. Changes to layer, page, location or size replace the geometry
 * with the result of a CopySet call, and size is checked against minimum and maximum bounds read
 * from settings. Pixel data comes in through Write, which needs a FileCache found through the
 * owning node's sheet. It goes out through Read, which keeps a running read position that Rewind
 * resets. The two selection flags live in a BitField rather than in separate fields.
 */
using System;
using System.IO;
using System.Text;

using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.Model {
  public sealed class ImageSheetItem : SheetItem, IEquatable<ImageSheetItem> {
    // Gets a value indicating that the sheet item should be displayed with selection-based visual cues.
    private const int IS_SELECTED = 1;
    // Gets a value indicating that the visualization control(s) should assign focus to the sheet item when it is selected.
    private const int IS_ALIGN_FOCUS = 2;

    private readonly TextFormat _AxisFormat;
    /// <summary>
    /// Holds the IS_SELECTED and IS_ALIGN_FOCUS flags, which are the keys passed to Get and Set;
    /// CopyTo copies it into the target's own bit field.
    /// </summary>
    private readonly BitField _BitField;
    /// <summary>
    /// Set only by the constructor, from the owner chain; it is null for items built without an
    /// owner, and then Write throws.
    /// </summary>
    private FileCache _Cache;
    private FileCacheItem _CacheItem;
    private FitStyle _FitStyle;
    private Geometry _Geometry;
    private string _LastImportPath;
    /// <summary>
    /// Byte offset where the next Read starts; Read advances it and Rewind sets it back to 0.
    /// CopyTo does not copy it and equality ignores it, as it does _Revision.
    /// </summary>
    private int _ReadPosition;
    private int _Revision;
    private readonly TextFormat _TextFormat;
    private string _Title;
    private readonly TextFormat _TitleFormat;
    private readonly TextFormat _StatisticsFormat;

    /// <summary>
    /// Shared defaults and bounds, read from settings once when the type is initialized; every
    /// instance starts with _DefaultGeometry.
    /// </summary>
    private static readonly Geometry _DefaultGeometry = new Geometry(new SizeM(Settings.Default.DefaultImageSheetItemWidth,Settings.Default.DefaultImageSheetItemHeight));
    private static readonly SizeM _MaximumSize = new SizeM(Settings.Default.MaximumImageSheetItemWidth,Settings.Default.MaximumImageSheetItemHeight);
    private static readonly SizeM _MinimumSize = new SizeM(Settings.Default.MinimumImageSheetItemWidth,Settings.Default.MinimumImageSheetItemHeight);

    public ImageSheetItem() : this((SheetItemNode) null) {
    }

    public override TextFormat AxisFormat {
      get {
        return _AxisFormat;
      }
    }

    public override TextFormat StatisticsFormat {
      get {
        return _StatisticsFormat;
      }
    }

    public static SizeM DefaultSize {
      get {
        return _DefaultGeometry.Size;
      }
    }

    public FitStyle FitStyle {
      get {
        return _FitStyle;
      }
      set {
        _FitStyle = value;
      }
    }

    public override bool IsSelected {
      get {
        return _BitField.Get(IS_SELECTED);
      }
      set {
        _BitField.Set(IS_SELECTED,value);
      }
    }

    public override bool IsAlignFocus {
      get {
        return _BitField.Get(IS_ALIGN_FOCUS);
      }
      set {
        _BitField.Set(IS_ALIGN_FOCUS,value);
      }
    }

    public string LastImportPath {
      get {
        return _LastImportPath;
      }
      set {
        if (value == null) {
          throw new ArgumentNullException("value");
        }
        _LastImportPath=value;
      }
    }

    public override int Layer {
      get {
        return _Geometry.Layer;
      }
      set {
        _Geometry=_Geometry.CopySetLayer(value);
      }
    }

    public long Length {
      get {
        // No cache item means no pixel data, which is reported as length 0.
        return _CacheItem==null ? 0 : _CacheItem.Length;
      }
    }

    public override PointM Location {
      get {
        return _Geometry.Location;
      }
      set {
        _Geometry=_Geometry.CopySetLocation(value);
      }
    }

    public static double MaximumHeight {
      get {
        return _MaximumSize.Height;
      }
    }

    public static double MaximumWidth {
      get {
        return _MaximumSize.Width;
      }
    }

    public static double MinimumHeight {
      get {
        return _MinimumSize.Height;
      }
    }

    public static double MinimumWidth {
      get {
        return _MinimumSize.Width;
      }
    }

    public override int Page {
      get {
        return _Geometry.Page;
      }
      set {
        _Geometry=_Geometry.CopySetPage(value);
      }
    }

    public int Revision {
      get {
        return _Revision;
      }
    }

    public override SizeM Size {
      get {
        return _Geometry.Size;
      }
      set {
        // Bounds are inclusive on both sides; with a minimum of 1×1 and a maximum of 10×10, for
        // instance, a size of 10×0.5 is rejected because of its height.
        if (!CheckSize(value)) {
          throw new ArgumentOutOfRangeException("value");
        }
        _Geometry=_Geometry.CopySetSize(value);
      }
    }

    public override TextFormat TextFormat {
      get {
        return _TextFormat;
      }
    }

    public override string Title {
      get {
        return _Title;
      }
      set {
        // IsValidTitle returns the exception to throw, or null when the title is acceptable; the
        // assignment itself is handed to the inherited Constrained helper as a delegate.
        var e=IsValidTitle(value);
        if (e!=null) {
          throw e;
        }
        Constrained(this,a => a._Title=value);
      }
    }

    public override TextFormat TitleFormat {
      get {
        return _TitleFormat;
      }
    }

    public override void Accept(ISheetItemVisitor visitor) {
      visitor.Visit(this);
    }

    public override bool CheckSize(SizeM size) {
      return IsValidSize(size);
    }

    public void CopyTo(ImageSheetItem other) {
      if (other==null) {
        throw new ArgumentNullException("other");
      }
      // Formats and flags are copied into the target's own instances, while the cache item
      // reference is shared, so both items then read the same cached file. The target keeps its
      // own cache, revision and read position.
      _AxisFormat.CopyTo(other._AxisFormat);
      _BitField.CopyTo(other._BitField);
      other._CacheItem=_CacheItem;
      other._FitStyle=_FitStyle;
      other._Geometry=_Geometry;
      other._LastImportPath=_LastImportPath;
      _TextFormat.CopyTo(other._TextFormat);
      other._Title=_Title;
      _TitleFormat.CopyTo(other._TitleFormat);
      _StatisticsFormat.CopyTo(other._StatisticsFormat);
    }

    public bool Equals(ImageSheetItem other) {
      // Equality covers formats, flags, cache item, fit style, geometry, import path and title,
      // but not the cache, revision or read position.
      return other!=null&&Equals(_AxisFormat,other._AxisFormat)&&Equals(_BitField,other._BitField)&&Equals(_CacheItem,other._CacheItem)&&Equals(_FitStyle,other._FitStyle)&&Equals(_Geometry,other._Geometry)&&Equals(_LastImportPath,other._LastImportPath)&&Equals(_TextFormat,other._TextFormat)&&Equals(_Title,other._Title)&&Equals(_TitleFormat,other._TitleFormat)&&Equals(_StatisticsFormat,other._StatisticsFormat);
    }

    public override bool Equals(object obj) {
      return Equals(obj as ImageSheetItem);
    }

    public override bool Equals(SheetItem other) {
      return Equals(other as ImageSheetItem);
    }

    public override int GetHashCode() {
      return base.GetHashCode()^_AxisFormat.GetHashCode()^_BitField.GetHashCode()^(_CacheItem==null ? 0 : _CacheItem.GetHashCode())^_FitStyle.GetHashCode()^_Geometry.GetHashCode()^_LastImportPath.GetHashCode()^_TextFormat.GetHashCode()^_Title.GetHashCode()^_TitleFormat.GetHashCode()^_StatisticsFormat.GetHashCode();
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

    public static bool IsValidSize(SizeM size) {
      return size.Height<=_MaximumSize.Height&&size.Width<=_MaximumSize.Width&&size.Height>=_MinimumSize.Height&&size.Width>=_MinimumSize.Width;
    }

    /// <summary>
    /// With no cache item this returns 0 without touching buffer. Otherwise the item is reopened on
    /// every call and read from _ReadPosition; with a 10000-byte item and a 4096-byte buffer, calls
    /// can return 4096, 4096 and 1808, then 0 until Rewind.
    /// </summary>
    public int Read(byte[] buffer) {
      if (_CacheItem==null) {
        return 0;
      }
      using (var stream = _CacheItem.OpenRead(buffer.Length)) {
        stream.Seek(_ReadPosition,SeekOrigin.Begin);
        var length = stream.Read(buffer,0,buffer.Length);
        _ReadPosition+=length;
        return length;
      }
    }

    public void Rewind() {
      // Use this when the visualization control indicates that it wants pixel data from the beginning.
      _ReadPosition=0;
    }

    public override string ToString() {
      var sb = new StringBuilder();
      sb.Append("Length = ");
      sb.Append(Length);
      return sb.ToString();
    }

    // The caller has to be sure that an instance of length width*height*3 is passed.
    public void Write(byte[] buffer) {
      if (_Cache==null) {
        throw new InvalidOperationException("cannot call Write for an unowned ImageSheetItem");
      }
      // Create a new cache item.
      // However, FileCache.Create doesn't really clean up after itself if there's an exception and so the cache item is not automatically deleted.
      // PERHAPS the ImageSheetItem should have an explicit locking mechanism so the owner doesn't have to swap versions out and try to manage old cache items.
      var item = _Cache.Create(null,"image",null);
      // Write the data.
      using (var stream = new FileStream(item.FullName,FileMode.Truncate,FileAccess.Write,FileShare.Read)) {
        // The file is opened with FileMode.Truncate, which requires it to exist, so this relies on
        // Create having made it. Because each Write goes to a new cache item, copies that share
        // the previous item keep their data.
        stream.Write(buffer,0,buffer.Length);
        // Upon successfully writing the data, increment the revision.
        ++_Revision;
      }
      // The new item replaces the old one only after the stream is closed; if stream.Write throws,
      // neither the revision nor the cache item changes.
      _CacheItem=item;
    }

    internal BitField BitField {
      get {
        return _BitField;
      }
    }

    internal FileCacheItem CacheItem {
      get {
        return _CacheItem;
      }
      set {
        _CacheItem=value;
      }
    }

    internal string CanonicalGeometry {
      get {
        return _Geometry.Canonical;
      }
      set {
        // The canonical string is turned back into a Geometry, with the default geometry's
        // DefaultSize passed along.
        _Geometry=Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize,value);
      }
    }

    internal override SheetItem Clone(SheetItemNode owner) {
      if (owner==null) {
        throw new ArgumentNullException("owner");
      }
      // The clone is built for the new owner first, so it picks up that owner's cache; CopyTo then
      // fills in the rest of the state.
      var clone = new ImageSheetItem(owner);
      CopyTo(clone);
      return clone;
    }

    internal ImageSheetItem(SheetItemNode owner) : base(owner) {
      FileCache cache = null;
      // Any link in the owner chain may be null, and a missing link leaves the item without a
      // cache.
      if (owner!=null&&owner.Sheet!=null&&owner.Sheet._Owner!=null&&owner.Sheet._Owner.Analysis!=null) {
        cache=owner.Sheet._Owner.Analysis.Model.Cache;
      }
      _AxisFormat=new TextFormat();
      _BitField=new BitField(new int[0]);
      _Cache=cache;
      _FitStyle=FitStyle.MaintainAspectRatio;
      _Geometry=_DefaultGeometry;
      _LastImportPath=string.Empty;
      _TextFormat=new TextFormat();
      _Title=string.Empty;
      _TitleFormat=new TextFormat();
      _StatisticsFormat=new TextFormat();
      // Each item gets its own format objects, filled from the inherited defaults, instead of
      // holding references to the defaults themselves.
      DefaultAxisFormat.CopyTo(_AxisFormat);
      DefaultTextFormat.CopyTo(_TextFormat);
      DefaultTitleFormat.CopyTo(_TitleFormat);
      DefaultStatisticsFormat.CopyTo(_StatisticsFormat);
    }
  }
}
