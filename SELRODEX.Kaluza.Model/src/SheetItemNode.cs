/*
 * A list node that owns one SheetItem, has an integer ID within its Sheet, and links to its
 * neighbours through _NextNode and _PreviousNode. The same node type forms both a sheet's regular
 * list and a ReportSheet's master list, and the insert routines move whichever end pointer the
 * node held. Items handed to a node are stored as clones owned by that node. Linked insertion ties
 * a clone to its source through a LinkedSheetItemConstraint, so replacing one item through the
 * Item setter spreads to the other linked nodes. Moves are checked to stay within one list and
 * keep the PlotSheet maximized node and the anchor point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model {
  public sealed class SheetItemNode : IEquatable<SheetItemNode> {
    internal int _ID;
    private SheetItem _Item;
    internal SheetItemNode _NextNode;
    internal SheetItemNode _PreviousNode;
    private Sheet _Sheet;

    public int ID {
      get {
        return _ID;
      }
    }

    public SheetItem Item {
      get {
        return _Item;
      }
      set {
        if (value==null) {
          throw new ArgumentNullException("value");
        }
        // The owner of the sheet's owner holds the SheetItemConstraints collection that the links
        // live in.
        var protocol = _Sheet._Owner._Owner;

        // Remove linked constraints including any and all sheet items in the same sequence.
        var ids = new HashSet<int>();
        var constraints = new List<SheetItemConstraint>();
        foreach (var constraint in _Item.Constraints.OfType<LinkedSheetItemConstraint>()) {
          // Collects the IDs of every other node linked to the current item, leaving out this
          // node's own ID; the set drops duplicates when a node appears in several constraints.
          foreach (var id in constraint.SheetItems.Select(i => i.Owner.ID).Where(i => i!=_ID)) {
            ids.Add(id);
          }
          constraints.Add(constraint);
        }
        protocol.SheetItemConstraints.Remove(constraints);

        // The new item is a clone owned by this node, never the caller's instance.
        _Item=value.Clone(this);

        LinkedSheetItemConstraint last = null;
        // Each linked node that the sheet's owner can still find receives a clone of the new item
        // through this same setter and is relinked. With A here linked to B and C, A gets A', and
        // B and C get copies of A'; the first copy forms a new constraint with A' and the second
        // joins it. IDs that are no longer found are skipped.
        foreach (var id in ids) {
          var node = _Sheet._Owner.FindNode(id);
          if (node!=null) {
            node.Item=_Item;
            if (last==null) {
              last=protocol.SheetItemConstraints.AddLinkedSheetItemConstraint(_Item,node.Item);
            } else {
              last.Link(node.Item);
            }
          }
        }
        // GetHashCode depends on the ID, which is invariant here.
      }
    }

    public SheetItemNode NextNode {
      get {
        return _NextNode;
      }
    }

    public SheetItemNode PreviousNode {
      get {
        return _PreviousNode;
      }
    }

    public Sheet Sheet {
      get {
        return _Sheet;
      }
    }

    public override bool Equals(object obj) {
      var node = obj as SheetItemNode;
      return Equals(node);
    }

    /// <summary>
    /// Nodes are equal when they share the same sheet instance and ID; the item is not compared.
    /// </summary>
    public bool Equals(SheetItemNode other) {
      if (other==null) {
        return false;
      }
      return object.ReferenceEquals(_Sheet,other._Sheet)&&Equals(_ID,other._ID);
    }

    public override int GetHashCode() {
      return _ID.GetHashCode();
    }

    public SheetItemNode InsertAfter(SheetItem item) {
      // The new node takes a fresh ID from the sheet list and clones item through its constructor.
      var next = new SheetItemNode(_Sheet,_Sheet.SheetList.NewID(),item);
      InsertAfterNode(next);
      return next;
    }

    public SheetItemNode InsertBefore(SheetItem item) {
      var node = new SheetItemNode(_Sheet,_Sheet.SheetList.NewID(),item);
      InsertBeforeNode(node);
      return node;
    }

    public SheetItemNode InsertLinkAfter(SheetItem item) {
      if (item==null) {
        throw new ArgumentNullException("item");
      }
      var protocol = _Sheet._Owner._Owner;
      // Checked before inserting, so an item from another protocol leaves the list as it was.
      if (!object.ReferenceEquals(protocol,item.Protocol)) {
        throw new ArgumentException("item does not belong to the same protocol as this sheet item node");
      }
      var map = InsertAfter(item);
      // The clone is linked to its source: a new constraint is made if the source has none,
      // otherwise the clone joins the source's first existing one.
      var linked = item.Constraints.OfType<LinkedSheetItemConstraint>().FirstOrDefault();
      if (linked==null) {
        protocol.SheetItemConstraints.AddLinkedSheetItemConstraint(item,map.Item);
      } else {
        linked.Link(map.Item);
      }
      return map;
    }

    public SheetItemNode InsertLinkBefore(SheetItem item) {
      if (item==null) {
        throw new ArgumentNullException("item");
      }
      var protocol = _Sheet._Owner._Owner;
      if (!object.ReferenceEquals(protocol,item.Protocol)) {
        throw new ArgumentException("item does not belong to the same protocol as this sheet item node");
      }
      var node = InsertBefore(item);
      var linked = item.Constraints.OfType<LinkedSheetItemConstraint>().FirstOrDefault();
      if (linked==null) {
        protocol.SheetItemConstraints.AddLinkedSheetItemConstraint(item,node.Item);
      } else {
        linked.Link(node.Item);
      }
      return node;
    }

    public void MoveAfter(SheetItemNode node) {
      var diagnosis = CanMoveNode(node);
      if (diagnosis!=null) {
        throw diagnosis;
      }
      var sheet = _Sheet as PlotSheet;
      // Moving a node relative to itself, that is with the same ID, does nothing.
      if (_ID!=node._ID) {
        // Whether node is the maximized node or the anchor point is recorded before removal and
        // applied again after reinsertion.
        var maximized = sheet!=null&&node==sheet.MaximizedNode;
        var anchored = node==_Sheet.AnchorPoint;
        _Sheet.RemoveNode(node);
        InsertAfterNode(node);
        if (maximized) {
          sheet.MaximizedNode=node;
        }
        if (anchored) {
          _Sheet.AnchorPoint=node;
        }
      }
    }

    public void MoveBefore(SheetItemNode node) {
      var diagnosis = CanMoveNode(node);
      if (diagnosis!=null) {
        throw diagnosis;
      }
      var sheet = _Sheet as PlotSheet;
      if (_ID!=node._ID) {
        var maximized = sheet!=null&&node==sheet.MaximizedNode;
        var anchored = node==_Sheet.AnchorPoint;
        _Sheet.RemoveNode(node);
        InsertBeforeNode(node);
        if (maximized) {
          sheet.MaximizedNode=node;
        }
        if (anchored) {
          _Sheet.AnchorPoint=node;
        }
      }
    }

    internal void InsertBeforeNode(SheetItemNode node) {
      // Inserting within a list is also gated by CanAppend, so a sheet that refuses appends
      // refuses inserts too.
      var diagnosis = _Sheet.CanAppend();
      if (diagnosis!=null) {
        throw new KaluzaException(diagnosis);
      }
      node._NextNode=this;
      node._PreviousNode=_PreviousNode;
      var report = _Sheet as ReportSheet;
      // When node becomes the head, whichever end pointer referred to this node moves to it: the
      // sheet's _FirstNode, or a ReportSheet's _FirstMasterNode.
      if (node._PreviousNode==null) {
        if (_Sheet._FirstNode==this) {
          _Sheet._FirstNode=node;
        } else if (report!=null&&report._FirstMasterNode==this) {
          report._FirstMasterNode=node;
        }
      } else {
        node._PreviousNode._NextNode=node;
      }
      _PreviousNode=node;
    }

    internal void InsertAfterNode(SheetItemNode node) {
      var diagnosis = _Sheet.CanAppend();
      if (diagnosis!=null) {
        throw new KaluzaException(diagnosis);
      }
      node._PreviousNode=this;
      node._NextNode=_NextNode;
      var report = _Sheet as ReportSheet;
      // Mirrors InsertBeforeNode for the tail, moving _LastNode or _LastMasterNode.
      if (node._NextNode==null) {
        if (_Sheet._LastNode==this) {
          _Sheet._LastNode=node;
        } else if (report!=null&&report._LastMasterNode==this) {
          report._LastMasterNode=node;
        }
      } else {
        node._NextNode._PreviousNode=node;
      }
      _NextNode=node;
    }

    /// <summary>
    /// Returns the exception instead of throwing it, leaving callers to throw; null means the move
    /// is allowed.
    /// </summary>
    private Exception CanMoveNode(SheetItemNode node) {
      if (node==null) {
        return new ArgumentNullException("node");
      }
      if (!ReferenceEquals(node._Sheet,_Sheet)) {
        return new ArgumentException("node does not belong to the current sheet");
      }
      // Rewind to the beginning of the (nullterminated doubly-linked) sequence.
      var thisRoot = this;
      while (thisRoot._PreviousNode!=null) {
        thisRoot=thisRoot._PreviousNode;
      }
      var nodeRoot = node;
      while (nodeRoot._PreviousNode!=null) {
        nodeRoot=nodeRoot._PreviousNode;
      }
      // Comparing heads tells the regular list apart from a ReportSheet's master list, since both
      // hold nodes of the same sheet; each walk is linear in the node's position.
      if (thisRoot!=nodeRoot) {
        return new ArgumentException("cannot move node between collections");
      }
      return null;
    }

    /// <summary>
    /// Leaves _Item null; only the other constructor and the Item setter assign it.
    /// </summary>
    internal SheetItemNode(Sheet sheet,int id) {
      _ID=id;
      _Sheet=sheet;
    }

    internal SheetItemNode(Sheet sheet,int id,SheetItem item) : this(sheet,id) {
      if (item==null) {
        throw new ArgumentNullException("item");
      }
      _ID=id;
      _Sheet=sheet;
      // The node keeps a clone owned by itself, never the caller's instance.
      _Item=item.Clone(this);
    }
  }
}
