/*
 * Stores the settings of one axis of a histogram or plot sheet item: display flags packed into a
 * BitField, a label, a scale, the statistics to show and the name of the plotted measurement. The
 * measurement is held by name and looked up on each access in the owning item's protocol.
 * Measurement and Scale changes go through Constrained, which passes the owner to
 * SheetItem.Constrained and uses the stored selector to find this axis on the item it receives.
 * Minimum, Maximum and the world/logical conversions are derived from the current measurement and
 * scale.
 */
namespace SELRODEX.Kaluza.Model
{
    using SELRODEX.Kaluza.Core;
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Provides a vertical or horizontal axis for a histogram or plot sheet item.
    /// </summary>
    /// <typeparam name="T">
    /// The type of sheet item.
    /// </typeparam>
    sealed class PlotAxis<T>
    :
        IEquatable<PlotAxis<T>>,
        IPlotAxis,
        IEquatable<IPlotAxis>
    where
        T : SheetItem
    {
        /// <summary>
        /// Each flag is its own bit in _BitField, and each flag property below reads or writes
        /// exactly one bit.
        /// </summary>
        const int COMPUTE_MAXIMUM = 0x1;
        const int SHOW_GRID = 0x2;
        const int SHOW_TICKS = 0x4;
        const int SHOW_TRANSFORMATION_DESCRIPTION = 0x8;
        const int SHOW_TRANSFORMATION_NAME = 0x10;
        const int SHOW_TRANSFORMATION_SCALE = 0x20;
        const int USE_CUSTOM_LABEL = 0x40;

        readonly BitField _BitField;
        string _Label;
        T _Owner;
        /// <summary>
        /// Maps an owner to this axis, so Constrained can apply a change to the matching axis of
        /// whatever item it is handed.
        /// </summary>
        internal Func<T, PlotAxis<T>> _Property; //HACK: so the undo stuff can locate the right prop
        ScaleStatistics _Statistics;
        Core.Scale _Scale;

        public bool ComputeMaximum
        {
            get { return _BitField.Get(COMPUTE_MAXIMUM); }
            set { _BitField.Set(COMPUTE_MAXIMUM, value); }
        }

        public BitField BitField
        {
            [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes",
                Justification = "Interface members are internal")]
            get { return _BitField; }
        }

        public string Label
        {
            get { return _Label; }
            set
            {
                // Validation runs only when the text changes, so reassigning the current label
                // does nothing.
                if (_Label != value)
                {
                    var e = IsValidLabel(value);
                    if (e != null)
                    {
                        throw e;
                    }
                    _Label = value;
                }
            }
        }

        double _maximum = double.NaN;
        public double Maximum
        {
            get
            {
                // Derived on every read: the measurement's range when one is set, otherwise the
                // constant logical maximum.
                if (Measurement != null)
                {
                    return Measurement.Range;
                }
                else
                {
                    return Core.Constants.MaximumLogicalValue;
                                }
            }
            set
            {
            }
        }

        double _minimum = double.NaN;
        public double Minimum
        {
            get
            {
                // The measurement's minimum depends on Scale, so changing Scale can change this
                // value.
                if (Measurement != null)
                {
                    return Measurement.Minimum(Scale);
                }
                else
                {
                    return Core.Constants.MinimumLogicalValue;
                }
            }
            set
            {
            }
        }

        public SheetItem Owner
        {
            get { return _Owner; }
        }

        public bool ShowGrid
        {
            get { return _BitField.Get(SHOW_GRID); }
            set { _BitField.Set(SHOW_GRID, value); }
        }

        public bool ShowTicks
        {
            get { return _BitField.Get(SHOW_TICKS); }
            set { _BitField.Set(SHOW_TICKS, value); }
        }

        public bool ShowTransformationDescription
        {
            get { return _BitField.Get(SHOW_TRANSFORMATION_DESCRIPTION); }
            set { _BitField.Set(SHOW_TRANSFORMATION_DESCRIPTION, value); }
        }

        public bool ShowTransformationName
        {
            get { return _BitField.Get(SHOW_TRANSFORMATION_NAME); }
            set { _BitField.Set(SHOW_TRANSFORMATION_NAME, value); }
        }

        public bool ShowTransformationScale
        {
            get { return _BitField.Get(SHOW_TRANSFORMATION_SCALE); }
            set { _BitField.Set(SHOW_TRANSFORMATION_SCALE, value); }
        }

        public ScaleStatistics Statistics
        {
            get { return _Statistics; }
        }

        Measurement InternalMeasurement
        {
            get
            {
                // A null or empty name means no measurement; any other name is looked up again in
                // the current protocol on each access.
                if (string.IsNullOrEmpty(MeasurementName))
                {
                    return null;
                }
                else
                {
                    return MeasurementProtocol.Measurements[MeasurementName];
                }
            }
        }

        public Measurement Measurement
        {
            [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes",
                Justification = "Interface members are internal")]
            get { return InternalMeasurement; }
            set
            {
                // Preconditions: the owning item must belong to a node, and a non-null value must
                // come from the same protocol instance, compared by reference.
                var node = _Owner.Owner;
                if (node == null)
                {
                    throw new ArgumentException("cannot set measurement for a sheet item that is not owned by a node");
                }

                if (value != null && !object.ReferenceEquals(value.Protocol, this.MeasurementProtocol))
                {
                    throw new ArgumentException("value does not belong to the same protocol as this axis");
                }

                var targetName = (value != null) ? value.Name : null;

                // The previous measurement is captured before the name changes because afterwards
                // InternalMeasurement resolves the new name; the old one is then passed to
                // RemoveUnusedMeasurement.
                var previous = InternalMeasurement;
                this.Constrained(a => a.MeasurementName = targetName);

                if (MeasurementProtocol != null)
                {
                    MeasurementProtocol.RemoveUnusedMeasurement(previous);
                }
            }
        }

        public string MeasurementName { get; set; }

        public Protocol MeasurementProtocol
        {
            get 
            {
                // Plot items take the protocol from their data set reference; other sheet items
                // use their own Protocol.
                var plotItem = _Owner as PlotSheetItem;
                if (plotItem != null)
                {
                    return plotItem.DataSetRef.Protocol;
                }
                else
                {
                    return _Owner.Protocol;                    
                }
            }
        }

        public Core.Scale Scale
        {
            get { return _Scale; }
            set
            {
                // The field is written inside Constrained on the axis the selector picks, not
                // directly on this instance.
                this.Constrained(a => a._Scale = value);
            }
        }

        public bool UseCustomLabel
        {
            get { return _BitField.Get(USE_CUSTOM_LABEL); }
            set { _BitField.Set(USE_CUSTOM_LABEL, value); }
        }

        public void CopyTo(IPlotAxis other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // All checks run before any write, so a failed copy leaves the target unchanged; the
            // looked-up measurement only confirms that the target protocol has one with this name.
            Measurement measurement = null;
            if (!string.IsNullOrEmpty(MeasurementName))
            {
                if (other.Owner.Owner == null)
                {
                    throw new ArgumentException("cannot copy this axis to a sheet item that is not owned by a node");
                }

                var protocol = other.MeasurementProtocol;
                measurement = protocol.Measurements[MeasurementName];
                if (measurement == null)
                {
                    throw new ArgumentException("measurement not found in target protocol");
                }
            }

            // Maximum and Minimum are derived values handed to the target's setters; the
            // measurement name and scale are copied last.
            _BitField.CopyTo(other.BitField);
            other.Label = _Label;
            other.Maximum = Maximum;
            other.Minimum = Minimum;
            _Statistics.CopyTo(other.Statistics);

            other.MeasurementName = MeasurementName;
            other.Scale = _Scale;
        }

        public bool Equals(IPlotAxis other)
        {
            if (other == null)
            {
                return false;
            }

            // The owner and the derived Minimum and Maximum take no part; measurement names
            // compare with Measurement.NameComparer.
            return
                object.Equals(_BitField, other.BitField) &&
                object.Equals(_Label, other.Label) &&
                object.Equals(_Statistics, other.Statistics) &&
                Measurement.NameComparer.Equals(MeasurementName, other.MeasurementName) &&
                object.Equals(_Scale, other.Scale);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IPlotAxis);
        }

        public bool Equals(PlotAxis<T> other)
        {
            return Equals(other as IPlotAxis);
        }

        public override int GetHashCode()
        {
            // Hashes the same fields Equals compares, using the same name comparer, so axes that
            // compare equal hash alike.
            return new HashCodeAccumulator().
                CombineHashCode(_BitField).
                CombineHashCode(_Label).
                CombineHashCode(_Statistics).
                CombineHashCode(_Scale).
                CombineHashCode(MeasurementName, Measurement.NameComparer).
                Result;
        }

        /// <summary>
        /// 16 * 1024 = 16384 characters; a longer label is rejected by IsValidLabel.
        /// </summary>
        static int MaximumLabelLength { get { return 16 * 1024; } }

        internal void Constrained(Action<PlotAxis<T>> action)
        {
            SheetItem.Constrained(_Owner,a => action(_Property(a)));
        }

        /// <summary>
        /// Returns the exception instead of throwing it; null is rejected, and an empty string is
        /// accepted.
        /// </summary>
        static Exception IsValidLabel(string value)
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

        internal PlotAxis(T owner, Func<T, PlotAxis<T>> property)
        {
            // The BitField is built from the COMPUTE_MAXIMUM, SHOW_TICKS and
            // SHOW_TRANSFORMATION_DESCRIPTION flags; the label starts empty, and no measurement
            // name or scale is assigned.
            _BitField = new BitField(COMPUTE_MAXIMUM, SHOW_TICKS, SHOW_TRANSFORMATION_DESCRIPTION);
            _Property = property;
            _Label = string.Empty;
            _Owner = owner;
            _Statistics = new ScaleStatistics();
        }

        /// <summary>
        /// Converts the value from LOGICAL measurement units to WORLD coordinates.
        /// </summary>
        public double LogicalToWorld(double logicalValue)
        {
            // Without a measurement both conversions return their input unchanged; with one, they
            // go through the current Scale.
            return Measurement == null ? logicalValue : Measurement.LogicalToWorld(Scale, logicalValue);
        }

        /// <summary>
        /// Converts the value from WORLD coordinates to LOGICAL measurement units.
        /// </summary>
        public double WorldToLogical(double worldValue)
        {
            return Measurement == null ? worldValue : Measurement.WorldToLogical(Scale, worldValue);
        }
    }
}
