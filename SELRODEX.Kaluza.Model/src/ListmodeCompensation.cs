/*
 * Pairs an autofluorescence vector with a spillover matrix for one data set and treats them as a
 * unit: clearing, copying, equality, hashing and emptiness each combine both parts. The internal
 * Size setter resizes both parts to the same column count, which keeps their CopyTo size checks in
 * agreement between compensations.
 */
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Model {
  /// <summary>
  /// A listmode compensation holds the autofluorescence vector and the spillover matrix
  /// used to compensate the listmode data of a data set.
  /// </summary>
  public sealed class ListmodeCompensation: IEquatable<ListmodeCompensation> {

    public Analysis Analysis { get { return _Analysis; } }
    public Autofluorescence Autofluorescence { get { return _Autofluorescence; } }
    public Boolean IsEmpty { get { return _Autofluorescence.IsEmpty && _Spillover.IsEmpty; } }
    public DataSet Owner { get { return _Owner; } }
    public Spillover Spillover { get { return _Spillover; } }

    public void Clear() {
      _Autofluorescence.Clear();
      _Spillover.Clear();
    }
    public void CopyTo(ListmodeCompensation other) {
      // If the sizes differ, the autofluorescence copy throws first, so the spillover matrix is
      // left unchanged.
      _Autofluorescence.CopyTo(other._Autofluorescence);
      _Spillover.CopyTo(other._Spillover);
    }
    public Boolean Equals(ListmodeCompensation other) {
      if (other == null) return false;
      return (_Autofluorescence.Equals(other._Autofluorescence) && _Spillover.Equals(other._Spillover));
    }
    public override Boolean Equals(Object obj) { return Equals(obj as ListmodeCompensation); }
    public override Int32 GetHashCode() { return _Autofluorescence.GetHashCode() ^ _Spillover.GetHashCode(); }

    #region Internals

    /// <summary>
    /// Size is read from the vector alone; the setter keeps the matrix at the same dimension.
    /// </summary>
    internal Int32 Size { get { return _Autofluorescence.Size; } set { _Autofluorescence.Size = value; _Spillover.Size = value; } }

    internal ListmodeCompensation(DataSet owner) {
      _Owner = owner;
      // _Analysis is set before the parts are built because their constructors read
      // owner.Analysis, which returns this field.
      _Analysis = owner.Analysis;
      _Autofluorescence = new Autofluorescence(this);
      _Spillover = new Spillover(this);
    }

    Analysis _Analysis;
    readonly Autofluorescence _Autofluorescence;
    DataSet _Owner;
    readonly Spillover _Spillover;

    #endregion
  }
}
