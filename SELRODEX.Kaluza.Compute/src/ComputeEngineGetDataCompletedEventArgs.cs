using System;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The result of GetDataAsync: a plot's bins or pixels, or a statistics object's values.
    /// </summary>
    public class ComputeEngineGetDataCompletedEventArgs : EventArgs
    {
        private readonly int[] _Data;
        private readonly int[] _DataHeight;
        private readonly int[][] _RawGateData;
        private readonly IComputeEngineContourEdge[] _Edges;
        private readonly int _Size;
        private readonly IComputeEngineStatisticsValues _Values;

        internal ComputeEngineGetDataCompletedEventArgs(int[] data, int[] dataHeight, int[][] rawGateData, IComputeEngineContourEdge[] edges, int size)
        {
            _Data = data;
            _DataHeight = dataHeight;
            _RawGateData = rawGateData;
            _Edges = edges;
            _Size = size;
        }

        internal ComputeEngineGetDataCompletedEventArgs(IComputeEngineStatisticsValues values)
        {
            _Values = values;
        }

        /// <summary>
        /// Histogram bins, tree counts, or the BGRA pixels of a size by size image, top row first.
        /// </summary>
        public int[] GetData()
        {
            return _Data;
        }

        /// <summary>
        /// The event count of each pixel of a two-parameter plot, in the order of GetData.
        /// </summary>
        public int[] GetDataHeight()
        {
            return _DataHeight;
        }

        /// <summary>
        /// For each coloured gate of a histogram: the gate id, its colour, then its bins.
        /// </summary>
        public int[][] GetRawGateData()
        {
            return _RawGateData;
        }

        public IComputeEngineContourEdge[] GetEdges()
        {
            return _Edges;
        }

        public int Size
        {
            get { return _Size; }
        }

        public IComputeEngineStatisticsValues Values
        {
            get { return _Values; }
        }
    }
}
