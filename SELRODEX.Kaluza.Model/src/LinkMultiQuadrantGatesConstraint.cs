using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// This class helps to link multi quadrant gates constraints
    /// </summary>
    public class LinkMultiQuadrantGatesConstraint : GateConstraint, IEquatable<LinkMultiQuadrantGatesConstraint>
    {
        /// <summary>
        /// dependent gates
        /// </summary>
        protected List<Gate> _Gates = new List<Gate>();

        /// <summary>
        /// GateConstraintList
        /// </summary>
        protected IList<GateConstraint> _GateConstraintList = new List<GateConstraint>();

        public override int Count
        {
            get { return _Gates.Count; }
        }

        public override IEnumerable<Gate> Gates
        {
            get { return _Gates; }
        }

        public IList<GateConstraint> LinkGateConstraintList
        {
            get { return _GateConstraintList; }
        }

        protected LinkMultiQuadrantGatesConstraint(GateConstraintCollection owner)
            : base(owner)
        {
        }

        internal LinkMultiQuadrantGatesConstraint(GateConstraintCollection owner, GateConstraint gateConstraint1, GateConstraint gateConstraint2)
            : base(owner)
        {
            if (gateConstraint1 == null)
                throw new ArgumentNullException("gateConstraint1");
            if (gateConstraint2 == null)
                throw new ArgumentNullException("gateConstraint2");

            // Every gate is checked against the protocol before any is changed. A failure
            // therefore leaves no gate holding this constraint half-attached.
            foreach (Gate gate in gateConstraint1.Gates)
            {
                if (!Owner.Owner.OwnsGate(gate))
                    throw new ArgumentException("gate must belong to the same protocol as this linked gate constraint");
            }

            foreach (Gate gate in gateConstraint2.Gates)
            {
                if (!Owner.Owner.OwnsGate(gate))
                    throw new ArgumentException("gate must belong to the same protocol as this linked gate constraint");
            }
                
            if (ReferenceEquals(gateConstraint1, gateConstraint2))
                throw new ArgumentException("gateConstraint1 and gateConstraint2 must be different");

            foreach (Gate gate in gateConstraint1.Gates)
            {
                gate.AddConstraint(this);
                _Gates.Add(gate);
            }

            foreach (Gate gate in gateConstraint2.Gates)
            {
                gate.AddConstraint(this);
                _Gates.Add(gate);
            }

            _GateConstraintList.Add(gateConstraint1);
            _GateConstraintList.Add(gateConstraint2);

            // The first constraint is the source, and the second is adjusted to match it.
            UpdateLink(gateConstraint1);
        }

        /// <summary>
        /// Gets called when user selects "Link gate with selected gates".Add newly gate to the current link constraint.Update axes so gate constraint remains
        /// valid
        /// </summary>
        /// <param name="gateConstraint">Either multiquadrant constraint or any gate linked constraint</param>
        public virtual void Link(GateConstraint gateConstraint)
        {
            // Extra constraints may only join a link that already has its two-member minimum.
            if (_GateConstraintList.Count < 2)
            {
                throw new ArgumentException("gateConstraint cannot be add to this link constraint");
            }

            if (gateConstraint == null)
            {
                throw new ArgumentNullException("gateConstraint");
            }

            if (_GateConstraintList.Contains(gateConstraint))
            {
                throw new ArgumentException("gateConstraint already belongs to the link constraint");
            }

            _Gates.AddRange(gateConstraint.Gates);

            foreach (var gate in gateConstraint.Gates)
            {
                gate.AddConstraint(this);
            }

            _GateConstraintList.Add(gateConstraint);
            // The new member is brought in line with the original first constraint, not with the
            // one just added.
            UpdateLink(_GateConstraintList[0]);
        }

        /// <summary>
        /// Creates a string representing this instance.
        /// </summary>
        /// <returns>A string representing this instance.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Linked GateConstraint = ");
            sb.Append(LinkGateConstraintList.Count);
            return sb.ToString();
        }

        /// <summary>
        /// Removes the link from the gate constraint
        /// </summary>
        /// <param name="gateConstraint">The gate constraint to be unlinked</param>
        /// <returns>True - Unlinked gates, False - Gate constraint isn't part of the collection</returns>
        public virtual bool Unlink(GateConstraint gateConstraint)
        {
            if (_GateConstraintList.Contains(gateConstraint))
            {
                foreach (Gate gate in gateConstraint.Gates)
                {
                    // RemoveAll by reference drops every copy of the gate, in case it appears more
                    // than once.
                    _Gates.RemoveAll((g) => ReferenceEquals(g, gate));
                    gate.RemoveConstraint(this);
                }

                _GateConstraintList.Remove(gateConstraint);

                // A link with fewer than two members has no meaning, so it removes itself from its
                // owning collection.
                if (_GateConstraintList.Count < 2)
                    Owner.Remove(this);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the link from the gate constraint
        /// </summary>
        /// <param name="gate">The gate to be unlinked</param>
        /// <returns>True - Unlinked gates, False - Gate isn't part of the collection</returns>
        public virtual bool Unlink(Gate gate)
        {
            // This picks the gate's first constraint that is not itself a link, treats it as the
            // gate's member, and unlinks it. If there is none, it returns false.
            GateConstraint constraintToLink = null;

            foreach (GateConstraint constraint in gate.Constraints)
            {
                if (constraint is LinkMultiQuadrantGatesConstraint)
                    continue;

                if (constraint is LinkedGateConstraint)
                    continue;

                constraintToLink = constraint;
                break;
            }

            return (constraintToLink != null) && Unlink(constraintToLink);
        }

        internal override void SwapAxes(Gate source, bool points)
        {
        }

        /// <summary>
        /// Applies the multi quadrant link rules starting from the source gate constraint.
        /// </summary>
        /// <param name="sourceGateContraint">The gate constraint the other linked constraints follow.</param>
        private void UpdateLink(GateConstraint sourceGateContraint)
        {
            UpdateMultiQuadrantLinkRules axesRule = new UpdateMultiQuadrantLinkRules(_GateConstraintList, sourceGateContraint);
            sourceGateContraint.Accept(axesRule);
        }

        /// <summary>
        /// Accepts a gate constraint visitor.
        /// </summary>
        /// <param name="visitor">The gate constraint visitor instance.</param>
        public override void Accept(IGateConstraintVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Determines whether the specified <c>GateConstraint</c> instance is equal to the current instance.
        /// </summary>
        /// <param name="other">The instance to compare with.</param>
        /// <returns>true if both instances are equal; otherwise, false.</returns>
        public override bool Equals(GateConstraint other)
        {
            return Equals(other as LinkMultiQuadrantGatesConstraint);
        }

        public bool Equals(LinkMultiQuadrantGatesConstraint other)
        {
            if (other == null)
                return false;

            // Equality depends on member order. The same members in a different order compare
            // unequal, while the hash below ignores order.
            return _GateConstraintList.AsEnumerable().SequenceEqual(other._GateConstraintList);
        }

        public override int GetHashCode()
        {
            // XOR of member hashes, so two identical members cancel each other out.
            return _GateConstraintList.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode());
        }
    }
}
