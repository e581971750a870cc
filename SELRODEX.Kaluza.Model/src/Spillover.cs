/*
 * Holds a square matrix of spillover coefficients for a listmode compensation. It starts at 0 by 0
 * and is resized by the owner through the internal Size setter. The default for each cell is the
 * identity matrix, with 1.0 on the diagonal and 0.0 elsewhere. Clear restores this default,
 * IsEmpty tests for it, and resizing fills new diagonal cells from it. The indexer only accepts
 * values within limits read from the application settings. Equality requires equal size and every
 * cell equal.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.Model {
  /// <summary>
  /// The spillover matrix is a square floating-point matrix whose elements range from
  /// the minimum to the maximum permissible spillover value.
  /// </summary>
  public sealed class Spillover: IEquatable<Spillover> {

    public Analysis Analysis { get { return _Analysis; } }

    /// <summary>
    /// Accesses the value at the specified zero-based row and column index.
    /// </summary>
    public Double this[Int32 row, Int32 column] {
      get { CheckIndexParameters(row, column); return _Matrix[row, column]; }
      set {
        CheckIndexParameters(row, column);
        // The range check applies only here; CopyTo and resizing write cells through SetValue or
        // directly.
        if (!IsValid(value)) throw new ArgumentOutOfRangeException("value");
        SetValue(row, column, value);
      }
    }

    /// <summary>
    /// Determines whether this object has only the default values for all elements.
    /// </summary>
    public Boolean IsEmpty {
      get {
        for (int row = 0; row < Size; row++) {
          for (int col = 0; col < Size; col++) {
            // The comparison is against identity rather than zero, so a freshly resized matrix
            // counts as empty.
            if (_Matrix[row, col] != GetCellDefault(row, col)) return false;
          }
        }
        return true;
      }
    }

    /// <summary>
    /// Gets the maximum permissible spillover value.
    /// </summary>
    public static Double MaximumSpilloverValue { get { return _MaximumSpilloverValue; } }
    /// <summary>
    /// Gets the minimum permissible spillover value.
    /// </summary>
    public static Double MinimumSpilloverValue { get { return _MinimumSpilloverValue; } }
    public ListmodeCompensation Owner { get { return _Owner; } }

    public void Clear() {
      for (int row = 0; row < Size; row++) {
        for (int col = 0; col < Size; col++) {
          // Writing through the indexer range-checks the default 1.0 and 0.0 against the
          // configured limits.
          this[row, col] = GetCellDefault(row, col);
        }
      }
    }
    public void CopyTo(Spillover other) {
      if (other == null) throw new ArgumentNullException("other");
      if (Size != other.Size) throw new ArgumentException("the size of other does not match the size of this object");
      for (int row = 0; row < Size; row++) {
        for (int col = 0; col < Size; col++) {
          other.SetValue(row, col, _Matrix[row, col]);
        }
      }
    }
    public Boolean Equals(Spillover other) {
      if (other == null) return false;
      // Size is compared first, so the loops never index past the smaller matrix.
      if (Size != other.Size) return false;
      for (int row = 0; row < Size; row++) {
        for (int col = 0; col < Size; col++) {
          if (_Matrix[row, col] != other._Matrix[row, col]) return false;
        }
      }
      return true;
    }
    public override Boolean Equals(Object obj) { return Equals(obj as Spillover); }
    public override Int32 GetHashCode() {
      int hash = Size.GetHashCode();
      for (int row = 0; row < Size; row++) {
        for (int col = 0; col < Size; col++) {
          hash ^= _Matrix[row, col].GetHashCode();
        }
      }
      return hash;
    }

    public static Boolean IsValid(Double value) { return ((value >= _MinimumSpilloverValue) && (value <= _MaximumSpilloverValue)); }

    public void Transpose() {
      for (int row = 0; row < Size; row++) {
        for (int col = 0; col < Size; col++) {
          // Only cells above the diagonal start a swap, so each pair is exchanged once; swapping
          // at every cell would exchange each pair twice and leave the matrix as it was.
          if (row < col) {
            Double next = _Matrix[row, col];
            _Matrix[row, col] = _Matrix[col, row];
            _Matrix[col, row] = next;
          }
        }
      }
    }

    #region Internals

    internal Int32 Size {
      // The matrix is always square, so the first dimension gives the size; for 0 by 0 the upper
      // bound is -1, giving 0.
      get { return _Matrix.GetUpperBound(0) + 1; }
      set {
        if (value < 0) throw new ArgumentOutOfRangeException("value");
        int current = _Matrix.GetUpperBound(0) + 1;
        if (current != value) {
          // A fresh array is built because a rectangular array cannot change its dimensions in
          // place.
          Double[,] next = new Double[value, value];
          int min = Math.Min(value, current);
          for (int row = 0; row < min; row++) {
            for (int col = 0; col < min; col++) {
              next[row, col] = _Matrix[row, col];
            }
          }
          // Only the new lower-right block needs defaults, because other new cells lie off the
          // diagonal and are already 0.0. Example: growing from 2 to 3 copies the 2 by 2 block and
          // sets only [2,2] to 1.0; shrinking from 3 to 2 keeps the top-left 2 by 2 block, and
          // this loop does nothing.
          for (int row = min; row < value; row++) {
            for (int col = min; col < value; col++) {
              next[row, col] = GetCellDefault(row, col);
            }
          }
          _Matrix = next;
        }
      }
    }

    internal Spillover(ListmodeCompensation owner) {
      if (owner == null) throw new ArgumentNullException("owner");
      _Analysis = owner.Analysis;
      _Matrix = new Double[0, 0];
      _Owner = owner;
    }

    void CheckIndexParameters(Int32 row, Int32 column) {
      if ((row < 0) || (row >= Size)) throw new ArgumentOutOfRangeException("row");
      if ((column < 0) || (column >= Size)) throw new ArgumentOutOfRangeException("column");
    }
    static Double GetCellDefault(Int32 row, Int32 column) { return ((row == column) ? 1.0 : 0.0); }
    void SetValue(Int32 row, Int32 column, Double value) { _Matrix[row, column] = value; }

    Analysis _Analysis;
    Double[,] _Matrix;
    ListmodeCompensation _Owner;

    /// <summary>
    /// Being static readonly, the limits are read once per process, so later changes to the
    /// settings do not affect IsValid.
    /// </summary>
    static readonly Double _MaximumSpilloverValue = Settings.Default.MaximumSpilloverValue;
    static readonly Double _MinimumSpilloverValue = Settings.Default.MinimumSpilloverValue;

    #endregion
  }
}
