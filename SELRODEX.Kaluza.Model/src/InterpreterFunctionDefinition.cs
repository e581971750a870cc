/*
 * Builds a reflection-based description of one formula-function type: its Arg attributes keyed by
 * Index, the indexes of its data-set, gate, measurement and scale arguments, and its Internal and
 * Prepare flags. CreateInstance makes a new object of that type and sets its context, definition,
 * engine and name, which the instance needs before it can coerce arguments. Setting Definition
 * makes the instance read Attributes to order its argument slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SELRODEX.Kaluza.Model {

  public class InterpreterFunctionDefinition {

    private Dictionary<Int32,ArgAttribute> _Attributes;
    private Int32[] _DataSets;
    private Int32[] _Gates;
    private Boolean _Internal;
    private String _Name;
    private Boolean _Prepare;
    private Int32[] _Measurements;
    private Int32[] _Scales;
    private Type _Type;

    #region Properties

    public IDictionary<Int32,ArgAttribute> Attributes {
      get {
        return _Attributes;
      }
    }

    public IEnumerable<Int32> DataSets {
      get {
        return _DataSets;
      }
    }

    public IEnumerable<Int32> Gates {
      get {
        return _Gates;
      }
    }

    public Boolean Internal {
      get {
        return _Internal;
      }
    }

    public String Name {
      get {
        return _Name;
      }
    }

    public Boolean Prepare {
      get {
        return _Prepare;
      }
    }

    public IEnumerable<Int32> Measurements {
      get {
        return _Measurements;
      }
    }

    public IEnumerable<Int32> Scales {
      get {
        return _Scales;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Every call makes a new instance, and each instance must have all four properties set before
    /// Coerce runs.
    /// </summary>
    public InterpreterFunctionInstance CreateInstance(String name,
      InterpreterContext context, InterpreterEngine engine) {

      if (name == null) {
        throw new ArgumentNullException("name");
      }
      if (context == null) {
        throw new ArgumentNullException("context");
      }
      if (engine == null) {
        throw new ArgumentNullException("engine");
      }

      // The type needs a public parameterless constructor, and the cast throws if it does not
      // derive from InterpreterFunctionInstance.
      var f = (InterpreterFunctionInstance)Activator.CreateInstance(_Type);
      f.Context = context;
      // Definition is set before Engine and Name, but the instance's Definition setter only reads
      // this object's Attributes, so the order of these four assignments does not matter.
      f.Definition = this;
      f.Engine = engine;
      f.Name = name;

      return f;
    }

    #endregion

    #region Constructor

    public InterpreterFunctionDefinition(Type type) {

      var internalAttribute = type.GetCustomAttributes(typeof(InternalAttribute), true).
        Cast<InternalAttribute>().FirstOrDefault();

      // ToDictionary throws if two Arg attributes share the same Index.
      _Attributes = type.GetCustomAttributes(typeof(ArgAttribute), true).
        Cast<ArgAttribute>().ToDictionary(a => a.Index);
      // The type name is the function name used for lookup.
      _Name = type.Name;
      // Attributes with Index 0 as DataSetIndex, 1 as GateName and 2 as Scale give DataSets {0},
      // Gates {1} and Scales {2}. The index lists follow dictionary enumeration order, not sorted
      // Index order.
      _DataSets = _Attributes.Values.
        Where(a => a.ArgType == ArgType.DataSetIndex).
        Select(a => a.Index).ToArray();
      _Gates = _Attributes.Values.
        Where(a => a.ArgType == ArgType.GateName).
        Select(a => a.Index).ToArray();
      // A type without an Internal attribute counts as not internal.
      _Internal = internalAttribute != null && internalAttribute.Value;
      _Measurements = _Attributes.Values.
        Where(a => a.ArgType == ArgType.MeasurementName).
        Select(a => a.Index).ToArray();
      _Scales = _Attributes.Values.
        Where(a => a.ArgType == ArgType.Scale).
        Select(a => a.Index).ToArray();

      // If several Prepare attributes are inherited, the last one returned is used.
      var prepareAttribute = type.GetCustomAttributes(typeof(PrepareAttribute), true).
        Cast<PrepareAttribute>().LastOrDefault();
      // A type without a Prepare attribute does not require preparation.
      _Prepare = (prepareAttribute == null ? false : prepareAttribute.Required);

      _Type = type;
    }

    #endregion
  }
}
