/*
 * Stores one set of text formatting values, any of which may be unset: background and foreground
 * color patterns, font family, font size, and bold, italic and underline packed into one bit
 * field. Each CopySet method returns the same instance when the value does not change and
 * otherwise a modified copy, so a change never alters an existing instance. Canonical and
 * CreateFromCanonical convert to and from a five-part semicolon-separated string. The canonical
 * text and hash code are cached on first use.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Globalization;

namespace SELRODEX.Kaluza.Model {
    // Immutable class. The internal members are mutable for now because using
    // this class would require a *lot* of change, but all logic should be as if the
    // class were immutable.
    sealed class TextFormatCore : IEquatable<TextFormatCore> {

      public TextFormatCore CopySetBackgroundColor(ColorPattern? value) {
        if (Object.Equals(value, _BackgroundColor)) { return this; }
        var result = Copy();
        result._BackgroundColor = value;
        return result;
      }

      public TextFormatCore CopySetBold(bool? value) {
        // Set computes the new bits first so an unchanged value is detected by comparing the whole
        // field; setting Bold to true on an empty core gives 0x3, false gives 0x1, and null clears
        // both bits.
        var bitField = Set(value, HAS_BOLD, IS_BOLD);
        if (bitField == _BitField) { return this; }
        var result = Copy();
        result._BitField = bitField;
        return result;
      }

      public TextFormatCore CopySetFontFamily(string value) {
        if (Object.Equals(value, _FontFamily)) { return this; }
        var result = Copy();
        result._FontFamily = value;
        return result;
      }

      public TextFormatCore CopySetFontSize(double? value) {
        // Object.Equals compares nullable values, so null equals null and 12.0 equals 12.0, and no
        // copy is made in either case.
        if (Object.Equals(value, _FontSize)) { return this; }
        var result = Copy();
        result._FontSize = value;
        return result;
      }

      public TextFormatCore CopySetForegroundColor(ColorPattern? value) {
        if (Object.Equals(value, _ForegroundColor)) { return this; }
        var result = Copy();
        result._ForegroundColor = value;
        return result;
      }

      public TextFormatCore CopySetItalic(bool? value) {
        var bitField = Set(value, HAS_ITALIC, IS_ITALIC);
        if (bitField == _BitField) { return this; }
        var result = Copy();
        result._BitField = bitField;
        return result;
      }

      public TextFormatCore CopySetUnderline(bool? value) {
        var bitField = Set(value, HAS_UNDERLINE, IS_UNDERLINE);
        if (bitField == _BitField) { return this; }
        var result = Copy();
        result._BitField = bitField;
        return result;
      }

      public static TextFormatCore CreateFromCanonical(string value) {
        return FromCanonical(value);
      }

      public override bool Equals(object obj) {
        return Equals(obj as TextFormatCore);
      }

      public bool Equals(TextFormatCore other) {
        // Comparing the bit field means an unset flag and a false flag differ: Bold null (0x0) is
        // not equal to Bold false (0x1).
        return 
          other != null &&
          Object.Equals(_BackgroundColor, other._BackgroundColor) &&
          Object.Equals(_BitField, other._BitField) &&
          Object.Equals(_FontFamily, other._FontFamily) &&
          Object.Equals(_FontSize, other._FontSize) &&
          Object.Equals(_ForegroundColor, other._ForegroundColor) ;  
      }

      public override int GetHashCode() {
        if (_HashCode == null) {
          // Unset members contribute 0; the result is computed once and cached, which relies on
          // the fields no longer changing.
          _HashCode =
            _BitField.GetHashCode() ^
            ((_BackgroundColor != null) ? _BackgroundColor.Value.GetHashCode() : 0) ^
            ((_FontFamily != null) ? _FontFamily.GetHashCode() : 0) ^
            ((_FontSize != null) ? _FontSize.Value.GetHashCode() : 0) ^
            ((_ForegroundColor != null) ? _ForegroundColor.Value.GetHashCode() : 0);
        }
        return _HashCode.Value;    
      }

      public ColorPattern? BackgroundColor {
        get {
          return _BackgroundColor;
        }
      }

      public bool? Bold {
        get {
          return Parse(HAS_BOLD, IS_BOLD);
        }
      }

      public string Canonical {
        get {
          if (_Canonical == null) {
            _Canonical = ToCanonical();
          }
          return _Canonical;       
        }
      }

      public string FontFamily {
        get {
          return _FontFamily;
        }
      }

      public double? FontSize {
        get {
          return _FontSize;
        }
      }

      public ColorPattern? ForegroundColor {
        get {
          return _ForegroundColor;
        }
      }

      public bool? Italic {
        get {
          return Parse(HAS_ITALIC, IS_ITALIC);
        }
      }

      public bool? Underline {
        get {
          return Parse(HAS_UNDERLINE, IS_UNDERLINE);
        }
      }

      TextFormatCore Copy() {
        // The copy gets no cached canonical text or hash, so both are computed for its own values.
        var result = new TextFormatCore();
        result._BackgroundColor = _BackgroundColor;
        result._BitField = _BitField;
        result._FontFamily = _FontFamily;
        result._FontSize = _FontSize;
        result._ForegroundColor = _ForegroundColor;
        return result;
      }

      static TextFormatCore FromCanonical(string value) {
        var result = new TextFormatCore();
        // Limiting the split to five parts keeps a font family that contains ';' intact in the
        // last component.
        var components = value.Split(new char[] { ';' }, 5);
        if (components.Length >= 1) {
          // The first part is the bit field in hexadecimal, so "7" means bold set to true (0x3)
          // and italic set to false (0x4).
          result._BitField = Convert.ToInt32(components[0], 16);
        }
        if (components.Length >= 2) {
          result._BackgroundColor = Parse(components[1]);
        }
        if (components.Length >= 3) {
          result._ForegroundColor = Parse(components[2]);
        }
        if (components.Length >= 4) {
          double v;
          // An empty or unreadable size becomes null instead of throwing.
          if (string.IsNullOrEmpty(components[3]) || !Invariant.TryParse(components[3], out v)) {
            result._FontSize = null;
          } else {
            result._FontSize = v;
          }
        }
        if (components.Length >= 5) {
          // An empty family reads back as null, so null and empty families produce the same
          // canonical text.
          if (string.IsNullOrEmpty(components[4])) {
            result._FontFamily = null;
          } else {
            result._FontFamily = components[4];
          }
        }
        return result;
      }

      bool? Parse(int hasMask, int isMask) {
        // The has-bit says whether the flag is set at all; only then does the is-bit give its
        // value.
        if ((_BitField & hasMask) == 0) {
          return null;
        }
        return ((_BitField & isMask) != 0);
      }

      static ColorPattern? Parse(string value) {
        if (string.IsNullOrEmpty(value)) { return null; }
        Pattern pattern;
        switch (value[0]) {
        case 'C':
          pattern = Model.Pattern.Crosshatch;
          break;
        case 'D':
          pattern = Model.Pattern.Dot;
          break;
        case 'H':
          pattern = Model.Pattern.Hatch;
          break;
        case 'S':
          pattern = Model.Pattern.Solid;
          break;
        default:
          // Letters other than C, D, H and S throw NotSupportedException.
          throw new NotSupportedException("bad pattern");
        }
        // The rest of the text is the color in hexadecimal, and a bare pattern letter gives color
        // 0; "SFF0000" gives Solid with color 0xFF0000.
        var color = (value.Length > 1) ? Convert.ToInt32(value.Substring(1), 16) : 0;
        return new ColorPattern() { Color = color, Pattern = pattern, };
      }

      int Set(bool? value, int hasMask, int isMask) {
        // Setting a value marks the has-bit and null clears it; with null the is-bit is cleared
        // too, so an unset flag never keeps a stale value.
        var result = (value != null) ? (_BitField | hasMask) : (_BitField & ~hasMask);
        if (value != null && value.Value) {
          return result | isMask;
        }
        return result & ~isMask;
      }

      string ToCanonical() {
        // Parts are bit field, background, foreground, size and family; bold true with a solid
        // 0xFF0000 foreground and size 12 gives "3;;SFF0000;12;".
        return string.Join(";", new string[] {
          ToCanonical(_BitField),
          ToCanonical(_BackgroundColor),
          ToCanonical(_ForegroundColor),
          ToCanonical(_FontSize),
          ToCanonical(_FontFamily),
        });
      }

      static string ToCanonical(ColorPattern? value) {
        if (value == null) {
          return string.Empty;
        }
        char patternChar;
        switch (value.Value.Pattern) {
        case Pattern.Crosshatch:
          patternChar = 'C';
          break;
        case Pattern.Dot:
          patternChar = 'D';
          break;
        case Pattern.Hatch:
          patternChar = 'H';
          break;
        case Pattern.Solid:
          patternChar = 'S';
          break;
        default:
          // A pattern outside the four known ones writes an empty part, which reads back as no
          // color.
          return string.Empty;
        }
        return string.Format(CultureInfo.InvariantCulture, "{0}{1:X}", patternChar, value.Value.Color);
      }

      static string ToCanonical(double? value) {
        if (value == null) {
          return string.Empty;
        }
        // The R format writes a double that parses back to the same value.
        return value.Value.ToString("R", CultureInfo.InvariantCulture);
      }

      static string ToCanonical(int value) {
        return value.ToString("X", CultureInfo.InvariantCulture);
      }

      static string ToCanonical(string value) {
        if (string.IsNullOrEmpty(value)) {
          return string.Empty;
        }
        return value;
      }

      /// <summary>
      /// Each flag uses two bits: the HAS bit records whether it is set and the IS bit records its
      /// value.
      /// </summary>
      const int HAS_BOLD = 0x1;
      const int IS_BOLD = 0x2;
      const int HAS_ITALIC = 0x4;
      const int IS_ITALIC = 0x8;
      const int HAS_UNDERLINE = 0x10;
      const int IS_UNDERLINE = 0x20;

      ColorPattern? _BackgroundColor;

      int _BitField;

      string _FontFamily;

      double? _FontSize;

      ColorPattern? _ForegroundColor;

      string _Canonical;

      int? _HashCode;
    }

}
