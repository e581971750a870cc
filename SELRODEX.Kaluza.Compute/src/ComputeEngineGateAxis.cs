/*
 * Represents one axis of a gate and forwards its settings (parameter, transformation, angle,
 * radius, deletion) to the engine through queued tasks. Each task carries the axis Index as its
 * first argument, so the engine knows which axis of the owning gate to change. Angle, radius and
 * deletion are applied only when the owning gate is a radar gate; for other gates, angle and
 * radius accept just their defaults.
 */
namespace SELRODEX.Kaluza.Compute
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.ExceptionServices;
  using System.Runtime.InteropServices;
  using System.Windows;

  internal partial class ComputeEngineGateAxis : ComputeEngineAxis
  {
    #region Private Fields
    /// <summary>
    /// The owning gate; its IsRadarGate value decides which operations are permitted.
    /// </summary>
    private ComputeEngineGate _Gate;
    private Action<Object[]> _SetAxisParameterAction;
    private Action<Object[]> _SetAxisAngleAction;
    private Action<Object[]> _SetAxisRadiusAction;
    private Action<Object[]> _SetAxisTransformationAction;
    #endregion Private Fields

    #region Destructors
    /// <summary>
    /// Both paths only hand off to the base class.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
    {
      if (disposing)
      {
        base.Dispose(true);
        return;
      }
      base.Dispose(false);
    }
    #endregion Destructors

    #region Public Properties
    public ComputeEngineGate Gate
    {
      get
      {
        this.CheckNotDisposed();
        return _Gate;
      }
    }
    public override void SetParameter(Int32 value)
    {
      this.CheckNotDisposed();
      // Valid parameters run from 0 to ParameterCount - 1 of the analysis data set: with 8
      // parameters, 7 is accepted and 8 throws.
      if (value >= 0 && value < _Gate.Protocol.Analysis.DataSet.ParameterCount)
      {
        Object[] Arguments = { Index, value };
        var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetAxisParameterAction, Arguments);
      }
      else
      {
        throw new ArgumentOutOfRangeException("value");
      }
    }
    public override void SetTransformation(ComputeEngineTransformationType type, IList<Double> coefficients)
    {
      this.CheckNotDisposed();
      if (coefficients == null)
      {
        throw new ArgumentNullException("coefficients");
      }
      else
      {
        // Required coefficient counts are 2 for Linear, 3 for Log and 5 for Logicle, and any other
        // type falls back to 2. For example, Log with two coefficients throws ArgumentException.
        Int32 N = 2;
        switch (type)
        {
          case ComputeEngineTransformationType.Linear:
            {
              N = 2;
            }
            break;
          case ComputeEngineTransformationType.Log:
            {
              N = 3;
            }
            break;
          case ComputeEngineTransformationType.Logicle:
            {
              N = 5;
            }
            break;
        }
        if (coefficients.Count != N)
        {
          throw new ArgumentException("The number of coefficients must match the transform!", "coefficients");
        }
        else
        {
          Object[] Arguments = { Index, type, ComputeEngineUtilities.ToFloat(coefficients) };
          var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetAxisTransformationAction, Arguments);
        }
      }
    }
    public override void SetAngle(Double value)
    {
      this.CheckNotDisposed();
      if (_Gate.IsRadarGate)
      {
        // Degrees are converted to radians in Single precision before queuing, so 180 becomes
        // about 3.1416.
        Object[] Arguments = { (Object)Index, (Single)((Single)value * (Double)(Single)Math.PI / 180.0) };
        var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetAxisAngleAction, Arguments);
      }
      else
      {
        if (value != ComputeEngineConstants.DefaultAxisAngle)
        {
          throw new InvalidOperationException();
        }
      }
    }
    public override void SetRadius(Double value)
    {
      this.CheckNotDisposed();
      if (_Gate.IsRadarGate)
      {
        Object[] Arguments = { (Object)Index, (Single)value };
        var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetAxisRadiusAction, Arguments);
      }
      else
      {
        // Non-radar gates accept only DefaultAxisRadius, as a no-op.
        if (value != ComputeEngineConstants.DefaultAxisRadius)
        {
          throw new InvalidOperationException();
        }
      }
    }
    /// <summary>
    /// Queues the owning gate's DeleteAxisCore with this index, then disposes this axis object.
    /// </summary>
    public override void Delete()
    {
      this.CheckNotDisposed();
      if (!_Gate.IsRadarGate)
      {
        throw new InvalidOperationException();
      }
      Object[] Arguments = { (Object)Index };
      var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _Gate.DeleteAxisCore, Arguments);
      this.Dispose();
    }
    public override Boolean CanDelete
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        this.CheckNotDisposed();
        this.CheckNotDisposed();
        return _Gate.IsRadarGate;
      }
    }
    /// <summary>
    /// Only checks disposal; the value is not used.
    /// </summary>
    public override void SetUnitScale(Double value)
    {
      this.CheckNotDisposed();
    }
    #endregion Public Properties
  }
}
