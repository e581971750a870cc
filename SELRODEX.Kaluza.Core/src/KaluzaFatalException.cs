namespace SELRODEX.Kaluza.Core {
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Exception that is fatal to the Kaluza application.
	/// </summary>
	[Serializable]
	public class KaluzaFatalException : Exception {
		/// <summary>
		/// Create a KaluzaFatalException.
		/// </summary>
		public KaluzaFatalException() : base() {
		}

		/// <summary>
		/// Create a KaluzaFatalException.
		/// </summary>
		/// <param name="message">The error message.</param>
		public KaluzaFatalException(string message) : base(message) {
		}

		/// <summary>
		/// Create a KaluzaFatalException.
		/// </summary>
		/// <param name="message">The error message.</param>
		/// <param name="inner">The inner exception.</param>
		public KaluzaFatalException(string message, Exception inner) : base(message, inner) {
		}

		/// <summary>
		/// Create a KaluzaFatalException.
		/// </summary>
		/// <param name="info">The SerializationInfo.</param>
		/// <param name="context">The StreamingContext.</param>
		protected KaluzaFatalException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		/// <summary>
		/// Check if a KaluzaFatalException is in the chain of inner exceptions.
		/// </summary>
		/// <param name="ex">The exception.</param>
		public static bool IsKaluzaFatalException(Exception ex) {
			// Walks the InnerException chain, so a fatal error wrapped at any depth is still
			// found. A null argument returns false.
			while (ex != null) {
				// Derived types such as AbortActionException also count as fatal here.
				var be = ex as KaluzaFatalException;
				if (be != null) {
					return true;
				}
				ex = ex.InnerException;
			}
			return false;
		}
	}
}
