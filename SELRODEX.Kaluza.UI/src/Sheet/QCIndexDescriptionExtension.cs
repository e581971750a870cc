using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// QCIndexToDescriptionExtension
    /// </summary>
    public static class QCIndexDescriptionExtension
    {
        /// <summary>
        /// Converts the QC Index to a string.
        /// </summary>
        /// <param name="value">The QC Index to convert.</param>
        /// <returns>The converted string.</returns>
        public static string Description(this StatisticsQCIndex value)
        {
            // MedianBin and RawCount are not handled here, so any such member gives an empty
            // label.
            switch (value)
            {
                case StatisticsQCIndex.Mean:
                    return Resources.Sheet_StatMean;

                case StatisticsQCIndex.Number:
                    return Resources.Sheet_StatNumber;

                case StatisticsQCIndex.PctGated:
                    return Resources.Sheet_StatPctGated;

                case StatisticsQCIndex.PctTotal:
                    return Resources.Sheet_StatPctTotal;

                case StatisticsQCIndex.CV:
                    return Resources.Sheet_StatCV;

                case StatisticsQCIndex.GeoMean:
                    return Resources.Sheet_StatGeoMean;

                case StatisticsQCIndex.HalfCV:
                    return Resources.Sheet_StatHalfCV;

                case StatisticsQCIndex.Max:
                    return Resources.Sheet_StatMax;

                case StatisticsQCIndex.Median:
                    return Resources.Sheet_StatMedian;

                case StatisticsQCIndex.Min:
                    return Resources.Sheet_StatMin;

                case StatisticsQCIndex.Mode:
                    return Resources.Sheet_StatMode;

                case StatisticsQCIndex.StdDev:
                    return Resources.Sheet_StatStdDev;                
                
                default:
                    //// Many places do use this extension on null values.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Converts the QC Index to a string.
        /// </summary>
        /// <param name="value">The QC Index to convert.</param>
        /// <returns>The converted string.</returns>
        public static string Description(this HardwareQCIndex value)
        {
            // Only Gain and Voltage have labels here; those labels come from the Levey-Jennings
            // resources.
            switch (value)
            {
                case HardwareQCIndex.Gain:
                    return Resources.LeveyJenningsIndex_Gain;

                case HardwareQCIndex.Voltage:
                    return Resources.LeveyJenningsIndex_Voltage;

                default:
                    //// Many places do use this extension on null values.
                    return string.Empty;
            }
        }
    }
}
