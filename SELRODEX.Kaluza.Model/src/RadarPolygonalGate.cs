namespace SELRODEX.Kaluza.Model {
  using System;

  /// <summary>
  /// Represents a polygonal gate drawn on a radar plot.
  /// </summary>
  public sealed class RadarPolygonalGate : Gate, IEquatable<RadarPolygonalGate> {
    /// <summary>
    /// <para>
    /// Notifies the visitor object of its concrete type.  Concrete types implement the gates visitor interface by calling
    /// the corresponding visit method using themself as an argument.  For instance if the concrete type is a
    /// <see cref="PolygonalGate"/>, <paramref name="visitor"/> is called by passing the <see cref="PolygonalGate"/> as an
    /// argument with <see cref="IGateVisitor.Visit(RectangularGate)"/> or its overload.
    /// </para>
    /// </summary>
    /// <param name="visitor">The visitor for the <see cref="RadarPolygonalGate"/>.</param>
    public override void Accept(IGateVisitor visitor) {
      visitor.Visit(this);
    }

    /// <inheritdoc />
    public override void CopyTo(Gate other, bool copyAxisMeasurements) {
      if (other == null)
        throw new ArgumentNullException("other");
      // The type check is strict, so copying a polygon onto another radar gate kind throws rather
      // than copying only the shared axis data.
      if (!(other is RadarPolygonalGate)) {
        throw new ArgumentException("other is not radar polygonal gate");
      }
      // Call base to copy the axis data.
      base.CopyTo(other, copyAxisMeasurements);
    }

    /// <inheritdoc />
    public override bool Equals(Gate other) {
      // Any gate that is not a RadarPolygonalGate, including null, reaches the typed overload as
      // null, so gates of other kinds never compare equal.
      return Equals(other as RadarPolygonalGate);
    }

    /// <inheritdoc />
    public bool Equals(RadarPolygonalGate other) {
      return base.Equals(other);
    }

    /// <inheritdoc />
    public override bool Equals(object obj) {
      return Equals(obj as RadarPolygonalGate);
    }

    /// <inheritdoc />
    public override int GetHashCode() {
      // Hashing defers to the base, matching Equals, which adds nothing beyond the base
      // comparison.
      return base.GetHashCode();
    }

    /// <summary>
    /// Gates can internally swap their axes, inverting the logic of their constraints.  This method is meant to hide this
    /// detail and protect the state of a gate from getting in an invalid state.
    /// </summary>
    internal override void SwapAxes( bool points ) {
      // Radar gates place their axes by angle instead of as a fixed X/Y pair, so swapping has no
      // meaning and is refused outright.
      throw new InvalidOperationException("Cannot swap axes on a radar gate.");
    }

    /// <summary>
    /// Unlike the ellipse and rectangle, no points are added here; the polygon starts empty and its
    /// vertices are added later.
    /// </summary>
    internal RadarPolygonalGate(GateList owner, DataSetRef ds, string name)
        : base(owner, ds, name) {
    }
  }
}
