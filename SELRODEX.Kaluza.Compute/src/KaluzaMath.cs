/*
 * Wraps a native compute engine in managed objects. KaluzaMath passes logicle conversions to
 * LogicleTransform in single precision. ComputeEngineItem keeps a dispose flag that guarded
 * members check, and ComputeEngineContainerItem adds Changed and UnhandledError events whose
 * triggers can be queued through ComputeEngineHostDispatcher. AsyncComputeEngine opens its engine
 * synchronously in the constructor and then serves the information gathered by that open.
 * Disposing it disposes the analyses, queues the close and calls KaluzaComputeEngine.Close, then
 * marks the item disposed. Busy state, waiting and the acquisition flag come from static members
 * shared by every engine instance.
 */
namespace SELRODEX.Kaluza.Compute
{
    public sealed class KaluzaMath
    {
        private KaluzaMath()
        {
        }

        /// <summary>
        /// Converts a data value to logicle display scale. All arguments are narrowed to float
        /// before the call, so results carry only single precision.
        /// </summary>
        public static double Logicle(double inputValue, double yMax, double widthOfNegativeZone, double displayDecades, double displayMin, double displayMax)
        {
            return LogicleTransform.ToDisplayFraction((float)inputValue, (float)yMax, (float)widthOfNegativeZone, (float)displayDecades, (float)displayMin, (float)displayMax);
        }

        /// <summary>
        /// Same narrowing as the six-argument overload, so the display range is left to
        /// LogicleTransform's own defaults.
        /// </summary>
        public static double Logicle(double value, double max, double width, double decades)
        {
            return LogicleTransform.ToDisplayFraction((float)value, (float)max, (float)width, (float)decades);
        }

        /// <summary>
        /// Inverse of Logicle with the same parameters; also computed in float.
        /// </summary>
        public static double InverseLogicle(double inputValue, double yMax, double widthOfNegativeZone, double displayDecades, double displayMin, double displayMax)
        {
            return LogicleTransform.FromDisplayFraction((float)inputValue, (float)yMax, (float)widthOfNegativeZone, (float)displayDecades, (float)displayMin, (float)displayMax);
        }

        /// <summary>
        /// Four-argument inverse; pairs with the four-argument Logicle when the same max, width and
        /// decades are passed.
        /// </summary>
        public static double InverseLogicle(double value, double max, double width, double decades)
        {
            return LogicleTransform.FromDisplayFraction((float)value, (float)max, (float)width, (float)decades);
        }
    }
}

namespace SELRODEX.Kaluza.Compute
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Windows.Threading;

    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
    internal class ComputeEngineItem : IComputeEngineItem
    {
        /// <summary>
        /// Volatile so a read on another thread sees a dispose done on the engine or dispatcher
        /// thread.
        /// </summary>
        private volatile bool _IsDisposed;

        internal ComputeEngineItem()
        {
        }

        /// <summary>
        /// Not guarded by CheckNotDisposed, so callers can still ask after disposal.
        /// </summary>
        public virtual bool IsDisposed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _IsDisposed; }
        }

        /// <summary>
        /// Members guarded by this throw ObjectDisposedException after Dispose(true).
        /// </summary>
        protected void CheckNotDisposed()
        {
            if (_IsDisposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
        }

        /// <summary>
        /// Only the disposing path sets the flag; Dispose(false) leaves the item usable as far as
        /// CheckNotDisposed is concerned.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                _IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the garbage collector not to run a finalizer for this object once managed
            // disposal has happened.
            GC.SuppressFinalize(this);
        }
    }

    internal abstract partial class ComputeEngineContainerItem : ComputeEngineItem, IComputeEngineContainerItem
    {
        private int _Id;
        private object _Tag;
        private EventHandler _Changed;
        private EventHandler<ComputeEngineUnhandledErrorEventArgs> _UnhandledError;
        private bool _IsChanged;
        private Action<object[]> _UnhandledErrorAction;
        private Action<object[]> _UpdateRequiredAction;

        public virtual int Id
        {
            get { return _Id; }
        }

        public virtual object Tag
        {
            get { CheckNotDisposed(); return _Tag; }
            set { CheckNotDisposed(); _Tag = value; }
        }

        public virtual event EventHandler Changed
        {
            add
            {
                CheckNotDisposed();
                _Changed = (EventHandler)(Delegate.Combine(_Changed, value));
                if (_IsChanged)
                {
                    // A late subscriber is told at once if the item is already marked changed, so
                    // it does not miss the pending change.
                    value.Invoke(this, EventArgs.Empty);
                }
            }
            // Removal skips the dispose check so handlers can still be detached after the item is
            // disposed.
            remove
            {
                _Changed = (EventHandler)(Delegate.Remove(_Changed, value));
            }
        }

        public virtual event EventHandler<ComputeEngineUnhandledErrorEventArgs> UnhandledError
        {
            add
            {
                CheckNotDisposed();
                _UnhandledError = (EventHandler<ComputeEngineUnhandledErrorEventArgs>)(Delegate.Combine(_UnhandledError, value));
            }
            remove
            {
                _UnhandledError = (EventHandler<ComputeEngineUnhandledErrorEventArgs>)(Delegate.Remove(_UnhandledError, value));
            }
        }

        internal bool IsChanged
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _IsChanged; }
        }

        internal virtual void SetUpdateRequired()
        {
            // Queues the change instead of raising it here, so Changed handlers run on the
            // dispatcher thread at Normal priority.
            ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Normal, _UpdateRequiredAction, true);
        }

        internal virtual void ResetUpdateRequired()
        {
            ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Normal, _UpdateRequiredAction, false);
        }

        /// <summary>
        /// Unpacks the single bool from arguments[0], matching the true or false queued by
        /// SetUpdateRequired and ResetUpdateRequired.
        /// </summary>
        internal void UpdateRequiredCore(object[] arguments)
        {
            bool isChanged = (bool)arguments[0];
            UpdateRequired(isChanged);
        }

        /// <summary>
        /// Raises Changed only on the false to true edge; repeated requests with the same value do
        /// nothing.
        /// </summary>
        internal virtual void UpdateRequired([MarshalAs(UnmanagedType.U1)] bool isChanged)
        {
            // Example: false to true raises Changed; true to true does nothing; true to false
            // clears silently, so a later true raises Changed again.
            if (_IsChanged != isChanged)
            {
                _IsChanged = isChanged;
                if (isChanged)
                {
                    OnChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised on the calling thread with no dispose check, so it fires even after disposal.
        /// </summary>
        internal virtual void OnChanged(EventArgs e)
        {
            if (_Changed != null)
            {
                _Changed(this, e);
            }
        }

        internal virtual void OnUnhandledError(ComputeEngineUnhandledErrorEventArgs e)
        {
            if (_UnhandledError != null)
            {
                _UnhandledError(this, e);
            }
        }

        /// <summary>
        /// Dispatcher-shaped overload: arguments[0] must be the event args queued by
        /// OnUnhandledError(Exception), or the cast throws.
        /// </summary>
        internal void OnUnhandledError(object[] arguments)
        {
            ComputeEngineUnhandledErrorEventArgs e = (ComputeEngineUnhandledErrorEventArgs)arguments[0];
            OnUnhandledError(e);
        }

        internal void OnUnhandledError(Exception error)
        {
            // Send is the highest priority, so the error is delivered ahead of other queued
            // callbacks.
            ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Send, _UnhandledErrorAction, new ComputeEngineUnhandledErrorEventArgs(error));
        }
    }

    internal partial class AsyncComputeEngine : ComputeEngineContainerItem, IComputeEngine
    {
        private unsafe ComputeEngine.ICEComputeEngine* _Core;
        private ComputeEngineInformation _Information;
        private ComputeEngineAnalysisContainer _Analyses;
        private EventHandler _Synchronize;
        private EventHandler<ComputeEngineBusyChangedEventArgs> _BusyChanged;
        /// <summary>
        /// Static, so the counter is shared by every engine in the process rather than reset per
        /// instance.
        /// </summary>
        private static int _NextAnalysisId = 1;
        /// <summary>
        /// Static backing for IsAcqusition; setting it on one engine changes it for all.
        /// </summary>
        private static bool _IsAcquisition = false;
        private static string _StandardHardware;

        internal unsafe AsyncComputeEngine(int id, ComputeEngineAccelerationHint useAcceleration)
            : base(id)
        {
            _Core = null;
            _Information = new ComputeEngineInformation();
            // Created before the open task runs so DisposeEngine always finds a container, even
            // after a failed open.
            _Analyses = new ComputeEngineAnalysisContainer();

            bool success = false;
            try
            {
                // Runs the open synchronously on the engine thread so engine state is filled
                // before the constructor returns; on failure the item is marked disposed before
                // the exception propagates.
                ComputeEngineTask.Execute(ComputeEngineConstants.NormalTaskPriority, OpenComputeEngineCore, useAcceleration, _Information);
                success = true;
            }
            finally
            {
                if (!success)
                {
                    // The base call skips this class's Dispose override, so DisposeEngine and the
                    // engine close do not run for an engine whose open failed.
                    base.Dispose(true);
                }
            }
        }

        private void DisposeEngine()
        {
            // Under Dispose(true) the flag is set only after this method returns, so a second
            // Dispose finds IsDisposed true and does not close the engine twice.
            if (!IsDisposed)
            {
                ((IDisposable)_Analyses)?.Dispose();

                // Close is queued rather than awaited, so it runs after tasks already queued at
                // higher priority.
                ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.DeleteTaskPriority, CloseComputeEngineCore);

                // Runs immediately after the close is queued, without waiting for
                // CloseComputeEngineCore to clear _Core.
                KaluzaComputeEngine.Close();
            }
        }

        /// <summary>
        /// These properties return values written into _Information by the open task in the
        /// constructor.
        /// </summary>
        public virtual ComputeEngineType EngineType
        {
            get { CheckNotDisposed(); return _Information.EngineType; }
        }

        public virtual string HardwareName
        {
            get { CheckNotDisposed(); return _Information.HardwareName; }
        }

        public virtual string DriverVersion
        {
            get { CheckNotDisposed(); return _Information.DriverVersion; }
        }

        public virtual string MinimumDriverVersion
        {
            get { CheckNotDisposed(); return _Information.MinimumDriverVersion; }
        }

        public virtual IComputeEngineContainer<IComputeEngineAnalysis> Analyses
        {
            get { CheckNotDisposed(); return _Analyses; }
            // The setter has no dispose check, and a value that is not a
            // ComputeEngineAnalysisContainer throws InvalidCastException on the cast.
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            set { _Analyses = (ComputeEngineAnalysisContainer)value; }
        }

        public virtual event EventHandler Synchronize
        {
            add { CheckNotDisposed(); _Synchronize = (EventHandler)(Delegate.Combine(_Synchronize, value)); }
            remove { _Synchronize = (EventHandler)(Delegate.Remove(_Synchronize, value)); }
        }

        internal void OnSynchronize(EventArgs e)
        {
            if (_Synchronize != null)
            {
                _Synchronize(this, e);
            }
        }

        /// <summary>
        /// Public entry is guarded against disposal; the internal EventArgs overload is not.
        /// </summary>
        public virtual void OnSynchronize()
        {
            CheckNotDisposed();
            OnSynchronize(EventArgs.Empty);
        }

        /// <summary>
        /// Reads the shared engine thread state, so every instance reports the same value and no
        /// dispose check applies.
        /// </summary>
        public virtual bool IsBusy
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return ComputeEngineThread.IsBusy; }
        }

        public virtual bool IsAcqusition
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _IsAcquisition; }
            [param: MarshalAs(UnmanagedType.U1)]
            set { _IsAcquisition = value; }
        }

        /// <summary>
        /// Waits through the static wait manager, so it is not tied to this instance.
        /// </summary>
        public virtual void Wait(DispatcherPriority priority)
        {
            ComputeEngineWaitManager.Wait(priority);
        }

        public virtual void Wait()
        {
            ComputeEngineWaitManager.Wait();
        }

        public virtual event EventHandler<ComputeEngineBusyChangedEventArgs> BusyChanged
        {
            add { CheckNotDisposed(); _BusyChanged = (EventHandler<ComputeEngineBusyChangedEventArgs>)(Delegate.Combine(_BusyChanged, value)); }
            remove { _BusyChanged = (EventHandler<ComputeEngineBusyChangedEventArgs>)(Delegate.Remove(_BusyChanged, value)); }
        }


        internal unsafe ComputeEngine.ICEComputeEngine* Core
        {
            get { return _Core; }
        }

        /// <summary>
        /// The general catch stops one failing BusyChanged handler from breaking the code that
        /// raised the event.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void OnBusyChanged(ComputeEngineBusyChangedEventArgs e)
        {
            if (_BusyChanged != null)
            {
                try
                {
                    _BusyChanged(this, e);
                }
                catch (Exception exception)
                {
                    // A failing subscriber is reported through UnhandledError instead of escaping
                    // into the dispatcher.
                    OnUnhandledError(new ComputeEngineUnhandledErrorEventArgs(exception));
                }
            }
        }

        internal void OnBusyChanged([MarshalAs(UnmanagedType.U1)] bool isBusy)
        {
            OnBusyChanged(new ComputeEngineBusyChangedEventArgs(isBusy));
        }

        /// <summary>
        /// Only clears the pointer; after this queued task runs, Core returns null.
        /// </summary>
        private unsafe void CloseComputeEngineCore(object[] arguments)
        {
            _Core = null;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The finally marks the item disposed even when disposing the analyses or queuing the
            // close throws.
            if (disposing)
            {
                try
                {
                    DisposeEngine();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                // The finalizer path leaves the engine and analyses alone and only forwards to the
                // base, which does not set the dispose flag.
                base.Dispose(false);
            }
        }
    }
}
