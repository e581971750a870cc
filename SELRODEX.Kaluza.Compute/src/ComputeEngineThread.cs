/*
 * Runs queued compute tasks on one background STA worker thread and reports busy changes back
 * through ComputeEngineHostDispatcher. Tasks go into four priority lists, with a count covering
 * both queued tasks and the batch currently executing. _TaskQueueLock guards the lists, the count
 * and the pending-notification flag. The worker takes a batch, runs it outside the lock, and
 * sleeps on an event when nothing is queued.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.Compute
{
    internal sealed class ComputeEngineThread
    {
        private ComputeEngineThread()
        {
        }

        /// <summary>
        /// Creates the worker once and blocks until its procedure sets the start event, so the
        /// thread is already running when Start returns.
        /// </summary>
        internal static void Start()
        {
            if (_EngineThread == null)
            {
                _EngineThread = new Thread(ComputeEngineThreadProcedure);
                _EngineThread.SetApartmentState(ApartmentState.STA);
                _EngineThread.IsBackground = true;
                _EngineThread.Name = "Compute Engine Worker Thread";
                _EngineThread.CurrentUICulture = CultureInfo.CurrentUICulture;

                using (ManualResetEvent start = new ManualResetEvent(false))
                {
                    _EngineThread.Start(start);
                    start.WaitOne();
                }
            }
        }

        internal static bool IsBusy
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                lock (_TaskQueueLock)
                {
                    return _TaskCount != 0;
                }
            }
        }

        /// <summary>
        /// Holds _UpdateLock, so this call waits while another thread holds it through
        /// BeginTransaction. Monitor is reentrant, so the holding thread can still enqueue inside
        /// its own transaction.
        /// </summary>
        internal static void ExecuteAsync(ComputeEngineTask task)
        {
            lock (_UpdateLock)
            {
                EnqueueTask(task);
            }
        }

        /// <summary>
        /// Must be paired with CommitTransaction on the same thread, because Monitor.Exit throws
        /// SynchronizationLockException on a thread that does not own the lock.
        /// </summary>
        internal static void BeginTransaction()
        {
            Monitor.Enter(_UpdateLock);
        }

        internal static void CommitTransaction()
        {
            Monitor.Exit(_UpdateLock);
        }

        /// <summary>
        /// Drops queued tasks but not the batch the worker has already taken, which stays counted.
        /// For example, a count of 5 with 3 queued and 2 running leaves 2, so IsBusy stays true.
        /// </summary>
        internal static void Flush()
        {
            lock (_TaskQueueLock)
            {
                if (_TaskCount > 0)
                {
                    int i = _TaskQueue.Length;
                    while (i-- > 0)
                    {
                        _TaskCount -= _TaskQueue[i].Count;
                        _TaskQueue[i].Clear();
                    }

                    PostBusyChanged();
                }
            }
        }

        /// <summary>
        /// Clearing the flag lets the next busy change post a new notification after the host queue
        /// holding the old one was cleared.
        /// </summary>
        internal static void Reset()
        {
            lock (_TaskQueueLock)
            {
                _IsBusyPending = false;
            }
        }

        static void EnqueueTask(ComputeEngineTask task)
        {
            lock (_TaskQueueLock)
            {
                // Task.Priority indexes the four-entry array directly, so it must be 0 to 3;
                // higher indices are taken first.
                _TaskQueue[task.Priority].Add(task);
                // Only the transition from zero posts a busy notification and wakes the worker.
                // With tasks already counted, the worker finds the new one on its next scan.
                if (_TaskCount++ == 0)
                {
                    PostBusyChanged();
                    _QueueWaitEvent.Set();
                }
            }
        }

        static void ComputeEngineThreadProcedure(object data)
        {
            ((ManualResetEvent)data).Set();

            List<ComputeEngineTask> tasks = null;

            int i;
            while (true)
            {
                lock (_TaskQueueLock)
                {
                    // The previous batch is subtracted only now, after it ran, so IsBusy reports
                    // true for its whole execution.
                    if (tasks != null)
                    {
                        _TaskCount -= tasks.Count;
                        if (_TaskCount == 0)
                        {
                            PostBusyChanged();
                        }

                        tasks = null;
                    }

                    int bestPriority;
                    int priority = bestPriority = _TaskQueue.Length;

                    for (i = priority; i-- > 0; )
                    {
                        if (_TaskQueue[i].Count > 0)
                        {
                            if (tasks == null)
                            {
                                tasks = _TaskQueue[i];
                                _TaskQueue[i] = new List<ComputeEngineTask>();
                                bestPriority = i;
                            }
                            else
                            {
                                // A starved head task at a lower index i pulls in every list from
                                // just below the current best down to i. For example, with a batch
                                // from list 3 and a starved head in list 1, lists 2 and 1 are
                                // appended and run after list 3's tasks.
                                if (_TaskQueue[i][0].IsStarved)
                                {
                                    for (int j = bestPriority; j-- > i; )
                                    {
                                        tasks.AddRange(_TaskQueue[j]);
                                        _TaskQueue[j].Clear();
                                    }

                                    bestPriority = i;
                                }
                            }
                        }
                    }
                }

                if (tasks == null)
                {
                    // Each Set releases one wait, and EnqueueTask sets the event whenever the
                    // count leaves zero.
                    _QueueWaitEvent.WaitOne();
                }
                else
                {
                    foreach (var task in tasks)
                    {
                        task.Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Callers hold _TaskQueueLock; the flag keeps at most one notification queued on the host.
        /// </summary>
        static void PostBusyChanged()
        {
            if (!_IsBusyPending)
            {
                _IsBusyPending = true;
                ComputeEngineHostDispatcher.BeginInvoke(DispatcherPriority.Normal, _OnBusyChangedEvent);
            }
        }

        static void OnBusyChanged(object[] arguments)
        {
            bool isBusy;
            lock (_TaskQueueLock)
            {
                // Reads the count when the notification runs, not when it was posted, so several
                // changes in between collapse into the current state.
                isBusy = _TaskCount != 0;
                _IsBusyPending = false;
            }

            KaluzaComputeEngine.OnBusyChanged(isBusy);
        }

        private static AutoResetEvent _QueueWaitEvent = new AutoResetEvent(false);
        private static object _TaskQueueLock = new object();
        private static List<ComputeEngineTask>[] _TaskQueue = new List<ComputeEngineTask>[] { new List<ComputeEngineTask>(), new List<ComputeEngineTask>(), new List<ComputeEngineTask>(), new List<ComputeEngineTask>() };
        private static int _TaskCount = 0;
        private static Thread _EngineThread;
        private static bool _IsBusyPending = false;
        private static object _UpdateLock = new object();
        private static Action<object[]> _OnBusyChangedEvent = OnBusyChanged;
    }
}
