/*
 * Statistics a plugin can name, each carrying a Description attribute with its display label.
 */
using System.ComponentModel;

namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public enum CorrelationStatistic
    {
        /// <summary>
        /// For many members the Description text differs from the member name (PercentGated shows
        /// as "%Gated"), so a label must come from the attribute, not from ToString.
        /// </summary>
        [Description("Count")]
        Count,
        [Description("%Gated")]
        PercentGated,
        [Description("%Total")]
        PercentTotal,
        [Description("GPT %Gated")]
        GptPctGated,
        [Description("ABS CNT")]
        AbsCnt,
        [Description("Arithmetic Mean")]
        ArithmeticMean,
        [Description("CV")]
        CV,
        [Description("Geometric Mean")]
        GeometricMean,
        [Description("HPCV")]
        HPCV,
        [Description("Max")]
        Maximum,
        [Description("Median")]
        Median,
        [Description("Median Bin")]
        MedianBin,
        [Description("Min")]
        Minimum,
        [Description("Mode")]
        Mode,
        [Description("StdDev")]
        StdDev
    }
}
