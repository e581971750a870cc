/*
 * Supplies the interpreter context for formulas evaluated against a single DataSet. It reports one
 * data set, creates a FormulaSyntax, and resolves function names against a static table built from
 * the nested types of InterpreterContext and of this class. Each nested function type reads the
 * owning DataSet by casting its Context back to DataSetContext, then returns the set name or a
 * metadata keyword's name or value. Operations that address gates, measurements, data set
 * references or renaming throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Database;

namespace SELRODEX.Kaluza.Model {
  /// <summary>
  /// Represents the context for an evaluation on a <see cref="DataSet"/>.
  /// </summary>
  internal class DataSetContext : InterpreterContext {

    private DataSet _Owner;

    internal DataSetContext(DataSet owner) {
      _Owner = owner;
    }

    /// <summary>
    /// Built once per type: every public or non-public nested type of both classes becomes an
    /// InterpreterFunctionDefinition keyed case-insensitively by its Name, so "keyvalue" and
    /// "KeyValue" find the same entry. ToDictionary throws during type initialization if two
    /// definitions share a name.
    /// </summary>
    private static Dictionary<String,InterpreterFunctionDefinition> _Functions =
      typeof(InterpreterContext).GetNestedTypes(
        BindingFlags.NonPublic | BindingFlags.Public).Union(
      typeof(DataSetContext).GetNestedTypes(
        BindingFlags.NonPublic | BindingFlags.Public)).Select(
        a => new InterpreterFunctionDefinition(a)).ToDictionary(
        a => a.Name, StringComparer.OrdinalIgnoreCase);

    public override Int32 DataSetCount {
      get {
        // Callers see one set, but GetDataSetRef still throws, so a DataSetIndex argument cannot
        // be coerced in this context.
        return 1; // By convention - set=0.
      }
    }

    public override Syntax CreateSyntax() {
      return new FormulaSyntax();
    }

    public override IEnumerable<String> GetAllMeasurementNames(
      String formula, DataSetRef dataSet) {
      throw new NotSupportedException();
    }

    public override DataSetRef GetDataSetRef(Int32 index) {
      throw new NotSupportedException();
    }

    public override InterpreterFunctionDefinition GetFunctionDefinition(
      String name) {
      if (name == null) {
        throw new ArgumentNullException("name");
      }
      return FindFunction(name);
    }

    public override Gate GetGate(DataSetRef ds, String name) {
      throw new NotSupportedException();
    }

    public override Measurement GetMeasurement(DataSetRef ds, String name) {
      throw new NotSupportedException();
    }

    public override String RenameGate(
      String formula, DataSetRef ds, String source, String target) {
      throw new NotSupportedException();
    }

    public override String RenameMeasurement(
      String formula, DataSetRef ds, String source, String target) {
      throw new NotSupportedException();
    }

    public override String RenumberDataSet(String formula,
      Int32 start, Int32 delta) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Returns null for a null or unknown name; GetFunctionDefinition rejects null before this is
    /// reached.
    /// </summary>
    private static InterpreterFunctionDefinition FindFunction(String name) {
      if (name != null) {
        var f = (InterpreterFunctionDefinition)null;
        if (_Functions.TryGetValue(name, out f) && f != null) {
          return f;
        }
      }
      return null;
    }

    #region Function Component Types

    public sealed class DataSetName : InterpreterFunctionInstanceBase<String> {
      protected override Object Compute(Object[] args) {
        // With no owning DataSet the function yields an empty string rather than failing.
        var ds = ((DataSetContext)Context)._Owner;
        if (ds == null) {
          return String.Empty;
        }
        return ds.Name;
      }
    }

    [Arg(0, ArgType.String)]
    public sealed class KeyDescription : InterpreterFunctionInstanceBase<String> {
      protected override Object Compute(Object[] args) {
        var name = (String)args[0];
        return Engine.GetKeywordDescription(name);
      }
    }

    [Arg(0, ArgType.String)]
    public sealed class KeyName : InterpreterFunctionInstanceBase<String> {
      protected override Object Compute(Object[] args) {
        var name = (String)args[0];
        var ds = ((DataSetContext)Context)._Owner;
        if (ds == null) {
          return String.Empty;
        }
        // A keyword absent from the metadata raises a KaluzaException instead of returning empty
        // text, unlike the missing-owner case.
        if (!ds.Metadata.ContainsKey(name)) {
          throw new KaluzaException(
            ModelMessages.MissingKeywordInSimpleFormula(name));
        }
        return name;
      }
    }

    [Arg(0, ArgType.String)]
    public sealed class KeyValue : InterpreterFunctionInstanceBase<String> {
      protected override Object Compute(Object[] args) {
        var name = (String)args[0];
        var ds = ((DataSetContext)Context)._Owner;
        if (ds == null) {
          return String.Empty;
        }
        if (!ds.Metadata.ContainsKey(name)) {
          throw new KaluzaException(
            ModelMessages.MissingKeywordInSimpleFormula(name));
        }
        return ds.Metadata[name];
      }
    }
    #endregion

    #region IInterpreterContext Members

    public override string RenumberQCDataSet(string formula, int pointedIndex)
    {
        throw new NotSupportedException();
    }

    #endregion
  }
}
