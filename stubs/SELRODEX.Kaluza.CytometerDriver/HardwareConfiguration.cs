// Stand-in for the instrument driver SELRODEX.Kaluza.CytometerDriver: the cytometer is a device
// and is not rebuilt. It holds only what the model calls. No instrument is attached, so there is no
// current hardware configuration and the model runs as the analysis application.
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.CytometerDriver
{
    /// <summary>
    /// The detectors and limits of the attached cytometer.
    /// </summary>
    public sealed class HardwareConfiguration
    {
        /// <summary>
        /// Gets the configuration of the attached cytometer; null, as none is attached.
        /// </summary>
        public static HardwareConfiguration Current { get { return null; } }

        public IEnumerable<DetectorInformation> Detectors { get; private set; }

        public TimeSpan MaximumAcquisitionDuration { get; private set; }

        public decimal TimeStepInSeconds { get; private set; }

        public static SignalMeasurement ToSignalMeasurement(MeasurementType type)
        {
            switch (type)
            {
                case MeasurementType.Area: return SignalMeasurement.Area;
                case MeasurementType.Height: return SignalMeasurement.Height;
                case MeasurementType.Width: return SignalMeasurement.Width;
                case MeasurementType.Time: return SignalMeasurement.Time;
                default: return SignalMeasurement.Unknown;
            }
        }

        public static SourceType ToSourceType(DetectorType type)
        {
            switch (type)
            {
                case DetectorType.Fluorescence: return SourceType.Fluorescence;
                case DetectorType.Scatter: return SourceType.Scatter;
                default: return SourceType.Unknown;
            }
        }
    }
}
