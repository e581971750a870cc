/*
 * Turns a ParameterStatistic value into three kinds of text: an on-sheet label and an export
 * title, both read from the resource strings, and a fixed upper-case function name. Each method is
 * a single switch over the same ten statistics, and any other value falls to a default that
 * returns an empty string instead of throwing. A statistic added to the enum needs a case in all
 * three switches, or the method missing it silently yields empty text.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// ParameterStatisticToDescriptionExtension.
    /// </summary>
    public static class ParameterStatisticDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The ParameterStatistic from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this ParameterStatistic value)
        {
            // ParameterStatistic has no count or percentage members, so only per-parameter
            // statistics are labeled here.
            switch (value)
            {
                // The label is whatever the Sheet_ resource holds, so changing the wording means
                // editing the resource entry, not this case.
                case ParameterStatistic.ArithmeticMean:
                    return Resources.Sheet_StatMean;

                case ParameterStatistic.CV:
                    return Resources.Sheet_StatCV;

                case ParameterStatistic.GeometricMean:
                    return Resources.Sheet_StatGeoMean;

                case ParameterStatistic.HPCV:
                    // HPCV reads the Sheet_StatHalfCV resource here, while its export title and
                    // function name keep the HPCV form.
                    return Resources.Sheet_StatHalfCV;

                case ParameterStatistic.Maximum:
                    return Resources.Sheet_StatMax;

                case ParameterStatistic.Median:
                    return Resources.Sheet_StatMedian;

                case ParameterStatistic.MedianBin:
                    return Resources.Sheet_StatMedianBin;

                case ParameterStatistic.Minimum:
                    return Resources.Sheet_StatMin;

                case ParameterStatistic.Mode:
                    return Resources.Sheet_StatMode;

                case ParameterStatistic.StdDev:
                    return Resources.Sheet_StatStdDev;

                // Returning an empty string lets callers display or join the result without a null
                // check; an empty label means the value has no case above.
                default:
                    //// Many places do use this extension on null values.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the export description.
        /// </summary>
        /// <param name="value">The ParameterStatistic from which to create the export description.</param>
        /// <returns>The export description.</returns>
        public static string ExportDescription(this ParameterStatistic value)
        {
            // Export titles come from a separate group of StatisticsTitle resources, so the
            // heading written on export and the label shown on a sheet for the same statistic may
            // differ.
            switch (value)
            {
                case ParameterStatistic.ArithmeticMean:
                    return Resources.StatisticsTitleArithmeticMean;

                case ParameterStatistic.CV:
                    return Resources.StatisticsTitleCV;

                case ParameterStatistic.GeometricMean:
                    return Resources.StatisticsTitleGeometricMean;

                case ParameterStatistic.HPCV:
                    return Resources.StatisticsTitleHPCV;

                case ParameterStatistic.Maximum:
                    return Resources.StatisticsTitleMax;

                case ParameterStatistic.Median:
                    return Resources.StatisticsTitleMed;

                case ParameterStatistic.MedianBin:
                    return Resources.StatisticsTitleMedBin;

                case ParameterStatistic.Minimum:
                    return Resources.StatisticsTitleMin;

                case ParameterStatistic.Mode:
                    return Resources.StatisticsTitleMode;

                case ParameterStatistic.StdDev:
                    return Resources.StatisticsTitleStandardDeviation;

                // As in Description, an unlisted value yields an empty title rather than an
                // exception.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the function name.
        /// </summary>
        /// <param name="value">The ParameterStatistic from which to create the function name.</param>
        /// <returns>The function name.</returns>
        public static string FunctionName(this ParameterStatistic value)
        {
            // These names are literal strings, not resources, so they stay the same whatever the
            // resource strings hold; most are the statistic name in capitals, while Maximum and
            // Minimum shorten to MAX and MIN.
            switch (value)
            {
                case ParameterStatistic.ArithmeticMean:
                    return "ARITHMETICMEAN";

                case ParameterStatistic.CV:
                    return "CV";

                case ParameterStatistic.GeometricMean:
                    return "GEOMETRICMEAN";

                case ParameterStatistic.HPCV:
                    return "HPCV";

                case ParameterStatistic.Maximum:
                    return "MAX";

                case ParameterStatistic.Median:
                    return "MEDIAN";

                case ParameterStatistic.MedianBin:
                    return "MEDIANBIN";

                case ParameterStatistic.Minimum:
                    return "MIN";

                case ParameterStatistic.Mode:
                    return "MODE";

                case ParameterStatistic.StdDev:
                    // The standard deviation function name is STDEV, not STDDEV.
                    return "STDEV";

                // An unlisted value gives an empty name rather than an exception, the same rule as
                // the two methods above.
                default:
                    return string.Empty;
            }
        }
    }
}
