using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Concrete realization of an axis in a radar plot sheet item.
    /// </summary>
    public class RadarPlotAxis
        : IEquatable<RadarPlotAxis>
    {
        private double _Angle;
        private bool _IsAnimating;
        private string _Label;
        private double _Length;

        private RadarPlotAxisCollection _Owner;
        private Scale _Scale;

        ///<summary>
        /// Gets or sets the angle.
        /// </summary>
        /// <value>
        /// The angle.
        /// </value>
        public double Angle
        {
            get { return _Angle; }
            set
            {
                // Changes go through Constrained, so an axis that is not in its owner's collection
                // ignores every setter that uses it.
                Constrained(a => a._Angle = value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is animating.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is animating; otherwise, <c>false</c>.
        /// </value>
        public bool IsAnimating
        {
            get { return _IsAnimating; }
            set
            {
                Constrained(a => a._IsAnimating = value);
            }
        }

        private static int MaximumLabelLength
        {
            get { return 0x4000; }
        }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>
        /// The label.
        /// </value>
        /// <exception cref="ArgumentNullException">
        /// value
        /// </exception>
        /// <exception cref="ArgumentException">
        /// value too large
        /// </exception>
        public string Label
        {
            get { return _Label; }
            set
            {
                Exception ex = IsValidLabel(value);
                if (ex != null)
                {
                    throw ex;
                }
                Constrained(a => a._Label = value);
            }
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        public double Length
        {
            get { return _Length; }
            set
            {
                Constrained(a => a._Length = value);
            }
        }

        /// <summary>
        /// Gets the owner collection.
        /// </summary>
        /// <value>
        /// The owner collection.
        /// </value>
        public RadarPlotAxisCollection Owner
        {
            get { return _Owner; }
        }

        private Measurement InternalMeasurement
        {
            get
            {
                // An axis with no measurement name has no measurement, and no protocol lookup is
                // attempted.
                if (String.IsNullOrEmpty(MeasurementName))
                {
                    return null;
                }
                return MeasurementProtocol.Measurements[MeasurementName];
            }
        }

        /// <summary>
        /// Gets or sets the measurement.
        /// </summary>
        /// <value>
        /// The measurement.
        /// </value>
        /// <exception cref="ArgumentNullException">value</exception>
        /// <exception cref="ArgumentException">
        /// value does not belong to the same protocol as this axis
        /// </exception>
        public Measurement Measurement
        {
            get { return InternalMeasurement; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                else if (!Measurement.NameComparer.Equals(MeasurementName, value.Name))
                {
                    // The protocol check only applies when the owning node exists; without a node
                    // any measurement is accepted.
                    SheetItemNode node = _Owner.Owner.Owner;
                    if (node != null && MeasurementProtocol != value.Protocol)
                    {
                        throw new ArgumentException("value does not belong to the same protocol as this axis");
                    }
                    // The old measurement is captured before the name changes so the protocol can
                    // release it once no longer used.
                    Measurement oldMeasurement = InternalMeasurement;
                    Constrained(a => a.MeasurementName = value.Name);
                    MeasurementProtocol.RemoveUnusedMeasurement(oldMeasurement);
                }
            }
        }

        internal string MeasurementName { get; set; }

        private Protocol MeasurementProtocol
        {
            get { return _Owner.Owner.DataSetRef.Protocol; }
        }

        /// <summary>
        /// Gets or sets the scale.
        /// </summary>
        /// <value>
        /// The scale.
        /// </value>
        public Scale Scale
        {
            get { return _Scale; }
            set
            {
                // Assigning the same scale instance again does nothing.
                if (value != _Scale)
                {
                    Constrained(a => a._Scale = value);
                }
            }
        }

        /// <summary>
        /// Copies this instance to another instance
        /// </summary>
        /// <param name="other">The instance to receive the copy</param>
        /// <exception cref="ArgumentNullException">
        /// other
        /// </exception>
        public void CopyTo(RadarPlotAxis other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // The copy runs inside Constrained on the target, so a target that is not in its
            // collection is left unchanged.
            other.Constrained(a => a.Copy(this));
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as RadarPlotAxis);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(RadarPlotAxis other)
        {
            if (other == null)
            {
                return false;
            }
            // Measurement names compare with Measurement.NameComparer, the same comparer
            // GetHashCode uses, keeping equal axes on equal hash codes.
            return Object.Equals(_Angle, other._Angle) &&
                Object.Equals(_IsAnimating, other._IsAnimating) &&
                Object.Equals(_Label, other._Label) &&
                Object.Equals(_Length, other._Length) &&
                Object.Equals(_Scale, other._Scale) &&
                Measurement.NameComparer.Equals(MeasurementName, other.MeasurementName);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
        /// </returns>
        public override int GetHashCode()
        {
            return new HashCodeAccumulator().
                CombineHashCode(_Angle).
                CombineHashCode(_IsAnimating).
                CombineHashCode(_Label).
                CombineHashCode(_Length).
                CombineHashCode(_Scale).
                CombineHashCode(MeasurementName, Measurement.NameComparer).
                Result;
        }

        internal void Constrained(Action<RadarPlotAxis> action)
        {
            // The action runs on the element the collection holds at this axis's index, not on
            // this instance directly, so the collection applies its rules to the change.
            int index = _Owner.FindInstance(this);
            if (index >= 0)
            {
                _Owner.Constrained(a => action(a[index]));
            }
        }

        private void Copy(RadarPlotAxis from)
        {
            Protocol protocol = MeasurementProtocol;
            // The source measurement must exist in this axis's protocol; if it does not, the copy
            // throws before any field changes, so a failed copy leaves the target as it was.
            Measurement measurement = protocol.Measurements[from.MeasurementName];
            if (measurement == null)
            {
                throw new ArgumentException("measurement not found in target protocol");
            }
            _Angle = from._Angle;
            _IsAnimating = from._IsAnimating;
            _Label = from._Label;
            _Length = from._Length;
            MeasurementName = from.MeasurementName;
            _Scale = from._Scale;            
        }

        private static Exception IsValidLabel(string value)
        {
            if (value == null)
            {
                return new ArgumentNullException("value");
            }
            if (value.Length > MaximumLabelLength)
            {
                return new ArgumentException("value too large");
            }
            return null;
        }

        internal RadarPlotAxis(RadarPlotAxisCollection owner, Measurement measurement, Scale scale)
        {
            _Label = String.Empty;
            _Length = 1.0;
            _Owner = owner;
            _Scale = scale;
            // A null measurement throws here.
            MeasurementName = measurement.Name;
        }
    }
}
