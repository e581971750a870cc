/*
 * A plain record that Compute fills on the engine thread and posts to the host. The flags are
 * copies taken at compute time, so a consumer knows which values were requested. The values are
 * filled whatever the flags say.
 */
namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The values one statistics computation produced, with the flags that were set for it.
    /// </summary>
    internal class ComputeEngineStatisticsValues : IComputeEngineStatisticsValues
    {
        public bool ComputeCount { get; set; }
        public bool ComputePctTotal { get; set; }
        public bool ComputePctGated { get; set; }
        public bool ComputeAbsCnt { get; set; }
        public bool ComputeGptPctGated { get; set; }
        public bool ComputeArithmeticMean { get; set; }
        public bool ComputeMode { get; set; }
        public bool ComputeMax { get; set; }
        public bool ComputeMin { get; set; }
        public bool ComputeFilterMax { get; set; }
        public bool ComputeFilterMin { get; set; }
        public bool ComputeMedian { get; set; }
        public bool ComputeMedianBin { get; set; }
        public bool ComputeStdDev { get; set; }
        public bool ComputeCv { get; set; }
        public bool ComputeHpcv { get; set; }
        public bool ComputeGeometricMean { get; set; }
        public int Count { get; set; }
        public double PctTotal { get; set; }
        public double PctGated { get; set; }
        public double GptPctGated { get; set; }
        /// <summary>
        /// Mean through geometric mean are NaN when the axis has no parameter or the base gate has
        /// no events.
        /// </summary>
        public double ArithmeticMean { get; set; }
        public double Mode { get; set; }
        public double Max { get; set; }
        public double Min { get; set; }
        public double FilterMax { get; set; }
        public double FilterMin { get; set; }
        public double Median { get; set; }
        public double MedianBin { get; set; }
        public double StdDev { get; set; }
        public double Cv { get; set; }
        public double Hpcv { get; set; }
        public double GeometricMean { get; set; }
        /// <summary>
        /// The count times the factor, divided by the beads gate's count when a beads gate is set.
        /// </summary>
        public double AbsCnt { get; set; }
    }
}
