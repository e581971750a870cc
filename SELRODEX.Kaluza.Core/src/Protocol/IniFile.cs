using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;

namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// Provides access to INI files.
    /// </summary>
    public static class IniFile
    {
        /// <summary>
        /// The maximum buffer size for a section.
        /// </summary>
        private const int MAX_BUFFER = 524288; // 1 MB / 2

        /// <summary>
        /// The message format used when the declared character count does not match the actual length of the string.
        /// </summary>
        private const string CHARACTER_COUNT_MISMATCH = "Character count mismatch (file = \"{0}\", section = \"{1}\")";

        /// <summary>
        /// A shared buffer space for interaction with Windows native functions. Cannot be null.
        /// </summary>
        private static IntPtr _Buffer = Marshal.AllocCoTaskMem(MAX_BUFFER * 2);

        /// <summary>
        /// An array containing the single delimiting character between a key name and a value.
        /// </summary>
        private static char[] _KeyValueSeparator = new char[] { '=' };

        /// <summary>
        /// Retrieves a string from the specified section of an initialization file.
        /// </summary>
        /// <param name="file">The name of the initialization file.</param>
        /// <param name="section">The name of the section containing the key name.</param>
        /// <param name="key">The name of the key whose associated string is to be retrieved.</param>
        /// <param name="defaultValue">The default value in case the value cannot be found.</param>
        /// <returns>The retrieved string (possibly as specified in <paramref name="defaultValue"/>).</returns>
        public static string GetString(string file, string section, string key, string defaultValue)
        {
            // Values longer than 8191 characters are truncated by the native call, because one
            // slot is needed for the terminator.
            StringBuilder buffer = new StringBuilder(8192);
            SafeNativeMethods.GetPrivateProfileString(section, key, defaultValue, buffer, 8192, file);
            return buffer.ToString();
        }

        /// <summary>
        /// Copies a string into the specified section of an initialization file.
        /// </summary>
        /// <param name="file">The name of the initialization file.</param>
        /// <param name="section">The name of the section to which the string will be copied. If the section does not exist, it is created. The name of the section is case-insensitive; the string can be any combination of uppercase and lowercase letters.</param>
        /// <param name="key">The name of the key to be associated with a string. If the key does not exist in the specified section, it is created. If this parameter is NULL, the entire section, including all entries within the section, is deleted.</param>
        /// <param name="value">A null-terminated string to be written to the file. If this parameter is NULL, the key pointed to by the <paramref name="key"/> parameter is deleted.</param>
        /// <returns>If the function successfully copies the string to the initialization file, the return value is <c>true</c>.</returns>
        public static bool WriteString(string file, string section, string key, string value)
        {
            return SafeNativeMethods.WritePrivateProfileString(section, key, value, file);
        }

        /// <summary>
        /// Retrieves an integer associated with a key in the specified section of an initialization file.
        /// </summary>
        /// <param name="file">The name of the initialization file.</param>
        /// <param name="section">The name of the section containing the key name.</param>
        /// <param name="key">The name of the key whose associated integer is to be retrieved.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>The retrieved value, or the specified default value if the specified key is not found in the initialization file.</returns>
        public static int GetInt(string file, string section, string key, int defaultValue)
        {
            // A negative default is rejected because the native result is read as unsigned and
            // would surface as a value above Int32.MaxValue.
            if (defaultValue < 0)
            {
                throw new ArgumentOutOfRangeException("defaultValue");
            }

            // GetPrivateProfileInt() may return a value with the MSB set (≥ 2^31).
            // The framework complains about that, so it's safest to treat it as an unsigned
            // integer and cast it to an signed one afterwards.
            uint value = SafeNativeMethods.GetPrivateProfileInt(section, key, defaultValue, file);
            // Values of 2^31 or more cannot be represented as int and are reported as invalid data
            // instead of wrapping to negative.
            if (value > Int32.MaxValue)
            {
                throw new InvalidDataException("value");
            }

            return (int)value;
        }

        /// <summary>
        /// Retrieves the names of all sections in an initialization file.
        /// </summary>
        /// <param name="file">The name of the initialization file.</param>
        /// <returns>A list of all section names.</returns>
        /// <exception cref="InvalidDataException">
        /// The operation was not successful.</exception>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static string[] GetSectionNames(string file)
        {
            // The buffer size passed is in characters, while _Buffer holds MAX_BUFFER * 2 bytes,
            // so a full section of wide characters still fits.
            uint count = SafeNativeMethods.GetPrivateProfileSectionNames(_Buffer, MAX_BUFFER, file);
            if (count <= 0)
            {
                throw new InvalidDataException("Cannot retrieve section names");
            }

            // The returned count excludes the final terminator but includes the terminator after
            // the last name, so dropping one trailing character avoids an empty last entry after
            // the split.
            string rawResult = Marshal.PtrToStringAuto(_Buffer, (int)count).ToString();
            string modified = rawResult.Substring(0, rawResult.Length - 1);
            return modified.Split(new[] { (char)0 });
        }

        /// <summary>
        /// Retrieves an enumeration of all the keys and values in the specified section of an initialization file.
        /// </summary>
        /// <param name="file">The name of the initialization file.</param>
        /// <param name="section">The name of the section in the initialization file.</param>
        /// <returns>A enumeration of key/value pairs. Can be empty but is never null.</returns>
        public static IDictionary<string, string> GetSection(string file, string section)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string rawResult = GetPrivateProfileSection(file, section);
            if (rawResult.Length > 0)
            {
                // The last character is the null after the final pair; removing it keeps Split
                // from producing a trailing empty string.
                string modified = rawResult.Substring(0, rawResult.Length - 1);
                string[] splitByLines = modified.Split(new[] { (char)0 });
                foreach (string rawPair in splitByLines)
                {
                    // Splitting into at most two parts keeps any '=' inside the value, so "a=b=c"
                    // maps key "a" to "b=c".
                    string[] splitByKeyValue = rawPair.Split(_KeyValueSeparator, 2);
                    if (splitByKeyValue.Length == 2)
                    {
                        // A duplicate key overwrites the earlier one, so the last occurrence wins;
                        // entries without '=' are skipped.
                        result[splitByKeyValue[0]] = splitByKeyValue[1];
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves a long string according to the 'CXP long string format' from the specified section of an initialization file.
        /// </summary>
        /// <param name="file">The name of the initialization file.</param>
        /// <param name="section">The name of the section in the initialization file.</param>
        /// <returns>The full string as represented in the file. Might be empty if no data is found.</returns>
        /// <exception cref="InvalidDataException">When invalid data was detected in <paramref name="section"/>.</exception>
        public static string GetCxpLongString(string file, string section)
        {
            int expectedLineCount = 0;
            int expectedCharacterCount = 0;
            string rawResult = GetPrivateProfileSection(file, section);
            // The trailing null is not removed here; the resulting empty entry has no '=' and is
            // ignored below.
            string[] rawSectionPairs = rawResult.Split(new[] { (char)0 });
            List<string> lines = new List<string>();
            foreach (string rawPair in rawSectionPairs)
            {
                string[] keyValue = rawPair.Split(_KeyValueSeparator, 2);
                if (keyValue.Length == 2)
                {
                    if (keyValue[0] == "Line Count")
                    {
                        if (Invariant.TryParse(keyValue[1], out expectedLineCount))
                        {
                            // The list is padded with nulls up to the declared count, so a missing
                            // line is detected later as incomplete rather than silently skipped.
                            int toAdd = expectedLineCount - lines.Count;
                            if (toAdd > 0)
                            {
                                lines.AddRange(Enumerable.Repeat<string>(null, toAdd));
                            }
                        }
                    }
                    else if (Invariant.StartsWith(keyValue[0], "Line", false))
                    {
                        // It's a "Line" heading!
                        int lineNumber = 0;
                        // The substring starts after "Line " (five characters), so "Line 3" parses
                        // as 3; "Line Count" was already handled above.
                        if (Invariant.TryParse(keyValue[0].Substring(5), out lineNumber))
                        {
                            // Only values wrapped in '#' are accepted, which lets leading and
                            // trailing spaces survive the file format; "#ab #" yields "ab ".
                            if ((lineNumber > 0) && Invariant.StartsWith(keyValue[1], "#", false) && Invariant.EndsWith(keyValue[1], "#", false))
                            {
                                int toAdd = lineNumber - lines.Count;
                                if (toAdd > 0)
                                {
                                    lines.AddRange(Enumerable.Repeat<string>(null, toAdd));
                                }

                                // Line numbers are 1-based, and a repeated number overwrites the
                                // earlier value.
                                lines[lineNumber - 1] = keyValue[1].Substring(1, keyValue[1].Length - 2);
                            }
                        }
                    }
                    else if (keyValue[0] == "Character Count")
                    {
                        if (!Invariant.TryParse(keyValue[1], out expectedCharacterCount))
                        {
                            expectedCharacterCount = 0;
                        }
                    }
                }
            }

            // A declared count that is missing, not positive or not below the number of lines seen
            // means all collected lines are used; a smaller count truncates the extra lines.
            int lineIndexMaximum = expectedLineCount;
            if ((lineIndexMaximum <= 0) || (lineIndexMaximum >= lines.Count))
            {
                lineIndexMaximum = lines.Count;
            }

            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < lineIndexMaximum; i++)
            {
                string line = lines[i];
                if (line == null)
                {
                    // A gap in the numbering, or a declared count above the highest line present,
                    // leaves a null slot and makes the whole section invalid.
                    throw new InvalidDataException("Incomplete section");
                }

                stringBuilder.Append(line);
            }

            // A mismatch only logs a warning and the text is still returned; a missing "Character
            // Count" compares as 0, so any non-empty result will warn.
            if (expectedCharacterCount != stringBuilder.Length)
            {
                string warningMessage = Invariant.Format(CHARACTER_COUNT_MISMATCH, file, section);

                ExceptionLoggerUtilities.AppendWarningToLogFile(warningMessage);
            }

            return stringBuilder.ToString();
        }

        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        private static string GetPrivateProfileSection(string file, string section)
        {
            // The returned count excludes the final terminating null, so a section with "a=1" and
            // "b=2" yields 8 characters: "a=1\0b=2\0".
            int count = (int)SafeNativeMethods.GetPrivateProfileSectionW(section, _Buffer, MAX_BUFFER, file);

            if (count <= 0)
            {
                return string.Empty;
            }

            // A count of MAX_BUFFER - 2 is what the native call reports when the section was
            // truncated, so such a result is rejected rather than returned incomplete.
            if (count >= MAX_BUFFER - 2)
            {
                throw new InvalidDataException("Buffer overflow while retrieving section");
            }

            // This copies the data out of the shared _Buffer before returning, so the next native
            // call can reuse it; concurrent callers would still share the one buffer.
            return Marshal.PtrToStringUni(_Buffer, count);
        }
    }
}
