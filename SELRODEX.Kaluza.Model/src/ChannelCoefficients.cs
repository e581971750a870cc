/*
 * Holds the three concrete kinds of scale coefficients (linear, logarithmic, logicle) on top of
 * the shared Min, Max and DisplayRange. Each kind dispatches to IScaleCoefficientsVisitor through
 * Accept. Two visitors use that dispatch: one builds a new copy of the same kind, and one copies
 * into an existing instance only when the source is of the same kind. Each kind defines its own
 * equality and hash over its own chosen fields.
 */
using SELRODEX.Kaluza.Core;
using System;
using System.Diagnostics;

namespace SELRODEX.Kaluza.Model
{
  [DebuggerDisplay("Linear Scale: DisplayRange={DisplayRange} Offset={Offset}")]
  public sealed class LinearScaleCoefficients : ScaleCoefficients, IEquatable<LinearScaleCoefficients>
  {
    #region Public Implementation

    public LinearScaleCoefficients()
      : base()
    {
      return;
    }

    /// <summary>
    /// Offset of linear scale must be maintained aynchronyously
    /// where necessary during editing operations.  Other measures
    /// are maintained within the base class.
    /// </summary>
    public double Offset
    {
      get { return _Offset; }
      set { _Offset = value; }
    }


    public override void Accept(IScaleCoefficientsVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as LinearScaleCoefficients);
    }

    public override bool Equals(ScaleCoefficients other)
    {
      return Equals(other as LinearScaleCoefficients);
    }

    public bool Equals(LinearScaleCoefficients other)
    {
      if (other == null)
      {
        return false;
      }

      // Linear equality uses only Min and Max, so two instances that differ only in DisplayRange
      // or Offset compare equal.
      return Min == other.Min && Max == other.Max;
    }

    public override int GetHashCode()
    {
      int result = 0;

      // Hashes the same two fields that Equals compares, so equal instances produce equal hashes.
      result = new HashCodeAccumulator(257, 31)
        .CombineHashCode(Min)
        .CombineHashCode(Max)
        .Result;
        return result;
    }

    /// <summary>
    /// Copies Min, Max, DisplayRange and Offset from the source.
    /// </summary>
    internal void Copy(LinearScaleCoefficients source)
    {
      Min = source.Min;
      DisplayRange = source.DisplayRange;
      Max = source.Max;
      // Offset is copied even though Equals and GetHashCode ignore it.
      _Offset = source.Offset;
    }
    #endregion Public Implementation

    #region Implementation

    private double _Offset = 0;

    #endregion Implementation
  }

  [DebuggerDisplay("Log Scale: Decades={Decades} DisplayRange={DisplayRange}")]
  public sealed class LogarithmicScaleCoefficients : ScaleCoefficients, IEquatable<LogarithmicScaleCoefficients>
  {

    #region Public Implementation

    /// <summary>
    /// Min is derived from Max and the default decade count. For example, with the base default Max
    /// of 1024 and four decades, Min = 1024 / 10^4 = 0.1024.
    /// </summary>
    public LogarithmicScaleCoefficients()
        : base()
    {
      Min = Max / Math.Pow(10, Decades);
    }

    /// <summary>
    /// The value goes through the Decades setter, so it is clamped before Min is recomputed.
    /// </summary>
    public LogarithmicScaleCoefficients( double decades)
      : base()
    {
      Decades = decades;
      Min = Max / Math.Pow(10, Decades);
    }

    /// <summary>
    /// Although Log in not different than Logicle in terms of the
    /// number of decades it has, we exploit a positive parameterization
    /// of Logicle scale by inteprreting it as a reduction in
    /// the height of it's linear behavior.  This 'Decades' parameter
    /// will exist ONLY for logarithmic scales and otherwise will be
    /// left to a default value.
    /// </summary>
    public double Decades
    {
      get { return _Decades; }
      set
      {
        // Above the maximum, Decades is pinned and Min is recomputed from the current Max. A value
        // at or below the limit is stored without touching Min, so Min keeps whatever it held
        // before.
        if (value > Core.Constants.MaximumLogDecades)
        {
          _Decades = Core.Constants.MaximumLogDecades;
          Min = Max / Math.Pow(10, _Decades);
        }
        else
        {
          _Decades = value;
        }
      }
    }

    public override void Accept(IScaleCoefficientsVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as LogarithmicScaleCoefficients);
    }

    public override bool Equals(ScaleCoefficients other)
    {
      return Equals(other as LogarithmicScaleCoefficients);
    }

    public bool Equals(LogarithmicScaleCoefficients other)
    {
      if (other == null)
      {
        return false;
      }

      // Logarithmic equality covers all four values, and GetHashCode below combines the same four.
      return Decades == other.Decades && Min == other.Min && Max == other.Max && DisplayRange == other.DisplayRange;
    }

    public override int GetHashCode()
    {
      return new HashCodeAccumulator(277, 31)
        .CombineHashCode(DisplayRange)
        .CombineHashCode(Decades)
        .CombineHashCode(Min)
        .CombineHashCode(Max)
        .Result;
    }

    /// <summary>
    /// Writes _Decades directly, which skips the clamp and the Min recalculation in the setter. Min
    /// is then copied explicitly from the source.
    /// </summary>
    internal void Copy(LogarithmicScaleCoefficients source)
    {
      _Decades = source._Decades;
      Min = source.Min;
      DisplayRange = source.DisplayRange;
      Max = source.Max;
    }
    #endregion Public Implementation


    #region Implementation

    private double _Decades = Core.Constants.DefaultLogDecade;

    #endregion Implementation
  }

  [DebuggerDisplay("Logicle Scale: Decades={Decades} DisplayRange={DisplayRange} Width={Width}")]
  public sealed class LogicleScaleCoefficients : ScaleCoefficients, IEquatable<LogicleScaleCoefficients>
  {
    #region Public Implementation

    public LogicleScaleCoefficients()
      : base()
    {
      return;
    }

    /// <summary>
    /// Unlike the logarithmic Decades, this setter does no clamping and does not touch Min.
    /// </summary>
    public double Decades
    {
      get { return _Decades; }
      set { _Decades = value; }
    }

    public double Width
    {
      get { return _Width; }
      set { _Width = value; }
    }

    public override void Accept(IScaleCoefficientsVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as LogicleScaleCoefficients);
    }

    public override bool Equals(ScaleCoefficients other)
    {
      return Equals(other as LogicleScaleCoefficients);
    }

    public bool Equals(LogicleScaleCoefficients other)
    {
      if (other == null)
      {
        return false;
      }

      // Width and Decades take part in equality and in the hash along with the base range values.
      return Min == other.Min && DisplayRange == other.DisplayRange && Max == other.Max && Width == other.Width && _Decades == other.Decades;
    }

    public override int GetHashCode()
    {
      return new HashCodeAccumulator(311, 31)
        .CombineHashCode(DisplayRange)
        .CombineHashCode(Min)
        .CombineHashCode(Max)
        .CombineHashCode(Width)
        .CombineHashCode(_Decades)
        .Result;
    }

    internal void Copy(LogicleScaleCoefficients source)
    {
      Min = source.Min;
      DisplayRange = source.DisplayRange;
      Max = source.Max;
      _Width = source.Width;
      _Decades = source.Decades;
    }
    #endregion Public Implementation

    #region Implementation

    private double _Decades = Core.Constants.DefaultLogicleDecade;
    private double _Width = Core.Constants.DefaultLogicleWidth;

    #endregion Implementation
  }


  /// <summary>
  /// Makes a new coefficients object of the same concrete kind as the source. The visit callbacks
  /// store their result on the shared static instance.
  /// </summary>
  internal sealed class ScaleCoefficientCopier : IScaleCoefficientsVisitor
  {
    private static ScaleCoefficientCopier Copier = new ScaleCoefficientCopier();
    private ScaleCoefficients CopiedCoefficients;

    /// <summary>
    /// Every call goes through the one static Copier, so the result field is reset to null before
    /// Accept and read straight after it. If Accept reaches none of the three Visit methods, the
    /// method returns null.
    /// </summary>
    public static ScaleCoefficients Copy(ScaleCoefficients source)
    {
      Copier.CopiedCoefficients = null;
      source.Accept(Copier);
      return Copier.CopiedCoefficients;
    }

    private ScaleCoefficientCopier()
    {
    }

    #region IScaleCoefficientsVisitor Members

    void IScaleCoefficientsVisitor.Visit(LinearScaleCoefficients scale)
    {
      // The fresh instance runs its own constructor defaults first; Copy then overwrites the
      // fields it copies.
      LinearScaleCoefficients newScale = new LinearScaleCoefficients();
      newScale.Copy(scale);
      Copier.CopiedCoefficients = newScale;
    }

    void IScaleCoefficientsVisitor.Visit(LogarithmicScaleCoefficients scale)
    {
      LogarithmicScaleCoefficients newScale = new LogarithmicScaleCoefficients();
      newScale.Copy(scale);
      Copier.CopiedCoefficients = newScale;
    }

    void IScaleCoefficientsVisitor.Visit(LogicleScaleCoefficients scale)
    {
      LogicleScaleCoefficients newScale = new LogicleScaleCoefficients();
      newScale.Copy(scale);
      Copier.CopiedCoefficients = newScale;
    }

    #endregion IScaleCoefficientsVisitor Members
  }

  /// <summary>
  /// Copies into an existing coefficients object, the one passed to Visit, from the source given at
  /// construction. Nothing changes when the two are of different concrete kinds, because the cast
  /// yields null.
  /// </summary>
  public class CopyScaleCoefficientsVisitor : IScaleCoefficientsVisitor
  {
    #region Public Interface

    public CopyScaleCoefficientsVisitor(ScaleCoefficients source)
    {
      Source = source;
    }

    public void Visit(LinearScaleCoefficients scale)
    {
      LinearScaleCoefficients source = Source as LinearScaleCoefficients;
      if (source != null)
      {
        scale.Copy(source);
      }
    }

    public void Visit(LogarithmicScaleCoefficients scale)
    {
      LogarithmicScaleCoefficients source = Source as LogarithmicScaleCoefficients;
      if (source != null)
      {
        scale.Copy(source);
      }
    }

    public void Visit(LogicleScaleCoefficients scale)
    {
      LogicleScaleCoefficients source = Source as LogicleScaleCoefficients;
      if (source != null)
      {
        scale.Copy(source);
      }
    }

    #endregion Public Interface

    #region Implementation

    private ScaleCoefficients Source;

    #endregion Implementation
  }
}
