/*
 * Pairs a ColorPattern with an integer Threshold as a value type with value equality over both
 * members. The == and != operators go through Equals(ColorBand), so two bands with the same
 * pattern and threshold compare equal.
 */
using System;
using System.Text;

namespace SELRODEX.Kaluza.Model {
  public struct ColorBand : IEquatable<ColorBand> {
    public ColorPattern Color { get; set; }
    // Set to 0 by default.
    public int Threshold { get; set; }

    public override bool Equals(object obj) {
      return obj is ColorBand&&Equals((ColorBand) obj);
    }

    public bool Equals(ColorBand other) {
      return Equals(Color,other.Color)&&Equals(Threshold,other.Threshold);
    }

    public override int GetHashCode() {
      return Color.GetHashCode()^Threshold.GetHashCode();
    }

    // Provide operator == since we're overloading operator !=.
    public static bool operator !=(ColorBand left,ColorBand right) {
      return !(left==right);
    }

    public static bool operator ==(ColorBand left,ColorBand right) {
      return left.Equals(right);
    }

    public override string ToString() {
      var sb = new StringBuilder();
      // Only the threshold is printed: a band with threshold 5 shows as "5" whatever its color.
      sb.Append(Threshold);
      return sb.ToString();
    }
  }
}
