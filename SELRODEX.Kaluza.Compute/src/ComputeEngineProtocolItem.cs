/*
 * Base for items that belong to a protocol. It keeps the owning protocol and an axis container
 * created empty in the constructor, and declares the gate, axis and geometry operations that
 * subclasses implement. Errors not handled locally go up to the protocol. Marking an item for
 * update also tells the protocol it needs a reset. Disposing the item disposes its axes.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Windows;

namespace SELRODEX.Kaluza.Compute
{
    internal abstract partial class ComputeEngineProtocolItem : ComputeEngineContainerItem, IComputeEngineProtocolItem
    {
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        protected ComputeEngineProtocol _Protocol;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields")]
        protected ComputeEngineAxisContainer _Axes;

        public abstract void SetBaseGate(Int32 value);
        public abstract IComputeEngineAxis CreateAxis(Int32 index);
        public abstract void SetCenter(Point value);
        public abstract void SetOffset(Vector value);
        public abstract void SetScale(Double value);

        protected ComputeEngineProtocolItem(ComputeEngineProtocol protocol, Int32 id)
            : base(id)
        {
            _Protocol = protocol;
            _Axes = new ComputeEngineAxisContainer();
        }


        /// <summary>
        /// Unlike Axes, this getter does not check for disposal, so the owner stays reachable after
        /// the item is disposed.
        /// </summary>
        public virtual IComputeEngineProtocol Protocol
        {
            get
            {
                return _Protocol;
            }
        }

        public virtual IComputeEngineContainer<IComputeEngineAxis> Axes
        {
            get
            {
                CheckNotDisposed();
                return _Axes;
            }
        }


        internal override void OnUnhandledError(ComputeEngineUnhandledErrorEventArgs e)
        {
            base.OnUnhandledError(e);
            // The base handler runs first. The error reaches the protocol only if this item is
            // still live and no handler set Handled.
            if (!IsDisposed && !e.Handled)
            {
                _Protocol.OnUnhandledError(e);
            }
        }

        /// <summary>
        /// The protocol is flagged for reset before the base marks this item as needing an update.
        /// </summary>
        internal override void SetUpdateRequired()
        {
            _Protocol.NeedsReset();
            base.SetUpdateRequired();
        }


        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    // The axes are skipped once IsDisposed is true. Base disposal still runs in
                    // finally if disposing the axes throws.
                    if (!IsDisposed)
                    {
                        var disposable = _Axes as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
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
