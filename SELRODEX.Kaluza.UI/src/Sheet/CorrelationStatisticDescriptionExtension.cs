/*
 * Maps each CorrelationStatistic value to three kinds of text: a localized on-screen label, a
 * localized export column title, and a fixed upper-case function name. Each mapping is its own
 * switch, so a member added to the enum has to be added to all three methods. Any value a switch
 * does not list returns an empty string rather than throwing. The three methods share no state and
 * can be called in any order.
 */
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
            // Labels come from this assembly's resource table. PctPrtGated has a case here but not
            // in the two other switches, so it gets a display label but an empty export title and
            // an empty function name.
            switch (value)
            {
                case CorrelationStatistic.ArithmeticMean:
                    return Resources.Sheet_StatMean;

                // Count uses the Sheet_StatNumber label. The separate AbsCnt value has its own
                // Sheet_StatAbsCnt label.
                case CorrelationStatistic.Count:
                    return Resources.Sheet_StatNumber;

                case CorrelationStatistic.PercentGated:
                    return Resources.Sheet_StatPctGated;

                case CorrelationStatistic.PercentTotal:
                    return Resources.Sheet_StatPctTotal;

                case CorrelationStatistic.CV:
                    return Resources.Sheet_StatCV;

                case CorrelationStatistic.PctPrtGated:
                    return Resources.Sheet_StatPctPrtGated;

                case CorrelationStatistic.AbsCnt:
                    return Resources.Sheet_StatAbsCnt;

                case CorrelationStatistic.GeometricMean:
                    return Resources.Sheet_StatGeoMean;

                // HPCV is shown with the half-CV label here, but ExportDescription gives it
                // StatisticsTitleHPCV.
                case CorrelationStatistic.HPCV:
                    return Resources.Sheet_StatHalfCV;

                case CorrelationStatistic.Maximum:
                    return Resources.Sheet_StatMax;

                case CorrelationStatistic.Median:
                    return Resources.Sheet_StatMedian;

                case CorrelationStatistic.MedianBin:
                    return Resources.Sheet_StatMedianBin;

                case CorrelationStatistic.Minimum:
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
            // Export titles come from two resource tables. Count, PercentGated and PercentTotal
            // read PlotResources, the resources of the Plot assembly; every other case reads this
            // assembly's Resources. To change a title, edit the resource set that the matching
            // case names.
            switch (value)
            {
                case CorrelationStatistic.ArithmeticMean:
                    return Resources.StatisticsTitleArithmeticMean;

                // These three cases share their column titles with PlotResources, so they match
                // the statistics column titles that resource set supplies.
                case CorrelationStatistic.Count:
                    return PlotResources.StatisticsColumnTitleNumber;

                case CorrelationStatistic.PercentGated:
                    return PlotResources.StatisticsColumnTitlePctGated;

                case CorrelationStatistic.PercentTotal:
                    return PlotResources.StatisticsColumnTitlePctTotal;

                case CorrelationStatistic.CV:
                    return Resources.StatisticsTitleCV;

                case CorrelationStatistic.AbsCnt:
                    // The absolute count uses the same absolute-count resource on screen and in export.
                    return Resources.Sheet_StatAbsCnt;

                case CorrelationStatistic.GeometricMean:
                    return Resources.StatisticsTitleGeometricMean;

                case CorrelationStatistic.HPCV:
                    return Resources.StatisticsTitleHPCV;

                case CorrelationStatistic.Maximum:
                    return Resources.StatisticsTitleMax;

                case CorrelationStatistic.Median:
                    return Resources.StatisticsTitleMed;

                case CorrelationStatistic.MedianBin:
                    return Resources.StatisticsTitleMedBin;

                case CorrelationStatistic.Minimum:
                    return Resources.StatisticsTitleMin;

                case CorrelationStatistic.Mode:
                    return Resources.StatisticsTitleMode;

                case CorrelationStatistic.StdDev:
                    return Resources.StatisticsTitleStandardDeviation;

                // Values with no case, PctPrtGated among them, export with an empty title.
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
            // Returns literal strings, not resource lookups, so the result is the same under every
            // culture. For example, Maximum always gives "MAX" and StdDev always gives "STDEV".
            switch (value)
            {
                case CorrelationStatistic.ArithmeticMean:
                    return "ARITHMETICMEAN";

                case CorrelationStatistic.Count:
                    // Count maps to COUNT, while AbsCnt maps to ABSCNT; the two are distinct.
                    return "COUNT";

                case CorrelationStatistic.PercentGated:
                    return "PCTGATED";

                case CorrelationStatistic.PercentTotal:
                    return "PCTTOTAL";

                case CorrelationStatistic.CV:
                    return "CV";

                case CorrelationStatistic.AbsCnt:
                    return "ABSCNT";

                case CorrelationStatistic.GeometricMean:
                    return "GEOMETRICMEAN";

                case CorrelationStatistic.HPCV:
                    return "HPCV";

                // Maximum, Minimum and StdDev use short tokens (MAX, MIN, STDEV), while the two
                // means keep their full names. Callers that match on these strings must use the
                // exact text.
                case CorrelationStatistic.Maximum:
                    return "MAX";

                case CorrelationStatistic.Median:
                    return "MEDIAN";

                case CorrelationStatistic.MedianBin:
                    return "MEDIANBIN";

                case CorrelationStatistic.Minimum:
                    return "MIN";

                case CorrelationStatistic.Mode:
                    return "MODE";

                case CorrelationStatistic.StdDev:
                    return "STDEV";

                // Every listed case returns a non-empty token, so an empty result can only mean
                // the value has no function name.
                default:
                    return string.Empty;
            }
        }
    }
}
