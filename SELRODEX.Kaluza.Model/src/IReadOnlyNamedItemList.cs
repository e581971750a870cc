namespace SELRODEX.Kaluza.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// A read-only list whose items can also be looked up by name.
    /// </summary>
    /// <typeparam name="T">The type of the items.</typeparam>
    public interface IReadOnlyNamedItemList<T> : IReadOnlyList<T>
    {
        /// <summary>
        /// Gets the item with the given name, or null when there is none.
        /// </summary>
        T this[string name] { get; }

        bool Contains(string name);
    }
}
