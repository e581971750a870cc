using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model {
    /// <summary>
    /// Represents a collection of string keyword-value pairs.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public sealed class MetadataCollection
        : IEnumerable<KeyValuePair<string, string>>, IEquatable<MetadataCollection> {

        #region Public Properties


        /// <summary>
        /// Gets the number of metadata items in this <see cref="MetadataCollection"/>.
        /// </summary>
        /// <value>
        /// The number of metadata items in this <see cref="MetadataCollection"/>.
        /// </value>
        public int Count {
            get { return _Dictionary.Count; }
        }

        /// <summary>
        /// Gets or sets the value associated with the specified <paramref name="key"/>.
        /// </summary>
        /// <param name="key">
        /// The keyword of the item to get or set.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="KeyNotFoundException">
        /// <paramref name="key"/> does not exist in the collection when getting a value.
        /// </exception>
        /// <remarks>
        /// Metadata comparisons are insensitive to differences in letter case. For example, when setting the value for "foo", this property
        /// will change the value for "FOO" rather than adding a new item.
        /// 
        /// <para>
        /// Setting a value that is empty or consists only of whitespace is legal.
        /// </para>
        /// </remarks>
        public string this[string key] {
            get {
                Exception ex = IsValidKeyword(key);
                if (ex != null)
                    throw ex;
                // A missing key throws KeyNotFoundException, which is different from TryGetValue
                // returning false.
                return _Dictionary[key];
            }
            set {
                Exception ex = IsValidKeyword(key);
                if (ex != null)
                    throw ex;
                if (value == null)
                    throw new ArgumentNullException("value");
                // The stored value may differ from the one given, because Normalize can replace an
                // @ABSCALFACTOR value. Storing overwrites any existing key that differs only in
                // letter case.
                _Dictionary[key] = Normalize(key, value);
                // The owner's display name may be built from metadata, so every change that
                // succeeds invalidates it.
                _Owner.InvalidateDisplayName();
            }
        }

        /// <summary>
        /// Gets the keywords in the collection.
        /// </summary>
        /// <value>
        /// The keywords in the collection.
        /// </value>
        /// <remarks>
        /// The result of this method is an ordered collection of all unique keywords in the collection. The order in which they appear
        /// is undefined.
        /// </remarks>
        public IEnumerable<string> Keys {
            get { return _Dictionary.Keys; }
        }

        /// <summary>
        /// Gets the <see cref="DataSet"/> that owns this <see cref="MetadataCollection"/>.
        /// </summary>
        /// <value>
        /// The <see cref="DataSet"/> that owns this <see cref="MetadataCollection"/>.
        /// </value>
        public DataSet Owner {
            get { return _Owner; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Adds the specified item to the collection.
        /// </summary>
        /// <param name="key">
        /// The keyword of the item to add.
        /// </param>
        /// <param name="value">
        /// The value of the item to add.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="value"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// An item with the specified <paramref name="key"/> already exists in the collection.
        /// </exception>
        /// <remarks>
        /// Metadata comparisons are insensitive to differences in letter case. For example, the strings 'foo' and 'FOO' are treated as
        /// equal when locating metadata items in the collection.
        /// 
        /// <para>
        /// Adding a value that is empty or consists only of whitespace is legal.
        /// </para>
        /// </remarks>
        public void Add(string key, string value) {
            Exception ex = IsValidKeyword(key);
            if (ex != null)
                throw ex;
            if (value == null)
                throw new ArgumentNullException("value");
            // Dictionary.Add throws ArgumentException for a key that already exists under any
            // casing. In that case the owner is not invalidated.
            _Dictionary.Add(key, Normalize(key, value));
            _Owner.InvalidateDisplayName();
        }

        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        public void Clear() {
            _Dictionary.Clear();
            _Owner.InvalidateDisplayName();
        }

        /// <summary>
        /// Returns a value indicating whether the collection contains one or more items associated with the
        /// specified <paramref name="key"/>.
        /// </summary>
        /// <param name="key">
        /// The keyword to look for.
        /// </param>
        /// <returns>
        /// <c>true</c> if the collection contains one or more items associated with <paramref name="key"/>; otherwise <c>false</c>.
        /// </returns>
        /// <remarks>
        /// Metadata comparisons are insensitive to differences in letter case. For example, the strings 'foo' and 'FOO' are treated as
        /// equal when locating metadata items in the collection.
        /// </remarks>
        public bool ContainsKey(string key) {
            // No keyword check is made here, so a null key throws from the dictionary rather than
            // returning false.
            return _Dictionary.ContainsKey(key);
        }

        /// <summary>
        /// Copies the internal state of this <see cref="MetadataCollection"/> to the specified <paramref name="other"/>.
        /// </summary>
        /// <param name="other">
        /// The <see cref="MetadataCollection"/> to copy to.
        /// </param>
        public void CopyTo(MetadataCollection other) {
            if (other == null)
                throw new ArgumentNullException("other");
            // The target gets a new dictionary with the same case-insensitive comparer, so the two
            // collections share no state. Keeping the comparer keeps lookups on the copy
            // case-insensitive.
            other._Dictionary = new Dictionary<string, string>(_Dictionary, StringComparer.OrdinalIgnoreCase);
            // The target's owner, not this collection's owner, is the one whose display name goes
            // stale.
            other._Owner.InvalidateDisplayName();
        }

        /// <inheritdoc/>
        public bool Equals(MetadataCollection other) {
            if (other == null)
                return false;
            if (_Dictionary.Count != other._Dictionary.Count)
                return false;
            foreach (KeyValuePair<string, string> kvp in _Dictionary) {
                string otherValue = string.Empty;
                // The lookup uses the case-insensitive comparer, so "Foo" matches "FOO".
                if (!other._Dictionary.TryGetValue(kvp.Key, out otherValue))
                    return false;
                // Values are also compared ignoring case, which means "abc" equals "ABC".
                if (!kvp.Value.Equals(otherValue, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj) {
            return Equals(obj as MetadataCollection);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the <see cref="MetadataCollection"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IEnumerator"/> to iterate with.
        /// </returns>
        /// <remarks>
        /// The result of this method is an enumerator that walks the collection one <see cref="KeyValuePair"/> at a time. No guarantees are
        /// made as to the order in which the metadata items appear during this process.
        /// 
        /// <para>
        /// The pairs obtained via this enumerator have the keyword <c>Key</c> and the value <c>Value</c>, always inheriting the case of
        /// the keyword used to add the particular item.
        /// </para>
        /// </remarks>
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() {
            return _Dictionary.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        /// <inheritdoc/>
        public override int GetHashCode() {
            int hashCode = 0;
            foreach (KeyValuePair<string, string> kvp in _Dictionary)
                hashCode ^= Invariant.ToUpper(kvp.Key).GetHashCode() ^ (Invariant.ToUpper(kvp.Value).GetHashCode() << 1);
            return hashCode;
        }

        /// <summary>
        /// Returns a value indicating whether a string is a valid parameter keyword.
        /// </summary>
        /// <remarks>
        /// This method supports metadata display within Kaluza's user interface and its use is not required.
        /// </remarks>
        public static bool IsParameterKeyword(string value) {
            // This matches keywords such as "$P1N": longer than three characters, "$P" in any
            // case, then a digit. A null value throws, because the length is read first.
            return value.Length > 3 && char.IsDigit(value[2]) && Invariant.StartsWith(value, "$P", true);
        }

        /// <summary>
        /// Returns a value indicating whether the specified string is valid as the keyword of a metadata item.
        /// </summary>
        /// <param name="value">
        /// The string to check.
        /// </param>
        /// <returns>
        /// <c>true</c> if <paramref name="value"/> is valid; otherwise <c>false</c>.
        /// </returns>
        /// <remarks>
        /// Strings with leading or trailing whitespace, or empty strings, are invalid and cannot be used as metadata keywords.
        /// </remarks>
        public static Exception IsValidKeyword(string value) {
            if (value == null)
                return new ArgumentNullException("value");
            if (value.Length == 0)
                return new ArgumentException("value is empty");
            // Trim removes only leading and trailing whitespace, so spaces inside a keyword are
            // still allowed.
            if (value != value.Trim())
                return new ArgumentException("value contains leading or trailing whitespace");
            return null;
        }

        /// <summary>
        /// Removes the specified item from the collection.
        /// </summary>
        /// <param name="key">
        /// The keyword of the item to remove.
        /// </param>
        /// <returns>
        /// <c>true</c> if the item is successfully found and removed; otherwise <c>false</c>.
        /// </returns>
        /// <remarks>
        /// This method returns <c>false</c> if <b><paramref name="key"/></b> is not found in the collection.
        /// </remarks>
        public bool Remove(string key) {
            // The owner is invalidated only when an item was actually removed.
            bool removed = _Dictionary.Remove(key);
            if (removed)
                _Owner.InvalidateDisplayName();
            return removed;
        }

        /// <summary>
        /// Removes items from the collection.
        /// </summary>
        /// <param name="predicate">
        /// A predicate function from keys to bool. Only items whose keys result in true are removed.
        /// </param>
        /// <returns>
        /// The total number of items removed from the collection.
        /// </returns>
        public int RemoveAll(Func<string, bool> predicate) {
            if (predicate == null)
                throw new ArgumentNullException("predicate");
            // The matching keys are copied into a list before removing anything, because removing
            // from a dictionary while enumerating its keys would throw.
            List<string> removeKeys = _Dictionary.Keys.Where(predicate).ToList();
            foreach (string key in removeKeys)
                _Dictionary.Remove(key);
            if (removeKeys.Count > 0)
                _Owner.InvalidateDisplayName();
            return removeKeys.Count;
        }

        /// <inheritdoc/>
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.Append("Count = ");
            sb.Append(Count);
            return sb.ToString();
        }

        /// <summary>
        /// Returns a value indicating whether the collection a contains one or more items associated with the
        /// specified <paramref name="key"/>, and returns the last such item's value.
        /// </summary>
        /// <param name="key">
        /// The keyword to look for.
        /// </param>
        /// <param name="value">
        /// The value associated with the last <b><paramref name="key"/></b> found in the collection.
        /// </param>
        /// <returns>
        /// <c>true</c> if the collection contains one or more items associated with <b><paramref name="key"/></b>; otherwise false.
        /// </returns>
        public bool TryGetValue(string key, out string value) {
            return _Dictionary.TryGetValue(key, out value);
        }

        #endregion Public Methods

        #region Internal Methods

        internal MetadataCollection(DataSet owner) {
            // The case-insensitive comparer is what makes Add, the indexer, ContainsKey and
            // TryGetValue treat "foo" and "FOO" as the same key.
            _Dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _Owner = owner;
        }

        #endregion

        #region Private Methodss

        // Ensures the specified string is a valid value for the specified metadata keyword.
        static string Normalize(string key, string value) {
            string result = value;
            // Only @ABSCALFACTOR, matched in any case, is checked. A value that does not parse, or
            // that parses to zero or less, is stored as "NOT SET". For example, "0", "-5" and "x"
            // all become "NOT SET", while "250" is kept as given.
            if (Invariant.Compare(key, "@ABSCALFACTOR", true) == 0) {
                long longValue = 0;
                if (!Invariant.TryParse(value, out longValue) || longValue <= 0)
                    result = "NOT SET";
            }
            return result;
        }

        #endregion

        #region Private Fields

        // The underlying dictionary that stores all metadata items.
        Dictionary<string, string> _Dictionary;

        // The DataSet that owns this MetadataCollection.
        DataSet _Owner;

        #endregion Private Fields
    }
}
