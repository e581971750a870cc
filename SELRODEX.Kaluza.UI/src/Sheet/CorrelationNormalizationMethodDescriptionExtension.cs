using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// CorrelationNormalizationMethodToDescriptionExtension
    /// </summary>
    public static class CorrelationNormalizationMethodDescriptionExtension
    {
        /// <summary>
        /// Returns the description.
        /// </summary>
        /// <param name="value">The CorrelationNormalizationMethod from which to create the description.</param>
        /// <returns>The description.</returns>
        public static string Description(this CorrelationNormalizationMethod value)
        {
            switch (value)
            {
                // None reuses the same "none" label as the gate statistics.
                case CorrelationNormalizationMethod.None:
                    return Resources.Sheet_StatNone;
                case CorrelationNormalizationMethod.ReferenceDataSet:
                    return Resources.Sheet_ComparisonPlotNormalization_DataSet;
                case CorrelationNormalizationMethod.ReferenceSeries:
                    return Resources.Sheet_ComparisonPlotNormalization_Series;
                default:
                    //// Many places do use this extension on null values.
                    return string.Empty;
            }
        }
    }
}
