/*
 * Declares the abstract contract for an interpreter engine and one concrete engine. The contract
 * has three groups of members: factories that build a typed InterpreterResource for one statistic
 * from a gate and data set reference (most also take a measurement and scale), a
 * keyword-description lookup and step-execution hook, and ToString overloads that render each
 * result type as text. DummyEngine implements the contract by throwing NotSupportedException from
 * every statistic factory. Its remaining members return fixed or invariant-culture text, so
 * formatting gives the same output on any machine locale.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities;


namespace SELRODEX.Kaluza.Model
{
  /// <summary>
  /// Subclasses must override every member. Statistic factories come in two signatures: value
  /// statistics take a Measurement and Scale in addition to gate and data, while count, percent and
  /// absolute-count statistics take only the gate and data.
  /// </summary>
  public abstract class InterpreterEngine
  {
    public abstract InterpreterResource<double> CreateArithmeticMeanStat(
      InterpreterContext context, 
      Gate gate, 
      Measurement measurement, 
      SELRODEX.Kaluza.Core.Scale scale, 
      DataSetRef data);

    public abstract InterpreterResource<int> CreateCountStat(
      InterpreterContext context, 
      Gate gate, 
      DataSetRef data);

    public abstract InterpreterResource<double> CreateCvStat(
      InterpreterContext context, 
      Gate gate, 
      Measurement measurement, 
      SELRODEX.Kaluza.Core.Scale scale, 
      DataSetRef data);

    public abstract InterpreterResource<double> CreateGeometricMeanStat(
      InterpreterContext context, 
      Gate gate, 
      Measurement measurement, 
      SELRODEX.Kaluza.Core.Scale scale, 
      DataSetRef data);

    public abstract InterpreterResource<double> CreateHpcvStat(
      InterpreterContext context, 
      Gate gate, 
      Measurement measurement, 
      SELRODEX.Kaluza.Core.Scale scale, 
      DataSetRef data);

    public abstract InterpreterResource<double> CreateMaxStat(
      InterpreterContext context, 
      Gate gate, 
      Measurement measurement, 
      SELRODEX.Kaluza.Core.Scale scale, 
      DataSetRef data);

    public abstract InterpreterResource<double> CreateMedianStat(
      InterpreterContext context, 
      Gate gate, 
      Measurement measurement, 
      SELRODEX.Kaluza.Core.Scale scale, 
      DataSetRef data);

    public abstract InterpreterResource<double> CreateMedianBinStat(
      InterpreterContext context, 
      Gate gate, 
      Measurement measurement, 
      SELRODEX.Kaluza.Core.Scale scale, 
      DataSetRef data);

    public abstract InterpreterResource<double> CreateMinStat(
      InterpreterContext context, 
      Gate gate, 
      Measurement measurement, 
      SELRODEX.Kaluza.Core.Scale scale, 
      DataSetRef data);

    public abstract InterpreterResource<double> CreateModeStat(
      InterpreterContext context, 
      Gate gate, 
      Measurement measurement, 
      SELRODEX.Kaluza.Core.Scale scale, 
      DataSetRef data);

    /// <summary>
    /// The gated and total percent factories share one signature and one Percent result type, so
    /// only the method chosen tells them apart.
    /// </summary>
    public abstract InterpreterResource<Percent> CreatePctGatedStat(
      InterpreterContext context, 
      Gate gate, 
      DataSetRef data);

    public abstract InterpreterResource<Percent> CreatePctTotalStat(
      InterpreterContext context, 
      Gate gate, 
      DataSetRef data);

    public abstract InterpreterResource<double> CreateStdevStat(
      InterpreterContext context,
      Gate gate,
      Measurement measurement,
      SELRODEX.Kaluza.Core.Scale scale,
      DataSetRef data);

    public abstract InterpreterResource<AbsValue> CreateAbsCntStat(
      InterpreterContext context,
      Gate gate,
      DataSetRef data);

    public abstract string GetKeywordDescription(string keyword);

    /// <summary>
    /// Hook that receives the phase, the step name, its arguments and its result after a step runs;
    /// the result is typed as object, so value types arrive boxed.
    /// </summary>
    public abstract void StepExecuted(string phase, string name, object[] args, object result);

    /// <summary>
    /// The ToString overloads are picked at compile time by the argument's static type, so an int
    /// value goes to ToString(int) and not to ToString(double), even though an int would convert to
    /// double.
    /// </summary>
    public abstract string ToString(double value);

    public abstract string ToString(int value);

    public abstract string ToString(InterpreterError value);

    public abstract string ToString(Percent value);

    public abstract string ToString(string value);
  }

  /// <summary>
  /// Every statistic factory throws, so any code path that asks this engine for a statistic fails
  /// at creation time rather than when the value is read.
  /// </summary>
  public class DummyEngine : InterpreterEngine
  {
    #region InterpreterEngine Members

    public override InterpreterResource<double> CreateArithmeticMeanStat(InterpreterContext context, Gate gate, Measurement measurement, SELRODEX.Kaluza.Core.Scale scale, DataSetRef data)
    {
      // Throws regardless of the arguments, including null ones; the same holds for each factory
      // below.
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<int> CreateCountStat(InterpreterContext context, Gate gate, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<double> CreateCvStat(InterpreterContext context, Gate gate, Measurement measurement, SELRODEX.Kaluza.Core.Scale scale, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<double> CreateGeometricMeanStat(InterpreterContext context, Gate gate, Measurement measurement, SELRODEX.Kaluza.Core.Scale scale, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<double> CreateHpcvStat(InterpreterContext context, Gate gate, Measurement measurement, SELRODEX.Kaluza.Core.Scale scale, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<double> CreateMaxStat(InterpreterContext context, Gate gate, Measurement measurement, SELRODEX.Kaluza.Core.Scale scale, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<double> CreateMedianStat(InterpreterContext context, Gate gate, Measurement measurement, SELRODEX.Kaluza.Core.Scale scale, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<double> CreateMedianBinStat(InterpreterContext context, Gate gate, Measurement measurement, SELRODEX.Kaluza.Core.Scale scale, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<double> CreateMinStat(InterpreterContext context, Gate gate, Measurement measurement, SELRODEX.Kaluza.Core.Scale scale, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<double> CreateModeStat(InterpreterContext context, Gate gate, Measurement measurement, SELRODEX.Kaluza.Core.Scale scale, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<Percent> CreatePctGatedStat(InterpreterContext context, Gate gate, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<Percent> CreatePctTotalStat(InterpreterContext context, Gate gate, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<double> CreateStdevStat(InterpreterContext context, Gate gate, Measurement measurement, SELRODEX.Kaluza.Core.Scale scale, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override InterpreterResource<AbsValue> CreateAbsCntStat(InterpreterContext context, Gate gate, DataSetRef data)
    {
      throw new System.NotSupportedException();
    }

    public override string GetKeywordDescription(string keyword)
    {
      // Appends a fixed suffix, for example "$FIL" becomes "$FIL Description"; a null keyword
      // gives " Description" because string concatenation treats null as empty.
      return keyword + " Description";
    }

    /// <summary>
    /// Empty body: step notifications are accepted and discarded.
    /// </summary>
    public override void StepExecuted(string phase, string name, object[] args, object result)
    {            
    }

    public override string ToString(double value)
    {
      // N2 with the invariant culture rounds to two decimals and groups thousands with commas, for
      // example 1234.567 becomes "1,234.57".
      return value.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);
    }

    public override string ToString(int value)
    {
      // N0 adds thousands separators and no decimals, for example 1234567 becomes "1,234,567".
      return value.ToString("N0", System.Globalization.CultureInfo.InvariantCulture);
    }

    public override string ToString(InterpreterError value)
    {
      // Every error renders as an empty string, so no error text reaches the output through this
      // engine.
      return string.Empty;
    }

    public override string ToString(Percent value)
    {
      // Formats only the Value property with four decimals, for example 12.5 becomes "12.5000"; no
      // percent sign is added.
      return value.Value.ToString("N4", System.Globalization.CultureInfo.InvariantCulture);
    }

    public override string ToString(string value)
    {
      // Returns the input unchanged, null included.
      return value;
    }

    #endregion
  }
}
