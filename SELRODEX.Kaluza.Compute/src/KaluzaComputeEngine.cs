using System.Windows.Threading;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The one compute engine of the process. Open starts it on the calling thread's dispatcher,
    /// which then receives every engine callback.
    /// </summary>
    public sealed class KaluzaComputeEngine
    {
        private static AsyncComputeEngine _Current;

        private KaluzaComputeEngine()
        {
        }

        public static IComputeEngine Current
        {
            get { return _Current; }
        }

        public static void Open(ComputeEngineAccelerationHint useAcceleration)
        {
            if (_Current != null)
            {
                return;
            }

            ComputeEngineHostDispatcher.Current = Dispatcher.CurrentDispatcher;
            ComputeEngineThread.Start();
            _Current = new AsyncComputeEngine(0, useAcceleration);
        }

        public static void Close()
        {
            var engine = _Current;
            _Current = null;
            if (engine != null)
            {
                engine.Dispose();
            }
        }

        /// <summary>
        /// Keeps the tasks queued until CommitTransaction together; pair both on one thread.
        /// </summary>
        public static void BeginTransaction()
        {
            ComputeEngineThread.BeginTransaction();
        }

        public static void CommitTransaction()
        {
            ComputeEngineThread.CommitTransaction();
        }

        internal static void OnBusyChanged(bool isBusy)
        {
            var engine = _Current;
            if (engine != null && !engine.IsDisposed)
            {
                engine.OnBusyChanged(isBusy);
            }
        }
    }
}
