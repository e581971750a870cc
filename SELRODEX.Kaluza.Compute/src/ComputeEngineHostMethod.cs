/*
 * Pairs a delegate with the argument array captured at construction, so Invoke can later run that
 * call with exactly those arguments.
 */
namespace SELRODEX.Kaluza.Compute
{
  using System;

  internal class ComputeEngineHostMethod
  {
    private readonly Action<Object[]> _Method;
    private readonly Object[] _Arguments;

    #region Constructors
    internal ComputeEngineHostMethod(Action<Object[]> method, params Object[] arguments)
    {
      _Method = method;
      _Arguments = arguments;
    }
    #endregion Constructors

    #region Internal Methods
    internal void Invoke()
    {
      _Method.Invoke(_Arguments);
    }
    #endregion Internal Methods
  }
}
