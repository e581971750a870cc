using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SELRODEX.Kaluza.Core.Protocol
{
    /// <summary>
    /// Stands in for the Windows profile (INI file) functions that IniFile calls, with their
    /// arguments and results, written in managed code so that the INI reads run on every
    /// platform. Section and key names are compared without regard to case; names, keys and
    /// values are trimmed, and the first of two equal keys counts.
    /// </summary>
    internal static class SafeNativeMethods
    {
        private sealed class Section
        {
            public string Name;
            public List<KeyValuePair<string, string>> Entries = new List<KeyValuePair<string, string>>();
        }

        private static List<Section> Read(string file)
        {
            var sections = new List<Section>();
            if (!File.Exists(file))
                return sections;
            Section current = null;
            foreach (var raw in File.ReadAllLines(file, Encoding.Default))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = new Section { Name = line.Substring(1, line.Length - 2).Trim() };
                    sections.Add(current);
                }
                else if (current != null && line.Length > 0 && !line.StartsWith(";"))
                {
                    int equals = line.IndexOf('=');
                    string key = equals < 0 ? line : line.Substring(0, equals).Trim();
                    string value = equals < 0 ? null : line.Substring(equals + 1).Trim();
                    current.Entries.Add(new KeyValuePair<string, string>(key, value));
                }
            }
            return sections;
        }

        private static Section Find(List<Section> sections, string section)
        {
            return sections.FirstOrDefault(s => string.Equals(s.Name, section, StringComparison.OrdinalIgnoreCase));
        }

        private static string Lookup(string section, string key, string file)
        {
            var found = Find(Read(file), section);
            if (found == null)
                return null;
            return found.Entries.Where(e => e.Value != null && string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase))
                .Select(e => e.Value).FirstOrDefault();
        }

        /// <summary>
        /// Copies the strings, each ended by a null, and a final null into the buffer; returns the
        /// characters copied, the final null left out, or size - 2 when they do not fit.
        /// </summary>
        private static uint CopyList(IEnumerable<string> items, IntPtr buffer, uint size, bool unicode)
        {
            var text = string.Concat(items.Select(i => i + "\0")) + "\0";
            if (size < 2)
                return 0;
            uint count = (uint)text.Length - 1;
            if (text.Length > size)
            {
                text = text.Substring(0, (int)size - 2) + "\0\0";
                count = size - 2;
            }
            byte[] bytes = unicode ? Encoding.Unicode.GetBytes(text) : Encoding.Default.GetBytes(text);
            Marshal.Copy(bytes, 0, buffer, bytes.Length);
            return count;
        }

        public static uint GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnedString, int size, string file)
        {
            var value = Lookup(section, key, file) ?? defaultValue ?? "";
            if (value.Length > 1 && ((value[0] == '"' && value[value.Length - 1] == '"') || (value[0] == '\'' && value[value.Length - 1] == '\'')))
                value = value.Substring(1, value.Length - 2);
            if (value.Length > size - 1)
                value = value.Substring(0, size - 1);
            returnedString.Clear().Append(value);
            return (uint)value.Length;
        }

        /// <summary>
        /// Leading digits of the value, with an optional sign; the default when there are none.
        /// </summary>
        public static uint GetPrivateProfileInt(string section, string key, int defaultValue, string file)
        {
            var value = Lookup(section, key, file);
            if (value == null)
                return unchecked((uint)defaultValue);
            int end = value.StartsWith("-") ? 1 : 0;
            while (end < value.Length && char.IsDigit(value[end]))
                end++;
            int result;
            if (!int.TryParse(value.Substring(0, end), out result))
                return unchecked((uint)defaultValue);
            return unchecked((uint)result);
        }

        /// <summary>
        /// The section names in the character size of the platform, as the functions that
        /// IniFile reads with PtrToStringAuto write them.
        /// </summary>
        public static uint GetPrivateProfileSectionNames(IntPtr buffer, uint size, string file)
        {
            return CopyList(Read(file).Select(s => s.Name), buffer, size, Marshal.SystemDefaultCharSize == 2);
        }

        /// <summary>
        /// The "key=value" lines of the section in UTF-16.
        /// </summary>
        public static uint GetPrivateProfileSectionW(string section, IntPtr buffer, uint size, string file)
        {
            var found = Find(Read(file), section);
            if (found == null)
                return 0;
            return CopyList(found.Entries.Select(e => e.Value == null ? e.Key : e.Key + "=" + e.Value), buffer, size, true);
        }

        /// <summary>
        /// Sets the key, adding the section and key where missing; a null value deletes the key
        /// and a null key the whole section.
        /// </summary>
        public static bool WritePrivateProfileString(string section, string key, string value, string file)
        {
            var sections = Read(file);
            var found = Find(sections, section);
            if (found == null)
            {
                if (key == null || value == null)
                    return true;
                found = new Section { Name = section };
                sections.Add(found);
            }
            if (key == null)
            {
                sections.Remove(found);
            }
            else
            {
                int index = found.Entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                    found.Entries.RemoveAt(index);
                if (value != null)
                    found.Entries.Insert(index < 0 ? found.Entries.Count : index, new KeyValuePair<string, string>(key, value));
            }
            var text = new StringBuilder();
            foreach (var s in sections)
            {
                text.Append('[').Append(s.Name).AppendLine("]");
                foreach (var e in s.Entries)
                    text.AppendLine(e.Value == null ? e.Key : e.Key + "=" + e.Value);
            }
            File.WriteAllText(file, text.ToString(), Encoding.Default);
            return true;
        }
    }
}
