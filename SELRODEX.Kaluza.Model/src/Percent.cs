/*
 * Immutable value type marking a number as a percentage. Equality compares the wrapped doubles,
 * and ToString formats the bare number through Invariant.Format without a percent sign.
 */
using System;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model {

  public struct Percent {
    private Double _Value;

    public Double Value {
      get {
        return _Value;
      }
    }

    public override Boolean Equals(Object obj) {
      // Uses == on doubles, so a NaN percent is not equal to itself.
      return obj is Percent && ((Percent)obj)._Value == _Value;
    }

    public override Int32 GetHashCode() {
      return _Value.GetHashCode();
    }

    public Percent(Double value) {
      _Value = value;
    }

    public override String ToString() {
      return Invariant.Format("{0}", _Value);
    }

    public static Boolean operator !=(Percent left, Percent right) {
      return !(left == right);
    }

    public static Boolean operator ==(Percent left, Percent right) {
      return left.Equals(right);
    }
  }
}
