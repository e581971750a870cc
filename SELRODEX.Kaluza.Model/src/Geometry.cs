/*
 * Describes where and how large an item is drawn: its layer, page, location and size, plus a
 * default size used when a stored size cannot be read. Instances are treated as immutable. Each
 * CopySet method returns the same instance when the value is unchanged, and otherwise a copy with
 * one field replaced. Canonical and CreateFromCanonical convert to and from a semicolon-separated
 * invariant-culture string. Both the canonical text and the hash code are cached on first use,
 * which relies on the fields not changing afterwards.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Globalization;

namespace SELRODEX.Kaluza.Model {
    sealed class Geometry : IEquatable<Geometry> {

        public Geometry CopySetLayer(int value) {
            // Returns the same instance when nothing changes, so no copy is made; the other
            // CopySet methods follow the same pattern.
            if (Object.Equals(value, Layer)) { return this; }
            var result = Copy();
            result._Layer = value;
            return result;
        }

        public Geometry CopySetLocation(PointM value) {
            if (Object.Equals(value, Location)) { return this; }
            var result = Copy();
            result._Location = value;
            return result;
        }

        public Geometry CopySetPage(int value) {
            if (Object.Equals(value, Page)) { return this; }
            var result = Copy();
            result._Page = value;
            return result;
        }

        public Geometry CopySetSize(SizeM value) {
            if (Object.Equals(value, Size)) { return this; }
            var result = Copy();
            result._Size = value;
            return result;
        }

        public static Geometry CreateFromCanonical(SizeM size, string value) {
            // value must not be null, since it is split directly; missing or unreadable parts fall
            // back to defaults instead of throwing.
            return FromCanonical(size, value);
        }

        public bool Equals(Geometry other) {
            // DefaultSize is not compared, so two geometries differing only in their fallback size
            // are equal.
            return
                other != null &&
                Object.Equals(_Layer, other._Layer) &&
                Object.Equals(_Location, other._Location) &&
                Object.Equals(_Page, other._Page) &&
                Object.Equals(_Size, other._Size);
        }

        public override bool Equals(object obj) {
            return Equals(obj as Geometry);
        }
        
        public Geometry(SizeM size) {
            _DefaultSize = size;
            _Size = size;
        }

        public override int GetHashCode() {
            if (_HashCode == null) {
                // Computed once and cached; later calls return the stored value.
                _HashCode = _Layer.GetHashCode() ^ _Location.GetHashCode() ^ _Page.GetHashCode() ^ _Size.GetHashCode();
            }
            return _HashCode.Value;
        }

        public string Canonical {
          get {
            if (_Canonical == null) {
                _Canonical = ToCanonical();
            }
            return _Canonical;
          }
        }

        public SizeM DefaultSize {
          get {
            return _DefaultSize;
          }
        }

        public int Layer {
            get {
                return _Layer;
            }
        }

        public PointM Location {
            get {
                return _Location;
            }
        }

        public int Page {
            get {
                return _Page;
            }
        }

        public SizeM Size {
          get {
            return _Size;
          }
        }

        Geometry Copy() {
            // The copy starts without cached canonical text or hash, so both are recomputed for
            // its own values.
            var result = new Geometry(_DefaultSize);
            result._Layer = _Layer;
            result._Location = _Location;
            result._Page = _Page;
            result._Size = _Size;
            return result;
        }

        static Geometry FromCanonical(SizeM size, string value) {
            var result = new Geometry(size);
            var components = value.Split(new char[] { ';' });
            // Component order is layer;page;location;size, so index 1 is the page and index 2 the
            // location. For "3;1" the layer is 3, the page 1, the location PointM.Default and the
            // size the supplied default.
            result._Layer = Parse((components.Length >= 1) ? components[0] : string.Empty);
            result._Location = ParsePoint((components.Length >= 3) ? components[2] : string.Empty);
            result._Page = Parse((components.Length >= 2) ? components[1] : string.Empty);
            result._Size = ParseSize((components.Length >= 4) ? components[3] : string.Empty, size);
            return result;
        }

        static int Parse(string value) {
            int v;
            // Empty or unreadable text yields 0.
            if (Invariant.TryParse(value, out v)) { return v; }
            return 0;
        }

        static PointM ParsePoint(string value) {
            var components = value.Split(new char[] { ',' });
            double a, b;
            // Needs at least two comma-separated numbers; extra components are ignored, and
            // anything less gives PointM.Default.
            if (components.Length >= 2 && Invariant.TryParse(components[0], out a) && Invariant.TryParse(components[1], out b)) {
                return new PointM(a, b);
            }
            return PointM.Default;
        }

        static SizeM ParseSize(string value, SizeM def) {
            var components = value.Split(new char[] { ',' });
            double a, b;
            if (components.Length >= 2 && Invariant.TryParse(components[0], out a) && Invariant.TryParse(components[1], out b)) {
                return new SizeM(a, b);
            }
            return def;
        }

        /// <summary>
        /// The R format writes doubles so that they parse back to the same value; layer 1, page 2,
        /// location (10.5, 20) and size (100, 50) give "1;2;10.5,20;100,50".
        /// </summary>
        string ToCanonical() {
            // creates a string with four components describing this geometry,
            // separated by semi-colons (';'). The components are: layer,
            // page, location (x,y) and size (width,height)
            return string.Format(CultureInfo.InvariantCulture, "{0};{1};{2:R},{3:R};{4:R},{5:R}",
              Layer, Page, Location.X, Location.Y, Size.Width, Size.Height);
        }

        int _Layer;

        PointM _Location;

        int _Page;

        SizeM _Size;

        string _Canonical;

        /// <summary>
        /// Fixed at construction and carried into every copy; used only as the size fallback when
        /// parsing.
        /// </summary>
        readonly SizeM _DefaultSize;

        int? _HashCode;
    }
}
