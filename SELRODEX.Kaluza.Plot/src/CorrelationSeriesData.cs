/*
 * Base of the per-series data used by the correlation plot. GetNormalizedData picks a subclass
 * from the plot's normalization setting. Data fills itself once through the subclass's
 * GetCorrelationSeriesData and then keeps the list. Maximum and Minimum scan that cached list on
 * each read, and tooltips come from the subclass.
 */
namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections.Generic;
    using SELRODEX.Kaluza.Core;

    public abstract class CorrelationSeriesData
    {
        /// <summary>
        /// Null until Data is first read, then kept for the life of the instance.
        /// </summary>
        private IList<Object> _Data;

        public static CorrelationSeriesData GetNormalizedData(CorrelationPlot plot, Int32 seriesIndex)
        {
            if (plot == null)
            {
                throw new ArgumentNullException("plot");
            }

            // Any normalization method without a case here falls through to NotSupportedException.
            switch (plot.CorrelationNormalizationMethod)
            {
                case Kaluza.Model.CorrelationNormalizationMethod.None:
                    return new CorrelationSeriesRawData(plot, seriesIndex);
                case Kaluza.Model.CorrelationNormalizationMethod.ReferenceDataSet:
                    return new CorrelationSeriesAnalysisNormalizedData(plot, seriesIndex);
                case Kaluza.Model.CorrelationNormalizationMethod.ReferenceSeries:
                    return new CorrelationSeriesSeriesNormalizedData(plot, seriesIndex);
            }

            throw new NotSupportedException();
        }

        protected CorrelationSeriesData(CorrelationPlot plot, Int32 seriesIndex)
        {
            if (plot == null)
            {
                throw new ArgumentNullException("plot");
            }

            this.Plot = plot;
            this.SeriesIndex = seriesIndex;
        }

        public CorrelationPlot Plot
        {
            get;
            private set;
        }

        public Int32 SeriesIndex
        {
            get;
            private set;
        }

        public IList<Object> Data
        {
            get
            {
                if (this._Data == null)
                {
                    // Capacity is set to the analysis count, one value per analysis, and the
                    // subclass fills the list in place.
                    this._Data = new List<Object>(this.Plot.CorrelationAnalyses.Count);
                    this.GetCorrelationSeriesData(this._Data);
                }

                return this._Data;
            }
        }

        public Double Maximum
        {
            get
            {
                return GetMaximumValue(this.Data);
            }
        }

        public Double Minimum
        {
            get
            {
                return GetMinimumValue(this.Data);
            }
        }

        public abstract void GetCorrelationSeriesData(IList<Object> data);

        public abstract String GetToolTipValue(Int32 analysisIndex);

        /// <summary>
        /// NaN is the seed, and a NaN result is replaced by the next value. A NaN value never wins
        /// a comparison, so NaN entries are skipped: [NaN, 3, 5] gives 5, and an empty or all-NaN
        /// list gives NaN.
        /// </summary>
        protected static Double GetMaximumValue(IList<Object> data)
        {
            var result = Double.NaN;
            foreach (var item in data)
            {
                var value = item.ToDouble();
                if (Double.IsNaN(result) || result < value)
                {
                    result = value;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirror of GetMaximumValue with the comparison reversed, so [NaN, 3, 5] gives 3.
        /// </summary>
        protected static Double GetMinimumValue(IList<Object> data)
        {
            var result = Double.NaN;
            foreach (var item in data)
            {
                var value = item.ToDouble();
                if (Double.IsNaN(result) || result > value)
                {
                    result = value;
                }
            }

            return result;
        }
    }
}
