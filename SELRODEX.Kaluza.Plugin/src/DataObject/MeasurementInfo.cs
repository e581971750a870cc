/*
 * Describes measurements and the scale settings of a plot axis. AxisMeasurement maps each axis
 * scale to a coefficient object. Base coefficients default to Min 0, Max 1024 and DisplayRange
 * 1024. The logarithmic subclass derives Min from Max and its decade count and caps decades at 7.
 * The linear subclass adds an offset, and the logicle subclass adds a decade count and a width.
 */
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plugin.DataObject
{
    public class MeasurementInfo
    {
        public string MeasurementName { get; set; }
        public string MeasurementDescription { get; set; }
        public MeasurementType Type { get; set; }
    }

    public class AxisMeasurement
    {
        public string MeasurementName { get; set; }
        public string MeasurementDescription { get; set; }
        public MeasurementType Type { get; set; }
        public double Range { get; set; }

        public IDictionary<AxisScale, AxisScaleCoefficients> AxisScaleCoefficientsMap { get; set; }
    }

    public class AxisScaleCoefficients
    {
        private double _Min;
        private double _Max = 1024.0;

        private double _DisplayRange = 1024;
        public double DisplayRange
        {
            get { return _DisplayRange; }
            set { _DisplayRange = value; }
        }
        public double Min
        {
            get { return _Min; }
            set { _Min = value; }
        }

        public double Max
        {
            get { return _Max; }
            set { _Max = value; }
        }
    }

    public sealed class AxisLinearScaleCoefficients : AxisScaleCoefficients
    {
        public AxisLinearScaleCoefficients():base(){}
        
        private double _Offset;
        public double Offset
        {
            get { return _Offset; }
            set { _Offset = value; }
        }
    }

    public sealed class AxisLogarithmicScaleCoefficients : AxisScaleCoefficients
    {
        /// <summary>
        /// The decade count is capped at 7, and new instances start with 4.
        /// </summary>
        private const double _MaximumLogDecades = 7.0;
        private const double _DefaultLogDecade = 4.0;

        private double _Decades = _DefaultLogDecade;
        public double Decades
        {
            get { return _Decades; }
            set
            {
                // Capping also recomputes Min: Decades = 9 with Max 1024 gives Decades 7 and Min
                // 1024 / 10^7 = 0.0001024. A value of 7 or less only stores the count and leaves
                // Min unchanged.
                if (value > _MaximumLogDecades)
                {
                    _Decades = _MaximumLogDecades; Min = Max / Math.Pow(10, _Decades);
                }
                else
                    _Decades = value;
            }
        }
        public AxisLogarithmicScaleCoefficients()
            : base()
        {
            // With the default Max of 1024 and 4 decades, Min is 1024 / 10^4 = 0.1024.
            Min = Max / Math.Pow(10, Decades);
        }

        public AxisLogarithmicScaleCoefficients(double decades)
            :this()
        {
            // Min is recomputed after the setter so it also matches uncapped counts; for example,
            // 3 decades gives Min 1.024.
            Decades = decades;
            Min = Max / Math.Pow(10, Decades);
        }
    }

    public sealed class AxisLogicleScaleCoefficients : AxisScaleCoefficients
    {
        private const double _DefaultLogicleDecade = 4.5;
        private const double _DefaultLogicleWidth = 0.1;
        /// <summary>
        /// The defaults are 4.5 decades and width 0.1. Unlike the logarithmic scale, neither value
        /// is capped, and neither changes Min.
        /// </summary>
        private double _Decades = _DefaultLogicleDecade;
        public double Decades
        {
            get { return _Decades; }
            set { _Decades = value; }
        }
        private double _Width = _DefaultLogicleWidth;
        public double Width
        {
            get { return _Width; }
            set { _Width = value; }
        }


        public AxisLogicleScaleCoefficients()
            : base()
        {

        }
    }
}
