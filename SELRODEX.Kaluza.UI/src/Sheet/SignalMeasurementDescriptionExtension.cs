using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// SignalMeasurementToDescriptionExtension
    /// </summary>
    public static class SignalMeasurementDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The SignalMeasurement from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this SignalMeasurement value)
        {
            // Unrecognized values throw an InvalidOperationException with no message.
            switch (value)
            {
                case SignalMeasurement.Area:
                    return Resources.SignalMeasurement_Area;

                case SignalMeasurement.Height:
                    return Resources.SignalMeasurement_Height;

                // Time reuses the source-type label, not a signal-measurement resource.
                case SignalMeasurement.Time:
                    return Resources.SourceType_Time;

                // Customized has no label of its own and is shown the same way as Unknown.
                case SignalMeasurement.Unknown:
                case SignalMeasurement.Customized:
                    return Resources.SignalMeasurement_Unknown;

                case SignalMeasurement.Width:
                    return Resources.SignalMeasurement_Width;

                default:
                    throw new InvalidOperationException();
            }
        }
    }
}
