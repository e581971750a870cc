/*
 * Holds a protocol's acquisition settings: particle size, discriminator detector and threshold,
 * enabled measurements, flow rate, the side-scatter neutral density flag, and three stop
 * conditions (count, gate, time). The constructor, Reset and Copy assign fields inside a
 * LinkedDetectorSettings.Suspend() scope. Reset and Copy call CheckLink and Update on the owning
 * worklist entry once that scope has closed. Changing the discriminator name or value writes a
 * "name,value" string into the owning entry's data set metadata. Equals, GetHashCode and Copy
 * match measurements and the stop gate by name, so settings belonging to another protocol can
 * still be compared or copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Database;

namespace SELRODEX.Kaluza.Model
{
    public sealed class GalliosAcquisitionSettings : IEquatable<GalliosAcquisitionSettings>
    {
        /// <summary>
        /// Flag storage, with bit SS_ND_ENABLED holding the side-scatter neutral density state;
        /// Equals compares the whole field and Copy transfers its raw Value.
        /// </summary>
        private BitField _BitField = new BitField();
        private string _DiscriminatorDetectorName;
        private int _DiscriminatorValue;
        private List<Measurement> _EnabledMeasurements;

        /// <summary>
        /// Bit position inside _BitField for the side-scatter neutral density flag.
        /// </summary>
        private const int SS_ND_ENABLED = 1;

        internal BitField BitField
        {
            get { return _BitField; }
        }

        public ParticleSize ParticleSize { get; internal set; }

        public string DiscriminatorDetectorName
        {
            get { return _DiscriminatorDetectorName; }
            internal set
            {
                // Uses Detector.NameComparer, so assigning a name that the comparer treats as
                // equal leaves the field as it is and skips the metadata update.
                if (!Detector.NameComparer.Equals(_DiscriminatorDetectorName, value))
                {
                    _DiscriminatorDetectorName = value;
                    UpdateDiscriminator();
                }
            }
        }

        public int DiscriminatorValue
        {
            get { return _DiscriminatorValue; }
            internal set
            {
                // Writes the metadata only on a real change, so assigning the current value does
                // nothing.
                if (_DiscriminatorValue != value)
                {
                    _DiscriminatorValue = value;
                    UpdateDiscriminator();
                }
            }
        }

        /// <summary>
        /// Exposed through the wrapper built in the constructor over _EnabledMeasurements; the list
        /// only changes through AddEnabledMeasurement, DisableMeasurement, Reset and Copy.
        /// </summary>
        public IReadOnlyList<Measurement> EnabledMeasurements { get; private set; }

        public FlowRate FlowRate { get; internal set; }

        public bool IsSideScatterNeutralDensityEnabled
        {
            get { return _BitField.Get(SS_ND_ENABLED); }
            internal set { _BitField.Set(SS_ND_ENABLED, value); }
        }

        public Protocol Protocol { get; internal set; }

        public int StopCount { get; internal set; }

        public Gate StopGate { get; internal set; }

        public TimeSpan StopTime { get; internal set; }

        /// <summary>
        /// Protocol must be assigned before Reset runs, because Reset and the discriminator setters
        /// reach Protocol.Owner and its DataSet.
        /// </summary>
        internal GalliosAcquisitionSettings(Protocol owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            using (LinkedDetectorSettings.Suspend())
            {
                Protocol = owner;

                _EnabledMeasurements = new List<Measurement>();
                EnabledMeasurements = new ReadOnlyListWrapper<Measurement>(_EnabledMeasurements);

                Reset();
            }
        }

        /// <summary>
        /// Duplicates are ignored. After each add the list is re-sorted by
        /// Measurement.SourceOrdering, so its order does not depend on the order of calls, and
        /// links are then rechecked.
        /// </summary>
        internal void AddEnabledMeasurement(Measurement measurement)
        {
            if (measurement == null)
            {
                throw new ArgumentNullException("measurement");
            }

            if (!_EnabledMeasurements.Contains(measurement))
            {
                _EnabledMeasurements.Add(measurement);
                _EnabledMeasurements.Sort(Measurement.SourceOrdering);
                LinkedDetectorSettings.CheckLink(Protocol.Owner);
            }
        }

        /// <summary>
        /// Removing a measurement that is not in the list leaves the list unchanged, but CheckLink
        /// still runs.
        /// </summary>
        internal void DisableMeasurement(Measurement measurement)
        {
            if (measurement == null)
            {
                throw new ArgumentNullException("measurement");
            }
            _EnabledMeasurements.Remove(measurement);
            LinkedDetectorSettings.CheckLink(Protocol.Owner);
        }

        /// <summary>
        /// Restores the defaults from Properties.GalliosAcquisition.Default. Clearing BitField
        /// first means any bit not set below ends up zero. The enabled measurements are emptied and
        /// StopGate is set to null, since neither has a default.
        /// </summary>
        public void Reset()
        {
            using (LinkedDetectorSettings.Suspend())
            {
                BitField.Clear();
                var p = Properties.GalliosAcquisition.Default;
                ParticleSize = p.DefaultParticleSize;
                // Each discriminator setter calls UpdateDiscriminator only when its value differs
                // from the current one, so the metadata can be written zero, one or two times
                // here.
                DiscriminatorDetectorName = p.DefaultDiscriminatorName;
                DiscriminatorValue = p.DefaultDiscriminatorValue;
                _EnabledMeasurements.Clear();
                FlowRate = p.DefaultFlowRate;
                IsSideScatterNeutralDensityEnabled = p.DefaultSSNDState;
                StopCount = p.DefaultStopCount;
                StopGate = null;
                StopTime = p.DefaultStopTime;
            }
            // Runs after the suspend scope has closed, once per Reset, for the owning worklist
            // entry.
            LinkedDetectorSettings.CheckLink(Protocol.Owner);
            LinkedDetectorSettings.Update(Protocol.Owner);
        }

        public bool Equals(GalliosAcquisitionSettings other)
        {
            if (other == null)
            {
                return false;
            }

            // Two settings differ if exactly one of them has a stop gate. This check also ensures
            // that other.StopGate is non-null whenever StopGate is, before the name comparison
            // below reads it.
            if ((StopGate == null) ^ (other.StopGate == null))
            {
                return false;
            }


            // The neutral density flag is covered by the BitField comparison, and Protocol is not
            // compared. Measurements are compared by name and in order.
            return Object.Equals(BitField, other.BitField) &&
                Object.Equals(ParticleSize, other.ParticleSize) &&
                Detector.NameComparer.Equals(DiscriminatorDetectorName, other.DiscriminatorDetectorName) &&
                Object.Equals(DiscriminatorValue, other.DiscriminatorValue) &&
                (from m in EnabledMeasurements select m.Name).SequenceEqual(
                    from m in other.EnabledMeasurements select m.Name,
                    Measurement.NameComparer) &&
                Object.Equals(FlowRate, other.FlowRate) &&
                Object.Equals(StopCount, other.StopCount) &&
                ((StopGate == null) || Gate.NameComparer.Equals(StopGate.Name, other.StopGate.Name)) &&
                Object.Equals(StopTime, other.StopTime);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GalliosAcquisitionSettings);
        }

        /// <summary>
        /// Combines the same fields, using the same name comparers as Equals, so settings that are
        /// equal also hash equally.
        /// </summary>
        public override int GetHashCode()
        {
            return new HashCodeAccumulator()
                .CombineHashCode(BitField)
                .CombineHashCode(ParticleSize)
                .CombineHashCode(DiscriminatorDetectorName, Detector.NameComparer)
                .CombineHashCode(DiscriminatorValue)
                .CombineHashCode(EnabledMeasurements, m => Measurement.NameComparer.GetHashCode(m.Name))
                .CombineHashCode(FlowRate)
                .CombineHashCode(StopCount)
                .CombineHashCode(StopGate != null ? StopGate.Name : null, Gate.NameComparer)
                .CombineHashCode(StopTime)
                .Result;
        }

        /// <summary>
        /// Measurements are looked up by name in this instance's Protocol. If a name is missing,
        /// InvalidOperationException is thrown after the list has already been cleared and partly
        /// refilled. The source order of measurements is kept and not re-sorted.
        /// </summary>
        public void Copy(GalliosAcquisitionSettings source)
        {
            using (LinkedDetectorSettings.Suspend())
            {
                _BitField.Value = source._BitField.Value;
                ParticleSize = source.ParticleSize;
                DiscriminatorDetectorName = source.DiscriminatorDetectorName;
                DiscriminatorValue = source.DiscriminatorValue;
                _EnabledMeasurements.Clear();
                foreach (Measurement m in source.EnabledMeasurements)
                {
                    Measurement mcopy = Protocol.Measurements[m.Name];

                    if (mcopy == null)
                    {
                        throw new InvalidOperationException("referenced measurement was not copied.");
                    }
                    _EnabledMeasurements.Add(mcopy);
                }
                FlowRate = source.FlowRate;
                StopCount = source.StopCount;
                // The stop gate is looked up by name under Protocol.DataSetRefs.Default only when
                // Protocol.Owner.Owner.Owner is null; in every other case StopGate ends up null.
                if (source.StopGate != null && Protocol.Owner.Owner.Owner == null)
                {
                    StopGate = Protocol.Gates.Find(Protocol.DataSetRefs.Default, source.StopGate.Name);
                }
                else
                {
                    StopGate = null;
                }
                StopTime = source.StopTime;
            }
            LinkedDetectorSettings.CheckLink(Protocol.Owner);
            LinkedDetectorSettings.Update(Protocol.Owner);
        }

        /// <summary>
        /// The clone shares this Protocol, so Copy resolves the same measurement and gate objects.
        /// </summary>
        public GalliosAcquisitionSettings Clone()
        {
            GalliosAcquisitionSettings clone = new GalliosAcquisitionSettings(Protocol);
            clone.Copy(this);
            return clone;
        }

        private void UpdateDiscriminator()
        {
            WorklistEntry owner = Protocol.Owner;
            LinkedDetectorSettings.Update(owner);
            string value = Invariant.Format("{0},{1}",
                _DiscriminatorDetectorName, _DiscriminatorValue);
            owner.DataSet.Metadata["@DISCRIMINATOR"] = value;
        }
    }
}
