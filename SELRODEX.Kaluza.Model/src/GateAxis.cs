namespace SELRODEX.Kaluza.Model {
  using SELRODEX.Kaluza.Core;
  using System;
  using System.Text;

  /// <summary>
  /// Represents a linear coordinate defined by an angle within a plane.
  /// </summary>
  public class GateAxis : IEquatable<GateAxis> {
    private double _Angle;
    private double _Length;
    private GateAxisList _Owner;
    private Scale _Scale;
    /// <summary>
    /// Converts <paramref name="logicalValue"/> to a world value.
    /// </summary>
    /// <param name="logicalValue">The logical value to be converted.</param>
    /// <returns>The converted logical value.</returns>
    public double LogicalToWorld(double logicalValue) {
      // With no measurement, logical and world values are the same, so the value passes through
      // unchanged.
      if (Measurement == null) {
        return logicalValue;
      }
      return Measurement.LogicalToWorld(Scale, logicalValue);
    }

    /// <summary>
    /// Converts <paramref name="worldValue"/> to a logical value.
    /// </summary>
    /// <param name="worldValue">The world value to be converted.</param>
    /// <returns>The converted logical value.</returns>
    public double WorldToLogical(double worldValue) {
      if (Measurement == null) {
        return worldValue;
      }
      return Measurement.WorldToLogical(Scale, worldValue);
    }

    /// <summary>
    /// Gets or sets the angular orientation of a gate.
    /// </summary>
    /// <value>
    /// The angular orientation of a gate, which is a value specified in degrees, where 0 is the x-axis and 90 is the
    /// y-axis.
    /// </value>
    public double Angle {
      get {
        return _Angle;
      }
      set {
        _Angle = value;
      }
    }

    /// <summary>
    /// Gets or sets the length of <see cref="GateLine"/> between <see cref="Gate"/>'s <see cref="PointY"/> and centroid.
    /// </summary>
    /// <value>
    /// Length of radas line
    /// </value>
    public double Length {
      get {
        return _Length;
      }
      set {
        _Length = value;
      }
    }

    /// <summary>
    /// Gets the owner.
    /// </summary>
    /// <value>The owner.</value>
    public GateAxisList Owner {
      get {
        return _Owner;
      }
    }

    private Measurement InternalMeasurement {
      get {
        // The measurement is resolved by name on every read, so an axis tracks protocol changes
        // and gives null when its name is empty.
        return string.IsNullOrEmpty(MeasurementName) ? null : MeasurementProtocol.Measurements[MeasurementName];
      }
    }

    /// <summary>
    /// Gets or sets the measurement for this axis.
    /// </summary>
    /// <value>
    /// The <see cref="Measurement">Measurement</see> for this axis.
    /// </value>
    /// <exception cref="ArgumentException">value does not belong to the gate protocol</exception>
    public Measurement Measurement {
      get {
        return this.InternalMeasurement;
      }
      set {
        // Setting the current measurement again passes even if its protocol differs; any other
        // measurement must come from this gate's protocol.
        if( value != null && ! object.ReferenceEquals(value, this.Measurement) && ! object.ReferenceEquals(value.Protocol, this.MeasurementProtocol) )
          throw new ArgumentException("value does not belong to the gate protocol");
        string measName = (value == null) ? null : value.Name;
        // The old measurement is read before the name changes, so the protocol can drop it if
        // nothing uses it any more.
        Measurement oldMeasurement = this.InternalMeasurement;
        this.MeasurementName = measName;
        if( this.MeasurementProtocol != null ) {
          // this can happen when a Gate is deserialized
          this.MeasurementProtocol.RemoveUnusedMeasurement(oldMeasurement);
        }
        // Changing the measurement alters what the gate selects, so the cached terms for this data
        // set are invalidated.
        _Owner.Owner.Owner.InvalidateMinTerms(_Owner.Owner.DataSetRef);
      }
    }
    
    /// <summary>
    /// The name of the measurement used for this axis.
    /// </summary>
    /// <value>The name of the measurement.</value>
    internal string MeasurementName { get; set; }

    /// <summary>
    /// Gets or sets the scale for this axis.
    /// </summary>
    /// <value>
    /// The scale for this axis.
    /// </value>
    public Scale Scale {
      get {
        return _Scale;
      }
      set {
        _Scale = value;
      }
    }

    private Protocol MeasurementProtocol {
      get {
        return _Owner.Owner.DataSetRef.Protocol;
      }
    }

    /// <summary>
    /// Copies each property in this object to the <paramref name="other">target object</paramref>.
    /// </summary>
    /// <param name="other">The target object.</param>
    /// <exception cref="ArgumentNullException"><paramref name="other"/> is <c>null</c>.</exception>
    public void CopyTo(GateAxis other) {
      if (other == null) {
        throw new ArgumentNullException("other");
      }
      Measurement measurement = null;
      if (Measurement != null) {
        // The measurement is looked up by name in the target's protocol, so a copy across
        // protocols fails with an error when that name is missing, before any field is changed.
        measurement = other.MeasurementProtocol.Measurements[MeasurementName];
        if (measurement == null) {
          throw new KaluzaException(ModelMessages.CopyGateTransformationMissing(MeasurementName));
        }
      }

      other._Angle = _Angle;
      other._Length = _Length;
      other.MeasurementName = MeasurementName;
      other._Scale = _Scale;
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <returns>
    /// true if the specified object  is equal to the current object; otherwise, false.
    /// </returns>
    /// <param name="obj">The object to compare with the current object. </param>
    public override bool Equals(object obj) {
      return this.Equals(obj as GateAxis);
    }
    /// <summary>
    /// Determines whether the specified <see cref="GateAxis"/> is equal to the current object.
    /// </summary>
    /// <returns>
    /// true if the specified <see cref="GateAxis"/> is equal to the current object; otherwise, false.
    /// </returns>
    /// <param name="other">The <see cref="GateAxis"/> to compare with the current object. </param>
    public bool Equals(GateAxis other) {
      if (other == null) {
        return false;
      }

      // Measurements are compared by name using the measurement name comparer, and GetHashCode
      // uses the same comparer, so the two stay consistent.
      return object.Equals(_Angle, other._Angle)
             && object.Equals(_Length, other._Length)
             && object.Equals(_Scale, other._Scale)
             && Measurement.NameComparer.Equals(MeasurementName, other.MeasurementName);
    }

    /// <summary>
    /// Serves as a hash function for a particular type. 
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object"/>.
    /// </returns>
    public override int GetHashCode() {
      return new HashCodeAccumulator()
        .CombineHashCode(_Angle)
        .CombineHashCode(_Length)
        .CombineHashCode(_Scale)
        .CombineHashCode(MeasurementName, Measurement.NameComparer)
        .Result;
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString() {
      StringBuilder sb = new StringBuilder();
      sb.Append("Measurement = ");
      sb.Append( string.IsNullOrEmpty( this.MeasurementName ) ? "(null)" : this.MeasurementName );
      sb.Append(", Scale = ");
      sb.Append(_Scale);
      sb.Append(", Angle = ");
      sb.Append(_Angle);
      sb.Append(", Length = ");
      sb.Append(_Length);
      return sb.ToString();
    }

    internal GateAxis(GateAxisList owner) {
      // A new axis starts with length 1 and no measurement, so conversions pass through unchanged.
      this._Length = 1;
      this._Owner = owner;
    }

    /// <summary>
    /// Gets the maximum logical value of the axis.
    /// </summary>
    /// <value>
    /// Maximum logical value of the axis.
    /// </value>
    public double Maximum {
      get { return Measurement != null ? Measurement.Range : Constants.MaximumLogicalValue; }
    }

    /// <summary>
    /// Gets the minimum logical value of the axis.
    /// </summary>
    /// <value>
    /// The minimum logical value of the axis.
    /// </value>
    public double Minimum {
      get { return Measurement != null ? Measurement.Minimum(Scale) : Constants.MinimumLogicalValue; }
    }



    /// <summary>
    /// Gets the minimum log coeffecentof the axis.
    /// </summary>
    /// <value>
    /// The minimum log coefficient of the axis.
    /// </value>
    public double CoefficientMin {
      get {
        if (Measurement == null)
          return Constants.MinimumLogicalValue;
        return Measurement.ScaleCoefficients[Scale].Min;
      }
    }

    /// <summary>
    /// Gets the maxiumum log log coefficient the axis.
    /// </summary>
    /// <value>
    /// The maxiumum log log coefficient the axis.
    /// </value>
    public double CoefficientMax {
      get {
        // With no measurement, the coefficient range falls back to 0 to 1024.
        if (Measurement == null)
          return Constants.MaximumLogicalValue;
        return Measurement.ScaleCoefficients[Scale].Max;
      }
    }
  }
}
