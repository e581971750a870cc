/*
 * Normalizes one series against one of its own values: the raw values are copied in, then each is
 * divided by the value at the plot's reference analysis index.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using SELRODEX.Kaluza.Core;

    public class CorrelationSeriesAnalysisNormalizedData : CorrelationSeriesRawData
    {
        public CorrelationSeriesAnalysisNormalizedData(CorrelationPlot plot, Int32 seriesIndex)
            : base(plot, seriesIndex)
        {
        }

        public override void GetCorrelationSeriesData(IList<Object> data)
        {
            base.GetCorrelationSeriesData(data);

            // Example: raw [2, 4, 8] with reference index 1 gives reference 4 and result [0.5, 1,
            // 2]. A NaN or zero reference turns every entry into NaN instead.
            var reference = this.GetReferenceValue(data);
            if (!Double.IsNaN(reference) && !DoubleUtilities.IsZero(reference))
            {
                for (var i = 0; i < data.Count; ++i)
                {
                    data[i] = data[i].ToDouble() / reference;
                }
            }
            else
            {
                for (var i = 0; i < data.Count; ++i)
                {
                    data[i] = Double.NaN;
                }
            }
        }

        private Double GetReferenceValue(IList<Object> data)
        {
            var referenceIndex = this.Plot.ReferenceIndex;
            // An index outside the list yields 1.0, so the values pass through unscaled instead of
            // failing.
            if (referenceIndex < 0 || referenceIndex >= data.Count)
            {
                return 1.0;
            }

            return data[referenceIndex].ToDouble();
        }
    }
}
