/*
 * Models a named, zoomable sheet whose items form a doubly linked chain of SheetItemNode from
 * _FirstNode to _LastNode, with an optional anchor node inside that chain. New node IDs come from
 * the owning SheetList, and name changes are checked against it for uniqueness. Appends pass
 * through CanAppend, which caps the item count. Removal relinks the neighbours and moves the
 * anchor. Equality compares name, scroll, zoom, the items in order and the anchor's position. For
 * a ComparedSheet, the anchor is validated against its active report sheet.
 */
namespace SELRODEX.Kaluza.Model
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;

  using SELRODEX.Kaluza.Core;

  using ML = SELRODEX.Kaluza.Model.Properties.Settings;

  public abstract class Sheet : IEnumerable<SheetItemNode>
  {
    /// <summary>
    /// These limits are read from application settings once, when the type is first used, so
    /// settings changed afterwards don't reach them.
    /// </summary>
    private static readonly int _MaximumNameLength = ML.Default.MaximumCharactersPerSheetName;
    private static readonly int _MaximumSheetItemCount = ML.Default.MaximumSheetItemsPerSheet;
    private static readonly int _MaximumZoom = ML.Default.MaximumSheetZoom;
    private static readonly int _MinimumZoom = ML.Default.MinimumSheetZoom;

    private SheetItemNode _AnchorPoint;
    /// <summary>
    /// These are the head and tail of the item chain, and both are null when the sheet is empty.
    /// They are internal so that other model code can relink the chain directly.
    /// </summary>
    internal SheetItemNode _FirstNode;
    private int _ID;
    internal SheetItemNode _LastNode;
    private string _Name;
    internal SheetList _Owner;
    private PointM _ScrollPosition;
    private int _Zoom;
    private bool _IsOutputToPdf;
    private bool _IsQCPlot;
    private bool _IsQCTemplatePlotSheet;
    private int _PdfNumber;

    public SheetItemNode AnchorPoint
    {
      get
      {
        return _AnchorPoint;
      }

      set
      {
        // For a ComparedSheet, the membership check runs on its active report sheet rather than on
        // this sheet's own chain.
        Sheet node = this;
        var comparedSheet = this as ComparedSheet;
        if (comparedSheet != null)
        {
          node = (ReportSheet)comparedSheet;
        }

        // Null is allowed and clears the anchor. Any other value must be found by ID in the chain,
        // which is a linear scan.
        if (value != null && node.FindNode(value.ID) == null)
        {
          throw new ArgumentException("value is not a node in the sheet");
        }

        _AnchorPoint = value;
      }
    }

    public SheetItemNode FirstNode
    {
      get
      {
        return _FirstNode;
      }
    }

    public int ID
    {
      get
      {
        return _ID;
      }
    }

    public virtual bool IsEmpty
    {
      get
      {
        return _FirstNode == null;
      }
    }

    public virtual bool IsQCPlotSheet
    {
      get
      {
        return _IsQCPlot;
      }

      set
      {
        _IsQCPlot = value;
      }
    }

    public virtual bool IsQCTemplatePlotSheet
    {
      get
      {
        return _IsQCTemplatePlotSheet;
      }

      set
      {
        _IsQCTemplatePlotSheet = value;
      }
    }

    public virtual bool IsQCReadOnlyPlotSheet
    {
      get;
      set;
    }

    public SheetItemNode LastNode
    {
      get
      {
        return _LastNode;
      }
    }

    public static int MaximumNameLength
    {
      get
      {
        return _MaximumNameLength;
      }
    }

    public static int MaximumSheetItemCount
    {
      get
      {
        return _MaximumSheetItemCount;
      }
    }

    public static int MaximumZoom
    {
      get
      {
        return _MaximumZoom;
      }
    }

    public static int MinimumZoom
    {
      get
      {
        return _MinimumZoom;
      }
    }

    public string Name
    {
      get
      {
        return _Name;
      }

      set
      {
        Exception exception = IsValidName(value);
        if (exception != null)
        {
          throw exception;
        }

        // Setting the current name again (as judged by NameComparer) skips the duplicate check, so
        // a sheet never collides with itself.
        if (!NameComparer.Equals(value, _Name)
          && _Owner.ContainsName(value))
        {
          throw new ArgumentException("sheet name already exists in collection");
        }

        _Name = value;
      }
    }

    public static IEqualityComparer<string> NameComparer
    {
      get
      {
        return Protocol.NameComparer;
      }
    }

    public PointM ScrollPosition
    {
      get
      {
        return _ScrollPosition;
      }

      set
      {
        _ScrollPosition = value;
      }
    }

    public SheetList SheetList
    {
      get
      {
        return _Owner;
      }
    }

    public int Zoom
    {
      get
      {
        return _Zoom;
      }

      set
      {
        // Both bounds are inclusive: with, say, a minimum of 10 and a maximum of 400, the values
        // 10 and 400 are accepted and 9 throws.
        if (value < _MinimumZoom
          || value > _MaximumZoom)
        {
          throw new ArgumentOutOfRangeException("value");
        }

        _Zoom = value;
      }
    }

    public SheetItemNode Append(SheetItem item)
    {
      // The ID is drawn from the owning SheetList rather than from this sheet. AppendNode can
      // still throw afterwards when the sheet is full.
      var node = new SheetItemNode(this, _Owner.NewID(), item);
      AppendNode(node);
      return node;
    }
    /// <summary>
    /// Only the head and tail references are copied, not the nodes, so both sheets walk the same
    /// chain and link changes made through one are seen by the other. The anchor, name and zoom are
    /// not copied.
    /// </summary>
    public void CopyLinkTo(Sheet sheet)
    {
      sheet._FirstNode = _FirstNode;
      sheet._LastNode = _LastNode;
    }

    public SheetItemNode AppendLink(SheetItem item)
    {
      var node = new SheetItemNode(this, _Owner.NewID(), item);
      // If the item already carries a LinkedSheetItemConstraint, the new node's item joins that
      // constraint. Otherwise a new constraint tying the original item to the node's item is
      // registered through the owner's owner.
      LinkedSheetItemConstraint linkedSheetItemConstraint = item.Constraints.OfType<LinkedSheetItemConstraint>().FirstOrDefault();
      if (null != linkedSheetItemConstraint)
      {
        linkedSheetItemConstraint.Link(node.Item);
      }
      else
      {
        _Owner._Owner.SheetItemConstraints.AddLinkedSheetItemConstraint(item, node.Item);
      }

      AppendNode(node);

      return node;
    }

    public KaluzaMessage CanAppend()
    {
      // NodeCount walks the whole chain, so this check costs time linear in the item count. Once
      // the count reaches the maximum, further appends are refused.
      return NodeCount >= _MaximumSheetItemCount
        ? ModelMessages.TooManySheetItemsOnSheet()
        : null;
    }

    /// <summary>
    /// ID and owner are ignored. Two sheets match when their name, scroll position, zoom and item
    /// sequence match and their anchors sit at the same index, which is -1 on both sides when
    /// unset.
    /// </summary>
    public override bool Equals(object obj)
    {
      Sheet sheet = obj as Sheet;
      if (sheet == null)
      {
        return false;
      }

      if (!NameComparer.Equals(_Name, sheet._Name)
        || !object.Equals(_ScrollPosition, sheet._ScrollPosition)
        || !object.Equals(_Zoom, sheet._Zoom))
      {
        return false;
      }

      SheetItemNode node1 = _FirstNode;
      SheetItemNode node2 = sheet._FirstNode;
      int nodeIndex = 0;
      int anchorPointIndex1 = -1;
      int anchorPointIndex2 = -1;
      // The loop stops at the end of the shorter chain. The final null tests then reject chains of
      // different length, for example 3 items against 4.
      while (node1 != null
        && node2 != null)
      {
        if (!node1.Item.Equals(node2.Item))
        {
          // if the items don't match, we can bail out immediately
          return false;
        }

        if (object.ReferenceEquals(node1, _AnchorPoint))
        {
          anchorPointIndex1 = nodeIndex;
        }

        if (object.ReferenceEquals(node2, sheet._AnchorPoint))
        {
          anchorPointIndex2 = nodeIndex;
        }

        node1 = node1._NextNode;
        node2 = node2._NextNode;
        nodeIndex++;
      }

      return node1 == null
        && node2 == null
        && anchorPointIndex1 == anchorPointIndex2;
    }

    public IEnumerator<SheetItemNode> GetEnumerator()
    {
      SheetItemNode node = _FirstNode;
      while (node != null)
      {
        yield return node;
        node = node.NextNode;
      }
    }
    /// <summary>
    /// Combines name, scroll, zoom, anchor and every item with XOR, so the order of the items
    /// doesn't change the hash.
    /// </summary>
    public override int GetHashCode()
    {
      int hash = NameComparer.GetHashCode(_Name)
        ^ _ScrollPosition.GetHashCode()
        ^ _Zoom.GetHashCode()
        ^ (_AnchorPoint == null ? 0 : _AnchorPoint.GetHashCode());

      for (SheetItemNode node = _FirstNode;
        node != null;
        node = node.NextNode)
      {
        hash ^= node.Item.GetHashCode();
      }

      return hash;
    }

    /// <summary>
    /// Reports the problem as a returned exception instead of throwing it, so callers can test a
    /// name without try/catch; null means the name is valid. For example, " A" fails the trim test,
    /// while "" passes the trim test and then fails the length test.
    /// </summary>
    public static Exception IsValidName(string value)
    {
      if (value == null)
      {
        return new ArgumentNullException("value");
      }

      if (value != value.Trim())
      {
        return new ArgumentException("value contains leading or trailing whitespace");
      }

      if (value.Length <= 0)
      {
        return new ArgumentException("value is empty");
      }

      if (value.Length > _MaximumNameLength)
      {
        return new ArgumentException("value is too long");
      }

      return null;
    }

    /// <summary>
    /// The name is validated here but not checked for uniqueness in the collection, unlike in the
    /// Name setter. Zoom starts at 100 without going through the bounds check.
    /// </summary>
    internal Sheet(SheetList collection, int id, string name)
    {
      Exception exception = IsValidName(name);
      if (exception != null)
      {
        throw exception;
      }

      _ID = id;
      _Name = name;
      _Owner = collection;
      _Zoom = 100;
      _IsQCPlot = false;
      _IsQCTemplatePlotSheet = false;
    }

    public abstract void Accept(ISheetVisitor visitor);
    public virtual void VisitAll(ISheetItemVisitor visitor)
    {
      if (visitor == null)
      {
        throw new ArgumentNullException("visitor");
      }

      // Iteration follows NextNode from the head, so items are visited in chain order.
      foreach (SheetItemNode node in this)
      {
        node.Item.Accept(visitor);
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public bool IsOutputToPdf
    {
      get
      {
        return _IsOutputToPdf;
      }
      set
      {
        _IsOutputToPdf = value;
      }
    }

    public int PdfNumber
    {
      get
      {
        return _PdfNumber;
      }
      set
      {
        _PdfNumber = value;
      }
    }

    /// <summary>
    /// Counts through LINQ over the enumerator, a full walk on every call. It is virtual so
    /// subclasses can supply their own count.
    /// </summary>
    internal virtual int NodeCount
    {
      get
      {
        return this.Count();
      }
    }

    /// <summary>
    /// Throws KaluzaException when the sheet is already full. Otherwise the node is linked at the
    /// tail; its own _NextNode is not reset, so a fresh node is expected.
    /// </summary>
    internal virtual void AppendNode(SheetItemNode node)
    {
      KaluzaMessage message = CanAppend();
      if (message != null)
      {
        throw new KaluzaException(message);
      }

      if (_LastNode == null)
      {
        _FirstNode = node;
        _LastNode = node;
      }
      else
      {
        node._PreviousNode = _LastNode;
        _LastNode._NextNode = node;
        _LastNode = node;
      }
    }

    /// <summary>
    /// The anchor moves to the next node, or to the previous node at the tail, or becomes null when
    /// the only node goes. The removed node keeps its own links.
    /// </summary>
    internal virtual void RemoveNode(SheetItemNode node)
    {
      if (node == _AnchorPoint)
      {
        _AnchorPoint = node._NextNode ?? node._PreviousNode;
      }

      if (node._PreviousNode == null)
      {
        if (node == _FirstNode)
        {
          _FirstNode = node._NextNode;
        }
      }
      else
      {
        node._PreviousNode._NextNode = node._NextNode;
      }

      if (node._NextNode == null)
      {
        if (node == _LastNode)
        {
          _LastNode = node._PreviousNode;
        }
      }
      else
      {
        node._NextNode._PreviousNode = node._PreviousNode;
      }
    }

    /// <summary>
    /// Scans by ID from the head and returns null when the ID is absent or the sheet is empty.
    /// </summary>
    internal virtual SheetItemNode FindNode(int id)
    {
      for (SheetItemNode node = _FirstNode;
        node != null;
        node = node._NextNode)
      {
        if (node._ID == id)
        {
          return node;
        }
      }

      return null;
    }
  }
}
