using System;

namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Base for the per-scale coefficient sets. Each subclass supplies its own equality, and copying
  /// goes through the visitor in Accept.
  /// </summary>
  public abstract class ScaleCoefficients : IEquatable<ScaleCoefficients>
  {
    #region Public Interface

    /// <summary>
    /// Display range is logical.  For example, for log data of 4 decades,
    /// logical values for channel cooeficients will range from 0 to 4.
    /// </summary>
    public double DisplayRange
    {
      get { return _DisplayRange; }
      set { _DisplayRange = value; }
    }

    /// <summary>
    /// Minimum value associated with the range of display data.
    /// </summary>
    public double Min
    {
      get { return _Min; }
      set { _Min = value; }
    }

    /// <summary>
    /// Maximum value associated with the range of display data.
    /// </summary>
    public double Max
    {
      get { return _Max; }
      set { _Max = value; }
    }

    #endregion Public Interface

    #region Service Routines

    public abstract void Accept(IScaleCoefficientsVisitor visitor);

    public abstract bool Equals(ScaleCoefficients other);

    #endregion  Service Routines

    #region Implementation

    /// <summary>
    /// Defaults give a range of 0 to 1024 shown over a display range of 1024.
    /// </summary>
    private double _Min = 0;
    private double _Max = 1024.0;
    private double _DisplayRange = 1024.0;

    protected ScaleCoefficients()
    {
    }
    #endregion Implementation
  }
}
