/*
 * Provides one reader per statistic that pulls a single value out of a pair of compute-engine
 * statistics sets, one for X and one for Y, and returns it boxed as an object. Every reader has
 * the same two-argument signature, so they can be held interchangeably, but each looks at only one
 * argument. The population readers (count, percentages, absolute count) and the X readers use
 * xValues, and the Y readers use yValues. A reader returns null when its source is null or when
 * the source's matching Compute flag is off, so a caller gets null rather than a value that was
 * never computed.
 */
using System;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;

namespace SELRODEX.Kaluza.Plot
{
    public static class StatisticsValueReaders
    {
        /// <summary>
        /// Count is a population value, so it is read from xValues alone, and a null yValues has no
        /// effect on the result.
        /// </summary>
        public static object GetCountStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeCount == false) return null;
            return xValues.Count;
        }

        /// <summary>
        /// Like the count, the percentage of total comes from xValues, and yValues is never
        /// inspected.
        /// </summary>
        public static object GetPctTotalStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputePctTotal == false) return null;
            return xValues.PctTotal;
        }

        public static object GetPctGatedStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputePctGated == false) return null;
            return xValues.PctGated;
        }

        public static object GetGptPctGatedStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeGptPctGated == false) return null;
            return xValues.GptPctGated;
        }

        /// <summary>
        /// Unlike the other readers, this one has three kinds of result. It returns null when
        /// xValues is null or ComputeAbsCnt is off. It returns double.NaN when the count is NaN,
        /// infinite, or rounds outside the Int64 range. Otherwise it returns the rounded count
        /// boxed as Int64. For example, 1234.5 rounds to 1234 under Math.Round's default
        /// midpoint-to-even rule, while 1235.5 rounds to 1236.
        /// </summary>
        public static object GetAbsCntStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues != null && xValues.ComputeAbsCnt)
            {
                // Infinity is rejected here, before rounding, so it never reaches the range test
                // or the cast.
                if (double.IsNaN(xValues.AbsCnt) || double.IsInfinity(xValues.AbsCnt)) { return double.NaN; }
                if (Math.Round(xValues.AbsCnt) > (double)Int64.MaxValue || Math.Round(xValues.AbsCnt) < (double)Int64.MinValue) { return double.NaN; }
                // The cast runs only after both checks above have passed.
                return (Int64)(Math.Round(xValues.AbsCnt));
            }
            return null;
        }

        /// <summary>
        /// The X readers differ only in which statistic and which Compute flag they read, and all
        /// of them take their value from xValues.
        /// </summary>
        public static object GetXMedianStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeMedian == false) return null;
            return xValues.Median;
        }


        /// <summary>
        /// The bin-based median is guarded by its own ComputeMedianBin flag rather than
        /// ComputeMedian.
        /// </summary>
        public static object GetXMedianBinStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeMedianBin == false) return null;
            return xValues.MedianBin;
        }

        public static object GetXMeanStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeArithmeticMean == false) return null;
            return xValues.ArithmeticMean;
        }

        public static object GetXModeStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeMode == false) return null;
            return xValues.Mode;
        }

        public static object GetXStdDevStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeStdDev == false) return null;
            return xValues.StdDev;
        }

        public static object GetXCvStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeCv == false) return null;
            return xValues.Cv;
        }

        public static object GetXHpcvStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeHpcv == false) return null;
            return xValues.Hpcv;
        }

        public static object GetXMinStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeMin == false) return null;
            return xValues.Min;
        }

        public static object GetXMaxStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeMax == false) return null;
            return xValues.Max;
        }

        /// <summary>
        /// The geometric mean is passed through exactly as the statistics set holds it, once
        /// ComputeGeometricMean is set.
        /// </summary>
        public static object GetXGeometricMeanStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (xValues == null) return null;
            if (xValues.ComputeGeometricMean == false) return null;
            return xValues.GeometricMean;
        }

        /// <summary>
        /// The Y readers mirror the X readers but read yValues, so a null xValues does not stop
        /// them from returning a value.
        /// </summary>
        public static object GetYMedianStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (yValues == null) return null;
            if (yValues.ComputeMedian == false) return null;
            return yValues.Median;
        }

        /// <summary>
        /// Like the X version, this reads under ComputeMedianBin, a flag separate from
        /// ComputeMedian.
        /// </summary>
        public static object GetYMedianBinStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (yValues == null) return null;
            if (yValues.ComputeMedianBin == false) return null;
            return yValues.MedianBin;
        }

        public static object GetYMeanStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (yValues == null) return null;
            if (yValues.ComputeArithmeticMean == false) return null;
            return yValues.ArithmeticMean;
        }

        public static object GetYModeStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (yValues == null) return null;
            if (yValues.ComputeMode == false) return null;
            return yValues.Mode;
        }

        public static object GetYStdDevStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (yValues == null) return null;
            if (yValues.ComputeStdDev == false) return null;
            return yValues.StdDev;
        }

        public static object GetYCvStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (yValues == null) return null;
            if (yValues.ComputeCv == false) return null;
            return yValues.Cv;
        }

        public static object GetYHpcvStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (yValues == null) return null;
            if (yValues.ComputeHpcv == false) return null;
            return yValues.Hpcv;
        }

        public static object GetYMinStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (yValues == null) return null;
            if (yValues.ComputeMin == false) return null;
            return yValues.Min;
        }

        public static object GetYMaxStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (yValues == null) return null;
            if (yValues.ComputeMax == false) return null;
            return yValues.Max;
        }

        public static object GetYGeometricMeanStatistic(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
        {
            if (yValues == null) return null;
            if (yValues.ComputeGeometricMean == false) return null;
            return yValues.GeometricMean;
        }
    }
}
