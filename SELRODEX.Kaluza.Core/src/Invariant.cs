/*
 * Wraps string comparison, parsing and formatting so that results don't depend on the machine's
 * regional settings. Every comparison goes through Comparison, which picks ordinal or ordinal
 * ignore-case. Every formatting and parsing call uses the shared invariant Culture field.
 */
using System;
using System.Globalization;
using System.IO;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// String operations in the invariant culture, for text that files and formulas hold.
    /// </summary>
    public static class Invariant
    {
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Comparisons are ordinal: they compare by character code, not by the invariant culture's
        /// linguistic rules.
        /// </summary>
        private static StringComparison Comparison(bool ignoreCase)
        {
            return ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        }

        public static int Compare(string a, string b)
        {
            return Compare(a, b, false);
        }

        public static int Compare(string a, string b, bool ignoreCase)
        {
            return string.Compare(a, b, Comparison(ignoreCase));
        }

        public static bool Equals(string a, string b, bool ignoreCase)
        {
            return string.Equals(a, b, Comparison(ignoreCase));
        }

        public static bool StartsWith(string text, string prefix, bool ignoreCase)
        {
            // A null text gives false rather than throwing; a null prefix still makes
            // string.StartsWith throw.
            return text != null && text.StartsWith(prefix, Comparison(ignoreCase));
        }

        public static bool EndsWith(string text, string suffix, bool ignoreCase)
        {
            return text != null && text.EndsWith(suffix, Comparison(ignoreCase));
        }

        /// <summary>
        /// Removes the first of the suffixes that the text ends with.
        /// </summary>
        public static string LopSuffix(string text, bool ignoreCase, string[] suffixes)
        {
            // The first matching suffix wins, so order matters: with suffixes "s" then "es",
            // "boxes" loses only the "s" and becomes "boxe". A null text matches nothing and comes
            // back as null.
            foreach (var suffix in suffixes)
                if (EndsWith(text, suffix, ignoreCase))
                    return text.Substring(0, text.Length - suffix.Length);
            return text;
        }

        public static bool MatchExtension(string path, string extension)
        {
            // Path.GetExtension keeps the leading dot, so the extension must include it: ".fcs"
            // matches "A.FCS" because case is ignored.
            return Equals(Path.GetExtension(path), extension, true);
        }

        public static string ToUpper(string text)
        {
            return text.ToUpperInvariant();
        }

        public static string Format(string format, params object[] args)
        {
            return string.Format(Culture, format, args);
        }

        public static string ToString(IFormattable value)
        {
            return value.ToString(null, Culture);
        }

        public static string CreateGuidString()
        {
            // "D" gives 32 hex digits in hyphen-separated groups.
            return Guid.NewGuid().ToString("D", Culture);
        }

        /// <summary>
        /// The date as the FCS $DATE keyword writes it: dd-MMM-yyyy, the month in capitals.
        /// </summary>
        public static string ToFcsDate(DateTime value)
        {
            // The invariant culture writes the month abbreviation as, for example, "Mar", and the
            // upper-casing turns it into "MAR".
            return value.ToString("dd-MMM-yyyy", Culture).ToUpperInvariant();
        }

        /// <summary>
        /// The time as the FCS $BTIM and $ETIM keywords write it: hh:mm:ss.
        /// </summary>
        public static string ToFcsTime(DateTime value)
        {
            // The colons are quoted so that they are written as they stand, not as the culture's
            // time separator. HH runs the hours from 00 to 23.
            return value.ToString("HH':'mm':'ss", Culture);
        }

        public static int ParseInt(string text)
        {
            return int.Parse(text, NumberStyles.Integer, Culture);
        }

        public static double ParseDouble(string text)
        {
            // Float accepts a sign, a decimal point, an exponent and surrounding white space, but
            // no thousands separators. Bad text throws a FormatException, while the TryParse
            // overloads return false instead.
            return double.Parse(text, NumberStyles.Float, Culture);
        }

        public static bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, Culture, out value);
        }

        public static bool TryParse(string text, out long value)
        {
            return long.TryParse(text, NumberStyles.Integer, Culture, out value);
        }

        public static bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, Culture, out value);
        }
    }
}
