/*
 * A report sheet that keeps a second doubly-linked list of master nodes beside the item list it
 * inherits. The master list is threaded through the same _NextNode and _PreviousNode links of
 * SheetItemNode. The sheet also holds page layout settings such as margins, page size, orientation
 * and grid display. Master nodes are appended here, while inserts next to an existing node go
 * through SheetItemNode, which moves _FirstMasterNode and _LastMasterNode when a new node becomes
 * an end. Lookup, removal, counting, visiting, equality and hashing extend the inherited behaviour
 * to the master list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model {
  public sealed class ReportSheet : Sheet, IEquatable<ReportSheet> {
    private double _BottomMargin;
    internal SheetItemNode _FirstMasterNode;
    internal SheetItemNode _LastMasterNode;
    private double _LeftMargin;
    private PageOrientation _PageOrientation;
    private SizeM _PageSize;
    private double _RightMargin;
    private double _TopMargin;

    public SheetItemNode FirstMasterNode {
      get {
        return _FirstMasterNode;
      }
    }

    public SheetItemNode LastMasterNode {
      get {
        return _LastMasterNode;
      }
    }

    public double BottomMargin {
      get {
        return _BottomMargin;
      }
      set {
        _BottomMargin=value;
      }
    }

    public override bool IsEmpty {
      get {
        // Empty only when the inherited check passes and there are no master nodes.
        return base.IsEmpty&&_FirstMasterNode==null;
      }
    }

    public double LeftMargin {
      get {
        return _LeftMargin;
      }
      set {
        _LeftMargin=value;
      }
    }

    public IEnumerable<SheetItemNode> MasterNodes {
      get {
        // Walks forward from the first master node until a node has no successor.
        for (var node = _FirstMasterNode; node!=null; node=node.NextNode) {
          yield return node;
        }
      }
    }

    public PageOrientation PageOrientation {
      get {
        return _PageOrientation;
      }
      set {
        _PageOrientation=value;
      }
    }

    public SizeM PageSize {
      get {
        return _PageSize;
      }
      set {
        _PageSize=value;
      }
    }

    public double RightMargin {
      get {
        return _RightMargin;
      }
      set {
        _RightMargin=value;
      }
    }

    // Should we rename this property to ShowMasterGrid? or ShowReportMasterGrid?
    public bool ShowGrid { get; set; }

    public double TopMargin {
      get {
        return _TopMargin;
      }
      set {
        _TopMargin=value;
      }
    }

    public override void Accept(ISheetVisitor visitor) {
      visitor.Visit(this);
    }

    public SheetItemNode AppendMaster(SheetItem item) {
      // The node constructor clones item, so the list holds a copy owned by the new node; the ID
      // comes from the sheet owner's NewID.
      var node = new SheetItemNode(this,_Owner.NewID(),item);
      AppendMasterNode(node);
      return node;
    }

    public SheetItemNode AppendMasterLink(SheetItem item) {
      var node = new SheetItemNode(this,_Owner.NewID(),item);
      // Only the first LinkedSheetItemConstraint on the source item is used. Without one, a new
      // constraint links the source and the copy; otherwise the copy joins the existing
      // constraint.
      var linked = item.Constraints.OfType<LinkedSheetItemConstraint>().FirstOrDefault();
      if (linked==null) {
        _Owner._Owner.SheetItemConstraints.AddLinkedSheetItemConstraint(item,node.Item);
      } else {
        linked.Link(node.Item);
      }
      AppendMasterNode(node);
      return node;
    }

    /// <summary>
    /// Copies the page layout of this sheet (margins, orientation, size, grid, scroll position
    /// and zoom) to another sheet; the items are not copied.
    /// </summary>
    public void CopyTo(ReportSheet other) {
      other.BottomMargin=BottomMargin;
      other.LeftMargin=LeftMargin;
      other.PageOrientation=PageOrientation;
      other.PageSize=PageSize;
      other.RightMargin=RightMargin;
      other.ShowGrid=ShowGrid;
      other.ScrollPosition=ScrollPosition;
      other.TopMargin=TopMargin;
      other.Zoom=Zoom;
    }

    public override bool Equals(object obj) {
      return Equals(obj as ReportSheet);
    }

    public bool Equals(ReportSheet other) {
      if (!base.Equals(other)) {
        return false;
      }
      if (!Equals(_BottomMargin,other._BottomMargin)) {
        return false;
      }
      if (!Equals(_LeftMargin,other._LeftMargin)) {
        return false;
      }
      if (_PageOrientation!=other._PageOrientation) {
        return false;
      }
      if (!Equals(_PageSize,other._PageSize)) {
        return false;
      }
      if (!Equals(_RightMargin,other._RightMargin)) {
        return false;
      }
      if (ShowGrid!=other.ShowGrid) {
        return false;
      }
      if (!Equals(_TopMargin,other._TopMargin)) {
        return false;
      }
      var a = _FirstMasterNode;
      var b = other._FirstMasterNode;
      // Master items are compared pairwise in order, and both lists must end together. Lists of 2
      // and 3 equal items are unequal because b is still non-null when a runs out.
      while (a!=null&&b!=null) {
        if (!a.Item.Equals(b.Item)) {
          return false;
        }
        a=a._NextNode;
        b=b._NextNode;
      }
      return a==null&&b==null;
    }

    public override int GetHashCode() {
      var result = base.GetHashCode()^_BottomMargin.GetHashCode()^_LeftMargin.GetHashCode()^_PageOrientation.GetHashCode()^_PageSize.GetHashCode()^_RightMargin.GetHashCode()^ShowGrid.GetHashCode()^_TopMargin.GetHashCode();
      // XOR over item hashes ignores master order, which stays consistent with Equals because
      // equal sheets have the same items in the same order.
      for (var node = _FirstMasterNode; node!=null; node=node.NextNode) {
        result^=node.Item.GetHashCode();
      }
      return result;
    }

    // collection could be null
    internal ReportSheet(SheetList collection,int id,string name) : base(collection,id,name) {
      _BottomMargin=1.25;
      _LeftMargin=0.375;
      _PageOrientation=PageOrientation.Portrait;
      // PageSize = Paper Size.
      _PageSize=new SizeM(8.5,11);
      _RightMargin=0.375;
      ShowGrid=true;
      _TopMargin=1.25;
      Zoom=MinimumZoom;
    }

    internal override int NodeCount {
      get {
        // Adds what enumerating the sheet yields to the number of master nodes; each term walks
        // its list, so the cost is linear in both.
        return this.Count()+MasterNodes.Count();
      }
    }

    internal void AppendMasterNode(SheetItemNode node) {
      // CanAppend is checked before any link changes, so a refused append leaves the master list
      // as it was.
      var diagnosis = CanAppend();
      if (diagnosis!=null) {
        throw new KaluzaException(diagnosis);
      }
      if (_LastMasterNode==null) {
        _FirstMasterNode=node;
        _LastMasterNode=node;
      } else {
        node._PreviousNode=_LastMasterNode;
        _LastMasterNode._NextNode=node;
        _LastMasterNode=node;
      }
    }

    // PERHAPS REFACTOR TO INCLUDE MASTER VARIANTS
    internal override void RemoveNode(SheetItemNode node) {
      // The master end pointers move only when node is that end. Neighbour links are spliced for
      // any node, and then base.RemoveNode runs on it as well.
      if (node._PreviousNode==null) {
        if (node==_FirstMasterNode) {
          _FirstMasterNode=node._NextNode;
        }
      } else {
        node._PreviousNode._NextNode=node._NextNode;
      }
      if (node._NextNode==null) {
        if (node==_LastMasterNode) {
          _LastMasterNode=node._PreviousNode;
        }
      } else {
        node._NextNode._PreviousNode=node._PreviousNode;
      }
      base.RemoveNode(node);
    }

    internal override SheetItemNode FindNode(int id) {
      // Inherited nodes are searched first, and the master list is scanned linearly only if that
      // fails; null means neither holds the ID.
      var node = base.FindNode(id);
      if (node!=null) {
        return node;
      }
      node=_FirstMasterNode;
      while (node!=null) {
        if (node._ID==id) {
          return node;
        }
        node=node._NextNode;
      }
      return null;
    }

    public override void VisitAll(ISheetItemVisitor visitor) {
      // Master items are visited after all the items the base visits.
      base.VisitAll(visitor);
      for (var node = _FirstMasterNode; node!=null; node=node.NextNode) {
        node.Item.Accept(visitor);
      }
    }
  }
}
