/*
 * Holds the ordered corner points of a Gate in a list capped at a maximum read from the settings.
 * Replacing a point through the indexer applies the change first. It then runs a
 * GatePointListRules visitor for that index over the owner's constraints, with link constraints
 * deduplicated and visited after all others; UpdateLinkConstraint reruns only the link
 * constraints. Add enforces the cap through CanAdd, while Insert, RemoveAt, Remove, Clear and
 * CopyTo change the list directly without the cap check or visitors. Equality and hashing depend
 * on the points and their order, not on the owner.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;


namespace SELRODEX.Kaluza.Model {
	public class GatePointList : IList<PointM>, IReadOnlyCollectionSource<PointM> , IEquatable<GatePointList> {

    public int Count {
      get {
        return _List.Count;
      }
    }

    public bool IsReadOnly {
      get {
        return false;
      }
    }

    public PointM this[int index] {
      get {
        return _List[index];
      }
      set {
        // Checked here so a bad index throws before the action runs or any constraint visitor is
        // created.
        if (index < 0 || index >= Count) {
          throw new ArgumentOutOfRangeException("index");
        }
        Constrained(index, a => a._List[index] = value);
      }
    }

    /// <summary>
    /// Ensure that this instance's LinkMultiQuadrantGatesConstraint
    /// is satisfied.
    /// </summary>
    /// <remarks>
    /// An operation performed from the undo/redo stack  might change
    /// the cytometer settings of the gate in a way that would break a link.
    /// </remarks>

    public void UpdateLinkConstraint() {
      // Index 0 is passed because no particular point changed; only link constraints are visited,
      // each once even if the owner lists it more than once.
      var visitor = new GatePointListRules(_Owner, 0);

      var linkConstraints = new List<LinkMultiQuadrantGatesConstraint>();
      foreach (GateConstraint constraint in _Owner.Constraints) {
        var sConstraint = constraint as LinkMultiQuadrantGatesConstraint;
        if (sConstraint != null && !linkConstraints.Contains(sConstraint)) {
          linkConstraints.Add(sConstraint);
        }
      }

      foreach (LinkMultiQuadrantGatesConstraint constraint in linkConstraints) {
        constraint.Accept(visitor);
      }
    }

    internal GatePointList(Gate owner) {
      _List = new List<PointM>();
      _Owner = owner;
    }

    public static int MaximumCount {
      get {
        return _MaximumCount;
      }
    }

    public Gate Owner {
      get {
        return _Owner;
      }
    }

    public void Add(PointM item) {
      var message = CanAdd();
      if (message != null) {
        throw new KaluzaException(message);
      }
      _List.Add(item);
    }

    public ReadOnlyCollection<PointM> AsReadOnly() {
      return _List.AsReadOnly();
    }

    public KaluzaMessage CanAdd() {
      // Uses >= so a list already at the maximum rejects the next point: with a maximum of 3 and
      // three points, CanAdd returns the message and Add throws.
      if (_List.Count >= _MaximumCount) {
        return ModelMessages.TooManyPoints();
      }
      return null;
    }

    public void Clear() {
      _List.Clear();
    }

    public bool Contains(PointM item) {
      return _List.Contains(item);
    }

    public void CopyTo(GatePointList other) {
      if (other == null) {
        throw new ArgumentNullException("other");
      }
      // Replaces rather than appends: other ends up with exactly this list's points in the same
      // order, whatever it held before.
      other._List.Clear();
      other._List.AddRange(_List);
    }

    public void CopyTo(PointM[] array, int arrayIndex) {
      _List.CopyTo(array, arrayIndex);
    }

    public override bool Equals(object obj) {
      return Equals(obj as GatePointList);
    }

    public bool Equals(GatePointList other) {
      if (other == null) {
        return false;
      }
      // Order-sensitive: lists holding the same points in a different order are not equal.
      return _List.SequenceEqual(other._List);
    }

    public IEnumerator<PointM> GetEnumerator() {
      return _List.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    public override int GetHashCode() {
      int hash = 0;
      for (int i = 0; i < _List.Count; i++) {
        var point = _List[i] ;
        // Each point's hash is shifted right by 0 to 3 bits according to its position, so index 5
        // shifts by 1, which makes the result depend on order as Equals does. It is recomputed
        // from the current points on every call, so it changes when the list changes.
        hash ^= point.GetHashCode() >> (i % 4);
      }
      return hash;
    }

    public int IndexOf(PointM item) {
      return _List.IndexOf(item);
    }

    public void Insert(int index, PointM item) {
      _List.Insert(index, item);
    }

    public void RemoveAt(int index) {
      _List.RemoveAt(index);
    }

    public bool Remove(PointM item) {
      return _List.Remove(item);
    }

    public override string ToString() {
      var sb = new StringBuilder();
      sb.Append("Count = ");
      sb.Append(_List.Count);
      return sb.ToString();
    }

    void Constrained(int index, Action<GatePointList> action) {
      // The change is applied before the visitors run, so the rules see the new point value.
      action(this);
      var visitor = new GatePointListRules(_Owner, index);
      var linkConstraints = new List<LinkMultiQuadrantGatesConstraint>();
      foreach (GateConstraint constraint in _Owner.Constraints) {
        var sConstraint = constraint as LinkMultiQuadrantGatesConstraint;
        if (sConstraint != null) {
          if (!linkConstraints.Contains(sConstraint)) {
            linkConstraints.Add(sConstraint);
          }
        } else {
          // Non-link constraints are visited at once in the owner's order; link constraints are
          // collected and visited afterwards, once each.
          constraint.Accept(visitor);
        }
      }

      foreach (LinkMultiQuadrantGatesConstraint constraint in linkConstraints) {
        constraint.Accept(visitor);
      }
    }

    List<PointM> _List;

    Gate _Owner;

    /// <summary>
    /// Read once from the application settings when the type is initialized.
    /// </summary>
    static int _MaximumCount = Properties.Settings.Default.MaximumPointsPerGate;

	}
}
