using System;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The values of one parameter for the events from a start index up to, not including, an
    /// end index.
    /// </summary>
    public class ParameterData
    {
        private readonly uint _StartIndex;
        private readonly uint _EndIndex;
        private readonly double[] _Values;

        /// <summary>
        /// The same value for every event of the range.
        /// </summary>
        public ParameterData(uint startIndex, uint endIndex, double value)
            : this(startIndex, endIndex, new double[endIndex - startIndex])
        {
            for (int i = 0; i < _Values.Length; i++)
            {
                _Values[i] = value;
            }
        }

        internal ParameterData(uint startIndex, uint endIndex, double[] values)
        {
            _StartIndex = startIndex;
            _EndIndex = endIndex;
            _Values = values;
        }

        public uint GetStartIndex()
        {
            return _StartIndex;
        }

        public uint GetEndIndex()
        {
            return _EndIndex;
        }

        internal double[] Values
        {
            get { return _Values; }
        }
    }
}
