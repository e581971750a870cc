namespace SELRODEX.Kaluza.Model {
  using SELRODEX.Kaluza.Core;
  using System;

  /// <summary>
  /// Represents an elliptical radar gate drawn on a radar plot.
  /// </summary>
  /// <seealso cref="RadarPolygonalGate"/>
  public class RadarEllipticalGate : Gate, IEquatable<RadarEllipticalGate> {
    /// <summary>
    /// Gets or sets the A-coefficient of the gate that defines the length of the semi-axis along the X axis.
    /// </summary>
    /// <value>
    /// The A-coefficient of the gate that defines the length of the semi-axis along the X axis.
    /// </value>
    public double A {
      // The constructor adds exactly two coefficients, so index 0 always exists for a gate built
      // through it.
      get { return Coefficients[0]; }
      set { Coefficients[0] = value; }
    }

    /// <summary>
    /// Gets or sets the B-coefficient of the gate that defines the length of the semi-axis along the Y axis.
    /// </summary>
    /// <value>
    /// The B-coefficient of the gate that defines the length of the semi-axis along the Y axis.
    /// </value>
    public double B {
      get { return Coefficients[1]; }
      set { Coefficients[1] = value; }
    }
    /// <summary>
    /// Gets or sets X value of the center point of the gate.
    /// </summary>
    /// <value>
    /// The X value of the center point of the gate.
    /// </value>
    public double X {
      get {
        // Point 0 is the centre; the constructor adds it, so this index is valid from construction
        // onward.
        return Points[0].X;
      }
      set {
        // PointM is replaced as a whole instead of mutated, so the point list sees the change as a
        // normal assignment.
        Points[0] = new PointM(value, Points[0].Y);
      }
    }

    /// <summary>
    /// Gets or sets Y value of the center point of the gate.
    /// </summary>
    /// <value>
    /// The Y value of the center point of the gate.
    /// </value>
    public double Y {
      get {
        return Points[0].Y;
      }
      set {
        Points[0] = new PointM( Points[0].X, value );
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
    /// <param name="visitor">The visitor for the <see cref="RadarEllipticalGate"/>.</param>
    public override void Accept(IGateVisitor visitor) {
      visitor.Visit(this);
    }

    /// <inheritdoc />
    public override void CopyTo(Gate other, bool copyAxisMeasurements) {
      if (other == null)
        throw new ArgumentNullException("other");
      // Only another elliptical radar gate is accepted; the centre and semi-axes are expected to
      // be carried by the base copy.
      if (!(other is RadarEllipticalGate)) {
        throw new ArgumentException("other is not radarElliptical gate");
      }
      // Call base to copy the axis data.
      base.CopyTo(other, copyAxisMeasurements);
    }

    /// <inheritdoc />
    public override bool Equals(Gate other) {
      return Equals(other as RadarEllipticalGate);
    }

    /// <inheritdoc />
    public bool Equals(RadarEllipticalGate other) {
      return base.Equals(other);
    }

    /// <inheritdoc />
    public override bool Equals(object obj) {
      return Equals(obj as RadarEllipticalGate);
    }

    /// <inheritdoc />
    public override int GetHashCode() {
      return base.GetHashCode();
    }

    /// <summary>
    /// Gates can internally swap their axes, inverting the logic of their constraints.  This method is meant to hide this
    /// detail and protect the state of a gate from getting in an invalid state.
    /// </summary>
    internal override void SwapAxes( bool points ) {
      // Radar axes are set by angle, so an X/Y swap is not defined for them and always throws.
      throw new InvalidOperationException("Cannot swap axes on a radar gate.");
    }

    internal RadarEllipticalGate(GateList owner, DataSetRef ds, string name)
      : base(owner, ds, name) {
      // Two coefficients, A then B, must exist before the A and B properties are used; both start
      // at zero.
      Coefficients.Add(0);
      Coefficients.Add(0);
      // One point holds the centre; X and Y read and write Points[0] and would fail on an empty
      // list.
      Points.Add(PointM.Default);
    }
  }
}
