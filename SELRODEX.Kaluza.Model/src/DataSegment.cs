/*
 * Describes one data set inside a cached FCS file and reads its events row by row into a caller's
 * array. The first read lazily opens a Core.FcsFile and checks that its EventIndex matches
 * DataIndex. The reader then stays open, so successive Read calls continue where the last one
 * stopped, until Rewind or CopyTo closes it. Lower and upper bounds per parameter index are kept
 * in two dictionaries. A null cache item marks the segment as disposed, and most members check for
 * it first.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Represents an contiguous ordered stream data from a data set.
    /// </summary>
    public sealed class DataSegment : IEquatable<DataSegment>, IDisposable
    {
        /// <summary>
        /// Set only as a side effect of reading EventCount, so GetProtocolData returns null until
        /// that property has been read at least once.
        /// </summary>
        byte[] _Protocol;
        /// <summary>
        /// Also serves as the disposed flag: Dispose sets it to null, and CheckNotDisposed throws
        /// when it is null.
        /// </summary>
        FileCacheItem _CacheItem;
        int _DataIndex;
        /// <summary>
        /// Opened on demand and kept between Read calls, so its position is the read cursor; null
        /// means the next read opens a new reader.
        /// </summary>
        Core.FcsFile _FcsFile;
        Dictionary<int, double> _LowerBounds;
        string _Name;
        DataSegmentList _Owner;
        Dictionary<int, double> _UpperBounds;

        internal FileCacheItem CacheItem { get { CheckNotDisposed(); return _CacheItem; } }

        /// <summary>
        /// Gets the index into the file at which the data segment begins.
        /// </summary>
        public int DataIndex { get { CheckNotDisposed(); return _DataIndex; } }

        internal Core.FcsFile FcsFile { get { CheckNotDisposed(); OpenAsNeeded(); return _FcsFile; } }

        /// <summary>
        /// Gets the total number of events contained in the FCS file associated with
        /// this segment.
        /// </summary>
        public int EventCount
        {
            get
            {
                // Opens a separate reader on each call, independent of the cached one, so the Read
                // position is untouched; the using block disposes it before returning.
                CheckNotDisposed();
                using (var fcsFile = new Core.FcsFile(_CacheItem.FullName))
                {
                    // This is the only place the value returned by GetProtocolData is assigned.
                    _Protocol = fcsFile.GetProtocolData();
                    return (int)fcsFile.EventCount;
                }
            }
        }

        /// <summary>
        /// Gets the total protocol data associated with
        /// this segment.
        /// </summary>
        public byte[] GetProtocolData()
        {
            return _Protocol;
        }

        /// <summary>
        /// Gets the full path for file of the FCS file associated with this segment.
        /// </summary>
        public string FileName
        {
            get
            {
                CheckNotDisposed();

                return _CacheItem.FullName;
            }
        }

        /// <summary>
        /// Gets the name of the data segment.
        /// </summary>
        public string Name
        {
            get
            {
                CheckNotDisposed();
                return _Name;
            }
            set
            {
                CheckNotDisposed();
                _Name = value;
            }
        }

        /// <summary>
        /// Gets the owning data segment list.
        /// </summary>
        public DataSegmentList Owner
        {
            get
            {
                CheckNotDisposed();
                return _Owner;
            }
        }

        ~DataSegment() { Dispose(false); }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region IEquatable<DataSegment> Members

        /// <summary>
        /// Identity is the cache item, data index and name; bounds and the open reader are ignored,
        /// so a segment filled by CopyTo compares equal to its source.
        /// </summary>
        public bool Equals(DataSegment other)
        {
            if (other == null)
            {
                return false;
            }

            return
                object.Equals(_CacheItem, other._CacheItem) &&
                object.Equals(_DataIndex, other._DataIndex) &&
                object.Equals(_Name, other._Name);
        }
        public override bool Equals(object obj)
        {
            return Equals(obj as DataSegment);
        }
        public override int GetHashCode()
        {
            // XORs the same three fields Equals compares, with a null name contributing 0, so
            // equal segments hash alike.
            return
                _CacheItem.GetHashCode() ^
                _DataIndex.GetHashCode() ^
                ((_Name == null) ? 0 : _Name.GetHashCode());
        }

        #endregion

        /// <summary>
        /// Reports instead of throwing: returns the exception to raise, or null when the value is
        /// non-null, non-empty, has no surrounding whitespace and Path.GetFullPath accepts it; "
        /// a.fcs" fails at the Trim comparison.
        /// </summary>
        public static Exception IsValidFileName(string value)
        {
            if (value == null)
            {
                return new ArgumentNullException("value");
            }

            if (value.Length == 0)
            {
                return new ArgumentException("value is empty");
            }

            if (value != value.Trim())
            {
                return new ArgumentException("value contains leading or trailing whitespace");
            }

            try
            {
                Path.GetFullPath(value);
            }
            catch (Exception e)
            {
                return new ArgumentException("path is invalid", e);
            }

            return null;
        }

        public override string ToString()
        {
            // A name "Tube 1" over a cache item named "x.fcs" gives "Tube 1 (x.fcs)"; a null name
            // prints as "(null)".
            return Core.Invariant.Format("{0} ({1})", _Name ?? "(null)", _CacheItem.Name);
        }

        void CheckNotDisposed()
        {
            if (_CacheItem == null)
            {
                throw new ObjectDisposedException("DataSegment");
            }
        }

        internal void ClearLowerBounds()
        {
            _LowerBounds.Clear();
        }

        internal void ClearUpperBounds()
        {
            _UpperBounds.Clear();
        }

        /// <summary>
        /// The bound dictionaries are copied into new instances, so later edits on either segment
        /// stay separate; the target keeps its own owner.
        /// </summary>
        internal void CopyTo(DataSegment other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            other._CacheItem = _CacheItem;
            other._DataIndex = _DataIndex;
            other._LowerBounds = new Dictionary<int, double>(_LowerBounds);
            other._Name = _Name;
            other._UpperBounds = new Dictionary<int, double>(_UpperBounds);

            // The target's open reader belongs to its old file, so it is closed and the next read
            // opens the newly assigned one.
            if (other._FcsFile != null)
            {
                other._FcsFile.Dispose();
                other._FcsFile = null;
            }
        }

        internal DataSegment(DataSegmentList owner, string name, FileCacheItem item, int index)
        {
            _CacheItem = item;
            _DataIndex = index;
            _LowerBounds = new Dictionary<int, double>();
            _Name = name;
            _Owner = owner;
            _UpperBounds = new Dictionary<int, double>();
        }

        /// <summary>
        /// Only the explicit path, not the finalizer, disposes the reader; both paths clear the
        /// cache item, which makes checked members throw ObjectDisposedException.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing && _FcsFile != null)
            {
                _FcsFile.Dispose();
                _FcsFile = null;
            }

            _CacheItem = null;
        }

        internal double GetLowerBound(int index)
        {
            var value = 0.0;
            // An unset parameter has a lower bound of 0.0.
            if (!_LowerBounds.TryGetValue(index, out value))
            {
                value = 0.0;
            }

            return value;
        }

        internal IEnumerable<KeyValuePair<int, double>> GetLowerBounds { get { return _LowerBounds; } }

        internal double GetUpperBound(int index)
        {
            var value = double.MaxValue;
            // On a miss TryGetValue writes 0.0, so this branch restores double.MaxValue as the
            // unset upper bound.
            if (!_UpperBounds.TryGetValue(index, out value))
            {
                value = double.MaxValue;
            }

            return value;
        }

        internal IEnumerable<KeyValuePair<int, double>> GetUpperBounds { get { return _UpperBounds; } }

        internal void OpenAsNeeded()
        {
            if (_FcsFile == null)
            {
                _FcsFile = new Core.FcsFile(_CacheItem.FullName);
                // Checks that the opened file sits on this segment's data set; on a mismatch Read
                // throws before any row is written.
                if (_FcsFile.EventIndex != _DataIndex)
                {
                    throw new InvalidDataException("file does not have enough data sets");
                }
            }
        }

        internal int Read(int[] map, double[,] values, int index)
        {
            // Passing -1 for hi disables pairing, because the hi >= 0 test fails.
            return Read(map, values, index, -1, -1);
        }

        internal int Read(int[] map, double[,] values, int index, int lo, int hi)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            CheckNotDisposed();

            OpenAsNeeded();

            // Each map entry names the file parameter read into that column, so values needs at
            // least map.Length columns; rows are filled from index to the array's last row.
            if (values.GetUpperBound(1) + 1 < map.Length)
            {
                throw new ArgumentException("values is not large enough to contain all columns");
            }

            var count = 0;
            // Each row consumes one event; the loop stops at the last row or when the reader has
            // no more events, and the returned count is the number of rows written.
            for (var row = index; row <= values.GetUpperBound(0); ++row)
            {
                if (!_FcsFile.Read())
                {
                    break;
                }

                for (var col = 0; col < map.Length; ++col)
                {
                    // A column mapped to lo, with hi non-negative and below map.Length, receives
                    // lo and hi combined as hi's value times hi's range plus lo's value: lo 5, hi
                    // 2, range 65536 give 2*65536+5 = 131077.
                    if (map[col] == lo && hi >= 0 && hi < map.Length)
                    {
                        // Treat as single measurement
                        var loVal = (uint)_FcsFile.GetValue(lo);
                        var hiVal = (uint)_FcsFile.GetValue(hi);
                        var hibits = _FcsFile.GetParameterRange(hi);
                        var val = hiVal * hibits + loVal;
                        values[row, col] = val;
                    }
                    else
                    {
                        values[row, col] = _FcsFile.GetValue(map[col]);
                    }
                }
                count++;
            }

            return count;
        }

        /// <summary>
        /// Dropping the reader makes the next Read open a new one instead of continuing from the
        /// old position.
        /// </summary>
        internal void Rewind()
        {
            CheckNotDisposed();

            if (_FcsFile != null)
            {
                _FcsFile.Dispose();
                _FcsFile = null;
            }
        }

        internal void SetLowerBound(int index, double value)
        {
            _LowerBounds[index] = value;
        }

        internal void SetUpperBound(int index, double value)
        {
            _UpperBounds[index] = value;
        }
    }
}
