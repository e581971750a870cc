using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plugin
{
	/// <summary>
	/// SELRODEX.Kaluza class for logging messages
	/// </summary>
	public class LogService
	{
		/// <summary>
		/// Logs the exception.
		/// </summary>
		/// <param name="ex">The ex.</param>
		public static void LogException(System.Exception ex)
		{
			// Written to the application log file.
			ExceptionLoggerUtilities.AppendExceptionToLogFile(ex);
		}

		/// <summary>
		/// Logs the text.
		/// </summary>
		/// <param name="text">The text.</param>
		public static void LogText(string text)
		{
			// Text is written as a warning entry, not as an error.
			ExceptionLoggerUtilities.AppendWarningToLogFile(text);
		}
	}
}
