/*
 * Holds mutable text formatting settings backed by an immutable TextFormatCore. Each setter builds
 * a new core from the current one and hands the assignment to the _Constraint delegate. A
 * standalone instance applies it at once, while one owned by an Annotation passes it through the
 * annotation's Constrained method. Font family and size are validated before any change is made.
 * Equality and hashing come from the core alone, so the owner plays no part.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Text;

namespace SELRODEX.Kaluza.Model {
  public sealed class TextFormat : IEquatable<TextFormat> {



    public ColorPattern? BackgroundColor {
      get {
        return _Core.BackgroundColor;
      }
      set {
        // The new core is built before the constraint runs, and the lambda assigns it to whichever
        // TextFormat the constraint passes in.
        var core = _Core.CopySetBackgroundColor(value);
        Constrained(a => a._Core = core);
      }
    }

    public bool? Bold {
      get {
        return _Core.Bold;
      }
      set {
        var core = _Core.CopySetBold(value);
        Constrained(a => a._Core = core);
      }
    }

    public string Canonical {
      get {
        return _Core.Canonical;
      }
      set {
        // Goes through the constraint hook, so the owner is notified.
        var core = TextFormatCore.CreateFromCanonical(value);
        Constrained(a => a._Core = core);
      }
    }

    public string FontFamily {
      get {
        return _Core.FontFamily;
      }
      set {


        // Validation happens before the core is built, so an invalid value throws and leaves the
        // format unchanged.
        var e = IsValidFontFamily(value);
        if (e != null) {
          throw e;
        }


        var core = _Core.CopySetFontFamily(value);
        Constrained(a => a._Core = core);
      }
    }

    public double? FontSize {
      get {
        return _Core.FontSize;
      }
      set {



        var e = IsValidFontSize(value);
        if (e != null) {
          throw e;
        }



        var core = _Core.CopySetFontSize(value);
        Constrained(a => a._Core = core);
      }
    }

    public ColorPattern? ForegroundColor {
      get {
        return _Core.ForegroundColor;
      }
      set {
        var core = _Core.CopySetForegroundColor(value);
        Constrained(a => a._Core = core);
      }
    }

    public bool? Italic {
      get {
        return _Core.Italic;
      }
      set {
        var core = _Core.CopySetItalic(value);
        Constrained(a => a._Core = core);
      }
    }

    public bool? Underline {
      get {
        return _Core.Underline;
      }
      set {
        var core = _Core.CopySetUnderline(value);
        Constrained(a => a._Core = core);
      }
    }

    /// <summary>
    /// Updates other to have the same format settings as this instance.
    /// </summary>
    /// <param name="other">
    /// Another instance to update.
    /// </param>
    public void CopyTo(TextFormat other) {
      if (other == null) {
        throw new ArgumentNullException("other");
      }
      // Shares this instance's core rather than cloning it, which relies on the core being treated
      // as immutable; the assignment goes through other's constraint, so other's owner is
      // involved.
      other.Constrained(a => a._Core = _Core);
    }

    public override bool Equals(object obj) {
      return Equals(obj as TextFormat);
    }

    public bool Equals(TextFormat other) {
      return other != null && Object.Equals(_Core, other._Core);
    }

    public override int GetHashCode() {
      return _Core.GetHashCode();
    }

    public static Exception IsValidFontFamily(string value) {
      // null is accepted and means no family is set; "" and "  " are rejected as empty, and "
      // Serif" is rejected for its leading space.
      if (value != null) {
        var trimmed = value.Trim();
        if (trimmed.Length == 0) {
          return new ArgumentException("value is empty");
        }
        if (trimmed != value) {
          return new ArgumentException("value has leading or trailing whitespace");
        }
      }
      return null;
    }

    public static Exception IsValidFontSize(double? value) {
      // null means no size is set; 0.0 and -1 are rejected, while 0.5 is allowed.
      if (value != null && value <= 0.0 && value != null) {
        return new ArgumentException("value is zero or negative");
      }
      return null;
    }

    public TextFormat() {
      _Constraint = Unconstrained;
      // Every new instance starts from its own empty core with all settings unset, so ToString
      // gives "no format".
      _Core = _DefaultCore;
    }

    public override string ToString() {
      var result = new StringBuilder();

      // With family Serif, Bold true and size 12 the result is "Serif, Bold, Size=12.0"; each
      // later part gets a leading comma only when something was already written.
      if (_Core.FontFamily != null) {
        result.Append(_Core.FontFamily);
      }
      ToStringAppend(result, _Core.Bold, "Bold", "Not Bold");
      // The #.0 format keeps one decimal and drops a leading zero: 12 shows as "Size=12.0" and 0.5
      // as "Size=.5".
      ToStringAppend(result, _Core.FontSize, "Size={0:#.0}");
      ToStringAppend(result, _Core.Italic, "Italic", "Not Italic");
      ToStringAppend(result, _Core.Underline, "Underlined", "Not Underlined");
      if (_Core.ForegroundColor != null) {
        if (result.Length > 0) { result.Append(", "); }
        // Doubled braces are literal, so the color appears inside braces after "Foreground=".
        result.AppendFormat("Foreground={{{0}}}", _Core.ForegroundColor.ToString());
      }
      if (_Core.BackgroundColor != null) {
        if (result.Length > 0) { result.Append(", "); }
        result.AppendFormat("Background={{{0}}}", _Core.BackgroundColor.ToString());
      }

      if (result.Length == 0) {
        result.Append("no format");

      }

      return result.ToString();
    }

    internal void Constrained(Action<TextFormat> action) {
      _Constraint(action);
    }

    void ConstrainedAnnotation(Action<TextFormat> action) {
      // The owner's Constrained supplies an Annotation, and the action is applied to that
      // annotation's TextFormat.
      _Owner.Constrained(a => { action(a.TextFormat); });
    }

    internal TextFormat(Annotation owner) : this() {
      // Replaces the direct delegate set by the chained constructor, so every change goes through
      // the owner.
      _Constraint = ConstrainedAnnotation;
      _Owner = owner;
    }

    /// <summary>
    /// An instance field, so each TextFormat gets its own default core rather than sharing one.
    /// </summary>
    readonly TextFormatCore _DefaultCore = new TextFormatCore();

    static void ToStringAppend<T>(StringBuilder sb, T? property, string format) where T : struct {
      if (property != null) {
        if (sb.Length > 0) { sb.Append(", "); }
        sb.AppendFormat(format, property.Value);
      }
    }

    static void ToStringAppend(StringBuilder sb, bool? property, string ifTrue, string ifFalse) {
      if (property != null) {
        if (sb.Length > 0) { sb.Append(", "); }
        sb.Append(property.Value ? ifTrue : ifFalse);
      }
    }

    void Unconstrained(Action<TextFormat> action) {
      action(this);
    }

    /// <summary>
    /// Chosen once in the constructor: Unconstrained for standalone instances,
    /// ConstrainedAnnotation for owned ones.
    /// </summary>
    readonly Action<Action<TextFormat>> _Constraint;

    TextFormatCore _Core;

    readonly Annotation _Owner;
  }
}
