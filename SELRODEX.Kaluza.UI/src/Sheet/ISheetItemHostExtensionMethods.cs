/*
 * Converts values between nominal inches and the host's on-screen units, applying the host's
 * ScaleFactor in both directions.
 */
using System.Windows;
using System.Windows.Controls;

using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet
{
    public static class ISheetItemHostExtensionMethods
    {
		public static double NominalValueToUnits(this ISheetItemHost host, double value)
		{
			return UnitConverter.InchesToUnitsScaled(value, host.ScaleFactor);
		}

		public static double UnitsToNominalValue(this ISheetItemHost host, double value)
		{
			return UnitConverter.UnitsToInches(value / host.ScaleFactor);
		}
    }
}
