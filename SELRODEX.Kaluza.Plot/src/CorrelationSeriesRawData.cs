/*
 * Supplies a series' values unchanged and builds the tooltip text. The normalizing subclasses
 * reuse both and override only how the list is filled.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    public class CorrelationSeriesRawData : CorrelationSeriesData
    {
        public CorrelationSeriesRawData(CorrelationPlot plot, Int32 seriesIndex)
            : base(plot, seriesIndex)
        {
        }

        public override void GetCorrelationSeriesData(IList<Object> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            // Values are appended, so the caller must pass an empty list, as the cached Data
            // getter does.
            foreach (var item in this.Plot.CorrelationSeries[this.SeriesIndex].Data)
            {
                data.Add(item);
            }
        }

        public override String GetToolTipValue(Int32 analysisIndex)
        {
            var seriesValue = this.Plot.CorrelationSeries[this.SeriesIndex].Data[analysisIndex];
            var dataValue = this.Data[analysisIndex];
            var result = this.Plot.FormatDataValue(seriesValue, false);
            // When the stored Data value differs from the raw one, as after normalization, the
            // tooltip shows both through the normalized format. Equal values show only the raw
            // one.
            if (!Object.Equals(seriesValue, dataValue))
            {
                result = String.Format(CultureInfo.CurrentCulture, PlotConstants.NormalizedCorrelationToolTipFormat, result, this.Plot.FormatDataValue(dataValue, true));
            }

            return result;
        }
    }
}
