namespace SELRODEX.Kaluza.Plot
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A plot parameter collection is a collection of parameters with change notification.
    /// </summary>
    /// <typeparam name="T">
    /// The parameter type.
    /// </typeparam>
    public class PlotParameterCollection<T> : PlotItem, IList<T>
    {
        #region Fields

        /// <summary>
        /// The parameters.
        /// </summary>
        private readonly IList<T> Parameters;

        /// <summary>
        /// The read only parameter collection.
        /// </summary>
        private PlotParameterCollection<T> ReadOnlyParameters;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotParameterCollection&lt;T&gt;"/> class.
        /// </summary>
        public PlotParameterCollection()
            : this(new List<T>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotParameterCollection&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public PlotParameterCollection(IList<T> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            // The list is wrapped, not copied, so changes made directly to it elsewhere raise no
            // OnChanged.
            this.Parameters = parameters;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the number of parameters.
        /// </summary>
        public int Count
        {
            get
            {
                return this.Parameters.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter collection is read only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Follows the wrapped list. When this is true, the mutating members below throw
                // from the inner list.
                return this.Parameters.IsReadOnly;
            }
        }

        /// <summary>
        /// Gets or sets the parameter at a specified index
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        public T this[int index]
        {
            get
            {
                return this.Parameters[index];
            }

            set
            {
                // For a value type T, a value is never null, so this check only guards reference
                // types.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Assigning an equal value does nothing and raises no change notification.
                if (Equals(this.Parameters[index], value))
                {
                    return;
                }

                this.Parameters[index] = value;
                this.OnChanged();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a read only version of the parameter collection.
        /// </summary>
        /// <returns>
        /// The <see cref="PlotParameterCollection&lt;T&gt;"/>.
        /// </returns>
        public PlotParameterCollection<T> AsReadOnly()
        {
            // Cached after the first call. A list that is already read-only is returned as this
            // collection itself. Otherwise the read-only wrapper is a live view over the same
            // list.
            return this.ReadOnlyParameters ?? (this.ReadOnlyParameters = this.Parameters.IsReadOnly ? this : new PlotParameterCollection<T>(new ReadOnlyCollection<T>(this.Parameters)));
        }

        /// <summary>
        /// Adds the parameters.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public void AddRange(IEnumerable<T> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            var changed = false;
            // A null item throws partway through the loop. Items already added stay in the list,
            // and no change notification is raised.
            foreach (var item in parameters)
            {
                if (item == null)
                {
                    throw new ArgumentException("The values in the parameters collection must be non-null!");
                }

                this.Parameters.Add(item);
                changed = true;
            }

            // An empty input changes nothing and raises nothing.
            if (changed)
            {
                this.OnChanged();
            }
        }

        /// <summary>
        /// Copies the parameters.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public void Copy(IEnumerable<T> parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            // The list is cleared first, so a null item partway through leaves it partly filled.
            // OnChanged is raised even when the input is empty.
            this.Parameters.Clear();
            foreach (var item in parameters)
            {
                if (item == null)
                {
                    throw new ArgumentException("The values in the parameters collection must be non-null!");
                }

                this.Parameters.Add(item);
            }

            this.OnChanged();
        }

        /// <summary>
        /// Determines the index of a particular value.
        /// </summary>
        /// <param name="item">
        /// The object to locate.
        /// </param>
        /// <returns>
        /// The index.
        /// </returns>
        public int IndexOf(T item)
        {
            return this.Parameters.IndexOf(item);
        }

        /// <summary>
        /// Inserts a value at a particular index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index.
        /// </param>
        /// <param name="item">
        /// The item.
        /// </param>
        public void Insert(int index, T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            this.Parameters.Insert(index, item);
            this.OnChanged();
        }

        /// <summary>
        /// Adds a value at the end of the collection.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        public void Add(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            this.Parameters.Add(item);
            this.OnChanged();
        }

        /// <summary>
        /// Clears the parameters.
        /// </summary>
        public void Clear()
        {
            // Count is taken before clearing, so clearing an empty collection raises no
            // notification.
            int count = this.Count;
            this.Parameters.Clear();
            if (count > 0)
            {
                this.OnChanged();
            }
        }

        /// <summary>
        /// Determines whether the collection contains a particular value.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// The <see langword="true"/> if the value is contained otherwise <see langword="false"/>.
        /// </returns>
        public bool Contains(T item)
        {
            return this.Parameters.Contains(item);
        }

        /// <summary>
        /// Copies the collection to a specified array.
        /// </summary>
        /// <param name="array">
        /// The array.
        /// </param>
        /// <param name="arrayIndex">
        /// The start index.
        /// </param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            this.Parameters.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes a specified value from the collection.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// The <see langword="true"/> if the item was removed.
        /// </returns>
        public bool Remove(T item)
        {
            // A notification is raised only when an item was actually removed.
            if (!this.Parameters.Remove(item))
            {
                return false;
            }

            this.OnChanged();
            return true;
        }

        /// <summary>
        /// Removes the parameter at a specified index.
        /// </summary>
        /// <param name="index">
        /// The index.
        /// </param>
        public void RemoveAt(int index)
        {
            // An invalid index throws from the inner list before OnChanged is raised.
            this.Parameters.RemoveAt(index);
            this.OnChanged();
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator&lt;T&gt;"/>.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates the inner list directly, so changing the collection during a foreach
            // throws, just as with the list itself.
            return this.Parameters.GetEnumerator();
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator"/>.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Parameters.GetEnumerator();
        }

        #endregion
    }
}
