using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// An observable collection that can be updated when the underlying source changes.
    /// </summary>
    /// <typeparam name="TSource">The type for the source collection items.</typeparam>
    /// <typeparam name="TResult">The type for the results.</typeparam>
    public class UpdateableCollection<TSource, TResult> : ObservableCollection<TResult>, IUpdateable
    {
        private Func<TSource, TResult, bool> _EquivalenceCheck;
        private Converter<TSource, TResult> _ConvertFunction;
        private IEnumerable<TSource> _Source;
        private bool _ResultIsUpdateable;

        /// <summary>
        /// Creates a new updatable collection populated from a given source.
        /// </summary>
        /// <param name="source">The source data for this collection.</param>
        /// <param name="equiv">A function that determines if data updated from the source object are
        /// equivalent to the target.</param>
        /// <param name="convert">A function to convert from the source type to the result type.</param>
        public UpdateableCollection(IEnumerable<TSource> source,  Func<TSource, TResult, bool> equiv, Converter<TSource, TResult> convert)
        {
            _EquivalenceCheck = equiv;
            _ConvertFunction = convert;
            SourceCollection = source;
            // The interface is matched by its simple name, so any interface called IUpdateable
            // qualifies. When it matches, each item is refreshed after the list itself is aligned.
            _ResultIsUpdateable = typeof(TResult).GetInterface("IUpdateable") != null;
        }

        /// <summary>
        /// The source collection for this collection.
        /// </summary>
        public IEnumerable<TSource> SourceCollection
        {
            get { return _Source; }
            set 
            { 
                _Source = value; 
                // Setting a source discards every existing item, and ClearItems disposes them,
                // before the new source is converted from scratch.
                Clear();
                Update();
            }
        }

        /// <summary>
        /// Clear items, disposing them if they are IDisposable.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (TResult item in this)
            {
                var disposable = item as IDisposable;
                if(disposable != null)
                {
                    disposable.Dispose();
                }
            }

            base.ClearItems();
        }

        /// <summary>
        /// Calling this function causes this collection to update itself to exactly match the source
        /// collection.
        /// </summary>
        public void Update()
        {
            CollectionUtilities.UpdateCollection(_Source, this, _EquivalenceCheck, _ConvertFunction, null);

            if (_ResultIsUpdateable)
            {
                foreach(IUpdateable item in this)
                {
                    item.Update();
                }
            }
        }
    }

    public class UpdateableCollection<T> : ObservableCollection<T>, IUpdateable
    {
        private IEnumerable<T> _Source;
        private Func<T, T, bool> _EquivalenceCheck;
        private Replace<T, T> _Replace;

        public UpdateableCollection(IEnumerable<T> source)
        {
            SourceCollection = source;
            // The default equivalence tolerates nulls, and two nulls count as equivalent.
            _EquivalenceCheck = (a, b) => a != null ? a.Equals(b) : b != null ? b.Equals(a) : true;
        }

        public UpdateableCollection(IEnumerable<T> source, Func<T, T, bool> equivalenceCheck) :
            this(source)
        {
            _EquivalenceCheck = equivalenceCheck;
        }

        public UpdateableCollection(IEnumerable<T> source, Func<T, T, bool> equivalenceCheck, Replace<T, T> replace) :
            this(source, equivalenceCheck)
        {
            _Replace = replace;
        }

        public IEnumerable<T> SourceCollection
        {
            get { return _Source; }
            set
            {
                _Source = value;
                Clear();
                Update();
            }
        }

        public void Update()
        {
            CollectionUtilities.UpdateCollection<T>(_Source, this, _EquivalenceCheck, _Replace);
        }
    }

    /// <summary>
    /// Utility functions for performing common collection operations.
    /// </summary>
    public static class CollectionUtilities
    {
        /// <summary>
        /// Updates an observable collection to exactly match another collection.
        /// </summary>
        /// <typeparam name="T">The type of the collection.</typeparam>
        /// <param name="updated">The collection with updated data.</param>
        /// <param name="toUpdate">The collection to update.</param>
        public static void UpdateCollection<T>(IEnumerable<T> updated, ObservableCollection<T> toUpdate, Func<T, T, bool> equivalenceCheck, Replace<T, T> replace)
        {
            // Identity conversion, so inserted items are the source items themselves.
            UpdateCollection<T, T>(updated, toUpdate, equivalenceCheck, a => a, replace);
        }

        /// <summary>
        /// Update a collection of one type so that it matches another collection of a different
        /// type.
        /// </summary>
        public static void UpdateCollection<TUpdated, TToUpdate>(IEnumerable<TUpdated> updated, ObservableCollection<TToUpdate> toUpdate, Func<TUpdated, TToUpdate, bool> equiv, Converter<TUpdated, TToUpdate> convert, Replace<TUpdated, TToUpdate> replace)
        {
            int i;

            // Check parameters.
            if (toUpdate == null)
            {
                throw new ArgumentNullException("toUpdate");
            }

            i = 0;

            // Walk the updated list.
            if (updated != null)
            {
                // Each pass makes position i match newItem. The target entries before i already
                // equal the source prefix, so after the walk only a tail beyond the source length
                // can remain.
                foreach (TUpdated newItem in updated)
                {
                    while (true)
                    {
                        // Past the end of the current list, so append.
                        if (toUpdate.Count <= i)
                        {
                            toUpdate.Insert(i, convert(newItem));
                            break;
                        }

                        // If the item is equivalent, move on to the next one.
                        if (equiv(newItem, toUpdate[i]))
                        {
                            break;
                        }

                        // We have something that needs to be updated.

                        // Get the indexes of the difference.
                        int indexOfNewInToUpdate = IndexOf(updated, i, a => equiv(a, toUpdate[i]));
                        int indexOfOldInToUpdate = IndexOf(toUpdate, i, a => equiv(newItem, a));

                        // If both items don't exist in the other collection, consider it a replacement.
                        if (indexOfOldInToUpdate == -1 && indexOfNewInToUpdate == -1)
                        {
                            if (replace != null)
                            {
                                replace(toUpdate, i, newItem);
                            }
                            else
                            {
                                RemoveWithDispose(toUpdate, i);
                                toUpdate.Insert(i, convert(newItem));
                            }
                            break;
                        }

                        // The item at i no longer exists in the source. It is removed, and the
                        // same i is retried against the next target item.
                        if (indexOfNewInToUpdate == -1)
                        {
                            RemoveWithDispose(toUpdate, i);
                            continue;
                        }
                        // newItem is new to the target, so it is inserted ahead of the current
                        // item, which the source still needs later.
                        if (indexOfOldInToUpdate == -1)
                        {
                            toUpdate.Insert(i, convert(newItem));
                            break;
                        }
                        // The current target item belongs further down than newItem's match. It is
                        // moved there and i is retried, which should bring the match nearer.
                        if (indexOfNewInToUpdate > indexOfOldInToUpdate)
                        {
                            // A source index can exceed the target length, so the move is clamped
                            // to the last slot.
                            if (indexOfNewInToUpdate >= toUpdate.Count)
                            {
                                toUpdate.Move(i, toUpdate.Count - 1);
                            }
                            else
                            {
                                toUpdate.Move(i, indexOfNewInToUpdate);
                            }
                            continue;
                        }

                        // The match sits later in the target, so it is pulled up to i. Example:
                        // source [A,B,C] and target [B,A,C] give index 1 for both lookups at i=0,
                        // so A moves from 1 to 0, giving [A,B,C].
                        toUpdate.Move(indexOfOldInToUpdate, i);
                        break;
                    }

                    i++;
                }
            }

            // We've exhausted the collection, so remove the rest of toUpdate.
            while(toUpdate.Count > i)
            {
                // Trailing items with no source counterpart are removed and disposed.
                RemoveWithDispose(toUpdate, i);
            }
        }

        private static void RemoveWithDispose(IList list, int index)
        {
            IDisposable disposable = list[index] as IDisposable;
            // The item is removed before it is disposed, so collection-change observers never see
            // a disposed item still in the list.
            list.RemoveAt(index);
            if(disposable != null)
            {
                disposable.Dispose();
            }
        }

        /// <summary>
        /// This returns the first match at or after start only; the items before start already
        /// match the source, so duplicate equivalent items resolve to the one not yet placed.
        /// </summary>
        private static int IndexOf<T>(IEnumerable<T> collection, int start, Predicate<T> predicate)
        {
            int i = 0;
            foreach (T item in collection)
            {
                if (i >= start && predicate(item))
                {
                    return i;
                }
                i++;
            }
            return -1;
        }
    }
}
