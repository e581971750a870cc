/*
 * An ordered list of gates with a name-to-gate dictionary, using Gate.NameComparer, that is built
 * on the first Find. While the dictionary exists, Add, Insert, Remove and RemoveAt keep it in step
 * with the list. Replacing an element through the indexer, or calling InvalidateIndex, discards it
 * to be rebuilt later. Because the dictionary is keyed by the name a gate had when it was indexed,
 * a rename must be followed by InvalidateIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    internal class OrderedGateCollection : IList<Gate>
    {
        private static readonly IEqualityComparer<string> _Comparer = Gate.NameComparer;
        private Dictionary<string, Gate> _Index;
        private List<Gate> _List = new List<Gate>();

        public int Count
        {
            get { return _List.Count; }
        }

        public Gate this[int index]
        {
            get { return _List[index]; }
            set
            {
                // The replaced gate's name would otherwise stay in the index as a key.
                _Index = null;
                _List[index] = value;
            }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// With the index built, a name already present throws from Dictionary.Add before the list
        /// changes. Without the index, the duplicate is accepted and ToDictionary throws on the
        /// next Find.
        /// </summary>
        public void Add(Gate item)
        {
            if (_Index != null)
            {
                _Index.Add(item.Name, item);
            }
            _List.Add(item);
        }

        public void Clear()
        {
            if (_Index != null)
            {
                _Index.Clear();
            }
            _List.Clear();
        }

        public bool Contains(Gate item)
        {
            return _List.Contains(item);
        }

        public void CopyTo(Gate[] array, int arrayIndex)
        {
            _List.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Builds the index on first use and returns null for an unknown name.
        /// </summary>
        public Gate Find(string name)
        {
            if (_Index == null)
            {
                _Index = _List.ToDictionary(a => a.Name, _Comparer);
            }
            Gate gate = null;
            if (!(_Index.TryGetValue(name, out gate)))
            {
                gate = null;
            }
            return gate;
        }

        public IEnumerator<Gate> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        public int IndexOf(Gate item)
        {
            return _List.IndexOf(item);
        }

        public void Insert(int index, Gate item)
        {
            if (_Index != null)
            {
                _Index.Add(item.Name, item);
            }
            _List.Insert(index, item);
        }

        public void InvalidateIndex()
        {
            _Index = null;
        }

        public bool Remove(Gate item)
        {
            if (_Index != null)
            {
                _Index.Remove(item.Name);
            }
            return _List.Remove(item);
        }

        public void RemoveAt(int index)
        {
            if (_Index != null)
            {
                // Reads the name before removing the element, because after removal the same index
                // refers to the next gate.
                _Index.Remove(_List[index].Name);
            }
            _List.RemoveAt(index);
        }
    }
}
