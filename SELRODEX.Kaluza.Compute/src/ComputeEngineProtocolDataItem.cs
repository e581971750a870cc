/*
 * Base for protocol items that produce data on request. Subclasses implement GetDataAsync.
 * OnGetDataCompleted raises GetDataCompleted with the event args taken from the first array
 * element.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Diagnostics.CodeAnalysis;

namespace SELRODEX.Kaluza.Compute
{
    internal abstract class ComputeEngineProtocolDataItem : ComputeEngineProtocolItem, IComputeEngineProtocolDataItem
    {
        private EventHandler<ComputeEngineGetDataCompletedEventArgs> _GetDataCompleted;

        public abstract void GetDataAsync();

        protected ComputeEngineProtocolDataItem(ComputeEngineProtocol protocol, Int32 id)
            : base(protocol, id)
        {
        }


        public virtual event EventHandler<ComputeEngineGetDataCompletedEventArgs> GetDataCompleted
        {
            // Subscribing to a disposed item throws, but unsubscribing is allowed at any time.
            add
            {
                CheckNotDisposed();
                _GetDataCompleted += value;
            }
            remove
            {
                _GetDataCompleted -= value;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal virtual void OnGetDataCompleted(Object[] arguments)
        {
            if (_GetDataCompleted != null)
            {
                var e = (ComputeEngineGetDataCompletedEventArgs)arguments[0];
                // A handler's exception is not rethrown. It is wrapped and routed to
                // OnUnhandledError, so whoever delivers the completion is not interrupted.
                try
                {
                    _GetDataCompleted(this, e);
                }
                catch (Exception x)
                {
                    OnUnhandledError(new ComputeEngineUnhandledErrorEventArgs(x));
                }
            }
        }
    }
}
