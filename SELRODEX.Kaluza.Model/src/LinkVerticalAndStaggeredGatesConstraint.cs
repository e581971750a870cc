/*
 * Keeps a symmetric adjacency map between gate constraints whose gates all belong to one owner, so
 * vertical and staggered constraints can be linked as a graph rather than as a single group.
 * Linking records each edge under both ends in a LinkConstraintHash, adds the constraints and
 * their gates to the inherited lists, and registers this link on every gate. Unlinking removes
 * edges, drops any constraint left with no edges, and removes the whole link from its owner once
 * fewer than two constraints remain. After linking, an UpdateMultiQuadrantLinkRules visitor is run
 * from a chosen source constraint. LinkConstraintHash is a small list-backed map keyed by
 * reference identity.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Model
{
    public class LinkVerticalAndStaggeredGatesConstraint : LinkMultiQuadrantGatesConstraint 
    {
        #region Fields
        /// <summary>
        /// Reused buffer for GetLinkedVerticalConstraint; it is cleared on each call, so a list
        /// returned earlier changes when that method runs again.
        /// </summary>
        private List<GateConstraint> _VeticalGateConstraintList = new List<GateConstraint>();
        /// <summary>
        /// Reused buffer for GetLinkedQuadrantConstraint, with the same clearing behaviour as the
        /// vertical buffer.
        /// </summary>
        private List<GateConstraint> _QuadrantGateConstraintList = new List<GateConstraint>();
        /// <summary>
        /// Each key maps to the constraints linked to it, and every edge is stored under both ends.
        /// A key is removed once its list empties, so having a key means having at least one edge;
        /// the pruning in both Unlink overloads relies on this.
        /// </summary>
        private LinkConstraintHash<GateConstraint, IList<GateConstraint>> _VerticalAndQuadrantLinkHash = new LinkConstraintHash<GateConstraint, IList<GateConstraint>>();
        #endregion
        #region Properties
        public LinkConstraintHash<GateConstraint, IList<GateConstraint>> VerticalAndQuadrantLinkHash { get { return _VerticalAndQuadrantLinkHash; } }
        #endregion
        #region Methods
        /// <summary>
        /// All checks run before anything is changed: both constraints non-null, every gate owned
        /// by Owner.Owner, and the two constraints distinct. A failed check therefore leaves no
        /// gate registered with this link.
        /// </summary>
        internal LinkVerticalAndStaggeredGatesConstraint(GateConstraintCollection owner, GateConstraint gateConstraint1, GateConstraint gateConstraint2)
            : base(owner)
        {
            if (gateConstraint1 == null)
                throw new ArgumentNullException("gateConstraint1");
            if (gateConstraint2 == null)
                throw new ArgumentNullException("gateConstraint2");

            _Owner = owner;
            foreach (Gate g in gateConstraint1.Gates)
            {
                if (!Owner.Owner.OwnsGate(g))
                    throw new ArgumentException("gate must belong to the same protocol as this linked gate constraint");
            }
            foreach (Gate g in gateConstraint2.Gates)
            {
                if (!Owner.Owner.OwnsGate(g))
                    throw new ArgumentException("gate must belong to the same protocol as this linked gate constraint");
            }
            if (gateConstraint1 == gateConstraint2)
                throw new ArgumentException("gateConstraint1 and gateConstraint2 must be different");

            // Gates of both constraints go into _Gates and each gate is told about this link, so
            // the gate side and the link side stay in step.
            foreach (Gate g in gateConstraint1.Gates)
            {
                g.AddConstraint(this);
                _Gates.Add(g);
            }
            foreach (Gate g in gateConstraint2.Gates)
            {
                g.AddConstraint(this);
                _Gates.Add(g);
            }

            _GateConstraintList.Add(gateConstraint1);
            _GateConstraintList.Add(gateConstraint2);
            // Records the edge in both directions; the Contains checks keep each key unique and
            // each neighbour listed only once.
            if (!VerticalAndQuadrantLinkHash.Keys.Contains(gateConstraint1))
            {
                IList<GateConstraint> tempLinkList = new List<GateConstraint>();
                tempLinkList.Add(gateConstraint2);
                VerticalAndQuadrantLinkHash.Add(gateConstraint1, tempLinkList);
            }
            else
            {
                IList<GateConstraint> tempLinkList = VerticalAndQuadrantLinkHash[gateConstraint1];
                if (!tempLinkList.Contains(gateConstraint2))
                    tempLinkList.Add(gateConstraint2);
            }

            if (!VerticalAndQuadrantLinkHash.Keys.Contains(gateConstraint2))
            {
                IList<GateConstraint> tempLinkList = new List<GateConstraint>();
                tempLinkList.Add(gateConstraint1);
                VerticalAndQuadrantLinkHash.Add(gateConstraint2, tempLinkList);
            }
            else
            {
                IList<GateConstraint> tempLinkList = VerticalAndQuadrantLinkHash[gateConstraint2];
                if (!tempLinkList.Contains(gateConstraint1))
                    tempLinkList.Add(gateConstraint1);
            }
            // Runs the rule visitor from the first constraint so the new pair starts consistent.
            UpdateLink(_GateConstraintList[0]);
        }

        /// <summary>
        /// Single-constraint linking is refused because every edge here needs two ends; the
        /// two-argument overload is the supported path.
        /// </summary>
        public override void Link(GateConstraint gateConstraint)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Adds an edge between two constraints, pulling either one into the link if it is new.
        /// Requires the link to already hold two constraints, which the constructor provides unless
        /// unlinking has emptied it. Passing false for forceUpdate lets Merge add many edges
        /// without running the visitor each time.
        /// </summary>
        public void Link(GateConstraint srcGateConstraint, GateConstraint desGateConstraint, bool forceUpdate = true)
        {
            if (_GateConstraintList.Count < 2)
            {
                throw new ArgumentException("gateConstraint cannot be add to this link constraint");
            }
            if (srcGateConstraint == null)
                throw new ArgumentNullException("srcGateConstraint");
            if (desGateConstraint == null)
                throw new ArgumentNullException("desGateConstraint");

            // A constraint and its gates are added only once, so repeating Link for a known pair
            // changes no lists, though it may rerun the visitor.
            if (!_GateConstraintList.Contains(desGateConstraint))
            {
                _Gates.AddRange(desGateConstraint.Gates);
                foreach (Gate g in desGateConstraint.Gates)
                {
                    g.AddConstraint(this);
                }
                _GateConstraintList.Add(desGateConstraint);
            }
            if (!_GateConstraintList.Contains(srcGateConstraint))
            {
                _Gates.AddRange(srcGateConstraint.Gates);
                foreach (Gate g in srcGateConstraint.Gates)
                {
                    g.AddConstraint(this);
                }
                _GateConstraintList.Add(srcGateConstraint);
            }
            // Same two-way edge recording as in the constructor, using reference-identity lookups.
            if (!VerticalAndQuadrantLinkHash.ContainsKey(srcGateConstraint))
            {
                IList<GateConstraint> tempLinkList = new List<GateConstraint>();
                tempLinkList.Add(desGateConstraint);
                VerticalAndQuadrantLinkHash.Add(srcGateConstraint, tempLinkList);
            }
            else
            {
                IList<GateConstraint> tempLinkList = VerticalAndQuadrantLinkHash[srcGateConstraint];
                if (!tempLinkList.Contains(desGateConstraint))
                    tempLinkList.Add(desGateConstraint);
            }
            if (!VerticalAndQuadrantLinkHash.ContainsKey(desGateConstraint))
            {
                IList<GateConstraint> tempLinkList = new List<GateConstraint>();
                tempLinkList.Add(srcGateConstraint);
                VerticalAndQuadrantLinkHash.Add(desGateConstraint, tempLinkList);
            }
            else
            {
                IList<GateConstraint> tempLinkList = VerticalAndQuadrantLinkHash[desGateConstraint];
                if (!tempLinkList.Contains(srcGateConstraint))
                    tempLinkList.Add(srcGateConstraint);
            }
            // The visitor starts from srcGateConstraint, so argument order decides which
            // constraint drives the update.
            if (forceUpdate)
            {
                UpdateLink(srcGateConstraint);
            }
        }

        /// <summary>
        /// Removes a constraint and every edge touching it, then prunes. Example: with edges A–B
        /// and B–C, unlinking A removes key A and drops A from B's list; B keeps [C] and C keeps
        /// [B], so only A is pruned and two constraints remain. With only A–B and A–C, B and C lose
        /// their last edge too, all three are pruned and the link removes itself from its owner.
        /// Returns false, changing nothing, when the constraint is not in this link.
        /// </summary>
        public override bool Unlink(GateConstraint gateConstraint)
        {
            if (_GateConstraintList.Contains(gateConstraint))
            {
                if (VerticalAndQuadrantLinkHash.ContainsKey(gateConstraint))
                    VerticalAndQuadrantLinkHash.Remove(gateConstraint);

                // Keys is the hash's live list, so it is copied first; removing an emptied key
                // while enumerating the live list would throw. Walking from the end keeps the
                // snapshot indexes lined up with the keys still to visit.
                var tempkey = VerticalAndQuadrantLinkHash.Keys.ToArray();
                for (int i = VerticalAndQuadrantLinkHash.Keys.Count - 1; i >= 0; i--)
                {
                    GateConstraint key = tempkey[i];
                    IList<GateConstraint> link = VerticalAndQuadrantLinkHash[key];
                    if (link.Contains(gateConstraint))
                    {
                        link.Remove(gateConstraint);

                        // Remove empty link list from hash
                        if (link.Count == 0)
                            VerticalAndQuadrantLinkHash.Remove(key);
                    }
                }
                // Any constraint without a key has no edges left; all copies of its gates leave
                // _Gates, each gate drops this link, and the constraint leaves the list. Iterating
                // backwards keeps the remaining indexes valid while removing.
                for (int index = _GateConstraintList.Count - 1; index >= 0; index--)
                {
                    GateConstraint item = _GateConstraintList[index];
                    if (!VerticalAndQuadrantLinkHash.ContainsKey(item))
                    {
                        foreach (Gate g in item.Gates)
                        {
                            _Gates.RemoveAll(gl => gl == g);
                            g.RemoveConstraint(this);
                        }
                        _GateConstraintList.Remove(item);
                    }
                }
                // A link holding fewer than two constraints connects nothing, so it detaches
                // itself from the owner.
                if (_GateConstraintList.Count < 2)
                    Owner.Remove(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes only the edge between the two constraints, in both directions; either constraint
        /// stays if it still has other edges. An unknown pair leaves the map unchanged, but the
        /// pruning and owner check below still run.
        /// </summary>
        public void Unlink(GateConstraint gateConstraint1, GateConstraint gateConstraint2)
        {
            if (VerticalAndQuadrantLinkHash.Keys.Contains(gateConstraint1))
            {
                IList<GateConstraint> tempLinkList = VerticalAndQuadrantLinkHash[gateConstraint1];
                if (tempLinkList.Contains(gateConstraint2))
                {
                    tempLinkList.Remove(gateConstraint2);
                    if (tempLinkList.Count == 0)
                        VerticalAndQuadrantLinkHash.Remove(gateConstraint1);
                }
            }
            if (VerticalAndQuadrantLinkHash.Keys.Contains(gateConstraint2))
            {
                IList<GateConstraint> tempLinkList = VerticalAndQuadrantLinkHash[gateConstraint2];
                if (tempLinkList.Contains(gateConstraint1))
                {
                    tempLinkList.Remove(gateConstraint1);
                    if (tempLinkList.Count == 0)
                        VerticalAndQuadrantLinkHash.Remove(gateConstraint2);
                }
            }
            // Same pruning as in the single-argument Unlink.
            for (int index = _GateConstraintList.Count - 1; index >= 0; index--)
            {
                GateConstraint item = _GateConstraintList[index];
                if (!VerticalAndQuadrantLinkHash.ContainsKey(item))
                {
                    foreach (Gate g in item.Gates)
                    {
                        _Gates.RemoveAll(gl => gl == g);
                        g.RemoveConstraint(this);
                    }
                    _GateConstraintList.Remove(item);
                }
            }
            if (_GateConstraintList.Count < 2)
                Owner.Remove(this);
        }

        public void Remove()
        {
            Owner.Remove(this);
        }

        public override void Accept(IGateConstraintVisitor visitor)
        {
            visitor.Visit(this);
        }
        /// <summary>
        /// Builds the rule visitor over the current constraint list and the given source, then
        /// dispatches it through Accept, which calls the visitor's overload for this type.
        /// </summary>
        private void UpdateLink(GateConstraint srcGateConstraint)
        {
            UpdateMultiQuadrantLinkRules visitor = new UpdateMultiQuadrantLinkRules(_GateConstraintList, srcGateConstraint);
            Accept(visitor);
        }

        /// <summary>
        /// Returns the neighbours that are VerticalGateConstraint instances, or an empty list when
        /// the constraint has no edges. The result is the shared buffer, not a copy.
        /// </summary>
        public IList<GateConstraint> GetLinkedVerticalConstraint(GateConstraint gateConstraint)
        {
            //cleaning linked old gate
            _VeticalGateConstraintList.Clear();
            if (VerticalAndQuadrantLinkHash.Keys.Contains(gateConstraint))
            {
                var link = VerticalAndQuadrantLinkHash[gateConstraint];
                var linkList = System.Linq.Enumerable.ToList<GateConstraint>(link).FindAll(i => i is VerticalGateConstraint);
                _VeticalGateConstraintList.AddRange(linkList);
            }
            return _VeticalGateConstraintList;
        }

        /// <summary>
        /// Returns the neighbours that are StaggeredGateConstraint instances, using the shared
        /// quadrant buffer in the same way.
        /// </summary>
        public IList<GateConstraint> GetLinkedQuadrantConstraint(GateConstraint gateConstraint)
        {
            //cleaning linked old gate
            _QuadrantGateConstraintList.Clear();
            if (VerticalAndQuadrantLinkHash.Keys.Contains(gateConstraint))
            {
                var link = VerticalAndQuadrantLinkHash[gateConstraint];
                var linkList = System.Linq.Enumerable.ToList<GateConstraint>(link).FindAll(i => i is StaggeredGateConstraint);
                _QuadrantGateConstraintList.AddRange(linkList);
            }
            return _QuadrantGateConstraintList;
        }

        /// <summary>
        /// Unlike the filtered getters, returns the live neighbour list from the map, so changes
        /// made by the caller alter the link graph; an unknown constraint yields a new empty list.
        /// </summary>
        public IList<GateConstraint> GetAllLinkConstarint(GateConstraint gateConstraint)
        {
            if (VerticalAndQuadrantLinkHash.Keys.Contains(gateConstraint))
            {
                return VerticalAndQuadrantLinkHash[gateConstraint];
            }
            else
            {
                return new List<GateConstraint>();
            }
        }

        /// <summary>
        /// Copies another link's edges into this one without running the visitor per edge, so
        /// callers must run any update themselves. A link of this type is replayed edge by edge;
        /// because edges are stored both ways, each pair is linked twice, and the duplicate checks
        /// in Link absorb this. Any other link is treated as fully connected: constraints A, B and
        /// C give edges A–B, A–C and B–C.
        /// </summary>
        public void Merge(LinkMultiQuadrantGatesConstraint multilink)
        {
            LinkVerticalAndStaggeredGatesConstraint tempLink = multilink as LinkVerticalAndStaggeredGatesConstraint;
            if(tempLink != null)
            {
                foreach(GateConstraint key in tempLink.VerticalAndQuadrantLinkHash.Keys)
                {
                    var conList = tempLink.VerticalAndQuadrantLinkHash[key];
                    foreach(GateConstraint g in conList)
                    {
                        Link(key, g, false);
                    }
                }
            }
            else
            {
                var linkList = multilink.LinkGateConstraintList;
                for (int i = 0; i < linkList.Count;i++)
                {
                    // j starts after i, so each unordered pair is linked once and no constraint is
                    // linked to itself.
                    for (int j = i + 1; j < linkList.Count; j++)
                    {
                        Link(linkList[i], linkList[j], false);
                    }
                }
            }
        }

        #endregion
    }

    // Dictionary <key,IList<T>>
    public class LinkConstraintHash<TKey, TValue>
    {
        /// <summary>
        /// Parallel lists: the value at index i belongs to the key at index i, and Add and Remove
        /// change both lists together to keep them aligned.
        /// </summary>
        List<TKey> KeyCollection = new List<TKey>();
        List<TValue> ValueCollection = new List<TValue>();

        public LinkConstraintHash()
        {
        }

        /// <summary>
        /// Linear scan by reference identity, ignoring any Equals override; returns -1 when the key
        /// is absent. Lookup cost grows with the number of keys.
        /// </summary>
        private int IndexOfContainsKey(TKey key)
        {
            for (int i = 0; i < KeyCollection.Count; ++i)
            {
                TKey value = KeyCollection[i];
                if (object.ReferenceEquals(key, value))
                    return i;
            }
            return -1;
        }

        public bool ContainsKey(TKey key)
        {
            return IndexOfContainsKey(key) > -1;
        }

        /// <summary>
        /// Throws when the key is already present, so callers test for the key first.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            var index = IndexOfContainsKey(key);
            if (index == -1)
            {
                KeyCollection.Add(key);
                ValueCollection.Add(value);
            }
            else
                throw new ArgumentException("Collection do not contain key");
        }

        /// <summary>
        /// A missing key yields default(TValue), which is null for the list type used above, rather
        /// than an exception.
        /// </summary>
        public TValue this[TKey key]
        {
            get 
            {
                var index = IndexOfContainsKey(key);
                if (index > -1)
                    return ValueCollection[index];
                return default(TValue);
            }
        }

        public bool Remove(TKey key)
        {
            var index = IndexOfContainsKey(key);
            if (index > -1)
            {
                KeyCollection.RemoveAt(index);
                ValueCollection.RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the live key list, so changing the map while enumerating it fails; Contains on
        /// this list uses default equality rather than the reference identity used by ContainsKey.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get { return KeyCollection; }
        }

        public ICollection<TValue> Values
        {
            get { return ValueCollection; }
        }
    }
}
