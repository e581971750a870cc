/*
 * Holds an overlay sheet item's layers in order, puts each new layer at the front, and caps their
 * number at a limit read once from application settings. Every change goes through Constrained,
 * which hands it to SheetItem.Constrained for the owning item and then runs it on that item's
 * OverlayLayers collection. For that reason the mutating lambdas act on their parameter, not on
 * this. Removal first detaches each layer's measurement and asks the layer's protocol to drop it
 * if unused.
 */
namespace SELRODEX.Kaluza.Model
{
    using SELRODEX.Kaluza.Core;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    public class OverlayLayerCollection : IEnumerable<OverlayLayer>, IEquatable<OverlayLayerCollection>
    {
        public int Count { get { return _List.Count; } }
        public static int MaximumLayerCount { get { return _MaximumLayerCount; } }
        public OverlayLayer this[int index] { get { return _List[index]; } }
        public OverlaySheetItem Owner { get { return _Owner; } }
        public OverlayLayer Add()
        {
            KaluzaMessage canAdd; if ((canAdd = CanAdd()) != null) { throw new KaluzaException(canAdd); }
            // New layers go to index 0, so the newest layer is first, and it is read back from
            // there after the change.
            Constrained(a => a._List.Insert(0, new OverlayLayer(a)));
            return _List[0];
        }
        public KaluzaMessage CanAdd()
        {
            if (_List.Count >= _MaximumLayerCount) { return ModelMessages.TooManyLayers(); }
            return null;
        }
        public void Clear() { Constrained(a => a._List.Clear()); }
        public void CopyTo(OverlayLayerCollection other)
        {
            if (other == null) { throw new ArgumentNullException("other"); }
            other.Clear();
            // Walks from last to first because Add inserts at the front: copying [A, B, C] builds
            // [C'], then [B', C'], then [A', B', C'], keeping the source order.
            for (int next = _List.Count - 1; next >= 0; next--)
            {
                _List[next].CopyTo(other.Add());
            }
        }
        public void CopyTo(OverlayLayerCollection other, IList<DataSetRef> layerDataSets)
        {
            if (other == null) { throw new ArgumentNullException("other"); }
            if (layerDataSets == null) { throw new ArgumentNullException("layerDataSets"); }
            // Data sets are paired with layers by index.
            if (layerDataSets.Count != Count) { throw new ArgumentException("number of specified data sets does not match the number of layers"); }
            other.Clear();
            for (int next = _List.Count - 1; next >= 0; next--)
            {
                _List[next].CopyTo(other.Add(), layerDataSets[next]);
            }
        }
        public override bool Equals(object obj) { return Equals(obj as OverlayLayerCollection); }
        public bool Equals(OverlayLayerCollection other)
        {
            if (other == null) { return false; }
            return _List.SequenceEqual(other);
        }
        public IEnumerator<OverlayLayer> GetEnumerator() { return _List.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        /// <summary>
        /// XOR ignores order, so collections that Equals treats as equal always hash alike.
        /// </summary>
        public override int GetHashCode() { return _List.Aggregate(0, (hash, next) => hash ^= next.GetHashCode()); }
        public void Move(int from, int to)
        {
            if (from < 0 || from >= _List.Count) { throw new ArgumentOutOfRangeException("from"); }
            if (to < 0 || to >= _List.Count) { throw new ArgumentOutOfRangeException("to"); }
            if (from != to)
            {
                Constrained(a =>
                {
                    // The layer is inserted a second time before the original is removed, so each
                    // index is shifted past the insertion point: for [A, B, C], from 0 to 2 gives
                    // [A, B, C, A], then [B, C, A].
                    a._List.Insert(to > from ? to + 1 : to, a._List[from]);
                    a._List.RemoveAt(to < from ? from + 1 : from);
                });
            }
        }
        public void RemoveAll(Predicate<OverlayLayer> layers)
        {
            // Each matched layer's measurement reference is cleared before the protocol is asked
            // to remove it if unused. The list itself is only changed after the loop.
            foreach (var layer in _List.Where(a => layers(a)))
            {
                var measurement = layer.Measurement;
                layer.Measurement = null;
                var protocol = layer.DataSetRef.Protocol;
                if (protocol != null) { protocol.RemoveUnusedMeasurement(measurement); }
            }
            Constrained(a => a._List.RemoveAll(layers));
        }
        public void RemoveAt(int index)
        {
            // An out-of-range index throws here, before anything is detached.
            var measurement = _List[index].Measurement;
            _List[index].Measurement = null;
            var protocol = _List[index].DataSetRef.Protocol;
            if (protocol != null) { protocol.RemoveUnusedMeasurement(measurement); }
            Constrained(a => a._List.RemoveAt(index));
        }
        internal Protocol Protocol
        {
            get
            {
                if (_Owner.Owner == null) { return null; }
                return _Owner.Owner.Sheet._Owner._Owner;
            }
        }
        internal OverlayLayerCollection(OverlaySheetItem owner)
        {
            _List = new List<OverlayLayer>();
            _Owner = owner;
        }
        internal void Constrained(Action<OverlayLayerCollection> action)
        {
            SheetItem.Constrained(_Owner, a => action.Invoke(a.OverlayLayers));
        }
        internal int FindInstance(OverlayLayer layer)
        {
            // Matches by reference, not by Equals, and returns -1 when the layer is absent.
            return _List.FindIndex(a => ((object)a) == ((object)layer));
        }
        private List<OverlayLayer> _List;
        private OverlaySheetItem _Owner;
        private static readonly int _MaximumLayerCount = Properties.Settings.Default.MaximumLayersPerOverlaySheetItem;
    }
}
