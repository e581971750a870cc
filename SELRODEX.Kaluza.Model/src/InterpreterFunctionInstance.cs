/*
 * Base for one callable function in a formula. The engine, context, definition and name are
 * assigned through properties, and each getter throws InvalidOperationException until its value
 * has been set. Setting Definition orders the ArgAttribute entries by index and picks out the
 * data-set argument when exactly one exists. Coerce then converts raw argument values in two
 * passes: first each value by its ArgType, then, if a data-set argument is present, gate and
 * measurement names are resolved against that data set through the context. Subclasses implement
 * Prepare, Execute and Dispose(bool).
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Compute;

namespace SELRODEX.Kaluza.Model {
  public abstract class InterpreterFunctionInstance : IDisposable {

    private ArgAttribute[] _Attributes;
    private InterpreterContext _Context;
    private ArgAttribute _DataSetAttribute;
    private InterpreterFunctionDefinition _Definition;
    private InterpreterEngine _Engine;
    private String _Name;

    protected abstract void Dispose(Boolean disposing);
    public abstract Object Execute(Object[] args);
    public abstract void Prepare(Object[] args);

    #region Properties

    public InterpreterContext Context {
      get {
        if (_Context == null) {
          throw new InvalidOperationException();
        }
        return _Context;
      }
      set {
        if (value == null) {
          throw new ArgumentNullException("value");
        }
        _Context = value;
      }
    }

    public InterpreterFunctionDefinition Definition {
      get {
        if (_Definition == null) {
          throw new InvalidOperationException();
        }
        return _Definition;
      }
      set {
        if (value == null) {
          throw new ArgumentNullException("value");
        }
        // Sorting by Index makes position i of _Attributes the i-th declared argument, which
        // Coerce relies on when it builds one value per attribute.
        _Attributes = value.Attributes.Values.OrderBy(a => a.Index).ToArray();
        _Definition = value;
        // Take(2) is enough to tell one from many: with two or more DataSetIndex arguments,
        // _DataSetAttribute stays null and the second coercion pass is skipped.
        var set = _Attributes.
          Where(a => a.ArgType == ArgType.DataSetIndex).Take(2).ToArray();
        _DataSetAttribute = null;
        if (set.Length == 1) {
          _DataSetAttribute = set[0];
        }
      }
    }

    public InterpreterEngine Engine {
      get {
        if (_Engine == null) {
          throw new InvalidOperationException();
        }
        return _Engine;
      }
      set {
        if (value == null) {
          throw new ArgumentNullException("value");
        }
        _Engine = value;
      }
    }

    public String Name {
      get {
        if (_Name == null) {
          throw new InvalidOperationException();
        }
        return _Name;
      }
      set {
        if (value == null) {
          throw new ArgumentNullException("value");
        }
        _Name = value;
      }
    }

    #endregion

    /// <summary>
    /// Requires Definition, Context and Engine to be set. Returns one value per declared attribute,
    /// not per supplied argument, so extra arguments are dropped and absent ones become null, or 1
    /// for an optional integer.
    /// </summary>
    protected Object[] Coerce(Object[] args) {

      if (_Attributes == null) {
        throw new InvalidOperationException();
      }
      if (_Context == null) {
        throw new InvalidOperationException();
      }
      if (_Engine == null) {
        throw new InvalidOperationException();
      }

      // Represents an Argument which can be coerced.

      var coercedArgs = new Coercable[_Attributes.Length].
        Select((a, i) => {
          var attribute = _Attributes[i];
          var value = (Object)null;
          // Attributes pick values from args by their Index; with one supplied argument and
          // attributes at 0 and 1, the second gets null unless it is OptionalInteger.
          if (attribute.Index < args.Length) {
            value = args[attribute.Index];
          }
          else if (attribute.ArgType == ArgType.OptionalInteger) {
            value = 1; // Default Value.
          }
          return new Coercable(attribute.ArgType, value);
        }).

        // Perform initial coercion on each representated Argument.

        Select(a => {
          switch (a.ArgType) {

          case ArgType.DataSetIndex:
            a.Value = this.CoerceDataSetRef(a.Value);
            break;

          case ArgType.Integer:
            a.Value = this.CoerceInteger(a.Value);
            break;

          case ArgType.OptionalInteger:
            a.Value = this.CoerceOptionalInteger(a.Value);
            break;

          case ArgType.Numeric:
            a.Value = this.CoerceNumeric(a.Value);
            break;

          case ArgType.GateName:
          case ArgType.String:
          case ArgType.MeasurementName:
            // A ColorTextValue given to a String argument is kept as is; GateName and
            // MeasurementName values, and any other String value, go through CoerceString.
            if (a.ArgType != ArgType.String || !(a.Value is ColorTextValue)) {
              a.Value = this.CoerceString(a.Value);
            }
            break;

          case ArgType.Scale:
            a.Value = this.CoerceScale(a.Value);
            break;

          case ArgType.Parameter:
            a.Value = this.CoerceParameter(a.Value);
            break;
          }
          return a;
        }).

        ToArray();

      // Wrap up. If a DataSetIndex is involved, do another coercion pass.

      var resolvedArgs = coercedArgs;

      // The first pass already turned the data-set value into a DataSetRef, so the cast holds;
      // gate and measurement names, now strings, are replaced by the objects the context returns.
      if (_DataSetAttribute != null && _DataSetAttribute.Index < resolvedArgs.Length) {
        var ds = (DataSetRef)resolvedArgs[_DataSetAttribute.Index].Value;
        resolvedArgs = resolvedArgs.
          Select(a => {
            switch (a.ArgType) {

            case ArgType.GateName:
              a.Value = _Context.GetGate(ds, (String)a.Value);
              break;

            case ArgType.MeasurementName:
              a.Value = _Context.GetMeasurement(ds, (String)a.Value);
              break;
            }
            return a;
          }).
          ToArray();
      }

      // Done.

      return resolvedArgs.Select(a => a.Value).ToArray();
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #region Private Methods - Coercion

    private DataSetRef CoerceDataSetRef(Object arg) {
      var index = this.CoerceInteger(arg);
      return _Context.GetDataSetRef(index);
    }

    /// <summary>
    /// A null value, meaning a missing required argument, makes CoerceOptionalInteger return null,
    /// which becomes the no-matching-function error here.
    /// </summary>
    private Int32 CoerceInteger(Object arg) {
      var integer = this.CoerceOptionalInteger(arg);
      if (integer != null) {
        return (Int32)integer;
      }
      throw new KaluzaException(ModelMessages.NoFunctionMatchingArgumentTypes(
        this.Name));
    }

    /// <summary>
    /// Integers stay Int32 and percents stay Percent rather than being widened. A string that
    /// parses as an integer becomes Int32, and otherwise as a double, so "3" gives 3 and "3.5"
    /// gives 3.5.
    /// </summary>
    private Object CoerceNumeric(Object arg) {
      if (arg is Double) {
        return (Double)arg;
      }
      if (arg is Int32) {
        return (Int32)arg;
      }
      if (arg is Percent) {
        return (Percent)arg;
      }
      var str = arg as String;
      if (str != null) {
        var number = 0;
        if (Invariant.TryParse(str, out number)) {
          return number;
        }
        var doubleNumber = (Double)0;
        if (Invariant.TryParse(str, out doubleNumber)) {
          return doubleNumber;
        }
      }
      throw new KaluzaException(ModelMessages.NoFunctionMatchingArgumentTypes(
        this.Name));
    }

    /// <summary>
    /// Unlike CoerceNumeric, integers and numeric strings become Double here, while ParameterData
    /// passes through unchanged.
    /// </summary>
    private Object CoerceParameter(Object arg) {
      if (arg is ParameterData) {
        return (ParameterData)arg;
      }
      if (arg is Double) {
        return (Double)arg;
      }
      if (arg is Int32) {
        return (Double)(Int32)arg;
      }
      var str = arg as String;
      if (str != null) {
        var number = (Double)0;
        if (Invariant.TryParse(str, out number)) {
          return number;
        }
      }
      throw new KaluzaException(ModelMessages.NoFunctionMatchingArgumentTypes(
        this.Name));
    }

    /// <summary>
    /// Null means absent and gives null. A double counts only if it lies in Int32 range and has no
    /// fraction, so 4.0 gives 4 and 4.5 fails. Any other type throws.
    /// </summary>
    private Int32? CoerceOptionalInteger(Object arg) {
      if (arg == null) {
        return null;
      }
      if (arg is Double) {
        var n = (Double)arg;
        if (n >= Int32.MinValue && n <= Int32.MaxValue) {
          var i = (Int32)n;
          if (i == n) {
            return i;
          }
        }
      }
      else if (arg is Int32) {
        return (Int32)arg;
      }
      else {
        var str = arg as String;
        if (str != null) {
          var n = 0;
          if (Invariant.TryParse(str, out n)) {
            return n;
          }
        }
      }
      throw new KaluzaException(ModelMessages.NoFunctionMatchingArgumentTypes(
        this.Name));
    }

    /// <summary>
    /// Numbers are formatted by the engine's ToString overloads; null or any other type raises the
    /// no-matching-function error.
    /// </summary>
    private String CoerceString(Object arg) {
      if (arg is String) {
        return (String)arg;
      }
      if (arg is Double) {
        return _Engine.ToString((Double)arg);
      }
      if (arg is Int32) {
        return _Engine.ToString((Int32)arg);
      }
      if (arg is Percent) {
        return _Engine.ToString((Percent)arg);
      }
      throw new KaluzaException(ModelMessages.NoFunctionMatchingArgumentTypes(
        this.Name));
    }

    /// <summary>
    /// A missing scale argument defaults to Linear. A string must match one of the ScaleTokens
    /// keys, otherwise the error names the unknown scale.
    /// </summary>
    private Scale CoerceScale(Object arg) {
      if (arg == null) {
        return Scale.Linear;
      }
      if (arg is String) {
        var str = (String)arg;
        if (ScaleTokens.ContainsKey(str)) {
          return ScaleTokens[str];
        }
        throw new KaluzaException(ModelMessages.MissingScaleInFormula(str));
      }
      throw new KaluzaException(ModelMessages.NoFunctionMatchingArgumentTypes(
        this.Name));
    }

    #endregion

    #region Constructor

    /// <summary>
    /// The lookup ignores case, so "LOG" and "log" both map to Logarithmic.
    /// </summary>
    internal static readonly Dictionary<String, Scale> ScaleTokens =
      new Dictionary<String, Scale>(StringComparer.OrdinalIgnoreCase) {
      { "Lin", Scale.Linear },
      { "Linear", Scale.Linear },
      { "Log", Scale.Logarithmic },
      { "Logarithmic", Scale.Logarithmic },
      { "Logicle", Scale.Logicle }
    };

    protected InterpreterFunctionInstance() {
    }

    #endregion

    #region Type - Coercable

    /// <summary>
    /// Mutable pair of an argument's declared type and its current value, updated in place by both
    /// coercion passes.
    /// </summary>
    class Coercable {

      private ArgType _ArgType;
      private Object _Value;

      #region Properties

      public ArgType ArgType {
        get {
          return _ArgType;
        }
      }

      public Object Value {
        get {
          return _Value;
        }
        set {
          _Value = value;
        }
      }

      #endregion

      #region Constructor

      public Coercable(ArgType type, Object value) {
        _ArgType = type;
        _Value = value;
      }

      #endregion
    }

    #endregion
  }
}
