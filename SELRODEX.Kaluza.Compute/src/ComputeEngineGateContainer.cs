/*
 * Holds the gates of one protocol in a dictionary keyed by gate Id and owns them, disposing a gate
 * when it is removed and every gate when the container is disposed. UpdateRequired passes a change
 * flag on to each gate. GetInputGateFor looks up the gate that a given gate takes its input from
 * and falls back to Ungated. The public members check for disposal first, but UpdateRequired and
 * GetInputGateFor do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SELRODEX.Kaluza.Compute
{
    internal class ComputeEngineGateContainer : ComputeEngineItem, IComputeEngineContainer<IComputeEngineGate>
    {
        #region Private Members

        /// <summary>
        /// This is the owning protocol, set once in the constructor and returned unchanged by
        /// Protocol.
        /// </summary>
        private ComputeEngineProtocol _Protocol;
        private Dictionary<int, ComputeEngineGate> _Gates;

        #endregion

        internal ComputeEngineGateContainer(ComputeEngineProtocol protocol)
        {
            _Protocol = protocol;
            _Gates = new Dictionary<int, ComputeEngineGate>();
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeGates();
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

        #region IComputeEngineCollection Members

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
        public virtual IComputeEngineGate this[int identifier]
        {
            get
            {
                this.CheckNotDisposed();

                // An unknown id throws KeyNotFoundException; GetInputGateFor is the lookup that
                // tolerates unknown ids.
                return _Gates[identifier];
            }
        }

        /// <inheritdoc />
        public virtual int Count
        {
            get
            {
                this.CheckNotDisposed();

                return _Gates.Count;
            }
        }

        /// <inheritdoc />
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Remove(int identifier)
        {
            this.CheckNotDisposed();

            if (!_Gates.ContainsKey(identifier))
            {
                return false;
            }

            var item = _Gates[identifier];
            // The gate leaves the map before Dispose, so it can no longer be reached through the
            // container during its own disposal.
            _Gates.Remove(identifier);

            if (item != null)
            {
                item.Dispose();
            }

            return true;
        }

        /// <inheritdoc />
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Contains(int identifier)
        {
            this.CheckNotDisposed();

            return _Gates.ContainsKey(identifier);
        }

        /// <inheritdoc />
        public virtual IEnumerator<IComputeEngineGate> GetEnumerator()
        {
            this.CheckNotDisposed();

            return (from i in _Gates.Values select i).Cast<IComputeEngineGate>().GetEnumerator();
        }

        #endregion

        internal virtual void Add(ComputeEngineGate gate)
        {
            this.CheckNotDisposed();

            var identifier = gate.Id;
            // A duplicate Id makes Dictionary.Add throw ArgumentException, and the existing gate
            // stays registered.
            _Gates.Add(identifier, gate);
        }

        internal void UpdateRequired([MarshalAs(UnmanagedType.U1)] bool isChanged)
        {
            // This walks the live values without a disposed check. An empty container makes no
            // calls, and changing the dictionary during the walk makes the enumerator throw.
            var enumerator = _Gates.Values.GetEnumerator();

            if (enumerator.MoveNext())
            {
                do
                {
                    enumerator.Current.UpdateRequired(isChanged);
                }
                while (enumerator.MoveNext());
            }
        }

        internal int GetInputGateFor(int gateId)
        {
            int inputGateId;

            // For example, if gate 5 has InputGate 2, the result is 2, and an unknown gate id
            // returns Ungated instead of throwing.
            if (_Gates.ContainsKey(gateId))
            {
                inputGateId = _Gates[gateId].InputGate;
            }
            else
            {
                inputGateId = ComputeEngineConstants.Ungated;
            }

            return inputGateId;
        }

        private void DisposeGates()
        {
            if (this.IsDisposed || _Gates.Count <= 0)
            {
                return;
            }

            // The values are copied, then the dictionary is cleared, then the gates are disposed,
            // so disposing one gate cannot change the collection being iterated.
            var snapshot = new List<ComputeEngineGate>(_Gates.Count);
            snapshot.AddRange(_Gates.Values);
            _Gates.Clear();

            foreach (var item in snapshot)
            {
                if (item != null)
                {
                    item.Dispose();
                }
            }
        }
    }
}
