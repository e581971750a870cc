namespace SELRODEX.Kaluza.Model {
  using System;

  /// <summary>
  /// Represents a rectangular radar gate drawn on a radar plot.
  /// </summary>
  /// <seealso cref="RadarPolygonalGate"/>
  public sealed class RadarRectangularGate : Gate, IEquatable<RadarRectangularGate> {
    /// <summary>
    /// Gets or sets X value of the first point of the gate.
    /// </summary>
    /// <value>
    /// The X value of the first point of the gate.
    /// </value>
    public double X0 {
      get {
        // The constructor adds two points, so indices 0 and 1 are always present for X0..Y1.
        return Points[0].X;
      }
      set {
        Points[0] = new PointM(value, Points[0].Y);
      }
    }

    /// <summary>
    /// Gets or sets X value of the last point of the gate.
    /// </summary>
    /// <value>
    /// The X value of the last point of the gate.
    /// </value>
    public double X1 {
      get {
        return Points[1].X;
      }
      set {
        Points[1] = new PointM(value, Points[1].Y);
      }
    }
    /// <summary>
    /// Gets or sets Y value of the first point of the gate.
    /// </summary>
    /// <value>
    /// The Y value of the first point of the gate.
    /// </value>
    public double Y0 {
      get {
        return Points[0].Y;
      }
      set {
        Points[0] = new PointM(Points[0].X, value);
      }
    }
    /// <summary>
    /// Gets or sets Y value of the last point of the gate.
    /// </summary>
    /// <value>
    /// The Y value of the last point of the gate.
    /// </value>
    public double Y1 {
      get {
        return Points[1].Y;
      }
      set {
        Points[1] = new PointM(Points[1].X, value);
      }
    }

    /// <summary>
    /// <para>
    /// Notifies the visitor object of its concrete type.  Concrete types implement the gates visitor interface by calling
    /// the corresponding visit method using themself as an argument.  For instance if the concrete type is a
    /// <see cref="PolygonalGate"/>, <paramref name="visitor"/> is called by passing the <see cref="PolygonalGate"/> as an
    /// argument with <see cref="IGateVisitor.Visit(RectangularGate)"/> or its overload.
    /// </para>
    /// </summary>
    /// <param name="visitor">The visitor for the <see cref="RadarRectangularGate"/>.</param>
    public override void Accept(IGateVisitor visitor) {
      visitor.Visit(this);
    }

    /// <inheritdoc />
    public override void CopyTo(Gate other, bool copyAxisMeasurements) {
      if (other == null)
        throw new ArgumentNullException("other");
      if (!(other is RadarRectangularGate)) {
        throw new ArgumentException("other is not radarRectangular gate");
      }
      // Call base to copy the axis data.
      base.CopyTo(other, copyAxisMeasurements);
    }

    /// <inheritdoc />
    public override bool Equals(Gate other) {
      return Equals(other as RadarRectangularGate);
    }

    /// <inheritdoc />
    public bool Equals(RadarRectangularGate other) {
      return base.Equals(other);
    }


    /// <inheritdoc />
    public override bool Equals(object obj) {
      return Equals(obj as RadarRectangularGate);
    }

    /// <inheritdoc />
    public override int GetHashCode() {
      return base.GetHashCode();
    }

    /// <summary>
    /// Normalizes the gate so that its first point holds the smaller X and Y values.
    /// </summary>
    public void Normalize() {
      // Each axis is ordered on its own, so a gate drawn from (5,2) to (1,8) becomes (1,2)-(5,8).
      if (X0 > X1) {
        // Each assignment below rebuilds the whole point, so the old value must be held before X0
        // is overwritten.
        var sample = X0;
        X0 = X1;
        X1 = sample;
      }
      if (Y0 > Y1) {
        var reagent = Y0;
        Y0 = Y1;
        Y1 = reagent;
      }
    }

    /// <summary>
    /// Gates can internally swap their axes, inverting the logic of their constraints.  This method is meant to hide this
    /// detail and protect the state of a gate from getting in an invalid state.
    /// </summary>
    internal override void SwapAxes( bool points ) {
      // Radar axes are placed by angle, so swapping them is refused rather than silently inverting
      // constraints.
      throw new InvalidOperationException("Cannot swap axes on a radar gate.");
    }

    internal RadarRectangularGate(GateList owner, DataSetRef ds, string name)
        : base(owner, ds, name) {
      // Exactly two corner points are created, first and last; Normalize and the X0..Y1 accessors
      // rely on that count.
      Points.Add(PointM.Default);
      Points.Add(PointM.Default);
    }
  }
}
