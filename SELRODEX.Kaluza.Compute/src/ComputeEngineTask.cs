/*
 * Wraps an action, its arguments and a priority, and hands the task to ComputeEngineThread, which
 * later calls the instance Execute. The static Execute blocks on a reset event until the task
 * finishes, then rethrows any error with its original stack. ExecuteAsync returns at once; a
 * failure goes to the action's owning item, or else to the current engine.
 */
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// One call queued on the engine thread. Execute waits for it and rethrows its error;
    /// ExecuteAsync returns at once, and an error is reported through the owner's UnhandledError.
    /// </summary>
    internal sealed class ComputeEngineTask
    {
        private readonly int _Priority;
        private readonly Action<object[]> _Action;
        private readonly object[] _Arguments;
        /// <summary>
        /// Started at creation, so IsStarved measures the time since the task was queued.
        /// </summary>
        private readonly Stopwatch _Queued = Stopwatch.StartNew();
        private ManualResetEvent _Done;
        private ExceptionDispatchInfo _Error;

        private ComputeEngineTask(int priority, Action<object[]> action, object[] arguments)
        {
            _Priority = priority;
            _Action = action;
            // A null argument array becomes empty, so a task never holds null arguments.
            _Arguments = arguments ?? new object[0];
        }

        internal int Priority
        {
            get { return _Priority; }
        }

        internal bool IsStarved
        {
            get { return _Queued.ElapsedMilliseconds > ComputeEngineConstants.TaskStarvationTime; }
        }

        internal static ComputeEngineTask Execute(int priority, Action<object[]> action, params object[] arguments)
        {
            var task = new ComputeEngineTask(priority, action, arguments);
            // _Done is set before the task is queued, which is how Execute tells a waiting task
            // from an async one.
            using (task._Done = new ManualResetEvent(false))
            {
                ComputeEngineThread.ExecuteAsync(task);
                task._Done.WaitOne();
            }

            if (task._Error != null)
            {
                task._Error.Throw();
            }

            return task;
        }

        internal static ComputeEngineTask ExecuteAsync(int priority, Action<object[]> action, params object[] arguments)
        {
            var task = new ComputeEngineTask(priority, action, arguments);
            ComputeEngineThread.ExecuteAsync(task);
            return task;
        }

        /// <summary>
        /// Runs on the engine thread.
        /// </summary>
        internal void Execute()
        {
            try
            {
                _Action(_Arguments);
            }
            catch (Exception exception)
            {
                if (_Done != null)
                {
                    _Error = ExceptionDispatchInfo.Capture(exception);
                }
                else
                {
                    // Target is null for a static method and may not be an item for a lambda. In
                    // those cases the current engine receives the error.
                    var owner = _Action.Target as ComputeEngineContainerItem;
                    var engine = KaluzaComputeEngine.Current as ComputeEngineContainerItem;
                    (owner ?? engine)?.OnUnhandledError(exception);
                }
            }
            finally
            {
                // The event is set even after a failure, so a waiting caller always wakes.
                _Done?.Set();
            }
        }
    }
}
