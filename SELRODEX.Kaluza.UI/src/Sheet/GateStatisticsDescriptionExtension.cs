using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// GateStatisticsToDescriptionExtension
    /// </summary>
    public static class GateStatisticsDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The GateStatistics from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this GateStatistics value)
        {
            // None has its own visible label, so "no statistic" differs from an undefined value,
            // which yields an empty string.
            switch (value)
            {
                case GateStatistics.Number:
                    return Resources.Sheet_StatNumber;

                case GateStatistics.None:
                    return Resources.Sheet_StatNone;

                case GateStatistics.PctGated:
                    return Resources.Sheet_StatPctGated;

                case GateStatistics.PctTotal:
                    return Resources.Sheet_StatPctTotal;

                default:
                    //// Many places do use this extension on null values.
                    return string.Empty;
            }
        }
    }
}
