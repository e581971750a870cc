namespace SELRODEX.Kaluza.Model
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// A model collection that hands out a read-only view of its items, e.g. for the serializer.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public interface IReadOnlyCollectionSource<T> : IEnumerable<T>
    {
        int Count { get; }

        ReadOnlyCollection<T> AsReadOnly();
    }
}
