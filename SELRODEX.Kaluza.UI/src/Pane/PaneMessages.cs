/*
 * Builds KaluzaMessage objects for pane errors. Each one pairs a numeric id with a text from
 * Resources and the names of the gates, detectors or parameters involved, passed as further
 * arguments in the order of the method's parameters.
 */
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Pane
{
	public sealed class PaneMessages
	{
		#region Message Id Constants
		/// <summary>
		/// The ids are offsets from MessageBase, running from 17001 to 17011. There is one id per
		/// factory method, except OutOfRange, which two overloads share.
		/// </summary>
		public const int MessageBase = 17000;
		public const int NoControlDataSetFound = MessageBase + 1;
		public const int GateNotFound = MessageBase + 2;
		public const int MeanZero = MessageBase + 3;
		public const int MedianNaN = MessageBase + 4;
		public const int NoEventsInGate = MessageBase + 5;
		public const int OutOfRange = MessageBase + 6;
		public const int InvalidParameter = MessageBase + 7;
		public const int UnknownError = MessageBase + 8;
		public const int XMedianNaN = MessageBase + 9;
		public const int YMedianNaN = MessageBase + 10;
		public const int BrightEqualsDim = MessageBase + 11;
		#endregion

		/// <summary>
		/// The private constructor means no instances are made; the class serves only through its
		/// static members.
		/// </summary>
		private PaneMessages() { }

		public static KaluzaMessage NoControlDataSetFoundMessage(string detector)
		{
			return new KaluzaMessage(
				NoControlDataSetFound,
				Resources.Autocompensation_DataSetNotFound,
				detector);
		}
		
		public static KaluzaMessage GateNotFoundMessage(string gateName)
		{
			return new KaluzaMessage(
				GateNotFound,
				Resources.Autocompensation_GateNotFoundError,
				gateName);
		}

		public static KaluzaMessage MeanZeroMessage(string gateName)
		{
			return new KaluzaMessage(
				MeanZero,
				Resources.Autocompensation_MeanZeroError,
				gateName);
		}

		public static KaluzaMessage MedianNaNMessage(string detector)
		{
			return new KaluzaMessage(
				MedianNaN,
				Resources.Autocompensation_MedianNaNError,
				detector);
		}

		public static KaluzaMessage NoEventsInGateMessage(string gateName)
		{
			return new KaluzaMessage(
				NoEventsInGate,
				Resources.Autocompensation_NoEventsInGateError,
				gateName);
		}

		public static KaluzaMessage OutOfRangeMessage(string gateName)
		{
			return new KaluzaMessage(
				OutOfRange,
				Resources.Autocompensation_SpilloverOutOfRangeError,
				gateName);
		}

		/// <summary>
		/// Uses the same id as the single-gate overload but a different resource text, and takes
		/// the bright and dim gate names in that order.
		/// </summary>
		public static KaluzaMessage OutOfRangeMessage(string brightGateName, string dimGateName)
		{
			return new KaluzaMessage(
				OutOfRange,
				Resources.Autocompensation_OutOfRangeSlopeError,
				brightGateName,
				dimGateName);
		}

		/// <summary>
		/// The parameter name is passed first and the control second.
		/// </summary>
		public static KaluzaMessage InvalidParameterMessage(string parameterName, 
																	string control)
		{
			return new KaluzaMessage(
				InvalidParameter,
				Resources.Autocompensation_InvalidParameterError,
				parameterName, 
				control);
		}

		/// <summary>
		/// The caller's free-form message is the only argument.
		/// </summary>
		public static KaluzaMessage UnknownErrorMessage(string message)
		{
			return new KaluzaMessage(
				UnknownError,
				Resources.Autocompensation_UnknownError,
				message);
		}

		public static KaluzaMessage XMedianNaNMessage(string gateName)
		{
			return new KaluzaMessage(
				XMedianNaN,
				Resources.Autocompensation_XMedianNaNError,
				gateName);
		}

		public static KaluzaMessage YMedianNaNMessage(string gateName)
		{
			return new KaluzaMessage(
				YMedianNaN,
				Resources.Autocompensation_YMedianNaNError,
				gateName);
		}

		public static KaluzaMessage BrightEqualsDimMessage(string brightGateName, string dimGateName)
		{
			return new KaluzaMessage(
				BrightEqualsDim,
				Resources.Autocompensation_BrightEqualsDimError,
				brightGateName,
				dimGateName);
		}
	}
}
