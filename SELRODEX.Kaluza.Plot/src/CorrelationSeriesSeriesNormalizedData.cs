/*
 * Normalizes one series against another. After the raw values are copied in, each is divided by
 * the value at the same analysis index in the series chosen by the plot's reference index.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using SELRODEX.Kaluza.Core;

    public class CorrelationSeriesSeriesNormalizedData : CorrelationSeriesRawData
    {
        public CorrelationSeriesSeriesNormalizedData(CorrelationPlot plot, Int32 seriesIndex)
            : base(plot, seriesIndex)
        {
        }

        public override void GetCorrelationSeriesData(IList<Object> data)
        {
            base.GetCorrelationSeriesData(data);

            var referenceIndex = this.Plot.ReferenceIndex;
            // A reference index outside the series list leaves the raw values unchanged. The
            // reference series needs at least as many values as this one.
            if (referenceIndex >= 0 && referenceIndex < this.Plot.CorrelationSeries.Count)
            {
                var referenceSeries = this.Plot.CorrelationSeries[referenceIndex].Data;
                for (var i = 0; i < data.Count; ++i)
                {
                    var referenceValue = referenceSeries[i].ToDouble();
                    var seriesValue = data[i].ToDouble();

                    // Example: values [4, 6] against reference [2, 0] give [2, NaN]. A zero or NaN
                    // reference point turns only that entry into NaN.
                    if (!Double.IsNaN(referenceValue) && !DoubleUtilities.IsZero(referenceValue))
                    {
                        data[i] = seriesValue / referenceValue;
                    }
                    else
                    {
                        data[i] = Double.NaN;
                    }
                }
            }
        }
    }
}
