/*
 * Reports that access restriction entries already exist, as an ArgumentException that carries
 * their names.
 */
namespace SELRODEX.License.Admin
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Access restriction entry is already exists.
    /// </summary>
    public class ExceptionAccessRestrictionAlreadyExists : ArgumentException
    {
        /// <summary>
        /// The message is fixed; callers read ExistingRestrictionNames for the duplicate keys.
        /// </summary>
        public ExceptionAccessRestrictionAlreadyExists(List<string> existingRestrictionNames) : base("Some of the access restriction are already added.")
        {
            // The list is kept by reference, so later changes to it show through the property.
            this.ExistingRestrictionNames = existingRestrictionNames;
        }

        /// <summary>
        /// Wraps one name in a one-element list, so both constructors expose a list.
        /// </summary>
        public ExceptionAccessRestrictionAlreadyExists(string existingRestrictionName) : this(new List<string>() { existingRestrictionName }) { }

        #region Public Properties
        /// <summary>
        /// Duplicated restriction info key.
        /// </summary>
        public List<string> ExistingRestrictionNames { get; private set; }
        #endregion
    }
}
