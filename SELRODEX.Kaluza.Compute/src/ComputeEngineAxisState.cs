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
        private float[] _TableCoefficients;
        private double[] _Table;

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
                    return LogicleFromTable(value);
                default:
                    return c[0] * value + c[1];
            }
        }

        /// <summary>
        /// The logicle position of a value, interpolated in a table of the values at each whole
        /// logical unit, which is built once for each set of coefficients; values beyond the
        /// table carry on its first or last step.
        /// </summary>
        private double LogicleFromTable(double value)
        {
            if (_TableCoefficients != Coefficients)
            {
                _Table = new double[ComputeEngineConstants.LogicalRange + 1];
                for (int i = 0; i < _Table.Length; i++)
                {
                    _Table[i] = ToValue(i);
                }

                _TableCoefficients = Coefficients;
            }

            int index = Array.BinarySearch(_Table, value);
            if (index < 0)
            {
                index = Math.Min(Math.Max(~index, 1), _Table.Length - 1);
            }

            index = Math.Max(index, 1);
            return index - 1 + (value - _Table[index - 1]) / (_Table[index] - _Table[index - 1]);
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
