/*
 * Represents one axis of a plot and forwards its settings to the engine as queued tasks, each with
 * the axis Index as the first argument. It follows the same logic as the gate axis, except that
 * radar behaviour depends on the owning plot's PlotType being RadarPlot. Only then are angle,
 * radius and deletion applied, and other plots accept only the default angle and radius.
 */
namespace SELRODEX.Kaluza.Compute
{
  #region Using Directives

  using System;
  using System.Collections.Generic;
  using System.Runtime.ExceptionServices;
  using System.Runtime.InteropServices;
  using System.Windows;

  #endregion Using Directives

  internal partial class ComputeEnginePlotAxis : ComputeEngineAxis
  {
    #region Private Fields

    /// <summary>
    /// The owning plot; it supplies the parameter count through its protocol and the plot type that
    /// the radar-only members check.
    /// </summary>
    private ComputeEnginePlot _Plot;
    Action<Object[]> _SetAxisParameterAction;
    Action<Object[]> _SetAxisAngleAction;
    Action<Object[]> _SetAxisRadiusAction;
    Action<Object[]> _SetAxisTransformationAction;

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

    public override void SetParameter(Int32 value)
    {
      this.CheckNotDisposed();
      // Accepts 0 to ParameterCount - 1; a negative value or ParameterCount itself throws
      // ArgumentOutOfRangeException.
      if (value >= 0 && value < _Plot.Protocol.Analysis.DataSet.ParameterCount)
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
        // The coefficient count must match the transform: 2 for Linear, 3 for Log, 5 for Logicle
        // and 2 for any other type. The match is exact, so 6 coefficients for Logicle are rejected
        // as well.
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
      if (_Plot.PlotType == ComputeEnginePlotType.RadarPlot)
      {
        // The angle goes to the engine in radians as a Single, so 45 degrees becomes about 0.7854.
        Object[] Arguments = { Index, (Single)((Single)value * (Double)(Single)Math.PI / 180.0) };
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
      if (_Plot.PlotType == ComputeEnginePlotType.RadarPlot)
      {
        Object[] Arguments = { Index, (Single)value };
        var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _SetAxisRadiusAction, Arguments);
      }
      else
      {
        // Non-radar plots accept DefaultAxisRadius as a no-op and throw for any other value.
        if (value != ComputeEngineConstants.DefaultAxisRadius)
        {
          throw new InvalidOperationException();
        }
      }
    }

    public override void Delete()
    {
      this.CheckNotDisposed();
      if (_Plot.PlotType != ComputeEnginePlotType.RadarPlot)
      {
        throw new InvalidOperationException();
      }
      // Deletion is queued on the plot's DeleteAxisCore with this axis index, and then this axis
      // object is disposed.
      Object[] Arguments = { Index };
      var task = ComputeEngineTask.ExecuteAsync(ComputeEngineConstants.NormalTaskPriority, _Plot.DeleteAxisCore, Arguments);
      this.Dispose();
    }

    public override Boolean CanDelete
    {
      [return: MarshalAs(UnmanagedType.U1)]
      get
      {
        this.CheckNotDisposed();
        return _Plot.PlotType == ComputeEnginePlotType.RadarPlot ? true : false;
      }
    }
    /// <summary>
    /// Has no effect beyond the disposal check.
    /// </summary>
    public override void SetUnitScale(Double value)
    {
      this.CheckNotDisposed();
    }
    #endregion Public Properties
  }
}
