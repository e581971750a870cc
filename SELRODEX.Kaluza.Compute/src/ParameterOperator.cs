using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// What a customized parameter's formula reads: the other parameters of a data set over one
    /// event range, and element-wise arithmetic on them.
    /// </summary>
    public class ParameterOperator
    {
        private readonly IComputeEngineDataSet _DataSet;
        private readonly uint _StartIndex;
        private readonly uint _EndIndex;

        public ParameterOperator(IComputeEngineDataSet dataSet, uint startIndex, uint endIndex)
        {
            _DataSet = dataSet;
            _StartIndex = startIndex;
            _EndIndex = endIndex;
        }

        public ParameterData GetParameterData(string paramName)
        {
            return _DataSet.GetParameterData(paramName, _StartIndex, _EndIndex);
        }

        public static ParameterData Add(ParameterData left, ParameterData right)
        {
            return Combine(left, right, (a, b) => a + b);
        }

        public static ParameterData Substract(ParameterData left, ParameterData right)
        {
            return Combine(left, right, (a, b) => a - b);
        }

        public static ParameterData Multiply(ParameterData left, ParameterData right)
        {
            return Combine(left, right, (a, b) => a * b);
        }

        /// <summary>
        /// Each quotient by the rule of the formulas' scalar division.
        /// </summary>
        public static ParameterData Divide(ParameterData left, ParameterData right)
        {
            return Combine(left, right, Divide);
        }

        /// <summary>
        /// The formulas' scalar division: capped at 2^32, which a zero divisor gives too.
        /// </summary>
        public static double Divide(double left, double right)
        {
            return DoubleUtilities.IsZero(right) ? 4294967296.0 : Math.Min(left / right, 4294967296.0);
        }

        public static ParameterData Min(ParameterData left, ParameterData right)
        {
            return Combine(left, right, Math.Min);
        }

        public static ParameterData Max(ParameterData left, ParameterData right)
        {
            return Combine(left, right, Math.Max);
        }

        private static ParameterData Combine(ParameterData left, ParameterData right, Func<double, double, double> operation)
        {
            var values = new double[left.Values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = operation(left.Values[i], right.Values[i]);
            }

            return new ParameterData(left.GetStartIndex(), left.GetEndIndex(), values);
        }
    }
}
