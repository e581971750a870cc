/*
 * Keeps the constraints of a Protocol, each tying a set of that protocol's gates (four polygons,
 * four rectangles, two linear gates, or other constraints) into one shape that is edited as a
 * unit. The Add methods create the gates in the owner's gate list, wrap them in a constraint and
 * append it to the list; their name-only overloads first pick a GateName, following the quadrant
 * naming of the data set's protocol when it has a non-default quadrant gate name. Remove and Clear
 * also detach constraints from every gate of the owner. CopyTo rebuilds every constraint in
 * another collection through CopyToVisitor, which requires that collection's owner to already hold
 * gates of the same data set index and name.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model {
  /// <summary>
  /// Ordered list of constraints bound to one owning Protocol, whose gate list receives every gate
  /// the Add methods create and is scanned when constraints are removed.
  /// </summary>
  public sealed class GateConstraintCollection : IEnumerable<GateConstraint>, IEquatable<GateConstraintCollection> {
    //
    // Fields
    //

    private List<GateConstraint> _List;

    /// <summary>
    /// Set once by the internal constructor; most Add overloads dereference it without a null
    /// check, so they need a collection created with a non-null owner.
    /// </summary>
    private Protocol _Owner;


    //
    // Properties
    //

    public int Count {
      get {
        return _List.Count;
      }
    }

    public Protocol Owner {
      get {
        return _Owner;
      }
    }


    //
    // Methods
    //
    public HingedGateConstraint AddOriginalHingedGateConstraint(DataSetRef ds, double x, double y, double xmin, double xmax, double ymin, double ymax) {
      // Always names the four gates with the owner's plain GenerateNextName, skipping the
      // quadrant-name choice made by the overload below.
      return AddHingedGateConstraint(ds, _Owner.Gates.GenerateNextName(), x, y, xmin, xmax, ymin, ymax);
    }

    public HingedGateConstraint AddHingedGateConstraint(DataSetRef ds, double x, double y, double xmin, double xmax, double ymin, double ymax) {
      GateName name = new GateName();

      if (ds != null) {
        // Quadrant naming is used only when the data set's protocol has cyt info with a quadrant
        // gate name that is not default; any missing link in this chain falls through to the plain
        // name of the else branch.
        if (ds.Protocol != null && ds.Protocol.CytInfoInstance != null && ds.Protocol.CytInfoInstance.QuadrantGateName != null && !ds.Protocol.CytInfoInstance.QuadrantGateName.IsDefault) {
          // Runs before any CopyTo or GenerateNextQuadrantName below, so both read the data set
          // protocol's cyt info after this call.
          ds.Protocol.LoadCytInfo(false);

          //for multi-quadrant gate containing configuration, use the quadrant gate from the current protocol
          if (_Owner != null && _Owner.Owner != null && (_Owner.Owner.ContainerType == ContainerType.Compensation || _Owner.Owner.ContainerType == ContainerType.Composite)) {
            // Holds the owner's own instance so it can be put back after the temporary swap below.
            Utility.CytInformation cytInfoCopy = _Owner.CytInfoInstance;

            // Copying the data set protocol's cyt info into a fresh instance on the owner makes
            // GenerateNextQuadrantName on the owner's gate list follow that protocol's quadrant
            // naming while keeping names unique within the owner.
            _Owner.CytInfoInstance = new Utility.CytInformation();
            ds.Protocol.CytInfoInstance.CopyTo(_Owner.CytInfoInstance);
            name = _Owner.Gates.GenerateNextQuadrantName();

            // Putting the saved reference back returns the owner to its own, unchanged instance.
            _Owner.CytInfoInstance = cytInfoCopy; // Restore cytInfoInstance
          }
          else {
            // Outside compensation or composite containers the name comes from the data set's own
            // protocol gate list, while the gates are still added to the owner's gates.
            name = ds.Protocol.Gates.GenerateNextQuadrantName();
          }
        }
        else { //when the Quadrant Gate Name is Default use the current protocol
          if (_Owner != null) {
            name = _Owner.Gates.GenerateNextName();
          }
        }
      }
      else {
        if (_Owner != null) {
          name = _Owner.Gates.GenerateNextName();
        }
      }

      // With a null data set and a null owner, name stays a freshly constructed GateName; the
      // overload then reads _Owner.Gates.
      return AddHingedGateConstraint(ds, name, x, y, xmin, xmax, ymin, ymax);
    }

    public StaggeredGateConstraint AddOriginalStaggeredGateConstraint(DataSetRef ds, double x, double y, double xmin, double xmax, double ymin, double ymax) {
      // Like AddOriginalHingedGateConstraint, always takes the owner's plain next name.
      return AddStaggeredGateConstraint(ds, _Owner.Gates.GenerateNextName(), x, y, xmin, xmax, ymin, ymax);
    }

    /// <summary>
    /// Chooses the name by the same rules as AddHingedGateConstraint and then lays out the
    /// staggered polygons from the bounds and centre.
    /// </summary>
    public StaggeredGateConstraint AddStaggeredGateConstraint(DataSetRef ds, double x, double y, double xmin, double xmax, double ymin, double ymax) {
      GateName name = new GateName();

      if (ds != null) {
        if (ds.Protocol != null && ds.Protocol.CytInfoInstance != null && ds.Protocol.CytInfoInstance.QuadrantGateName != null && !ds.Protocol.CytInfoInstance.QuadrantGateName.IsDefault) {
          ds.Protocol.LoadCytInfo(false);

          //for multi-quadrant gate containing configuration, use the quadrant gate from the current protocol
          if (_Owner != null && _Owner.Owner != null && (_Owner.Owner.ContainerType == ContainerType.Compensation || _Owner.Owner.ContainerType == ContainerType.Composite)) {
            // Swapped and restored exactly as in AddHingedGateConstraint, so the owner ends with
            // its own cyt info instance.
            Utility.CytInformation cytInfoCopy = _Owner.CytInfoInstance;

            _Owner.CytInfoInstance = new Utility.CytInformation();
            ds.Protocol.CytInfoInstance.CopyTo(_Owner.CytInfoInstance);
            name = _Owner.Gates.GenerateNextQuadrantName();

            _Owner.CytInfoInstance = cytInfoCopy; // Restore cytInfoInstance
          }
          else {
            name = ds.Protocol.Gates.GenerateNextQuadrantName();
          }
        }
        else { //when the Quadrant Gate Name is Default use the current protocol
          name = _Owner.Gates.GenerateNextName();
        }
      }
      else {
        if (_Owner != null) {
          name = _Owner.Gates.GenerateNextName();
        }
      }

      return AddStaggeredGateConstraint(ds, name, x, y, xmin, xmax, ymin, ymax);
    }

    /// <summary>
    /// Builds a hinged constraint from a centre only; each polygon starts as four origin points
    /// from AddPolygon and only one outer point of each is placed here.
    /// </summary>
    public HingedGateConstraint AddHingedGateConstraint(DataSetRef ds, GateName name, double x, double y) {
      GateList gates = _Owner.Gates;

      PolygonalGate ll = AddPolygon(ds, gates, name.LowerLeft);
      PolygonalGate lr = AddPolygon(ds, gates, name.LowerRight);
      PolygonalGate ul = AddPolygon(ds, gates, name.UpperLeft);
      PolygonalGate ur = AddPolygon(ds, gates, name.UpperRight);
      HingedGateConstraint result = AddHinged(ll, lr, ul, ur);

      // The point on each outer edge is set: x on the bottom and top edges at the logical minimum
      // and maximum, y on the left and right edges; the other twelve points stay at the origin
      // when X and Y are assigned.
      ll.Points[1] = new PointM(x, Constants.MinimumLogicalValue);
      lr.Points[2] = new PointM(Constants.MaximumLogicalValue, y);
      ul.Points[0] = new PointM(Constants.MinimumLogicalValue, y);
      ur.Points[3] = new PointM(x, Constants.MaximumLogicalValue);
      result.X = x;
      result.Y = y;

      return result;
    }

    /// <summary>
    /// Creates four polygons with placeholder points and sets the hinge's bounds, its four edge
    /// intersections and its centre from the arguments.
    /// </summary>
    public HingedGateConstraint AddHingedGateConstraint(DataSetRef ds, GateName name, double x, double y, double xmin, double xmax, double ymin, double ymax) {
      GateList gates = _Owner.Gates;

      PolygonalGate ll = AddPolygon(ds, gates, name.LowerLeft);
      PolygonalGate lr = AddPolygon(ds, gates, name.LowerRight);
      PolygonalGate ul = AddPolygon(ds, gates, name.UpperLeft);
      PolygonalGate ur = AddPolygon(ds, gates, name.UpperRight);
      HingedGateConstraint result = AddHinged(ll, lr, ul, ur);

      // Every bound and intersection is assigned between BeginUpdate and EndUpdate; new settings
      // belong inside this pair.
      result.BeginUpdate();
      result.MinX = xmin;
      result.MaxX = xmax;
      result.MinY = ymin;
      result.MaxY = ymax;
      // Intersections pair the centre with each bound: for xmin 0, xmax 10, ymin 0, ymax 8 and
      // centre (5, 4), left is (0, 4), right (10, 4), lower (5, 0), upper (5, 8).
      result.LeftIntersection = new PointM(xmin, y);
      result.RightIntersection = new PointM(xmax, y);
      result.LowerIntersection = new PointM(x, ymin);
      result.UpperIntersection = new PointM(x, ymax);
      result.Center = new PointM(x, y);
      result.EndUpdate();

      return result;
    }

    /// <summary>
    /// Lays out four rectangles as polygons that split the box xmin..xmax by ymin..ymax at (x, y),
    /// then wraps them in a staggered constraint.
    /// </summary>
    public StaggeredGateConstraint AddStaggeredGateConstraint(DataSetRef ds, GateName name, double x, double y, double xmin, double xmax, double ymin, double ymax) {
      GateList gates = _Owner.Gates;

      PolygonalGate ll = AddPolygon(ds, gates, name.LowerLeft);
      PolygonalGate lr = AddPolygon(ds, gates, name.LowerRight);
      PolygonalGate ul = AddPolygon(ds, gates, name.UpperLeft);
      PolygonalGate ur = AddPolygon(ds, gates, name.UpperRight);

      // Clear drops the four origin placeholders AddPolygon put in, so each polygon ends with
      // exactly the four corners added next.
      ll.Points.Clear();
      // Points go counter-clockwise from the lower-left corner; with xmin 0, x 5, xmax 10, ymin 0,
      // y 4, ymax 8 this polygon is (0,0), (5,0), (5,4), (0,4).
      ll.Points.Add(new PointM(xmin, ymin));
      ll.Points.Add(new PointM(x, ymin));
      ll.Points.Add(new PointM(x, y));
      ll.Points.Add(new PointM(xmin, y));

      lr.Points.Clear();
      // Corners on shared edges are taken from points already placed, so neighbouring quadrants
      // start from the same coordinates; here (5,0), (10,0), (10,4), (5,4).
      lr.Points.Add(ll.Points[1]);
      lr.Points.Add(new PointM(new PointM(xmax, ymin)));
      lr.Points.Add(new PointM(xmax, y));
      lr.Points.Add(ll.Points[2]);

      ul.Points.Clear();
      // Upper-left in the example is (0,4), (5,4), (5,8), (0,8).
      ul.Points.Add(ll.Points[3]);
      ul.Points.Add(ll.Points[2]);
      ul.Points.Add(new PointM(x, ymax));
      ul.Points.Add(new PointM(xmin, ymax));

      ur.Points.Clear();
      // Upper-right reuses the centre, lower-right's (10,4) and upper-left's (5,8), giving (5,4),
      // (10,4), (10,8), (5,8).
      ur.Points.Add(ll.Points[2]);
      ur.Points.Add(lr.Points[2]);
      ur.Points.Add(new PointM(xmax, ymax));
      ur.Points.Add(ul.Points[2]);

      return AddStaggered(ll, lr, ul, ur);
    }


    /// <summary>
    /// Links two existing gates without creating any; CopyToVisitor adds further gates with Link
    /// after this call.
    /// </summary>
    public LinkedGateConstraint AddLinkedGateConstraint(Gate gate1, Gate gate2) {
      LinkedGateConstraint result = new LinkedGateConstraint(this, gate1, gate2);
      _List.Add(result);
      return result;
    }

    /// <summary>
    /// The flag selects the subclass: false gives a plain multi-quadrant link, true a
    /// LinkVerticalAndStaggeredGatesConstraint, which is still returned under the base type.
    /// </summary>
    public LinkMultiQuadrantGatesConstraint AddLinkedGateQuadrantConstraint(GateConstraint gateConstraint1, GateConstraint gateConstraint2, bool isVerticalAndQuadrantLink) {
      LinkMultiQuadrantGatesConstraint result;

      if (!isVerticalAndQuadrantLink) {
        result = new LinkMultiQuadrantGatesConstraint(this, gateConstraint1, gateConstraint2);
      }
      else {
        result = new LinkVerticalAndStaggeredGatesConstraint(this, gateConstraint1, gateConstraint2);
      }

      _List.Add(result);

      return result;
    }

    public QuadrantGateConstraint AddQuadrantGateConstraint(DataSetRef ds, double x, double y) {
      GateName name = new GateName();

      // Plain naming is used only when the owner's quadrant gate name exists and is default; a
      // null owner cyt info or quadrant gate name leads to GenerateNextQuadrantName.
      if (_Owner != null && _Owner.CytInfoInstance != null && _Owner.CytInfoInstance.QuadrantGateName != null && _Owner.CytInfoInstance.QuadrantGateName.IsDefault) {
        name = _Owner.Gates.GenerateNextName();
      }
      else {
        name = _Owner.Gates.GenerateNextQuadrantName();
      }

      return AddQuadrantGateConstraint(ds, name, x, y);
    }

    public QuadrantGateConstraint AddQuadrantGateConstraint(DataSetRef ds, GateName name, double x, double y) {
      GateList gates = _Owner.Gates;
      // Rectangles are added directly with no placeholder points, unlike the polygons of the
      // hinged and staggered constraints.
      RectangularGate ll = gates.AddRectangularGate(ds, name.LowerLeft);
      RectangularGate lr = gates.AddRectangularGate(ds, name.LowerRight);
      RectangularGate ul = gates.AddRectangularGate(ds, name.UpperLeft);
      RectangularGate ur = gates.AddRectangularGate(ds, name.UpperRight);
      QuadrantGateConstraint result = AddQuadrant(ll, lr, ul, ur);
      result.X = x;
      result.Y = y;
      return result;
    }

    public VerticalGateConstraint AddVerticalGateConstraint(DataSetRef ds, double x, double y, double xMin, double xMax) {
      // Names the left and right linear gates with the owner's plain next name.
      return AddVerticalGateConstraint(ds, _Owner.Gates.GenerateNextName(), x, y, xMin, xMax);
    }

    public VerticalGateConstraint AddVerticalGateConstraint(DataSetRef ds, GateName name, double x, double y, double xMin, double xMax) {
      GateList gates = _Owner.Gates;
      LinearGate left = gates.AddLinearGate(ds, name.Left);
      LinearGate right = gates.AddLinearGate(ds, name.Right);
      // xMin and xMax become the constraint's bounds; X and Y are set after the constraint is in
      // the list.
      VerticalGateConstraint result = AddVertical(left, right, xMin, xMax);
      result.X = x;
      result.Y = y;
      return result;
    }

    /// <summary>
    /// Each constraint is detached from every gate of the owner before the list is emptied, so no
    /// gate keeps a reference to a dropped constraint.
    /// </summary>
    public void Clear() {
      foreach (GateConstraint current in _List) {
        foreach (Gate current2 in _Owner.Gates.AllGates) {
          current2.RemoveConstraint(current);
        }
      }

      _List.Clear();
    }

    public bool Equals(GateConstraintCollection other) {
      // Two collections are equal when they hold equal constraints in the same order; the owner
      // plays no part.
      return other != null && this.SequenceEqual(other);
    }

    public override bool Equals(object obj) {
      return Equals(obj as GateConstraintCollection);
    }

    public IEnumerator<GateConstraint> GetEnumerator() {
      return _List.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return GetEnumerator();
    }

    public override int GetHashCode() {
      // XOR of element hashes ignores order, so collections that are equal as sequences always get
      // the same hash; an empty list gives 0.
      return _List.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode());
    }

    public bool Remove(GateConstraint constraint) {
      // A constraint not in the list is left alone and false is returned, so gates are scanned
      // only after a successful removal.
      if (!_List.Remove(constraint)) {
        return false;
      }
      foreach (Gate current in _Owner.Gates.AllGates) {
        current.RemoveConstraint(constraint);
      }
      return true;
    }

    public void Remove(IEnumerable<GateConstraint> constraints) {
      // The input is copied into a list before _List changes, so a lazy sequence is read once;
      // unlike the single Remove, every given constraint is detached from the owner's gates even
      // if it was not in this list.
      List<GateConstraint> removing = new List<GateConstraint>(constraints);
      _List.RemoveAll(c => removing.Contains(c));
      foreach (GateConstraint current in removing) {
        foreach (Gate current2 in _Owner.Gates.AllGates) {
          current2.RemoveConstraint(current);
        }
      }
    }

    /// <summary>
    /// Iterates a snapshot array taken before the first call, so a visitor that adds to or removes
    /// from this collection doesn't disturb the loop; constraints added during the visit are not
    /// visited.
    /// </summary>
    public void VisitAll(IGateConstraintVisitor visitor) {
      if (visitor == null) {
        throw new ArgumentNullException("visitor");
      }
      int count = this._List.Count;
      if (count > 0) {
        GateConstraint[] array = this._List.ToArray();
        for (int i = 0; i < count; i++) {
          array[i].Accept(visitor);
        }
      }
    }

    /// <summary>
    /// Internal overloads like this one only wrap gates that already exist and append the
    /// constraint; CopyToVisitor uses them to rebuild constraints around copied gates.
    /// </summary>
    internal HingedGateConstraint AddHinged(PolygonalGate ll, PolygonalGate lr, PolygonalGate ul, PolygonalGate ur) {
      HingedGateConstraint result = new HingedGateConstraint(this, ll, lr, ul, ur);
      _List.Add(result);
      return result;
    }

    internal StaggeredGateConstraint AddStaggered(PolygonalGate ll, PolygonalGate lr, PolygonalGate ul, PolygonalGate ur) {
      StaggeredGateConstraint result = new StaggeredGateConstraint(this, ll, lr, ul, ur);
      _List.Add(result);
      return result;
    }

    /// <summary>
    /// The four origin points give each polygon the indices the hinged layout writes to; the
    /// staggered layout clears them again.
    /// </summary>
    private static PolygonalGate AddPolygon(DataSetRef ds, GateList gates, string name) {
      PolygonalGate result = gates.AddPolygonalGate(ds, name);
      result.Points.Add(new PointM(0.0, 0.0));
      result.Points.Add(new PointM(0.0, 0.0));
      result.Points.Add(new PointM(0.0, 0.0));
      result.Points.Add(new PointM(0.0, 0.0));
      return result;
    }

    internal QuadrantGateConstraint AddQuadrant(RectangularGate ll, RectangularGate lr, RectangularGate ul, RectangularGate ur) {
      QuadrantGateConstraint result = new QuadrantGateConstraint(this, ll, lr, ul, ur);
      _List.Add(result);
      return result;
    }

    internal VerticalGateConstraint AddVertical(LinearGate left, LinearGate right) {
      // The bounds come from the left gate's X0 and the right gate's X1.
      return AddVertical(left, right, left.X0, right.X1);
    }

    internal VerticalGateConstraint AddVertical(LinearGate left, LinearGate right, double xMin, double xMax) {
      VerticalGateConstraint result = new VerticalGateConstraint(this, left, right, xMin, xMax);
      _List.Add(result);
      return result;
    }

    /// <summary>
    /// The target is cleared first, so after the call it holds copies of this collection's
    /// constraints only, in this collection's order; the target owner's gates must already exist or
    /// FindGate throws.
    /// </summary>
    internal void CopyTo(GateConstraintCollection other) {
      if (other == null) {
        throw new ArgumentNullException("other");
      }
      other.Clear();
      this.VisitAll(new GateConstraintCollection.CopyToVisitor(other));
    }

    /// <summary>
    /// Internal, so collections are created only inside this assembly and always with their owner.
    /// </summary>
    internal GateConstraintCollection(Protocol owner) {
      _List = new List<GateConstraint>();
      _Owner = owner;
    }


    // Helper class

    private class CopyToVisitor : IGateConstraintVisitor {
      /// <summary>
      /// Target collection; copies are added to it and gates are looked up in its owner.
      /// </summary>
      private GateConstraintCollection _Other;

      public CopyToVisitor(GateConstraintCollection other) {
        _Other = other;
      }

      // Interface implementation

      public void Visit(HingedGateConstraint constraint) {
        // Each corner is matched in the target by data set index and name; the cast requires the
        // matched gate to be a PolygonalGate.
        PolygonalGate ll = (PolygonalGate)FindGate(constraint.LowerLeft);
        PolygonalGate lr = (PolygonalGate)FindGate(constraint.LowerRight);
        PolygonalGate ul = (PolygonalGate)FindGate(constraint.UpperLeft);
        PolygonalGate ur = (PolygonalGate)FindGate(constraint.UpperRight);
        HingedGateConstraint result = _Other.AddHinged(ll, lr, ul, ur);

        // Copies bounds, centre and intersections inside one BeginUpdate and EndUpdate pair, as
        // AddHingedGateConstraint does.
        result.BeginUpdate();
        result.MinX = constraint.MinX;
        result.MaxX = constraint.MaxX;
        result.MinY = constraint.MinY;
        result.MaxY = constraint.MaxY;
        result.X = constraint.X;
        result.Y = constraint.Y;
        result.LeftIntersection = constraint.LeftIntersection;
        result.RightIntersection = constraint.RightIntersection;
        result.LowerIntersection = constraint.LowerIntersection;
        result.UpperIntersection = constraint.UpperIntersection;
        result.EndUpdate();
      }

      /// <summary>
      /// Rebuilds a link between gates in the order the source lists them; the first two form the
      /// new constraint and any others are linked after it, so the source must have at least two
      /// gates.
      /// </summary>
      public void Visit(LinkedGateConstraint constraint) {
        List<Gate> linkedList = new List<Gate>(); //original linked list, used for copy

        //create the original linked gate list
        foreach (Gate gate in constraint.Gates) {
          var copiedGate = FindGate(gate);
          linkedList.Add(copiedGate);
        }

        LinkedGateConstraint _LinkedGateConstraint = _Other.AddLinkedGateConstraint(linkedList[0], linkedList[1]);

        for (int i = 2; i < linkedList.Count; i++) {
          _LinkedGateConstraint.Link(linkedList[i]);
        }
      }

      /// <summary>
      /// Links constraints rather than gates, so each linked constraint is identified by its first
      /// gate and replaced by a constraint found on that gate's copy.
      /// </summary>
      public void Visit(LinkMultiQuadrantGatesConstraint linkConstraint) {
        IList<GateConstraint> linkList = linkConstraint.LinkGateConstraintList;

        List<GateConstraint> copiedLinkList = new List<GateConstraint>();

        foreach (GateConstraint tempGateConstraint in linkList) {
          Gate tempRootGate = tempGateConstraint.Gates.ToArray()[0];
          Gate copiedRootGate = FindGate(tempRootGate);

          // Takes the first constraint on the copied gate that is neither a link constraint nor
          // already collected, so two source constraints sharing a root gate map to different
          // copies.
          foreach (GateConstraint copyGateConstraint in copiedRootGate.Constraints) {
            if (!(copyGateConstraint is LinkMultiQuadrantGatesConstraint) && !(copyGateConstraint is LinkedGateConstraint)) {
              if (!copiedLinkList.Contains(copyGateConstraint)) {
                copiedLinkList.Add(copyGateConstraint);

                break;
              }
            }
          }
        }

        bool isVerticalAndQuadrantLink = false;

        // The link is rebuilt as the vertical-and-staggered kind when the copied constraints
        // differ in type: two QuadrantGateConstraint entries keep false, while a
        // VerticalGateConstraint with a StaggeredGateConstraint gives true.
        Type type0 = copiedLinkList[0].GetType();

        for (int i = 1; i < copiedLinkList.Count; i++) {
          Type typeI = copiedLinkList[i].GetType();

          if (!typeI.Equals(type0)) {
            isVerticalAndQuadrantLink = true;

            break;
          }
        }

        // With fewer than two copied constraints no link is created and the source link is not
        // carried over.
        if (copiedLinkList.Count >= 2) {
          LinkMultiQuadrantGatesConstraint _LinkedGateConstraint = _Other.AddLinkedGateQuadrantConstraint(copiedLinkList[0], copiedLinkList[1], isVerticalAndQuadrantLink);

          for (int i = 2; i < copiedLinkList.Count; i++) {
            _LinkedGateConstraint.Link(copiedLinkList[i]);
          }
        }
      }

      /// <summary>
      /// The hash maps each vertical constraint to the quadrant constraints linked to it; the first
      /// key builds the new constraint and every later key is linked into it.
      /// </summary>
      public void Visit(LinkVerticalAndStaggeredGatesConstraint linkConstraint) {
        LinkConstraintHash<GateConstraint, IList<GateConstraint>> linkConstraintHash = linkConstraint.VerticalAndQuadrantLinkHash;

        GateConstraint verticalConstraint = linkConstraintHash.Keys.ToArray()[0];

        GateConstraint rootVerticalConstraint = verticalConstraint;
        Gate rootVerticalGate = FindGate(rootVerticalConstraint.Gates.ToArray()[0]);
        // The copied vertical constraint is whatever FindNonLinkGateConstraint returns for the
        // copy of the first gate of the source constraint.
        GateConstraint copiedVerticalGateConstraint = rootVerticalGate.FindNonLinkGateConstraint();

        IList<GateConstraint> quadrantConstraintList = linkConstraintHash[verticalConstraint];

        List<GateConstraint> copiedQuadrantGateConstraintList = new List<GateConstraint>();

        foreach (GateConstraint quadrantConstraint in quadrantConstraintList) {
          Gate rootQuadrantGate = FindGate(quadrantConstraint.Gates.ToArray()[0]);
          GateConstraint copiedQuadrantGateConstraint = rootQuadrantGate.FindNonLinkGateConstraint();

          copiedQuadrantGateConstraintList.Add(copiedQuadrantGateConstraint);
        }

        // Passing true makes AddLinkedGateQuadrantConstraint create a
        // LinkVerticalAndStaggeredGatesConstraint, so the cast on the next line does not yield
        // null.
        LinkMultiQuadrantGatesConstraint _LinkedGateConstraint = _Other.AddLinkedGateQuadrantConstraint(copiedVerticalGateConstraint, copiedQuadrantGateConstraintList[0], true);
        LinkVerticalAndStaggeredGatesConstraint _LinkedVerticalAndStaggeredGatesConstraint = _LinkedGateConstraint as LinkVerticalAndStaggeredGatesConstraint;

        // The first quadrant constraint of the first key was used to create the link, so only
        // entries from index 1 on are linked here.
        if (copiedQuadrantGateConstraintList.Count > 1) {
          for (int j = 1; j < copiedQuadrantGateConstraintList.Count; j++) {
            _LinkedVerticalAndStaggeredGatesConstraint.Link(copiedVerticalGateConstraint, copiedQuadrantGateConstraintList[j], false);
          }
        }

        Gate condVerticalRootGate;
        GateConstraint copiedCondVerticalRootGate;
        Gate condRootQuadrantGate;
        GateConstraint copiedCondQuadrantRootGate;

        // Keys from index 1 on are linked with all their quadrant constraints, index 0 included,
        // since none of them took part in creating the link.
        for (int i = 1; i < linkConstraintHash.Keys.Count; i++) {
          GateConstraint condVerticalConstraint = linkConstraintHash.Keys.ToArray()[i];
          IList<GateConstraint> condQuadrantConstraintList = linkConstraintHash[condVerticalConstraint];

          condVerticalRootGate = FindGate(condVerticalConstraint.Gates.ToArray()[0]);
          copiedCondVerticalRootGate = condVerticalRootGate.FindNonLinkGateConstraint();

          List<GateConstraint> copiedCondQuadrantConstraintList = new List<GateConstraint>();

          foreach (GateConstraint condQuadrantConstraint in condQuadrantConstraintList) {
            condRootQuadrantGate = FindGate(condQuadrantConstraint.Gates.ToArray()[0]);
            copiedCondQuadrantRootGate = condRootQuadrantGate.FindNonLinkGateConstraint();

            copiedCondQuadrantConstraintList.Add(copiedCondQuadrantRootGate);
          }

          if (copiedCondQuadrantConstraintList.Count > 0) {
            for (int j = 0; j < copiedCondQuadrantConstraintList.Count; j++) {
              _LinkedVerticalAndStaggeredGatesConstraint.Link(copiedCondVerticalRootGate, copiedCondQuadrantConstraintList[j], false);
            }
          }
        }
      }

      public void Visit(QuadrantGateConstraint constraint) {
        // Same lookup as for hinged constraints, but the matched gates must be RectangularGate
        // instances.
        RectangularGate ll = (RectangularGate)FindGate(constraint.LowerLeft);
        RectangularGate lr = (RectangularGate)FindGate(constraint.LowerRight);
        RectangularGate ul = (RectangularGate)FindGate(constraint.UpperLeft);
        RectangularGate ur = (RectangularGate)FindGate(constraint.UpperRight);
        QuadrantGateConstraint result = _Other.AddQuadrant(ll, lr, ul, ur);
        result.X = constraint.X;
        result.Y = constraint.Y;
      }

      public void Visit(VerticalGateConstraint constraint) {
        LinearGate left = (LinearGate)FindGate(constraint.Left);
        LinearGate right = (LinearGate)FindGate(constraint.Right);
        // Reuses the source's bounds rather than reading them from the copied linear gates.
        VerticalGateConstraint result = _Other.AddVertical(left, right, constraint.XMin, constraint.XMax);
        result.X = constraint.X;
        result.Y = constraint.Y;
      }

      /// <summary>
      /// Matches by data set index in the target owner's DataSetRefs and then by gate name, so both
      /// collections must use the same indices and names; a missing gate raises KaluzaException
      /// naming it.
      /// </summary>
      private Gate FindGate(Gate gate) {
        var dataSetRef = _Other.Owner.DataSetRefs.Find(gate.DataSetRef.Index);
        var copiedGate = _Other.Owner.Gates.Find(dataSetRef, gate.Name);

        if (copiedGate == null) {
          throw new KaluzaException(ModelMessages.CopyGateConstraintGateMissing(gate.Name));
        }

        return copiedGate;
      }

      /// <summary>
      /// Only the four lengths are copied; the corner points come with the copied polygons
      /// themselves.
      /// </summary>
      public void Visit(StaggeredGateConstraint constraint) {
        PolygonalGate ll = (PolygonalGate)FindGate(constraint.LowerLeft);
        PolygonalGate lr = (PolygonalGate)FindGate(constraint.LowerRight);
        PolygonalGate ul = (PolygonalGate)FindGate(constraint.UpperLeft);
        PolygonalGate ur = (PolygonalGate)FindGate(constraint.UpperRight);

        StaggeredGateConstraint result = _Other.AddStaggered(ll, lr, ul, ur);

        result.LeftLength = constraint.LeftLength;
        result.RightLength = constraint.RightLength;
        result.LowerLength = constraint.LowerLength;
        result.UpperLength = constraint.UpperLength;
      }
    }
  }
}
