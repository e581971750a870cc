using System;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// What the engine keeps for one axis of a plot, gate or statistics: the parameter it reads
    /// and the transformation of that parameter to logical units (0 to LogicalRange), plus the
    /// angle (radians) and radius of a radar axis.
    /// </summary>
    internal sealed class ComputeEngineAxisState
    {
        internal int Parameter = ComputeEngineConstants.NoParameter;
        internal ComputeEngineTransformationType Transformation = ComputeEngineTransformationType.Linear;
        internal float[] Coefficients = { 1, 0 };
        internal float Angle;
        internal float Radius = (float)ComputeEngineConstants.DefaultAxisRadius;

        /// <summary>
        /// The event's value of the parameter in logical units; NaN with no parameter.
        /// </summary>
        internal double ToLogical(float[] values)
        {
            if (Parameter < 0 || Parameter >= values.Length)
            {
                return double.NaN;
            }

            double value = values[Parameter];
            var c = Coefficients;
            switch (Transformation)
            {
                case ComputeEngineTransformationType.Log:
                    return c[0] * value > 0 ? c[1] * Math.Log10(c[0] * value) : double.NegativeInfinity;
                case ComputeEngineTransformationType.Logicle:
                    return ComputeEngineConstants.LogicalRange * KaluzaMath.Logicle(value, c[2], c[0], c[1], c[3], c[4]);
                default:
                    return c[0] * value + c[1];
            }
        }

        /// <summary>
        /// The parameter value at a logical position, the inverse of ToLogical.
        /// </summary>
        internal double ToValue(double logical)
        {
            var c = Coefficients;
            switch (Transformation)
            {
                case ComputeEngineTransformationType.Log:
                    return Math.Pow(10, logical / c[1]) / c[0];
                case ComputeEngineTransformationType.Logicle:
                    return KaluzaMath.InverseLogicle(logical / ComputeEngineConstants.LogicalRange, c[2], c[0], c[1], c[3], c[4]);
                default:
                    return (logical - c[1]) / c[0];
            }
        }
    }
}
