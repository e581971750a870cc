using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Model {
    /// <summary>
    /// Represents a <see cref="SheetItem"/> comprising optional <see cref="Title"/> and
    /// <see cref="Text"/>.
    /// </summary>
    public sealed class TextSheetItem
        : SheetItem, IEquatable<TextSheetItem> {

        #region Public Properties

        /// <inheritdoc/>
        public override TextFormat AxisFormat {
            get { return _AxisFormat; }
        }

        /// <summary>
        /// Gets the default size of a <see cref="TextSheetItem"/>.
        /// </summary>
        /// <value>
        /// The default size of a <see cref="TextSheetItem"/>.
        /// </value>
        public static SizeM DefaultSize {
            // Both the constructor and CanonicalGeometry start from this same shared Geometry, so
            // every new item starts at this size.
            get { return _DefaultGeometry.Size; }
        }

        /// <summary>
        /// Gets the size of a QC signature <see cref="TextSheetItem"/>.
        /// </summary>
        /// <value>
        /// The size of a QC signature <see cref="TextSheetItem"/>.
        /// </value>
        public static SizeM QcSignSize {
            // The QC signature block is as wide as the widest allowed item and twice the minimum
            // height. For example, a maximum width of 500 and a minimum height of 20 give 500 by
            // 40.
            get { return _QcSignSize; }
        }

        /// <inheritdoc/>
        public override bool IsSelected {
            // Selection is stored as bit IS_SELECTED (1) of the shared BitField, which CopyTo and
            // Equals carry along with the other flags.
            get { return _BitField.Get(IS_SELECTED); }
            set { _BitField.Set(IS_SELECTED, value); }
        }

        /// <inheritdoc/>
        /// <value>
        /// <c>true</c> if the text is to be aligned with the axes of the
        /// <see cref="PlotSheetItem"/> the <see cref="TextSheetItem"/> representing the results for; otherwise
        /// <c>false</c>. The default value is <c>false</c>.
        /// </value>
        public override bool IsAlignFocus {
            get { return _BitField.Get(IS_ALIGN_FOCUS); }
            set { _BitField.Set(IS_ALIGN_FOCUS, value); }
        }

        /// <inheritdoc/>
        public override int Layer {
            get { return _Geometry.Layer; }
            // Geometry is replaced with a changed copy rather than changed in place. This matters
            // because _DefaultGeometry is shared by every item that has not been moved or resized.
            set { _Geometry = _Geometry.CopySetLayer(value); }
        }

        /// <inheritdoc/>
        public override PointM Location {
            get { return _Geometry.Location; }
            set { _Geometry = _Geometry.CopySetLocation(value); }
        }

        /// <summary>
        /// Gets the maximum valid height of a <see cref="TextSheetItem"/>.
        /// </summary>
        /// <value>
        /// The maximum valid height of a <see cref="TextSheetItem"/>.
        /// </value>
        public static double MaximumHeight {
            get { return _MaximumSize.Height; }
        }

        /// <summary>
        /// Gets the maximum valid width of a <see cref="TextSheetItem"/>.
        /// </summary>
        /// <value>
        /// The maximum valid width of a <see cref="TextSheetItem"/>.
        /// </value>
        public static double MaximumWidth {
            get { return _MaximumSize.Width; }
        }

        /// <summary>
        /// Gets the minimum valid height of a <see cref="TextSheetItem"/>.
        /// </summary>
        /// <value>
        /// The minimum valid height of a <see cref="TextSheetItem"/>.
        /// </value>
        public static double MinimumHeight {
            get { return _MinimumSize.Height; }
        }

        /// <summary>
        /// Gets the minimum valid width of a <see cref="TextSheetItem"/>.
        /// </summary>
        /// <value>
        /// The minimum valid width of a <see cref="TextSheetItem"/>.
        /// </value>
        public static double MinimumWidth {
            get { return _MinimumSize.Width; }
        }

        /// <inheritdoc/>
        public override int Page {
            get { return _Geometry.Page; }
            set { _Geometry = _Geometry.CopySetPage(value); }
        }

        /// <inheritdoc/>
        public override SizeM Size {
            get { return _Geometry.Size; }
            set {
                // The size is checked against the static minimum and maximum bounds before it is
                // stored; a size outside them throws and leaves the geometry unchanged.
                if (!CheckSize(value))
                    throw new ArgumentOutOfRangeException("value");
                _Geometry = _Geometry.CopySetSize(value);
            }
        }

        /// <summary>
        /// Gets or sets the text of a <see cref="TextSheetItem"/>.
        /// </summary>
        /// <value>
        /// The text of a <see cref="TextSheetItem"/>. The default value is an
        /// empty <see cref="string"/>.
        /// </value>
        public string Text {
            get { return _Text; }
            set {
                // The rule comes back as an Exception object rather than being thrown inside the
                // check, so the same test can be reused without throwing. Null and text over
                // MaximumTextLength are rejected.
                Exception ex = IsValidText(value);
                if (ex != null)
                    throw ex;
                _Text = value;
            }
        }

        /// <inheritdoc/>
        public override TextFormat TextFormat {
            get { return _TextFormat; }
        }

        /// <inheritdoc/>
        public override TextFormat StatisticsFormat {
            get { return _StatisticsFormat; }
        }

        /// <inheritdoc/>
        public override string Title {
            get { return _Title; }
            set {
                // The title is validated first, and only then is the assignment passed through
                // Constrained.
                Exception ex = IsValidTitle(value);
                if (ex != null)
                    throw ex;
                Constrained(this, a => a._Title = value);
            }
        }

        /// <inheritdoc/>
        public override TextFormat TitleFormat {
            get { return _titleFormat; }
        }

        /// <summary>
        /// Gets or sets the name of the signer of a <see cref="TextSheetItem"/>.
        /// </summary>
        /// <value>
        /// The name of the signer. The default value is an empty <see cref="string"/>.
        /// </value>
        public string SignatureBy {
            get { return _signatureBy; }
            // Unlike Text and Title, this setter accepts any value, including null.
            set { _signatureBy = value; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <inheritdoc/>
        public override void Accept(ISheetItemVisitor visitor) {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        public override bool CheckSize(SizeM size) {
            return IsValidSize(size);
        }

        /// <summary>
        /// Copies the internal state of this <see cref="TextSheetItem"/> to the
        /// specified <paramref name="other"/>.
        /// </summary>
        /// <param name="other">
        /// The <see cref="TextSheetItem"/> to copy to.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="other"/> is <c>null</c>.
        /// </exception>
        public void CopyTo(TextSheetItem other) {
            if (other == null)
                throw new ArgumentNullException("other");
            // Each format is copied into the target's own instance, because those fields are
            // readonly and must stay separate objects per item. The Geometry reference is shared
            // instead, which works because it is only ever replaced, never changed in place.
            _AxisFormat.CopyTo(other._AxisFormat);
            _BitField.CopyTo(other._BitField);
            other._Geometry = _Geometry;
            other._Text = _Text;
            _TextFormat.CopyTo(other._TextFormat);
            other._Title = _Title;
            _titleFormat.CopyTo(other._titleFormat);
            _StatisticsFormat.CopyTo(other._StatisticsFormat);
            other._signatureBy = _signatureBy;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj) {
            return Equals(obj as TextSheetItem);
        }

        /// <inheritdoc/>
        public override bool Equals(SheetItem other) {
            return Equals(other as TextSheetItem);
        }

        /// <inheritdoc/>
        public bool Equals(TextSheetItem other) {
            if (other == null)
                return false;
            // SignatureBy is compared with object.Equals so that a null signer does not throw.
            // _Text and _Title are called on directly, since their setters never let them become
            // null.
            return _AxisFormat.Equals(other._AxisFormat) && _BitField.Equals(other._BitField) && _Geometry.Equals(other._Geometry) && _Text.Equals(other._Text) && _TextFormat.Equals(other._TextFormat) && _Title.Equals(other._Title) && _titleFormat.Equals(other._titleFormat) && object.Equals(_signatureBy, other._signatureBy) && _StatisticsFormat.Equals(other._StatisticsFormat);
        }

        /// <inheritdoc/>
        public override int GetHashCode() {
            // Item hashes are combined with XOR, so two fields that swap values give the same
            // hash.
            return base.GetHashCode() ^ _AxisFormat.GetHashCode() ^ _BitField.GetHashCode() ^ _Geometry.GetHashCode() ^ _Text.GetHashCode() ^ _TextFormat.GetHashCode() ^ _Title.GetHashCode() ^ _titleFormat.GetHashCode() ^ (_signatureBy == null ? 0 : _signatureBy.GetHashCode()) ^ _StatisticsFormat.GetHashCode();
        }

        /// <inheritdoc/>
        public override double GetMaximumHeight() {
            return _MaximumSize.Height;
        }

        /// <inheritdoc/>
        public override double GetMaximumWidth() {
            return _MaximumSize.Width;
        }

        /// <inheritdoc/>
        public override double GetMinimumHeight() {
            return _MinimumSize.Height;
        }

        /// <inheritdoc/>
        public override double GetMinimumWidth() {
            return _MinimumSize.Width;
        }

        /// <summary>
        /// Returns a value indicating whether the specified <see cref="SizeM"/>
        /// structure is valid as a size of a <see cref="TextSheetItem"/>.
        /// </summary>
        /// <param name="size">
        /// The <see cref="SizeM"/> structure to check.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="size"/> is valid; otherwise <c>false</c>.
        /// </returns>
        public static bool IsValidSize(SizeM size) {
            // Both bounds are inclusive, so a size exactly at the minimum or maximum is valid.
            return size.Height <= _MaximumSize.Height && size.Width <= _MaximumSize.Width && size.Height >= _MinimumSize.Height && size.Width >= _MinimumSize.Width;
        }

        #endregion Public Methods

        #region Public Constructors

        public TextSheetItem()
            : this(null) {
        }

        #endregion Public Constructors

        #region Internal Properties

        internal BitField BitField {
            get { return _BitField; }
        }

        internal string CanonicalGeometry {
            get { return _Geometry.Canonical; }
            // Geometry is rebuilt from its text form with the default text-item size as the
            // fallback. Page, layer, location and size all come from the string.
            set { _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value); }
        }

        #endregion Internal Properties

        #region Public Constants

        /// <summary>
        /// Gets the maximum valid length of a <see cref="TextSheetItem"/>'s <see cref="Text"/> in
        /// units.
        /// </summary>
        /// <value>
        /// The maximum valid length of a <see cref="TextSheetItem"/>'s <see cref="Text"/> in units.
        /// </value>
        public static int MaximumTextLength {
            // The limit counts string length in UTF-16 code units, so a character outside the
            // Basic Multilingual Plane uses two of them.
            get { return 16384; }
        }

        #endregion Public Constants

        #region Internal Methods

        internal override SheetItem Clone(SheetItemNode owner) {
            if (owner == null)
                throw new ArgumentNullException("owner");
            // The clone is created under the given owner before state is copied into it. Any
            // formats and flags copied later land in the clone's own fresh instances.
            TextSheetItem clone = new TextSheetItem(owner);
            CopyTo(clone);
            return clone;
        }

        #endregion Internal Methods

        #region Private Methods

        static Exception IsValidText(string value) {
            if (value == null)
                return new ArgumentNullException("value");
            if (value.Length > MaximumTextLength)
                return new ArgumentException("value too large");
            return null;
        }

        #endregion Private Methods

        #region Private Constants

        /// <summary>
        /// These are the bit indexes used inside _BitField; changing them changes which stored flag
        /// each property reads.
        /// </summary>
        const int IS_ALIGN_FOCUS = 2;
        const int IS_SELECTED = 1;

        #endregion Private Constants

        #region Private Fields
        readonly static Geometry _DefaultGeometry = new Geometry(new SizeM(Properties.Settings.Default.DefaultTextSheetItemWidth, Properties.Settings.Default.DefaultTextSheetItemHeight));
        readonly static SizeM _MaximumSize = new SizeM(Properties.Settings.Default.MaximumTextSheetItemWidth, Properties.Settings.Default.MaximumTextSheetItemHeight);
        readonly static SizeM _MinimumSize = new SizeM(Properties.Settings.Default.MinimumTextSheetItemWidth, Properties.Settings.Default.MinimumTextSheetItemHeight);
        /// <summary>
        /// The QC signature size mixes the maximum width with the minimum height, so it always
        /// passes IsValidSize as long as the maximum height is at least twice the minimum height.
        /// </summary>
        readonly static SizeM _QcSignSize = new SizeM(Properties.Settings.Default.MaximumTextSheetItemWidth, Properties.Settings.Default.MinimumTextSheetItemHeight * 2);
        readonly TextFormat _AxisFormat;
        readonly BitField _BitField;
        Geometry _Geometry;
        string _Text;
        readonly TextFormat _TextFormat;
        string _Title;
        readonly TextFormat _titleFormat;
        readonly TextFormat _StatisticsFormat;
        string _signatureBy;
        #endregion Private Fields

        #region Internal Constructors

        internal TextSheetItem(SheetItemNode owner)
            : base(owner) {
            // Each item gets its own format instances first, and only then are the defaults copied
            // into them. Editing one item's format therefore never changes the shared defaults.
            _AxisFormat = new TextFormat();
            _BitField = new BitField();
            // The item starts on the shared default geometry; the setters replace it with a copy
            // before any change is made.
            _Geometry = _DefaultGeometry;
            _Text = string.Empty;
            _TextFormat = new TextFormat();
            _Title = string.Empty;
            _titleFormat = new TextFormat();
            _StatisticsFormat = new TextFormat();
            _signatureBy = string.Empty;
            DefaultAxisFormat.CopyTo(_AxisFormat);
            DefaultTextFormat.CopyTo(_TextFormat);
            DefaultTitleFormat.CopyTo(_titleFormat);
            DefaultStatisticsFormat.CopyTo(_StatisticsFormat);
        }
        #endregion Internal Constructors
    }
}
