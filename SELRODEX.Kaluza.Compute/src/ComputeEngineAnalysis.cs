/*
 * Wraps one analysis in the compute engine. The constructor checks the sizes, creates the native
 * core through a ComputeEngineTask, and then builds the protocol and data set that belong to the
 * analysis. Appending data, exporting, data-range updates and deletion are queued as
 * ComputeEngineTask jobs that use cached delegates and object[] arguments. Results come back to
 * the host through ComputeEngineHostDispatcher.BeginInvoke, which raises the export-completed and
 * data-range-changed events. A static semaphore shared by every instance limits how many append
 * and data-range jobs can be pending at once, and two flags combine repeated update requests
 * between update iterations.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.Compute
{
    internal partial class ComputeEngineAnalysis : ComputeEngineContainerItem, IComputeEngineAnalysis
    {
        #region Private Members

        /// <summary>
        /// This semaphore belongs to the whole class, not to one instance. Each AppendData or
        /// UpdateDataRange call takes one slot before it queues its job, and UpdateDataRangeCore
        /// gives its slot back when its job runs. The initial and maximum counts are both
        /// MaxPendingAppendData, so that many jobs can be pending before callers start to wait.
        /// </summary>
        private static Semaphore _AppendDataSemaphore = new Semaphore(
            ComputeEngineConstants.MaxPendingAppendData,
            ComputeEngineConstants.MaxPendingAppendData
        );

        // low level access to core
        private AsyncComputeEngine _Engine;
        /// <summary>
        /// This is the native protocol pointer that Core exposes. The constructor sets it to null,
        /// and ExportDataCore returns at once while it is still null.
        /// </summary>
        private unsafe ComputeEngine.ICEProtocol* _Core;

        private readonly ComputeEngineProtocol _Protocol;
        private readonly ComputeEngineDataSet _DataSet;

        // update queue
        private bool _NeedsReset;
        /// <summary>
        /// _SetPending stops SetUpdateRequired from reaching the base more than once before
        /// ResetUpdateRequired runs. _NeedsReset decides whether that reset does anything.
        /// </summary>
        private bool _SetPending;

        private EventHandler<ComputeEngineExportDataCompletedEventArgs> _ExportDataCompleted;
        /// <summary>
        /// These delegates are created once in the constructor, so every queued job reuses the same
        /// delegate instance. Each one takes an object[] whose layout must match what its target
        /// method unpacks.
        /// </summary>
        private Action<object[]> _AppendDataAction;
        private Action<object[]> _ExportDataAction;
        private Action<object[]> _ExportDataCompletedAction;
        private Action<object[]> _UpdateDataRangeAction;
        private Action<object[]> _UpdatePlotRequiredAction;
        private EventHandler _DataRangeChangedHandler;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        ///   Initializes a new instance of the <see cref="ComputeEngineAnalysis" /> class.
        /// </summary>
        internal unsafe ComputeEngineAnalysis(AsyncComputeEngine engine, int id, int parameterCount, int maxEventCount)
            : base(id)
        {
            _Engine = engine;
            _Core = null;

            _AppendDataAction = this.AppendDataCore;
            _ExportDataAction = this.ExportDataCore;
            _ExportDataCompletedAction = this.OnExportDataCompleted;
            _UpdateDataRangeAction = this.UpdateDataRangeCore;
            _UpdatePlotRequiredAction = this.UpdatePlotRequiredCore;

            // This stays false until every step below succeeds, so the finally block can tell that
            // construction failed.
            var passed = false;

            try
            {
                // parameterCount must lie in 0..64 and maxEventCount must not be negative, and 0
                // passes both checks. For example, a parameterCount of 65 throws before any core
                // work is queued.
                if (parameterCount < 0)
                {
                    throw new ArgumentOutOfRangeException("parameterCount");
                }

                if (parameterCount > 64)
                {
                    throw new ArgumentOutOfRangeException("parameterCount");
                }

                if (maxEventCount < 0)
                {
                    throw new ArgumentOutOfRangeException("maxEventCount");
                }

                // create analysis core
                ComputeEngineTask.Execute(
                    ComputeEngineConstants.NormalTaskPriority,
                    this.CreateAnalysisCore,
                    new object[] { parameterCount, maxEventCount }
                );

                // These are built only after the core-creation call returns, and that call uses
                // Execute where the rest of this class uses ExecuteAsync. If that call or either
                // constructor throws, passed stays false.
                _Protocol = new ComputeEngineProtocol(this);
                _DataSet = new ComputeEngineDataSet(this, parameterCount, maxEventCount);
                passed = true;
            }
            finally
            {
                // On failure only base.Dispose(true) runs, not this class's override, so
                // DeleteAnalysis is skipped and the original exception still propagates.
                if (!passed)
                {
                    base.Dispose(true);
                }
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // With disposing true, the analysis is deleted first, and the finally block makes sure
            // the base disposal runs even if DeleteAnalysis throws. The finalizer path (false)
            // skips DeleteAnalysis and only calls the base.
            if (disposing)
            {
                try
                {
                    this.DeleteAnalysis();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        private void DeleteAnalysis()
        {
            // The method returns when the analysis is already disposed or when the engine's Remove
            // reports that it removed this id. The teardown below runs only while the id is not
            // registered with the engine.
            if (this.IsDisposed || _Engine.Analyses.Remove(this.Id))
            {
                return;
            }

            // The protocol and data set are disposed before the delete job is queued.
            // DeleteAnalysisCore runs later at DeleteTaskPriority with an empty argument array,
            // and this method does not wait for it.
            IDisposable protocol = _Protocol;

            if (protocol != null)
            {
                protocol.Dispose();
            }

            IDisposable dataSet = _DataSet;

            if (dataSet != null)
            {
                dataSet.Dispose();
            }

            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.DeleteTaskPriority, this.DeleteAnalysisCore, new object[0]);

            // The change notification is raised once the delete job is queued, not after the job
            // has run.
            this.OnChanged(EventArgs.Empty);
        }

        #endregion

        #region IComputeEngineAnalysis Members

        /// <inheritdoc />
        public virtual IComputeEngine Engine
        {
            // Unlike DataSet and Protocol, this getter has no disposed check, so it still answers
            // after disposal.
            get { return _Engine; }
        }

        /// <inheritdoc />
        public virtual IComputeEngineDataSet DataSet
        {
            get
            {
                this.CheckNotDisposed();

                return _DataSet;
            }
        }

        /// <inheritdoc />
        public virtual IComputeEngineProtocol Protocol
        {
            get
            {
                this.CheckNotDisposed();

                return _Protocol;
            }
        }

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        public virtual void ExportDataAsync(int gateId, [MarshalAs(UnmanagedType.U1)] bool compensated, Func<float[,], bool> exporter, object tag)
        {
            this.CheckNotDisposed();

            // gateId must be either Ungated or an id in the protocol's gate container. The gate
            // check runs before the exporter null check, so a bad gate combined with a null
            // exporter reports the gate.
            if ((gateId != ComputeEngineConstants.Ungated) && !_Protocol.Gates.Contains(gateId))
            {
                throw new ArgumentException("Invalid gate identifier!", "gateId");
            }

            if (exporter == null)
            {
                throw new ArgumentNullException("exporter");
            }

            // The argument order (manager, gateId, compensated, tag) must match the casts in
            // ExportDataCore. The call returns at once, and the result arrives later through
            // ExportDataCompleted.
            var manager = new ComputeEngineExportManager(exporter);
            var arguments = new object[] { manager, gateId, compensated, tag };

            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.PipelineTaskPriority, _ExportDataAction, arguments);
        }

        /// <inheritdoc />
        public virtual event EventHandler<ComputeEngineExportDataCompletedEventArgs> ExportDataCompleted
        {
            // Adding a handler throws once the analysis is disposed, but removing one never
            // checks, so callers can still unsubscribe after disposal.
            add
            {
                this.CheckNotDisposed();

                _ExportDataCompleted += value;
            }

            remove
            {
                _ExportDataCompleted -= value;
            }
        }

        /// <summary>
        /// This event follows the same rule as ExportDataCompleted: only add checks for disposal.
        /// </summary>
        public virtual event EventHandler DataRangeChanged
        {
            add
            {
                this.CheckNotDisposed();

                _DataRangeChangedHandler += value;
            }

            remove
            {
                _DataRangeChangedHandler -= value;
            }
        }

        #endregion

        #region Internal Members

        internal unsafe ComputeEngine.ICEProtocol* Core
        {
            get { return _Core; }
        }

        internal void AppendData(float[,] data)
        {
            // This waits up to TaskExecutionTimeout for a free slot in the shared semaphore. On
            // timeout it throws ComputeEngineException with ExecutionTimeout, and nothing is
            // queued.
            if (!_AppendDataSemaphore.WaitOne(ComputeEngineConstants.TaskExecutionTimeout, false))
            {
                throw new ComputeEngineException(DeviceError.ExecutionTimeout);
            }

            var arguments = new object[] { data };

            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _AppendDataAction, arguments);
        }

        internal override void UpdateRequired([MarshalAs(UnmanagedType.U1)] bool isChanged)
        {
            // The protocol is told about the change first, then the base item.
            _Protocol.UpdateRequired(isChanged);

            base.UpdateRequired(isChanged);
        }

        internal override void OnUnhandledError(ComputeEngineUnhandledErrorEventArgs e)
        {
            // The base handler sees the error first. It is passed on to the engine only when this
            // analysis is still alive and no handler has marked it Handled.
            base.OnUnhandledError(e);

            if (this.IsDisposed || e.Handled)
            {
                return;
            }

            _Engine.OnUnhandledError(e);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal virtual void OnExportDataCompleted(ComputeEngineExportDataCompletedEventArgs e)
        {
            // Exceptions thrown by subscribers are caught and sent through OnUnhandledError, so
            // they do not escape to the dispatcher that invoked this method.
            if (_ExportDataCompleted != null)
            {
                try
                {
                    _ExportDataCompleted(this, e);
                }
                catch (Exception exception)
                {
                    this.OnUnhandledError(new ComputeEngineUnhandledErrorEventArgs(exception));
                }
            }
        }

        /// <summary>
        /// This is the dispatcher entry point, and it unpacks the single event-args element that
        /// ExportDataCore posted.
        /// </summary>
        internal void OnExportDataCompleted(object[] arguments)
        {
            var e = (ComputeEngineExportDataCompletedEventArgs)arguments[0];
            this.OnExportDataCompleted(e);
        }

        internal unsafe void ExportDataCore(object[] arguments)
        {
            // With no native core, the job returns without posting a completion, so
            // ExportDataCompleted is not raised for this request.
            if (_Core == null)
            {
                return;
            }

            var manager = (ComputeEngineExportManager)arguments[0];
            var identifier = (int)arguments[1];
            var compensated = (bool)arguments[2];
            var tag = arguments[3];

            var passed = false;

            try
            {
                passed = manager.ExportData(this, identifier, compensated);
            }
            finally
            {
                // The finally block posts a completion whether ExportData returned or threw. After
                // a throw, passed is still false, so subscribers see a failed export that carries
                // the caller's tag, while the exception itself keeps propagating from the task.
                var completeArguments = new object[] { new ComputeEngineExportDataCompletedEventArgs(passed, tag) };

                ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Normal, _ExportDataCompletedAction, completeArguments);
            }
        }

        internal void UpdateDataRange(IComputeEngineDataSet computeEngineDataSet)
        {
            // This takes a slot from the same shared semaphore as AppendData, with the same
            // timeout and the same error.
            if (!_AppendDataSemaphore.WaitOne(ComputeEngineConstants.TaskExecutionTimeout, false))
            {
                throw new ComputeEngineException(DeviceError.ExecutionTimeout);
            }

            var arguments = new object[] { computeEngineDataSet };

            ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _UpdateDataRangeAction, arguments);
        }

        internal void UpdateDataRangeCore(object[] arguments)
        {
            // The slot taken in UpdateDataRange is released as soon as the job runs, before the
            // host-side notification is posted.
            _AppendDataSemaphore.Release(1);

            object[] actionArguments = { (IComputeEngineDataSet)arguments[0] };

            ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Normal, _UpdatePlotRequiredAction, actionArguments);
        }

        internal void UpdatePlotRequiredCore(object[] arguments)
        {
            var dataSet = (IComputeEngineDataSet)arguments[0];

            // DataRangeChanged fires only when the data set's OnUpdateDataRangeCompleted returns
            // true. The handler is copied to a local before the null check.
            if (dataSet.OnUpdateDataRangeCompleted())
            {
                var handler = _DataRangeChangedHandler;

                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Analysis Set/Reset

        /// <summary>
        ///   Sets the analysis for update.
        /// </summary>
        internal override void SetUpdateRequired()
        {
            // Only the first call between resets reaches the base. For example, three calls in a
            // row set both flags once and call base.SetUpdateRequired once.
            if (!_SetPending)
            {
                _SetPending = true;
                _NeedsReset = true;

                base.SetUpdateRequired();
            }
        }

        /// <summary>
        ///   Resets the analysis after an update iteration.
        /// </summary>
        internal override void ResetUpdateRequired()
        {
            // This does nothing unless SetUpdateRequired or NeedsReset has marked the analysis.
            // Otherwise it clears both flags, so the next SetUpdateRequired reaches the base
            // again.
            if (!_NeedsReset)
            {
                return;
            }

            _SetPending = false;
            _NeedsReset = false;

            base.ResetUpdateRequired();
        }

        internal void NeedsReset()
        {
            // Only _NeedsReset is set here. The next ResetUpdateRequired therefore clears the
            // flags and calls the base even when no SetUpdateRequired came before it.
            _NeedsReset = true;
        }

        #endregion
    }
}
