/*
 * Gives function instances a default lifecycle around an optional resource of type T. Prepare
 * coerces the arguments and stores what Allocate returns, Execute coerces again and passes the
 * result to Compute, and disposal releases the stored resource. By default Allocate returns null
 * and Compute returns the resource's value, or default(T) when none was allocated.
 */
using System;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model {

  /// <summary>Provides a base-class for <see cref="InterpreterFunctionInstance">InterpreterFunctionInstance</see> implementation.
  /// </summary>
  /// <typeparam name="T">The &lt;T&gt;ype of the Resource.</typeparam>
  public abstract class InterpreterFunctionInstanceBase<T> :
    InterpreterFunctionInstance {

    protected InterpreterResource<T> _Resource;

    #region Methods

    protected virtual InterpreterResource<T> Allocate(Object[] args) {
      return null;
    }

    protected virtual Object Compute(Object[] args) {
      return (_Resource == null ? default(T) : _Resource.Value);
    }

    protected override void Dispose(Boolean disposing) {
      if (disposing) {
        if (_Resource != null) {
          _Resource.Dispose();
        }
        _Resource = null;
      }
    }

    public override Object Execute(Object[] args) {
      var result = this.Compute(this.Coerce(args));
      // The engine is told about the step with the raw, uncoerced arguments.
      this.Engine.StepExecuted("Execute", this.Name, args, result);
      return result;
    }

    public override void Prepare(Object[] args) {
      this.Engine.StepExecuted("Prepare", this.Name, args, null);
      _Resource = this.Allocate(this.Coerce(args));
    }

    #endregion
  }
}
