using System;
using System.Linq;

namespace SELRODEX.Kaluza.Model {
    /// <summary>
    /// Represents an ordered collection of <see cref="SheetItem"/> comprising
    /// zero or more <see cref="PlotSheetItem"/>s and at most one
    /// <see cref="TextSheetItem"/>.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public sealed class PlotSheet
        : Sheet, IEquatable<PlotSheet> {

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating how this <see cref="PlotSheet"/>'s <see
        /// cref="PlotSheetItem"/>s are grouped.
        /// </summary>
        /// <value>
        /// A value indicating how this <see cref="PlotSheet"/>'s <see cref="PlotSheetItem"/>s
        /// are grouped. The default value is <see cref="GroupingMode.Freeform"/>.
        /// </value>
        public GroupingMode GroupingMode {
            get { return _GroupingMode; }
            set { _GroupingMode = value; }
        }

        /// <summary>
        /// Gets the node in this <see cref="PlotSheet"/> containing the <see cref="PlotSheetItem"/> maximized
        /// within this <see cref="PlotSheet"/>, or <c>null</c> if no results are maximized.
        /// </summary>
        /// <value>
        /// The node in this <see cref="PlotSheet"/> containing the <see cref="PlotSheetItem"/> maximized
        /// within this <see cref="PlotSheet"/>, or <c>null</c> if no results are maximized.
        /// </value>
        public SheetItemNode MaximizedNode {
            get { return _MaximizedNode; }
            set {
                // Only a node that belongs to this sheet, or null, can be maximized. Membership is
                // checked by a linear search through the sheet.
                if (value != null && !this.Any(node => node == value))
                    throw new ArgumentException("value is not a node in the sheet");
                _MaximizedNode = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies the layout of this sheet (grouping, scroll position and zoom) to another
        /// sheet; the items are not copied.
        /// </summary>
        public void CopyTo(PlotSheet other) {
            other.GroupingMode = GroupingMode;
            other.ScrollPosition = ScrollPosition;
            other.Zoom = Zoom;
        }

        /// <inheritdoc/>
        public override void Accept(ISheetVisitor visitor) {
            visitor.Visit(this);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj) {
            PlotSheet other = obj as PlotSheet;
            return Equals(other);
        }

        /// <inheritdoc/>
        public bool Equals(PlotSheet other) {

            // First check the easy stuff.
            if (!base.Equals(other) || !_GroupingMode.Equals(other._GroupingMode))
                return false;

            // Then check the nodes.
            SheetItemNode thisNode = _FirstNode;
            // If base.Equals returned false for a null argument, the earlier return has already
            // happened before other is used here.
            SheetItemNode otherNode = other._FirstNode;
            int i = 0;
            int thisMaximizedIndex = -1;
            int otherMaximizedIndex = -1;
            // The walk stops at the end of the shorter list, so a maximized node past that point
            // is recorded as index -1.
            while (thisNode != null && otherNode != null) {
                // Nodes are compared by reference because each sheet owns separate node objects.
                // Only the position of the maximized node can be compared between two sheets.
                if (object.ReferenceEquals(thisNode, _MaximizedNode))
                    thisMaximizedIndex = i;
                if (object.ReferenceEquals(otherNode, other._MaximizedNode))
                    otherMaximizedIndex = i;
                thisNode = thisNode._NextNode;
                otherNode = otherNode._NextNode;
                i++;
            }
            // Two sheets with no maximized node both give -1, so they compare equal on this point.
            return thisMaximizedIndex == otherMaximizedIndex;
        }

        /// <inheritdoc/>
        public override int GetHashCode() {
            // The hash uses the maximized node's own hash rather than its position in the list.
            return base.GetHashCode() ^ _GroupingMode.GetHashCode() ^ (_MaximizedNode == null ? 0 : _MaximizedNode.GetHashCode());
        }

        #endregion

        #region Internal Methods

        internal PlotSheet(SheetList collection, int id, string name)
            : base(collection, id, name) {
            _GroupingMode = GroupingMode.Freeform;
        }

        internal override void RemoveNode(SheetItemNode node) {
            // When the maximized node is removed, the next node takes over, or the previous node
            // when it was last. This happens before base.RemoveNode unlinks it, while its
            // neighbour links are still valid. If it was the only node, the value becomes null.
            if (node == _MaximizedNode)
                _MaximizedNode = (node._NextNode == null) ? node._PreviousNode : node._NextNode;
            base.RemoveNode(node);
        }

        #endregion

        #region Private Fields

        GroupingMode _GroupingMode;
        SheetItemNode _MaximizedNode;

        #endregion
    }
}
