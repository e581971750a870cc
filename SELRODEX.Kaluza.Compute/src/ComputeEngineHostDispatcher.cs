/*
 * Marshals work from the compute engine onto a WPF Dispatcher held in a static field. BeginInvoke
 * calls are grouped into one list per DispatcherPriority, and only the first call at a priority
 * posts a dispatcher operation, which later drains that whole list. InvokeMethods instead drains
 * every list at once on the calling thread. _QueueLock guards the lists, and queued methods run
 * outside it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.Compute
{
    internal sealed class ComputeEngineHostDispatcher
    {

        private ComputeEngineHostDispatcher()
        {
        }

        internal static Dispatcher Current
        {
            get { return _Current; }
            set
            {
                if (!object.ReferenceEquals(_Current, value))
                {
                    // Clearing before the swap means the next BeginInvoke at each priority finds
                    // no list and posts a fresh drain operation to the new dispatcher.
                    FlushPendingMethods();

                    _Current = value;
                }
            }
        }

        internal static bool IsStopped
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _Current == null || _Current.HasShutdownStarted || _Current.HasShutdownFinished; }
        }

        static void BeginInvoke(DispatcherPriority priority, ComputeEngineHostMethod hostMethod)
        {
            lock (_QueueLock)
            {
                List<ComputeEngineHostMethod> methods;
                // A missing list means no drain operation is outstanding for this priority, so
                // exactly one is posted. Later calls only append until InvokeMethodsCore or
                // InvokeMethods removes the list.
                if (!_Queue.TryGetValue(priority, out methods))
                {
                    methods = new List<ComputeEngineHostMethod>();
                    _Queue.Add(priority, methods);
                    _Current.BeginInvoke(priority, _InvokeMethodsAction, priority);
                }

                methods.Add(hostMethod);
            }
        }

        internal static void BeginInvoke(DispatcherPriority priority, Action<object[]> method, params object[] arguments)
        {
            // Calls made while no dispatcher is set, or while it is shutting down, are dropped
            // without being queued.
            if (!IsStopped)
            {
                ComputeEngineHostMethod hostMethod = new ComputeEngineHostMethod(method, arguments);
                BeginInvoke(priority, hostMethod);
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
        internal static void DoEvents(DispatcherPriority priority)
        {
            // Pushes a nested frame that processes the dispatcher's queue until DoEventsCore,
            // posted at the given priority, clears Continue. If the dispatcher is stopped or
            // PushFrame throws InvalidOperationException, it only yields the time slice.
            if (!IsStopped)
            {
                try
                {
                    DispatcherFrame frame = new DispatcherFrame();
                    _Current.BeginInvoke(priority, _DoEventsCallback, frame);
                    Dispatcher.PushFrame(frame);
                }
                catch (InvalidOperationException)
                {
                    Thread.Sleep(0);
                }
            }
            else
            {
                Thread.Sleep(0);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        static void InvokeMethods(List<ComputeEngineHostMethod> hostMethods)
        {
            // An exception from one method is swallowed so the rest of the batch still runs.
            foreach (var hostMethod in hostMethods)
            {
                try
                {
                    hostMethod.Invoke();
                }
                catch (Exception)
                {
                }
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals")]
        internal static void InvokeMethods()
        {
            List<ComputeEngineHostMethod> methods = null;
            List<ComputeEngineHostMethod> newMethods = null;

            lock (_QueueLock)
            {
                // Walks from Send, the highest value, down to 1, skipping Inactive at 0, so
                // higher-priority methods come first in the merged list.
                for (var i = (int)DispatcherPriority.Send; i > 0; i--)
                {
                    DispatcherPriority priority = (DispatcherPriority)i;
                    if (!_Queue.TryGetValue((DispatcherPriority)i, out newMethods))
                    {
                        continue;
                    }

                    _Queue.Remove((DispatcherPriority)i);
                    if (methods == null)
                    {
                        methods = newMethods;
                    }
                    else
                    {
                        methods.AddRange(newMethods);
                    }
                }
            }

            // Methods run after the lock is released, so they can call BeginInvoke again without
            // blocking. An operation already posted for a drained priority later finds no list and
            // returns.
            if (methods != null)
            {
                InvokeMethods(methods);
            }
        }

        static void FlushPendingMethods()
        {
            lock (_QueueLock)
            {
                _Queue.Clear();
            }

            // Clears the worker's pending busy-change flag, because a notification queued here was
            // just discarded and would otherwise block later ones.
            ComputeEngineThread.Reset();
        }

        static void InvokeMethodsCore(DispatcherPriority priority)
        {
            List<ComputeEngineHostMethod> methods = null;

            lock (_QueueLock)
            {
                // The list may already be gone if InvokeMethods or a dispatcher change removed it
                // first.
                if (!_Queue.TryGetValue(priority, out methods))
                {
                    return;
                }

                _Queue.Remove(priority);
            }

            InvokeMethods(methods);
        }

        static object DoEventsCore(object argument)
        {
            Thread.Sleep(0);
            ((DispatcherFrame)argument).Continue = false;
            return null;
        }

        private static Dispatcher _Current;
        private static readonly object _QueueLock = new object();
        private static readonly Dictionary<DispatcherPriority, List<ComputeEngineHostMethod>> _Queue = new Dictionary<DispatcherPriority, List<ComputeEngineHostMethod>>();
        private static readonly Action<DispatcherPriority> _InvokeMethodsAction = InvokeMethodsCore;
        private static readonly DispatcherOperationCallback _DoEventsCallback = DoEventsCore;
    }
}
