/*
 * Keeps an overlay sheet item's named markers in insertion order, with a case-insensitive name
 * index beside the list, so lookups and duplicate checks ignore letter case. A marker routes its
 * changes through its own Constrained. That method finds the marker's position in its collection
 * by reference and passes the change to the collection. The collection in turn hands it to
 * SheetItem.Constrained for the owning item. A marker no longer in its collection ignores such
 * changes. Renaming removes and re-adds the marker and all markers after it, keeping list and
 * index in step.
 */
namespace SELRODEX.Kaluza.Model
{
    using SELRODEX.Kaluza.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    public class OverlayMarkerCollection : IEnumerable<OverlayMarker>, IReadOnlyCollectionSource<OverlayMarker>, IEquatable<OverlayMarkerCollection>
    {
        public int Count { get { return _List.Count; } }
        public OverlayMarker this[int index] { get { return _List[index]; } }
        public static int MaximumCount { get { return _MaximumCount; } }
        public OverlaySheetItem Owner { get { return _Owner; } }
        public OverlayMarker Add(string name)
        {
            KaluzaMessage canAdd; if ((canAdd = CanAdd(name)) != null) { throw new KaluzaException(canAdd); }
            // Appends through the internal Add, so the new marker is last and is also entered in
            // the name index.
            Constrained(a => a.Add(new OverlayMarker(a, name)));
            return _List[_List.Count - 1];
        }
        public System.Collections.ObjectModel.ReadOnlyCollection<OverlayMarker> AsReadOnly() { return _List.AsReadOnly(); }
        /// <summary>
        /// Malformed names throw, while a full collection or a name already present in any letter
        /// case is returned as a message.
        /// </summary>
        public KaluzaMessage CanAdd(string name)
        {
            if (name == null) { throw new ArgumentNullException("name"); }
            if (name.Length == 0) { throw new ArgumentException("name is empty"); }
            if (name != name.Trim()) { throw new ArgumentException("name contains leading or trailing space"); }

            if (_List.Count >= _MaximumCount) { return ModelMessages.TooManyMarkers(); }
            if (Find(name) != null) { return ModelMessages.MarkerAlreadyExists(name); }
            return null;
        }
        public void CopyTo(OverlayMarkerCollection other)
        {
            if (other == null) { throw new ArgumentNullException("other"); }
            other.Clear();
            // Copies in list order; each new marker is created under the source name and then
            // given the source's flags, offset and coordinates.
            foreach (var marker in _List) { marker.CopyTo(other.Add(marker.Name)); }
        }
        public void Clear() { Constrained(a => { a._List.Clear(); a._Map.Clear(); }); }
        public override bool Equals(object obj) { return Equals(obj as OverlayMarkerCollection); }
        public bool Equals(OverlayMarkerCollection other)
        {
            if (other == null) { return false; }
            return _List.SequenceEqual(other);
        }
        public OverlayMarker Find(string name)
        {
            if (name == null) { return null; }
            OverlayMarker result = null;
            if (!_Map.TryGetValue(name, out result)) { return null; }
            return result;
        }
        public string GenerateNextName()
        {
            // Tries #1, #2 and so on up to #32767 and returns the first name not taken; with #1
            // and #3 present it returns #2.
            for (int n = 0; n < 0x7FFF; n++)
            {
                var name = Invariant.Format("#{0}", n + 1);
                if (Find(name) == null) { return name; }
            }
            throw new NotSupportedException("no gate names available");
        }
        public IEnumerator<OverlayMarker> GetEnumerator() { return _List.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public override int GetHashCode() { return _List.Aggregate(0, (hash, next) => hash ^= next.GetHashCode()); }
        public bool Remove(string name)
        {
            if (Find(name) != null)
            {
                // The lambda looks the marker up again on the collection it is given.
                Constrained(a => a.Remove(a.Find(name)));
                return true;
            }
            return false;
        }
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Count = "); builder.Append(_List.Count);
            return builder.ToString();
        }
        internal OverlayMarkerCollection(OverlaySheetItem owner)
        {
            _List = new List<OverlayMarker>();
            _Map = new Dictionary<string, OverlayMarker>(StringComparer.OrdinalIgnoreCase);
            _Owner = owner;
        }
        /// <summary>
        /// The index entry is written under the marker's current name and replaces any entry
        /// already stored under that name.
        /// </summary>
        internal void Add(OverlayMarker marker) { _List.Add(marker); _Map[marker.Name] = marker; }
        /// <summary>
        /// The index entry is removed under the current name, so a rename must call this before the
        /// name changes.
        /// </summary>
        internal void Remove(OverlayMarker marker) { _List.Remove(marker); _Map.Remove(marker.Name); }
        internal void Constrained(Action<OverlayMarkerCollection> action)
        {
            SheetItem.Constrained(_Owner, a => action.Invoke(a.Markers));
        }
        internal int FindInstance(OverlayMarker marker)
        {
            return _List.FindIndex(a => ((object)a) == ((object)marker));
        }
        private List<OverlayMarker> _List;
        /// <summary>
        /// Keyed by name without regard to case; holds the same markers as _List.
        /// </summary>
        private Dictionary<string, OverlayMarker> _Map;
        private OverlaySheetItem _Owner;
        private static readonly int _MaximumCount = Properties.Settings.Default.MaximumMarkersPerOverlaySheetItem;
    }
    public sealed class OverlayMarker : IEquatable<OverlayMarker>, ILinearCoordinates, ISelectable, IFiltableGate
    {
        public bool IsSelected
        {
            get { return _BitField.Get(IS_SELECTED); }
            set { Constrained(a => a._BitField.Set(IS_SELECTED, value)); }
        }
        public bool IsShownInStatsPane
        {
            get { return !_BitField.Get(HIDDEN_IN_STATS_PANE); }
            set { _BitField.Set(HIDDEN_IN_STATS_PANE, !value); }
        }
        public bool IsShownInStatsPaneForUIBinding { get; set; }
        public PointM LabelOffset
        {
            get { return _LabelOffset; }
            set { Constrained(a => a._LabelOffset = value); }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                KaluzaMessage canAdd; if ((canAdd = IsValidName(value)) != null) { throw new KaluzaException(canAdd); }
                // Find ignores case and the check compares by reference. A marker may therefore
                // take another casing of its own name, but not a name that another marker holds in
                // any casing.
                var marker = _Owner.Find(value);
                if (marker != null && marker != this) { throw new KaluzaException(ModelMessages.ValidationValueAlreadyExists()); }
                // The map is keyed by name, so the entry is removed under the old name and
                // re-added under the new one.
                // The markers after it are re-added in turn so the list keeps its order.
                Constrained(a =>
                {
                    // The markers after this one are captured before it is removed. Renaming #1 to
                    // A in [#1, #2, #3] gives [#2, #3, A], then re-adding #2 and then #3 gives [A,
                    // #2, #3].
                    var later = a._Owner.Skip(a._Owner.FindInstance(a) + 1).ToList();
                    a._Owner.Remove(a); a._Name = value; a._Owner.Add(a);
                    foreach (var next in later) { a._Owner.Remove(next); a._Owner.Add(next); }
                });
            }
        }
        public bool ShowName
        {
            get { return !_BitField.Get(HIDE_NAME); }
            set { Constrained(a => a._BitField.Set(HIDE_NAME, !value)); }
        }
        public OverlayMarkerCollection Owner { get { return _Owner; } }
        public double X0
        {
            get { return _X0; }
            set { Constrained(a => a._X0 = value); }
        }
        public double X1
        {
            get { return _X1; }
            set { Constrained(a => a._X1 = value); }
        }
        public double Y
        {
            get { return _Y; }
            set { Constrained(a => a._Y = value); }
        }
        public static bool AreNamesEqual(string left, string right)
        {
            return String.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }
        public void CopyTo(OverlayMarker other)
        {
            if (other == null) { throw new ArgumentNullException("other"); }
            // Each field is written through its own Constrained call, reading from this and
            // writing into the lambda's parameter. The name goes through the Name setter, so it is
            // validated and throws if another marker in the target collection already holds it.
            other.Constrained(a => _BitField.CopyTo(a._BitField));
            other.Constrained(a => a._LabelOffset = _LabelOffset);
            other.Name = _Name;
            other.Constrained(a => a._X0 = _X0);
            other.Constrained(a => a._X1 = _X1);
            other.Constrained(a => a._Y = _Y);
        }
        public bool Equals(OverlayMarker other)
        {
            // Names are compared with case here, unlike lookups in the collection, so markers
            // named Gate and gate are unequal.
            return other != null
                && object.Equals(this._BitField, other._BitField)
                && object.Equals(this._LabelOffset, other._LabelOffset)
                && object.Equals(this._Name, other._Name)
                && object.Equals(this._X0, other._X0)
                && object.Equals(this._X1, other._X1)
                && object.Equals(this._Y, other._Y);
        }
        public override bool Equals(object obj) { return Equals(obj as OverlayMarker); }
        public override int GetHashCode()
        {
            return _BitField.GetHashCode()
                ^ _LabelOffset.GetHashCode()
                ^ _Name.GetHashCode()
                ^ _X0.GetHashCode()
                ^ _X1.GetHashCode()
                ^ _Y.GetHashCode();
        }
        public static KaluzaMessage IsValidName(string value)
        {
            // Null throws; any other problem is returned as a message. Any character below 0x20,
            // an ASCII control character such as tab or newline, is rejected, while inner spaces
            // are allowed.
            if (value == null) { throw new ArgumentNullException("value"); }
            if (value.Length == 0) { return ModelMessages.ValidationEmpty(); }
            if (value != value.TrimStart()) { return ModelMessages.ValidationLeadingSpace(); }
            if (value != value.TrimEnd()) { return ModelMessages.ValidationTrailingSpace(); }
            foreach (var next in value)
            {
                int contains = next;
                if (contains < 0x20) { return ModelMessages.ValidationInvalidCharacters(); }
            }
            return null;
        }
        public void Normalize()
        {
            // Orders the bounds so X0 does not exceed X1: X0 = 5 and X1 = 2 become 2 and 5. A NaN
            // bound fails the comparison and is left unchanged.
            if (_X0 > _X1) { Constrained(a => { var temp = a._X0; a._X0 = a._X1; a._X1 = temp; }); }
        }
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("Name = "); builder.Append(Name);
            return builder.ToString();
        }
        internal BitField BitField { get { return _BitField; } }
        internal void Constrained(Action<OverlayMarker> action)
        {
            // An index of -1 means the marker is not in its collection, and the action is then
            // skipped. Otherwise the action runs on the marker at that position in the collection
            // that the owner's Constrained supplies.
            int index = _Owner.FindInstance(this);
            if (index >= 0)
            {
                _Owner.Constrained(a =>
                {
                    action.Invoke(a[index]);
                });
            }
        }
        internal OverlayMarker(OverlayMarkerCollection owner, string name)
        {
            _BitField = new BitField();
            _Name = name;
            _Owner = owner;
        }
        /// <summary>
        /// These are distinct bits in _BitField. HIDE_NAME and HIDDEN_IN_STATS_PANE are stored
        /// inverted, so a cleared bit means shown.
        /// </summary>
        private const int IS_SELECTED = 1;
        private const int HIDE_NAME = 2;
        private const int HIDDEN_IN_STATS_PANE = 4;
        private readonly BitField _BitField;
        private PointM _LabelOffset;
        private string _Name;
        private OverlayMarkerCollection _Owner;
        private double _X0;
        private double _X1;
        private double _Y;
    }
}
