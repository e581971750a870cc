/*
 * Selects an ordered pair of detectors in one protocol: a source and a contributor. Only the two
 * names are serialized. Reconnecting relocates the base protocol and then reads both detectors
 * back from its detector collection by name. Equality and hashing use just the two names under
 * Detector.NameComparer, so swapping source and contributor gives a different selection.
 */
using System;

namespace SELRODEX.Kaluza.Model
{
    [Serializable]
    public class DetectorSpilloverSelection : ProtocolSelection, IEquatable<DetectorSpilloverSelection>
    {
        private string SourceName;
        private string ContributorName;

        [NonSerialized]
        private Detector _Source;

        [NonSerialized]
        private Detector _Contributor;

        public Detector Source
        {
            get
            {
                AssertObjectsLocated();
                return _Source;
            }
        }

        public Detector Contributor
        {
            get
            {
                AssertObjectsLocated();
                return _Contributor;
            }
        }

        public DetectorSpilloverSelection(Detector source, Detector contributor)
            : base(source.Protocol)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (contributor == null)
                throw new ArgumentNullException("contributor");

            // Only these names survive serialization; the detector references set below last until
            // the selection is deserialized.
            SourceName = source.Name;
            ContributorName = contributor.Name;

            _Source = source;
            _Contributor = contributor;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DetectorSpilloverSelection);
        }

        public bool Equals(DetectorSpilloverSelection other)
        {
            if (other == null)
                return false;

            // Base equality is not consulted, so two pairs with matching names from different
            // protocols compare equal.
            return Detector.NameComparer.Equals(SourceName, other.SourceName) &&
                Detector.NameComparer.Equals(ContributorName, other.ContributorName);
        }

        public override int GetHashCode()
        {
            return new HashCodeAccumulator()
                .CombineHashCode(SourceName, Detector.NameComparer)
                .CombineHashCode(ContributorName, Detector.NameComparer)
                .Result;
        }

        protected override void LocateObjects()
        {
            base.LocateObjects();

            // base.LocateObjects must run first, because Protocol reads the list that it rebuilds.
            _Source = Protocol.Detectors[SourceName];
            _Contributor = Protocol.Detectors[ContributorName];
        }
    }
}
