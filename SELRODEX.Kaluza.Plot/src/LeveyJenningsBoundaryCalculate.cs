/*
 * Computes statistics and ranges for a chart of one data series: mean, population standard
 * deviation, CV, minimum and maximum, then a padded y-axis display range and a pair of lower and
 * upper alarm limits. Both classes strip NaN values when they are constructed and then work only
 * on that private list. LeveyJenningsAxisRangeCalculate reads the line count and alarm values from
 * a LeveyJenningsPlot, and its public fields stay zero until CalculateDisplayRange runs.
 * CalculateBoundaryValue computes its limits on its own. LeveyJenningsBoundaryCalculate repeats
 * the mean, deviation and limit logic without a plot, taking its alarm values from its own
 * properties.
 */
using SELRODEX.Kaluza.Model;
using System.Collections.Generic;
using System;
using System.Linq;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// The alarm type is captured once in the constructor, but the line count and alarm values are
    /// read from the plot each time a range is computed.
    /// </summary>
    public class LeveyJenningsAxisRangeCalculate
    {
        #region"Variable"
        /// <summary>
        /// A NaN-free list built by the constructor, so later changes to the caller's list are not
        /// seen here.
        /// </summary>
        private IList<double> DataList;

        /// <summary>
        /// Smallest and largest data values; NaN when the list is empty, and zero until they are
        /// computed.
        /// </summary>
        public double MinY;
        public double MaxY;

        public double Mean;
        /// <summary>
        /// Holds the square root of the mean squared deviation computed by CalcSD; every sigma
        /// limit below scales this value.
        /// </summary>
        public double Variance;
        public double CV;

        /// <summary>
        /// Number of deviations on each side of the mean for the sigma display range, derived from
        /// the plot's line count.
        /// </summary>
        private int Boundary;
        private double BoundaryMinY;
        private double BoundaryMaxY;

        /// <summary>
        /// Final y-axis range, including padding of margin (0.1) times the span.
        /// </summary>
        public double DisplayMinY;
        public double DisplayMaxY;

        private LJPlotAlarmType _AlarmType;
        #endregion

        #region"Properties"
        private LeveyJenningsPlot PlotLayer { get; set; }
        #endregion

        //add margin to min/max y
        private double margin = 0.1;

        /// <summary>
        /// Contructor
        /// </summary>
        public LeveyJenningsAxisRangeCalculate (IList<double> data, LeveyJenningsPlot  plotLayer)
        {
            // remove nan data
            this.DataList = data.Where(d => !double.IsNaN(d)).ToList();

            // The plot reference is kept because the line count and alarm values are read from it
            // at calculation time.
            this.PlotLayer = plotLayer;
            _AlarmType = plotLayer.AlarmType;
            // Starts every result at zero, so fields read before CalculateDisplayRange report 0.
            Init();
        }

        /// <summary>
        /// access to CalculateDisplayRange
        /// </summary>
        public void CalculateDisplayRange()
        {
            if (this.DataList == null)
            {
                Init();
                return;
            }
            // Order matters: CV needs Mean and Variance, and the display range needs the mean,
            // deviation and min/max computed just before it.
            CalcMean();
            CalcSD();
            CalcCV();
            CalcMinMax();
            CalcDisplayMinMax();
        }

       
        /// <summary>
        /// calculate CV value
        /// </summary>
        private void CalcCV()
        {
            // Example: Variance 1 and Mean 5 give CV 20. A Mean of 0 makes the double division
            // yield infinity or NaN rather than throw.
            CV = 100 * this.Variance / this.Mean;
        }
        
        /// <summary>
        /// init values
        /// </summary>
        private void Init()
        {
            MinY = 0;
            MaxY = 0;
            Mean = 0;
            Variance = 0;
            DisplayMinY = 0;
            DisplayMaxY = 0;
        }

        /// <summary>
        /// calculate mean value
        /// </summary>
        public double CalcMean()
        {
            if (this.DataList == null)
                return 0;

            double mean = 0;
            int dataCount = this.DataList.Count;

            // An empty list, for instance one that held only NaN values, gives NaN, which then
            // flows into every derived value.
            if (dataCount == 0)
            {
                Mean = double.NaN;
                return double.NaN;
            }

            for (int i = 0; i < dataCount; i++)
            {
                mean += this.DataList[i];
            }

            Mean = mean / dataCount;

            return Mean;
        }

        /// <summary>
        /// calculate sd value
        /// </summary>
        public double CalcSD()
        {
            if (this.DataList == null)
                return 0;

            int dataCount = this.DataList.Count;

            if(  dataCount == 0)
            {
                Variance = double.NaN;
                return double.NaN;
            }
            // The mean is recomputed here, so this method gives a correct result even when it is
            // called alone.
            CalcMean();
            // Squared deviations are summed in a float and the root is cast back to float, so the
            // result has single precision though it is stored as a double. Example: data 4, 5, 6
            // have mean 5 and squared deviations 1, 0, 1; the sum 2 divided by n = 3 and rooted
            // gives about 0.816.
            float variance = 0;
            
            for (int i = 0; i < dataCount; i++)
            {
                variance += (float)Math.Pow((this.DataList[i] - Mean), 2.0);
            }

            this.Variance = (float)Math.Sqrt(variance / dataCount);
            return Variance; 
        }
        
        /// <summary>
        /// calculate minY, maxY values 
        /// </summary>
        private void CalcMinMax()
        {
            // NaN on an empty list, matching CalcMean and CalcSD.
            if (DataList.Count == 0)
            {
                MinY = double.NaN;
                MaxY = double.NaN;
                return;
            }

            // Seeding both with the first value lets the loop use else-if, since a value past the
            // first cannot be both a new minimum and a new maximum.
            MinY = MaxY = DataList[0];

            for (int i = 0; i < DataList.Count; i++)
            {
                double tmpData = DataList[i];
                if (tmpData < MinY)
                {
                    MinY = tmpData;
                }
                else if (tmpData > MaxY)
                {
                    MaxY = tmpData;
                }
            }
        }

        /// <summary>
        /// calculate axis range
        /// </summary>
        private void CalcDisplayMinMax()
        {
            // Each branch widens the data range to cover the alarm limits, then pads it by 10% of
            // the combined span; an alarm type that matches no branch leaves the display fields
            // unchanged.
            if (this._AlarmType == LJPlotAlarmType.LJFixedSigma)
            {
                // All values equal would give a zero-height range, so the axis is widened by 10%
                // of the value's size instead; a value of 0 still gives a zero range.
                if (MinY == MaxY)
                {
                    DisplayMinY = MinY - Math.Abs(MinY) * this.margin;
                    DisplayMaxY = MaxY + Math.Abs(MaxY) * this.margin;
                    return;
                }

                // Read from the plot on each call.
                int qclineNumber = this.PlotLayer.QCLineNumber;
                // Integer division turns the line count into deviations per side: 7 lines give 3,
                // 5 give 2, and 1 or 2 give 0, which keeps both bounds at the mean.
                Boundary = (qclineNumber - 1) / 2;
                BoundaryMinY = Mean;
                BoundaryMaxY = Mean;

                if (Boundary > 0)
                {
                    BoundaryMinY = Mean - Variance * Boundary;
                    BoundaryMaxY = Mean + Variance * Boundary;
                }

                // Example: data from 4 to 6, mean 5, Variance 1 and 5 lines give bounds 3 and 7, a
                // span of 4 and padding of 0.4, so the display runs from 2.6 to 7.4.
                DisplayMinY = MinY < BoundaryMinY ? MinY : BoundaryMinY;
                DisplayMaxY = MaxY > BoundaryMaxY ? MaxY : BoundaryMaxY;

                //add margin
                double margin = (DisplayMaxY - DisplayMinY) * this.margin;
                // With empty data every input is NaN, the comparisons above fail, and the display
                // range ends up NaN.
                DisplayMinY = DisplayMinY - margin;
                DisplayMaxY = DisplayMaxY + margin;
            }
            else if (this._AlarmType == LJPlotAlarmType.LJFixedRelativePct)
            {

                // Same equal-values widening as the sigma branch.
                if (MinY == MaxY)
                {
                    DisplayMinY = MinY - Math.Abs(MinY) * this.margin;
                    DisplayMaxY = MaxY + Math.Abs(MaxY) * this.margin;
                    return;
                }

                // Here the alarm value is a percentage of the mean.
                double? alarmBoundary = this.PlotLayer.AlarmBoundary;

                if (alarmBoundary.HasValue)
                {
                    // Example: Mean 100 and alarm value 10 give bounds 90 and 110; with data from
                    // 95 to 115 the range is 90 to 115, and padding of 2.5 makes it 87.5 to 117.5.
                    BoundaryMinY = Mean - (Mean * alarmBoundary.Value / 100);
                    BoundaryMaxY = Mean + (Mean * alarmBoundary.Value / 100);
                    DisplayMinY = MinY < BoundaryMinY ? MinY : BoundaryMinY;
                    DisplayMaxY = MaxY > BoundaryMaxY ? MaxY : BoundaryMaxY;
                }
                else
                {
                    // Without an alarm value, the range follows the data alone.
                    DisplayMinY = MinY;
                    DisplayMaxY = MaxY;
                }

                //add margin
                double margin = (DisplayMaxY - DisplayMinY) * this.margin;
                DisplayMinY = DisplayMinY - margin;
                DisplayMaxY = DisplayMaxY + margin;
            }
            else if (this._AlarmType == LJPlotAlarmType.LJFixedAbsolute)
            {
               
                if (MinY == MaxY)
                {
                    DisplayMinY = MinY - Math.Abs(MinY) * this.margin;
                    DisplayMaxY = MaxY + Math.Abs(MaxY) * this.margin;
                    return;
                }
                double? alarmBoundary = this.PlotLayer.AlarmBoundary;

                if (alarmBoundary.HasValue)
                {
                    // Here the alarm value is an absolute distance from the mean.
                    BoundaryMinY = Mean - alarmBoundary.Value;
                    BoundaryMaxY = Mean + alarmBoundary.Value;
                    DisplayMinY = MinY < BoundaryMinY ? MinY : BoundaryMinY;
                    DisplayMaxY = MaxY > BoundaryMaxY ? MaxY : BoundaryMaxY;
                }
                else
                {
                    DisplayMinY = MinY;
                    DisplayMaxY = MaxY;
                }

                //add margin
                double margin = (DisplayMaxY - DisplayMinY) * this.margin;
                DisplayMinY = DisplayMinY - margin;
                DisplayMaxY = DisplayMaxY + margin;
            }
            else if (this._AlarmType == LJPlotAlarmType.LJFreeRangeAbsolute)
            {
                if (MinY == MaxY)
                {
                    DisplayMinY = MinY - Math.Abs(MinY) * this.margin;
                    DisplayMaxY = MaxY + Math.Abs(MaxY) * this.margin;
                    return;
                }
                // Both values are needed here; if either is missing only the data span is used,
                // whereas CalculateBoundaryValue falls back to whichever value is present.
                double? alarmBoundary = this.PlotLayer.AlarmBoundary;
                double? alarmStandard = this.PlotLayer.AlarmStandard;

                if(alarmBoundary.HasValue && alarmStandard.HasValue)
                {
				    // These limits are centred on the alarm standard, not on the data mean.
				    BoundaryMinY = alarmStandard.Value - alarmBoundary.Value;
				    BoundaryMaxY = alarmStandard.Value + alarmBoundary.Value;
                    DisplayMinY = MinY < BoundaryMinY ? MinY : BoundaryMinY;
                    DisplayMaxY = MaxY > BoundaryMaxY ? MaxY : BoundaryMaxY;      
                }
                else
                {
                    DisplayMinY = MinY;
                    DisplayMaxY = MaxY;
                }
                //add margin
                double margin = (DisplayMaxY - DisplayMinY) * this.margin;
                DisplayMinY = DisplayMinY - margin;
                DisplayMaxY = DisplayMaxY + margin;
            }
        }
       
        /// <summary>
        /// Computes the alarm limits directly from the data and the plot's current alarm values,
        /// independent of CalculateDisplayRange; both outputs stay 0 when the list is null.
        /// </summary>
        public void CalculateBoundaryValue(out double lowerValue, out double upperValue)
        {
            lowerValue = 0;
            upperValue = 0;

            if (this.DataList == null)
                return;

            switch (_AlarmType)
            {
                case LJPlotAlarmType.LJFixedSigma:

                    // For the sigma type the alarm value is the deviation multiplier and must be
                    // set, since reading Value of an empty nullable throws
                    // InvalidOperationException. These limits use AlarmBoundary, while the sigma
                    // display range uses the plot's line count.
                    double boundary = this.PlotLayer.AlarmBoundary.Value;
                    CalcMean();
                    CalcSD();

                    lowerValue = Mean - (boundary * Variance);
                    upperValue = Mean + (boundary * Variance);

                    break;

                case LJPlotAlarmType.LJFixedRelativePct:

                    // A missing alarm value collapses both limits onto the mean.
                    double? alarmBoundary = this.PlotLayer.AlarmBoundary;

                    CalcMean();

                    if (alarmBoundary.HasValue)
                    {
                        lowerValue = Mean - (Mean * alarmBoundary.Value / 100);
                        upperValue = Mean + (Mean * alarmBoundary.Value / 100);
                    }
                    else
                    {
                        lowerValue = Mean;
                        upperValue = Mean;
                    }

                    break;

                case LJPlotAlarmType.LJFixedAbsolute:

                    double? alarmBoundary2 = this.PlotLayer.AlarmBoundary;

                    CalcMean();

                    if (alarmBoundary2.HasValue)
                    {
                        lowerValue = Mean - alarmBoundary2.Value;
                        upperValue = Mean + alarmBoundary2.Value;
                    }
                    else
                    {
                        lowerValue = Mean;
                        upperValue = Mean;
                    }

                    break;

                case LJPlotAlarmType.LJFreeRangeAbsolute:

                    // The mean is computed first because it is the centre whenever no alarm
                    // standard is set.
                    CalcMean();

                    double? alarmStandard3 = this.PlotLayer.AlarmStandard;
                    double? alarmBoundary3 = this.PlotLayer.AlarmBoundary;


                    // The centre is the alarm standard if it is set, else the mean; the half-width
                    // is the alarm value if set, else zero. Example: standard 50 and alarm value 5
                    // give 45 and 55.
                    if (alarmStandard3.HasValue)
                    {
                        if (alarmBoundary3.HasValue)
                        {
                            lowerValue = alarmStandard3.Value - alarmBoundary3.Value;
                            upperValue = alarmStandard3.Value + alarmBoundary3.Value;
                        }
                        else
                        {
                            lowerValue = alarmStandard3.Value;
                            upperValue = alarmStandard3.Value;
                        }
                    }
                    else
                    {
                        if (alarmBoundary3.HasValue)
                        {
                            lowerValue = Mean - alarmBoundary3.Value;
                            upperValue = Mean + alarmBoundary3.Value;
                        }
                        else
                        {
                            lowerValue = Mean;
                            upperValue = Mean;
                        }                        
                    }
                      
                    break;
            }
        }


    }

    /// <summary>
    /// Applies the same statistics and limit rules as the plot-based class, but the alarm type is
    /// passed in and the alarm values are set on the properties, so it needs no plot.
    /// </summary>
    public class LeveyJenningsBoundaryCalculate
    {
        #region"Variable"
        private IList<double> DataList;

        public double Mean;
        public double Variance;
        private int Boundary;
        #endregion

        #region"Properties"
        /// <summary>
        /// Must be assigned before CalculateBoundaryValue runs; the sigma type requires it, and the
        /// other types fall back to the mean.
        /// </summary>
        public double? AlarmBoundary { get; set; }
        public double? AlarmStandard { get; set; }
        #endregion

        private LJPlotAlarmType _AlarmType;

        /// <summary>
        /// Contructor
        /// </summary>
        public LeveyJenningsBoundaryCalculate(IList<double> data, LJPlotAlarmType alarmType)
        {
            // remove nan data
            this.DataList = data.Where(d => !double.IsNaN(d)).ToList();
            // NaN values are already dropped by the line above, and results start at zero.
            _AlarmType = alarmType;
            Init();
        }

        /// <summary>
        /// access to CalculateDisplayRange
        /// </summary>
        public void CalculateDisplayRange()
        {
            // Only the mean and deviation are computed; this class has no min, max, CV or display
            // range.
            if (this.DataList == null)
            {
                Init();
                return;
            }
            CalcMean();
            CalcSD();
        }

        /// <summary>
        /// init values
        /// </summary>
        private void Init()
        {
            Mean = 0;
            Variance = 0;
        }

        /// <summary>
        /// calculate mean value
        /// </summary>
        public double CalcMean()
        {
            if (this.DataList == null)
                return 0;

            double mean = 0;
            int dataCount = this.DataList.Count;

            if (dataCount == 0)
            {
                Mean = double.NaN;
                return double.NaN;
            }

            for (int i = 0; i < dataCount; i++)
            {
                mean += this.DataList[i];
            }

            Mean = mean / dataCount;

            return Mean;
        }

        /// <summary>
        /// calculate sd value
        /// </summary>
        public double CalcSD()
        {
            if (this.DataList == null)
                return 0;

            int dataCount = this.DataList.Count;

            if (dataCount == 0)
            {
                Variance = double.NaN;
                return double.NaN;
            }
            // As in the plot-based class, the mean is recomputed and squared deviations are summed
            // in a float before dividing by n.
            CalcMean();
            float variance = 0;

            for (int i = 0; i < dataCount; i++)
            {
                variance += (float)Math.Pow((this.DataList[i] - Mean), 2.0);
            }

            this.Variance = (float)Math.Sqrt(variance / dataCount);
            return Variance;
        }

        /// <summary>
        /// calculate axis range
        /// </summary>
        public void CalculateBoundaryValue(out double lowerValue, out double upperValue)
        {
            lowerValue = 0;
            upperValue = 0;

            if (this.DataList == null)
                return;

            switch (_AlarmType)
            {
                case LJPlotAlarmType.LJFixedSigma:
                    CalcMean();
                    CalcSD();
                    // Requires AlarmBoundary to be set; an unset value throws here. Example: Mean
                    // 10, Variance 2 and AlarmBoundary 3 give 4 and 16.
                    lowerValue = Mean - (AlarmBoundary.Value * Variance);
                    upperValue = Mean + (AlarmBoundary.Value * Variance);

                    break;

                case LJPlotAlarmType.LJFixedRelativePct:
                    CalcMean();
                    // A missing value collapses both limits onto the mean. Example: Mean 200 and
                    // alarm value 5 give 190 and 210.
                    double? alarmBoundary = this.AlarmBoundary;
                    if (alarmBoundary.HasValue)
                    {                      
                        lowerValue = Mean - (Mean * AlarmBoundary.Value / 100);
                        upperValue = Mean + (Mean * AlarmBoundary.Value / 100);
                    }
                    else
                    {
                        lowerValue = Mean;
                        upperValue = Mean;
                    }

                    break;

                case LJPlotAlarmType.LJFixedAbsolute:
                    CalcMean();
                    double? alarmBoundary2 = this.AlarmBoundary;
                    if (alarmBoundary2.HasValue)
                    {
                        lowerValue = Mean - AlarmBoundary.Value;
                        upperValue = Mean + AlarmBoundary.Value;
                    }
                    else
                    {
                        lowerValue = Mean;
                        upperValue = Mean;
                    }

                    break;

                case LJPlotAlarmType.LJFreeRangeAbsolute:
                    CalcMean();
                    double? alarmStandard3 = this.AlarmStandard;
                    double? alarmBoundary3 = this.AlarmBoundary;

                    // Same fallbacks as the plot-based class: the standard, if set, replaces the
                    // mean as centre, and a missing alarm value gives zero width.
                    if (alarmStandard3.HasValue)
                    {                       
                        if (alarmBoundary3.HasValue)
                        {
                            lowerValue = AlarmStandard.Value - AlarmBoundary.Value;
                            upperValue = AlarmStandard.Value + AlarmBoundary.Value;
                        }
                        else
                        {
                            lowerValue = AlarmStandard.Value;
                            upperValue = AlarmStandard.Value;
                        } 
                    }
                    else
                    {
                        if (alarmBoundary3.HasValue)
                        {
                            lowerValue = Mean - AlarmBoundary.Value;
                            upperValue = Mean + AlarmBoundary.Value;
                        }
                        else
                        {
                            lowerValue = Mean;
                            upperValue = Mean;
                        }
                    }
                    break;
            }
        }
    }
}
