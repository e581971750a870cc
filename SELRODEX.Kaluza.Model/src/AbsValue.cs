/*
 * Wraps a double and exposes it as a nullable Int64 rounded half-to-even (2.5 gives 2), with null
 * for NaN or for a rounded value beyond the Int64 range; IsNA reports NaN.
 */
using System;

namespace SELRODEX.Kaluza.Model {

  public class AbsValue {
    public Int64? Value {
      get {
        if (Double.IsNaN(_Value)) {
          return null;
        }
        if (Math.Round(_Value) > Int64.MaxValue ||
            Math.Round(_Value) < Int64.MinValue) {
          return null;
        }
        return (Int64)Math.Round(_Value);
      }
    }

    public Boolean IsNA {
      get {
        return Double.IsNaN(_Value);
      }
    }

    private Double _Value;

    public AbsValue(Double value) {
      _Value = value;
    }
  }
}
