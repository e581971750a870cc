namespace SELRODEX.Kaluza.Core {
	using System;
	using System.Runtime.Serialization;
	using System.Security.Permissions;

	/// <summary>
	/// AbortActionException supports the 2-phase abort.
  /// If such an exception is encountered next to the
	/// KaluzaFatalException then forget about the abort
	/// and just throw a KaluzaFatalException.
	/// </summary>
	[Serializable]
	public class AbortActionException : KaluzaFatalException {
    /// <summary>
    /// Create an AbortActionException.
    /// </summary>
    public AbortActionException() : base() {
    }

    /// <summary>
    /// Create an AbortActionException.
    /// </summary>
    /// <param name="message">The error message.</param>
    public AbortActionException (string message) : base(message) {
    }


    /// <summary>
    /// Create an AbortActionException.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="inner">The inner exception.</param>
    public AbortActionException(string message, Exception inner) : base(message, inner) {
    }

    /// <summary>
    /// Create an AbortActionException.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="inner">The inner exception.</param>
	/// <param name="original">The original exception.</param>
    public AbortActionException(string message, Exception inner, Exception original) : base(message, inner) {
      // The message and the inner exception go to the base class; this is a separate, third
      // exception kept apart from the inner one.
      OriginalException = original;
    }

    /// <summary>
    /// Create an AbortActionException.
    /// </summary>
    /// <param name="info">The SerializationInfo.</param>
    /// <param name="context">The StreamingContext.</param>
    protected AbortActionException(SerializationInfo info, StreamingContext context) : base(info, context) {
      // The key must match the one written in GetObjectData, or deserialization fails.
      OriginalException = (Exception)info.GetValue("~OriginalException", typeof(Exception));
    }

    /// <summary>
    /// The exception that initiated the abort.
    /// </summary>
		public Exception OriginalException { get; set; }

    /// <summary>
    /// Provides an implementation of the System.Runtime.Serialization.ISerializable interface, which enables 
    /// serialization of exception information.
    /// </summary>
    /// <param name="info">The object that holds the serialized object data.</param>
    /// <param name="context">The contextual information about the source or destination.</param>
    [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) {
      base.GetObjectData(info, context);
      // Stored under its own key, because the base class serializes only the standard exception
      // fields.
      info.AddValue("~OriginalException", this.OriginalException, typeof(Exception));
    }
	}
}
