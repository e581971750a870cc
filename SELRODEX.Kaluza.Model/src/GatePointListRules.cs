/*
 * Keeps gates that share a constraint consistent after the point at _Index of the owning gate has
 * moved, by being accepted as a visitor by that constraint. Each Visit overload pushes the owner's
 * coordinates to the other gates in the constraint. Linked gates copy points, angle and center.
 * Quadrant and vertical constraints copy single X or Y values between fixed point indices.
 * Staggered constraints move one Flex, and mutually recursive helpers carry the move to its
 * partner flex and update spring lassos. The SetX, SetY and SetIfNot helpers write only when the
 * new value differs from the current one.
 */
namespace SELRODEX.Kaluza.Model {
  using SELRODEX.Kaluza.Core;
  using System;
  using System.Collections.Generic;
  using System.Linq;

  /// <summary>
  /// Represents a visitor object of a <see cref="GateConstraint"/> and its sub-classes.  The visitor
  /// implements all constraints supported by Kaluza.
  /// </summary>
  internal class GatePointListRules : IGateConstraintVisitor {
    /// <summary>
    /// Gap, in logical units, that GetImpedingPosition keeps between an impeded flex and the flex
    /// blocking it.
    /// </summary>
    const int IMPEDING_SPACE = 1;
    /// <summary>
    /// Index into the owner's Points of the point that moved; the vertical rule copies its Y and
    /// the staggered rule reads its starting X and Y.
    /// </summary>
    private int _Index;
    private Gate _Owner;
    /// <summary>
    /// Set by Visit(StaggeredGateConstraint) before any Set*FlexPosition helper runs; the helpers
    /// cast it back to read the axes of the constraint's gates.
    /// </summary>
    private GateConstraint _interviewer;

    public GatePointListRules( Gate owner, int index ) {
      _Index = index;
      _Owner = owner;
    }

    public Gate Owner {
        get {
            return _Owner;
        }
    }

    /// <inheritdoc />
    public void Visit(HingedGateConstraint constraint) {
    }

    /// <inheritdoc />
    public void Visit(LinkedGateConstraint constraint) {
      // Every gate in the group except the owner receives the owner's points, angle and center,
      // and is then clamped to its range.
      Gate owner = Owner;
      foreach (Gate gate in constraint.Gates) {
        if (!ReferenceEquals(gate, owner)) {
          // Points are compared with Equals on the whole list, and the list is copied in full only
          // when they differ.
          SetIfNot(owner.Points, () => gate.Points, v => v.CopyTo(gate.Points));
          SetIfNot(owner.Angle, () => gate.Angle, v => gate.Angle = v);
          SetIfNot(owner.CenterX, () => gate.CenterX, v => gate.CenterX = v);
          SetIfNot(owner.CenterY, () => gate.CenterY, v => gate.CenterY = v);
          gate.ClampToRange();
        }
      }
    }

    /// <inheritdoc />
    public void Visit(QuadrantGateConstraint constraint) {
      // The owner's quadrant chooses the mapping. For LowerLeft, the owner's point 0 is pinned to
      // (0, 0), and its point 1 X and Y are copied into the neighbours. For example, LowerRight
      // point 0 gets that X and LowerRight point 1 gets that Y. These calls pass _Owner.Points
      // with literals, so they bind to the static overload and store the literal itself.
      if (ReferenceEquals(_Owner, constraint.LowerLeft)) {
        SetX(_Owner.Points, 0, 0);
        SetY(_Owner.Points, 0, 0);
        SetX(constraint.LowerRight, 0, 1);
        SetY(constraint.LowerRight, 1, 1);
        SetX(constraint.UpperLeft, 1, 1);
        SetY(constraint.UpperLeft, 0, 1);
        SetX(constraint.UpperRight, 0, 1);
        SetY(constraint.UpperRight, 0, 1);
      } else if (ReferenceEquals(_Owner, constraint.LowerRight)) {
        // For LowerRight, the owner's point 1 X is pinned to 1024 and its point 0 Y to 0. The
        // neighbours take the owner's point 0 X and point 1 Y.
        SetX(_Owner.Points, 1, 1024);
        SetY(_Owner.Points, 0, 0);
        SetX(constraint.LowerLeft, 1, 0);
        SetY(constraint.LowerLeft, 1, 1);
        SetX(constraint.UpperLeft, 1, 0);
        SetY(constraint.UpperLeft, 0, 1);
        SetX(constraint.UpperRight, 0, 0);
        SetY(constraint.UpperRight, 0, 1);
      } else if (ReferenceEquals(_Owner, constraint.UpperLeft)) {
        // For UpperLeft, the owner's point 0 X is pinned to 0 and its point 1 Y to 1024. The
        // neighbours take the owner's point 1 X and point 0 Y.
        SetX(_Owner.Points, 0, 0);
        SetY(_Owner.Points, 1, 1024);
        SetX(constraint.LowerLeft, 1, 1);
        SetY(constraint.LowerLeft, 1, 0);
        SetX(constraint.LowerRight, 0, 1);
        SetY(constraint.LowerRight, 1, 0);
        SetX(constraint.UpperRight, 0, 1);
        SetY(constraint.UpperRight, 0, 0);
      } else if (ReferenceEquals(_Owner, constraint.UpperRight)) {
        // For UpperRight, the owner's point 1 is pinned to (1024, 1024), and the neighbours take
        // its point 0 X and Y.
        SetX(_Owner.Points, 1, 1024);
        SetY(_Owner.Points, 1, 1024);
        SetX(constraint.LowerLeft, 1, 0);
        SetY(constraint.LowerLeft, 1, 0);
        SetX(constraint.LowerRight, 0, 0);
        SetY(constraint.LowerRight, 1, 0);
        SetX(constraint.UpperLeft, 1, 0);
        SetY(constraint.UpperLeft, 0, 0);
      }
    }

    /// <inheritdoc />
    public void Visit(VerticalGateConstraint constraint) {
      // When the owner is Left, its point 0 X is pinned to XMin, Right's point 0 X follows the
      // owner's point 1 X, and both gates share the Y of the moved point.
      if (ReferenceEquals(_Owner, constraint.Left)) {
        SetX(_Owner.Points, 0, constraint.XMin);
        SetX(constraint.Right, 0, 1);
        SetY(constraint.Right, _Index, _Index);
      } else if (ReferenceEquals(_Owner, constraint.Right)) {
        // The mirror case: the owner's point 1 X is pinned to XMax, and Left's point 1 X follows
        // the owner's point 0 X.
        SetX(_Owner.Points, 1, constraint.XMax);
        SetX(constraint.Left, 1, 0);
        SetY(constraint.Left, _Index, _Index);
      }
    }

    /// <inheritdoc />
    public void Visit(LinkMultiQuadrantGatesConstraint constraint) {
      GateConstraint gateConstraint = null;
      // The first constraint on the owner that is not a multi-quadrant link is the one that drives
      // the update; if there is none, nothing changes.
      gateConstraint = _Owner.Constraints.FirstOrDefault<GateConstraint>(c => !(c is LinkMultiQuadrantGatesConstraint));
      if (gateConstraint != null) {
        UpdateMultiQuadrantLinkRules visitor = new UpdateMultiQuadrantLinkRules(constraint.LinkGateConstraintList, gateConstraint);
        gateConstraint.Accept(visitor);
      }
    }

    /// <inheritdoc />
    public void Visit(LinkVerticalAndStaggeredGatesConstraint linkConstraint) {
      GateConstraint gateConstraint =  null;
      // Same selection as above, but here the link constraint itself accepts the visitor, and this
      // instance is handed along with it.
      gateConstraint = _Owner.Constraints.FirstOrDefault<GateConstraint>(c => !(c is LinkMultiQuadrantGatesConstraint));
      if (gateConstraint != null) {
        UpdateMultiQuadrantLinkRules visitor = new UpdateMultiQuadrantLinkRules(linkConstraint.LinkGateConstraintList, gateConstraint, this);
        linkConstraint.Accept(visitor);
      }
    }
    /// <summary>
    /// True when source equals any of targets under the element type's default equality.
    /// </summary>
    private static bool IsOneOf<T>(T source, params T[] targets) {
      return targets.Contains(source);
    }

    /// <summary>
    /// get() must return a non-null value, because Equals is called on it; set runs only on
    /// inequality.
    /// </summary>
    private static void SetIfNot<T>(T value, Func<T> get, Action<T> set) {
      if (!get().Equals(value)) {
        set(value);
      }
    }

    /// <summary>
    /// Copies the X of the owner's point source into point index of gate. A GatePointList argument
    /// binds to the static overload below instead, which writes the value given.
    /// </summary>
    private void SetX(Gate gate, int index, int source) {
      SetX(gate.Points, index, _Owner.Points[source].X);
    }

    private void SetY(Gate gate, int index, int source) {
      SetY(gate.Points, index, _Owner.Points[source].Y);
    }

    /// <summary>
    /// The whole point is replaced with a new PointM that keeps Y, and only when X differs exactly.
    /// </summary>
    private static void SetX(GatePointList points, int index, double value) {
      var tangent = points[index];
      if (tangent.X != value) {
        points[index] = new PointM(value, points[index].Y);
      }
    }

    /// <summary>
    /// Mirror of SetX for Y: only the Y value changes, and the write is skipped when it already
    /// matches exactly.
    /// </summary>
    private static void SetY(GatePointList points, int index, double value) {
      var tangent = points[index];
      if (tangent.Y != value) {
        points[index] = new PointM(points[index].X, value);
      }
    }

    /// <summary>
    /// The owner's corner picks which flex follows the moved point. LowerLeft moves the lower flex
    /// to the point's X, LowerRight moves the right flex to its Y, UpperRight moves the upper flex
    /// to its X, and any other gate moves the left flex to its Y. ConstructPart then rebuilds the
    /// constraint from the four flexes.
    /// </summary>
    public void Visit(StaggeredGateConstraint constraint) {
      this._interviewer = constraint;
      double initialX, initialY;
      Flex left, right, lower, upper;
      PointM pointm = _Owner.Points[_Index];
      initialX = pointm.X;
      initialY = _Owner.Points[_Index].Y;
      left = constraint.Left;
      right = constraint.Right;
      lower = constraint.Lower;
      upper = constraint.Upper;
      if (ReferenceEquals(_Owner, constraint.LowerLeft)) {
        SetLowerFlexPosition(initialX, left, right, lower, upper);
      }else if (ReferenceEquals(_Owner, constraint.LowerRight)) {
        SetRightFlexPosition(initialY, left, right, lower, upper);
      }else if (ReferenceEquals(_Owner, constraint.UpperRight)) {
        SetUpperFlexPosition(initialX, left, right, lower, upper);
      }else {                                                    // Upper-Left
        SetLeftFlexPosition(initialY, left, right, lower, upper);
      }
      constraint.ConstructPart(left, right, lower, upper);
    }


    /// <summary>
    /// First clamps the target when left and right impede each other, then returns early if left is
    /// already there. Next it moves the lower and upper lassos, and finally carries the move to
    /// right when the two rely on each other.
    /// </summary>
    private void SetLeftFlexPosition(double position, Flex left, Flex right, Flex lower, Flex upper) {
      var leftSpring = left.RelationBetween(upper);
      var lefttSpring = left.RelationBetween(lower);
      var rightSpring = left.RelationBetween(right);
      var upperSpring = upper.RelationBetween(lower);
      // Impede
      if (rightSpring == FlexRelation.Impeding && left.Position < right.Position) {
        var gateConstraint = (this._interviewer as StaggeredGateConstraint);
        position = GetImpedingPosition(position, right.Position, true, gateConstraint.LowerLeft.Axes[1]);
      } else if (rightSpring == FlexRelation.Impeding) {
        var gateConstraint = (this._interviewer as StaggeredGateConstraint);
        position = GetImpedingPosition(position, right.Position, false, gateConstraint.LowerLeft.Axes[1]);
      }
      // This check also ends the left/right mutual recursion: the partner call arrives with the
      // same position and returns here.
      if (DoubleUtilities.AreClose(left.Position, position)) {
        return;
      }
      left.Position = position;
      // Lassos are left alone only when both pairs rely; when just upper and lower rely, upper
      // simply copies lower's lasso.
      if (rightSpring != FlexRelation.Relying || upperSpring != FlexRelation.Relying) {
        ConstrainLower(lefttSpring, position, right, lower);
        if (upperSpring == FlexRelation.Relying) {
          upper.SpringLasso = lower.SpringLasso;
        } else {
          ConstrainUpper(leftSpring, position, right, upper);
        }
      }
      if (rightSpring == FlexRelation.Relying) {
        // Right is not moved when both flexes already rely on lower or upper through the Relying
        // bit.
        if (((leftSpring | lefttSpring) & FlexRelation.Relying) == FlexRelation.Relying
            && ((right.RelationBetween(lower) | right.RelationBetween(upper)) & FlexRelation.Relying) == FlexRelation.Relying) {
          // recurse it's over
        } else {
          SetRightFlexPosition(position, left, right, lower, upper);
        }
      }
    }

    /// <summary>
    /// Mirror of SetLeftFlexPosition for the right flex. Its impede clamp uses UpperRight's Y axis,
    /// and it may call back into SetLeftFlexPosition.
    /// </summary>
    private void SetRightFlexPosition(double position, Flex left, Flex right, Flex lower, Flex upper) {
      var leftSpring = right.RelationBetween(left);
      var lefttSpring = right.RelationBetween(upper);
      var rightSpring = right.RelationBetween(lower);
      var upperSpring = upper.RelationBetween(lower);
      // Impede
      if (leftSpring == FlexRelation.Impeding && right.Position < left.Position) {
        var gateConstraint = (this._interviewer as StaggeredGateConstraint);
        position = GetImpedingPosition(position, left.Position, true, gateConstraint.UpperRight.Axes[1]);
      }else if (leftSpring == FlexRelation.Impeding) {
        var gateConstraint = (this._interviewer as StaggeredGateConstraint);
        position = GetImpedingPosition(position, left.Position, false, gateConstraint.UpperRight.Axes[1]);
      }
      if (DoubleUtilities.AreClose(right.Position, position)) {
        return;
      }
      right.Position = position;
      if (leftSpring != FlexRelation.Relying || upperSpring != FlexRelation.Relying) {
        ConstrainLower(rightSpring, position, left, lower);
        if (upperSpring == FlexRelation.Relying) {
          upper.SpringLasso = lower.SpringLasso;
        }else {
          ConstrainUpper(lefttSpring, position, left, upper);
        }
      }
      if (leftSpring == FlexRelation.Relying) {
        if (((lefttSpring | rightSpring) & FlexRelation.Relying) == FlexRelation.Relying
            && ((left.RelationBetween(lower) | left.RelationBetween(upper)) & FlexRelation.Relying) == FlexRelation.Relying) {
          // recurse it's over
        }else {
          SetLeftFlexPosition(position, left, right, lower, upper);
        }
      }
    }

    /// <summary>
    /// Same scheme on the other pair: the upper flex is clamped against lower using UpperLeft's X
    /// axis. Then it adjusts the left and right lassos and may carry the move to lower.
    /// </summary>
    private void SetUpperFlexPosition(double position, Flex left, Flex right, Flex lower, Flex upper) {
      var upperleft = upper.RelationBetween(left);
      var uppelower = upper.RelationBetween(lower);
      var upperright = upper.RelationBetween(right);
      var leftright = left.RelationBetween(right);
      // Impede
      if (uppelower == FlexRelation.Impeding && upper.Position < lower.Position) {
        var gateConstraint = (this._interviewer as StaggeredGateConstraint);
        position = GetImpedingPosition(position, lower.Position, true, gateConstraint.UpperLeft.Axes[0]);
      }else if (uppelower == FlexRelation.Impeding) {
        var gateConstraint = (this._interviewer as StaggeredGateConstraint);
        position = GetImpedingPosition(position, lower.Position, false, gateConstraint.UpperLeft.Axes[0]);
      }
      if (DoubleUtilities.AreClose(upper.Position, position)) {
        return;
      }
      upper.Position = position;
      if (uppelower != FlexRelation.Relying || leftright != FlexRelation.Relying) {
        ConstrainLeft(upperleft, position, lower, left);
        if (leftright == FlexRelation.Relying) {
          right.SpringLasso = left.SpringLasso;
        }else {
          ConstrainRight(upperright, position, lower, right);
        }
      }
      if (uppelower == FlexRelation.Relying) {
        if (((upperleft | upperright) & FlexRelation.Relying) == FlexRelation.Relying
            && ((lower.RelationBetween(left) | lower.RelationBetween(right)) & FlexRelation.Relying) == FlexRelation.Relying) {
          // recurse it's over
        }else {
          SetLowerFlexPosition(position, left, right, lower, upper);
        }
      }
    }

    /// <summary>
    /// Mirror of SetUpperFlexPosition for the lower flex, clamped against upper with LowerLeft's X
    /// axis. When lower and upper rely, it recurses into SetUpperFlexPosition.
    /// </summary>
    private void SetLowerFlexPosition(double position, Flex left, Flex right, Flex lower, Flex upper) {
      var down1 = lower.RelationBetween(left);
      var down2 = lower.RelationBetween(upper);
      var down3 = lower.RelationBetween(right);
      var down4 = left.RelationBetween(right);
      // Impede
      if (down2 == FlexRelation.Impeding && lower.Position < upper.Position) {
        var gateConstraint = (this._interviewer as StaggeredGateConstraint);
        position = GetImpedingPosition(position, upper.Position, true, gateConstraint.LowerLeft.Axes[0]);
      }else if (down2 == FlexRelation.Impeding) {
        var gateConstraint = (this._interviewer as StaggeredGateConstraint);
        position = GetImpedingPosition(position, upper.Position, false, gateConstraint.LowerLeft.Axes[0]);
      }
      if (DoubleUtilities.AreClose(lower.Position, position)) {
        return;
      }
      lower.Position = position;
      if (down2 != FlexRelation.Relying || down4 != FlexRelation.Relying) {
        ConstrainLeft(down1, position, upper, left);
        if (down4 == FlexRelation.Relying) {
          right.SpringLasso = left.SpringLasso;
        }else {
          ConstrainRight(down3, position, upper, right);
        }
      }
      if (down2 == FlexRelation.Relying) {
        if (((down1 | down3) & FlexRelation.Relying) == FlexRelation.Relying
            && ((upper.RelationBetween(left) | upper.RelationBetween(right)) & FlexRelation.Relying) == FlexRelation.Relying) {
          // recurse it's over
        }else {
          SetUpperFlexPosition(position, left, right, lower, upper);
        }
      }
    }

    /// <summary>
    /// The gap is applied in logical space and converted back to world space. For example, with no
    /// measurement (identity), an obstructor at 50 and a target of 60 give min(60, 49) = 49 when
    /// less, and max(60, 51) = 60 otherwise.
    /// </summary>
    private static double GetImpedingPosition(double target, double obstructor, bool less, GateAxis axis) {
      var logicalImpede = axis.WorldToLogical(obstructor);
      if (less) {
        return Math.Min(target, axis.LogicalToWorld(logicalImpede - IMPEDING_SPACE));
      } else {
        return Math.Max(target, axis.LogicalToWorld(logicalImpede + IMPEDING_SPACE));
      }
    }

    /// <summary>
    /// A Lassoed relation moves the lasso X to position. For Back or Lasso, the X becomes
    /// max(position, offside) when left is lassoed to offside, becomes position when left has no
    /// relation to offside, and stays put otherwise. Any other relation changes nothing.
    /// </summary>
    private static void ConstrainLeft(FlexRelation fr, double position, Flex offside, Flex left) {
      switch (fr) {
        case FlexRelation.Lassoed:
          left.SpringLasso = new PointM(position, left.SpringLasso.Y);
          break;
        case FlexRelation.Back:
        case FlexRelation.Lasso:
          if ((left.RelationBetween(offside) & FlexRelation.Lassoed) == FlexRelation.Lassoed) {
            left.SpringLasso = new PointM(Math.Max(position, offside.Position), left.SpringLasso.Y);
          } else if (left.RelationBetween(offside) == default(FlexRelation)) {
            left.SpringLasso = new PointM(position, left.SpringLasso.Y);
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Same cases as ConstrainLeft, but a lassoed offside caps the X with Min instead of Max.
    /// </summary>
    private static void ConstrainRight(FlexRelation fr, double position, Flex offside, Flex right) {
      switch (fr) {
        case FlexRelation.Lassoed:
          right.SpringLasso = new PointM(position, right.SpringLasso.Y);
          break;
        case FlexRelation.Back:
        case FlexRelation.Lasso:
          if ((right.RelationBetween(offside) & FlexRelation.Lassoed) == FlexRelation.Lassoed) {
            right.SpringLasso = new PointM(Math.Min(position, offside.Position), right.SpringLasso.Y);
          } else if (right.RelationBetween(offside) == default(FlexRelation)) {
            right.SpringLasso = new PointM(position, right.SpringLasso.Y);
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Works on the lasso Y rather than X, with a lassoed offside giving a floor through Max.
    /// </summary>
    private static void ConstrainLower(FlexRelation fr, double position, Flex offside, Flex lower) {
      switch (fr) {
        case FlexRelation.Lassoed:
          lower.SpringLasso = new PointM(lower.SpringLasso.X, position);
          break;
        case FlexRelation.Back:
        case FlexRelation.Lasso:
          if ((lower.RelationBetween(offside) & FlexRelation.Lassoed) == FlexRelation.Lassoed) {
            lower.SpringLasso = new PointM(lower.SpringLasso.X, Math.Max(position, offside.Position));
          } else if (lower.RelationBetween(offside) == default(FlexRelation)) {
            lower.SpringLasso = new PointM(lower.SpringLasso.X, position);
          }
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Works on the lasso Y, with a lassoed offside giving a ceiling through Min.
    /// </summary>
    private static void ConstrainUpper(FlexRelation fr, double position, Flex offside, Flex upper) {
      switch (fr) {
        case FlexRelation.Lassoed:
          upper.SpringLasso = new PointM(upper.SpringLasso.X, position);
          break;
        case FlexRelation.Back:
        case FlexRelation.Lasso:
          if ((upper.RelationBetween(offside) & FlexRelation.Lassoed) == FlexRelation.Lassoed) {
            upper.SpringLasso = new PointM(upper.SpringLasso.X, Math.Min(position, offside.Position));
          } else if (upper.RelationBetween(offside) == default(FlexRelation)) {
            upper.SpringLasso = new PointM(upper.SpringLasso.X, position);
          }
          break;
        default:
          break;
      }
    }
  }
}
