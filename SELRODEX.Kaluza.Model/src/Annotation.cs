namespace SELRODEX.Kaluza.Model {
  using System;
  using Core;
  using Entities;

  /// <summary>
  /// Represents a text annotation hosted by an <see cref="AnnotationList"/>.
  /// </summary>
  public sealed class Annotation : IEquatable<Annotation>, ISelectable {
    /// <summary>
    /// The flag for indicating whether an annotation object instance
    /// is selected.
    /// </summary>
    private const int IS_SELECTED = 1;
    
    /// <summary>
    /// The bit field to use for storing whether an annotation object instance is 
    /// selected.
    /// </summary>
    private readonly BitField
      _BitField;

    /// <summary>
    /// The <see cref="AnnotationList"/> that hosts the annotation.
    /// </summary>
    private AnnotationList
      _Owner;

    /// <summary>
    /// The text of the annotation.
    /// </summary>
    private string
      _Text; // NonNull

    /// <summary>
    /// The formatting of the annotation text.
    /// </summary>
    private readonly TextFormat
      _TextFormat;

    /// <summary>
    /// The X0 of the annotation.
    /// </summary>
    private double
      _X0;

    /// <summary>
    /// The Y0 of the annotation.
    /// </summary>
    private double
      _Y0;

    /// <summary>
    /// The X1 of the annotation.
    /// </summary>
    private double
      _X1;

    /// <summary>
    /// The Y1 of the annotation.
    /// </summary>
    private double
      _Y1;

    /// <summary>
    /// Gets or sets a value indicating whether an <see cref="Annotation"/> is selected or not.
    /// </summary>
    /// <value>The value indicating whether an <see cref="Annotation"/> is selected or not.</value>
    public bool IsSelected {
      get {
        return _BitField.Get(
          IS_SELECTED
        );
      }
      set {
        // Selection is stored as a bit in the BitField, so it takes part in Equals, GetHashCode
        // and CopyTo just like the coordinates.
        Constrained(
          a => {
            a._BitField.Set(
              IS_SELECTED,
              value
            );
          }
        );
      }
    }

    /// <summary>
    /// Gets the <see cref="AnnotationList"/> that hosts the annotation.
    /// </summary>
    /// <value>The <see cref="AnnotationList"/> that hosts the annotation.</value>
    public AnnotationList Owner {
      get {
        return _Owner;
      }
    }

    /// <summary>
    /// Gets or sets the text of the annotation.
    /// </summary>
    /// <value>The text of the annotation.</value>
    public string Text {
      get {
        return _Text;
      }
      set {
        // Validation returns the exception instead of throwing it, so the check has no side effect
        // and the setter decides whether to throw.
        Exception
          e = IsValidText(value);
        if (e != null) {
          throw e;
        }
        Constrained(
          a => {
            a._Text = value;
          }
        );
      }
    }

    /// <summary>
    /// Gets the <see cref="TextFormat"/>.
    /// </summary>
    /// <value>The <see cref="TextFormat"/>.</value>
    public TextFormat TextFormat {
      get {
        return _TextFormat;
      }
    }

    /// <summary>
    /// Gets or sets the X0 for the annotation.
    /// </summary>
    /// <value>The X0 of the annotation.</value>
    public double X0 {
      get {
        return _X0;
      }
      set {
        Constrained(
          a => {
            a._X0 = value;
          }
        );
      }
    }

    /// <summary>
    /// Gets or sets the X1 for the annotation.
    /// </summary>
    /// <value>The X1 of the annotation.</value>
    public double X1 {
      get {
        return _X1;
      }
      set {
        Constrained(
          a => {
            a._X1 = value;
          }
        );
      }
    }

    /// <summary>
    /// Gets or sets the Y0 for the annotation.
    /// </summary>
    /// <value>The Y0 of the annotation.</value>
    public double Y0 {
      get {
        return _Y0;
      }
      set {
        Constrained(
          a => {
            a._Y0 = value;
          }
        );
      }
    }

    /// <summary>
    /// Gets or sets the Y1 for the annotation.
    /// </summary>
    /// <value>The Y1 of the annotation.</value>
    public double Y1 {
      get {
        return _Y1;
      }
      set {
        Constrained(
          a => {
            a._Y1 = value;
          }
        );
      }
    }

    /// <summary>
    /// Gets the maximum text length.
    /// </summary>
    /// <value>The maximum text length.</value>
    private static int MaximumTextLength {
      get {
        return 
          16384;
      }
    }

    /// <summary>
    /// Constructs a new instance of the <see cref="Annotation"/> class.
    /// </summary>
    /// <param name="owner">The <see cref="AnnotationList"/> that will host the new instance.</param>
    internal Annotation(
      AnnotationList owner) {
      _BitField = new BitField();
      _Owner = owner;
      _Text = string.Empty;
      _TextFormat = new TextFormat(this);
    }

    /// <summary>
    /// Returns the associated <see cref="BitField"/>.
    /// </summary>
    /// <value>The value of the associated <see cref="BitField"/>.</value>
    internal BitField BitField {
      get {
        return _BitField;
      }
    }

    /// <summary>
    /// Copies the properties of the isntance to another instance.
    /// </summary>
    /// <param name="other">The target instance.</param>
    public void CopyTo(Annotation other) {
      if (other == null) {
        throw new ArgumentNullException("other");
      }
      // Each field is copied in its own Constrained call, so each assignment goes through the
      // owner separately rather than as one combined change.
      other.Constrained(
        a => { _BitField.CopyTo(a._BitField); }
      );
      other.Constrained(
        a => { a._Text = _Text; }
      );
      other.Constrained(
        a => { _TextFormat.CopyTo(a._TextFormat); }
      );
      other.Constrained(
        a => { a._X0 = _X0; }
      );
      other.Constrained(
        a => { a._X1 = _X1; }
      );
      other.Constrained(
        a => { a._Y0 = _Y0; }
      );
      other.Constrained(
        a => { a._Y1 = _Y1; }
      );
    }

    /// <summary>
    /// Returns a value indicating whether an <see cref="Annotation"/> is equal to
    /// another instance.
    /// </summary>
    public bool Equals(Annotation other) {
      // The static object.Equals is used, so the doubles are boxed and compared with
      // Double.Equals, under which NaN equals NaN.
      return other != null &&
        Equals(_BitField, other._BitField) &&
        Equals(_Text, other._Text) &&
        Equals(_TextFormat, other._TextFormat) &&
        Equals(_X0, other._X0) &&
        Equals(_X1, other._X1) &&
        Equals(_Y0, other._Y0) &&
        Equals(_Y1, other._Y1);
    }

    override public bool Equals(object obj) {
      return Equals(obj as Annotation);
    }

    /// <summary>
    /// Serves as a hash function for hashing an <see cref="Annotation"/>.
    /// </summary>
    override public int GetHashCode() {
      // The hash takes in every field that Equals compares, so equal annotations hash alike. XOR
      // means that swapping X0 and X1 leaves the hash unchanged.
      return _BitField.GetHashCode() ^
        _Text.GetHashCode() ^
        _TextFormat.GetHashCode() ^
        _X0.GetHashCode() ^
        _X1.GetHashCode() ^
        _Y0.GetHashCode() ^
        _Y1.GetHashCode();
    }

    /// <summary>
    /// Applies an <see cref="System.Action"/> to the owner of the instance.
    /// </summary>
    /// <param name="action">The <see cref="System.Action"/> to apply.</param>
    internal void Constrained(
      Action<Annotation> action) {
      // An annotation its owner cannot find, index below 0, silently ignores every change. The
      // owner's action then gets the instance found at that index, not necessarily this.
      int
        i = _Owner.FindInstance(this);
      if (i >= 0) {
        _Owner.Constrained(
          a => {
            action(a[i]);
          }
        );
      }
    }

    /// <summary>
    /// Normalizes all points of the instance.
    /// </summary>
    /// <remarks>X0, Y0 will be set to the minimum, X1, Y1 will be set to the maximum.</remarks>
    public void Normalize() {
      if (_X0 > _X1) {
        // The old X0 is kept in a local because the first assignment overwrites it before X1 is
        // set. Example: X0 = 5 and X1 = 2 become X0 = 2 and X1 = 5.
        double
          x = _X0;
          Constrained(
            a => {
              a._X0 = a._X1;
            }
          );
          Constrained(
            a => {
              a._X1 = x;
            }
          );
      }
      if (_Y0 > _Y1) {
        double
          y = _Y0;
        Constrained(
          a => {
            a._Y0 = a._Y1;
          }
        );
        Constrained(
          a => {
            a._Y1 = y;
          }
        );
      }
    }

    /// <summary>
    /// Returns a value indicating whether the specified value is a valid text.
    /// </summary>
    /// <param name="value">The value to check.</param>
    /// <returns>null if the value is valid; otherwise, an <see cref="Exception"/> specifying why the value is not valid.</returns>
    private static Exception IsValidText(
      string value) {
      if (value == null) {
        return new ArgumentNullException("value");
      }
      // The limit is inclusive: a text of exactly 16384 characters is accepted.
      if (value.Length > MaximumTextLength) {
        return new ArgumentException("value too large");
      }
      return null;
    }

    override public string ToString() {
      return Invariant.Format(Properties.Resources.AnnotationStringFormat, _Text);
    }
  }
}
