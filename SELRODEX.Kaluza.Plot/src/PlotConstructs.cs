using System.Windows;
using System.Windows.Media;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    /// <summary>
    /// Describes one plot axis: the parameter, scale, range and transform coefficients passed on to
    /// the compute engine. Every setter except SortType raises Changed only when the value actually
    /// differs.
    /// </summary>
    public class AxisParameter : PlotItem
    {
        #region Constructors
        public AxisParameter()
        {
            // Coefficients are never null, even before a scale has been set.
            SynchronizeTransformCoefficients();
        }
        #endregion

        /// <summary>
        /// The measurement the parameter belongs to
        /// </summary>
        public SELRODEX.Kaluza.Model.Measurement Measurement;

        /// <summary>
        /// The scale mode of the axis
        /// </summary>
        public SELRODEX.Kaluza.Core.ScaleModeType ModeType { get; set; }

        #region   NEW PROPERTIES

        private int? _index;
        /// <summary>
        /// Paramater index, i.e. FSC-Area, SSC-Height, Time etc
        /// </summary>
        public int? Index
        {
            get
            {
                return _index;
            }

            set
            {
                if (_index == value)
                {
                    return;
                }

                _index = value;
                OnChanged();
            }
        }


        private SELRODEX.Kaluza.Core.Scale? _scale;
        /// <summary>
        /// Axis physical scale type. (Linear or Logarithic)
        /// </summary>
        public SELRODEX.Kaluza.Core.Scale? Scale
        {
            get
            {
                return _scale;
            }

            set
            {
                if (_scale == value)
                {
                    return;
                }

                // Changing the scale rebuilds the coefficients from defaults, which drops any
                // values set earlier.
                _scale = value;

                // make sure the coefficients have been initialized correctly.
                SynchronizeTransformCoefficients();
                OnChanged();
            }
        }

        /// <summary>
        /// The underlying coefficients for the current scale type.
        /// </summary>
        public PlotParameterCollection<double> Coefficients { get; private set; }


        private double? _range;
        /// <summary>
        /// The upper bound of the data range displayed by the axis.
        /// </summary>
        public double? Range
        {
            get
            {
                return _range;
            }

            set
            {
                if (_range == value)
                {
                    return;
                }

                // Changing the range also resets the coefficients, including custom linear or log
                // values.
                _range = value;

                // setting range effects the underlying coefficients, so make sure they are recalculated.
                SynchronizeTransformCoefficients();
                OnChanged();
            }
        }
        #endregion

        #region OLD PROPERTIES

        private string _label;
        /// <summary>
        /// The label that is shown behind the axis for 1D Plots
        ///             Key concepts:
        ///                 1) Same as the name you gave to the parameter.
        ///                     This is also set add plotting based on the selected data
        ///                     in the objects brower.
        ///                 2) This is needed to set the background of overlay histogram plots.
        ///                 The reason is that you want to show the correct parameter name
        ///                 when more than 1 parameter is overlayed.
        /// </summary>
        public string Label
        {
            get
            {
                return _label;
            }

            set
            {
                if (_label == value)
                {
                    return;
                }

                _label = value;

                OnChanged();
            }
        }


        private string _parameterName;
        public string ParameterName
        {
            get
            {
                return _parameterName;
            }

            set
            {
                if (_parameterName == value)
                {
                    return;
                }

                _parameterName = value;
                OnChanged();
            }
        }

        private double? _angle;
        /// <summary>
        /// The angle of the parameter axis relative to the zero angle,
        /// which is the x axis in the todays Cartesian coordinate system.
        /// If radius is zero, the parameter is a central parameter.
        /// </summary>
        public double? Angle
        {
            get
            {
                return _angle;
            }

            set
            {
                if (_angle == value)
                {
                    return;
                }

                _angle = value;
                OnChanged();
            }
        }

        private double? _length;
        /// <summary>
        /// The length of parameter axis for radar plots
        /// </summary>
        public double? Length
        {
            get
            {
                return _length;
            }

            set
            {
                if (_length == value)
                {
                    return;
                }

                _length = value;
                OnChanged();
            }
        }

        private bool _isAnimating;
        /// <summary>
        /// Whether the plot data should be animated (sparkle)
        /// </summary>
        public bool IsAnimating
        {
            get
            {
                return _isAnimating;
            }

            set
            {
                if (_isAnimating == value)
                {
                    return;
                }

                _isAnimating = value;
                OnChanged();
            }
        }

        private bool _highlight;
        /// <summary>
        /// Whether the plot axis should be emphasized
        /// </summary>
        public bool Highlight
        {
            get
            {
                return _highlight;
            }

            set
            {
                if (_highlight == value)
                {
                    return;
                }

                _highlight = value;
                OnChanged();
            }
        }

        private bool _rollover;

        /// <summary>
        /// Whether the [this] layer is rolled over or not
        /// </summary>
        internal bool Rollover
        {
            get
            {
                return _rollover;
            }

            set
            {
                if (_rollover == value)
                {
                    return;
                }

                _rollover = value;
                OnChanged();
            }
        }

        /// <summary>
        /// User data attached to the axis parameter
        /// </summary>
        public object Tag { get; set; }

        #endregion

        #region Time Coefficient Related

        private bool _isTime;
        /// <summary>
        /// Whether the a paramater is representing time series information
        /// in the data file.
        /// </summary>
        public bool IsTime
        {
            get
            {
                return _isTime;
            }

            set
            {
                if (_isTime == value)
                {
                    return;
                }

                _isTime = value;
                OnChanged();
            }
        }

        private double? _timeStep;
        /// <summary>
        /// The delta time between two consquetive events that the cytometer
        /// has taken data from.
        /// Because this matters only for time parameters, it is empty for
        /// all other parameter types.
        /// </summary>
        public double? TimeStep
        {
            get
            {
                return _timeStep;
            }

            set
            {
                if (_timeStep == value)
                {
                    return;
                }

                // Null clears the step; a non-null value must be strictly positive.
                if (value.HasValue && (DoubleUtilities.GreaterThan(value.Value, 0) == false))
                {
                    throw new System.ArgumentOutOfRangeException("value");
                }

                _timeStep = value;
                OnChanged();
            }
        }

        /// <summary>
        /// This is the mulitplier that is used when a custom time step is defined.
        /// </summary>
        internal double TimeScale
        {
            get
            {
                return (this.IsTime && (this.TimeStep != null)) 
                            ? this.TimeStep.Value
                            : 1;
            }
        }

        #endregion

        private SELRODEX.Kaluza.Model.SortIndexType _sortType;
        /// <summary>
        /// The sort index type of the parameter
        /// </summary>
        public SELRODEX.Kaluza.Model.SortIndexType SortType
        {
            get
            {
                return _sortType;
            }

            set
            {
                _sortType = value;
            }
        }

        #region   Plot TRANSFORMATION PROPERTIES
        /// <summary>
        /// Handlers are moved from the old collection to the new one, so edits to a discarded
        /// collection no longer raise Changed.
        /// </summary>
        private void SynchronizeTransformCoefficients()
        {
            if (Coefficients != null)
            {
                Coefficients.Changed -= CoefficientsChanged;
            }

            switch (this.Scale)
            {
                case null:
                case Core.Scale.Unknown:
                    {
                        // no coefficients
                        Coefficients = new PlotParameterCollection<double>(new double[0]);
                        break;
                    }

                case Core.Scale.Linear:
                    {
                        // Range is the only coefficient
                        Coefficients = new PlotParameterCollection<double>(new double[] { PlotConstants.DefaultAxisDisplayRange, PlotConstants.DefaultLinearAxisOffset });
                        break;
                    }

                case Core.Scale.Log:
                    {
                        // Max, Decades, min enable 1 decade if displayed on linear axis
                        Coefficients = new PlotParameterCollection<double>(new double[] { PlotConstants.DefaultLogAxisMaxValue, PlotConstants.DefaultLogAxisDecades, PlotConstants.DefaultLogAxisMinValueInLegacyMode});
                        break;
                    }

                case Core.Scale.Logicle:
                    {
                        // Logicle stores the range as both its first and its last coefficient,
                        // falling back to the maximum parameter value when no range is set.
                        double r = Range ?? SELRODEX.Kaluza.Core.Constants.MaximumParamenterValue;
                        double decades = PlotConstants.DefaultLogicleAxisDecades;
                        double width = PlotConstants.DefaultNegativeWidth;
                        Coefficients = new PlotParameterCollection<double>(new double[] { r, decades, width, PlotConstants.DefaultLogicleAxisMinValue, r });
                        break;
                    }

                default:
                    {
                        // Asinh falls under the no-coefficient case together with null. Any other
                        // scale throws here.
                        throw new System.NotSupportedException();
                    }
            }

            Coefficients.Changed += CoefficientsChanged;
        }

        /// <summary>
        /// Asinh counts as invalid because AxisTransformation has no mapping for it.
        /// </summary>
        internal bool IsValid(int? analysisId)
        {
            return ComputedPlot.IsValidParameterIndex(analysisId, this.Index)
                   && (this.Scale != null)
                   && (this.Scale.Value != Core.Scale.Unknown)
                   && (this.Range != null);
        }

        /// <summary>
        /// Statistics use a linear axis over the same range and then apply the real scale as a
        /// display transformation. AxisTransformation throws when Scale is null or Asinh.
        /// </summary>
        internal void UpdateAxis(SELRODEX.Kaluza.Compute.IComputeEngineStatistics stats)
        {
            if (stats == null)
            {
                throw new System.ArgumentNullException("stats");
            }

            // Update the Parameter Axis specific details
            AxisParameter axis = new AxisParameter()
            {
                Index = this.Index,
                Scale = Core.Scale.Linear,
                Range = this.Range,
                IsTime = this.IsTime,
                TimeStep = this.TimeStep
            };

            if (this.Coefficients.Count > 0)
            {
                // Only the first coefficient is copied; the linear axis keeps its default offset.
                axis.Coefficients[0] = this.Coefficients[0];
            }

            axis.UpdateAxis(stats, 0);

            // Set the paramater transformation scale
            double measurementRange = this.Measurement == null
                                      ? SELRODEX.Kaluza.Core.Constants.DefaultMeasurementRange
                                      : this.Measurement.Range;
            stats.SetDisplayTransformation(this.AxisTransformation, 
                                           this.AxisTransformationCoefficients, 
                                           measurementRange);
        }

        internal void UpdateAxis(SELRODEX.Kaluza.Compute.IComputeEngineProtocolItem axis, int axisIndex)
        {
            if (axis == null)
            {
                throw new System.ArgumentNullException("axis");
            }

            if (this.Index != null)
            {
                axis.Axes[axisIndex].SetParameter(this.Index.Value);
            }

            if (this.Angle != null)
            {
                axis.Axes[axisIndex].SetAngle(this.Angle.Value);
            }

            if (this.Length != null)
            {
                axis.Axes[axisIndex].SetRadius(this.Length.Value);
            }

            axis.Axes[axisIndex].SetUnitScale(this.TimeScale);

            // Skipped for null and Asinh, since AxisTransformation would throw for them.
            if (this.Scale != null && this.Scale != Core.Scale.Unknown)
            {
                axis.Axes[axisIndex].SetTransformation(this.AxisTransformation, this.AxisTransformationCoefficients);
            }
        }

        /// <summary>
        /// This applies to both Display Transformation    
        ///               and Statistics Transformation
        /// </summary>
        public SELRODEX.Kaluza.Compute.ComputeEngineTransformationType AxisTransformation
        {
            get
            {
                switch (this.Scale)
                {
                    case Core.Scale.Log: return Compute.ComputeEngineTransformationType.Log;
                    case Core.Scale.Linear: return Compute.ComputeEngineTransformationType.Linear;
                    case Core.Scale.Logicle: return Compute.ComputeEngineTransformationType.Logicle;
                    default: throw new System.NotSupportedException();
                }
            }
        }

        public System.Collections.Generic.IList<double> AxisTransformationCoefficients
        {
            get
            {
                if (this.Range.HasValue)
                {
                    // [DisplayRange, Offset] is the go to trandform for any axis
                    double displayRange = this.Range.Value;

                    switch (this.Scale)
                    {
                        // Maps [range, offset] to bins. Example: with 1024 bins, a range of 1024
                        // and an offset of 0, the result is {1, 0}. A zero range yields {0, 0}
                        // instead of dividing by zero.
                        case Core.Scale.Linear:
                            {
                                return new double[] { 
                                                      DoubleUtilities.IsZero(this.Coefficients[0]) 
                                                            ? 0 
                                                            : PlotConstants.DefaultHistogramBinCount / this.Coefficients[0], 
                                                      DoubleUtilities.IsZero(this.Coefficients[0]) 
                                                            ? 0 
                                                            : -PlotConstants.DefaultHistogramBinCount * this.Coefficients[1] / this.Coefficients[0] 
                                                    };
                            }

                        // The first coefficient is the minimum, or range divided by the bin count
                        // when the minimum is zero. The second is the bins per decade, using log10
                        // of max over min; when decades equal max, the full bin count is used
                        // instead. The third is the decade count.
                        case Core.Scale.Log:
                            {
                                return new double[] { 
                                                      DoubleUtilities.IsZero(this.Coefficients[2]) 
                                                            ? displayRange / PlotConstants.DefaultHistogramBinCount 
                                                            : 1 / this.Coefficients[2],
                                                      DoubleUtilities.AreClose(this.Coefficients[1], this.Coefficients[0]) 
                                                            ? PlotConstants.DefaultHistogramBinCount 
                                                            : PlotConstants.DefaultHistogramBinCount / System.Math.Log10(this.Coefficients[0] / this.Coefficients[2]), 
                                                      this.Coefficients[1]
                                                    };
                            }

                        case Core.Scale.Logicle:
                            {
                                // there are slightly different order for the paramters
                                return new double[] { 
                                                      this.Coefficients[2], 
                                                      this.Coefficients[1],  
                                                      displayRange, 
                                                      this.Coefficients[3], 
                                                      this.Coefficients[4] 
                                                    };
                            }
                    }
                }

                return new double[]{};
            }
        }

        /// <summary>
        /// [The data for the parameter is pushed by the engine column wise into a contingency table which
        /// is a table that has a column for every bin in the display]. One problem with this data flow
        /// direction is that Q1, Q2 and Q3 actually refers to a row in that table. This makes it impossible to
        /// do any statistics on none 2D plot layers. As a quick fix (I don't see the statistici really drilling down
        /// and checking to see if Q values look odd) I fake a display transformation that is exactly the same as
        /// the data flow direction (i.e. for a 1024 display 200-300 the bins will be 
        /// [204.8, 4109.04) la la la
        /// </summary>
        internal System.Collections.Generic.IList<double> StatisticAxisTransformationCoefficients
        {
            get
            {
                if (this.Range.HasValue)
                {
                    // Fixed at 1024 bins: a range of 2048 gives {0.5, 0}, and a zero range gives
                    // {0, 0}.
                    return new double[] { 
                                          DoubleUtilities.IsZero(this.Range.Value) 
                                                ? 0 
                                                : 1024d / this.Range.Value, 
                                          0
                                        };
                }

                return new double[] { };
            }
        }

        // the labels for angled view do not need Range, Scale value; they are IsTime and TimeStep value, so we can not use IsValid method
        public bool IsEmptyParameter()
        {
            // Scale, Angle and the time fields do not count, so an axis with only those set still
            // reads as empty.
            if (this.Tag == null
                && (this.Range == null)
                && (this.Length == null)
                && string.IsNullOrEmpty(this.Label)
                && (this.Index == null)
                && (this.Measurement == null))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region private
        private void CoefficientsChanged(object sender, System.EventArgs e)
        {
            OnChanged();
        }
        #endregion
    }

    public class DataBand : PlotItem
    {
        #region Constructors

        public DataBand(){}

        /// <summary>
        /// Sets the fields directly, so Changed is not raised when the band is built.
        /// </summary>
        public DataBand(double threshold, int color)
        {
            _Threshold = threshold;
            _Color = color;
        }

        #endregion


        private double _Threshold;

        public double Threshold
        {
            get
            {
                return _Threshold;
            }

            set
            {
                if (_Threshold == value)
                {
                    return;
                }
                _Threshold = value;
                OnChanged();
            }
        }


        // This is in BGR format. i.e. (B [8bit] G[8bit] R[8bit]), Alpha is ignored by the engine.
        // A -1 means that the user has not provide color info and engine should use 
        // the color info proposed by the algorithm. 
        private int _Color;

        public int Color
        {
            get
            {
                return _Color;
            }

            set
            {
                if (_Color == value)
                {
                    return;
                }

                _Color = value;
                OnChanged();
            }
        }
    }
}
