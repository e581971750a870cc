/*
 * Holds the managed band objects of a color algorithm and keeps their number in step with the
 * count sent to the engine. Setting Size checks the range and the plot type, queues the new count,
 * then trims or extends the local list to match. The indexer and IndexOf read that same list.
 * Disposal empties the list and disposes each band in it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace SELRODEX.Kaluza.Compute
{
    internal partial class ComputeEngineColorBandContainer : ComputeEngineItem, IComputeEngineList<IComputeEngineColorBand>
    {
        private ComputeEngineColorAlgorithm _Algorithm;
        private List<ComputeEngineColorBand> _ColorBands;

        private Action<Object[]> _SetColorBandCountAction;

        public virtual IComputeEngineColorBand this[Int32 index]
        {
            get
            {
                CheckNotDisposed();
                return _ColorBands[index];
            }
        }

        public virtual Int32 Size
        {
            get
            {
                CheckNotDisposed();
                return _ColorBands.Count;
            }
            set
            {
                CheckNotDisposed();
                // Counts from 0 to 20 inclusive are accepted; 21 or -1 throws before anything is
                // queued.
                if (value < 0 || value > 20)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                if (_Algorithm.Plot.PlotType != ComputeEnginePlotType.DensityPlot)
                {
                    throw new InvalidOperationException();
                }
                ComputeEngineTask.ExecuteAsync(
                    ComputeEngineConstants.NormalTaskPriority,
                    _SetColorBandCountAction,
                    value);
                // The local list is resized after the new count is queued. Going from 5 to 3
                // disposes and removes the bands at 4 and then 3, taken from the end. Going from 3
                // to 5 appends two new bands. Either way, surviving bands keep their indexes.
                var count = _ColorBands.Count;
                while (count > value)
                {
                    var dispose = _ColorBands[--count] as IDisposable;
                    if (dispose != null)
                    {
                        dispose.Dispose();
                    }
                    _ColorBands.RemoveAt(count);
                }
                while (count < value)
                {
                    _ColorBands.Add(
                        new ComputeEngineColorBand(_Algorithm));
                    ++count;
                }
            }
        }

        /// <summary>
        /// List.IndexOf finds the band through its Equals. A miss, reported as -1, becomes
        /// KeyNotFoundException instead of an invalid index.
        /// </summary>
        internal Int32 IndexOf(ComputeEngineColorBand colorBand)
        {
            CheckNotDisposed();
            var index = _ColorBands.IndexOf(colorBand);
            if (index < 0)
            {
                throw new KeyNotFoundException();
            }
            return index;
        }


        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    if (!IsDisposed && _ColorBands.Count > 0)
                    {
                        // The snapshot lets the list be cleared before any band is disposed, so
                        // the loop walks a list that nothing else changes.
                        var disposables =
                            new List<ComputeEngineColorBand>(
                                new List<ComputeEngineColorBand>(_ColorBands));
                        _ColorBands.Clear();
                        foreach (var dispose in disposables)
                        {
                            if (dispose != null)
                            {
                                dispose.Dispose();
                            }
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }
    }
}
