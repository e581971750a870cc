/*
 * Holds the statistics objects of one protocol in a dictionary keyed by Id and owns them. Removing
 * an entry disposes it, and disposing the container clears the map first and then disposes every
 * entry. UpdateRequired passes the change flag on to each statistics object. Every public member
 * checks that the container is not disposed, while the internal UpdateRequired does not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SELRODEX.Kaluza.Compute
{
    internal class ComputeEngineStatisticsContainer : ComputeEngineItem, IComputeEngineContainer<IComputeEngineStatistics>
    {
        #region Private Members

        /// <summary>
        /// This is the protocol these statistics belong to, fixed in the constructor and returned
        /// by Protocol.
        /// </summary>
        private ComputeEngineProtocol _Protocol;
        private Dictionary<int, ComputeEngineStatistics> _Statistics;

        #endregion

        internal ComputeEngineStatisticsContainer(ComputeEngineProtocol protocol)
        {
            _Protocol = protocol;
            _Statistics = new Dictionary<int, ComputeEngineStatistics>();
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeStatistics();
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

        #region ICollection<IComputeEngineStatistics> Members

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
        public virtual IComputeEngineStatistics this[int identifier]
        {
            get
            {
                this.CheckNotDisposed();

                // A missing id surfaces as the dictionary's KeyNotFoundException, not as null.
                return _Statistics[identifier];
            }
        }

        /// <inheritdoc />
        public virtual int Count
        {
            get
            {
                this.CheckNotDisposed();

                return _Statistics.Count;
            }
        }

        /// <inheritdoc />
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool Remove(int identifier)
        {
            this.CheckNotDisposed();

            if (!_Statistics.ContainsKey(identifier))
            {
                return false;
            }

            var item = _Statistics[identifier];
            // The entry is removed before Dispose runs on it, so code that runs during that
            // disposal no longer sees it in the container.
            _Statistics.Remove(identifier);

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

            return _Statistics.ContainsKey(identifier);
        }

        /// <inheritdoc />
        public virtual IEnumerator<IComputeEngineStatistics> GetEnumerator()
        {
            this.CheckNotDisposed();

            // This iterates the live values, so adding or removing statistics before the
            // enumeration ends makes it throw.
            return (from i in _Statistics.Values select i).Cast<IComputeEngineStatistics>().GetEnumerator();
        }

        #endregion

        internal virtual void Add(ComputeEngineStatistics statistics)
        {
            this.CheckNotDisposed();

            var identifier = statistics.Id;
            // Adding an Id that is already present throws ArgumentException from the dictionary
            // and keeps the original entry.
            _Statistics.Add(identifier, statistics);
        }

        internal void UpdateRequired([MarshalAs(UnmanagedType.U1)] bool isChanged)
        {
            // There is no disposed check here. With no statistics the first MoveNext is false and
            // nothing is called, and each present entry receives the same isChanged value.
            var enumerator = _Statistics.Values.GetEnumerator();

            if (enumerator.MoveNext())
            {
                do
                {
                    enumerator.Current.UpdateRequired(isChanged);
                }
                while (enumerator.MoveNext());
            }
        }

        private void DisposeStatistics()
        {
            if (this.IsDisposed || _Statistics.Count <= 0)
            {
                return;
            }

            // The values are copied into a list sized to the current count, and the dictionary is
            // cleared before the entries are disposed, so their disposal cannot alter what is
            // being iterated.
            var snapshot = new List<ComputeEngineStatistics>(_Statistics.Count);
            snapshot.AddRange(_Statistics.Values);
            _Statistics.Clear();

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
