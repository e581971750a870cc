/*
 * Turns a plot or gate axis, described as a measurement plus a scale, into the numbers an
 * AxisParameter needs. The main constructor looks up the measurement's coefficients for the chosen
 * scale and uses a nested visitor to flatten them into a list whose layout depends on the kind of
 * scale. Time measurements are moved onto the measurement's default scale first. Conversion and
 * limit members pass through to the measurement and fall back to logical constants when no
 * measurement is set. The configure methods copy mode, range, scale, sort type and coefficients
 * into an AxisParameter; for time axes they first derive a time step from the hardware or from
 * data set metadata and compute the range from it.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet
{
    public class AxisSettings
    {
        #region ScaleCoefficientsExtractor
        /// <summary>
        /// Visitor that flattens a scale's coefficient object into a plain list of doubles.
        /// Coefficients stays unset until a Visit overload runs, and MeasurementRange must be
        /// assigned before Accept because the logicle visit reads it.
        /// </summary>
        private class ScaleCoefficientsExtractor : IScaleCoefficientsVisitor
        {
            public IList<double> Coefficients
            {
                get;
                private set;
            }

            private double _MeasurementRange;
            public double MeasurementRange
            {
                get
                {
                    return this._MeasurementRange;
                }

                set
                {
                    this._MeasurementRange = value;
                }
            }

            public void Visit(LinearScaleCoefficients scale)
            {
                // The linear layout is [Max − Min, Min], that is span then offset; for example Min
                // 10 and Max 1034 give {1024, 10}.
                this.Coefficients = new[]
                    {
                        Convert.ToDouble(scale.Max) 
                        - Convert.ToDouble(scale.Min), 
                        Convert.ToDouble(scale.Min)
                    };
            }

            public void Visit(LogarithmicScaleCoefficients scale)
            {
                // The logarithmic layout is [Max, Decades, Min], in that order.
                this.Coefficients = new[]
                    {
                        Convert.ToDouble(scale.Max), 
                        scale.Decades,
                        Convert.ToDouble(scale.Min)
                    };
            }

            public void Visit(LogicleScaleCoefficients scale)
            {
                // Double.PositiveInfinity is an invalid value for decades parameter in Logicle (Logicle.Logicle throws InvalidOperationException, as decade can't be greater than width, which is also Double.PositiveInfinity). So we fix it to max decade.
                if (Double.IsInfinity(scale.Decades))
                {
                    scale.Decades = Constants.DefaultLogicleDecade;
                }

                // The logicle layout is [measurement range, decades, width, Min, Max]; here Min
                // comes before Max, which is the reverse of the logarithmic layout.
                this.Coefficients = new[]
                    {
                        this.MeasurementRange,
                        scale.Decades,
                        scale.Width,
                        Convert.ToDouble(scale.Min),
                        Convert.ToDouble(scale.Max)
                    };
            }
        }
        #endregion ScaleCoefficientsExtractor
        #region _MeasurementNameAndScaleComparer
        /// <summary>
        /// Two axes are equal when their scales match and either both have no measurement or both
        /// measurement names are equal under Measurement.NameComparer. A null on one side only,
        /// whether the axis or its measurement, makes them unequal.
        /// </summary>
        private class _MeasurementNameAndScaleComparer : IEqualityComparer<AxisSettings>
        {
            public bool Equals(AxisSettings x, AxisSettings y)
            {
                if (x == null && y == null)
                {
                    return true;
                }

                if (x != null && y != null)
                {
                    if (x.Scale != y.Scale)
                    {
                        return false;
                    }

                    if (x.Measurement == null && y.Measurement == null)
                    {
                        return true;
                    }

                    if (x.Measurement != null && y.Measurement != null)
                    {
                        return Measurement.NameComparer.Equals(x.Measurement.Name, y.Measurement.Name);
                    }
                }

                return false;
            }

            public int GetHashCode(AxisSettings obj)
            {
                int measNameHash, scaleHash;
                
                // The hash combines the scale and measurement-name hashes with XOR; an axis
                // without a measurement contributes only its scale hash.
                scaleHash = obj.Scale.GetHashCode();

                if (obj.Measurement == null)
                {
                    measNameHash = 0;
                }
                else
                {
                    measNameHash = obj.Measurement.Name.GetHashCode();
                }

                return scaleHash ^ measNameHash;
            }
        }
        #endregion _MeasurementNameAndScaleComparer
        #region Constructors
        /// <summary>
        /// Coefficients start as the shared empty list and stay that way when the measurement is
        /// null or has no coefficients stored for the chosen scale.
        /// </summary>
        public AxisSettings(Measurement measurement, Scale scale)
        {
            this.Coefficients = EmptyCoefficients;

            this.Measurement = measurement;
            this.Scale = scale;

            if (this.Measurement == null)
            {
                return;
            }

            // Time measurements ignore the requested scale and take the measurement's default, so
            // Scale can differ from the scale argument.
            if (this.IsTimeMeasurement)
            {
                this.Scale = this.Measurement.DefaultScale;
            }

            if (!this.Measurement.ScaleCoefficients.ContainsKey(this.Scale))
            {
                return;
            }

            // The range is set before Accept because only the logicle visit reads it, and it must
            // already be present when that visit runs.
            ScaleCoefficientsExtractor extractor = new ScaleCoefficientsExtractor
            {
                MeasurementRange = measurement.Range
            };

            // Accept dispatches to the Visit overload that matches the concrete coefficient type.
            this.Measurement.ScaleCoefficients[this.Scale].Accept(extractor);

            this.Coefficients = extractor.Coefficients;
        }

        /// <summary>
        /// Copies the axis label into CustomLabel; the GateAxis constructor leaves CustomLabel
        /// null.
        /// </summary>
        public AxisSettings(IPlotAxis axis)
            : this(axis.Measurement, axis.Scale)
        {
            CustomLabel = axis.Label;
        }

        public AxisSettings(GateAxis axis)
            : this(axis.Measurement, axis.Scale)
        {
        }

        public AxisSettings(RadarPlotAxis axis)
            : this(axis.Measurement, axis.Scale)
        {
            this.CustomLabel = axis.Label;
        }

        #endregion Constructors

        /// <summary>
        /// Without a measurement, logical and world values are treated as the same; otherwise the
        /// measurement converts them using the current Scale. WorldToLogical below makes the
        /// inverse call.
        /// </summary>
        public double LogicalToWorld(double logicalValue)
        {
            if (this.Measurement == null)
            {
                return logicalValue;    
            }

            return this.Measurement.LogicalToWorld(this.Scale, logicalValue);
        }
        
        public double WorldToLogical(double worldValue)
        {
            if (this.Measurement == null)
            {
                return worldValue; 
            }

            return this.Measurement.WorldToLogical(this.Scale, worldValue);
        }

        /// <summary>
        /// The axis upper bound for the current scale, or the logical maximum constant when the
        /// axis has no measurement. Minimum mirrors this.
        /// </summary>
        public double Maximum
        {
            get
            {
                if (this.Measurement == null)
                {
                    return Constants.MaximumLogicalValue;
                }

                return this.Measurement.Maximum(this.Scale);
            }
        }

        public double Minimum
        {
            get
            {
                if (this.Measurement == null)
                {
                    return Constants.MinimumLogicalValue;
                }

                return this.Measurement.Minimum(this.Scale);
            }
        }
        
        /// <summary>
        /// Index reported for a measurement that exists but is not valid.
        /// </summary>
        private const int Invalid_Index = -1;
        
        private static readonly _MeasurementNameAndScaleComparer _Comparer = new _MeasurementNameAndScaleComparer();
        
        /// <summary>
        /// Shared zero-length default for Coefficients, so the copy loop in
        /// ConfigureAxisScaleAndRangeForDataSet copies nothing and raises no change notification.
        /// </summary>
        private static readonly IList<double> EmptyCoefficients = new double[0];

        public static IEqualityComparer<AxisSettings> MeasurementNameAndScaleComparer
        {
            get
            {
                return _Comparer;
            }
        }

        public Measurement Measurement
        {
            get;

            private set;
        }

        public Scale Scale
        {
            get;
            
            private set;
        }

        /// <summary>
        /// Falls back to Scale.Log when no measurement is set.
        /// </summary>
        public Scale DefaultTransformation
        {
            get
            {
                if (Measurement != null)
                {
                    return Measurement.DefaultScale;
                }

                return Scale.Log;
            }
        }

        /// <summary>
        /// Null when unconfigured, the measurement ID when the measurement is valid, and -1
        /// otherwise.
        /// </summary>
        public int? Index
        {
            get
            {
                if (Measurement == null)
                {
                    return null;
                }

                return Measurement.IsValid ? Measurement.ID : Invalid_Index;
            }
        }

        /// <summary>
        /// Only valid measurements whose detector source is fluorescence qualify.
        /// </summary>
        public bool IsCompensatable
        {
            get
            {
                return Measurement != null
                       && Measurement.IsValid
                       && Measurement.Detector.SourceType == SourceType.Fluorescence;
            }
        }

        public bool IsConfigured
        {
            get
            {
                return Measurement != null;
            }
        }

        public bool IsValid
        {
            get
            {
                return Measurement != null && Measurement.IsValid;
            }
        }

        /// <summary>
        /// Null without a measurement; the configure methods pass this value through as the axis
        /// range.
        /// </summary>
        public double? Range
        {
            get
            {
                if (Measurement != null)
                {
                    return Measurement.Range;
                }

                return null;
            }
        }

        public IList<double> Coefficients
        {
            get;

            private set;
        }

        public string CustomLabel
        {
            get; 
            
            private set;
        }

        public bool IsTimeMeasurement
        {
            get
            {
                return Measurement != null && Measurement.MeasurementType == SignalMeasurement.Time;
            }
        }

        public bool IsIndexSortingMeasurement
        {
            get
            {
                return Measurement != null && Measurement.SortType != SortIndexType.None;
            }
        }
                
        /// <summary>
        /// Fills axisParameter from this axis and leaves empty parameters untouched. For time
        /// measurements the range and time step come from the time helper. Otherwise the range is
        /// the measurement's range, IsTime stays false and TimeStep stays null.
        /// </summary>
        public void ConfigureAxisScaleAndRangeForDataSet(AxisParameter axisParameter, DataSet dataSet)
        {
            if (axisParameter.IsEmptyParameter())
            {
                return;
            }

            bool isTime = false;
            double? timeStep = default(double?);
            double? range = this.Range;
            
            if (this.IsTimeMeasurement)
            {
                this.ConfigureAxisScaleAndRangeForDataSet_Time(dataSet, ref isTime, ref timeStep, ref range);
            }

            // The global scale mode is only a fallback. When a measurement is set, the mode of the
            // protocol at the worklist's selected entry replaces it.
            SELRODEX.Kaluza.Core.ScaleModeType currentMode = SELRODEX.Kaluza.Core.ScaleModeGlobal.CurrentMode;

            if (Measurement != null)
            {
                int index = Measurement.Protocol.Owner.Analysis.Model.Worklist.SelectedEntryIndex;
                currentMode = Measurement.Protocol.Owner.Analysis.Model.Worklist[index].Protocol.CurrentMode;
                axisParameter.Measurement = Measurement;
            }

            axisParameter.ModeType = currentMode;
            axisParameter.Range = range;
            axisParameter.IsTime = isTime;
            axisParameter.TimeStep = timeStep;
            axisParameter.Scale = Scale;
            axisParameter.SortType = Measurement == null ? SortIndexType.None : Measurement.SortType;

            // Coefficients are written element by element into the parameter's existing
            // collection, which must already have at least as many slots. OnChanged is raised once
            // afterwards, and only if something was copied.
            for (int i = 0; i < this.Coefficients.Count; i++)
            {
                axisParameter.Coefficients[i] = this.Coefficients[i];
            }

            if (this.Coefficients.Count > 0)
            {
                axisParameter.Coefficients.OnChanged();
            }
        }

        /// <summary>
        /// Same flow as the general method, but it always produces a linear axis with no time step
        /// and coefficients [range, 0]. It needs a configured axis, because range.Value is read and
        /// Range is null without a measurement.
        /// </summary>
        public void ConfigureAxisScaleAndRangeForDataSet_CellCycle(AxisParameter axisParameter, DataSet dataSet)
        {
            if (axisParameter.IsEmptyParameter())
            {
                return;
            }

            double? range = this.Range;
            SELRODEX.Kaluza.Core.ScaleModeType currentMode = SELRODEX.Kaluza.Core.ScaleModeGlobal.CurrentMode;

            if (Measurement != null)
            {
                int index = Measurement.Protocol.Owner.Analysis.Model.Worklist.SelectedEntryIndex;
                currentMode = Measurement.Protocol.Owner.Analysis.Model.Worklist[index].Protocol.CurrentMode;
                axisParameter.Measurement = Measurement;
            }

            axisParameter.ModeType = currentMode;
            axisParameter.Range = range;
            axisParameter.IsTime = false;
            axisParameter.TimeStep = default(double?);
            axisParameter.Scale = Scale.Linear;
            // Span then offset: a range of 1024 gives {1024, 0}, so the axis runs from 0 to the
            // range.
            axisParameter.Coefficients[0] = range.Value;
            axisParameter.Coefficients[1] = 0.0d;

            axisParameter.Coefficients.OnChanged();
        }

        /// <summary>
        /// Results come back through the ref parameters. isTime and timeStep change only when a
        /// positive, non-NaN step is found, and in that case range is replaced by the time-derived
        /// range; otherwise the caller's defaults stay.
        /// </summary>
        private void ConfigureAxisScaleAndRangeForDataSet_Time(DataSet dataSet, ref bool isTime, ref double? timeStep, ref double? range)
        {
            double? calculatedTimeStep = this.GetOrCalculateTimeStepForDataSet(dataSet);

            if (calculatedTimeStep.HasValue && !Double.IsNaN(calculatedTimeStep.Value) && DoubleUtilities.GreaterThan(calculatedTimeStep.Value, 0.0d))
            {
                isTime = true;
                timeStep = calculatedTimeStep;
                range = this.CalculateTimeParameterRange(timeStep);

                if (ApplicationState.CurrentState.IsAcquisition)
                {
                    // During acquisition the derived range is also written back into the
                    // measurement.
                    this.Measurement.UpdateRange(range.Value);
                }
            }

            // For a linear time axis that has linear coefficients, this writes [Max − Min, Min]
            // into this axis's Coefficients in place.
            if (this.Measurement.ScaleCoefficients.Keys.Contains(Scale.Linear) && this.Scale == Scale.Linear)
            {
                double min = this.Measurement.ScaleCoefficients[Scale.Linear].Min;
                this.Coefficients[0] = this.Measurement.ScaleCoefficients[Scale.Linear].Max - min;
                this.Coefficients[1] = min;
            }
        }

        /// <summary>
        /// Returns a positive time step, or null when there is no data set, when the step is zero
        /// or negative, or when parsing fails. During acquisition the hardware step is used.
        /// Otherwise only a single-segment data set is read: the $TIMESTEP keyword comes first,
        /// then the ETIM − BTIM span divided by the range.
        /// </summary>
        private double? GetOrCalculateTimeStepForDataSet(DataSet dataSet)
        {
            if (dataSet == null)
            {
                return null;
            }

            double timeStep;

            try
            {
                if (ApplicationState.CurrentState.IsAcquisition)
                {
                    timeStep = AcquisitionTimeStep;
                }
                else 
                {
                    // A data set with more or fewer than one segment gets no step.
                    if (dataSet.Segments.Count != 1)
                    {
                        timeStep = 0;
                    }
                    else if (dataSet.Metadata.ContainsKey("$TIMESTEP"))
                    {
                        // Parsed with the invariant culture, so a period is expected as the
                        // decimal separator whatever the locale.
                        timeStep = Double.Parse(dataSet.Metadata["$TIMESTEP"], CultureInfo.InvariantCulture);
                    }
                    else if (this.Range != null && 
                             dataSet.Metadata.ContainsKey("$ETIM") &&
                             dataSet.Metadata.ContainsKey("$BTIM"))
                    {
                        /*
                        BTIM.and/or .ETIM.are called the beginning and end times and are in the format hh:mm:ss(.cc).ether , 
                        optionally followed by ”.cc ”.BTIM.and/or .ETIM.can be used to break up the acquisition time into 
                        multiple files for file size considerations.BTIM.and/or .ETIM.are not intended to be used in any other way.

                        from FCS3.0 specification:
                        http://compbio.ucsd.edu/wp-content/uploads/Flow-Cytometry-Standard-2.pdf
                        */

                        DateTime btim = DateTime.Parse(dataSet.Metadata["$BTIM"], CultureInfo.InvariantCulture);
                        // Both times are parsed as DateTime values. An ETIM earlier than BTIM
                        // gives a negative difference, which the positivity check below turns into
                        // null.
                        DateTime etim = DateTime.Parse(dataSet.Metadata["$ETIM"], CultureInfo.InvariantCulture);
                        double timeDifferenceInSeconds = (etim - btim).TotalSeconds;
                        // Elapsed seconds are spread over the range; for example, BTIM 10:00:00
                        // and ETIM 10:01:40 give 100 s, and with a range of 1024 the step is
                        // 0.09765625 s.
                        timeStep = timeDifferenceInSeconds / this.Range.Value;
                    }
                    else 
                    {
                        timeStep = 0;
                    }
                }

                // Zero or negative steps fall through to null, so callers only ever see positive
                // values.
                if (DoubleUtilities.GreaterThan(timeStep, 0.0d))
                {
                    return timeStep;
                }
            }
            catch (OverflowException)
            {
            }
            catch (FormatException)
            {
                // Invalid metadata
            }

            return null;
        }

        /// <summary>
        /// The hardware step in seconds, or 0 when no hardware configuration is loaded;
        /// GetOrCalculateTimeStepForDataSet treats 0 as no step.
        /// </summary>
        private static double AcquisitionTimeStep
        {
            get
            {
                if (HardwareConfiguration.Current == null)
                {
                    return 0;
                }

                return (double)HardwareConfiguration.Current.TimeStepInSeconds;
            }
        }
        
        /// <summary>
        /// Outside acquisition, or without a step, the measurement range is kept. During
        /// acquisition the range is the number of whole steps that fit in the stop time plus the
        /// pause time; for example, stop 60 s, pause 3 s and step 0.5 s give floor(126) = 126.
        /// </summary>
        private double? CalculateTimeParameterRange(double? timeStep)
        {
            if (!timeStep.HasValue || !ApplicationState.CurrentState.IsAcquisition)
            {
                return this.Range;
            }

            // Measurement is non-null here because this is reached only through the time helper,
            // which runs only for time measurements.
            double acquisitionTime = (Measurement.Protocol.AcquisitionSettings.StopTime.TotalSeconds); 
            double pauseTime = ApplicationState.CurrentState.PauseTime;

            return Math.Floor((acquisitionTime + pauseTime) / timeStep.Value);
        }
    }
}
