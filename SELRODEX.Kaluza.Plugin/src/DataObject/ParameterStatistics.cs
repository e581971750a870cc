/*
 * Pairs a request flag with a result value for each statistic of a parameter. A new instance
 * requests nothing. Every value starts as NaN, so a statistic that was not computed can be told
 * apart from a real result, including zero.
 */
using System;

namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public class ParameterStatistics
    {
        public bool ComputeArithmeticMean { get; set; }
        public bool ComputeCv { get; set; }
        public bool ComputeGeometricMean { get; set; }
        public bool ComputeHpcv { get; set; }
        public bool ComputeMax { get; set; }
        public bool ComputeMedian { get; set; }
        public bool ComputeMin { get; set; }
        public bool ComputeMode { get; set; }
        public bool ComputeStdDev { get; set; }
        public bool ComputeMedianBin { get; set; }

        /// <summary>
        /// Each value pairs with the flag of the same stem; for example, ComputeMedian goes with
        /// MedianValue.
        /// </summary>
        public double ArithmeticMeanValue { get; set; }
        public double CvValue { get; set; }
        public double GeometricMeanValue { get; set; }
        public double HpcvValue { get; set; }
        public double MaxValue { get; set; }
        public double MedianValue { get; set; }
        public double MinValue { get; set; }
        public double ModeValue { get; set; }
        public double StdDevValue { get; set; }
        public double MedianBinValue { get; set; }

        public ParameterStatistics()
        {
            ComputeArithmeticMean = false;
            ComputeCv = false;
            ComputeGeometricMean = false;
            ComputeHpcv = false;
            ComputeMax = false;
            ComputeMedian = false;
            ComputeMin = false;
            ComputeMode = false;
            ComputeStdDev = false;
            ComputeMedianBin = false;

            // NaN marks a value as not computed. Test for it with double.IsNaN, because NaN never
            // compares equal, not even to itself.
            ArithmeticMeanValue = Double.NaN;
            CvValue = Double.NaN;
            GeometricMeanValue = Double.NaN;
            HpcvValue = Double.NaN;
            MaxValue = Double.NaN;
            MedianValue = Double.NaN;
            MinValue = Double.NaN;
            ModeValue = Double.NaN;
            StdDevValue = Double.NaN;
            MedianBinValue = Double.NaN;
        }
    }
}
