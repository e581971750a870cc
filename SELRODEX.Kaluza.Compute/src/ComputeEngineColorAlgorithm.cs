/*
 * Checks color settings for the owning plot on the caller's thread, then hands each accepted value
 * to a stored delegate through ComputeEngineTask.ExecuteAsync at normal priority. Which settings
 * are accepted depends on the plot's type. Density plots take the density algorithm and the
 * background, while scatter and radar plots take the other algorithm values. The algorithm owns
 * the color band container and disposes it along with itself, and bands find their own position
 * through IndexOf.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace SELRODEX.Kaluza.Compute
{
    internal partial class ComputeEngineColorAlgorithm : ComputeEngineItem, IComputeEngineColorAlgorithm
    {
        private ComputeEnginePlot _Plot;
        private ComputeEngineColorBandContainer _ColorBands;

        /// <summary>
        /// Each delegate takes an Object array that carries the arguments passed after it to
        /// ExecuteAsync, so the order of those arguments is the contract with the handler.
        /// </summary>
        private Action<Object[]> _SetColorAlgorithmTypeAction;
        private Action<Object[]> _SetAutoModeAction;
        private Action<Object[]> _SetContourModeAction;
        private Action<Object[]> _SetBackgroundTypeAction;
        private Action<Object[]> _SetColorEventAction;

        public virtual ComputeEnginePlot Plot
        {
            get
            {
                CheckNotDisposed();
                return _Plot;
            }
        }


        public virtual void SetAlgorithm(ComputeEngineColorAlgorithmType value)
        {
            CheckNotDisposed();
            // This check relies on the enum order and accepts only values from Smooth to Density
            // inclusive; anything outside that range fails before the plot type is considered.
            if (value < ComputeEngineColorAlgorithmType.Smooth ||
                value > ComputeEngineColorAlgorithmType.Density)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            // Density is allowed only on density plots, and every other value only on scatter or
            // radar plots. For example, Density on a scatter plot throws, and Smooth on a density
            // plot throws as well. Histograms and tree plots accept no value at all.
            if (value == ComputeEngineColorAlgorithmType.Density)
            {
                if (_Plot.PlotType != ComputeEnginePlotType.DensityPlot)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
            }
            else if (_Plot.PlotType != ComputeEnginePlotType.ScatterPlot &&
                     _Plot.PlotType != ComputeEnginePlotType.RadarPlot)
            {
                throw new ArgumentOutOfRangeException("value");
            }
            ComputeEngineTask.ExecuteAsync(
                ComputeEngineConstants.NormalTaskPriority,
                _SetColorAlgorithmTypeAction,
                value);
        }

        public virtual IComputeEngineList<IComputeEngineColorBand> ColorBands
        {
            get
            {
                CheckNotDisposed();
                return _ColorBands;
            }
        }

        public virtual void SetAutoMode(Boolean value)
        {
            CheckNotDisposed();
            ComputeEngineTask.ExecuteAsync(
                ComputeEngineConstants.NormalTaskPriority,
                _SetAutoModeAction,
                value);
        }

        public virtual void SetContourMode(Boolean value)
        {
            CheckNotDisposed();
            ComputeEngineTask.ExecuteAsync(
                ComputeEngineConstants.NormalTaskPriority,
                _SetContourModeAction,
                value);
        }

        public virtual void SetBackground(ComputeEngineContourBackground value)
        {
            CheckNotDisposed();
            // The value itself is not checked. A non-density plot fails with
            // InvalidOperationException, not ArgumentOutOfRangeException.
            if (_Plot.PlotType != ComputeEnginePlotType.DensityPlot)
            {
                throw new InvalidOperationException();
            }
            ComputeEngineTask.ExecuteAsync(
                ComputeEngineConstants.NormalTaskPriority,
                _SetBackgroundTypeAction,
                value);
        }

        public virtual void SetColorEvent(Boolean bColorEvent, Int32 iListCnt, IList<Int32> enableGateList)
        {
            CheckNotDisposed();
            // Scatter plots and histograms forward the request. Every other plot type returns
            // quietly, with no exception, unlike the other setters here. The count is passed as
            // given and is not compared with the length of the list.
            if (_Plot.PlotType == ComputeEnginePlotType.ScatterPlot ||
                _Plot.PlotType == ComputeEnginePlotType.Histogram)
            {
                ComputeEngineTask.ExecuteAsync(
                    ComputeEngineConstants.NormalTaskPriority,
                    _SetColorEventAction,
                    bColorEvent,
                    iListCnt,
                    ComputeEngineUtilities.ToInt(enableGateList));
            }
        }

        /// <summary>
        /// The lookup goes to the container, which throws KeyNotFoundException for a band it no
        /// longer holds, so a band removed by shrinking the count cannot push settings.
        /// </summary>
        internal Int32 IndexOf(ComputeEngineColorBand colorBand)
        {
            return _ColorBands.IndexOf(colorBand);
        }


        /// <summary>
        /// On explicit disposal the bands are disposed, skipped once IsDisposed is true, and base
        /// disposal still runs in finally if a band throws. The finalizer path only calls the base.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    if (!IsDisposed)
                    {
                        var disposable = _ColorBands as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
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
