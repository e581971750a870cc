/*
 * Holds the plots of one protocol in a dictionary keyed by plot Id and owns them. Removing a plot
 * disposes it, and disposing the container disposes every plot after the map has been cleared.
 * UpdateRequired passes the change flag on to each plot in turn. Public members throw once the
 * container is disposed, while UpdateRequired has no such check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SELRODEX.Kaluza.Compute
{
    internal class ComputeEnginePlotContainer : ComputeEngineItem, IComputeEngineContainer<IComputeEnginePlot>
    {
        #region Private Members

        /// <summary>
        /// This is the owning protocol, set once in the constructor and returned by Protocol.
        /// </summary>
        private ComputeEngineProtocol _Protocol;
        private Dictionary<int, ComputeEnginePlot> _Plots;

        #endregion

        internal ComputeEnginePlotContainer(ComputeEngineProtocol protocol)
        {
            _Protocol = protocol;
            _Plots = new Dictionary<int, ComputeEnginePlot>();
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposePlots();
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
        public virtual IComputeEnginePlot this[int identifier]
        {
            get
            {
                this.CheckNotDisposed();

                // An id that is not present throws KeyNotFoundException; use Contains first to
                // test for it.
                return _Plots[identifier];
            }
        }

        /// <inheritdoc />
        public virtual int Count
        {
            get
            {
                this.CheckNotDisposed();

                return _Plots.Count;
            }
        }

        /// <inheritdoc />
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Remove(int identifier)
        {
            this.CheckNotDisposed();

            if (!_Plots.ContainsKey(identifier))
            {
                return false;
            }

            var item = _Plots[identifier];
            // The plot is taken out of the map before it is disposed, so a Remove of the same id
            // made during that disposal returns false.
            _Plots.Remove(identifier);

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

            return _Plots.ContainsKey(identifier);
        }

        /// <inheritdoc />
        public virtual IEnumerator<IComputeEnginePlot> GetEnumerator()
        {
            this.CheckNotDisposed();

            return (from i in _Plots.Values select i).Cast<IComputeEnginePlot>().GetEnumerator();
        }

        #endregion

        internal virtual void Add(ComputeEnginePlot plot)
        {
            this.CheckNotDisposed();

            var identifier = plot.Id;
            // A plot whose Id is already present makes Dictionary.Add throw ArgumentException, and
            // nothing is replaced.
            _Plots.Add(identifier, plot);
        }

        internal void UpdateRequired([MarshalAs(UnmanagedType.U1)] bool isChanged)
        {
            // This visits the live values in dictionary order with no disposed check. An empty
            // container skips the loop, and a plot that changes the dictionary during its call
            // makes MoveNext throw.
            var enumerator = _Plots.Values.GetEnumerator();

            if (enumerator.MoveNext())
            {
                do
                {
                    enumerator.Current.UpdateRequired(isChanged);
                }
                while (enumerator.MoveNext());
            }
        }

        private void DisposePlots()
        {
            if (this.IsDisposed || _Plots.Count <= 0)
            {
                return;
            }

            // The snapshot is taken and the map cleared before any plot is disposed, so the
            // container is already empty by the time each plot's disposal runs.
            var snapshot = new List<ComputeEnginePlot>(_Plots.Count);
            snapshot.AddRange(_Plots.Values);
            _Plots.Clear();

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
