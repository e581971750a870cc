// Stand-in for the instrument driver SELRODEX.Kaluza.CytometerDriver: the cytometer is a device
// and is not rebuilt. It holds only the driver types that the model calls.
using System.Collections.Generic;

namespace SELRODEX.Kaluza.CytometerDriver
{
    public enum DetectorType
    {
        Fluorescence,
        Scatter,
    }

    public enum MeasurementType
    {
        Area,
        Height,
        Width,
        Time,
    }

    /// <summary>
    /// One detector of the cytometer and the settings it accepts.
    /// </summary>
    public sealed class DetectorInformation
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public DetectorType DetectorType { get; set; }
        public IEnumerable<MeasurementInformation> SupportedMeasurements { get; set; }
        public IEnumerable<decimal> SupportedGains { get; set; }
        public decimal DefaultGain { get; set; }
        public int DefaultVoltage { get; set; }
        public int MinimumVoltage { get; set; }
        public int MaximumVoltage { get; set; }
        public int MinimumDiscriminatorLevel { get; set; }
        public int MaximumDiscriminatorLevel { get; set; }
    }

    /// <summary>
    /// One signal a detector measures.
    /// </summary>
    public sealed class MeasurementInformation
    {
        public MeasurementType MeasurementType { get; set; }
        public double Range { get; set; }
    }
}
