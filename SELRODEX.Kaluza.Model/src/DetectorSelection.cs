/*
 * Selects one or more detectors of a single protocol, in a form that can be rebuilt after
 * deserialization. Only the set of detector names survives serialization. On reconnection, the
 * worklist and protocol layers relocate first, and the detectors are then looked up by name in the
 * protocol. Equality and hashing combine the base entry identity with that name set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    [Serializable]
    public class DetectorSelection : ProtocolSelection, IEquatable<DetectorSelection>
    {
        private HashSet<string> DetectorNames;

        [NonSerialized]
        private List<Detector> _Detectors;

        public Detector Detector
        {
            get
            {
                AssertObjectsLocated();
                return _Detectors.First();
            }
        }

        public IEnumerable<Detector> Detectors
        {
            get
            {
                AssertObjectsLocated();
                return _Detectors;
            }
        }

        public override bool IsMultipleSelection
        {
            // Counts distinct names, so two detectors sharing a name count as one.
            get { return (DetectorNames.Count > 1); }
        }

        public DetectorSelection(Detector detector)
            : this(new Detector[] { detector })
        {
        }

        public DetectorSelection(IEnumerable<Detector> detectors)
            : base(detectors.Select(d => d.Protocol).Distinct(new ReferenceComparer<Protocol>()))
        {
            // Protocol is the first distinct protocol handed to the base, so any detector from a
            // second protocol fails here.
            if (!detectors.All(d => (object)d.Protocol == (object)Protocol))
                throw new ArgumentException("detectors are from multiple protocols.");

            _Detectors = new List<Detector>(detectors);
            DetectorNames = new HashSet<string>(detectors.Select(d => d.Name));
        }

        public bool Equals(DetectorSelection other)
        {
            if (other == null)
                return false;

            return base.Equals(other) &&
                DetectorNames.SetEquals(other.DetectorNames);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DetectorSelection);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                 ^ DetectorNames.Aggregate(0, (hash, name) => hash ^ Detector.NameComparer.GetHashCode(name));
        }

        protected override void LocateObjects()
        {
            base.LocateObjects();

            // Order follows Protocol.Detectors. Names no longer present are dropped, and if none
            // match, the Detector getter throws.
            _Detectors = new List<Detector>(
                Protocol.Detectors.Where(d => DetectorNames.Contains(d.Name))
            );
        }
    }
}
