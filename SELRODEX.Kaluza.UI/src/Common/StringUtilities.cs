/*
 * Picks the zero, singular or plural format string for a count and formats the count into it with
 * the current culture.
 */
#region

using System;
using System.Globalization;

#endregion

namespace SELRODEX.Kaluza.UI.Common
{
	public static class StringUtilities
	{
		public static string FormatPlural(string formatIfZero, string formatIfOne, string formatIfPlural,
			int count)
		{
			var semFormat = "";
			if (count == 0)
			{
				semFormat = formatIfZero;
			}
			else if (Math.Abs(count) == 1)
			{
				semFormat = formatIfOne;
			}
			else
			{
				semFormat = formatIfPlural;
			}

			return String.Format(CultureInfo.CurrentCulture, semFormat, count);
		}
	}
}
