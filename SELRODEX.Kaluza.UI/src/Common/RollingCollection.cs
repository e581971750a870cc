using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SELRODEX.Kaluza.UI.Common
{
    /// <summary>
    /// A collection with an upper bound.
    /// After reaching the bound, inserting new items will remove earlier ones.
    /// New items are added at the front.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class RollingCollection<T> : ObservableCollection<T>
    {
        private readonly int RollingCapacity;

        public RollingCollection(int rollingCapacity)
        {
            RollingCapacity = rollingCapacity;
        }

        public void Add(T item)
        {
            // Assumes a capacity of at least 1. With 0 the first Add calls RemoveAt(-1) and
            // throws.
            if (Count == RollingCapacity)
                RemoveAt(RollingCapacity - 1);
            // The newest item goes first, so AddRange leaves the input in reverse order.
            Insert(0, item);
        }

        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }
    }
}
