using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    public sealed partial class DataSetRefCollection : IEnumerable<DataSetRef>, IEquatable<DataSetRefCollection>
    {
        /// <summary>
        /// Holds one reference per data set of the owning worklist entry; the reference at position
        /// n must have Index n, which CheckObject enforces.
        /// </summary>
        private List<DataSetRef> _List;
        private Protocol _Owner;

        /// <summary>
        /// Gets the number of data set references in this collection.
        /// </summary>
        public int Count { get { return _List.Count; } }

        /// <summary>
        /// Gets the default data set reference.
        /// </summary>
        public DataSetRef Default
        {
            get
            {
                // Throws if the list has drifted from the data set count or its indexes, rather
                // than returning a stale default.
                CheckObject();
                return _List[0];
            }
        }

        /// <summary>
        /// The worklist entry's child count, but never less than 1, so an entry with no children
        /// still has one reference at index 0. With 3 children this is 3; with none it is 1.
        /// </summary>
        private int DataSetCount
        {
            get
            {
                WorklistEntry entry = (_Owner != null ? _Owner.Owner : null);
                return Math.Max(1, entry == null ? 0 : entry.Children.Count);
            }
        }

        /// <summary>
        /// Gets the protocol that owns this collection.
        /// </summary>
        public Protocol Owner { get { return _Owner; } }

        /// <summary>
        /// Determines whether this collection's logical value is the same as
        /// another's.
        /// </summary>
        public bool Equals(DataSetRefCollection other)
        {
            // Compares only the counts, so two collections with the same number of references are
            // equal whatever protocol owns them.
            return other != null && _List.Count == other._List.Count;
        }

        /// <summary>
        /// Determines whether this collection's logical value is the same as
        /// another's.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as DataSetRefCollection);
        }

        /// <summary>
        /// Returns the data set reference that corresponds to the given index,
        /// if any.
        /// </summary>
        /// <param name="index">The data set reference index.</param>
        /// <returns>
        /// The requested data set reference, or <see langword="null"/> if
        /// none exists.
        /// </returns>
        public DataSetRef Find(int index)
        {
            // An out-of-range index, negative or too large, gives null instead of throwing.
            if (index < 0 || index >= _List.Count)
            {
                return null;
            }

            return _List[index];
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An enumerator that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<DataSetRef> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes the count alone, matching Equals.
            return _List.Count.GetHashCode();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            return Invariant.Format("Count = {0}", _List.Count);
        }
    }
}
