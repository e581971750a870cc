/*
 * Exposes a dictionary and a list through the read-only interfaces by forwarding every member to
 * the wrapped collection without copying it. Changes made to the source through other references
 * show through the wrapper, and the wrapper itself offers no way to modify the source.
 */
using System.Collections;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Model
{
    internal sealed class ReadOnlyDictionaryWrapper<TKey, TValue> :
        IReadOnlyDictionary<TKey, TValue>
    {
        IDictionary<TKey, TValue> _SourceDictionary;

        public ReadOnlyDictionaryWrapper(IDictionary<TKey, TValue> source)
        {
            // The source is stored as given; a null source is accepted here and fails only on
            // first use.
            _SourceDictionary = source;
        }

        public TValue this[TKey key]
        {
            get { return _SourceDictionary[key]; }
        }

        public IEnumerable<TKey> Keys
        {
            get { return _SourceDictionary.Keys; }
        }

        public IEnumerable<TValue> Values
        {
            get { return _SourceDictionary.Values; }
        }

        public bool ContainsKey(TKey key)
        {
            return _SourceDictionary.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            // The out value is passed straight through, so on a miss it holds whatever the source
            // dictionary assigns.
            return _SourceDictionary.TryGetValue(key, out value);
        }

        public int Count
        {
            get { return _SourceDictionary.Count; }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _SourceDictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator comes from the source's own IEnumerable implementation
            // rather than from the generic one.
            return ((IEnumerable)_SourceDictionary).GetEnumerator();
        }
    }

    internal sealed class ReadOnlyListWrapper<T> : IReadOnlyList<T>
    {
        IList<T> _SourceList;

        public ReadOnlyListWrapper(IList<T> source)
        {
            _SourceList = source;
        }

        public T this[int index]
        {
            get { return _SourceList[index]; }
        }

        public int Count
        {
            get { return _SourceList.Count; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _SourceList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator comes from the source's own IEnumerable implementation
            // rather than from the generic one.
            return ((IEnumerable)_SourceList).GetEnumerator();
        }
    }
}
