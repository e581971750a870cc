/*
 * Declares the ordered gate list a sheet item shows: it can be read and set by index, is tied to
 * an owning sheet item and a protocol, and gives a KaluzaMessage from CanAdd.
 */
namespace SELRODEX.Kaluza.Model
{
    using SELRODEX.Kaluza.Core;

    /// <summary>
    /// The ordered list of gates that a sheet item shows.
    /// </summary>
    public interface IPlotGateList : IReadOnlyCollectionSource<Gate>
    {
        Gate this[int index] { get; set; }
        SheetItem Owner { get; }
        Protocol Protocol { get; }

        void Add(Gate item);
        KaluzaMessage CanAdd(Gate gate);
        void Clear();
        bool Contains(Gate item);
        /// <summary>
        /// This takes an IPlotGateList, so it is an overload beside object.Equals and not an
        /// override of it.
        /// </summary>
        bool Equals(IPlotGateList other);
        Gate Find(string name);
        int IndexOf(Gate item);
        bool Remove(Gate item);
        void VisitAll(IGateVisitor visitor);
    }
}
