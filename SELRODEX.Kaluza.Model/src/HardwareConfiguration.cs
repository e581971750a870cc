using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.CytometerDriver;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// The detectors and limits of the attached cytometer, as its driver describes them, and the
    /// conversion of the driver's types to the model's.
    /// </summary>
    public sealed class HardwareConfiguration
    {
        /// <summary>
        /// Gets the configuration of the attached cytometer, or null when none is attached, as in
        /// the analysis application.
        /// </summary>
        public static HardwareConfiguration Current { get; private set; }

        public IEnumerable<DetectorInformation> Detectors { get; private set; }

        public TimeSpan MaximumAcquisitionDuration { get; private set; }

        public double TimeStepInSeconds { get; private set; }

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
