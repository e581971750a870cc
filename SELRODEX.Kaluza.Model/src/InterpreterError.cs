using System.Collections.Generic;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model {
  /// <summary>
  /// Represents a set of <see cref="InterpreterEngine"/> errors.
  /// </summary>
  public sealed class InterpreterError {

    private List<KaluzaMessage> _Messages;

    #region Properties

    /// <summary>
    /// Gets the messages associated with this <see cref="InterpreterError"/>.
    /// </summary>
    public IEnumerable<KaluzaMessage> Messages {
      get {
        return _Messages;
      }
    }

    #endregion

    #region Constructor

    /// <summary>
    /// Creates an instance of <see cref="InterpreterError"/> with the
    /// specified <see cref="KaluzaMessage"/>s.
    /// </summary>
    /// <param name="messages">A list of <see cref="KaluzaMessage"/>s.</param>
    public InterpreterError(params KaluzaMessage[] messages) {
      // The messages are copied, so later changes to the caller's array do not show here.
      _Messages = new List<KaluzaMessage>(messages);
    }

    #endregion
  }
}
