/*
 * Selects one or more measurements that belong to a single protocol. The measurement names are the
 * serialized part. The measurement objects are dropped on serialization and found again by name
 * inside the protocol after Reconnect, once the worklist and protocol layers underneath have
 * relocated their own objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    [Serializable]
    public class MeasurementSelection : ProtocolSelection, IEquatable<MeasurementSelection>
    {
        private HashSet<string> MeasurementNames;

        [NonSerialized]
        private List<Measurement> _Measurements;

        public override bool IsMultipleSelection
        {
            get { return (MeasurementNames.Count > 1); }
        }

        public Measurement Measurement
        {
            get
            {
                AssertObjectsLocated();
                return _Measurements.First();
            }
        }

        public IEnumerable<Measurement> Measurements
        {
            get
            {
                AssertObjectsLocated();
                return _Measurements;
            }
        }

        public MeasurementSelection(Measurement target)
            : this(new Measurement[] { target })
        {
        }

        public MeasurementSelection(IEnumerable<Measurement> measurements)
            : base(measurements.Select(m => m.Protocol).Distinct(new ReferenceComparer<Protocol>()))
        {
            // The base keeps the distinct protocols by reference and exposes the first as
            // Protocol. A measurement from any other protocol triggers this exception.
            if (!measurements.All(m => (object)m.Protocol == (object)Protocol))
                throw new ArgumentException("measurements are from multiple protocols.");

            _Measurements = new List<Measurement>(measurements);
            MeasurementNames = new HashSet<string>(measurements.Select(m => m.Name));
        }

        public bool Equals(MeasurementSelection other)
        {
            if (other == null)
                return false;

            return base.Equals(other) &&
                MeasurementNames.SetEquals(other.MeasurementNames);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MeasurementSelection);
        }

        public override int GetHashCode()
        {
            // XOR over the names does not depend on order, which matches SetEquals: the sets A,B
            // and B,A hash alike. The result is then XORed with the base entry hash.
            return base.GetHashCode()
                 ^ MeasurementNames.Aggregate(0, (hash, name) => hash ^ Measurement.NameComparer.GetHashCode(name));
        }

        protected override void LocateObjects()
        {
            base.LocateObjects();

            // Relocated measurements come back in Protocol.Measurements order, not in constructor
            // order.
            _Measurements = new List<Measurement>(
                Protocol.Measurements.Where(m => MeasurementNames.Contains(m.Name))
            );
        }
    }
}
