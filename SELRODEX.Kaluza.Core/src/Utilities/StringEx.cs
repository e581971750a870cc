using System;

namespace SELRODEX.Kaluza.Core.Utilities
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringEx
    {
        /// <summary>
        /// Whether two strings are equal by their characters' codes, with or without regard to
        /// case; two nulls are equal.
        /// </summary>
        public static bool EqualOrdinal(this string a, string b, bool ignoreCase = false)
        {
            return string.Equals(a, b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }
}
