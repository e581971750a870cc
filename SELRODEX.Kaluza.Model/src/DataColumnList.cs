namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using SELRODEX.Kaluza.Core;

    /// <summary>
    /// Represents a metadata collection of parameter data
    /// </summary>
    public sealed class DataColumnList : IEquatable<DataColumnList>, IEnumerable<DataColumn>, IReadOnlyCollectionSource<DataColumn>
    {
        /// <summary>
        /// Create a new instance.
        /// </summary>
        /// <param name="owner">The owner.</param>
        internal DataColumnList(DataSet owner)
        {
            _List = new List<DataColumn>();
            _Owner = owner;
        }

        /// <summary>
        /// Return a list of columns that can be used for displaying data. This excludes disabled columns.
        /// </summary>
        /// <value>The available parameters.</value>
        public IEnumerable<DataColumn> AvailableParameters
        {
            get
            {
                // Hidden columns are still listed here; only Disabled columns are excluded.
                return _List.Where(c => c.State != DataColumnState.Disabled);
            }
        }

        /// <summary>
        /// Gets the number of columns in the collection.
        /// </summary>
        public Int32 Count
        {
            get
            {
                return _List.Count;
            }
        }

        /// <summary>
        /// Get the column by index
        /// </summary>
        /// <param name="index">The column index</param>
        /// <value>The <see cref="DataColumn" /> with the specified index.</value>
        public DataColumn this[Int32 index]
        {
            get
            {
                return _List[index];
            }
        }

        /// <summary>
        /// Gets the engine count.
        /// </summary>
        /// <value>The engine count.</value>
        public Int32 EngineCount
        {
            get
            {
                return _EngineCount;
            }
        }

        /// <summary>
        /// gets the owner
        /// </summary>
        /// <value>The owner.</value>
        public DataSet Owner
        {
            get
            {
                return _Owner;
            }
        }

        /// <summary>
        /// Returns a read only collection object containing the parameter metadata in this list
        /// </summary>
        public ReadOnlyCollection<DataColumn> AsReadOnly()
        {
            return _List.AsReadOnly();
        }

        /// <summary>
        /// True if a parameter with the supplied name exists in the collection
        /// </summary>
        public Boolean Contains(DataColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            return ContainsName(column.Name);
        }

        /// <summary>
        /// True if a parameter with the supplied name exists in the collection
        /// </summary>
        public Boolean ContainsName(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            return _List.Any(c => c.EqualsName(name));
        }

        /// <summary>
        /// Compares this collection to another collection.
        /// </summary>
        /// <param name="other">The other collection to compare to.</param>
        public Boolean Equals(DataColumnList other)
        {
            if (other == null)
            {
                return false;
            }

            // Columns are compared in list order with DataColumn.Equals, so the same columns in a
            // different order are not equal.
            return this.SequenceEqual(other);
        }
        /// <summary>
        /// Compares this collection to another collection.
        /// </summary>
        /// <param name="obj">The other collection to compare to.</param>
        public override Boolean Equals(Object obj)
        {
            return this.Equals(obj as DataColumnList);
        }
        /// <summary>
        /// Returns an enumerator for this collection.
        /// </summary>
        public IEnumerator<DataColumn> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (this as IEnumerable<DataColumn>).GetEnumerator();
        }

        /// <summary>
        /// Gets the hash code of this collection.
        /// </summary>
        public override Int32 GetHashCode()
        {
            // XOR does not depend on order, so lists that are equal always hash equal, even though
            // Equals itself depends on order.
            return _List.Aggregate(0, (hash, next) => hash ^= next.GetHashCode());
        }

        /// <summary>
        /// Returns the index in the list that the column occupies
        /// </summary>
        public Int32 IndexOf(DataColumn column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }
            return IndexOfName(column.Name);
        }

        /// <summary>
        /// Returns the index in the list that the supplied name occupies
        /// </summary>
        public Int32 IndexOfName(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // The name is matched ignoring case; -1 means no match.
            return _List.FindIndex(c => c.EqualsName(name));
        }

        /// <summary>
        /// Gets the low column.
        /// </summary>
        /// <value>The low column.</value>
        internal Int32 LowCol
        {
            get
            {
                // The map is built on demand, so LowCol and HighCol always reflect the latest
                // UpdateEngine.
                BuildEngineMap();
                return _LowCol;
            }
        }

        /// <summary>
        /// Gets the high column.
        /// </summary>
        /// <value>The high column.</value>
        internal Int32 HighCol
        {
            get
            {
                BuildEngineMap();
                return _HighCol;
            }
        }

        /// <summary>
        /// Add a new column
        /// </summary>
        /// <param name="name">The column name</param>
        public DataColumn Add(String name)
        {
            // The duplicate check ignores case, the same rule the Name setter uses.
            var error = CanAdd(name);
            if (error != null)
            {
                throw new KaluzaException(error);
            }
            DataColumn column = new DataColumn(this, name);
            _List.Add(column);
            // The new column is Visible, so this refresh gives it the next engine index and its $P
            // keywords.
            this.UpdateEngine();
            return column;
        }

        /// <summary>
        /// Builds the engine map.
        /// </summary>
        private void BuildEngineMap()
        {
            // The cached map is cleared by UpdateEngine and CopyTo and rebuilt here on next use.
            if (_EngineMap == null)
            {
                // Only enabled columns have an engine index. Name is a tie-breaker so the order is
                // stable.
                List<DataColumn> engineColumns = (from a in _List
                                                 where a.EngineIndex.HasValue
                                                 orderby a.EngineIndex, a.Name
                                                 select a).ToList();

                // Engine indexes must run 0, 1, 2 … without gaps. For example, indexes 0, 1, 3
                // fail at position 2.
                if (engineColumns.Select((a, n) => new {Expected = a.EngineIndex.Value, Index = n}).Any(a => a.Expected != a.Index))
                {
                    throw new NotSupportedException("bad engine index");
                }

                List<Int32> dataSetIndexes = engineColumns.Select(a => a.SourceDataSetIndex).OrderBy(a => a).Distinct().ToList();
                // All engine columns must come from one data set; an empty selection is allowed.
                if ((engineColumns.Count > 0) && (dataSetIndexes.Count() != 1))
                {
                    throw new NotSupportedException("cannot span multiple data sets");
                }

                // Position i holds the source column of engine index i. For example, enabled
                // source columns 0, 2 and 5 give {0, 2, 5}.
                _EngineMap = engineColumns.Select(c => c.SourceColumnIndex).ToArray();
                // Customized columns are dropped, so positions in this map can differ from engine
                // indexes.
                _NormalColumnEngineMap = engineColumns.Where(p => p.ColumnType != DataColumnType.Customized).Select(c => c.SourceColumnIndex).ToArray();
                // Only the first column in engine order with HighBits >= 0 is used. LowCol is its
                // source column and HighCol is its HighBits value; both are -1 when there is none.
                DataColumn column = engineColumns.FirstOrDefault(c => c.HighBits >= 0);
                _LowCol = column == null ? -1 : column.SourceColumnIndex;
                _HighCol = column == null ? -1 : column.HighBits;
            }
        }

        /// <summary>
        /// Determines whether this instance can add the specified name.
        /// </summary>
        /// <param name="name">The name.</param>
        internal KaluzaMessage CanAdd(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (ContainsName(name))
            {
                return ModelMessages.ColumnAlreadyExists(name);
            }
            return null;
        }

        /// <summary>
        /// Clear the contents of this instance
        /// </summary>
        internal void Clear()
        {
            _List.Clear();
            UpdateEngine();
        }

        /// <summary>
        /// Copies the contents of this instance to the destination.
        /// </summary>
        /// <param name="other">The destination.</param>
        internal void CopyTo(DataColumnList other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // Target columns are reused by position, and new ones are added by name only when the
            // target is shorter.
            for (Int32 i = 0; i < _List.Count; i++)
            {
                DataColumn provider = _List[i];
                if (i >= other._List.Count)
                {
                    other.Add(provider.Name);
                }
                provider.CopyTo(other[i]);
            }
            // Removing from the end keeps the remaining indexes valid while the extra target
            // columns are dropped.
            for (Int32 i = other._List.Count - 1; i >= _List.Count; i--)
            {
                other.RemoveAt(i);
            }

            // The target's cached map and high-bit columns are reset so they are rebuilt from the
            // copied columns.
            other._EngineMap = null;
            other._LowCol = -1;
            other._HighCol = -1;
            other.UpdateEngine();
        }

        /// <summary>
        /// Gets the engine map.
        /// </summary>
        /// <returns>System.Int32[].</returns>
        public Int32[] GetEngineMap()
        {
            this.BuildEngineMap();
            return _EngineMap;
        }

        /// <summary>
        /// Gets the engine map of Params data columns that are not of Engine Type customized.
        /// </summary>
        public int[] GetNormalParamEngineMap()
        {
            this.BuildEngineMap();
            return _NormalColumnEngineMap;
        }

        /// <summary>
        /// Remove a column at the given index
        /// </summary>
        /// <param name="index">The index.</param>
        internal void RemoveAt(Int32 index)
        {
            _List.RemoveAt(index);
            UpdateEngine();
        }

        /// <summary>
        /// Removes a column by name
        /// </summary>
        /// <param name="name">The name.</param>
        public void Remove(string name)
        {
            // This match is case-sensitive, unlike EqualsName. If nothing matches, the list is
            // unchanged but the metadata is still refreshed.
            var columnToRemove = _List.Where(col => col.Name.Equals(name)).FirstOrDefault();
            _List.Remove(columnToRemove);
            UpdateEngine();
        }

        /// <summary>
        /// Updates the metadata that the engines use 
        /// </summary>
        internal void UpdateEngine()
        {
            MetadataCollection metadata = _Owner.Metadata;
            // All parameter keywords are removed first so keywords of removed or now-disabled
            // columns do not linger.
            metadata.RemoveAll(p => MetadataCollection.IsParameterKeyword(p));
            _EngineCount = 0;
            // Engine order follows the data set and source column indexes, not the position in
            // this list.
            foreach (DataColumn column in _List.OrderBy(a => a.SourceDataSetIndex).ThenBy(a => a.SourceColumnIndex))
            {
                if (column.IsEnabled)
                {
                    // Engine indexes start at 0 but keywords are numbered from 1: the first
                    // enabled column gets index 0 and $P1N, $P1S and so on.
                    column.SetEngineIndex(_EngineCount++);

                    // The $PnE keyword holds decades then base, for example "4,10" for 4 decades
                    // in base 10.
                    metadata[Invariant.Format("$P{0}E", _EngineCount)] = Invariant.Format("{0},{1}", column.LogDecades, column.LogBase);
                    metadata[Invariant.Format("$P{0}G", _EngineCount)] = Invariant.Format("{0}", column.Gain);
                    metadata[Invariant.Format("$P{0}N", _EngineCount)] = column.Name;
                    metadata[Invariant.Format("$P{0}S", _EngineCount)] = column.Description;
                    metadata[Invariant.Format("$P{0}R", _EngineCount)] = Invariant.Format("{0}", column.Range);
                    metadata[Invariant.Format("$P{0}V", _EngineCount)] = Invariant.Format("{0}", column.Voltage);
                }
                else
                {
                    column.SetEngineIndex(null);
                }
            }

            
            // The compensation size counts Normal columns in every state, including hidden and
            // disabled ones.
            var countCols = _List.Where(c => c.ColumnType == DataColumnType.Normal).Count();
            if (countCols != _Owner.SourceCompensation.Size)
            {
                _Owner.SourceCompensation.Size = countCols;
            }
            // The map is cleared so the next BuildEngineMap picks up the new engine indexes.
            _EngineMap = null;
        }

        /// <summary>
        /// Gets the engine map.
        /// </summary>
        private Int32[] _EngineMap;

        /// <summary>
        /// Gets the engine map of columns that are not customized.
        /// </summary>
        private Int32[] _NormalColumnEngineMap;

        /// <summary>
        /// Gets the engine count.
        /// </summary>
        private Int32 _EngineCount;

        /// <summary>
        /// Gets the high column.
        /// </summary>
        /// <value>The high column.</value>
        private Int32 _HighCol;

        /// <summary>
        /// Backing store for the list data structure
        /// </summary>
        private List<DataColumn> _List;

        /// <summary>
        /// Gets the low column.
        /// </summary>
        /// <value>The low column.</value>
        private Int32 _LowCol;

        /// <summary>
        /// Gets the owner.
        /// </summary>
        /// <value>The owner.</value>
        private DataSet _Owner;
    }
}
