using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Represents the abstract base class for any gating constraint. Inherit from <c>GateConstraint</c> to create new constraint type.
    /// </summary>
    public abstract class GateConstraint : IEquatable<GateConstraint>
    {
        /// <summary>
        /// The gate constraint collection owner reference.
        /// </summary>
        protected GateConstraintCollection _Owner;

        /// <summary>
        /// When overrided, gets the number of <c>Gate</c> dependent of this constraint.
        /// </summary>
        public abstract int Count
        {
            get;
        }

        /// <summary>
        /// When overrided, gets all <c>Gate</c> depedent to this constraint.
        /// </summary>
        public abstract IEnumerable<Gate> Gates
        {
            get;
        }

        /// <summary>
        /// When overrided, accept a gate constraint visitor instance.
        /// </summary>
        /// <param name="visitor">Gate constraint visitor instance.</param>
        public abstract void Accept(IGateConstraintVisitor visitor);

        /// <summary>
        /// Determines whether the specified <c>GateConstraint</c> instance is equal to the current instance.
        /// </summary>
        /// <param name="other">The instance to compare with.</param>
        /// <returns>true if both instances are equal; otherwise, false.</returns>
        public abstract bool Equals(GateConstraint other);

        /// <summary>
        /// Gets the collection owner instance of this gate constraint.
        /// </summary>
        public GateConstraintCollection Owner
        {
            get { return _Owner; }
        }

        /// <summary>
        /// Gets the <c>GateConstraint</c> name to be displayed on a screen.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the <c>GateConstraint</c> name to be displayed in table row header
        /// </summary>
        /// <param name="measurement">Measurement instance</param>
        /// <returns>Gate Constraint name</returns>
        public virtual string GetParameterDisplayName(Measurement measurement)
        {
            // Produces "DisplayName (Description)". The base DisplayName is empty, so that gives "
            // (Description)" with a leading space.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            string displayName = DisplayName;
            sb.Append(displayName);
            sb.Append(" ");
            sb.Append("(");
            sb.Append(measurement.Description);
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Allow the gate constraint to know whether one of its dependendt gates is selected.
        /// </summary>        
        /// <returns>bool pertaining to whether gates are selected</returns>
        public virtual bool IsGateConstraintSelected()
        {
            foreach (var gate in Gates)
            {
                // This returns true as soon as any one dependent gate is selected, not only when
                // all of them are.
                if (gate.IsSelected == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Allow the gate constraints to know whether all its gates are from same dataset.
        /// </summary>        
        /// <returns>bool pertaining whether gates are from same dataset</returns>
        public virtual bool AreGatesInSameDataset()
        {
            bool isSameDataset = true;
            // -1 means no gate has been seen yet. If there are no gates, the method returns true.
            // This assumes real dataset indexes are never -1.
            int gateConstraintDatasetIndex = -1;

            foreach (var gate in Gates)
            {
                if (gateConstraintDatasetIndex == -1)
                {
                    gateConstraintDatasetIndex = gate.DataSetRef.Index;
                }

                if (gateConstraintDatasetIndex != gate.DataSetRef.Index)
                {
                    isSameDataset = false;
                    break;
                }
            }

            return isSameDataset;
        }

        /// <summary>
        /// This takes element zero of both gate sequences, so it throws when either constraint has
        /// no gates. Only the first gate of each is compared.
        /// </summary>
        public bool IsGateConstraintAxisScaleTypeEqual(GateConstraint constraint)
        {
            if (!GetType().Equals(constraint.GetType()))
            {
                return false;
            }

            var firstGate = Gates.ToArray()[0];
            var secondGate = constraint.Gates.ToArray()[0];
            return firstGate.IsGateAxisScaleTypeEqual(secondGate);
        }

        /// <summary>
        /// Checks whether Current/this gate is a val/hz gate or Quadrant gate with four one dimensional gate and
        /// compared gate is a Quadrant gate
        /// </summary>
        /// <param name="constraint1">Current/this Constraint</param>
        /// <param name="constraint2">Compared Gate Constraint</param>
        /// <returns>true, if current gate is Val/Hz or Quadrant with four one dimensional gate and compared gate is a Quadrant gate</returns>
        public static bool IsVerticalGateOrQuadrantGate(GateConstraint constraint1, GateConstraint constraint2)
        {
            // This check is symmetric: a vertical constraint paired with a standard quadrant
            // staggered constraint passes in either order. Exact type matching means subclasses do
            // not qualify.
            if (constraint1.GetType().Equals(typeof(VerticalGateConstraint))
                && constraint2.GetType().Equals(typeof(StaggeredGateConstraint)))
            {
                StaggeredGateConstraint quadrantGateConstraint = constraint2 as StaggeredGateConstraint;

                if (quadrantGateConstraint.IsStandardQuadrant)
                {
                    return true;
                }
            }

            if (constraint2.GetType().Equals(typeof(VerticalGateConstraint))
                && constraint1.GetType().Equals(typeof(StaggeredGateConstraint)))
            {
                StaggeredGateConstraint quadrantGateConstraint = constraint1 as StaggeredGateConstraint;

                if (quadrantGateConstraint.IsStandardQuadrant)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This method checks the axis scale and measurement of gate to understand linkage can be compatible for 
        /// Qudrant linking(either 4 or 2 one dimension gates) and another gate constraint Ex.Linear Gate Constraint etc.
        /// </summary>
        /// <param name="gateConstraint1">Gate Constraint selected for selection option</param>
        /// <param name="gateConstraint2">Gate Constraint either from quadrant or other</param>
        /// <returns>True/False</returns>
        public static bool CanLinkInGateConstraints(GateConstraint gateConstraint1, GateConstraint gateConstraint2)
        {
            bool isCompativeGateConstraint = false;

            isCompativeGateConstraint = gateConstraint1.IsGateConstraintAxisScaleTypeEqual(gateConstraint2);

            if (isCompativeGateConstraint)
            {
                return isCompativeGateConstraint;
            }

            return IsGateAxisScaleAndMeasurementTypeEqual(gateConstraint1, gateConstraint2);
        }

        /// <summary>
        /// This method checks the axis scale and measurement of gate to understand linkage can be compatible for 
        /// Qudrant linking(either 4 or 2 one dimension gates)
        /// </summary>
        /// <param name="constraint1">Gate Constraint selected for selection option</param>
        /// <param name="constraint2">Gate Constraint either from quadrant or other</param>
        /// <returns>True/False</returns>
        public static bool IsGateAxisScaleAndMeasurementTypeEqual(GateConstraint constraint1, GateConstraint constraint2)
        {
            // Same-type pairs were already handled by the axis-scale check, so they never qualify
            // through this path.
            if (constraint1.GetType() == constraint2.GetType())
            {
                return false;
            }
            bool isValidGateLink = IsVerticalGateOrQuadrantGate(constraint1, constraint2);

            if (!isValidGateLink)
            {
                return isValidGateLink;
            }
            // After the check above, exactly one argument is vertical and the other staggered.
            // These casts sort out which is which.
            VerticalGateConstraint vertGateConstraint = constraint1 as VerticalGateConstraint;
            StaggeredGateConstraint quadGateConstraint = null;

            if (vertGateConstraint == null)
            {
                vertGateConstraint = constraint2 as VerticalGateConstraint;
                quadGateConstraint = constraint1 as StaggeredGateConstraint;
            }
            else
            {
                quadGateConstraint = constraint2 as StaggeredGateConstraint;
            }

            var firstGate = vertGateConstraint.Gates.ToArray()[0];
            var secondGate = quadGateConstraint.Gates.ToArray()[0];
            var firstGateAxes = firstGate.Axes;
            var secondGateAxes = secondGate.Axes;
            var firstGateMeasurement = firstGateAxes[0].Measurement;

            // The quadrant must have an axis with the vertical gate's first measurement and scale.
            // A null measurement rules out the link.
            if (ReferenceEquals(firstGateMeasurement , null)||(secondGateAxes.Find(firstGateMeasurement, firstGateAxes[0].Scale, true) == null))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Constructor that initializes the collection owner.
        /// </summary>
        /// <param name="owner">The object that owns and processes the gate constraint collection.</param>
        protected GateConstraint(GateConstraintCollection owner)
        {
            _Owner = owner;
        }

        /// <summary>
        /// The default does nothing, and constraints that need it override it.
        /// </summary>
        internal virtual void SwapAxes(Gate source, bool points)
        {
        }
    }
}
