namespace SELRODEX.License.Admin
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Access restriction entry is not found.
    /// </summary>
    public class ExceptionAccessRestrictionNotFound : ArgumentException
    {
        /// <summary>
        /// The list of names is kept as given, so a caller can report every missing entry from one
        /// failed call.
        /// </summary>
        public ExceptionAccessRestrictionNotFound(List<string> notFoundRestrictionNames) : base("Some of the access restriction are not found.")
        {
            this.NotFoundRestrictionNames = notFoundRestrictionNames;
        }

        /// <summary>
        /// A single name is wrapped in a one-item list, so NotFoundRestrictionNames has the same
        /// shape as in the list case.
        /// </summary>
        public ExceptionAccessRestrictionNotFound(string notFoundRestrictionName) : this(new List<string>() { notFoundRestrictionName }) { }

        #region Public Properties
        /// <summary>
        /// Restriction info keys which were not found.
        /// </summary>
        public List<string> NotFoundRestrictionNames { get; private set; }
        #endregion
    }
}
