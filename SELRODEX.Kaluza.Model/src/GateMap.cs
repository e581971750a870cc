/*
 * Indexes gates by data set reference, with each reference mapping to an OrderedGateCollection
 * that keeps the gates in insertion order. The two Before methods expect to run while the gate
 * still carries its old name or reference. They return false when the new value would clash with
 * another gate's name under the same reference; otherwise they re-file the gate or invalidate the
 * cached name lookups. A set of every gate name across all references is built lazily and
 * discarded after renames and removals. Equality and hashing depend on the order in which gates
 * are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    internal class GateMap : IEquatable<GateMap>
    {
        private Dictionary<DataSetRef, OrderedGateCollection> _Map;
        private HashSet<string> _Names;

        /// <summary>
        /// Sums the sizes of all collections, one pass over the references.
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                foreach (var kv in _Map)
                {
                    count += kv.Value.Count;
                }
                return count;
            }
        }

        /// <summary>
        /// Yields reference by reference in dictionary enumeration order, and within each reference
        /// in collection order.
        /// </summary>
        public IEnumerable<Gate> Gates
        {
            get
            {
                foreach (var kv in _Map)
                {
                    foreach (var g in kv.Value)
                    {
                        yield return g;
                    }
                }
            }
        }

        /// <summary>
        /// Built on demand with Gate.NameComparer and returned as the live cache. A name used under
        /// two references appears only once.
        /// </summary>
        public HashSet<string> Names
        {
            get
            {
                if (_Names == null)
                {
                    RebuildNames();
                }
                return _Names;
            }
        }

        public GateMap()
        {
            _Map = new Dictionary<DataSetRef, OrderedGateCollection>();
        }

        /// <summary>
        /// No duplicate check is made here. If the collection's index is already built,
        /// OrderedGateCollection.Add throws on a name that is already present.
        /// </summary>
        public void Add(Gate gate)
        {
            var collection = FindOrderedCollection(gate.DataSetRef);
            if (collection == null)
            {
                collection = new OrderedGateCollection();
                _Map[gate.DataSetRef] = collection;
            }
            collection.Add(gate);
            if (_Names != null)
            {
                _Names.Add(gate.Name);
            }
        }

        /// <summary>
        /// gate.DataSetRef still holds the old reference when this runs. On a clash it returns
        /// false and changes nothing. Otherwise the gate is appended to the end of the target
        /// collection; if ds is the current reference, this simply moves the gate to the end. A
        /// source collection left empty stays in the map.
        /// </summary>
        public bool BeforeDataSetRefChange(Gate gate, DataSetRef ds)
        {
            {
                var ocd = FindOrderedCollection(ds);
                if (ocd != null)
                {
                    var dupgate = ocd.Find(gate.Name);
                    if ((dupgate != null) && (dupgate != gate))
                    {
                        return false;
                    }
                }
            }
            {
                var coc = FindOrderedCollection(gate.DataSetRef);
                if (coc != null)
                {
                    coc.Remove(gate);
                }
            }
            {
                var ocd = FindOrderedCollection(ds);
                if (ocd == null)
                {
                    ocd = new OrderedGateCollection();
                    _Map[ds] = ocd;
                }
                ocd.Add(gate);
            }
            return true;
        }

        /// <summary>
        /// The lookup uses the index keyed by old names. The index and the name set are then
        /// dropped, so the next lookup rebuilds them with the new name.
        /// </summary>
        public bool BeforeGateNameChange(Gate gate, string name)
        {
            var collection = FindOrderedCollection(gate.DataSetRef);
            if (collection != null)
            {
                var dupgate = collection.Find(name);
                if ((dupgate != null) && (dupgate != gate))
                {
                    return false;
                }
                collection.InvalidateIndex();
            }
            InvalidateNames();
            return true;
        }

        public void Clear()
        {
            _Map.Clear();
            if (_Names != null)
            {
                _Names.Clear();
            }
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as GateMap);
        }

        /// <summary>
        /// Gates are compared pairwise in enumeration order using Gate.Equals.
        /// </summary>
        public bool Equals(GateMap other)
        {
            return (other != null) && Gates.SequenceEqual(other.Gates);
        }

        /// <summary>
        /// Returns an empty array rather than null for an unknown reference.
        /// </summary>
        public IEnumerable<Gate> Find(DataSetRef ds)
        {
            return FindOrderedCollection(ds) ?? (IEnumerable<Gate>)new Gate[0];
        }

        public Gate Find(DataSetRef ds, string name)
        {
            var collection = FindOrderedCollection(ds);
            return (collection != null) ? collection.Find(name) : null;
        }

        /// <summary>
        /// Each gate's hash is ORed with its position in its collection and then XORed into the
        /// result. For example, index 1 with gate hash 4 contributes 5.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (var kv in _Map)
            {
                for (int i = 0; i < kv.Value.Count; ++i)
                {
                    var g = kv.Value[i];
                    hash ^= (i | g.GetHashCode());
                }
            }
            return hash;
        }

        /// <summary>
        /// Returns false for an unknown reference. An index out of range throws from the underlying
        /// list. The name index stays valid because the gate keeps its name.
        /// </summary>
        public bool MoveToEnd(DataSetRef ds, int index)
        {
            OrderedGateCollection collection = FindOrderedCollection(ds);
            if (collection == null)
            {
                return false;
            }
            var gate = collection[index];
            collection.RemoveAt(index);
            collection.Add(gate);
            return true;
        }

        public void Remove(DataSetRef ds)
        {
            _Map.Remove(ds);
            InvalidateNames();
        }

        /// <summary>
        /// A null gate returns false. A collection emptied by the removal is dropped from the map,
        /// and the name set is invalidated only if a gate was actually removed.
        /// </summary>
        public bool Remove(Gate gate)
        {
            bool result = false;
            if (gate != null)
            {
                var ds = gate.DataSetRef;
                var collection = FindOrderedCollection(ds);
                if (collection != null)
                {
                    result = collection.Remove(gate);
                    if (collection.Count <= 0)
                    {
                        _Map.Remove(ds);
                    }
                }
            }
            if (result)
            {
                InvalidateNames();
            }
            return result;
        }

        private OrderedGateCollection FindOrderedCollection(DataSetRef ds)
        {
            OrderedGateCollection collection = null;
            // TryGetValue already leaves null on a miss; the explicit assignment just makes the
            // null result visible here.
            if (!(_Map.TryGetValue(ds, out collection)))
            {
                collection = null;
            }
            return collection;
        }

        private void InvalidateNames()
        {
            _Names = null;
        }

        private void RebuildNames()
        {
            _Names = new HashSet<string>(
                from g in _Map.SelectMany(kv => kv.Value)
                select g.Name, Gate.NameComparer);
        }
    }
}
