/*
 * Models constraints that tie sheet items together, and the per-protocol collection that owns
 * them. A linked constraint holds two or more distinct linkable items from the collection's
 * protocol, and it registers itself on each item. Both sides must therefore change together: the
 * constructor and Link add the back-reference, while Unlink, Remove and Clear take it away. When
 * unlinking leaves fewer than two items, the constraint removes itself from its collection. CopyTo
 * rebuilds the constraints in another collection by matching each item's sheet name and node ID in
 * the target protocol. VisitAll and Walk iterate over a snapshot of the list.
 */
namespace SELRODEX.Kaluza.Model {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public abstract class SheetItemConstraint : IEquatable<SheetItemConstraint> {
        private SheetItemConstraintCollection _Owner;

        public abstract int Count { get; }
        public abstract IEnumerable<SheetItem> SheetItems { get; }
        public abstract void Accept( ISheetItemConstraintVisitor visitor );
        public abstract bool Equals( SheetItemConstraint other );

        public SheetItemConstraintCollection Owner { get { return _Owner; } }

        protected SheetItemConstraint( SheetItemConstraintCollection owner ) {

            _Owner = owner;
        }
    }

    public sealed class LinkedSheetItemConstraint : SheetItemConstraint, IEquatable<LinkedSheetItemConstraint> {
        private List<SheetItem> _SheetItems = new List<SheetItem>();

        /// <summary>
        /// Every check runs before any item or list is changed, so a rejected call leaves both
        /// items untouched. The collection adds the constraint to its list only after this
        /// constructor returns.
        /// </summary>
        internal LinkedSheetItemConstraint( SheetItemConstraintCollection owner, SheetItem item1, SheetItem item2 )
            : base( owner ) {

            if (item1 == null)
                throw new ArgumentNullException( "item1" );
            if (item2 == null)
                throw new ArgumentNullException( "item2" );
            // Owner.Owner is the owning collection's protocol. Each item's Protocol is compared
            // with it by reference.
            if (!ReferenceEquals( Owner.Owner, item1.Protocol ))
                throw new ArgumentException( "item1 must belong to the same protocol as this linked sheet item constraint" );
            if (!ReferenceEquals( Owner.Owner, item2.Protocol ))
                throw new ArgumentException( "item2 must belong to the same protocol as this linked sheet item constraint" );
            if (item1.IsLinked)
                throw new ArgumentException( "item1 is already linked" );
            if (item2.IsLinked)
                throw new ArgumentException( "item2 is already linked" );
            if (ReferenceEquals( item1, item2 ))
                throw new ArgumentException( "item1 and item2 must be two different items" );
            if (!IsItemTypeLinkable( item1 ))
                throw new ArgumentException( "item1 is not linkable" );
            if (!IsItemTypeLinkable( item2 ))
                throw new ArgumentException( "item2 is not linkable" );

            item1.AddConstraint( this );
            item2.AddConstraint( this );
            _SheetItems.Add( item1 );
            _SheetItems.Add( item2 );
        }

        public override int Count {
            get {
                return _SheetItems.Count;
            }
        }

        public override IEnumerable<SheetItem> SheetItems {
            get {
                return _SheetItems;
            }
        }

        public override void Accept( ISheetItemConstraintVisitor visitor ) {

            visitor.Visit( this );
        }

        public override bool Equals( SheetItemConstraint other ) {

            return Equals( other as LinkedSheetItemConstraint );
        }

        /// <summary>
        /// Order matters, so the same items in a different order are not equal. Items are compared
        /// with the default comparer for SheetItem, which uses its IEquatable Equals.
        /// </summary>
        public bool Equals( LinkedSheetItemConstraint other ) {

            if (other == null)
                return false;
            return _SheetItems.SequenceEqual( other._SheetItems );
        }

        public override bool Equals( object obj ) {

            return Equals( obj as LinkedSheetItemConstraint );
        }

        /// <summary>
        /// XORs the item hashes, so the result does not depend on order. An empty list gives 0.
        /// </summary>
        public override int GetHashCode() {

            return _SheetItems.Aggregate( 0, ( hash, next ) => hash = hash ^ next.GetHashCode() );
        }

        /// <summary>
        /// Only these six plot kinds, or types derived from them, can be linked.
        /// </summary>
        public static bool IsItemTypeLinkable( SheetItem item ) {

            return item is CorrelationSheetItem
                || item is HistogramPlotSheetItem
                || item is ScatterPlotSheetItem
                || item is TreePlotSheetItem
                || item is RadarPlotSheetItem
                || item is OverlaySheetItem;
        }

        public void Link( SheetItem item ) {

            if (item == null)
                throw new ArgumentNullException( "item" );
            if (!IsItemTypeLinkable( item ))
                throw new ArgumentException( "item1 is not linkable" );
            if (item.IsLinked)
                throw new ArgumentException( "item is already linked" );
            // Membership is tested by reference.
            if (_SheetItems.FirstOrDefault( i => ReferenceEquals( i, item ) ) != null)
                throw new ArgumentException( "item already belongs to this constraint" );
            if (!ReferenceEquals( Owner.Owner, item.Protocol ))
                throw new ArgumentException( "item must belong to the same protocol as this linked sheet item constraint" );
            _SheetItems.Add( item );
            item.AddConstraint( this );
        }

        public override string ToString() {

            StringBuilder s = new StringBuilder();
            s.Append( "Linked Sheet Items = " );
            s.Append( _SheetItems.Count );
            return s.ToString();
        }

        /// <summary>
        /// Removes by reference and also clears the item's back-reference. Example: with three
        /// linked items, unlinking one leaves two and the link stays. Unlinking another leaves one,
        /// so the constraint is removed from its collection, which also clears the last item's
        /// back-reference. Returns false when the item was not in the link.
        /// </summary>
        public bool Unlink( SheetItem item ) {

            if (_SheetItems.RemoveAll( g => ReferenceEquals( g, item ) ) > 0) {
                item.RemoveConstraint( this );
                if (_SheetItems.Count < 2)
                    Owner.Remove( this );
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Constraints in this list normally hold at least two items, because Unlink takes out any that
    /// fall below two. CopyToVisitor relies on this when it reads the first two items.
    /// </summary>
    public sealed class SheetItemConstraintCollection : IEnumerable<SheetItemConstraint>, IEquatable<SheetItemConstraintCollection> {
        private List<SheetItemConstraint> _List;
        private Protocol _Owner;

        internal SheetItemConstraintCollection( Protocol owner ) {            _List = new List<SheetItemConstraint>();            _Owner = owner;        }

        public int Count { get { return _List.Count; } }

        public Protocol Owner { get { return _Owner; } }

        public LinkedSheetItemConstraint AddLinkedSheetItemConstraint( SheetItem item1, SheetItem item2 ) {
            var constraint = new LinkedSheetItemConstraint( this, item1, item2 );
            _List.Add( constraint );
            return constraint;
        }

        /// <summary>
        /// Clears back-references by scanning every node of every sheet in the protocol, including
        /// a report sheet's master nodes. It removes each constraint from each node's item, not
        /// only from the items that the constraint lists.
        /// </summary>
        public void Clear() {
            foreach (var constraint in _List) {
                foreach (var sheet in Owner.Sheets) {
                    var nodes = sheet.AsEnumerable();
                    var report = sheet as ReportSheet;
                    if (report != null)
                        nodes = sheet.Union( report.MasterNodes );
                    foreach (var node in nodes) {
                        node.Item.RemoveConstraint( constraint );
                    }
                }

            }
            _List.Clear();
        }

        /// <summary>
        /// The target is emptied first, so its earlier constraints are dropped even when this
        /// collection is empty.
        /// </summary>
        public void CopyTo( SheetItemConstraintCollection other ) {
            if (other == null)
                throw new ArgumentNullException( "other" );
            other.Clear();
            VisitAll( new CopyToVisitor( other ) );

        }

        public bool Equals( SheetItemConstraintCollection other ) {

            if (other == null)
                return false;
            // Compares the constraints one by one in list order, using each constraint's Equals.
            return this.SequenceEqual( other );
        }

        public override bool Equals( object obj ) {

            return Equals( obj as SheetItemConstraintCollection );
        }

        public IEnumerator<SheetItemConstraint> GetEnumerator() {

            return _List.GetEnumerator();
        }

        public override int GetHashCode() {

            // Seeds the hash with the count, then XORs in each constraint's hash, so order does
            // not change the result.
            return _List.Aggregate( _List.Count, ( hash, next ) => hash = hash ^ next.GetHashCode() );
        }

        public bool Remove( SheetItemConstraint constraint ) {

            return Remove( new SheetItemConstraint[] { constraint } ) > 0;
        }

        /// <summary>
        /// The input is copied into a list once, so the match test and the loop below see the same
        /// constraints. Matching uses the constraints' Equals, so a different constraint with the
        /// same items in the same order is removed too. Item back-references, however, are cleared
        /// by reference for each given constraint. The return value counts only entries taken out
        /// of this list.
        /// </summary>
        public int Remove( IEnumerable<SheetItemConstraint> constraints ) {

            var removing = new List<SheetItemConstraint>( constraints );
            int removed = _List.RemoveAll( c => removing.Contains( c ) );
            foreach (var constraint in removing) {
                foreach (SheetItem item in constraint.SheetItems) {
                    item.RemoveConstraint( constraint );
                }
            }
            return removed;
        }

        public override string ToString() {

            return base.ToString();
        }

        public void VisitAll( ISheetItemConstraintVisitor visitor ) {
            if (visitor == null)
                throw new ArgumentNullException( "visitor" );

            int count = _List.Count;
            if (count <= 0)
                return;

            // Iterating a copy lets the visitor add or remove constraints here without disturbing
            // the loop. Constraints added during the visit are not visited.
            var constraints = _List.ToArray();
            for (int i = 0; i < count; ++i) {
                var constraint = constraints[i];
                constraint.Accept( visitor );
            }
        }

        public void Walk( Action<SheetItemConstraint> action ) {
            if (action == null)
                throw new ArgumentNullException( "action" );

            int count = _List.Count;
            if (count <= 0)
                return;

            // Takes a snapshot for the same reason as VisitAll.
            var constraints = _List.ToArray();
            for (int i = 0; i < count; ++i) {
                action.Invoke( constraints[ i ] );
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private class CopyToVisitor : ISheetItemConstraintVisitor {
            private SheetItemConstraintCollection _Other;

            public CopyToVisitor( SheetItemConstraintCollection other ) {
                _Other = other;
            }

            /// <summary>
            /// Maps each source item to the target protocol's sheet with the same name, then to the
            /// node there with the same ID. On report sheets the master nodes are searched too.
            /// Throws ArgumentException when either the sheet or the node is missing.
            /// </summary>
            public void Visit( LinkedSheetItemConstraint constraint ) {
                var sheets = _Other.Owner.Sheets;
                var items = new List<SheetItem>();
                foreach (var item in constraint.SheetItems) {
                    var index = sheets.IndexOfName( item.Owner.Sheet.Name );
                    if (index < 0)
                        throw new ArgumentException( "target does not contain a matching sheet" );
                    var sheet = sheets[ index ];
                    var nodes = sheet.AsEnumerable();
                    var report = sheet as ReportSheet;
                    if (report != null)
                        nodes = sheet.Union( report.MasterNodes );

                    var node = nodes.FirstOrDefault( n => n.ID == item.Owner.ID );
                    if (node == null)
                        throw new ArgumentException( "target does not contain a matching item" );
                    items.Add( node.Item );
                }

                // The first two matches build the new constraint and any further matches are
                // linked to it, so the item order is kept.
                var newConstraint = _Other.AddLinkedSheetItemConstraint( items[ 0 ], items[ 1 ] );
                for (int i = 2; i < items.Count; ++i)
                    newConstraint.Link( items[ i ] );
            }
        }
    }
}
