/*
 * Blocks the host thread until a wait task queued through ComputeEngineTask has run, while keeping
 * the host dispatcher pumping. Wait(priority) queues WaitCore, which posts StopWaitEvent to the
 * host dispatcher. The host loop keeps calling DoEvents until that callback sets the stop flag.
 * The flags are ints accessed through Interlocked, because the worker and the host thread share
 * them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.Compute
{
    internal sealed class ComputeEngineWaitManager
    {
        private ComputeEngineWaitManager()
        {
        }

        private static void WaitCore(object[] arguments)
        {
            // Wait() passes no arguments, so nothing is posted; Wait(priority) passes the priority
            // at which to post the stop.
            if (arguments.Length != 0)
            {
                // With no running dispatcher the posted stop could never run, so the flag is set
                // directly.
                if (ComputeEngineHostDispatcher.IsStopped)
                {
                    Interlocked.Exchange(ref _StopWaiting, 1);
                }
                else
                {
                    var priority = (DispatcherPriority)arguments[0];
                    ComputeEngineHostDispatcher.Current.BeginInvoke(priority, _StopWaitEvent);
                    Interlocked.Exchange(ref _StopWaitPosted, 1);
                }
            }
        }

        private static void StopWait()
        {
            Interlocked.Exchange(ref _StopWaiting, 1);
        }

        private static bool StopWaiting
        {
            // CompareExchange with 0 and 0 never changes the value, which gives an atomic, fenced
            // read.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return Interlocked.CompareExchange(ref _StopWaiting, 0, 0) != 0; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                int intValue = (value) ? 1 : 0;
                Interlocked.Exchange(ref _StopWaiting, intValue);
            }
        }

        private static bool StopWaitPosted
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return Interlocked.CompareExchange(ref _StopWaitPosted, 0, 0) != 0; }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                int intValue = (value) ? 1 : 0;
                Interlocked.Exchange(ref _StopWaitPosted, intValue);
            }
        }


        internal static Action StopWaitEvent
        {
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            get { return _StopWaitEvent; }
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            set { _StopWaitEvent = value; }
        }

        public static void Wait(DispatcherPriority priority)
        {
            // A static flag rejects a second Wait, such as one started from a method run inside
            // the DoEvents loop.
            if (_IsWaiting)
            {
                throw new InvalidOperationException("Nested wait is not allowed!");
            }

            try
            {
                _IsWaiting = true;
                StopWaiting = false;
                StopWaitPosted = false;

                ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.WaitTaskPriority, _WaitAction, priority);
                while (!StopWaiting)
                {
                    ComputeEngineHostDispatcher.DoEvents(priority);

                    // If the dispatcher stops after the stop was posted, that operation will not
                    // run, so the loop ends here instead.
                    if (StopWaitPosted)
                    {
                        if (ComputeEngineHostDispatcher.IsStopped)
                        {
                            break;
                        }
                    }
                }

                // Runs host methods still queued in ComputeEngineHostDispatcher synchronously on
                // this thread before returning.
                ComputeEngineHostDispatcher.InvokeMethods();
            }
            finally
            {
                _IsWaiting = false;
            }
        }

        public static void Wait()
        {
            ComputeEngineTask.Execute(ComputeEngineConstants.WaitTaskPriority, _WaitAction);
            ComputeEngineHostDispatcher.InvokeMethods();
        }

        private static readonly Action<object[]> _WaitAction = WaitCore;
        private static Action _StopWaitEvent = StopWait;
        private static bool _IsWaiting;
        private static int _StopWaiting;
        private static int _StopWaitPosted;
    }
}
