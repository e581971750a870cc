using System;

namespace SELRODEX.Kaluza.Model {

  /// <summary>
  /// Indicates those <see cref="InterpreterFunctionInstance"/>s which require
  /// <see cref="InterpreterFunctionInstance.Prepare"/> to be called.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
  public sealed class PrepareAttribute : Attribute {
    private Boolean _Required;

    public Boolean Required {
      get {
        return _Required;
      }
    }

    /// <summary>
    /// When required is true, the definition's Prepare flag is set and Prepare must be called
    /// before Execute.
    /// </summary>
    public PrepareAttribute(Boolean required) {
      _Required = required;
    }
  }
}
