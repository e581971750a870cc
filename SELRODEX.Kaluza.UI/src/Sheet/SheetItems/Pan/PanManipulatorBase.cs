/*
 * Holds the shared state and arithmetic for panning a plot axis: the view, the anchor and current
 * pointer positions, the in-progress flag and the pan limits set from outside. The getters reach
 * through the view's sheet item to the axis, its measurement, its scale and the min and max stored
 * per scale. The item must be a histogram (X only) or a scatter plot (X or Y); anything else
 * throws. CaculateAxisMinAndMax shifts a range by a fraction of its span, in data units on a
 * linear axis and in signed log10 units on log and logicle axes, then clamps it to the limits. The
 * Start, Do and End hooks are empty here and are overridden by derived classes.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems.Pan
{
    public abstract class PanManipulatorBase: IPanManipulator
    {
        /// <summary>
        /// Cleared by the constructor; derived classes set it for the length of a drag.
        /// </summary>
        protected bool m_InPanProcessing = false;

        /// <summary>
        /// Pan limits per axis in data units; the linear path reads only the two upper ones, while
        /// the log and logicle paths read all four.
        /// </summary>
        public float PanXScaleMax { get; set; }
        public float PanYScaleMax { get; set; }
        public float PanXScaleMin { get; set; }
        public float PanYScaleMin { get; set; }
        public PanAxisType PanType { get; set; }
        protected Point PreviousPosition { get; set; }
        protected Point CurrentPositon { get; set; }
        protected PlotSheetItemView View { get; set; }
        protected SheetItem ViewSheetItem
        {
            get
            {
                // Read on every access, so the getters below see whatever item the presenter's
                // node holds at that moment.
                return View.Presenter.Node.Item;
            }
        }
        protected UIElement PlotLayerControl
        {
            get
            {
                return View.PlotDisplay.PlotSurface.PlotLayer;
            }
        }

        /// <summary>
        /// All three upper-limit getters return the same property for a given axis; any type other
        /// than Axis_X, Axis_XY included, yields the Y limit.
        /// </summary>
        protected double GetPanScaleLinearUpperLimit(PanAxisType axis)
        {
            float maxScale = (axis == PanAxisType.Axis_X) ? PanXScaleMax : PanYScaleMax;
            return maxScale;
        }

        protected float GetPanScaleLogUpperLimit(PanAxisType axis)
        {
            float maxScale = (axis == PanAxisType.Axis_X) ? PanXScaleMax : PanYScaleMax;
            return maxScale;
        }

        protected float GetPanScaleLogicleUpperLimit(PanAxisType axis)
        {
            float maxScale = (axis == PanAxisType.Axis_X) ? PanXScaleMax : PanYScaleMax;
            return maxScale;
        }

        /// <summary>
        /// Pass-through to GetAxisSettingMinByScaleType, used by GetPanScaleLinearLowerLimit.
        /// </summary>
        protected double GetLinearAxisSettingMin(PanAxisType panType, Scale scaleType)
        {
            return GetAxisSettingMinByScaleType(panType, scaleType);
        }

        /// <summary>
        /// Reads the min stored for the scale passed in, not for the axis's current scale, so the
        /// linear setting can be read while the axis shows log. Axis_XY on a scatter matches
        /// neither branch and returns 0.
        /// </summary>
        protected double GetAxisSettingMinByScaleType(PanAxisType type, Scale scaleType)
        {
            double min = 0;
            if (ViewSheetItem is HistogramPlotSheetItem)
            {
                HistogramPlotSheetItem histogram = ViewSheetItem as HistogramPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    min = histogram.Axis.Measurement.ScaleCoefficients[scaleType].Min;
                }
                else
                {
                    throw new KaluzaException("Pan Y do not be supported in the Histogram plot");
                }


            }
            else if (ViewSheetItem is ScatterPlotSheetItem)
            {
                ScatterPlotSheetItem scatter = ViewSheetItem as ScatterPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    min = scatter.XAxis.Measurement.ScaleCoefficients[scaleType].Min;
                }
                else if (type == PanAxisType.Axis_Y)
                {
                    min = scatter.YAxis.Measurement.ScaleCoefficients[scaleType].Min;
                }
            }
            else
            {
                throw new KaluzaException("Pan do not support the plot");
            }
            return min;
        }

        /// <summary>
        /// Same lookup, but with the scale the axis currently uses; this is the visible minimum a
        /// pan starts from.
        /// </summary>
        protected double GetAxisSettingMin(PanAxisType type)
        {
            double min = 0;
            if (ViewSheetItem is HistogramPlotSheetItem)
            {
                HistogramPlotSheetItem histogram = ViewSheetItem as HistogramPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    Scale scale = histogram.Axis.Scale;
                    min = histogram.Axis.Measurement.ScaleCoefficients[scale].Min;
                }
                else
                {
                    throw new KaluzaException("Pan Y do not be supported in the Histogram plot");
                }


            }
            else if (ViewSheetItem is ScatterPlotSheetItem)
            {
                ScatterPlotSheetItem scatter = ViewSheetItem as ScatterPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    Scale scale = scatter.XAxis.Scale;
                    min = scatter.XAxis.Measurement.ScaleCoefficients[scale].Min;
                }
                else if (type == PanAxisType.Axis_Y)
                {
                    Scale scale = scatter.YAxis.Scale;
                    min = scatter.YAxis.Measurement.ScaleCoefficients[scale].Min;
                }
            }
            else
            {
                throw new KaluzaException("Pan do not support the plot");
            }
            return min;
        }

        /// <summary>
        /// Max counterpart of GetAxisSettingMinByScaleType, with the same exceptions and the same 0
        /// for Axis_XY on a scatter.
        /// </summary>
        protected double GetAxisSettingMaxByScaleType(PanAxisType type, Scale scaleType)
        {
            double max = 0;
            if (ViewSheetItem is HistogramPlotSheetItem)
            {
                HistogramPlotSheetItem histogram = ViewSheetItem as HistogramPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    max = histogram.Axis.Measurement.ScaleCoefficients[scaleType].Max;
                }
                else
                {
                    throw new KaluzaException("Pan Y do not be supported in the Histogram plot");
                }


            }
            else if (ViewSheetItem is ScatterPlotSheetItem)
            {
                ScatterPlotSheetItem scatter = ViewSheetItem as ScatterPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    max = scatter.XAxis.Measurement.ScaleCoefficients[scaleType].Max;
                }
                else if (type == PanAxisType.Axis_Y)
                {
                    max = scatter.YAxis.Measurement.ScaleCoefficients[scaleType].Max;
                }
            }
            else
            {
                throw new KaluzaException("Pan do not support the plot");
            }
            return max;
        }

        /// <summary>
        /// Visible maximum under the axis's current scale; throws like GetAxisSettingMin for Y on a
        /// histogram or for an unsupported item.
        /// </summary>
        protected double GetAxisSettingMax(PanAxisType type)
        {
            double max = 0;
            if (ViewSheetItem is HistogramPlotSheetItem)
            {
                HistogramPlotSheetItem histogram = ViewSheetItem as HistogramPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    Scale scale = histogram.Axis.Scale;
                    max = histogram.Axis.Measurement.ScaleCoefficients[scale].Max;
                }
                else
                {
                    throw new KaluzaException("Pan Y do not be supported in the Histogram plot");
                }


            }
            else if (ViewSheetItem is ScatterPlotSheetItem)
            {
                ScatterPlotSheetItem scatter = ViewSheetItem as ScatterPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    Scale scale = scatter.XAxis.Scale;
                    max = scatter.XAxis.Measurement.ScaleCoefficients[scale].Max;
                }
                else if (type == PanAxisType.Axis_Y)
                {
                    Scale scale = scatter.YAxis.Scale;
                    max = scatter.YAxis.Measurement.ScaleCoefficients[scale].Max;
                }
            }
            else
            {
                throw new KaluzaException("Pan do not support the plot");
            }
            return max;
        }


        /// <summary>
        /// Unknown comes back only when a scatter is asked for Axis_XY; CaculateAxisMinAndMax has
        /// no branch for it and leaves its outputs as passed in.
        /// </summary>
        protected Scale GetAxisScale(PanAxisType type)
        {
            Scale scale = Scale.Unknown;
            if (ViewSheetItem is HistogramPlotSheetItem)
            {
                HistogramPlotSheetItem histogram = ViewSheetItem as HistogramPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    scale = histogram.Axis.Scale;
                }
                else
                {
                    throw new KaluzaException("Pan Y do not be supported in the Histogram plot");
                }


            }
            else if (ViewSheetItem is ScatterPlotSheetItem)
            {
                ScatterPlotSheetItem scatter = ViewSheetItem as ScatterPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    scale = scatter.XAxis.Scale;
                }
                else if (type == PanAxisType.Axis_Y)
                {
                    scale = scatter.YAxis.Scale;
                }
            }
            else
            {
                throw new KaluzaException("Pan do not support the plot");
            }
            return scale;
        }

        /// <summary>
        /// Returns null for Axis_XY on a scatter; the shown callers pass only X or Y.
        /// </summary>
        protected Measurement GetAxisMeasurement(PanAxisType type)
        {
            Measurement measurement = null;
            if (ViewSheetItem is HistogramPlotSheetItem)
            {
                HistogramPlotSheetItem histogram = ViewSheetItem as HistogramPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    measurement = histogram.Axis.Measurement;
                }
                else
                {
                    throw new KaluzaException("Pan Y do not be supported in the Histogram plot");
                }


            }
            else if (ViewSheetItem is ScatterPlotSheetItem)
            {
                ScatterPlotSheetItem scatter = ViewSheetItem as ScatterPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    measurement = scatter.XAxis.Measurement;
                }
                else if (type == PanAxisType.Axis_Y)
                {
                    measurement = scatter.YAxis.Measurement;
                }
            }
            else
            {
                throw new KaluzaException("Pan do not support the plot");
            }
            return measurement;
        }

        /// <summary>
        /// Follows the same item and axis rules as GetAxisMeasurement, returning the axis object
        /// itself.
        /// </summary>
        protected IPlotAxis GetAxis(PanAxisType type)
        {
            IPlotAxis axis = null;
            if (ViewSheetItem is HistogramPlotSheetItem)
            {
                HistogramPlotSheetItem histogram = ViewSheetItem as HistogramPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    axis = histogram.Axis;
                }
                else
                {
                    throw new KaluzaException("Pan Y do not be supported in the Histogram plot");
                }


            }
            else if (ViewSheetItem is ScatterPlotSheetItem)
            {
                ScatterPlotSheetItem scatter = ViewSheetItem as ScatterPlotSheetItem;
                if (type == PanAxisType.Axis_X)
                {
                    axis = scatter.XAxis;
                }
                else if (type == PanAxisType.Axis_Y)
                {
                    axis = scatter.YAxis;
                }
            }
            else
            {
                throw new KaluzaException("Pan do not support the plot");
            }
            return axis;
        }

        /// <summary>
        /// The result is 0 or the stored linear minimum, whichever is lower. On a linear axis this
        /// is the coefficient viewMin comes from, so a range starting at 20 can pan down to 0,
        /// while one starting at -50 cannot go below -50.
        /// </summary>
        protected double GetPanScaleLinearLowerLimit(PanAxisType axisType)
        {
            double panScaleLowerLimit = 0;
            double linearTypeMin = GetLinearAxisSettingMin(axisType, Scale.Linear);
            panScaleLowerLimit = Math.Min(panScaleLowerLimit, linearTypeMin);
            return panScaleLowerLimit;
        }

        /// <summary>
        /// Log and logicle lower limits both come from the same settable properties.
        /// </summary>
        protected float GetPanScaleLogLowerLimit(PanAxisType axisType)
        {
            float panScaleLowerLimit = (axisType == PanAxisType.Axis_X) ? PanXScaleMin : PanYScaleMin;
            return panScaleLowerLimit;
        }



        protected float GetPanScaleLogicleLowerLimit(PanAxisType axisType)
        {
            float panScaleLowerLimit = (axisType == PanAxisType.Axis_X) ? PanXScaleMin : PanYScaleMin;
            return panScaleLowerLimit;
        }

        /// <summary>
        /// View must be set before any getter runs, since they all reach through it.
        /// </summary>
        protected PanManipulatorBase(PlotSheetItemView view)
        {
            View = view;
            m_InPanProcessing = false;
        }

        /// <summary>
        /// Outputs are written only for Linear, Log and Logicle. Each branch shifts both ends by
        /// span times ratio, then clamps. If the low end falls under the lower limit, it is pinned
        /// there and the high end is put one span above it, but not above the old max. The high end
        /// is handled the same way against the upper limit, with the low end kept no lower than the
        /// old min.
        /// </summary>
        protected void CaculateAxisMinAndMax(double viewMin, double viewMax, ref double newViewMin, ref double newViewMax, double ratio, Scale scale, PanAxisType axis)
        {
            if (scale == Scale.Linear)
            {
                double lowerLimit = GetPanScaleLinearLowerLimit(axis);
                double upperLimit = GetPanScaleLinearUpperLimit(axis);
                double delta = Math.Abs(viewMax - viewMin);
                // E.g. 0..100 with ratio -0.2 gives -20..80; with a lower limit of 0 this is
                // clamped back to 0..100, so the view stays put at the edge.
                newViewMin = viewMin + delta * ratio;
                newViewMax = viewMax + delta * ratio;
                if (newViewMin < lowerLimit)
                {
                    newViewMin = lowerLimit;
                    newViewMax = newViewMin + viewMax - viewMin;
                    if (newViewMax > viewMax)
                    {
                        newViewMax = viewMax;
                    }
                }
                else if (newViewMax > upperLimit)
                {
                    newViewMax = upperLimit;
                    // E.g. 0..100 with ratio 0.2 and an upper limit of 110 gives 20..120, clamped
                    // to 10..110.
                    newViewMin = newViewMax - (viewMax - viewMin);
                    if (newViewMin < viewMin)
                    {
                        newViewMin = viewMin;
                    }
                }
            }
            else if (scale == Scale.Log)
            {
                float lowerLimit = GetPanScaleLogLowerLimit(axis);
                float upperLimit = GetPanScaleLogUpperLimit(axis);
                // Shifts in signed log10 space, so a drag moves the same number of decades
                // wherever it starts: 10..10000 is 1..4 (span 3), and ratio -0.2 gives 0.4..3.4,
                // about 2.51..2512. Limits are compared in data units after converting back.
                double viewMinLog = LinearConvertToLog10(viewMin);
                double viewMaxLog = LinearConvertToLog10(viewMax);
                double delta = Math.Abs(viewMaxLog - viewMinLog);
                newViewMin = Log10ConvertToLinear(viewMinLog + delta * ratio);
                newViewMax = Log10ConvertToLinear(viewMaxLog + delta * ratio);
                if (newViewMin < lowerLimit)
                {
                    newViewMin = lowerLimit;
                    // The pinned end is taken back into log space so the new range keeps the old
                    // span in decades.
                    double newViewMaxLog = LinearConvertToLog10(newViewMin) + delta;
                    newViewMax = Log10ConvertToLinear(newViewMaxLog);
                    if (newViewMax > viewMax)
                    {
                        newViewMax = viewMax;
                    }
                }
                else if (newViewMax > upperLimit)
                {
                    newViewMax = upperLimit;
                    double newViewMinLog = LinearConvertToLog10(newViewMax) - delta;
                    newViewMin = Log10ConvertToLinear(newViewMinLog);
                    if (newViewMin < viewMin)
                    {
                        newViewMin = viewMin;
                    }
                }
            }
            else if (scale == Scale.Logicle)
            {
                float lowerLimit = GetPanScaleLogicleLowerLimit(axis);
                float upperLimit = GetPanScaleLogicleUpperLimit(axis);
                // Logicle axes use the same signed log10 arithmetic as log axes; only the limit
                // getters differ.
                double viewMinLog = LinearConvertToLog10(viewMin);
                double viewMaxLog = LinearConvertToLog10(viewMax);
                double delta = Math.Abs(viewMaxLog - viewMinLog);
                newViewMin = Log10ConvertToLinear(viewMinLog + delta * ratio);
                newViewMax = Log10ConvertToLinear(viewMaxLog + delta * ratio);
                if (newViewMin < lowerLimit)
                {
                    newViewMin = lowerLimit;
                    double newViewMaxLog = LinearConvertToLog10(newViewMin) + delta;
                    newViewMax = Log10ConvertToLinear(newViewMaxLog);
                    if (newViewMax > viewMax)
                    {
                        newViewMax = viewMax;
                    }
                }
                else if (newViewMax > upperLimit)
                {
                    newViewMax = upperLimit;
                    double newViewMinLog = LinearConvertToLog10(newViewMax) - delta;
                    newViewMin = Log10ConvertToLinear(newViewMinLog);
                    if (newViewMin < viewMin)
                    {
                        newViewMin = viewMin;
                    }
                }
            }
        }

        /// <summary>
        /// Signed log10 with a flat zone: values in [-1, 1] map to 0, -100 maps to -2 and 1000 to
        /// 3. At exactly -1 the first branch yields -0, which compares equal to 0.
        /// </summary>
        private static double LinearConvertToLog10(double dLinearData)
        {
            double dLogData = 0.0;

            if (dLinearData <= -1)
            {
                dLogData = -Math.Log10(-dLinearData);
            }
            else if (dLinearData >= -1 && dLinearData <= 1)
            {
                dLogData = 0;
            }
            else
            {
                dLogData = Math.Log10(dLinearData);
            }

            return dLogData;
        }

        /// <summary>
        /// Inverse of LinearConvertToLog10 outside the flat zone: -2 gives -100, 3 gives 1000, and
        /// 0 or -0 gives 0. A data value between -1 and 1 comes back as 0 after a round trip, e.g.
        /// 0.5 goes to 0 and back to 0.
        /// </summary>
        private static double Log10ConvertToLinear(double dLogData)
        {
            double dLinearData = 0.0;

            if (dLogData < 0)
            {
                dLinearData = -Math.Pow(10, Math.Abs(dLogData));
            }
            else if (dLogData == 0)
            {
                dLinearData = 0;
            }
            else
            {
                dLinearData = Math.Pow(10, dLogData);
            }

            return dLinearData;
        }

        /// <summary>
        /// Only a histogram is restricted here, to the X axis. Every other item passes, and the
        /// getters then throw for items that are neither histogram nor scatter.
        /// </summary>
        protected bool IsCanPan(PanAxisType axisType)
        {
            if (ViewSheetItem is HistogramPlotSheetItem)
            {
                if (axisType == PanAxisType.Axis_Y || axisType == PanAxisType.Axis_XY)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Empty hooks; the axis classes override them and call the base version first.
        /// </summary>
        virtual public void StartPanManipulator(Point p)
        {
        }

        virtual public void DoPanManipulator(Point p)
        {
        }

        virtual public void EndPanManipulator()
        {
        }
    }
}
