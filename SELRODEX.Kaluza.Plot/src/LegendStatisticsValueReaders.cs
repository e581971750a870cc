/*
 * Reads one statistic from a list of per-gate statistics entries and returns it boxed as an object
 * for a legend, or null when the entry is missing or the statistic was not computed. A
 * per-parameter statistic comes from the first entry whose parameter matches both name and scale.
 * A population statistic comes from the first entry of the list. A statistic is returned only when
 * its paired Compute flag is set, and a statistic type the switch does not handle also yields
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
    public static class LegendStatisticsValueReaders
    {
        /// <summary>
        /// A match needs both ParameterName and Scale to agree, so the same parameter on another
        /// scale is not found, and entries with a null Parameter are skipped. A null list makes
        /// FirstOrDefault throw rather than return null.
        /// </summary>
        public static object GetParameterStatistic(IList<GateStatisticsValues> values, string ParameterName, Scale scale, CorrelationStatistic statType)
        {
            object ret = null;
            GateStatisticsValues gsValues = values.FirstOrDefault(v => v.Parameter != null &&
                v.Parameter.ParameterName == ParameterName &&
                v.Parameter.Scale == scale);

            if (gsValues != null && gsValues.Values != null)
            {
                switch (statType)
                {
                    case CorrelationStatistic.ArithmeticMean: if (gsValues.Values.ComputeArithmeticMean) { ret = gsValues.Values.ArithmeticMean; } break;
                    case CorrelationStatistic.CV: if (gsValues.Values.ComputeCv) { ret = gsValues.Values.Cv; } break;
                    case CorrelationStatistic.GeometricMean: if (gsValues.Values.ComputeGeometricMean) { ret = gsValues.Values.GeometricMean; } break;
                    case CorrelationStatistic.HPCV: if (gsValues.Values.ComputeHpcv) { ret = gsValues.Values.Hpcv; } break;
                    case CorrelationStatistic.Maximum: if (gsValues.Values.ComputeMax) { ret = gsValues.Values.Max; } break;
                    case CorrelationStatistic.Median: if (gsValues.Values.ComputeMedian) { ret = gsValues.Values.Median; } break;
                    case CorrelationStatistic.MedianBin: if (gsValues.Values.ComputeMedianBin) { ret = gsValues.Values.MedianBin; } break;
                    case CorrelationStatistic.Minimum: if (gsValues.Values.ComputeMin) { ret = gsValues.Values.Min; } break;
                    case CorrelationStatistic.Mode: if (gsValues.Values.ComputeMode) { ret = gsValues.Values.Mode; } break;
                    case CorrelationStatistic.StdDev: if (gsValues.Values.ComputeStdDev) { ret = gsValues.Values.StdDev; } break;
                }
            }
            return ret;
        }

        public static object GetPopulationStatistic(IList<GateStatisticsValues> values, string ParameterName, Scale scale, CorrelationStatistic statType)
        {
            object ret = null;
            // Only the first entry is read, so the caller must pass a list holding at least one
            // element.
            GateStatisticsValues gsValues = values[0];
            if (gsValues != null && gsValues.Values != null)
            {
                switch (statType)
                {
                    case CorrelationStatistic.Count: if (gsValues.Values.ComputeCount) { ret = gsValues.Values.Count; } break;
                    case CorrelationStatistic.PercentTotal: if (gsValues.Values.ComputePctTotal) { ret = gsValues.Values.PctTotal; } break;
                    case CorrelationStatistic.PercentGated: if (gsValues.Values.ComputePctGated) { ret = gsValues.Values.PctGated; } break;
                    // The absolute count is rounded with Math.Round, whose default sends midpoints
                    // to the even neighbour (2.5 becomes 2, 3.5 becomes 4), and is boxed as Int64.
                    // NaN, or a rounded value above or below the converted Int64 limits (which
                    // includes both infinities), is returned as double.NaN instead, so the result
                    // may be null, a double or an Int64.
                    case CorrelationStatistic.AbsCnt:
                        if (gsValues.Values.ComputeAbsCnt)
                        {
                            // Like the axis reader, NaN is tested first, so a NaN AbsCnt
                            // never reaches the cast.
                            if (double.IsNaN(gsValues.Values.AbsCnt) || Math.Round(gsValues.Values.AbsCnt) > (double)Int64.MaxValue || Math.Round(gsValues.Values.AbsCnt) < (double)Int64.MinValue) { ret = double.NaN; break; }
                            ret = (Int64)(Math.Round(gsValues.Values.AbsCnt));
                        }
                        break;
                    case CorrelationStatistic.PctGptGated: if (gsValues.Values.ComputeGptPctGated) { ret = gsValues.Values.GptPctGated; } break;
                }
            }
            return ret;
        }
    }
}
