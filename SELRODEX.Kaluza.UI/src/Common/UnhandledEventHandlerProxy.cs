/*
 * A single process-wide instance that routes unhandled exceptions from the application's
 * dispatcher and from the current AppDomain. For each source, a priority handler runs when one is
 * attached; otherwise the handler given to Initialize runs. Initialize must be called before
 * Current is read. Terminate unhooks the events and clears the instance, after which Initialize
 * can be called again. The events are hooked only when the constructor runs on the thread of
 * Application.Current's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.UI.Common
{
    public class UnhandledEventHandlerProxy : IDisposable
    {
        /// <summary>
        /// Null before Initialize and after Terminate.
        /// </summary>
        private static UnhandledEventHandlerProxy _Current;
        public static UnhandledEventHandlerProxy Current
        {
            get
            {
                if (_Current == null)
                    throw new InvalidOperationException();
                return _Current;
            }
        }

        public static void Initialize(Application application, DispatcherUnhandledExceptionEventHandler priorityDispatcherUnhandledExceptionHandler, UnhandledExceptionEventHandler priorityCurrentDomainUnhandledExceptionHandler)
        {
            // A second Initialize without Terminate throws, so only one proxy is subscribed to the
            // events at a time.
            if (_Current != null)
                throw new InvalidOperationException();
            _Current = new UnhandledEventHandlerProxy(application, priorityDispatcherUnhandledExceptionHandler, priorityCurrentDomainUnhandledExceptionHandler);
        }

        public static void Terminate()
        {
            // The field is cleared before disposing, so Current throws from here on, and a
            // repeated Terminate finds null and returns.
            var current = _Current;
            _Current = null;
            if (current == null) return;
            current.Dispose();
        }

        private DispatcherUnhandledExceptionEventHandler DispatcherUnhandledExceptionHandler, PriorityDispatcherUnhandledExceptionHandler;
        private UnhandledExceptionEventHandler CurrentDomainUnhandledExceptionHandler, PriorityCurrentDomainUnhandledExceptionHandler;
        private Application Application;
        /// <summary>
        /// Records whether the constructor subscribed, so Dispose unsubscribes only what was
        /// subscribed.
        /// </summary>
        private bool HandlersHooked;

        private UnhandledEventHandlerProxy(Application application, DispatcherUnhandledExceptionEventHandler dispatcherUnhandledExceptionHandler, UnhandledExceptionEventHandler currentDomainUnhandledExceptionHandler)
        {
            DispatcherUnhandledExceptionHandler = dispatcherUnhandledExceptionHandler;
            CurrentDomainUnhandledExceptionHandler = currentDomainUnhandledExceptionHandler;
            Application = application;
            // Off the dispatcher's thread nothing is hooked, and the stored handlers never run.
            if (Application.Current.Dispatcher == Dispatcher.CurrentDispatcher)
            {
                Application.DispatcherUnhandledException += DispatcherUnhandledException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
                HandlersHooked = true;
            }
        }

        public void AttachPriorityHandlers(DispatcherUnhandledExceptionEventHandler priorityDispatcherUnhandledExceptionHandler, UnhandledExceptionEventHandler priorityCurrentDomainUnhandledExceptionHandler)
        {
            // Both slots are checked before either is assigned, so a rejected call changes
            // neither. Each slot stays locked until DetachPriorityHandlers. Passing null for one
            // slot leaves that source on its normal handler.
            if (PriorityDispatcherUnhandledExceptionHandler != null)
                throw new InvalidOperationException("PriorityDispatcherUnhandledExceptionHandler is already assigned");
            if (PriorityCurrentDomainUnhandledExceptionHandler != null)
                throw new InvalidOperationException("PriorityCurrentDomainUnhandledExceptionHandler is already assigned");
            PriorityDispatcherUnhandledExceptionHandler = priorityDispatcherUnhandledExceptionHandler;
            PriorityCurrentDomainUnhandledExceptionHandler = priorityCurrentDomainUnhandledExceptionHandler;
        }

        public void DetachPriorityHandlers()
        {
            // Clearing both slots restores the normal handlers for both sources.
            PriorityDispatcherUnhandledExceptionHandler = null;
            PriorityCurrentDomainUnhandledExceptionHandler = null;
        }

        private void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // The priority handler replaces the normal one; the normal handler does not also run.
            if (PriorityDispatcherUnhandledExceptionHandler != null)
                PriorityDispatcherUnhandledExceptionHandler(sender, e);
            else
                DispatcherUnhandledExceptionHandler(sender, e);
        }

        private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (PriorityCurrentDomainUnhandledExceptionHandler != null)
                PriorityCurrentDomainUnhandledExceptionHandler(sender, e);
            else
                CurrentDomainUnhandledExceptionHandler(sender, e);
        }

        ~UnhandledEventHandlerProxy()
        {
            // Dispose(false) does nothing, so the finalizer leaves the event subscriptions alone.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // HandlersHooked is cleared first, so a second Dispose skips unsubscribing.
                if (HandlersHooked)
                {
                    HandlersHooked = false;
                    Application.DispatcherUnhandledException -= DispatcherUnhandledException;
                    AppDomain.CurrentDomain.UnhandledException -= CurrentDomainUnhandledException;
                }
                // Clearing the references stops a disposed proxy from keeping the application and
                // the handlers alive.
                Application = null;
                DispatcherUnhandledExceptionHandler = null;
                CurrentDomainUnhandledExceptionHandler = null;
                PriorityCurrentDomainUnhandledExceptionHandler = null;
                PriorityDispatcherUnhandledExceptionHandler = null;
            }
        }
    }
}
