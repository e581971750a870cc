/*
 * Ties four polygonal gates, named by quadrant, to one shared center point and four boundary
 * points (left, right, lower, upper), all held in world coordinates of the lower-left gate's axes.
 * When axes change, the axis-setting methods remap every point from the old measurement and scale
 * to the new one and then call SettingRange. SettingRange clamps the center into the axis range
 * and pulls each out-of-range boundary point back along its ray from the center, using
 * HingedGateHelper. Property setters call OnChanged, which refreshes the lower-left gate's linked
 * points unless a BeginUpdate/EndUpdate block is open, while the Set* methods and the axis methods
 * write fields without notifying. SyncTimeGateCenterPosition rescales coordinates when a time
 * axis's step differs from the step the lower-left gate stores.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Schema;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;

using PointM = System.Windows.Point;


namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Constraints between 4 gates that form a hinged gate.
  /// </summary>
  public sealed class HingedGateConstraint : GateConstraint, IEquatable<HingedGateConstraint>
  {
    /// <summary>
    /// Set by BeginUpdate and cleared by EndUpdate; while it is true, OnChanged skips the link
    /// refresh, so several property changes produce a single refresh at EndUpdate.
    /// </summary>
    private bool _isInUpdating;
    /// <summary>
    /// Equals compares the four gates slot by slot, so the same gates in other slots are not equal.
    /// GetHashCode XORs all four, so it gives the same hash for any order.
    /// </summary>
    private PolygonalGate _lowerLeft;
    private PolygonalGate _lowerRight;
    private PolygonalGate _upperLeft;
    private PolygonalGate _upperRight;

    /// <summary>
    /// The range that SettingRange clamps points into. The axis methods first set it from
    /// AxisWorldMin/AxisWorldMax, and SettingRange then overwrites it with the axes' Minimum and
    /// Maximum.
    /// </summary>
    private double _minX;
    private double _maxX;
    private double _minY;
    private double _maxY;

    /// <summary>
    /// Until axes are set, these defaults form a cross through the middle of a 0..1024 square. Left
    /// and right lie at X 0 and 1024 on the center's Y of 512, and lower and upper lie at Y 0 and
    /// 1024 on its X.
    /// </summary>
    private PointM _center = new PointM(512, 512);
    private PointM _leftIntersection = new PointM(0, 512);
    private PointM _rightIntersection = new PointM(1024, 512);
    private PointM _lowerIntersection = new PointM(512, 0);
    private PointM _upperIntersection = new PointM(512, 1024);

    /// <summary>
    /// Registers this constraint with each of the four gates, so none of them may be null.
    /// </summary>
    internal HingedGateConstraint(GateConstraintCollection owner, PolygonalGate ll, PolygonalGate lr, PolygonalGate ul, PolygonalGate ur)
      : base(owner)
    {
      _lowerLeft = ll;
      _lowerRight = lr;
      _upperLeft = ul;
      _upperRight = ur;

      _lowerLeft.AddConstraint(this);
      _lowerRight.AddConstraint(this);
      _upperLeft.AddConstraint(this);
      _upperRight.AddConstraint(this);
    }

    internal override void SwapAxes(Gate source, bool points)
    {
      // Every gate swaps its own axes, whether or not the points are swapped as well.
      _lowerLeft.SwapAxes(false);
      _lowerRight.SwapAxes(false);
      _upperLeft.SwapAxes(false);
      _upperRight.SwapAxes(false);

      // Mirrors the geometry across the diagonal. The slot pairs left/lower, right/upper and
      // lowerRight/upperLeft trade places, then X and Y are swapped inside each point. For
      // example, the default left point (0,512) moves into the lower slot and becomes (512,0),
      // which is the default lower point.
      if(points)
      {
        Util.Swap<PointM>(ref _leftIntersection, ref _lowerIntersection);
        Util.Swap<PointM>(ref _rightIntersection, ref _upperIntersection);
        Util.Swap<PolygonalGate>(ref _lowerRight, ref _upperLeft);
        Util.SwapXY(ref _leftIntersection);
        Util.SwapXY(ref _rightIntersection);
        Util.SwapXY(ref _upperIntersection);
        Util.SwapXY(ref _lowerIntersection);
        Util.SwapXY(ref _center);
      }

      // The linked points are refreshed once, after all swaps, and this call runs directly rather
      // than through OnChanged, so an open BeginUpdate does not hold it back.
      _lowerLeft.Points.UpdateLinkConstraint();
    }

    public override int Count
    {
      get
      {
        return 4; // quad
      }
    }

    public override IEnumerable<Gate> Gates
    {
      get
      {
        // Yields lazily in the fixed order lower-left, lower-right, upper-left, upper-right.
        yield return _lowerLeft;
        yield return _lowerRight;
        yield return _upperLeft;
        yield return _upperRight;
      }
    }

    public void SettingAxesX(Measurement measureX, Scale scaleX)
    {
      // The points are read before anything is changed, and AxisX still holds the old measurement
      // and scale at this stage. That is why the conversions below must come before the axis is
      // overwritten; otherwise the source and target would be the same.
      var le = this.LeftIntersection;
      var ri = this.RightIntersection;
      var lo = this.LowerIntersection;
      var up = this.UpperIntersection;
      var ce = this.Center;

      this._minX = Measurement.AxisWorldMin(measureX, scaleX);
      this._maxX = Measurement.AxisWorldMax(measureX, scaleX);
      // Only X coordinates pass through World2Logical2World, from the current X axis to the new
      // one. Every Y is kept as it is.
      var lex = Util.World2Logical2World(le.X, this.AxisX.Measurement, this.AxisX.Scale, measureX, scaleX);
      var rix = Util.World2Logical2World(ri.X, this.AxisX.Measurement, this.AxisX.Scale, measureX, scaleX);
      var lox = Util.World2Logical2World(lo.X, this.AxisX.Measurement, this.AxisX.Scale, measureX, scaleX);
      var upx = Util.World2Logical2World(up.X, this.AxisX.Measurement, this.AxisX.Scale, measureX, scaleX);
      var cex = Util.World2Logical2World(ce.X, this.AxisX.Measurement, this.AxisX.Scale, measureX, scaleX);

      this._leftIntersection = new PointM(lex, le.Y);
      this._rightIntersection = new PointM(rix, ri.Y);
      this._lowerIntersection = new PointM(lox, lo.Y);
      this._upperIntersection = new PointM(upx, up.Y);
      this._center = new PointM(cex, ce.Y);

      // AxisX returns LowerLeft.Axes[0], so from here on it reports the new measurement and scale.
      this.LowerLeft.Axes[0].Measurement = measureX;
      this.LowerLeft.Axes[0].Scale = scaleX;

      // Refits the range with the new X axis and the unchanged Y axis, which clamps the center and
      // any boundary point that now falls outside.
      this.SettingRange(measureX, scaleX, this.AxisY.Measurement, this.AxisY.Scale);
    }

    public void SettingAxesY(Measurement measureY, Scale scaleY)
    {
      var le = this.LeftIntersection;
      var ri = this.RightIntersection;
      var lo = this.LowerIntersection;
      var up = this.UpperIntersection;
      var ce = this.Center;

      this._minY = Measurement.AxisWorldMin(measureY, scaleY);
      this._maxY = Measurement.AxisWorldMax(measureY, scaleY);
      var ley = Util.World2Logical2World(le.Y, this.AxisY.Measurement, this.AxisY.Scale, measureY, scaleY);
      var riy = Util.World2Logical2World(ri.Y, this.AxisY.Measurement, this.AxisY.Scale, measureY, scaleY);
      var loy = Util.World2Logical2World(lo.Y, this.AxisY.Measurement, this.AxisY.Scale, measureY, scaleY);
      var upy = Util.World2Logical2World(up.Y, this.AxisY.Measurement, this.AxisY.Scale, measureY, scaleY);
      var cey = Util.World2Logical2World(ce.Y, this.AxisY.Measurement, this.AxisY.Scale, measureY, scaleY);

      this._leftIntersection = new PointM(le.X, ley);
      this._rightIntersection = new PointM(ri.X, riy);
      this._lowerIntersection = new PointM(lo.X, loy);
      this._upperIntersection = new PointM(up.X, upy);
      this._center = new PointM(ce.X, cey);

      this.LowerLeft.Axes[1].Measurement = measureY;
      this.LowerLeft.Axes[1].Scale = scaleY;

      this.SettingRange(AxisX.Measurement, AxisX.Scale, measureY, scaleY);
    }

    public void SettingAxesFromTo(GateAxis fromXAxis, GateAxis fromYAxis, GateAxis toXAxis, GateAxis toYAxis)
    {
      // Unpacks the measurement and scale of each GateAxis and passes them to the private
      // overload.
      this.SettingAxesFromTo(
          fromXAxis.Measurement, fromXAxis.Scale, fromYAxis.Measurement, fromYAxis.Scale,
          toXAxis.Measurement, toXAxis.Scale, toYAxis.Measurement, toYAxis.Scale
        );
    }

    private void SettingAxesFromTo(Measurement fromXM, Scale fromXS, Measurement fromYM, Scale fromYS, Measurement toXM, Scale toXS, Measurement toYM, Scale toYS)
    {
      // Remaps all five points on both axes at once from the source axes to the target axes. The
      // target is then assigned to the lower-left gate and the range is refitted. Fields are
      // written directly, so OnChanged is not raised.
      var le = this.LeftIntersection;
      var ri = this.RightIntersection;
      var lo = this.LowerIntersection;
      var up = this.UpperIntersection;
      var ce = this.Center;

      this._minX = Measurement.AxisWorldMin(toXM, toXS);
      this._maxX = Measurement.AxisWorldMax(toXM, toXS);
      this._minY = Measurement.AxisWorldMin(toYM, toYS);
      this._maxY = Measurement.AxisWorldMax(toYM, toYS);

      double lex = Util.World2Logical2World(le.X, fromXM, fromXS, toXM, toXS); double ley = Util.World2Logical2World(le.Y, fromYM, fromYS, toYM, toYS);
      double rix = Util.World2Logical2World(ri.X, fromXM, fromXS, toXM, toXS); double riy = Util.World2Logical2World(ri.Y, fromYM, fromYS, toYM, toYS);
      double lox = Util.World2Logical2World(lo.X, fromXM, fromXS, toXM, toXS); double loy = Util.World2Logical2World(lo.Y, fromYM, fromYS, toYM, toYS);
      double upx = Util.World2Logical2World(up.X, fromXM, fromXS, toXM, toXS); double upy = Util.World2Logical2World(up.Y, fromYM, fromYS, toYM, toYS);
      double cex = Util.World2Logical2World(ce.X, fromXM, fromXS, toXM, toXS); double cey = Util.World2Logical2World(ce.Y, fromYM, fromYS, toYM, toYS);

      this._leftIntersection = new PointM(lex, ley);
      this._rightIntersection = new PointM(rix, riy);
      this._lowerIntersection = new PointM(lox, loy);
      this._upperIntersection = new PointM(upx, upy);
      this._center = new PointM(cex, cey);

      this.LowerLeft.Axes[0].Measurement = toXM;
      this.LowerLeft.Axes[0].Scale = toXS;
      this.LowerLeft.Axes[1].Measurement = toYM;
      this.LowerLeft.Axes[1].Scale = toYS;

      this.SettingRange(toXM, toXS, toYM, toYS);
    }

    public void SettingAxes(Measurement measureX, Scale scaleX, Measurement measureY, Scale scaleY)
    {
      // Uses the lower-left gate's current X/Y measurement and scale as the source, so callers
      // supply only the target axes.
      this.SettingAxesFromTo(
          LowerLeft.XMeasurement, LowerLeft.XScale, LowerLeft.YMeasurement, LowerLeft.YScale,
          measureX, scaleX, measureY, scaleY
        );
    }

    /// Calculates intersection of two line "line" and "border".
    public static PointM? CalcHorizontalLineIntersection(Ray line, StraightLine border, double ymin, double ymax)
    {
      PointM? ptCross;
      // An infinite slope is treated as a vertical ray and is not intersected. Negative infinity
      // places the point at ymin and positive infinity at ymax, both on the ray's end X.
      if (double.IsInfinity(line.Slope))
      {
        if (double.IsNegativeInfinity(line.Slope))
        {
          ptCross = new PointM(line.EndPoint.X, ymin);
        }
        else
        {
          ptCross = new PointM(line.EndPoint.X, ymax);
        }
      }
      else
      {
        // For every other slope the ray is intersected with the border, and the nullable result is
        // returned unchanged.
        ptCross = line.Intersection(border);
      }
      return ptCross;
    }

    /// Calculates intersection of two line "line" and "border".
    public static PointM? CalcVerticalLineIntersection(Ray line, StraightLine border, double xmin, double xmax)
    {
      PointM? ptCross;
      // A near-zero slope means a horizontal ray, which is placed at its end Y on xmin when it
      // points left and on xmax otherwise, instead of being intersected.
      if (DoubleUtilities.AreClose(line.Slope, 0.0))
      {
        if (line.PassPoint.X < line.EndPoint.X)
        {
          ptCross = new PointM(xmin, line.EndPoint.Y);
        }
        else
        {
          ptCross = new PointM(xmax, line.EndPoint.Y);
        }
      }
      else
      {
        // A non-horizontal ray is intersected with the border, and the nullable result is returned
        // as is.
        ptCross = line.Intersection(border);
      }
      return ptCross;
    }

    private static bool IsContained(PointM pt, double minx, double maxx, double miny, double maxy)
    {
      // All four edges are inclusive, so a point lying exactly on the range boundary counts as
      // contained.
      return (minx <= pt.X && pt.X <= maxx) && (miny <= pt.Y && pt.Y <= maxy);
    }

    #region Properties

    /// <summary>
    /// Not counted: one EndUpdate ends any number of BeginUpdate calls.
    /// </summary>
    public void BeginUpdate()
    {
      _isInUpdating = true;
    }

    public void EndUpdate()
    {
      // The flag is cleared before OnChanged is called, so EndUpdate always triggers a refresh,
      // even when nothing changed.
      _isInUpdating = false;
      OnChanged();
    }

    private void OnChanged()
    {
      // Refreshes the lower-left gate's linked points only when no update block is open.
      if (_isInUpdating)
        return;
      _lowerLeft.Points.UpdateLinkConstraint();
    }

    /// Lower left gate
    public PolygonalGate LowerLeft
    {
      get
      {
        return _lowerLeft;
      }
    }

    /// Lower right gate
    public PolygonalGate LowerRight
    {
      get
      {
        return _lowerRight;
      }
    }

    /// Upper left gate
    public PolygonalGate UpperLeft
    {
      get
      {
        return _upperLeft;
      }
    }

    /// Upper right gate
    public PolygonalGate UpperRight
    {
      get
      {
        return _upperRight;
      }
    }

    /// X coordinate of center
    public double X
    {
      get
      {
        return _center.X;
      }
      set
      {
        // Goes through Center so the change check and notification apply. The same holds for the Y
        // setter.
        Center = new PointM(value, Center.Y);
      }
    }

    /// Y coordinate of center
    public double Y
    {
      get
      {
        return _center.Y;
      }
      set
      {
        Center = new PointM(Center.X, value);
      }
    }

    public double MinX
    {
      get
      {
        return _minX;
      }
      set
      {
        // The comparison uses AreClose, so a change within its tolerance is ignored and raises no
        // refresh. MaxX, MinY and MaxY follow the same rule.
        if (!DoubleUtilities.AreClose(_minX, value))
        {
          _minX = value;
          OnChanged();
        }
      }
    }

    public double MaxX
    {
      get
      {
        return _maxX;
      }
      set
      {
        if (!DoubleUtilities.AreClose(_maxX, value))
        {
          _maxX = value;
          OnChanged();
        }
      }
    }

    public double MinY
    {
      get
      {
        return _minY;
      }
      set
      {
        if (!DoubleUtilities.AreClose(_minY, value))
        {
          _minY = value;
          OnChanged();
        }
      }
    }

    public double MaxY
    {
      get
      {
        return _maxY;
      }
      set
      {
        if (!DoubleUtilities.AreClose(_maxY, value))
        {
          _maxY = value;
          OnChanged();
        }
      }
    }

    public PointM LeftIntersection
    {
      get
      {
        return _leftIntersection;
      }
      set
      {
        // The point changes and notifies when either coordinate differs beyond AreClose tolerance.
        // RightIntersection, LowerIntersection and UpperIntersection use the same test.
        if (!DoubleUtilities.AreClose(_leftIntersection.X, value.X) || !DoubleUtilities.AreClose(_leftIntersection.Y, value.Y))
        {
          _leftIntersection = value;
          OnChanged();
        }
      }
    }

    public PointM RightIntersection
    {
      get
      {
        return _rightIntersection;
      }
      set
      {
        if (!DoubleUtilities.AreClose(_rightIntersection.X, value.X) || !DoubleUtilities.AreClose(_rightIntersection.Y, value.Y))
        {
          _rightIntersection = value;
          OnChanged();
        }
      }
    }

    public PointM LowerIntersection
    {
      get
      {
        return _lowerIntersection;
      }
      set
      {
        if (!DoubleUtilities.AreClose(_lowerIntersection.X, value.X) || !DoubleUtilities.AreClose(_lowerIntersection.Y, value.Y))
        {
          _lowerIntersection = value;
          OnChanged();
        }
      }
    }

    public PointM UpperIntersection
    {
      get
      {
        return _upperIntersection;
      }
      
      set
      {
        if (!DoubleUtilities.AreClose(_upperIntersection.X, value.X) || !DoubleUtilities.AreClose(_upperIntersection.Y, value.Y))
        {
          _upperIntersection = value;
          OnChanged();
        }
      }
    }

    public PointM Center
    {
      get
      {
        return _center;
      }
      set
      {
        // Unlike the intersection setters, this uses exact inequality, so any tiny difference
        // triggers OnChanged.
        if (value != _center)
        {
          _center = value;
          OnChanged();
        }
      }
    }

    /// <summary>
    /// The Set* methods write the field with no comparison and no OnChanged.
    /// SyncTimeGateCenterPosition uses them to rescale points without raising a refresh for each
    /// one.
    /// </summary>
    public void SetCenterPoint(PointM ptNewValue)
    {
      _center = ptNewValue;
    }

    public void SetUpperIntersection(PointM ptNewValue)
    {
      _upperIntersection = ptNewValue;
    }

    public void SetLowerIntersection(PointM ptNewValue)
    {
      _lowerIntersection = ptNewValue;
    }

    public void SetLeftIntersection(PointM ptNewValue)
    {
      _leftIntersection = ptNewValue;
    }

    public void SetRightIntersection(PointM ptNewValue)
    {
      _rightIntersection = ptNewValue;
    }

    #endregion

    public override void Accept(IGateConstraintVisitor visitor)
    {
      // Double dispatch: the visitor receives this constraint as its concrete type.
      visitor.Visit(this);
    }

    public override bool Equals(GateConstraint other)
    {
      // The "as" cast turns any other constraint type into null, which the typed Equals reports as
      // not equal.
      return Equals(other as HingedGateConstraint);
    }

    public bool Equals(HingedGateConstraint other)
    {
      if (other == null)
        return false;

      // The static object.Equals compares each slot, so two nulls in the same slot count as equal.
      return Equals(_lowerLeft, other._lowerLeft) && Equals(_lowerRight, other._lowerRight) && Equals(_upperLeft, other._upperLeft) && Equals(_upperRight, other._upperRight);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as HingedGateConstraint);
    }

    public override int GetHashCode()
    {
      // XOR of the four gate hashes.
      return _lowerLeft.GetHashCode() ^ _lowerRight.GetHashCode() ^ _upperLeft.GetHashCode() ^ _upperRight.GetHashCode();
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(_lowerLeft.Name);
      sb.Append(" / ");
      sb.Append(_lowerRight.Name);
      sb.Append(" / ");
      sb.Append(_upperLeft.Name);
      sb.Append(" / ");
      sb.Append(_upperRight.Name);
      // Appends the center's X and Y after the gate names, which DisplayName leaves out.
      sb.AppendFormat(" ({0}, {1})", X, Y);
      return sb.ToString();
    }

    public override string DisplayName
    {
      get
      {
        StringBuilder sb = new StringBuilder();
        sb.Append(_lowerLeft.Name);
        sb.Append(" / ");
        sb.Append(_lowerRight.Name);
        sb.Append(" / ");
        sb.Append(_upperLeft.Name);
        sb.Append(" / ");
        sb.Append(_upperRight.Name);
        return sb.ToString();
      }
    }

    public GateAxis AxisX
    {
      get
      {
        // Both axes are taken from the lower-left gate only, and the other three gates' axes are
        // never read here.
        return LowerLeft.Axes[0];
      }
    }

    public GateAxis AxisY
    {
      get
      {
        return LowerLeft.Axes[1];
      }
    }

    public void FitForRange()
    {
      // Refits the range and points to the axes the lower-left gate already has, without remapping
      // any coordinates.
      this.SettingRange(AxisX.Measurement, AxisX.Scale, AxisY.Measurement, AxisY.Scale);
    }

    /// <summary>
    /// Copies the range and the five points straight into the target's fields. No gates are copied,
    /// and the target raises no OnChanged.
    /// </summary>
    public void CopyContentPropertiesTo(HingedGateConstraint dstConstraint)
    {
      dstConstraint._minX = MinX;
      dstConstraint._maxX = MaxX;
      dstConstraint._minY = MinY;
      dstConstraint._maxY = MaxY;
      dstConstraint._center = this.Center;
      dstConstraint._leftIntersection = LeftIntersection;
      dstConstraint._rightIntersection = RightIntersection;
      dstConstraint._upperIntersection = UpperIntersection;
      dstConstraint._lowerIntersection = LowerIntersection;
    }

    /// <summary>
    /// The range comes from the axes' Minimum and Maximum. The mx/sx/my/sy arguments are used only
    /// for the world/logical conversions, and fields are written directly without notification.
    /// </summary>
    public void SettingRange(Measurement mx, Scale sx, Measurement my, Scale sy)
    {
      var ax = AxisX;
      var ay = AxisY;

      this._minX = ax.Minimum;
      this._maxX = ax.Maximum;
      this._minY = ay.Minimum;
      this._maxY = ay.Maximum;

      // Clamps the center into range. For example, with a 0..100 range on both axes and a center
      // of (120,50), isXMax is true, newcx = Max(0, Min(100,120)) = 100, and the center becomes
      // (100,50). The right intersection is then moved onto that center.
      if (!IsContained(_center, _minX, _maxX, _minY, _maxY))
      {
        bool isXMin = _center.X < _minX;
        bool isXMax = _center.X > _maxX;
        bool isYMin = _center.Y < _minY;
        bool isYMax = _center.Y > _maxY;

        // Contains center in range if not contained.
        var newcx = Math.Max(_minX, Math.Min(_maxX, _center.X));
        var newcy = Math.Max(_minY, Math.Min(_maxY, _center.Y));
        _center = new PointM(newcx, newcy);

        // Change boundary points to center.
        if (isXMin)
          _leftIntersection = _center;
        if (isXMax)
          _rightIntersection = _center;
        if (isYMin)
          _lowerIntersection = _center;
        if (isYMax)
          _upperIntersection = _center;
      }

      {
        // All five points are converted to logical coordinates after the center has been clamped.
        // Each ray therefore starts at the center as it now stands and passes through a boundary
        // point's value from before any of the projections below.
        PointM logiCenter = new PointM(Measurement.WorldToLogical(mx, sx, _center.X), Measurement.WorldToLogical(my, sy, _center.Y));
        PointM logiLeftIntersec = new PointM(Measurement.WorldToLogical(mx, sx, _leftIntersection.X), Measurement.WorldToLogical(my, sy, _leftIntersection.Y));
        PointM logiRightIntersec = new PointM(Measurement.WorldToLogical(mx, sx, _rightIntersection.X), Measurement.WorldToLogical(my, sy, _rightIntersection.Y));
        PointM logiLowerIntersec = new PointM(Measurement.WorldToLogical(mx, sx, _lowerIntersection.X), Measurement.WorldToLogical(my, sy, _lowerIntersection.Y));
        PointM logiUpperIntersec = new PointM(Measurement.WorldToLogical(mx, sx, _upperIntersection.X), Measurement.WorldToLogical(my, sy, _upperIntersection.Y));

        Ray leftLine = new Ray(logiCenter, logiLeftIntersec);
        Ray rightLine = new Ray(logiCenter, logiRightIntersec);
        Ray lowerLine = new Ray(logiCenter, logiLowerIntersec);
        Ray upperLine = new Ray(logiCenter, logiUpperIntersec);

        // The helper receives this constraint and computes where each ray meets the range edge on
        // its side.
        HingedGateHelper helper = new HingedGateHelper(this);

        // A boundary point still outside the range is replaced by its ray's edge crossing,
        // converted back to world coordinates. When the ray reports it is not valid, the point
        // collapses onto the center instead.
        if (!IsContained(_leftIntersection, _minX, _maxX, _minY, _maxY))
        {
          if (leftLine.IsValide)
          {
            var isect = helper.CalcLeftIntersection(leftLine);
            logiLeftIntersec = new PointM(Measurement.LogicalToWorld(mx, sx, isect.X), Measurement.LogicalToWorld(my, sy, isect.Y));
            _leftIntersection = logiLeftIntersec;
          }
          else
          {
            _leftIntersection = _center;
          }
        }

        if (!IsContained(_rightIntersection, _minX, _maxX, _minY, _maxY))
        {
          if (rightLine.IsValide)
          {
            var isect = helper.CalcRightIntersection(rightLine);
            logiRightIntersec = new PointM(Measurement.LogicalToWorld(mx, sx, isect.X), Measurement.LogicalToWorld(my, sy, isect.Y));
            _rightIntersection = logiRightIntersec;
          }
          else
          {
            _rightIntersection = _center;
          }
        }

        if (!IsContained(_lowerIntersection, _minX, _maxX, _minY, _maxY))
        {
          if (lowerLine.IsValide)
          {
            var isect = helper.CalcLowerIntersection(lowerLine);
            logiLowerIntersec = new PointM(Measurement.LogicalToWorld(mx, sx, isect.X), Measurement.LogicalToWorld(my, sy, isect.Y));
            _lowerIntersection = logiLowerIntersec;
          }
          else
          {
            _lowerIntersection = _center;
          }
        }

        if (!IsContained(_upperIntersection, _minX, _maxX, _minY, _maxY))
        {
          if (upperLine.IsValide)
          {
            var isect = helper.CalcUpperIntersection(upperLine);
            logiUpperIntersec = new PointM(Measurement.LogicalToWorld(mx, sx, isect.X), Measurement.LogicalToWorld(my, sy, isect.Y));
            _upperIntersection = logiUpperIntersec;
          }
          else
          {
            _upperIntersection = _center;
          }
        }
      }
    }

    /// <summary>
    /// For each non-null axis whose measurement type is Time, a fresh time step is computed. When
    /// it is present, the lower-left gate's stored step is not NaN, and the two differ beyond
    /// AreClose, every coordinate on that axis is scaled by storedStep / newStep. For example, a
    /// stored step of 0.5 and a new step of 0.25 turn a center X of 10 into 10 * 0.5 / 0.25 = 20.
    /// The stored steps are only read here.
    /// </summary>
    public void SyncTimeGateCenterPosition(Measurement measurementXAxis, Measurement measurementYAxis)
    {
      bool controlChanged = false;
      PointM ptControlCenter = Center;
      // The center is rescaled in this local copy, while the intersections are written straight
      // away through the Set* methods, which raise no OnChanged.
      PointM ptCenterPoint = new PointM(ptControlCenter.X, Center.Y);
      if (measurementXAxis != null)
      {
        if (measurementXAxis.MeasurementType == SignalMeasurement.Time)
        {
          double? timestepX = measurementXAxis.GetOrCalculateTimeStepForDataSet(false);
          if (!double.IsNaN(this._lowerLeft.axisXTimeStep) && timestepX.HasValue && !DoubleUtilities.AreClose(this._lowerLeft.axisXTimeStep, timestepX.Value))
          {
            double dblXCoord = this._lowerLeft.axisXTimeStep * ptCenterPoint.X;
            dblXCoord /= timestepX.Value;
            ptCenterPoint = new PointM(dblXCoord, ptCenterPoint.Y);

            dblXCoord = this._lowerLeft.axisXTimeStep * UpperIntersection.X;
            dblXCoord /= timestepX.Value;
            SetUpperIntersection(new PointM(dblXCoord, UpperIntersection.Y));

            dblXCoord = this._lowerLeft.axisXTimeStep * LowerIntersection.X;
            dblXCoord /= timestepX.Value;
            SetLowerIntersection(new PointM(dblXCoord, LowerIntersection.Y));

            dblXCoord = this._lowerLeft.axisXTimeStep * LeftIntersection.X;
            dblXCoord /= timestepX.Value;
            SetLeftIntersection(new PointM(dblXCoord, LeftIntersection.Y));

            dblXCoord = this._lowerLeft.axisXTimeStep * RightIntersection.X;
            dblXCoord /= timestepX.Value;
            SetRightIntersection((new PointM(dblXCoord, RightIntersection.Y)));

            controlChanged = true;
          }
        }
      }

      if (measurementYAxis != null)
      {
        if (measurementYAxis.MeasurementType == SignalMeasurement.Time)
        {
          double? timestepY = measurementYAxis.GetOrCalculateTimeStepForDataSet(false);
          if (!double.IsNaN(this._lowerLeft.axisYTimeStep) && timestepY.HasValue && !DoubleUtilities.AreClose(timestepY.Value, this._lowerLeft.axisYTimeStep))
          {
            // Starts from the local center, which may already hold the X rescaled above, so both
            // axis corrections combine.
            double dblYCoord = ptCenterPoint.Y * this._lowerLeft.axisYTimeStep;
            dblYCoord /= timestepY.Value;
            ptCenterPoint = new PointM((ptCenterPoint.X), dblYCoord);

            dblYCoord = this._lowerLeft.axisYTimeStep * LeftIntersection.Y;
            dblYCoord /= timestepY.Value;
            SetLeftIntersection(new PointM(LeftIntersection.X, dblYCoord));

            dblYCoord = this._lowerLeft.axisYTimeStep * RightIntersection.Y;
            dblYCoord /= timestepY.Value;
            SetRightIntersection((new PointM(RightIntersection.X, dblYCoord)));

            dblYCoord = this._lowerLeft.axisYTimeStep * LowerIntersection.Y;
            dblYCoord /= timestepY.Value;
            SetLowerIntersection(new PointM(LowerIntersection.X, dblYCoord));

            dblYCoord = this._lowerLeft.axisYTimeStep * UpperIntersection.Y;
            dblYCoord /= timestepY.Value;
            SetUpperIntersection(new PointM(UpperIntersection.X, dblYCoord));

            controlChanged = true;
          }
        }
      }

      // The center field is written only when at least one axis was rescaled, and it is written
      // last, after all the intersections.
      if (controlChanged)
      {
        SetCenterPoint(new PointM(ptCenterPoint.X, ptCenterPoint.Y));
      }
    }
  }
}
