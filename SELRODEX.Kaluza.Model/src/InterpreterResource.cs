/*
 * Abstract disposable holder of a value of type T, using the standard Dispose(bool) pattern.
 */
using System;

namespace SELRODEX.Kaluza.Model {

  public abstract class InterpreterResource<T> : IDisposable {
    public abstract T Value {
      get;
    }

    protected abstract void Dispose(Boolean disposing);

    public void Dispose() {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
