using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A gate whose state is only what the base Gate type holds; all copying, equality and hashing
    /// defer to the base.
    /// </summary>
    public sealed class BooleanGate : Gate, IEquatable<BooleanGate>
    {
        /// <summary>
        /// Accepts a visitor.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="visitor"/> is null.</exception>
        /// <param name="visitor">The visitor to accept.</param>
        public override void Accept(IGateVisitor visitor) { visitor.Visit(this); }

        /// <summary>
        /// Copies the state (attributes) of this gate to another gate.
        /// </summary>
        /// <exception cref="ArgumentException"><paramref name="other"/> is not a boolean gate.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="other"/> is null.</exception>
        /// <param name="other">The gate to copy the state to.</param>
        /// <param name="copyAxisMeasurements">Whether to copy axis measurements, or not.</param>
        public override void CopyTo(Gate other, bool copyAxisMeasurements)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // A copy target must be a BooleanGate as well; base.CopyTo is reached only after both
            // checks pass.
            if (!(other is BooleanGate))
                throw new ArgumentException("gate is not boolean gate");

            // Just use the generic copy implementation in the base type
            base.CopyTo(other, copyAxisMeasurements);
        }

        /// <summary>
        /// Determines whether the specified <see cref="BooleanGate" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="BooleanGate" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="BooleanGate" /> is equal to this
        /// instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(BooleanGate other) { return base.Equals(other); }

        /// <inheritdoc />
        public override bool Equals(Gate other) { return Equals(other as BooleanGate); }

        /// <summary>
        /// Determines whether the specified <see cref="Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="Object" /> is equal to this
        /// instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) { return Equals(obj as BooleanGate); }

        /// <inheritdoc />
        public override int GetHashCode() { return base.GetHashCode(); }

        internal BooleanGate(GateList owner, DataSetRef ds, string name)
            : base(owner, ds, name)
        {
        }
    }
}
