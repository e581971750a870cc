/*
 * Wraps one native plot belonging to a protocol. The constructor binds the delegates, checks the
 * size, builds the color algorithm and the fixed axes the plot type needs, and creates the native
 * plot synchronously. Public setters check their input on the caller's thread against the plot
 * type and the protocol's gates, then pass it to ExecuteAsync. Only radar plots add axes later or
 * change center, offset and scale; other types accept only the defaults. Data requests go at
 * pipeline priority, and the completion delegate points at the inherited OnGetDataCompleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;

namespace SELRODEX.Kaluza.Compute
{
    internal unsafe partial class ComputeEnginePlot : ComputeEngineProtocolDataItem, IComputeEnginePlot
    {
        /// <summary>
        /// The constructor sets this to null, and no member shown here reads it.
        /// </summary>
        private ComputeEngine.ICEPlot* _Core;
        private readonly ComputeEnginePlotType _PlotType;
        private readonly ComputeEngineColorAlgorithm _ColorAlgorithm;

        /// <summary>
        /// Each delegate is bound once in the constructor, so every call reuses the same instance
        /// instead of converting a method group again.
        /// </summary>
        private Action<Object[]> _SetBaseGateAction;
        private Action<Object[]> _CreateAxisAction;
        private Action<Object[]> _SetCenterAction;
        private Action<Object[]> _SetOffsetAction;
        private Action<Object[]> _SetScaleAction;
        private Action<Object[]> _SetPlotSizeAction;
        private Action<Object[]> _GetDataAction;
        private Action<Object[]> _SetTreeGatesAction;
        private Action<Object[]> _GetDataCompletedAction;
        private Action<Object[]> _SetCustomizedUngateEventColorAction;
        private Action<Object[]> _SetEventDisplayInfoAction;

        internal ComputeEnginePlot(
            ComputeEngineProtocol protocol, Int32 id, ComputeEnginePlotType plotType, Int32 size)
            : base(protocol, id)
        {
            _Core = null;

            _PlotType = plotType;

            _SetBaseGateAction = SetBaseGateCore;
            _CreateAxisAction = CreateAxisCore;
            _SetCenterAction = SetCenterCore;
            _SetOffsetAction = SetOffsetCore;
            _SetScaleAction = SetScaleCore;
            _SetPlotSizeAction = SetPlotSizeCore;
            _GetDataAction = GetDataCore;
            _SetTreeGatesAction = SetTreeGatesCore;
            _GetDataCompletedAction = OnGetDataCompleted;
            _SetCustomizedUngateEventColorAction = SetCustomizedUngatedEventColorCore;
            _SetEventDisplayInfoAction = SetEventDisplayInfoCore;

            //CheckConstructorArguments
            var constructed = false;
            // constructed stays false if anything below throws, so the finally block disposes the
            // base and the exception still reaches the caller.
            var unsupported = false;
            try
            {
                // Only scatter, density and radar plots check the caller's size. For example, 300
                // on a scatter plot throws. Histograms and tree plots ignore the argument and are
                // forced to 1024 and 1 below.
                switch (plotType)
                {
                    case ComputeEnginePlotType.ScatterPlot:
                    case ComputeEnginePlotType.DensityPlot:
                    case ComputeEnginePlotType.RadarPlot:
                        {
                            if (!IsValidPlotSize(plotType, size))
                            {
                                throw new ArgumentOutOfRangeException("size");
                            }
                        }
                        break;
                }
                // Scatter and density plots get a color algorithm and axes 0 and 1. A histogram
                // gets a color algorithm and axis 0. A tree plot gets axes 0 and 1 but no color
                // algorithm. A radar plot gets a color algorithm and no axes; CreateAxis adds them
                // later.
                switch (plotType)
                {
                    case ComputeEnginePlotType.ScatterPlot:
                        {
                            _ColorAlgorithm = new ComputeEngineColorAlgorithm(this);
                            _Axes.Add(0, new ComputeEnginePlotAxis(this));
                            _Axes.Add(1, new ComputeEnginePlotAxis(this));
                        }
                        break;
                    case ComputeEnginePlotType.DensityPlot:
                        {
                            _ColorAlgorithm = new ComputeEngineColorAlgorithm(this);
                            _Axes.Add(0, new ComputeEnginePlotAxis(this));
                            _Axes.Add(1, new ComputeEnginePlotAxis(this));
                        }
                        break;
                    case ComputeEnginePlotType.Histogram:
                        {
                            size = 1024;
                            _ColorAlgorithm = new ComputeEngineColorAlgorithm(this);
                            _Axes.Add(0, new ComputeEnginePlotAxis(this));
                        }
                        break;
                    case ComputeEnginePlotType.TreePlot:
                        {
                            size = 1;
                            _Axes.Add(0, new ComputeEnginePlotAxis(this));
                            _Axes.Add(1, new ComputeEnginePlotAxis(this));
                        }
                        break;
                    case ComputeEnginePlotType.RadarPlot:
                        {
                            _ColorAlgorithm = new ComputeEngineColorAlgorithm(this);
                        }
                        break;
                    default:
                        {
                            unsupported = true;
                        }
                        break;
                }
                if (!unsupported)
                {
                    // Runs synchronously, unlike the setters, so the native plot exists before the
                    // constructor returns. An unsupported type skips this call.
                    ComputeEngineTask.Execute(
                        ComputeEngineConstants.NormalTaskPriority,
                        CreatePlotCore,
                        size);
                }
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    base.Dispose(true);
                }
            }
            // An unsupported type has already set constructed to true, so the finally block above
            // did not dispose. The base is disposed here while NotSupportedException propagates.
            if (unsupported)
            {
                try
                {
                    throw new NotSupportedException();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
        }

        public override void SetBaseGate(Int32 value)
        {
            CheckNotDisposed();
            // Ungated is accepted as a special id. Any other value must be a gate of the owning
            // protocol, otherwise ArgumentException is thrown before anything is queued.
            if (value != ComputeEngineConstants.Ungated &&
                !_Protocol.Gates.Contains(value))
            {
                throw new ArgumentException(
                    "The base gate must be a valid gate id!",
                    "value");
            }
            ComputeEngineTask.ExecuteAsync(
                ComputeEngineConstants.NormalTaskPriority,
                _SetBaseGateAction,
                value);
        }

        public override IComputeEngineAxis CreateAxis(Int32 index)
        {
            CheckNotDisposed();
            // Only radar plots grow axes. The index may equal Axes.Count to append: with 3 axes,
            // indexes 0 to 3 are valid and 4 throws. The index check comes first, so a bad index
            // is reported even when the plot is full.
            if (_PlotType != ComputeEnginePlotType.RadarPlot)
            {
                throw new InvalidOperationException();
            }
            if (index < 0 || index > Axes.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (Axes.Count >= ComputeEngineConstants.MaxAxisCount)
            {
                throw new ComputeEngineException(DeviceError.RadarPlotAxesLimitReached);
            }
            // Runs synchronously, so the native axis exists before the managed axis is inserted at
            // the same index. If the native call throws, no managed axis is added.
            ComputeEngineTask.Execute(
                ComputeEngineConstants.NormalTaskPriority,
                _CreateAxisAction,
                index);
            var axis = new ComputeEnginePlotAxis(this);
            _Axes.Add(index, axis);
            return axis;
        }

        /// <summary>
        /// Radar plots send the center as two floats. Other types throw unless the value equals the
        /// default, so setting the default does nothing for them. SetOffset and SetScale follow the
        /// same rule.
        /// </summary>
        public override void SetCenter(Point value)
        {
            CheckNotDisposed();
            if (_PlotType == ComputeEnginePlotType.RadarPlot)
            {
                ComputeEngineTask.ExecuteAsync(
                    ComputeEngineConstants.NormalTaskPriority,
                    _SetCenterAction,
                    (Single)value.X,
                    (Single)value.Y);
            }
            else if (value != ComputeEngineConstants.DefaultAxisCenter)
            {
                throw new InvalidOperationException();
            }
        }

        public override void SetOffset(Vector value)
        {
            CheckNotDisposed();
            if (_PlotType == ComputeEnginePlotType.RadarPlot)
            {
                ComputeEngineTask.ExecuteAsync(
                    ComputeEngineConstants.NormalTaskPriority,
                    _SetOffsetAction,
                    (Single)value.X,
                    (Single)value.Y);
            }
            else if (value != ComputeEngineConstants.DefaultAxisOffset)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// The comparison with DefaultAxisScale is exact Double equality, so a computed value that
        /// differs only by rounding throws on non-radar plots.
        /// </summary>
        public override void SetScale(Double value)
        {
            CheckNotDisposed();
            if (_PlotType == ComputeEnginePlotType.RadarPlot)
            {
                ComputeEngineTask.ExecuteAsync(
                    ComputeEngineConstants.NormalTaskPriority,
                    _SetScaleAction,
                    (Single)value);
            }
            else if (value != ComputeEngineConstants.DefaultAxisScale)
            {
                throw new InvalidOperationException();
            }
        }

        #region ScatterPlot Member
        /// <summary>
        /// Scatter plots only. Any other type throws rather than ignoring the call.
        /// </summary>
        public virtual void SetCustomizedUngatedEventColor(UInt32 value)
        {
            CheckNotDisposed();
            if (_PlotType == ComputeEnginePlotType.ScatterPlot)
            {
                ComputeEngineTask.ExecuteAsync(
                    ComputeEngineConstants.NormalTaskPriority,
                    _SetCustomizedUngateEventColorAction,
                    value);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }
        #endregion ScatterPlot Member

        #region Histogram Member

        public virtual void SetEventDisplayInfo(
            Int32 type, Int32 count, Double percentage)
        {
            CheckNotDisposed();

            // Unlike the neighboring setters, this makes no plot-type check; any plot type
            // forwards the three values.
            ComputeEngineTask.ExecuteAsync(
                ComputeEngineConstants.NormalTaskPriority,
                _SetEventDisplayInfoAction,
                type,
                count,
                percentage);
        }

        #endregion Histogram Member

        public virtual ComputeEnginePlotType PlotType
        {
            get
            {
                CheckNotDisposed();
                return _PlotType;
            }
        }

        /// <summary>
        /// Tree plots have no color algorithm, so this returns null for them.
        /// </summary>
        public virtual IComputeEngineColorAlgorithm ColorAlgorithm
        {
            get
            {
                CheckNotDisposed();
                return _ColorAlgorithm;
            }
        }

        public virtual void SetSize(Int32 value)
        {
            CheckNotDisposed();
            // Histograms and tree plots have fixed sizes and throw NotSupportedException. Other
            // types must pass IsValidPlotSize, as in the constructor.
            switch (_PlotType)
            {
                case ComputeEnginePlotType.Histogram:
                case ComputeEnginePlotType.TreePlot:
                    {
                        throw new NotSupportedException();
                    }
                default:
                    {
                        if (!IsValidPlotSize(_PlotType, value))
                        {
                            throw new ArgumentOutOfRangeException("value");
                        }
                        ComputeEngineTask.ExecuteAsync(
                            ComputeEngineConstants.NormalTaskPriority,
                            _SetPlotSizeAction,
                            value);
                    }
                    break;
            }
        }

        public virtual void SetTreeGates(IEnumerable<Int32> values)
        {
            CheckNotDisposed();
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            if (_PlotType != ComputeEnginePlotType.TreePlot)
            {
                throw new InvalidOperationException();
            }
            // The sequence is turned into an array once, so it is enumerated a single time and the
            // same array is both checked and queued. At most 8 gates are allowed, each Ungated or
            // a gate of the protocol. Duplicates and an empty sequence pass.
            var gates = values.ToArray();
            if (gates.Length > 8)
            {
                throw new ArgumentException(
                    "Exceeded the maximum number of gates for a tree plot!",
                    "values");
            }
            for (var index = 0; index < gates.Length; ++index)
            {
                var gate = gates[index];
                if (gate != ComputeEngineConstants.Ungated &&
                    !_Protocol.Gates.Contains(gate))
                {
                    throw new ArgumentException(
                        "The referenced gates must all be valid gate ids!",
                        "values");
                }
            }
            ComputeEngineTask.ExecuteAsync(
                ComputeEngineConstants.NormalTaskPriority,
                _SetTreeGatesAction,
                gates);
        }

        /// <summary>
        /// Nothing is returned here. The request is queued at pipeline priority rather than the
        /// normal priority used by the setters.
        /// </summary>
        public override void GetDataAsync()
        {
            CheckNotDisposed();
            ComputeEngineTask.ExecuteAsync(
                ComputeEngineConstants.PipelineTaskPriority,
                _GetDataAction);
        }

        /// <summary>
        /// Returned as a one-byte bool when marshalled. Scatter, density and radar plots accept the
        /// powers of two from 128 to 2048: for example, 1024 passes and 1000 fails. Histograms
        /// accept only 1024 and tree plots only 1.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static Boolean IsValidPlotSize(ComputeEnginePlotType plotType, Int32 size)
        {
            switch (plotType)
            {
                case ComputeEnginePlotType.ScatterPlot:
                case ComputeEnginePlotType.DensityPlot:
                case ComputeEnginePlotType.RadarPlot:
                    {
                        switch (size)
                        {
                            case 128:
                            case 256:
                            case 512:
                            case 1024:
                            case 2048: return true;
                            default: return false;
                        }
                    }
                case ComputeEnginePlotType.Histogram: return size == 1024;
                case ComputeEnginePlotType.TreePlot: return size == 1;
                default: return false;
            }
        }

        /// <summary>
        /// The height equals the size for the square plot types and is 1 for histograms and tree
        /// plots; for example, a density plot of size 512 is 512 high.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private static Int32 PlotHeightFromSize(ComputeEnginePlotType plotType, Int32 size)
        {
            switch (plotType)
            {
                case ComputeEnginePlotType.Histogram:
                case ComputeEnginePlotType.TreePlot:
                    {
                        return 1;
                    }
                default: return size;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    // Teardown runs only while the plot is not yet disposed and the protocol's
                    // Plots.Remove(Id) returns false. When Remove returns true, this method
                    // neither disposes the color algorithm nor queues a delete.
                    if (!IsDisposed && !_Protocol.Plots.Remove(Id))
                    {
                        {
                            var disposable = _ColorAlgorithm as IDisposable;
                            if (disposable != null)
                            {
                                disposable.Dispose();
                            }
                        }
                        // The native delete is queued at delete priority after the color algorithm
                        // is disposed, and then Changed listeners are notified. Base disposal,
                        // which disposes the axes, runs in finally regardless.
                        ComputeEngineTask.ExecuteAsync(
                            ComputeEngineConstants.DeleteTaskPriority,
                            DeletePlotCore);
                        OnChanged(EventArgs.Empty);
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
