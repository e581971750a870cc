/*
 * Keeps an engine's analyses in a dictionary keyed by each analysis's Id and owns them, so
 * removing an analysis or disposing the container disposes the analyses. Each public member first
 * checks that the container itself is not disposed. Disposal copies the values and clears the
 * dictionary before disposing the items, so the map is already empty while their disposal runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SELRODEX.Kaluza.Compute
{
    internal class ComputeEngineAnalysisContainer : ComputeEngineItem, IComputeEngineContainer<IComputeEngineAnalysis>
    {
        private Dictionary<int, ComputeEngineAnalysis> _Analyses = new Dictionary<int, ComputeEngineAnalysis>();

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeAnalyses();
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

        #region IComputeEngineCollection<IComputeEngineAnalysis> Members

        /// <inheritdoc />
        public virtual IComputeEngineAnalysis this[int identifier]
        {
            get
            {
                this.CheckNotDisposed();

                // A missing id throws KeyNotFoundException from the dictionary instead of
                // returning null.
                return _Analyses[identifier];
            }
        }

        /// <inheritdoc />
        public virtual int Count
        {
            get
            {
                this.CheckNotDisposed();

                return _Analyses.Count;
            }
        }

        /// <inheritdoc />
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Remove(int identifier)
        {
            this.CheckNotDisposed();

            if (!_Analyses.ContainsKey(identifier))
            {
                return false;
            }

            // The entry leaves the map before the analysis is disposed, so any lookup made during
            // that disposal no longer finds it, and a second Remove of the same id returns false.
            var item = _Analyses[identifier];
            _Analyses.Remove(identifier);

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

            return _Analyses.ContainsKey(identifier);
        }

        /// <inheritdoc />
        public virtual IEnumerator<IComputeEngineAnalysis> GetEnumerator()
        {
            this.CheckNotDisposed();

            // This enumerates the live dictionary values, so adding or removing analyses while
            // iterating makes the enumerator throw.
            return (from i in _Analyses.Values select i).Cast<IComputeEngineAnalysis>().GetEnumerator();
        }

        #endregion

        internal virtual void Add(ComputeEngineAnalysis analysis)
        {
            this.CheckNotDisposed();

            var identifier = analysis.Id;
            // Adding a second analysis with an existing Id throws ArgumentException and leaves the
            // first one in place.
            _Analyses.Add(identifier, analysis);
        }

        private void DisposeAnalyses()
        {
            if (this.IsDisposed || _Analyses.Count <= 0)
            {
                return;
            }

            // The values are copied and the dictionary cleared first, so an analysis that removes
            // itself during Dispose finds nothing and does not disturb the loop.
            var snapshot = _Analyses.Values.ToArray();
            _Analyses.Clear();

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
