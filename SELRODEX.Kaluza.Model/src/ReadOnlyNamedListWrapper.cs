/*
 * Exposes a list as a read-only collection that can also be searched by name, using a
 * caller-supplied function to get each item's name and a comparer to match names. The list is held
 * by reference, not copied, so later changes to it show through, and every name lookup scans it
 * from the start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model {

    class ReadOnlyNamedListWrapper<T> : IReadOnlyNamedItemList<T> {

      public ReadOnlyNamedListWrapper(IList<T> items, Func<T , string> nameAccessor,
        IEqualityComparer<string> nameComparer)
      {
        if (items == null) {
          throw new ArgumentNullException("items");
        }

        if (nameAccessor == null) {
          throw new ArgumentNullException("nameAccessor");
        }

        if (nameComparer == null) {
          throw new ArgumentNullException("nameComparer");
        }

        Items = items;
        NameAccessor = nameAccessor;
        NameComparer = nameComparer;
      }

      public T this[int index] {
        get {
          return Items[index];
        }
      }

      public T this[string name] {
        get {
          // SingleOrDefault returns default(T) when no item matches and throws
          // InvalidOperationException when two or more do.
          return Items.SingleOrDefault(item => NameComparer.Equals(NameAccessor(item), name));
        }
      }

      public int Count {
        get {
          return Items.Count;
        }
      }

      public bool Contains(string name) {
        // Unlike the name indexer, duplicate names are fine here: Any stops at the first match.
        return Items.Any(item => NameComparer.Equals(NameAccessor(item), name));
      }

      public IEnumerator<T> GetEnumerator() {
        return Items.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator() {
        return Items.GetEnumerator();
      }

      IList<T> Items;
      Func<T, string> NameAccessor;
      IEqualityComparer<string> NameComparer;
    }
}
