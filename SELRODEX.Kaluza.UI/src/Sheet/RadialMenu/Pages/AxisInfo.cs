/*
 * Builds and merges a summary of one plot axis for the radial menu: its measurement name, scale
 * type, scale coefficients and display range. The constructors feed an axis or a measurement with
 * a scale into Initialize, which reads that scale's coefficients and converts the range into the
 * units of the current scale mode. MergeValues then folds in the AxisInfo of another selected
 * axis, so one instance can describe a multi-item selection. The private HasBinScale flag outlives
 * each merge, so once any merged axis has a bin scale, scale options stay hidden.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    class AxisInfo
    {
        public string Measurement { get; set; }
        public double? Decades { get; set; }
        public double? Width { get; set; }
        public Scale? Scale { get; set; }
        public BinScale? BinScale { get; set; }    
        public bool IsTime { get; set; }
        public bool ShowScaleOptions { get; set; }

        public double? DisplayOrigin { get; set; }
        public double? DisplayMax { get; set; }

        public bool IsIndexSorting { get; set; }

        /// <summary>
        /// Unlike BinScale, which is replaced by each merge, this only ever turns from false to
        /// true, so it records whether any axis merged so far had a bin scale.
        /// </summary>
        private bool HasBinScale;

        /// <summary>
        /// Starts from the global scale mode, but with a measurement it takes the mode of the
        /// protocol of the worklist entry currently selected in that measurement's model, not the
        /// mode of the measurement's own protocol.
        /// </summary>
        private static ScaleModeType GetModeType(Measurement measurement)
        {
            var modeType = ScaleModeGlobal.CurrentMode;

            if (measurement != null)
            {
                int index = measurement.Protocol.Owner.Analysis.Model.Worklist.SelectedEntryIndex;
                modeType =  measurement.Protocol.Owner.Analysis.Model.Worklist[index].Protocol.CurrentMode;
            }

            return modeType;

        }

        public void MergeValues(AxisInfo other)
        {
            // Evaluated before BinScale is merged below, so both original bin scales still count.
            this.HasBinScale |= this.BinScale.HasValue || other.BinScale.HasValue;

            this.Measurement = RadialMenuUtilities.MergeValues(this.Measurement, other.Measurement);
            // The time-aware merges pass each side's IsTime flag, so IsTime must stay unchanged
            // until they have all run.
            this.Decades = RadialMenuUtilities.MergeValues(this.IsTime, this.Decades, other.IsTime, other.Decades);
            this.Width = RadialMenuUtilities.MergeValues(this.IsTime, this.Width, other.IsTime, other.Width);
            this.Scale = RadialMenuUtilities.MergeValues(this.IsTime, this.Scale, other.IsTime, other.Scale);
            this.BinScale = RadialMenuUtilities.MergeValues(this.BinScale, other.BinScale);

            this.DisplayOrigin = RadialMenuUtilities.MergeValues(this.IsTime, this.DisplayOrigin, other.IsTime, other.DisplayOrigin);
            this.DisplayMax = RadialMenuUtilities.MergeValues(this.IsTime, this.DisplayMax, other.IsTime, other.DisplayMax);

            // Combined only now, after every merge above has used both sides' original flags; the
            // result is time only if both axes are time.
            this.IsTime = other.IsTime && this.IsTime;

            // Any bin scale seen in this or earlier merges hides the scale options, even if both
            // sides asked to show them.
            this.ShowScaleOptions = !this.HasBinScale && (this.ShowScaleOptions || other.ShowScaleOptions);
        }

        /// <summary>
        /// Fills in the properties from the measurement and its scale; coefficients missing for the
        /// chosen scale leave the matching range, Decades and Width null.
        /// </summary>
        private void Initialize(Measurement measurement, Scale scale)
        {
            //Need this check since so many UI elements read from this constructor. 
            if (measurement == null)
            {
                // A null measurement leaves every other property at its default, including a null
                // Measurement name.
                this.ShowScaleOptions = true;
                return;
            }

            if (measurement.MeasurementType == SignalMeasurement.Time)
            {
                this.Measurement = measurement.Name;
                this.IsTime = true;
            }

            if (measurement.SortType != SortIndexType.None)
            {
                this.IsIndexSorting = true;
            }

            // The mode decides how Min and Max become DisplayOrigin and DisplayMax: FullRange
            // keeps the world values, while Legacy and Astrios convert them.
            var m_type = GetModeType(measurement);

            if (scale == SELRODEX.Kaluza.Core.Scale.Logarithmic)
            {
                var logScaleCoefficients = (measurement.ScaleCoefficients[SELRODEX.Kaluza.Core.Scale.Logarithmic] as LogarithmicScaleCoefficients);
           
                // A mode not listed here leaves DisplayOrigin and DisplayMax null, though Decades
                // and the scale are still set.
                switch (m_type)
                {
                    case ScaleModeType.FullRange:
                        this.DisplayOrigin = logScaleCoefficients == null ? default(double?) : logScaleCoefficients.Min;
                        this.DisplayMax = logScaleCoefficients == null ? default(double?) : logScaleCoefficients.Max; 
                        break;
                    case ScaleModeType.Legacy:
                        // The log conversions also need the decade count from the same
                        // coefficients.
                        this.DisplayOrigin = logScaleCoefficients == null ? default(double?) : measurement.WorldToLegacyForLog(logScaleCoefficients.Min, logScaleCoefficients.Decades);
                        this.DisplayMax = logScaleCoefficients == null ? default(double?) : measurement.WorldToLegacyForLog(logScaleCoefficients.Max, logScaleCoefficients.Decades); 
                        break;
                    case ScaleModeType.Astrios:
                        this.DisplayOrigin = logScaleCoefficients == null ? default(double?) : measurement.WorldToAstriosForLog(logScaleCoefficients.Min, logScaleCoefficients.Decades);
                        this.DisplayMax = logScaleCoefficients == null ? default(double?) : measurement.WorldToAstriosForLog(logScaleCoefficients.Max, logScaleCoefficients.Decades); ;
                        break;
                }

                this.Decades = logScaleCoefficients == null ? default(double?) : logScaleCoefficients.Decades;

                this.Scale = SELRODEX.Kaluza.Core.Scale.Logarithmic;
                this.ShowScaleOptions = true;
                this.Measurement = measurement.Name;

            }
            else if (scale == SELRODEX.Kaluza.Core.Scale.Logicle)
            {
                var logicleScaleCoefficients = (measurement.ScaleCoefficients[SELRODEX.Kaluza.Core.Scale.Logicle] as LogicleScaleCoefficients);

                switch (m_type)
                {
                    case ScaleModeType.FullRange:
                        this.DisplayOrigin = logicleScaleCoefficients == null ? default(double?) : logicleScaleCoefficients.Min;
                        this.DisplayMax = logicleScaleCoefficients == null ? default(double?) : logicleScaleCoefficients.Max; 
                        break;
                    case ScaleModeType.Legacy:
                        this.DisplayOrigin = logicleScaleCoefficients == null ? default(double?) : measurement.WorldToLegacy(logicleScaleCoefficients.Min);
                        this.DisplayMax = logicleScaleCoefficients == null ? default(double?) : measurement.WorldToLegacy(logicleScaleCoefficients.Max); 
                        break;
                    case ScaleModeType.Astrios:
                        this.DisplayOrigin = logicleScaleCoefficients == null ? default(double?) : measurement.WorldToAstrios(logicleScaleCoefficients.Min);
                        this.DisplayMax = logicleScaleCoefficients == null ? default(double?) : measurement.WorldToAstrios(logicleScaleCoefficients.Max);
                        break;
                }

                this.Decades = logicleScaleCoefficients == null ? default(double?) : logicleScaleCoefficients.Decades;
                // Only the logicle branch sets Width.
                this.Width = logicleScaleCoefficients == null ? default(double?) : logicleScaleCoefficients.Width;
               
                this.Scale = SELRODEX.Kaluza.Core.Scale.Logicle;
                this.ShowScaleOptions = true;
                this.Measurement = measurement.Name;
            }
            else if (scale == SELRODEX.Kaluza.Core.Scale.Linear)
            {
                var linearScaleCoefficients = (measurement.ScaleCoefficients[SELRODEX.Kaluza.Core.Scale.Linear] as LinearScaleCoefficients);

                // Because && binds tighter than ||, raw Min and Max are kept either for a time
                // measurement whose time step could be found or for any index-sorting axis; for
                // example, an index-sorting non-time axis in Astrios mode keeps raw values instead
                // of going through WorldToLegacy.
                if (m_type == ScaleModeType.Legacy || m_type == ScaleModeType.Astrios)
                {
                    //so that time scales are all in the appropriate units
                    double? timeStep = null;
                    if (measurement.MeasurementType == SignalMeasurement.Time)
                    {
                        //For an acquisition, the time measurement will be in seconds, so for some worklist entries to regain a match, using tube time for now to calculate time step
                        timeStep = measurement.GetOrCalculateTimeStepForDataSet(ApplicationState.CurrentState.IsAcquisition);
                    }
                    //For an analysis, there is no user setting to be in a certain resolution; they are forced into microseconds
                    if (measurement.MeasurementType == SignalMeasurement.Time && timeStep.HasValue || IsIndexSorting)
                    {
                        //For acquired data sets, time is in seconds
                        //Values from AstriosGatingResults text file will be in clock pulses
                        //If time step can be calculated, display graph in cytometer time. Cytometer calculates time in microseconds (1e-6) per tick  
                        this.DisplayOrigin = linearScaleCoefficients == null ? default(double?) : linearScaleCoefficients.Min;
                        this.DisplayMax = linearScaleCoefficients == null ? default(double?) : linearScaleCoefficients.Max;
                    }
                    else
                    {
                        this.DisplayOrigin = linearScaleCoefficients == null ? default(double?) : measurement.WorldToLegacy(linearScaleCoefficients.Min);
                        this.DisplayMax = linearScaleCoefficients == null ? default(double?) : measurement.WorldToLegacy(linearScaleCoefficients.Max);
                    }
                }
                else if (m_type == ScaleModeType.FullRange)
                {
                    this.DisplayOrigin = linearScaleCoefficients == null ? default(double?) : linearScaleCoefficients.Min;
                    this.DisplayMax = linearScaleCoefficients == null ? default(double?) : linearScaleCoefficients.Max;
                }

                this.Scale = SELRODEX.Kaluza.Core.Scale.Linear; 
                // A linear time axis hides the scale options; every other measurement that reaches
                // Initialize shows them.
                if (measurement.MeasurementType == SignalMeasurement.Time)
                {
                    this.ShowScaleOptions = false;
                }
                else
                {
                    this.ShowScaleOptions = true;
                }
                this.Measurement = measurement.Name;
            }
            else
            {
                // The measurement is known to be non-null here, so any other scale only records
                // the name and shows the scale options.
                this.Measurement = measurement == null ? null : measurement.Name; 
                this.ShowScaleOptions = true; 
            }

            // Runs after every branch, so an invalid measurement always ends with a null
            // Measurement name whatever its scale.
            if (measurement.IsValid == false)
                this.Measurement = null; 

        }
        public AxisInfo()
        {       
        }

        /// <summary>
        /// With a null axis, Initialize is skipped and ShowScaleOptions stays false, unlike passing
        /// a null measurement to Initialize, which sets it to true.
        /// </summary>
        public AxisInfo(IPlotAxis axis) : this(axis, null)
        {
        }

        public AxisInfo(IPlotAxis axis, BinScale? binScale)
        {
            if (axis != null)
                Initialize(axis.Measurement, axis.Scale);
                        
            // Assigned after Initialize and outside the null check, so the bin scale is kept even
            // when the axis is null.
            BinScale = binScale; 
        }

        public AxisInfo(Measurement measurement, Scale scale)
        {
            Initialize(measurement, scale);           
        }
    }
}
