/*
 * Stores one value per column for a listmode compensation; the indexer only accepts values from 0
 * to 1. The list starts empty and changes length only through the internal Size setter, which the
 * owning compensation drives together with its spillover matrix, and new columns start at 0.0.
 * Equality compares the values in order, and IsEmpty means every value is exactly zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model {
  /// <summary>
  /// An autofluorescence vector is an array of non-negative numbers used to fine-tune compensation.
  /// </summary>
  public sealed class Autofluorescence: IEquatable<Autofluorescence>, IReadOnlyCollectionSource<Double> {

    public Analysis Analysis { get { return _Analysis; } }

    /// <summary>
    /// Returns the number of non-negative floating-point numbers in this collection.
    /// </summary>
    public Int32 Count { get { return _List.Count; } }

    /// <summary>
    /// Gets or sets the element at the specified index.
    /// </summary>
    public Double this[Int32 column] {
      get { CheckIndexParameter(column); return _List[column]; }
      set {
        CheckIndexParameter(column);
        // Values outside 0 to 1 are rejected, and so is NaN because both of its comparisons are
        // false; CopyTo and the Size setter write without this check.
        if (!IsValid(value)) throw new ArgumentOutOfRangeException("value");
        SetValue(column, value);
      }
    }

    public Boolean IsEmpty { get { return _List.All(n => (n == 0.0)); } }
    public ListmodeCompensation Owner { get { return _Owner; } }

    public ReadOnlyCollection<Double> AsReadOnly() { return _List.AsReadOnly(); }
    public IEnumerator<Double> GetEnumerator() { return _List.GetEnumerator(); }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    public void Clear() {
      for (int i = 0; i < _List.Count; i++) this[i] = 0.0;
    }
    public void CopyTo(Autofluorescence other) {
      if (other == null) throw new ArgumentNullException("other");
      if (Size != other.Size) throw new ArgumentException("the size of other does not match the size of this object");
      // Values go through SetValue, so they skip the 0 to 1 check; a size mismatch throws before
      // any value is written.
      for (int i = 0; i < _List.Count; i++) other.SetValue(i, _List[i]);
    }
    public Boolean Equals(Autofluorescence other) {
      if (other == null) return false;
      return _List.SequenceEqual(other._List);
    }
    public override Boolean Equals(Object obj) { return Equals(obj as Autofluorescence); }
    public override Int32 GetHashCode() {
      // Seeding with the count makes vectors of different lengths tend to hash differently even
      // when their values XOR to the same result.
      return _List.Aggregate(_List.Count.GetHashCode(), (hash, next) => hash ^= next.GetHashCode());
    }

    public static Boolean IsValid(Double value) {
      return ((value >= 0.0) && (value <= 1.0));
    }

    #region Internals

    internal Int32 Size {
      get { return _List.Count; }
      set {
        if (value < 0) throw new ArgumentOutOfRangeException("value");
        // Example: shrinking from 5 to 3 removes indexes 3 and 4, and growing from 3 to 5 appends
        // two 0.0 entries while keeping the existing values.
        if (_List.Count > value) {
          _List.RemoveRange(value, _List.Count - value);
        } else if (_List.Count < value) {
          _List.AddRange(Enumerable.Repeat(0.0, value - _List.Count));
        }
      }
    }

    internal Autofluorescence(ListmodeCompensation owner) {
      if (owner == null) throw new ArgumentNullException("owner");
      _Analysis = owner.Analysis;
      _List = new List<Double>();
      _Owner = owner;
    }

    void CheckIndexParameter(Int32 column) { if ((column < 0) || (column >= Size)) throw new ArgumentOutOfRangeException("column"); }
    void SetValue(Int32 column, Double value) { _List[column] = value; }

    Analysis _Analysis;
    List<Double> _List;
    ListmodeCompensation _Owner;

    #endregion
  }
}
