using System;

namespace SELRODEX.Kaluza.Model {

  /// <summary>
  /// Identifies parameters used in formulas based upon this
  /// <see cref="InterpreterFunctionInstance"/>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
  public sealed class ArgAttribute : Attribute {

    /// <summary>
    /// Creates an instance of <see cref="ArgAttribute"/>.
    /// </summary>
    /// <param name="index">The argument index.</param>
    /// <param name="argType">The argument i.e. symbol type.</param>
    public ArgAttribute(Int32 index, ArgType argType) {
      _Index = index;
      _ArgType = argType;
    }

    private ArgType _ArgType;
    private Int32 _Index;

    #region Properties

    /// <summary>Gets the argument type.</summary>
    /// <value>Returns an enumerated <see cref="ArgType"/>.</value>
    public ArgType ArgType {
      get {
        return _ArgType;
      }
    }

    /// <summary>
    /// Gets the ordinal argument number.
    /// </summary>
    public Int32 Index {
      get {
        return _Index;
      }
    }

    #endregion
  }

  /// <summary>
  /// Marks an <see cref="InterpreterFunctionInstance"/> as internal.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public sealed class InternalAttribute : Attribute {

    /// <summary>
    /// When true, the function is flagged as internal in its InterpreterFunctionDefinition.
    /// </summary>
    public InternalAttribute(Boolean value) {
      _Value = value;
    }

    private Boolean _Value;

    public Boolean Value {
      get {
        return _Value;
      }
    }
  }
}
