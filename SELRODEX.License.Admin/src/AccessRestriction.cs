namespace SELRODEX.License.Admin
{
    using System;

    /// <summary>
    /// Represents a single access restriction entry.
    /// </summary>
    public class AccessRestriction : IEquatable<AccessRestriction>
    {
        #region Public Constants

        /// <summary>
        /// The string "all".
        /// </summary>
        public const string AllComputerIdentifier = "all";
        #endregion

        #region Public Properties
        
        /// <summary>
        /// Computer name or IP address.
        /// </summary>
        public string ComputerNameOrAddress { get; set; }

        /// <summary>
        /// True if allow access.
        /// </summary>
        public bool IsAllowed { get; set; }

        /// <summary>
        /// True if rule is applied to all computers.
        /// </summary>
        public bool IsAllRestriction { get { return string.Equals(this.ComputerNameOrAddress, AllComputerIdentifier, StringComparison.OrdinalIgnoreCase); } }
        #endregion

        #region Public Methods
        
        /// <summary>
        /// Create rule which applies to all computers.
        /// </summary>
        /// <param name="isAllowed">True if allow access.</param>
        /// <returns></returns>
        public static AccessRestriction CreateAllRestriction(bool isAllowed)
        {
            // The computer name is the fixed "all" identifier, so IsAllRestriction is true for the
            // result and it stands as the default rule for every other client.
            return new AccessRestriction()
            {
                ComputerNameOrAddress = AllComputerIdentifier,
                IsAllowed = isAllowed,
            };
        }

        /// <summary>
        /// Try compare two rules by computer name.
        /// </summary>
        /// <param name="right"></param>
        /// <returns>True if computer name of right is same as caller's.</returns>
        public bool IsSameComputer(AccessRestriction right) { return string.Equals(this.ComputerNameOrAddress, right.ComputerNameOrAddress, StringComparison.OrdinalIgnoreCase); }

        /// <summary>
        /// Try compare computer name to right-hand-side.
        /// </summary>
        /// <param name="computerName"></param>
        /// <returns>True if computer name is same as caller's.</returns>
        public bool IsSameComputer(string computerName) { return string.Equals(this.ComputerNameOrAddress, computerName, StringComparison.OrdinalIgnoreCase); }
        #endregion

        #region Public Overrides
        /// <summary>
        /// Gives "allow=host1" or "deny=host1", allow or deny first and the computer name after the
        /// equals sign.
        /// </summary>
        public override string ToString() { return string.Format("{0}={1}", IsAllowed ? "allow" : "deny", this.ComputerNameOrAddress); }

        /// <summary>
        /// Two rules are equal only when the computer names match ignoring case and the allow flags
        /// match, so "HOST1" allow equals "host1" allow but not "host1" deny.
        /// </summary>
        public bool Equals(AccessRestriction other)
        {
            if (object.ReferenceEquals(other, null)) { return false; }
            if (object.ReferenceEquals(this, other)) { return true; }

            // Null names on both sides compare equal through string.Equals.
            return this.IsSameComputer(other) && this.IsAllowed == other.IsAllowed;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            AccessRestriction f = obj as AccessRestriction;
            if (f == null) { return false; }

            return this.Equals(f);
        }

        /// <summary>
        /// The name is upper-cased before hashing so names that differ only in case hash alike, as
        /// Equals needs; a null name hashes as an empty string.
        /// </summary>
        public override int GetHashCode() { return (this.ComputerNameOrAddress ?? string.Empty).ToUpperInvariant().GetHashCode() ^ this.IsAllowed.GetHashCode(); }

        public static bool operator ==(AccessRestriction obj1, AccessRestriction obj2)
        {
            // With a null on either side, object.Equals gives true only when both are null, and
            // Equals is never called on a null instance.
            if (object.ReferenceEquals(obj1, null) || object.ReferenceEquals(obj2, null))
                return object.Equals(obj1, obj2);

            return obj1.Equals(obj2);
        }

        public static bool operator !=(AccessRestriction obj1, AccessRestriction obj2)
        {
            // Kept the exact inverse of operator ==, so null against null is not unequal.
            if (object.ReferenceEquals(obj1, null) || object.ReferenceEquals(obj2, null))
                return !object.Equals(obj1, obj2);

            return !(obj1.Equals(obj2));
        }
        #endregion
    }
}
