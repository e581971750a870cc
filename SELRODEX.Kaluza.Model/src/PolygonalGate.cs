using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A two-axis gate: axis 0 is X and axis 1 is Y.
    /// </summary>
    public sealed class PolygonalGate : Gate, IEquatable<PolygonalGate>
    {
        internal PolygonalGate(GateList owner, DataSetRef ds, string name)
            : base(owner, ds, name)
        {
            // Creates exactly two axes, which the X and Y properties index directly.
            Axes.Add();
            Axes.Add();
        }

        /// <summary>
        /// Gets the hinged gate constraint applied to this gate, if any.
        /// </summary>
        public HingedGateConstraint HingedGateConstraint
        {
            // Returns the first constraint of this type, or null when none is applied.
            get { return this.Constraints.OfType<HingedGateConstraint>().FirstOrDefault(); }
        }

        public StaggeredGateConstraint StaggeredGateConstraint
        {
            get { return this.Constraints.OfType<StaggeredGateConstraint>().FirstOrDefault(); }
        }

        public Measurement XMeasurement
        {
            get { return Axes[0].Measurement; }
            set { Axes[0].Measurement = value; }
        }

        public SELRODEX.Kaluza.Core.Scale XScale
        {
            get { return this.Axes[0].Scale; }
            set { Axes[0].Scale = value; }
        }

        /// <summary>
        /// Stored apart from the axes and not copied by CopyTo in this class.
        /// </summary>
        public SELRODEX.Kaluza.Core.Scale XScaleShapeBasedOn { get; set; }
        
        public Measurement YMeasurement
        {
            get { return Axes[1].Measurement; }
            set { Axes[1].Measurement = value; }
        }

        public SELRODEX.Kaluza.Core.Scale YScale
        {
            get { return Axes[1].Scale; }
            set { Axes[1].Scale = value; }
        }

        public SELRODEX.Kaluza.Core.Scale YScaleShapeBasedOn { get; set; }

        /// <summary>
        /// Calls the type-specific method on the given visitor for this instance.
        /// </summary>
        /// <param name="visitor">The visitor to be applied to this instance.</param>
        public override void Accept(IGateVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Copies this instance's values to another.
        /// </summary>
        /// <param name="other">The target instance.</param>
        /// <exception cref="System.ArgumentNullException">
        /// other is <languageKeyword>null</languageKeyword>.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// other is not a polygonal gate.
        /// </exception>
        public override void CopyTo(Gate other, bool copyAxisMeasurements)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            PolygonalGate target = other as PolygonalGate;
            if (target == null)
            {
                throw new ArgumentException("other is not polygonal gate");
            }

            // The centre and angle are copied before the base class copies the shared state.
            target.CenterX = CenterX;
            target.CenterY = CenterY;
            target.Angle = Angle;

            base.CopyTo(other, copyAxisMeasurements);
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
        public override bool Equals(Gate other)
        {
            return Equals(other as PolygonalGate);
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
        public bool Equals(PolygonalGate other)
        {
            // No polygon-specific values are compared; equality is whatever the base class
            // decides, after the type check.
            return base.Equals(other);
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
            return Equals(obj as PolygonalGate);
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
