/*
 * Keeps two or more gates of one protocol in step. Whenever a gate joins, its coefficients,
 * points, angle and center are pushed onto every other gate in the chain. The internal constructor
 * checks the first two gates and the linkable gate types, and Link adds further gates of the same
 * type. Unlink removes a gate and asks the owning collection to drop the whole constraint once
 * fewer than two remain. Each gate is told about the constraint through AddConstraint and
 * RemoveConstraint, so the gate and the list change together.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SELRODEX.Kaluza.Model {

  /// <summary>
  /// A chain of two or more gates that are related to each other.
  /// <para>
  /// A linked gate copies its coefficients, points, angle and center to every other gate
  /// in its chain.
  /// </para>
  /// </summary>
  public sealed class LinkedGateConstraint: GateConstraint, IEquatable<LinkedGateConstraint> {

    public override Int32 Count { get { return _Gates.Count; } }
    public override IEnumerable<Gate> Gates { get { return _Gates; } }

    public override void Accept(IGateConstraintVisitor visitor) { visitor.Visit(this); }
    public override Boolean Equals(GateConstraint other) { return Equals(other as LinkedGateConstraint); }
    public Boolean Equals(LinkedGateConstraint other) {
      if (other == null) return false;
      return _Gates.SequenceEqual(other._Gates);
    }
    public override Boolean Equals(Object obj) { return Equals(obj as LinkedGateConstraint); }
    public override Int32 GetHashCode() {
      // XOR ignores order, so chains holding the same gates in a different order hash alike even
      // though Equals compares order; equal chains still always hash equal.
      return _Gates.Aggregate(0, (hash, next) => hash ^= next.GetHashCode());
    }
    public void Link(Gate gate) {
      if (gate == null) throw new ArgumentNullException("gate");
      if (_Gates.Contains(gate)) throw new ArgumentException("gate already belongs to this constraint");
      if (!Owner.Owner.OwnsGate(gate)) throw new ArgumentException("gate1 must belong to the same protocol as this linked gate constraint");
      // Comparing against the first gate's exact runtime type keeps every member the same type,
      // and so within the types the constructor accepts.
      if (gate.GetType() != _Gates.First().GetType()) throw new ArgumentException("all gates in the linked constraint must be the same type of gate");
      _Gates.Add(gate);
      gate.AddConstraint(this);
      // The newly linked gate is the source, so its shape overwrites every gate already in the
      // chain.
      UpdateLink(gate);
    }
    public override String ToString() {
      var buffer = new StringBuilder();
      buffer.Append("Linked Gates = ");
      buffer.Append(_Gates.Count);
      return buffer.ToString();
    }
    public Boolean Unlink(Gate gate) {
      // Matching is by reference, so an object that merely compares equal is not removed; a gate
      // that is not in the chain returns false and is left untouched.
      if (_Gates.RemoveAll(g => object.ReferenceEquals(g, gate)) > 0) {
        gate.RemoveConstraint(this);
        // destroy this linked constraint if its removal results in an invalid link count
        if (_Gates.Count < 2) Owner.Remove(this);
        return true;
      }
      return false;
    }

    #region Internals

    List<Gate> _Gates = new List<Gate>();

    internal LinkedGateConstraint(GateConstraintCollection owner, Gate gate1, Gate gate2): base(owner) {
      if (gate1 == null) throw new ArgumentNullException("gate1");
      if (gate2 == null) throw new ArgumentNullException("gate2");
      if (!Owner.Owner.OwnsGate(gate1)) throw new ArgumentException("gate1 must belong to the same protocol as this linked gate constraint");
      if (!Owner.Owner.OwnsGate(gate2)) throw new ArgumentException("gate2 must belong to the same protocol as this linked gate constraint");
      if (object.ReferenceEquals(gate1, gate2)) throw new ArgumentException("gate1 and gate2 must be two different gates");
      if (gate1.GetType() != gate2.GetType()) throw new ArgumentException("gate1 and gate2 must be the same type of gate");
      // The is checks also accept types derived from these; because gate2 has exactly gate1's
      // type, checking gate1 covers both.
      if (!(gate1 is EllipticalGate || gate1 is LinearGate || gate1 is PolygonalGate || gate1 is RectangularGate || gate1 is RadarEllipticalGate || gate1 is RadarPolygonalGate || gate1 is RadarRectangularGate)) throw new ArgumentException("gate type cannot be linked");
      gate1.AddConstraint(this);
      gate2.AddConstraint(this);
      _Gates.Add(gate1);
      _Gates.Add(gate2);
      // gate1 is the source, so gate2 takes on gate1's shape.
      UpdateLink(gate1);
    }

    /// <summary>
    /// Writes only when the current value differs by Equals, so a target already in step is not
    /// assigned again.
    /// </summary>
    static void SetIfNot<T>(T value, Func<T> get, Action<T> set) { if (!get().Equals(value)) set(value); }

    internal override void SwapAxes(Gate source, Boolean points) { source.SwapAxes(points); }

    void UpdateLink(Gate gate) {
      // When the source gate's data set reports CheckDatasetIsClear as true, nothing is copied and
      // the other gates keep their shapes.
      if (gate != null && gate.DataSetRef != null && gate.DataSetRef.DataSet != null && gate.DataSetRef.DataSet.CheckDatasetIsClear()) return;
      foreach (var target in _Gates.Where(a => !object.ReferenceEquals(a, gate))) {
        {
          var value = gate.Coefficients;
          // Coefficients and points are copied into the target's existing objects through CopyTo,
          // while angle and center are assigned directly.
          SetIfNot(value, () => target.Coefficients, v => v.CopyTo(target.Coefficients));
        }
        {
          var value = gate.Points;
          SetIfNot(value, () => target.Points, v => v.CopyTo(target.Points));
        }
        {
          var value = gate.Angle;
          SetIfNot(value, () => target.Angle, v => target.Angle = v);
        }
        {
          var value = gate.CenterX;
          SetIfNot(value, () => target.CenterX, v => target.CenterX = v);
        }
        {
          var value = gate.CenterY;
          SetIfNot(value, () => target.CenterY, v => target.CenterY = v);
        }
      }
    }

    #endregion
  }
}
