using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Represents a list of gates in the approximate order that they
    /// were drawn.
    /// </summary>
    public sealed partial class GateHistoryList : IEnumerable<Gate>, IReadOnlyCollectionSource<Gate>, IEquatable<GateHistoryList>
    {
        /// <summary>
        /// Most recent gate first; each gate appears at most once, found by reference identity.
        /// </summary>
        private List<Gate> _List;
        private Protocol _Owner;

        /// <summary>
        /// Gets the number of items in this list.
        /// </summary>
        public int Count { get { return _List.Count; } }

        /// <summary>
        /// Gets the owning protocol.
        /// </summary>
        public Protocol Owner { get { return _Owner; } }

        /// <summary>
        /// Gets the value of an item in this list.
        /// </summary>
        /// <param name="index">The zero-based index of the item.</param>
        /// <returns>The value of the item.</returns>
        public Gate this[int index]
        {
            get { return _List[index]; }
            internal set { _List[index] = value; }
        }

        /// <summary>
        /// Adds a gate to the beginning of this list.
        /// </summary>
        /// <param name="gate">The gate to add.</param>
        /// <exception cref="System.ArgumentNullException">
        /// gate is <languageKeyword>null</languageKeyword>.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// gate does not belong to the same protocol as this list.
        /// </exception>
        public void Add(Gate gate)
        {
            if (gate == null)
            {
                throw new ArgumentNullException("gate");
            }

            // A gate from another protocol is rejected, so the history only ever holds gates of
            // its own protocol.
            if (!_Owner.OwnsGate(gate))
            {
                throw new ArgumentException("gate does not belong to the same protocol as this list");
            }

            // Removes any earlier entry before putting the gate in front, so drawing it again
            // moves it up rather than duplicating it.
            _List.RemoveAll(g => g == gate);
            _List.Insert(0, gate);
        }

        /// <summary>
        /// Gets a read-only wrapper around this list.
        /// </summary>
        /// <returns>
        /// A read-only wrapper around this list.
        /// </returns>
        public ReadOnlyCollection<Gate> AsReadOnly()
        {
            return _List.AsReadOnly();
        }

        /// <summary>
        /// Removes all items from this list.
        /// </summary>
        public void Clear()
        {
            _List.Clear();
        }

        /// <summary>
        /// Determines whether a given gate belongs to this collection.
        /// </summary>
        /// <param name="gate">The gate to search for.</param>
        /// <returns>
        /// <languageKeyword>true</languageKeyword> if gate belongs
        /// to this collection; otherwise, <languageKeyword>false</languageKeyword>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// gate is <languageKeyword>null</languageKeyword>.
        /// </exception>
        public bool Contains(Gate gate)
        {
            if (gate == null)
            {
                throw new ArgumentNullException("gate");
            }

            return _List.Contains(gate);
        }

        /// <summary>
        /// Copies all items in this instance to another instance.
        /// </summary>
        /// <param name="other">The instance to copy the items to.</param>
        /// <exception cref="System.ArgumentNullException">
        /// other is <languageKeyword>null</languageKeyword>.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// At least one item in other does not exist in the target
        /// protocol.
        /// </exception>
        public void CopyTo(GateHistoryList other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // The target is cleared before any lookup, so a missing gate leaves it partly filled
            // when the exception is thrown.
            other._List.Clear();

            foreach (Gate gate in _List)
            {
                // Gates are matched in the target protocol by data set index and name, not by
                // reference; an index the target lacks gives a null reference for Find.
                DataSetRef dataSetRef = other.Owner.DataSetRefs.Find(gate.DataSetRef.Index);
                Gate g = other.Owner.Gates.Find(dataSetRef, gate.Name);

                if (g == null)
                {
                    throw new ArgumentException("gate does not exist in target protocol");
                }

                other._List.Add(g);
            }
        }

        /// <summary>
        /// Determines whether this instance's logical value is the same as
        /// another's.
        /// </summary>
        /// <param name="other">The instance to be tested for equality.</param>
        /// <returns>
        /// <languageKeyword>true</languageKeyword> if the object holds the same
        /// values; <languageKeyword>false</languageKeyword> if the object is
        /// <languageKeyword>null</languageKeyword> or holds different values.
        /// </returns>
        public bool Equals(GateHistoryList other)
        {
            if (other == null)
            {
                return false;
            }

            // Equal only when both hold the same gates in the same order.
            return this.SequenceEqual(other);
        }

        /// <summary>
        /// Determines whether this instance's logical value is the same as
        /// another's.
        /// </summary>
        /// <param name="obj">The object to be tested for equality.</param>
        /// <returns>
        /// <languageKeyword>true</languageKeyword> if the object holds the same
        /// values; <languageKeyword>false</languageKeyword> if the object is
        /// <languageKeyword>null</languageKeyword>, is not the same type, or
        /// holds different values.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as GateHistoryList);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An enumerator that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<Gate> GetEnumerator()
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
            int hash = 0;

            for (int index = 0; index < _List.Count; ++index)
            {
                // The position is ORed into each gate's hash, so order affects the result; for an
                // empty list the hash is 0.
                hash ^= index | _List[index].GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Removes the first copy of an item from this collection, if it exists.
        /// </summary>
        /// <param name="gate">The item to remove.</param>
        /// <returns>
        /// <languageKeyword>true</languageKeyword> if the item was removed;
        /// otherwise, <languageKeyword>false</languageKeyword>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">
        /// gate is <languageKeyword>null</languageKeyword>.
        /// </exception>
        /// <remarks>
        /// This method searches for the first copy of the given item using an
        /// identity comparison. If it is found, the item is removed and true is
        /// returned; otherwise, false is returned to indicate that the item was
        /// not in the collection.
        /// </remarks>
        public bool Remove(Gate gate)
        {
            if (gate == null)
            {
                throw new ArgumentNullException("gate");
            }

            return (_List.RemoveAll(g => g == gate) > 0);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Count = ");
            sb.Append(_List.Count);

            return sb.ToString();
        }

        /// <summary>                
        /// Adds a gate to the end of this list, removing any earlier copy of it.
        /// </summary>                
        internal void AddAtEnd(Gate gate)
        {
            // Same rule as Add, but appends at the end, which suits building the list in order
            // from oldest to newest.
            _List.RemoveAll(g => g == gate);
            _List.Add(gate);
        }

        internal GateHistoryList(Protocol owner)
        {
            _List = new List<Gate>();
            _Owner = owner;
        }
    }
}
