using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Base class for pages that contain gate data
    /// </summary>
    public class BaseGateDataRadialPage : BaseDataRadialPage
    {
        /// <summary>
        /// Reads the mode from the representative gate's protocol, so all selected gates are
        /// converted by the first gate's mode.
        /// </summary>
        protected Core.ScaleModeType CurrentScaleModeType
        {
            get
            {
                return this.RepresentativeGate.Protocol.CurrentMode;
            }
        }
        protected virtual Gate RepresentativeGate
        {
            get
            {
                // Requires at least one selected gate; with none, the indexer throws.
                return this.currentState.Gates[0];
            }
        }

        protected GateAxis AxisX
        {
            get
            {
                // Axes[0] is X and Axes[1] is Y, so a gate needs at least two axes for point
                // conversion.
                return this.RepresentativeGate.Axes[0];
            }
        }

        protected GateAxis AxisY
        {
            get
            {
                return this.RepresentativeGate.Axes[1];
            }
        }

        /// <summary>
        /// Convert a point in world units to the displayed units.
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        protected PointM WorldToDisplay(PointM pt)
        {
            return new PointM(this.WorldToDisplay(pt.X, this.AxisX), this.WorldToDisplay(pt.Y, this.AxisY));
        }

        /// <summary>
        /// Convert a point from display units to world units.
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        protected PointM DisplayToWorld(PointM pt)
        {
            return new PointM(this.DisplayToWorld(pt.X, this.AxisX), this.DisplayToWorld(pt.Y, this.AxisY));
        }

        /// <summary>
        /// Conversion from world scale to display scale for editing purposes.
        /// </summary>
        /// <param name="value">Raw value to be converted.</param>
        /// <param name="axis">Axis for conversion.</param>
        /// <returns>The display value.</returns>
        protected virtual double WorldToDisplay(double value, GateAxis axis)
        {
    double originalValue = value;
            if (null != axis.Measurement)
            {
                double? timeStep = default(double?);


                if (axis.Measurement.MeasurementType == SignalMeasurement.Time)
                {
                    // A time axis is converted as time only when a time step can be found for the
                    // current acquisition or analysis data set. Otherwise it falls through to the
                    // scale-mode branches.
                    timeStep = axis.Measurement.GetOrCalculateTimeStepForDataSet(ApplicationState.CurrentState.IsAcquisition);
                }

                // We don't want to convert the value when this is a time scale.
                if ((axis.Measurement.MeasurementType == SignalMeasurement.Time) && timeStep.HasValue)
                {
                    return axis.Measurement.WorldToTime(value, ApplicationState.CurrentState.IsAcquisition);
                }

                // If report scale is Legacy scale
                if (this.CurrentScaleModeType == Core.ScaleModeType.Legacy)
                {
                    // If the axis is a log scale, use legacy logarithmic scale
                    if (axis.Scale == Scale.Logarithmic)
                    {
                        // Assumes the log coefficients exist and are LogarithmicScaleCoefficients.
                        // If they are not, the as-cast gives null and Decades throws.
                        var logScaleCoeff = axis.Measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                        return axis.Measurement.WorldToLegacyForLog(value, logScaleCoeff.Decades);
                    }

                    // If the axis is a linear scale, use legacy linear scale
                    return axis.Measurement.WorldToLegacy(value);
                }
                // Else report scale is Kaluza scale
                else if (this.CurrentScaleModeType == Core.ScaleModeType.Astrios)
                {
                    // If the axis is a linear scale, use legacy linear scale
                    if (axis.Scale == Scale.Linear)
                    {
                        return axis.Measurement.WorldToLegacy(value);
                    }

                    // If the axis is a log scale, use kaluza Logicle scale
                   
                    return axis.Measurement.WorldToAstrios(value);
                }
            }


            // Reached only when there is no measurement or the mode is neither Legacy nor Astrios.
            // The unconverted value is returned as is, e.g. 12.3456 stays 12.3456.
            // DisplayToWorld returns without rounding in the same cases.
            value = originalValue;
            return value;
        }

        /// <summary>
        /// Conversion from source or display scale to world scale.
        /// </summary>
        /// <param name="value">Raw value to be converted.</param>
        /// <param name="axis">Axis for conversion.</param>
        /// <returns>The world value.</returns>
        protected double DisplayToWorld(double value, GateAxis axis)
        {
            // Each branch must mirror WorldToDisplay so values edited in display units go back to
            // the same world value.
            if (null != axis.Measurement)
            {
                double? timeStep = default(double?);

                if (axis.Measurement.MeasurementType == SignalMeasurement.Time)
                {
                    timeStep = axis.Measurement.GetOrCalculateTimeStepForDataSet(ApplicationState.CurrentState.IsAcquisition);
                }

                // We don't want to convert the value when this is a time scale.
                if ((axis.Measurement.MeasurementType == SignalMeasurement.Time) && timeStep.HasValue)
                {
                    return axis.Measurement.TimeToWorld(value, ApplicationState.CurrentState.IsAcquisition);
                }

                // If report scale is Legacy scale
                if (this.CurrentScaleModeType == Core.ScaleModeType.Legacy)
                {
                    // If the axis is a log scale, use the legacy logarithmic scale.
                    if (axis.Scale == Scale.Logarithmic)
                    {
                        var logScaleCoeff = axis.Measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                        return axis.Measurement.LegacyToWorldForLog(value, logScaleCoeff.Decades);
                    }

                    // If the axis is a linear scale, use the legacy linear scale.
                    return axis.Measurement.LegacyToWorld(value);
                }
                // Else report scale is Kaluza scale
                else if (this.CurrentScaleModeType == Core.ScaleModeType.Astrios)
                {
                    // If the axis is a linear scale, use the legacy linear scale.
                    if (axis.Scale == Scale.Linear)
                    {
                        return axis.Measurement.LegacyToWorld(value);
                    }

                    // If the axis is a log scale, use Kaluza Logicle scale.
                    return axis.Measurement.AstriosToWorld(value);
                }
            }

            return value;
        }
    }
}
