/*
 * Maps each SignalMeasurement value to a localized label from Resources, in a full form and a
 * short form. Each method is a switch over the same six values and returns the matching resource
 * string.
 */
using SELRODEX.Kaluza.Core.Properties;
using System;

namespace SELRODEX.Kaluza.Core {
	/// <summary>
	/// Extension methods for enum SignalMeasurement.
	/// </summary>
	public static class SignalMeasurementExtensions {
		/// <param name="signalMeasurement">The signal measurement to describe.</param>
		public static string ToLocalizedString(this SignalMeasurement signalMeasurement) {
			// Returns the full-length label for the value.
			switch (signalMeasurement) {
				case SignalMeasurement.Area:
					return Resources.SignalMeasurement_Area;
				case SignalMeasurement.Height:
					return Resources.SignalMeasurement_Height;
				case SignalMeasurement.Time:
					return Resources.SignalMeasurement_Time;
				case SignalMeasurement.Unknown:
					return Resources.SignalMeasurement_Unknown;
				case SignalMeasurement.Width:
					return Resources.SignalMeasurement_Width;
				case SignalMeasurement.Customized:
					return Resources.SignalMeasurement_Customized;
				default:
					// Any value without a case here, such as (SignalMeasurement)99, throws rather
					// than returning an empty label. A new enum member therefore needs a case in
					// this method and in ToLocalizedShortString.
					throw new NotImplementedException(
						"Provide a localized string for every signal measurement.");
			}
		}

		/// <param name="signalMeasurement">The signal measurement to describe.</param>
		public static string ToLocalizedShortString(this SignalMeasurement signalMeasurement) {
			// Handles the same six values as ToLocalizedString but returns the short resource
			// variants, so the two switches must be kept in step.
			switch (signalMeasurement) {
				case SignalMeasurement.Area:
					return Resources.SignalMeasurement_AreaShort;
				case SignalMeasurement.Height:
					return Resources.SignalMeasurement_HeightShort;
				case SignalMeasurement.Time:
					return Resources.SignalMeasurement_TimeShort;
				case SignalMeasurement.Unknown:
					return Resources.SignalMeasurement_UnknownShort;
				case SignalMeasurement.Width:
					return Resources.SignalMeasurement_WidthShort;
				case SignalMeasurement.Customized:
					return Resources.SignalMeasurement_CustomizedShort;
				default:
					throw new NotImplementedException(
						"Provide a localized string for every signal measurement.");
			}
		}
	}
}
