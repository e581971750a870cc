using System.Linq;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Container for data sets in a correlation sheet item.
  /// </summary>
  public class CorrelationDataSetCollection : System.Collections.Generic.IEnumerable<CorrelationDataSet>, System.Collections.IEnumerable, IReadOnlyCollectionSource<CorrelationDataSet>, System.IEquatable<CorrelationDataSetCollection>
  {
    /// <summary>
    /// List of data sets.
    /// </summary>
    private System.Collections.Generic.List<CorrelationDataSet> _List = new System.Collections.Generic.List<CorrelationDataSet>();

    /// <summary>
    /// Correlation sheet item instance.
    /// </summary>
    private CorrelationSheetItem _Owner;

    /// <summary>
    /// Gets the number of data sets.
    /// </summary>
    public int Count
    {
      get
      {
        return _List.Count;
      }
    }

    /// <summary>
    /// Gets the data set at the specified index.
    /// </summary>
    /// <param name="index">Index of item.</param>
    /// <value>Data set.</value>
    public CorrelationDataSet this[int index]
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
    /// Gets this instance as a read-only collection.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<CorrelationDataSet> AsReadOnly()
    {
      return _List.AsReadOnly();
    }

    /// <summary>
    /// Copy this instance to another instance.
    /// </summary>
    /// <param name="other">Instance to copy to.</param>
    public void CopyTo(CorrelationDataSetCollection other)
    {
      if (other == null) throw new System.ArgumentNullException("other");
      // Existing target entries are overwritten in place so their identity is kept; only the
      // shortfall is created through Add.
      for (var i = 0; i < _List.Count; ++i)
      {
        if (i < other._List.Count)
        {
          _List[i].CopyTo(other._List[i]);
        }
        else
        {
          _List[i].CopyTo(other.Add());
        }
      }
      // The target is sized to the protocol's data set references (or to this instance when the
      // target has no protocol), so surplus source entries are dropped and missing ones are added
      // with default settings.
      var protocol = other.Protocol;
      var targetCount = protocol != null ? protocol.DataSetRefs.Count : _List.Count;
      while (other._List.Count < targetCount)
      {
        // Padding adds directly to the list without taking the sheet lock, unlike Add.
        other._List.Add(new CorrelationDataSet(other));
      }
      while (other._List.Count > targetCount)
      {
        // Trailing entries are removed first, so any source entries beyond the data set reference
        // count are lost.
        other._List.RemoveAt(other._List.Count - 1);
      }
    }

    /// <summary>
    /// Gets whether two instances are identical.
    /// </summary>
    /// <param name="obj">Instance to compare.</param>
    public override bool Equals(object obj)
    {
      return Equals(obj as CorrelationDataSetCollection);
    }

    /// <summary>
    /// Gets whether two instances are identical.
    /// </summary>
    /// <param name="other">Instance to compare.</param>
    public bool Equals(CorrelationDataSetCollection other)
    {
      if (other == null) return false;
      return _List.SequenceEqual(other);
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    public System.Collections.Generic.IEnumerator<CorrelationDataSet> GetEnumerator()
    {
      return _List.GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator that iterates through the collection.
    /// </summary>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    /// <summary>
    /// Gets the hash code of this instance.
    /// </summary>
    public override int GetHashCode()
    {
      // XOR of element hashes ignores order, so two lists with the same entries in a different
      // order hash alike while Equals, being order-sensitive, reports them unequal; two identical
      // entries cancel to zero.
      return _List.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode());
    }

    /// <summary>
    /// Gets a string that represents the value of this instance.
    /// </summary>
    public override string ToString()
    {
      return SELRODEX.Kaluza.Core.Invariant.Format("Count = {0}", _List.Count);
    }

    /// <summary>
    /// Gets the enclosing protocol.
    /// </summary>
    internal Protocol Protocol
    {
      get
      {
        // An item not yet placed on a sheet has no protocol; callers must allow for null.
        if (_Owner.Owner == null) return null;
        return _Owner.Owner.Sheet._Owner._Owner;
      }
    }

    /// <summary>
    /// Adds an element to the list.
    /// </summary>
    internal CorrelationDataSet Add()
    {
      Constrained((a) => a._List.Add(new CorrelationDataSet(a)));
      return _List[_List.Count - 1];
    }

    /// <summary>
    /// Removes all elements from the list.
    /// </summary>
    internal void Clear()
    {
      Constrained((a) => a._List.Clear());
    }

    /// <summary>
    /// Provides named re-entrant locking for this instance.
    /// </summary>
    /// <param name="action">The action to perform once the lock is acquired.</param>
    /// <remarks>
    /// Locking is based on the owning Sheet instance, if there is no owning sheet then the action executes immediately.
    /// </remarks>
    internal void Constrained(System.Action<CorrelationDataSetCollection> action)
    {
      // The action receives the collection reached through the locked item, not necessarily this
      // reference, so lambdas must act on their argument.
      SheetItem.Constrained<CorrelationSheetItem>(_Owner, (a) => action(a.CorrelationDataSets));
    }

    /// <summary>
    /// Creates and initializes an instance of this type.
    /// </summary>
    /// <param name="owner">Specifies a value for the Owner property.</param>
    internal CorrelationDataSetCollection(CorrelationSheetItem owner)
    {
      _Owner = owner;

      // Without an owning sheet the list starts empty; with one it holds one entry per data set
      // reference of the protocol.
      var node = _Owner.Owner;
      if (node != null)
      {
        var dataSetRefs = node.Sheet._Owner._Owner.DataSetRefs;
        var length = dataSetRefs.Count;
        for (var i = 0; i < length; ++i)
        {
          _List.Add(new CorrelationDataSet(this));
        }
      }
    }

    /// <summary>
    /// Inserts a new element into the list at the specified position.
    /// </summary>
    /// <param name="index">The zero-based index at which the new element should be inserted.</param>
    internal CorrelationDataSet Insert(int index)
    {
      Constrained((a) => a._List.Insert(index, new CorrelationDataSet(a)));
      // Reads back outside the lock, so the returned entry relies on no other change landing
      // between the insert and the read.
      return _List[index];
    }

    /// <summary>
    /// Removes the element at the specified index of the list.
    /// </summary>
    /// <param name="index">The zero-based index of the element to remove.</param>
    internal void RemoveAt(int index)
    {
      Constrained((a) => a._List.RemoveAt(index));
    }
  }
}
