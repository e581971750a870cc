/*
 * Holds the data segments of one data set in insertion order. Each segment is created through Add,
 * so it points back to this list, and the count is capped by a limit read once from application
 * settings. Clear and Dispose dispose the segments before dropping them. A null internal list
 * marks the object as disposed.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    /// <summary>
    /// Represents an ordered collection of data segments.
    /// </summary>
    public sealed class DataSegmentList : IEquatable<DataSegmentList>, IReadOnlyCollectionSource<DataSegment>, IDisposable
    {
        List<DataSegment> _List;
        DataSet _Owner;

        public int Count { get { CheckNotDisposed(); return _List.Count; } }

        public DataSegment this[int index] { get { CheckNotDisposed(); return _List[index]; } }

        /// <summary>
        /// Read once at type initialization, so later changes to the setting are not seen.
        /// </summary>
        static readonly int _MaximumCount = Properties.Settings.Default.MaximumSegmentsPerDataSet;
        public static int MaximumCount { get { return _MaximumCount; } }

        /// <summary>
        /// Gets the owning data set.
        /// </summary>
        public DataSet Owner { get { CheckNotDisposed(); return _Owner; } }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays",
            Justification = "A copy is return.")]
        public ReadOnlyCollection<DataSegment> AsReadOnly()
        {
            // List.AsReadOnly wraps the live list, so later Add or Clear calls show through the
            // returned collection.
            return _List.AsReadOnly();
        }

        /// <summary>
        /// The finalizer passes false, so segments are not disposed; only the list reference is
        /// dropped.
        /// </summary>
        ~DataSegmentList() { Dispose(false); }

        public void Dispose() 
        { 
            Dispose(true);
            GC.SuppressFinalize(this); 
        }

        public bool Equals(DataSegmentList other)
        {
            CheckNotDisposed();

            if (other == null)
            {
                return false;
            }
            other.CheckNotDisposed();

            // Compares segments pairwise in order with DataSegment.Equals, so the same segments in
            // another order are unequal.
            return Enumerable.SequenceEqual(this, other);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as DataSegmentList);
        }

        public IEnumerator<DataSegment> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        public override int GetHashCode()
        {
            CheckNotDisposed();

            // XOR ignores order, which still agrees with Equals, since lists that are equal in
            // order hash alike; an empty list hashes to 0.
            return _List.Aggregate(0, (hash, next) => hash ^= next.GetHashCode());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal DataSegment Add(string name, FileCacheItem item, int index)
        {
            CheckNotDisposed();

            // With a limit of 4, the fifth Add throws NotSupportedException and creates nothing.
            if (_List.Count >= _MaximumCount)
            {
                throw new NotSupportedException();
            }
            
            var segment = new DataSegment(this, name, item, index);
               
            _List.Add(segment);
            return segment;
        }

        void CheckNotDisposed()
        {
            if (_List == null)
            {
                throw new ObjectDisposedException("DataSegmentList");
            }
        }

        internal void Clear()
        {
            CheckNotDisposed();
            // Segments are disposed before removal so their open readers are closed.
            DisposeAll();
            _List.Clear();
        }

        internal void CopyTo(DataSegmentList other)
        {
            CheckNotDisposed();

            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            other.CheckNotDisposed();

            // The target is emptied and then rebuilt through its own Add, so each new segment is
            // owned by the target and the count limit applies; the segment CopyTo then brings over
            // the bounds.
            other._List.Clear();
            foreach (var s in _List)
            {
                s.CopyTo(other.Add(s.Name, s.CacheItem, s.DataIndex));
            }
        }

        internal DataSegmentList(DataSet owner)
        {
            _List = new List<DataSegment>();
            _Owner = owner;
        }

        void DisposeAll()
        {
            if (_List != null)
            {
                _List.ForEach(s => s.Dispose());
            }
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeAll();
            }
            _List = null;
        }
    }
}
