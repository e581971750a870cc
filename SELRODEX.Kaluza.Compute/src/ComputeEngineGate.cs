/*
 * Wraps one gate of a compute-engine protocol as a managed object. Its public setters check their
 * arguments on the calling thread, then pass the real work to ComputeEngineTask as an Object[]
 * payload for one of the delegates cached in the fields. Most setters update a managed mirror
 * field (_BaseGate, _Color, _IsInput and others) right after queuing, and the getters answer from
 * those fields. The gate type fixed at construction decides which geometry overload, axis
 * operation and center, offset or scale change is allowed. Radar types accept the extra calls,
 * while other types throw InvalidOperationException unless the value equals the default.
 */
namespace SELRODEX.Kaluza.Compute
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.ExceptionServices;
  using System.Runtime.InteropServices;
  using System.Windows;
  using System.Windows.Media;
  using PointF = System.Drawing.PointF;

  #endregion Using Directives

  internal unsafe partial class ComputeEngineGate : ComputeEngineProtocolItem, IComputeEngineGate
  {
    #region Private Fields
    /// <summary>
    /// Pointer to the engine-side gate object; it starts as null in the constructor, and
    /// SetBaseGateCore does nothing while it is still null.
    /// </summary>
    private ComputeEngine.ICEGate* _Core;
    /// <summary>
    /// Set once in the constructor; every type-dependent switch in this class reads it.
    /// </summary>
    private readonly ComputeEngineGateType _GateType;
    private int _Color;
    private bool _IsColorPrecedenceEnabled;
    private bool _IsShowRareEventEnabled;
    private uint _ExtendEventSize;
    private bool _IsMarker;
    /// <summary>
    /// Stays -1 until SetMinTerms gets past its engine call, after which it holds the revision
    /// number that the caller supplied.
    /// </summary>
    private int _MinTermsRevision;
    /// <summary>
    /// True from construction for Boolean gates; for every type it is overwritten by SetMinTerms.
    /// </summary>
    private bool _IsInput;
    /// <summary>
    /// Holds ComputeEngineConstants.Ungated until SetBaseGate accepts another gate id.
    /// </summary>
    private int _BaseGate;
    /// <summary>
    /// Delegates are created once in the constructor and reused by every queued call. Each is bound
    /// to the matching ...Core method, which receives the Object[] built by the public member.
    /// </summary>
    Action<Object[]> _SetBaseGateAction;
    Action<Object[]> _CreateAxisAction;
    Action<Object[]> _SetCenterAction;
    Action<Object[]> _SetOffsetAction;
    Action<Object[]> _SetScaleAction;
    Action<Object[]> _SetColorAction;
    Action<Object[]> _SetClampAction;
    Action<Object[]> _SetColorPrecedenceEnabledAction;
    Action<Object[]> _SetLinearGeometryAction;
    Action<Object[]> _SetRectangularGeometryAction;
    Action<Object[]> _SetEllipticalGeometryAction;
    Action<Object[]> _SetPolygonalGeometryAction;
    Action<Object[]> _SetMinTermsAction;
    Action<Object[]> _SetShowRareEventAction;
    Action<Object[]> _SetExtendEventSizeAction;
    #endregion Private Fields

    #region Constructors
    /// <summary>
    /// Adds the axes that the gate type needs, then queues creation of the engine-side gate. If
    /// anything throws before success is set, the finally block disposes the base part.
    /// </summary>
    internal ComputeEngineGate(ComputeEngineProtocol protocol, Int32 id, ComputeEngineGateType gateType, Boolean isMarker) : base(protocol, id)
    {      
      _Core = (ComputeEngine.ICEGate*)0;
      _GateType = gateType;
      _Color = ComputeEngineConstants.DefaultGateColor;
      _IsMarker = isMarker;
      _MinTermsRevision = -1;
      _BaseGate = ComputeEngineConstants.Ungated;
      _SetBaseGateAction = new Action<Object[]>(this.SetBaseGateCore);
      _CreateAxisAction = new Action<Object[]>(this.CreateAxisCore);
      _SetCenterAction = new Action<Object[]>(this.SetCenterCore);
      _SetOffsetAction = new Action<Object[]>(this.SetOffsetCore);
      _SetScaleAction = new Action<Object[]>(this.SetScaleCore);
      _SetColorAction = new Action<Object[]>(this.SetColorCore);
      _SetClampAction = new Action<Object[]>(this.SetClampCore);
      _SetColorPrecedenceEnabledAction = new Action<Object[]>(this.SetColorPrecedenceEnabledCore);
      _SetLinearGeometryAction = new Action<Object[]>(this.SetLinearGeometryCore);
      _SetRectangularGeometryAction = new Action<Object[]>(this.SetRectangularGeometryCore);
      _SetEllipticalGeometryAction = new Action<Object[]>(this.SetEllipticalGeometryCore);
      _SetPolygonalGeometryAction = new Action<Object[]>(this.SetPolygonalGeometryCore);
      _SetMinTermsAction = new Action<Object[]>(this.SetMinTermsCore);
      _SetShowRareEventAction = new Action<Object[]>(this.SetShowRareEventCore);
      _SetExtendEventSizeAction = new Action<Object[]>(this.SetExtendEventSizeCore);
      var success = false;
      try
      {
        // Axis count per type: two for rectangle, ellipse and polygon, one for linear and Boolean,
        // and none for radar types, which gain axes later through CreateAxis.
        switch (gateType)
        {
          case ComputeEngineGateType.RectangleGate:
          case ComputeEngineGateType.EllipticalGate:
          case ComputeEngineGateType.PolygonGate:
            {
              _Axes.Add(0, new ComputeEngineGateAxis(this));
              _Axes.Add(1, new ComputeEngineGateAxis(this));
            }
            break;
          case ComputeEngineGateType.RadarRectangleGate:
          case ComputeEngineGateType.RadarEllipticalGate:
          case ComputeEngineGateType.RadarPolygonGate:
            break;
          case ComputeEngineGateType.LinearGate:
            {
              _Axes.Add(0, new ComputeEngineGateAxis(this));
            }
            break;
          case ComputeEngineGateType.BooleanGate:
            {
              // Boolean gates start out marked as input gates.
              _IsInput = true;
              _Axes.Add(0, new ComputeEngineGateAxis(this));
            }
            break;
          default:
            {
              // Any other gate type aborts construction, which also runs the cleanup in finally.
              throw new NotSupportedException();
            }
        }
        object[] Arguments = { };
        // Creation goes through Execute rather than the ExecuteAsync used by the setters, and it
        // takes an empty argument array.
        var task = ComputeEngineTask.Execute(ComputeEngineConstants.NormalTaskPriority, this.CreateGateCore, Arguments);
        // Reached only when neither the switch nor the creation call threw.
        success = true;
      }
      finally
      {
        if (!success)
        {
          base.Dispose(true);
        }
      }
    }
    #endregion Constructors

    #region Destructors
    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
    {
      // On explicit disposal, the engine delete is queued at delete priority only if the gate is
      // not yet disposed and _Protocol.Gates.Remove(this.Id) returns false. The base disposal in
      // finally runs in either case.
      if (disposing)
      {
        try
        {
          if (!this.IsDisposed && !_Protocol.Gates.Remove(this.Id))
          {
            Object[] Arguments = new Object[0];
            var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.DeleteTaskPriority, this.DeleteGateCore, Arguments);
            // Listeners are notified right after the delete task is queued.
            this.OnChanged(EventArgs.Empty);
          }
          return;
        }
        finally
        {
          base.Dispose(true);
        }
      }
      // On the finalizer path, only the base class is released; the protocol is not touched and no
      // engine work is queued.
      base.Dispose(false);
    }
    #endregion Destructors

    #region Public Properties
    /// <summary>
    /// Returns the base gate id last accepted by SetBaseGate.
    /// </summary>
    public Int32 InputGate
    {
      get
      {
        this.CheckNotDisposed();
        return _BaseGate;
      }
    }
    /// <summary>
    /// Passing the current value does nothing. A missing id is rejected before the type check.
    /// Example: if gate 5 exists, a rectangle gate accepts SetBaseGate(5) and a Boolean gate throws
    /// InvalidOperationException; if gate 5 is not in the protocol, either type throws
    /// ArgumentException.
    /// </summary>
    public override void SetBaseGate(Int32 value)
    {
      this.CheckNotDisposed();
      if (value != _BaseGate)
      {
        if (value != ComputeEngineConstants.Ungated)
        {
          if (!_Protocol.Gates.Contains(value))
          {
            throw new ArgumentException("The base gate must be a valid gate id!", "value");
          }
          if (_GateType == ComputeEngineGateType.BooleanGate)
          {
            throw new InvalidOperationException();
          }
        }
        Object[] Arguments = { value };
        var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetBaseGateAction, Arguments);
        // The mirror field is assigned after the task is queued, so InputGate reports the new id
        // as soon as this call returns.
        _BaseGate = value;
      }
    }
    /// <summary>
    /// Only radar gates accept new axes. The index may be any value from 0 to the current axis
    /// count inclusive: with three axes, 0 to 3 pass and 4 throws ArgumentOutOfRangeException. Once
    /// the count reaches MaxAxisCount, even a valid index throws the axes-limit
    /// ComputeEngineException.
    /// </summary>
    public override IComputeEngineAxis CreateAxis(Int32 index)
    {
      this.CheckNotDisposed();
      switch (_GateType)
      {
        case ComputeEngineGateType.RadarRectangleGate:
        case ComputeEngineGateType.RadarEllipticalGate:
        case ComputeEngineGateType.RadarPolygonGate:
          {
            if (index >= 0 && index <= this.Axes.Count)
            {
              if (this.Axes.Count >= ComputeEngineConstants.MaxAxisCount)
              {
                Exception exception = new ComputeEngineException(DeviceError.RadarPlotAxesLimitReached);
                throw exception;
              }
              Object[] Arguments = { index };
              // The engine call runs before the managed axis is built and added, so an exception
              // here leaves _Axes unchanged.
              var task = ComputeEngineTask.Execute(ComputeEngineConstants.NormalTaskPriority, _CreateAxisAction, Arguments);
              ComputeEngineGateAxis axis = new ComputeEngineGateAxis(this);
              _Axes.Add(index, axis);
              return axis;
            }
            throw new ArgumentOutOfRangeException("index");
          }
        default:
          {
            throw new InvalidOperationException();
          }
      }
    }
    /// <summary>
    /// Radar gates send the center to the engine as two Single values. For other types,
    /// DefaultAxisCenter is accepted as a no-op and any other value throws.
    /// </summary>
    public override void SetCenter(Point value)
    {
      this.CheckNotDisposed();
      switch (_GateType)
      {
        case ComputeEngineGateType.RadarRectangleGate:
        case ComputeEngineGateType.RadarEllipticalGate:
        case ComputeEngineGateType.RadarPolygonGate:
          {
            Object[] Arguments = { (Single)value.X, (Single)value.Y };
            var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetCenterAction, Arguments);
          }
          break;
        default:
          {
            if (value != ComputeEngineConstants.DefaultAxisCenter)
            {
              throw new InvalidOperationException();
            }
          }
          break;
      }
    }
    /// <summary>
    /// Follows the same split as SetCenter, with DefaultAxisOffset as the only value a non-radar
    /// gate accepts.
    /// </summary>
    public override void SetOffset(Vector value)
    {
      this.CheckNotDisposed();
      switch (_GateType)
      {
        case ComputeEngineGateType.RadarRectangleGate:
        case ComputeEngineGateType.RadarEllipticalGate:
        case ComputeEngineGateType.RadarPolygonGate:
          {
            Object[] Arguments = { (Single)value.X, (Single)value.Y };
            var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetOffsetAction, Arguments);
          }
          break;
        default:
          {
            if (value != ComputeEngineConstants.DefaultAxisOffset)
            {
              throw new InvalidOperationException();
            }
          }
          break;
      }
    }
    /// <summary>
    /// Applies to every gate type; the bounds are queued in the order xmin, xmax, ymin, ymax, with
    /// no check on their order or on the gate type.
    /// </summary>
    public virtual void SetClamp(Single fClampXmin, Single fClampXmax, Single fClampYmin, Single fClampYmax)
    {
      this.CheckNotDisposed();

      Object[] Arguments = { fClampXmin, fClampXmax, fClampYmin, fClampYmax };
      var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetClampAction, Arguments);
    }
    /// <summary>
    /// Follows the same split as SetCenter: radar gates get the scale narrowed to Single, and other
    /// types must pass DefaultAxisScale.
    /// </summary>
    public override void SetScale(Double value)
    {
      this.CheckNotDisposed();
      switch (_GateType)
      {
        case ComputeEngineGateType.RadarRectangleGate:
        case ComputeEngineGateType.RadarEllipticalGate:
        case ComputeEngineGateType.RadarPolygonGate:
          {
            Object[] Arguments = { (Single)value };
            var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetScaleAction, Arguments);
          }
          break;
        default:
          {
            if (value != ComputeEngineConstants.DefaultAxisScale)
            {
              throw new InvalidOperationException();
            }
          }
          break;
      }
    }
    #endregion Public Properties

    #region Public Methods
    public virtual ComputeEngineGateType GateType
    {
      get
      {
        return _GateType;
      }
    }
    public virtual Int32 Color
    {
      get
      {
        this.CheckNotDisposed();
        return _Color;
      }
      // The change is queued and recorded without comparing it to the current color, so setting
      // the same color queues another task.
      set
      {
        this.CheckNotDisposed();
        Object[] Arguments = { value };
        var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetColorAction, Arguments);
        _Color = value;
      }
    }
    public virtual Boolean IsColorPrecedenceEnabled
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        this.CheckNotDisposed();
        return _IsColorPrecedenceEnabled;
      }
      [param: MarshalAs(UnmanagedType.U1)]
      set
      {
        this.CheckNotDisposed();
        // Enabling counts the protocol's gates that already have precedence on; this gate is not
        // among them, because its own flag is still off. With 31 such gates, this one becomes the
        // 32nd; with 32, the setter throws the overflow exception and leaves the flag off.
        // Disabling, or enabling a gate that is already on, skips the count.
        if (value && !_IsColorPrecedenceEnabled)
        {
          var Count = 0;
          foreach (var Gate in _Protocol.Gates)
          {
            if (Gate.IsColorPrecedenceEnabled)
            {
              Count += 1;
            }
          }
          if (Count < 32)
          {
            Object[] Arguments = { value };
            var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetColorPrecedenceEnabledAction, Arguments);
            _IsColorPrecedenceEnabled = value;
          }
          else
          {
            Exception exception = new ComputeEngineException(DeviceError.ColorPrecedenceOverflow);
            throw exception;
          }
        }
        else
        {
          Object[] Arguments = { value };
          var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetColorPrecedenceEnabledAction, Arguments);
          _IsColorPrecedenceEnabled = value;
        }
      }
    }
    /// <summary>
    /// The 128-point limit is checked before the gate type, so 129 points on a rectangle gate raise
    /// ArgumentException rather than InvalidOperationException. Polygon and radar polygon gates get
    /// the points copied, in enumeration order, into a PointF array narrowed to Single.
    /// </summary>
    public virtual void SetGeometry(ICollection<Point> points)
    {
      this.CheckNotDisposed();
      if (points == null)
      {
        throw new ArgumentNullException("points");
      }
      else
      {
        if (points.Count > 128)
        {
          throw new ArgumentException("Exceeded the maximum number of points in a polygon gate!", "points");
        }
        switch (_GateType)
        {
          case ComputeEngineGateType.RadarPolygonGate:
          case ComputeEngineGateType.PolygonGate:
            {
              PointF[] PointList = new PointF[points.Count];
              var j = 0;
              foreach (var point in points)
              {
                PointList[j++] = new PointF((Single)point.X, (Single)point.Y);
              }
              Object[] Arguments = { PointList };
              var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetPolygonalGeometryAction, Arguments);
            }
            break;
          default:
            {
              throw new InvalidOperationException();
            }
        }
      }
    }
    /// <summary>
    /// For elliptical types: the center, the two extents and an angle in degrees, which is
    /// converted to radians in Single precision, so 90 becomes about 1.5708.
    /// </summary>
    public virtual void SetGeometry(Point center, Double horizontal, Double vertical, Double angle)
    {
      this.CheckNotDisposed();
      switch (_GateType)
      {
        case ComputeEngineGateType.RadarEllipticalGate:
        case ComputeEngineGateType.EllipticalGate:
          {
            Object[] Arguments = { (Single)center.X, (Single)center.Y, (Single)horizontal, (Single)vertical, (Single)((Single)angle * (Double)(Single)Math.PI / 180.0) };
            var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetEllipticalGeometryAction, Arguments);
          }
          break;
        default:
          {
            throw new InvalidOperationException();
          }
      }
    }
    /// <summary>
    /// Used by plain and radar rectangle gates; the bounds are narrowed to Single and queued in the
    /// order minX, maxX, minY, maxY.
    /// </summary>
    public virtual void SetGeometry(Double minX, Double maxX, Double minY, Double maxY)
    {
      this.CheckNotDisposed();
      switch (_GateType)
      {
        case ComputeEngineGateType.RadarRectangleGate:
        case ComputeEngineGateType.RectangleGate:
          {
            Object[] Arguments = { (Single)minX, (Single)maxX, (Single)minY, (Single)maxY };
            var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetRectangularGeometryAction, Arguments);
          }
          break;
        default:
          {
            throw new InvalidOperationException();
          }
      }
    }
    /// <summary>
    /// Only linear gates accept this one-dimensional range.
    /// </summary>
    public virtual void SetGeometry(Double minX, Double maxX)
    {
      this.CheckNotDisposed();
      switch (_GateType)
      {
        case ComputeEngineGateType.LinearGate:
          {
            Object[] Arguments = { (Single)minX, (Single)maxX };
            var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetLinearGeometryAction, Arguments);
          }
          break;
        default:
          {
            throw new InvalidOperationException();
          }
      }
    }
    /// <summary>
    /// Nulls are rejected one array at a time, in the order gateIds, masks, patterns. Each entry of
    /// gateIds must be Ungated or an id present in the protocol. The task goes through Execute, and
    /// _IsInput and the revision are stored only after that call returns, so an exception there
    /// leaves both unchanged.
    /// </summary>
    public virtual void SetMinTerms(Int32[] gateIds, Int32[] masks, Int32[] patterns, [MarshalAs(UnmanagedType.U1)] Boolean isInput, Int32 revision)
    {
      this.CheckNotDisposed();

      if (gateIds == null)
      {
        throw new ArgumentNullException("gateIds");
      }
      else
      {
        if (masks == null)
        {
          throw new ArgumentNullException("masks");
        }
        else
        {
          if (patterns == null)
          {
            throw new ArgumentNullException("patterns");
          }
          else
          {
            for (var index = 0; index < gateIds.Length; index++)
            {
              var gateId = gateIds[index];
              if (gateId != ComputeEngineConstants.Ungated && !_Protocol.Gates.Contains(gateId))
              {
                throw new ArgumentException("The referenced gates must all be valid gate ids!", "gateIds");
              }
            }
            Object[] Arguments = { gateIds, masks, patterns, isInput };
            var task = ComputeEngineTask.Execute(ComputeEngineConstants.NormalTaskPriority, _SetMinTermsAction, Arguments);
            _IsInput = isInput;
            _MinTermsRevision = revision;
          }
        }
      }
    }
    /// <summary>
    /// A task is queued only when the value differs from the stored flag; repeated equal values are
    /// ignored.
    /// </summary>
    public virtual void SetShowRareEvent([MarshalAs(UnmanagedType.U1)] Boolean bShow)
    {
      if (bShow != _IsShowRareEventEnabled)
      {
        Object[] Arguments = { bShow };
        var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetShowRareEventAction, Arguments);
        _IsShowRareEventEnabled = bShow;
      }
    }
    /// <summary>
    /// A size equal to the stored one is ignored, and that includes 0 before any earlier call,
    /// because the field starts at zero.
    /// </summary>
    public virtual void SetExtendSize(UInt32 sExtendSize)
    {
      if (_ExtendEventSize != sExtendSize)
      {
        Object[] Arguments = { sExtendSize };
        var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetExtendEventSizeAction, Arguments);
        _ExtendEventSize = sExtendSize;
      }
    }
    public virtual Int32 MinTermsRevision
    {
      get
      {
        this.CheckNotDisposed();
        return _MinTermsRevision;
      }
    }
    public virtual Boolean IsInput
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        this.CheckNotDisposed();
        return _IsInput;
      }
    }
    public virtual Boolean IsMarker
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        this.CheckNotDisposed();
        return _IsMarker;
      }
    }
    #endregion Public Methods

    #region Internal Methods

    /// <summary>
    /// A changed notification also marks the owning protocol as needing an update; an unchanged one
    /// goes only to the base class.
    /// </summary>
    internal override void UpdateRequired([MarshalAs(UnmanagedType.U1)] bool isChanged)
    {
      base.UpdateRequired(isChanged);
      if (isChanged)
      {
        _Protocol.UpdateRequired(true);
      }
    }

    /// <summary>
    /// True for the three radar gate types; the gate axes use it to decide whether angle, radius
    /// and deletion are allowed.
    /// </summary>
    internal Boolean IsRadarGate
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        switch (_GateType)
        {
          case ComputeEngineGateType.RadarRectangleGate:
          case ComputeEngineGateType.RadarEllipticalGate:
          case ComputeEngineGateType.RadarPolygonGate:
            {
              return true;
            }
        }
        return false;
      }
    }
    #endregion Internal Methods

    /// <summary>
    /// Runs with the array built in SetBaseGate, whose only element is the boxed gate id. It marks
    /// an update as required only when the engine-side gate exists and the protocol reports the id
    /// as valid.
    /// </summary>
    internal unsafe void SetBaseGateCore(Object[] arguments)
    {
      if (_Core != (ComputeEngine.ICEGate*)0)
      {
        Int32 id = (Int32)arguments[0];
        if (_Protocol.IsValidGateId(id))
        {
          this.SetUpdateRequired();
        }
      }
    }
  }
}
