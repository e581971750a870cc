using System.Linq;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Container for correlation series.
  /// </summary>
  public class CorrelationSeriesCollection : System.Collections.Generic.IEnumerable<CorrelationSeries>, System.Collections.IEnumerable, System.IEquatable<CorrelationSeriesCollection>
  {
    /// <summary>
    /// Maximum allowed series.
    /// </summary>
    private static int _MaximumSeriesCount = SELRODEX.Kaluza.Model.Properties.Settings.Default.MaximumSeriesPerCorrelationSheetItem;

    /// <summary>
    /// List of correlation series.
    /// </summary>
    private System.Collections.Generic.List<CorrelationSeries> _List = new System.Collections.Generic.List<CorrelationSeries>();

    /// <summary>
    /// Correlation sheet item instance.
    /// </summary>
    private CorrelationSheetItem _Owner;

    /// <summary>
    /// Gets the number of series.
    /// </summary>
    public int Count
    {
      get
      {
        return _List.Count;
      }
    }

    /// <summary>
    /// Gets the maximum number of series configurable. Configure this property via Kaluza.Model.Properties.Settings.MaximumSeriesPerCorrelationSheetItem.
    /// </summary>
    public static int MaximumSeriesCount
    {
      get
      {
        return _MaximumSeriesCount;
      }
    }

    /// <summary>
    /// Gets the series at the specified index.
    /// </summary>
    /// <param name="index">Index to retrieve (zero indexed).</param>
    /// <value>Correlation series.</value>
    public CorrelationSeries this[int index]
    {
      get
      {
        return _List[index];
      }
    }

    /// <summary>
    /// Gets the owning correlation sheet item.
    /// </summary>
    public CorrelationSheetItem Owner
    {
      get
      {
        return _Owner;
      }
    }

    /// <summary>
    /// Add the series to the collection.
    /// </summary>
    /// <returns>The added series.</returns>
    public CorrelationSeries Add()
    {
      var reason = CanAdd();
      if (reason != null)
      {
        throw new SELRODEX.Kaluza.Core.KaluzaException(reason);
      }

      // New series go to the front, so index 0 is always the most recently added one.
      Constrained((a) => a._List.Insert(0, new CorrelationSeries(a)));
      return _List[0];
    }

    /// <summary>
    /// Determines whether a Add will be successful. It is not recommended to use this method in singular conditionals i.e. if(CanAdd() == null) instead use try catch blocks.
    /// </summary>
    /// <returns>Null if asserted else a KaluzaMessage.</returns>
    public SELRODEX.Kaluza.Core.KaluzaMessage CanAdd()
    {
      // The limit is read once from application settings when the type loads; changes after that
      // are not seen.
      if (_List.Count >= _MaximumSeriesCount)
      {
        return ModelMessages.TooManyCorrelationSeries();
      }

      return null;
    }

    /// <summary>
    /// Removes all elements from the list.
    /// </summary>
    public void Clear()
    {
      Constrained((a) => a._List.Clear());
    }

    /// <summary>
    /// Copies existing series to another instance.
    /// </summary>
    /// <param name="other">Instance to copy to.</param>
    public void CopyTo(CorrelationSeriesCollection other)
    {
      if (other == null) throw new System.ArgumentNullException("other");

      other.Clear();
      // Iterating from the end while Add inserts at the front rebuilds the target in the same
      // order as the source.
      for (var i = _List.Count - 1; i >= 0; --i)
      {
        // Add checks the maximum, so copying more series than the limit throws part-way with the
        // target partly filled.
        this._List[i].CopyTo(other.Add());
      }
    }

    /// <summary>
    /// Determines whether this instance is equal to <paramref name="obj">obj</paramref>.
    /// </summary>
    /// <param name="obj">The instance to compare with this instance.</param>
    /// <returns><c>true</c> if this instance and <paramref name="obj">obj</paramref> are equal; <c>false</c> otherwise.</returns>
    public override bool Equals(object obj)
    {
      return Equals(obj as CorrelationSeriesCollection);
    }

    /// <summary>
    /// Determines whether this instance is equal to <paramref name="other">other</paramref>.
    /// </summary>
    /// <param name="other">The instance to compare with this instance.</param>
    /// <returns><c>true</c> if this instance and <paramref name="other">other</paramref> are equal; <c>false</c> otherwise.</returns>
    public bool Equals(CorrelationSeriesCollection other)
    {
      if (other == null) return false;
      return _List.SequenceEqual(other);
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    /// <returns>The enumerator that can be used to iterate through the collection.</returns>
    public System.Collections.Generic.IEnumerator<CorrelationSeries> GetEnumerator()
    {
      return _List.GetEnumerator();
    }

    /// <summary>
    /// Returns a enumerator that iterates through the collection.
    /// </summary>
    /// <returns>The enumerator that can be used to iterate through the collection.</returns>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    /// <summary>
    /// Returns the hash code for this instance.
    /// </summary>
    /// <returns>A 32-bit signed integer that is the hash code for this instance.</returns>
    public override int GetHashCode()
    {
      return _List.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode());
    }

    /// <summary>
    /// Moves a series from one index to another.
    /// </summary>
    /// <param name="from">Index of series to move.</param>
    /// <param name="to">Index to move the specified series to.</param>
    public void Move(int from, int to)
    {
      if (from < 0 || from >= _List.Count) throw new System.ArgumentOutOfRangeException("from");
      if (to < 0 || to >= _List.Count) throw new System.ArgumentOutOfRangeException("to");

      if (from != to)
      {
        Constrained((a) =>
        {
          // Inserting before removing means the source shifts by one when moving towards the
          // front; for from 1 and to 3 the element is inserted at 4, then index 1 is removed,
          // leaving it at 3.
          a._List.Insert((to > from) ? to + 1 : to, a._List[from]);
          // When moving towards the front, the earlier insert has pushed the source one place
          // right, hence from + 1; for from 3 and to 1 it is inserted at 1 and removed from 4.
          a._List.RemoveAt((to < from) ? from + 1 : from);
        });
      }
    }

    /// <summary>
    /// Removes all elements that match the given predicate.
    /// </summary>
    /// <param name="series">Predicate used to evaluate elements for removal.</param>
    public void RemoveAll(System.Predicate<CorrelationSeries> series)
    {
      Constrained((a) => a._List.RemoveAll(series));
    }

    /// <summary>
    /// Removes the element at the specified index of the list.
    /// </summary>
    /// <param name="index">The zero-based index of the element to remove.</param>
    public void RemoveAt(int index)
    {
      Constrained((a) => a._List.RemoveAt(index));
    }

    /// <summary>
    /// Gets the enclosing protocol.
    /// </summary>
    internal Protocol Protocol
    {
      get
      {
        if (_Owner.Owner == null) return null;
        return _Owner.Owner.Sheet._Owner._Owner;
      }
    }

    /// <summary>
    /// Provides named re-entrant locking for this instance.
    /// </summary>
    internal void Constrained(System.Action<CorrelationSeriesCollection> action)
    {
      SheetItem.Constrained<CorrelationSheetItem>(_Owner, (a) => action(a.CorrelationSeries));
    }

    /// <summary>
    /// Find the instance provided by index.
    /// </summary>
    /// <param name="series">Series requested.</param>
    /// <returns>The index of the specified series.</returns>
    internal int FindInstance(CorrelationSeries series)
    {
      // Returns -1 when the series is not in the list, which Constrained on the series treats as a
      // no-op.
      return _List.FindIndex(a => object.ReferenceEquals(a, series));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CorrelationSeriesCollection"/> class.
    /// </summary>
    /// <param name="owner">Correlation sheet item.</param>
    internal CorrelationSeriesCollection(CorrelationSheetItem owner)
    {
      _Owner = owner;
    }
  }
}
