/*
 * Request flags and results for population counts and percentages. Unlike ParameterStatistics, the
 * values default to zero rather than NaN, so zero cannot mark a value as uncomputed.
 */
namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public class PopulationStatistics
    {
        public bool ComputeCount { get; set; }
        public bool ComputePctGated { get; set; }
        public bool ComputePctTotal { get; set; }
        public bool CmputeAbsCnt { get; set; }

        public int Count { get; set; }
        public double PctGated { get; set; }
        public double PctTotal { get; set; }
        public double AbsCnt { get; set; }
    }
}
