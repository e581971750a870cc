/*
 * Copies one set of compute-engine statistics and rescales the position-like values onto the
 * display axis' coordinate range. The two copying constructors take every value and compute flag
 * from the source, then decide whether scaling applies and which target maximum to use. That
 * choice comes either from the protocol's scale mode, through SetupCoordinateValue, or from a mode
 * passed in. ConvertValues then multiplies mode, median, geometric mean, arithmetic mean, max, min
 * and standard deviation by target divided by Parameter.Range when scaling applies, and maps
 * MedianBin to a clamped logical value in both branches. Cv, Hpcv, counts and percentages pass
 * through unchanged, and the filter members throw NotSupportedException.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    /*-[
    * Purpose: Make sure the Quant parameter stats' value to be consistant with the graph overlay.
    ]-*/
    public class StatisticsValueConverter : IComputeEngineStatisticsValues
    {
        // statistics values from compute engine, original
        public double ArithmeticMean { get; set; }
        /// <summary>
        /// Compute flags record which statistics the source produced; NoNeedToConvert and
        /// ConvertMedianBin decide what to convert from them.
        /// </summary>
        public bool ComputeArithmeticMean { get; set; }
        public bool ComputeCount { get; set; }
        public bool ComputeAbsCnt { get; set; }
        public bool ComputeCv { get; set; }
        public bool ComputeGeometricMean { get; set; }
        public bool ComputeHpcv { get; set; }
        public bool ComputeMax { get; set; }
        public bool ComputeMedian { get; set; }
        public bool ComputeMedianBin { get; set; }
        public bool ComputeMin { get; set; }
        public bool ComputeMode { get; set; }
        public bool ComputePctGated { get; set; }
        public bool ComputeGptPctGated { get; set; }
        public bool ComputePctTotal { get; set; }
        public bool ComputeStdDev { get; set; }
        public int Count { get; set; }
        public double Cv { get; set; }       
        public double GeometricMean { get; set; }
        public double Hpcv { get; set; }
        public double Max { get; set; }
        public double Median { get; set; }
        public double MedianBin { get; set; }
        public double Min { get; set; }
        public double Mode { get; set; }
        public double PctGated { get; set; }
        public double GptPctGated { get; set; }
        public double PctTotal { get; set; }
        public double StdDev { get; set; }
        public double AbsCnt { get; set; }

        /// <summary>
        /// The filter members are not supported; any read throws NotSupportedException.
        /// </summary>
        public bool ComputeFilterMax
        {
            get { throw new NotSupportedException(); }
        }

        public bool ComputeFilterMin
        {
            get { throw new NotSupportedException(); }
        }

        public double FilterMax
        {
            get { throw new NotSupportedException(); }
        }

        public double FilterMin
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Axis whose Range, Scale and Measurement drive every conversion; when it is null,
        /// SetupCoordinateValue and ConvertMedianBin leave the values as they are.
        /// </summary>
        public AxisParameter Parameter { get; set; }

        /// <summary>
        /// Whether the scaling step runs in ConvertValues; false unless a constructor sets it.
        /// </summary>
        private bool _parameterNeedToConvert;
        /// <summary>
        /// Target maximum of the coordinate range. The scale factor is this value divided by
        /// Parameter.Range: with a target of 100 and a range of 400, the factor is 0.25, so a Max
        /// of 400 becomes 100.
        /// </summary>
        private double _targetCoordinateValue;

        /// <summary>
        /// Leaves every value zero and scaling off.
        /// </summary>
        public StatisticsValueConverter()
        {
        }

        /// <summary>
        /// Sets the target and the scaling switch directly and copies no statistics.
        /// </summary>
        public StatisticsValueConverter(double targetLimitedValue, bool convertParameter)
        {
            _targetCoordinateValue = targetLimitedValue;
            _parameterNeedToConvert = convertParameter;
        }

        /// <summary>
        /// After copying, the scale mode comes from the protocol that contains the parameter's
        /// measurement.
        /// </summary>
        public StatisticsValueConverter(IComputeEngineStatisticsValues source, AxisParameter para)
        {
            // compute engine value
            ArithmeticMean = source.ArithmeticMean;
            ComputeArithmeticMean = source.ComputeArithmeticMean;
            ComputeCount = source.ComputeCount;
            ComputeAbsCnt = source.ComputeAbsCnt;
            ComputeCv = source.ComputeCv;
            ComputeGeometricMean = source.ComputeGeometricMean;
            ComputeHpcv = source.ComputeHpcv;
            ComputeMax = source.ComputeMax;
            ComputeMedian = source.ComputeMedian;
            ComputeMedianBin = source.ComputeMedianBin;
            ComputeMin = source.ComputeMin;
            ComputeMode = source.ComputeMode;
            ComputePctGated = source.ComputePctGated;
            ComputeGptPctGated = source.ComputeGptPctGated;
            ComputePctTotal = source.ComputePctTotal;
            ComputeStdDev = source.ComputeStdDev;
            Count = source.Count;
            Cv = source.Cv;
            GeometricMean = source.GeometricMean;
            Hpcv = source.Hpcv;
            Max = source.Max;
            Median = source.Median;
            MedianBin = source.MedianBin;
            Min = source.Min;
            Mode = source.Mode;
            PctGated = source.PctGated;
            GptPctGated = source.GptPctGated;
            PctTotal = source.PctTotal;
            StdDev = source.StdDev;
            AbsCnt = source.AbsCnt;

            // setup parameter and computed value
            Parameter = para;
            SetupCoordinateValue();
        }

        /// <summary>
        /// The mode is given by the caller and no measurement or Time check is made. The Astrios
        /// branch reads Parameter.Scale, so para must be non-null for that mode.
        /// </summary>
        public StatisticsValueConverter(IComputeEngineStatisticsValues source, AxisParameter para, ScaleModeType scalemode)
        {
            // compute engine value
            ArithmeticMean = source.ArithmeticMean;
            ComputeArithmeticMean = source.ComputeArithmeticMean;
            ComputeCount = source.ComputeCount;
            ComputeAbsCnt = source.ComputeAbsCnt;
            ComputeCv = source.ComputeCv;
            ComputeGeometricMean = source.ComputeGeometricMean;
            ComputeHpcv = source.ComputeHpcv;
            ComputeMax = source.ComputeMax;
            ComputeMedian = source.ComputeMedian;
            ComputeMedianBin = source.ComputeMedianBin;
            ComputeMin = source.ComputeMin;
            ComputeMode = source.ComputeMode;
            ComputePctGated = source.ComputePctGated;
            ComputeGptPctGated = source.ComputeGptPctGated;
            ComputePctTotal = source.ComputePctTotal;
            ComputeStdDev = source.ComputeStdDev;
            Count = source.Count;
            Cv = source.Cv;
            GeometricMean = source.GeometricMean;
            Hpcv = source.Hpcv;
            Max = source.Max;
            Median = source.Median;
            MedianBin = source.MedianBin;
            Min = source.Min;
            Mode = source.Mode;
            PctGated = source.PctGated;
            GptPctGated = source.GptPctGated;
            PctTotal = source.PctTotal;
            StdDev = source.StdDev;
            AbsCnt = source.AbsCnt;

            // setup parameter and computed value
            Parameter = para;

            // Legacy always targets the logical maximum, while FullRange and any unlisted mode
            // turn scaling off.
            switch (scalemode)
            {
                case ScaleModeType.Astrios:
                    _parameterNeedToConvert = true;
                    // In Astrios mode only the Linear scale uses the logical maximum; every other
                    // scale uses the Astrios maximum.
                    if (Parameter.Scale.HasValue && Parameter.Scale.Value == Scale.Linear)
                    {
                        _targetCoordinateValue = Constants.MaximumLogicalValue;
                    }
                    else
                    {
                        _targetCoordinateValue = Constants.MaximumAstriosValue;
                    }
                    break;
                case ScaleModeType.FullRange:
                    _parameterNeedToConvert = false;
                    break;
                case ScaleModeType.Legacy:
                    _parameterNeedToConvert = true;
                    _targetCoordinateValue = Constants.MaximumLogicalValue;
                    break;
                default:
                    _parameterNeedToConvert = false;
                    break;
            }
        }

        /// <summary>
        /// Scaling stays off for a null parameter, a missing measurement or a Time measurement.
        /// Otherwise the protocol's mode is mapped exactly as in the constructor that takes an
        /// explicit mode.
        /// </summary>
        private void SetupCoordinateValue()
        {
            if (Parameter == null)
            { 
                _parameterNeedToConvert = false;
                return;
            }

            if (Parameter.Measurement == null)
            {
                _parameterNeedToConvert = false;
                return;
            }

            if (Parameter.Measurement.MeasurementType == SignalMeasurement.Time)
            {
                _parameterNeedToConvert = false;
                return;
            }

            // Assumes the measurement's Protocol is set; only Parameter and Measurement are
            // checked above.
            ScaleModeType scalemode = Parameter.Measurement.Protocol.GetContainerProtocolMode();

            switch (scalemode)
            {
                case ScaleModeType.Astrios:
                    _parameterNeedToConvert = true;
                    if (Parameter.Scale.HasValue && Parameter.Scale.Value == Scale.Linear)
                    {
                        _targetCoordinateValue = Constants.MaximumLogicalValue;
                    }
                    else
                    {
                        _targetCoordinateValue = Constants.MaximumAstriosValue;
                    }
                    break;
                case ScaleModeType.FullRange:
                    _parameterNeedToConvert = false;
                    break;
                case ScaleModeType.Legacy:
                    _parameterNeedToConvert = true;
                    _targetCoordinateValue = Constants.MaximumLogicalValue;
                    break;
                default:
                    _parameterNeedToConvert = false;
                    break;
            }                
        }

        /// <summary>
        /// True when none of the scalable statistics was requested, or when scaling is off. Count,
        /// AbsCnt and the percentage flags never affect the result.
        /// </summary>
        private bool NoNeedToConvert()
        {
            if (ComputeCv == false
                && ComputeGeometricMean == false
                && ComputeHpcv == false
                && ComputeMax == false
                && ComputeMedian == false                
                && ComputeMin == false
                && ComputeMode == false
                && ComputeStdDev == false
                && ComputeArithmeticMean == false
                && ComputeMedianBin == false
                )
            {
                return true;
            }
            else
            {
                if (_parameterNeedToConvert)
                {
                    return false;
                }
                else
                {
                    return true;
                }              
            }   
        }

        /// <summary>
        /// Applies a*x+b in place; b is always 0 from ComputeStatisticABCoeffLin, so this is a
        /// plain multiplication.
        /// </summary>
        private void ConvertLinearValues(double dAPara, double dBPara)
        {
            GeometricMean = dAPara * GeometricMean + dBPara;
            Median = dAPara * Median + dBPara;
            Mode = dAPara * Mode + dBPara;
        }

        /// <summary>
        /// Values are overwritten in place, so a second call scales them again; call once per
        /// instance. Mode, median and geometric mean are converted before the other values, and
        /// MedianBin last.
        /// </summary>
        public void ConvertValues()
        {
            if (NoNeedToConvert())
            {
                // Need convert median channel
                ConvertMedianBin();
            }
            else
            {  
                // first compute mode, median, geometric mean
                ConvertModeMedianGeometricMean();

                // then compute ArithmeticMean, max min std
                ConvertMaxMinStdCVArithmeticMean();

                // Need convert median channel
                ConvertMedianBin();
            } 
        }

        /// <summary>
        /// Each guard returns without change, and MedianBin is left alone unless it was requested
        /// and the measurement is not Time.
        /// </summary>
        private void ConvertMedianBin()
        {
            if (Parameter == null)
            {
                return;
            }

            if (Parameter.Measurement == null)
            {
                return;
            }

            if ((ComputeMedianBin) && (SignalMeasurement.Time != Parameter.Measurement.MeasurementType))
            {
                double newmedlog;

                // Scale is nullable, and without a scale there is nothing to map through, so
                // MedianBin stays as copied.
                if (Parameter.Scale != null)
                {
                    // always convert medianbin to the logical value
                    newmedlog = Parameter.Measurement.WorldToLogical((Scale)Parameter.Scale, MedianBin);
                    // The logical value is clamped to the range from 0 to MaximumLogicalValue, so
                    // a mapped value of -3 is stored as 0.
                    if (newmedlog < 0)
                        newmedlog = 0;
                    if (newmedlog > Constants.MaximumLogicalValue)
                        newmedlog = Constants.MaximumLogicalValue;
                    MedianBin = newmedlog;
                }
            }
        }
               
        /// <summary>
        /// With a null range the values stay as copied; Cv is not touched here.
        /// </summary>
        private void ConvertMaxMinStdCVArithmeticMean()
        {
            double? range = Parameter.Range;
            if (range == null)
            {
                return;
            }

            double dRange;
            dRange = (double)Parameter.Range;
            double dCoeff;
            // A Range of 0 makes this factor infinite, or NaN for a zero target, under
            // floating-point division.
            dCoeff = _targetCoordinateValue / dRange;

            // Arithmetic Mean
            ArithmeticMean = dCoeff * ArithmeticMean;

            // Max Min StandardDev
            Max = dCoeff * Max;
            Min = dCoeff * Min;
            StdDev = dCoeff * StdDev;
        }
        
        /// <summary>
        /// A and B are initialised only because they are out arguments; ComputeStatisticCoeff
        /// overwrites both.
        /// </summary>
        private void ConvertModeMedianGeometricMean()
        {
            double A = 0, B = 0;

            // Compute A and B
            ComputeStatisticCoeff(out A, out B);

            // Convert mode, median, geometricmean
            ConvertLinearValues(A, B);
        }

        /// <summary>
        /// Always delegates to the linear coefficients; the zero assignments are replaced by that
        /// call.
        /// </summary>
        private void ComputeStatisticCoeff(out double A, out double B)
        {
            A = 0;
            B = 0;            
            ComputeStatisticABCoeffLin(out A, out B);
        }

        /// <summary>
        /// Returns a = 1 and b = 0 when the range is null, so mode, median and geometric mean stay
        /// unscaled, like the other values.
        /// </summary>
        private void ComputeStatisticABCoeffLin(out double a, out double b)
        {
            double dRange;
            // Compute A and B
            double? range = Parameter.Range;
            if (range == null)
            {
                a = 1;
                b = 0;
                return;
            }

            dRange = (double)Parameter.Range;
            // Same factor as in ConvertMaxMinStdCVArithmeticMean, so all scaled statistics share
            // one ratio. With a target of 100 and a range of 400, a Median of 200 becomes 50.
            a = _targetCoordinateValue / dRange;
            b = 0;
        }
    }
}
