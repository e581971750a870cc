using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using PlotResources = SELRODEX.Kaluza.Plot.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// CorrelationStatisticToDescriptionExtension
    /// </summary>
    public static class CorrelationStatisticDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The CorrelationStatistic from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this CorrelationStatistic value)
        {
            // This is the on-screen label; ExportDescription and FunctionName give the export
            // header and export function name for the same member.
            switch (value)
            {
                case CorrelationStatistic.Mean:
                    return Resources.Sheet_StatMean;

                case CorrelationStatistic.Number:
                    return Resources.Sheet_StatNumber;

                case CorrelationStatistic.PctGated:
                    return Resources.Sheet_StatPctGated;

                case CorrelationStatistic.PctTotal:
                    return Resources.Sheet_StatPctTotal;

                case CorrelationStatistic.CV:
                    return Resources.Sheet_StatCV;

                case CorrelationStatistic.PctPrtGated:
                    return Resources.Sheet_StatPctPrtGated;

                case CorrelationStatistic.RawCount:
                    // RawCount uses the absolute-count label for display.
                    return Resources.Sheet_StatAbsCnt;

                case CorrelationStatistic.GeoMean:
                    return Resources.Sheet_StatGeoMean;

                case CorrelationStatistic.HalfCV:
                    return Resources.Sheet_StatHalfCV;

                case CorrelationStatistic.Max:
                    return Resources.Sheet_StatMax;

                case CorrelationStatistic.Median:
                    return Resources.Sheet_StatMedian;

                case CorrelationStatistic.MedianBin:
                    return Resources.Sheet_StatMedianBin;

                case CorrelationStatistic.Min:
                    return Resources.Sheet_StatMin;

                case CorrelationStatistic.Mode:
                    return Resources.Sheet_StatMode;

                case CorrelationStatistic.StdDev:
                    return Resources.Sheet_StatStdDev;

                default:
                    //// Many places do use this extension on null values.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the export description.
        /// </summary>
        /// <param name="value">The CorrelationStatistic from which to create the export description.</param>
        /// <returns>The export description.</returns>
        public static string ExportDescription(this CorrelationStatistic value)
        {
            switch (value)
            {
                case CorrelationStatistic.Mean:
                    return Resources.StatisticsTitleArithmeticMean;

                case CorrelationStatistic.Number:
                    return PlotResources.StatisticsColumnTitleNumber;

                case CorrelationStatistic.PctGated:
                    return PlotResources.StatisticsColumnTitlePctGated;

                case CorrelationStatistic.PctTotal:
                    return PlotResources.StatisticsColumnTitlePctTotal;

                case CorrelationStatistic.CV:
                    return Resources.StatisticsTitleCV;

                // PctPrtGated has no case here, so it exports with an empty title even though it
                // has a display label.
                case CorrelationStatistic.RawCount:
                    // RawCount uses the same absolute-count resource on screen and in export.
                    return Resources.Sheet_StatAbsCnt;

                case CorrelationStatistic.GeoMean:
                    return Resources.StatisticsTitleGeometricMean;

                case CorrelationStatistic.HalfCV:
                    return Resources.StatisticsTitleHPCV;

                case CorrelationStatistic.Max:
                    return Resources.StatisticsTitleMax;

                case CorrelationStatistic.Median:
                    return Resources.StatisticsTitleMed;

                case CorrelationStatistic.MedianBin:
                    return Resources.StatisticsTitleMedBin;

                case CorrelationStatistic.Min:
                    return Resources.StatisticsTitleMin;

                case CorrelationStatistic.Mode:
                    return Resources.StatisticsTitleMode;

                case CorrelationStatistic.StdDev:
                    return Resources.StatisticsTitleStandardDeviation;

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the function name.
        /// </summary>
        /// <param name="value">The CorrelationStatistic from which to create the function name.</param>
        /// <returns>The function name.</returns>
        public static string FunctionName(this CorrelationStatistic value)
        {
            // PctPrtGated is absent, so it maps to an empty function name.
            switch (value)
            {
                case CorrelationStatistic.Mean:
                    return "ARITHMETICMEAN";

                case CorrelationStatistic.Number:
                    // Number maps to COUNT, while RawCount maps to ABSCNT; the two are distinct.
                    return "COUNT";

                case CorrelationStatistic.PctGated:
                    return "PCTGATED";

                case CorrelationStatistic.PctTotal:
                    return "PCTTOTAL";

                case CorrelationStatistic.CV:
                    return "CV";

                case CorrelationStatistic.RawCount:
                    return "ABSCNT";

                case CorrelationStatistic.GeoMean:
                    return "GEOMETRICMEAN";

                case CorrelationStatistic.HalfCV:
                    return "HPCV";

                case CorrelationStatistic.Max:
                    return "MAX";

                case CorrelationStatistic.Median:
                    return "MEDIAN";

                case CorrelationStatistic.MedianBin:
                    return "MEDIANBIN";

                case CorrelationStatistic.Min:
                    return "MIN";

                case CorrelationStatistic.Mode:
                    return "MODE";

                case CorrelationStatistic.StdDev:
                    return "STDEV";

                default:
                    return string.Empty;
            }
        }
    }
}
