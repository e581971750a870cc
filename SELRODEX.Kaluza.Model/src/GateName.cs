using System;
using System.Diagnostics.CodeAnalysis;

using SELRODEX.Kaluza.Entities;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Represents an x-axis gate name.
    /// </summary>
	public struct GateName : IEquatable<GateName>
	{
        /// <summary>
        /// Gets the base name.
        /// </summary>
        public string Base { get; internal set; }

        /// <summary>
        /// Gets or sets the lower-left child name.
        /// </summary>
        public string LowerLeft { get; set; }

        /// <summary>
        /// Gets or sets the lower-right child name.
        /// </summary>
        public string LowerRight { get; set; }

        /// <summary>
        /// Gets or sets the upper-left child name.
        /// </summary>
        public string UpperLeft { get; set; }

        /// <summary>
        /// Gets or sets the upper-right child name.
        /// </summary>
        public string UpperRight { get; set; }

        /// <summary>
        /// Gets or sets the left name.
        /// </summary>
        public string Left { get; set; }

        /// <summary>
        /// Gets or sets the right name.
        /// </summary>
        public string Right { get; set; }

        /// <summary>
        /// Determines whether this instance's logical value is the same as
        /// another's.
        /// </summary>
        /// <param name="obj">The object to be tested for equality.</param>
        /// <returns>
        /// <languageKeyword>true</languageKeyword> if the object holds the same
        /// values; <languageKeyword>false</languageKeyword> if the object is
        /// not the same type or holds different values.
        /// </returns>
        public override bool Equals(object obj)
        {
            return (obj is GateName) && Equals((GateName)obj);
        }

        /// <summary>
        /// Determines whether this instance's logical value is the same as
        /// another's.
        /// </summary>
        /// <param name="other">The instance to be tested for equality.</param>
        /// <returns>
        /// <languageKeyword>true</languageKeyword> if the object holds the same
        /// values; <languageKeyword>false</languageKeyword> if the object
        /// holds different values.
        /// </returns>
        public bool Equals(GateName other)
        {
            // Left and Right take no part in equality or hashing; two names differing only in
            // those compare equal.
            return object.Equals(Base, other.Base)
                && object.Equals(LowerLeft, other.LowerLeft)
                && object.Equals(LowerRight, other.LowerRight)
                && object.Equals(UpperLeft, other.UpperLeft)
                && object.Equals(UpperRight, other.UpperRight);
        }

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR of the five name parts, nulls counting as 0, consistent with Equals.
            return
                (Base == null ? 0 : Base.GetHashCode())
                ^ (LowerLeft == null ? 0 : LowerLeft.GetHashCode())
                ^ (LowerRight == null ? 0 : LowerRight.GetHashCode())
                ^ (UpperLeft == null ? 0 : UpperLeft.GetHashCode())
                ^ (UpperRight == null ? 0 : UpperRight.GetHashCode());
        }

        /// <summary>
        /// Determines whether this instance's logical value is not the same as
        /// another's.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>
        /// <languageKeyword>true</languageKeyword> if the instances hold
        /// different values; otherwise, <languageKeyword>false</languageKeyword>.
        /// </returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Public API.")]
        public static bool operator !=(GateName left, GateName right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Determines whether this instance's logical value is the same as
        /// another's.
        /// </summary>
        /// <param name="left">The left operand.</param>
        /// <param name="right">The right operand.</param>
        /// <returns>
        /// <languageKeyword>true</languageKeyword> if the instances hold the
        /// same values; otherwise, <languageKeyword>false</languageKeyword>.
        /// </returns>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Public API.")]
        public static bool operator ==(GateName left, GateName right)
        {
            return left.Equals(right);
        }
    }
}
