/*
 * Enables one signal measurement of one hardware detector in the selected protocol, and can also
 * set that detector's voltage, gain and description. The constructor checks every argument against
 * HardwareConfiguration.Current and throws before the action exists, so Execute only applies
 * values that were already validated. Execute finds or creates the measurement, adds it to the
 * enabled set, refreshes the protocol's measurements and checks the compensation link on the
 * protocol's owner. It then applies the optional detector settings and finally invalidates
 * compensation.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Linq;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.CytometerDriver;
    using SELRODEX.Kaluza.Model.Properties;

    [Serializable]
    public class EnableMeasurement : BaseAction
    {
        /// <summary>
        /// A null value among the Desired fields means Execute leaves that detector setting
        /// unchanged.
        /// </summary>
        int DesiredDetectorID;
        SignalMeasurement DesiredSignal;
        int? DesiredVoltage;
        decimal? DesiredGain;
        string DesiredDescription;

        /// <summary>
        /// Short form that enables the signal without touching voltage, gain or description.
        /// </summary>
        public EnableMeasurement(ProtocolSelection selection, int detectorId, SignalMeasurement signal)
            : this(selection, detectorId, signal, null, null, null)
        {
        }

        public EnableMeasurement(ProtocolSelection selection, int detectorId, SignalMeasurement signal, int? voltage, decimal? gain, string description)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentNullException("selection");
            }

            // The detector ID must be listed in the current hardware configuration; the first
            // detector with that ID is the one checked below.
            if (!HardwareConfiguration.Current.Detectors.Any(d => d.ID == detectorId))
            {
                throw new ArgumentException("specified detector is not available", "detectorId");
            }

            var detector = HardwareConfiguration.Current.Detectors.First(d => d.ID == detectorId);

            // The signal passes when any supported measurement type of the detector maps to it
            // through ToSignalMeasurement.
            if (!detector.SupportedMeasurements.Any(m => HardwareConfiguration.ToSignalMeasurement(m.MeasurementType) == signal))
            {
                throw new ArgumentException("requested signal is not supported by hardware", "signal");
            }

            if (voltage != null)
            {
                // Both bounds are inclusive: with a range of 0 to 1000, a voltage of 1000 passes
                // and 1001 throws.
                if (voltage < detector.MinimumVoltage || voltage > detector.MaximumVoltage)
                {
                    throw new ArgumentOutOfRangeException("voltage", Invariant.Format("Voltage is outside supported range of detector {0}.", detector.Name));
                }
            }

            // The gain must equal one of the detector's SupportedGains values exactly; a value
            // between two listed gains is rejected.
            if (gain != null && !detector.SupportedGains.Contains((decimal)gain))
            {
                throw new ArgumentException("gain", Invariant.Format("Gain of {0} is not supported by detector {1}.", gain, detector.Name));
            }

            // A non-null result from IsValidDescription marks the text as invalid. A null or empty
            // description skips this check, and Execute then does not apply it.
            if (!string.IsNullOrEmpty(description) && Detector.IsValidDescription(description) != null)
            {
                throw new ArgumentException("description", Invariant.Format("Description of {0} is not valid.", description));
            }

            DesiredDetectorID = detectorId;
            DesiredSignal = signal;
            DesiredVoltage = voltage;
            DesiredGain = gain;
            DesiredDescription = description;
        }

        public override string Description
        {
            get
            {
                return Resources.EnableMeasurementActionDescription;
            }
        }

        public ProtocolSelection Selection
        {
            get { return (ProtocolSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            var targetMeasurement = Selection.Protocol.FindOrCreateMeasurement(DesiredDetectorID, DesiredSignal);
            Selection.Protocol.AcquisitionSettings.AddEnabledMeasurement(targetMeasurement);
            Selection.Protocol.UpdateMeasurements();
            LinkedCompensation.CheckLink(Selection.Protocol.Owner);

            var detector = targetMeasurement.Detector;

            // If the measurement has no detector, the stored voltage, gain and description are not
            // applied, but compensation is still invalidated.
            if (detector != null)
            {
                if (DesiredVoltage != null)
                {
                    detector.Voltage = (int)this.DesiredVoltage;
                }

                if (DesiredGain != null)
                {
                    detector.Gain = (decimal)this.DesiredGain;
                }

                if (!string.IsNullOrEmpty(this.DesiredDescription))
                {
                    detector.Description = this.DesiredDescription;
                }
            }

            Selection.Protocol.Compensation.Invalidate();
        }
    }
}
