/*
 * Forwards color and threshold changes for one density-plot band. The band is identified by its
 * position in the owning algorithm's band list, and that position is looked up at call time. Both
 * setters reject non-density plots, and a band no longer in the list throws KeyNotFoundException.
 */
using System;
using System.Runtime.ExceptionServices;

namespace SELRODEX.Kaluza.Compute
{
    internal partial class ComputeEngineColorBand : ComputeEngineItem, IComputeEngineColorBand
    {
        private ComputeEngineColorAlgorithm _Algorithm;

        private Action<Object[]> _SetColorBandColorAction;
        private Action<Object[]> _SetColorBandThresholdAction;

        public virtual void SetColor(Int32 value)
        {
            CheckNotDisposed();
            if (_Algorithm.Plot.PlotType != ComputeEnginePlotType.DensityPlot)
            {
                throw new InvalidOperationException();
            }
            ComputeEngineTask.ExecuteAsync(
                ComputeEngineConstants.NormalTaskPriority,
                _SetColorBandColorAction,
                _Algorithm.IndexOf(this),
                value);
        }

        public virtual void SetThreshold(Double value)
        {
            CheckNotDisposed();
            if (_Algorithm.Plot.PlotType != ComputeEnginePlotType.DensityPlot)
            {
                throw new InvalidOperationException();
            }
            // The threshold is narrowed to Single before it is queued, so precision beyond float
            // is lost; for example, 0.1 becomes about 0.100000001.
            ComputeEngineTask.ExecuteAsync(
                ComputeEngineConstants.NormalTaskPriority,
                _SetColorBandThresholdAction,
                _Algorithm.IndexOf(this),
                (Single)value);
        }
    }
}
