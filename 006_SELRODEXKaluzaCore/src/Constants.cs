namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// Values shared across the program.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Names of the two parameters that an index sort classifier parameter is split into.
        /// </summary>
        public const string XSortIndex = "SortIndexX";
        public const string YSortIndex = "SortIndexY";

        /// <summary>
        /// Autofluorescence of a detector that has no value of its own.
        /// </summary>
        public const double DefaultAutofluorescenceValue = 0.0;
    }
}
