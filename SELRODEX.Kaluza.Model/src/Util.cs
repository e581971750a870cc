/*
 * Collects small stateless helpers used across the model. They cover letter names for indexes and
 * quadrant names built from them, integer parsing with a fallback, and quoting of names that clash
 * with boolean operators. There are also swapping helpers and HSV/RGB color conversion. The rest
 * test for composition gate constraints and convert a world value between measurements and scales
 * through logical units.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Linq;

namespace SELRODEX.Kaluza.Model {
  static class Util {

    public static string GenerateName(int index) {
      int i = 0;
      int p = 1;
      var r = string.Empty;
      while (true) {
        // Computes one letter per pass, from the last letter outward; p is 26 to the power of the
        // position and i the count of shorter names. Index 0 gives "A", 25 gives "Z", and 26 gives
        // "AA": first k is 26, giving "A", then k is 0, giving another "A", and on the third pass
        // k is below 0. A negative index returns an empty string.
        var k = ((index - i + p) / p) - 1;
        if (k < 0) { break; }
        r = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(k % 26, 1) + r;
        p *= 26;
        i += p;
      }
      return r;
    }

    public static string GenerateQuadrantName(int index, string sBase, SELRODEX.Kaluza.Core.IncrementMode iMode) {

      string ret = string.Empty;

      // Index 0 or below yields the bare base. In Alpha mode index 1 appends "A" and 27 appends
      // "AA"; otherwise the number itself is appended, so index 3 adds "3".
      if (iMode == IncrementMode.Alpha) {

        if (index > 0) {
          ret = sBase + GenerateName(index - 1);
        } else {
          ret = sBase + "";
        }
      } else {

        if (index > 0) {
          ret = sBase + index.ToString();
        } else {
          ret = sBase + "";
        }
      }

      return ret;
    }

    public static bool IsIgnorableDeleteFileError(ModelMessage message) {
      // Also returns true for a null message, not only for the listed error codes.
      return (
          message == null ||
          message.ErrorCode == 16014 ||
          message.ErrorCode == 16102 ||
          message.ErrorCode == 16032 ||
          message.ErrorCode == 16099
      );
    }

    public static int MakeInt32(Int16 hi, Int16 lo) {
      // The low half is masked so a negative lo cannot sign-extend over the high bits: hi 1 and lo
      // -1 give 0x1FFFF, that is 131071.
      return (int)hi << 16 | (int)lo & 0xffff;
    }

    public static int Parse(string text, int def = 0) {
      int v = def;
      // Falls back to def both for null and for text that is not an invariant-culture integer.
      if (text == null || !Invariant.TryParse(text, out v)) {
        v = def;
      }
      return v;
    }

    public static string QuoteString(string text) {
      // text must not be null. Words matching AND, OR, NOT or XOR in any case, and text containing
      // spaces, parentheses or double quotes, are wrapped in quotes.
      var quote =
          StringComparer.OrdinalIgnoreCase.Equals("AND", text) ||
          StringComparer.OrdinalIgnoreCase.Equals("OR", text) ||
          StringComparer.OrdinalIgnoreCase.Equals("NOT", text) ||
          StringComparer.OrdinalIgnoreCase.Equals("XOR", text) ||
          text.Contains(" ") ||
          text.Contains("(") ||
          text.Contains(")") ||
          text.Contains("\"");
      // Embedded quotes are always doubled, so a"b becomes "a""b".
      return (quote ? "\"" : string.Empty) + text.Replace("\"", "\"\"") + (quote ? "\"" : string.Empty);
    }

    public static void Swap<T>(ref T a, ref T b) {
      var c = a;
      a = b;
      b = c;
    }

    public static void SwapXY(ref PointM pt) {
      pt = new PointM(pt.Y, pt.X);
    }

    public static PointM SwapXY(PointM pt) {
      return new PointM(pt.Y, pt.X);
    }

    public static void HSVToRGB(double h, double s, double v, out int r, out int g, out int b) {
      r = g = b = 0;
      if (s == 0) {
        // Zero saturation is a gray, so all three channels take v.
        r = g = b = (int)v;
        return;
      }

      //  H should be between 0 and 360, S between 0 and 1 and V between 0 and 255
      h /= 60;
      // The hue is split into six 60-degree sectors: i picks the sector and f the position within
      // it. For h 120, s 1 and v 255, i is 2 and f is 0, giving red 0, green 255 and blue 0.
      int i = (int)h;
      double f = h - i;
      double p = v * (1 - s);
      double q = v * (1 - s * f);
      double t = v * (1 - s * (1f - f));

      // Channels are truncated to int, not rounded.
      switch (i) {
        case 0: r = (int)v; g = (int)t; b = (int)p; break;
        case 1: r = (int)q; g = (int)v; b = (int)p; break;
        case 2: r = (int)p; g = (int)v; b = (int)t; break;
        case 3: r = (int)p; g = (int)q; b = (int)v; break;
        case 4: r = (int)t; g = (int)p; b = (int)v; break;
        case 5: r = (int)v; g = (int)p; b = (int)q; break;
      }
    }

    public static void RGBToHSV(int r, int g, int b, out double h, out double s, out double v) {
      h = H(r, g, b);
      s = S(r, g, b);
      v = V(r, g, b);
    }

    static int Max(int r, int g, int b) {
      int max = r > g ? r : g;
      max = max > b ? max : b;

      return max;
    }

    static int Min(int r, int g, int b) {
      int min = r < g ? r : g;
      min = min < b ? min : b;

      return min;
    }

    static double H(int r, int g, int b) {
      double h = 0;

      int max = Max(r, g, b);
      int min = Min(r, g, b);

      if (max == min) {
        h = 0;
      } else if (max == r) {
        if (g >= b) {
          h = 60 * ((double)(g - b) / (double)(max - min));
        } else {
          // Adding 360 keeps hues in the red sector positive: red 255, green 0, blue 128 gives
          // about 329.9 degrees.
          h = 60 * ((double)(g - b) / (double)(max - min)) + 360;
        }
      } else if (max == g) {
        h = 60 * ((double)(b - r) / (double)(max - min)) + 120;
      } else if (max == b) {
        h = 60 * ((double)(r - g) / (double)(max - min)) + 240;
      }

      return h;
    }

    static double S(int r, int g, int b) {
      double s = 0;

      int max = Max(r, g, b);

      // Black has no saturation, and dividing here would give 0/0.
      if (max == 0) {
        return s;
      }

      int min = Min(r, g, b);

      // Saturation is the spread relative to the maximum: red 255, green 0, blue 128 gives 1.
      s = 1 - ((double)min / (double)max);

      return s;
    }

    static double V(int r, int g, int b) {
      // Value is the largest channel, in the same units as the channels.
      double v = Max(r, g, b);

      return v;
    }

    public static bool IsCompositionGateConstraint(this GateConstraint gc) {
      // An extension method, true for these four constraint types and for any type derived from
      // them.
      return 
        gc is QuadrantGateConstraint ||
        gc is HingedGateConstraint ||
        gc is StaggeredGateConstraint ||
        gc is VerticalGateConstraint;
    }

    public static double World2Logical2World(double value, 
                                             Measurement srcM, 
                                             Scale srcS,
                                             Measurement dstM,
                                             Scale dstS) {
      // The source world value is first turned into a logical value, and the result is the world
      // value at that logical position under the destination measurement and scale.
      var logicalValue = Measurement.WorldToLogical(srcM, srcS, value);
      return Measurement.LogicalToWorld(dstM, dstS, logicalValue);
    }
  }
}
