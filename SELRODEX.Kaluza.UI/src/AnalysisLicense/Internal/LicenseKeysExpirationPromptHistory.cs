/*
 * Keeps the last check time for each license key, loaded once from a user setting when the object
 * is built and written back to that setting on every change. GetKeyLastCheckTime reads only the
 * in-memory dictionary. SetKeyLastCheckTime updates that dictionary and then re-serializes all of
 * it through SaveHistory. Keys are lower-cased and trimmed on both read and write, so "ABC " and
 * "abc" share one entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.AnalysisLicense.Internal
{
    /// <summary>
    /// Load the user's last prompt configs information from settings.
    /// </summary>
    internal sealed class LicenseKeysExpirationPromptHistory
    {
        private static readonly UnicodeEncoding _Encoding = new UnicodeEncoding();

        /// <summary>
        /// Keyed by the lower-cased, trimmed key id. It is filled only in the constructor and
        /// changed only by SetKeyLastCheckTime.
        /// </summary>
        private readonly Dictionary<string, DateTime> _History;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseKeysExpirationPromptHistory"/> class.
        /// </summary>
        public LicenseKeysExpirationPromptHistory()
        {
            _History = LoadHistory();
        }

        /// <summary>
        /// Gets the key's last check time.
        /// </summary>
        /// <param name="keyId">The key identifier.</param>
        /// <returns>Last check time associated with the key, if no corrected item found, <see cref="DateTime.MinValue"/> will be returned.</returns>
        public DateTime GetKeyLastCheckTime(string keyId)
        {
            return GetPromptEntryFromHistory(keyId);
        }

        /// <summary>
        /// Sets the key's last check time.
        /// </summary>
        /// <param name="keyId">The key identifier.</param>
        /// <param name="checkTime">The check time.</param>
        public void SetKeyLastCheckTime(string keyId, DateTime checkTime)
        {
            if (string.IsNullOrWhiteSpace(keyId))
                return;
            var keyIdLower = keyId.ToLower().Trim();
            _History[keyIdLower] = checkTime;
            // The whole dictionary is re-encoded each time, so the setting holds every entry kept
            // in memory.
            SaveHistory(_History);
        }


        private DateTime GetPromptEntryFromHistory(string keyId)
        {
            // Null or blank ids, and ids with no entry, give DateTime.MinValue, which compares
            // earlier than any stored time.
            var lastCheckTime = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(keyId))
            {
                return lastCheckTime;
            }
            try
            {
                var keyIdLower = keyId.ToLower().Trim();
                if (_History.ContainsKey(keyIdLower))
                {
                    lastCheckTime = _History[keyIdLower];
                }
            }
            catch (Exception)
            {
            }
            return lastCheckTime;

        }


        private Dictionary<string, DateTime> LoadHistory()
        {
            var entries = new Dictionary<string, DateTime>();
            var storedHistroyStr = Settings.Default.License_ExpirationPrompt_History;
            if (string.IsNullOrWhiteSpace(storedHistroyStr))
            {
                return entries;
            }
            try
            {
                // The stored form is Base64 of UTF-16 text. Rows are split by char 4, and each row
                // is a key, then char 3, then the time.
                var readFromBytes = Convert.FromBase64String(storedHistroyStr);
                var stringView = _Encoding.GetString(readFromBytes);
                const char rowDelimeter = (char)4;
                const char colDelimeter = (char)3;
                // Null characters at either end are stripped so they do not end up inside the
                // first or last row.
                stringView = stringView.Trim('\0');
                var promptEntries = stringView.Split(rowDelimeter);
                foreach (var p in promptEntries)
                {
                    try
                    {
                        var pCols = p.Split(colDelimeter);
                        // A row with no second column or an unparseable time throws here and only
                        // that row is skipped. A later duplicate key overwrites an earlier one.
                        entries[pCols[0]] = DateTime.Parse(pCols[1], CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            // Bad Base64 is caught by the outer handler, which leaves the dictionary empty.
            return entries;
        }

        private void SaveHistory(Dictionary<string, DateTime> entries)
        {
            const char rowDelimeter = (char)4;
            const char colDelimeter = (char)3;
            // The setting is set to empty, which LoadHistory reads back as no entries.
            if (entries == null ||!entries.Any())
            {
                Settings.Default.License_ExpirationPrompt_History = string.Empty;
                return;
            }
            var sBuilderForWrite = new StringBuilder();
            foreach (var entry in entries)
            {
                // Format "s" writes yyyy-MM-ddTHH:mm:ss with no offset. LoadHistory parses it
                // back, but fractions of a second and the DateTime kind are lost.
                sBuilderForWrite.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}{2}{3}", entry.Key, colDelimeter, entry.Value.ToString("s", CultureInfo.InvariantCulture), rowDelimeter);
            }
            // The trailing row delimiter is dropped so that splitting on load does not yield an
            // empty last row.
            var strForWrite = sBuilderForWrite.ToString().TrimEnd(rowDelimeter);
            var writeToBytes = _Encoding.GetBytes(strForWrite);
            Settings.Default.License_ExpirationPrompt_History = Convert.ToBase64String(writeToBytes);
        }
    }
}
