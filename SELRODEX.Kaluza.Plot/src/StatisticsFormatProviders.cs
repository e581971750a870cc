using System.Globalization;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Provides formatting for Statistics Table cell values
	/// </summary>
	public static class StatisticsFormatProviders
	{
		/// <summary>
		/// Formats the passed value as as a whole number, e.g. returns 123456.
		/// </summary>
		/// <param name="host">The <see cref="IStatisticsHost"/> containing the passed <paramref name="value"/>.</param>
		/// <param name="value">The passed double value.</param>
		/// <param name="isExport">Flag representing whether the <paramref name="value"/>
		/// is being formatted for export.</param>
		/// <returns>An string represenation of the value as a whole number</returns>
		public static string FormatWholeNumber(IStatisticsHost host, object value, bool isExport)
		{
			string format = GetWholeNumberColumnFormat(host, isExport);
			// Unlike the fractional and percent paths, this does not go through FormatValue, so
			// NaN and negative ints are formatted as numbers and get no placeholder.
			return string.Format(CultureInfo.CurrentCulture, format, value);
		}

		/// <summary>
		/// Formats the passed value as as a fractional number, e.g. 1234.5678
		/// </summary>
		/// <param name="host">The <see cref="IStatisticsHost"/> containing the passed <paramref name="value"/>.</param>
		/// <param name="value">The passed double value.</param>
		/// <param name="isExport">Flag representing whether the <paramref name="value"/>
		/// is being formatted for export.</param>
		/// <returns>An string represenation of the value as a fractional number</returns>
		public static string FormatFractionalNumber(IStatisticsHost host, object value, bool isExport)
		{
			string format = GetFractionalNumberColumnFormat(host, isExport);
			return FormatValue(format, value);
		}

		/// <summary>
		/// Formats the passed percent value as a string representing
		/// a percent value with a % appended, e.g. 75.00%.
		/// </summary>
		/// <param name="host">The <see cref="IStatisticsHost"/> containing the passed <paramref name="value"/>.</param>
		/// <param name="value">The passed double value.</param>
		/// <param name="isExport">Flag representing whether the <paramref name="value"/>
		/// is being formatted for export.</param>
		/// <returns>An string represenation of the value as a percent value with a %
		/// appended to it.</returns>
		public static string FormatPercentValue(IStatisticsHost host, object value, bool isExport)
		{
			string format = GetPercentValueColumnFormat(host, isExport);
			return FormatValue(format, value);
		}

		/// <summary>
		/// Formats the passed value using the passed format.
		/// </summary>
		/// <param name="format">The format to use when formatting the passed value.</param>
		/// <param name="value">The passed double value.</param>
		/// <returns>An string represenation of the value using the passed format.</returns>
		public static string FormatValue(string format, object value)
		{
			// Format Not Available value when it is passed.
			if (IsValueNa(value))
			{
				// Not-available values show the shared placeholder text rather than NaN or a
				// negative count.
				return PlotConstants.NaValue;
			}

			// If the value is a percent value, convert it to what the user expects i.e. 55.2312%.
			if (value is Model.Percent)
			{
				// A Percent holds a fraction, so it is scaled before formatting; for example
				// 0.552312 is shown as 55.2312 with the chosen decimal digits.
				return string.Format(CultureInfo.CurrentCulture, format, ((Model.Percent)value).Value * 100);
			}

			return string.Format(CultureInfo.CurrentCulture, format, value);
		}

		/// <summary>
		/// Determines whether the passed value is an NaN value or a null percent.
		/// </summary>
		/// <param name="value">The passed double value.</param>
		/// <returns>True if the passed value is an NaN Value. Otherwise, it returns false.</returns>
		public static bool IsValueNa(object value)
		{
			if (value is double)
			{
				// Only NaN marks a double as unavailable; infinities are still formatted.
				return double.IsNaN((double)value);
			}

			if (value is Model.Percent)
			{
				return double.IsNaN(((Model.Percent)value).Value);
			}

			// A negative int marks an unavailable count; null and other types are formatted
			// normally.
			return value is int && (int)value < 0;
		}

		/// <summary>
		/// Gets the format used to format a whole number column associated with the passed host.
		/// </summary>
		/// <param name="host">The passed <see cref="IStatisticsHost"/>.</param>
		/// <param name="isExport">Flag representing whether a whole number value is being formatted for export.</param>
		/// <returns>The format for the whole number column.</returns>
		public static string GetWholeNumberColumnFormat(IStatisticsHost host, bool isExport)
		{
			if (host == null)
			{
				// Without a host, every format getter falls back to the same default format.
				return PlotConstants.DefaultValueFormat;
			}

			// Export always uses the format without group separators, whatever the host setting.
			return (isExport || !host.UseWholeNumberGroupSeparator ?
				PlotConstants.WholeNumberFormat : PlotConstants.WholeNumberWithGroupSeparatorFormat);
		}

		/// <summary>
		/// Gets the format used to format a fractional number column associated with the passed host.
		/// </summary>
		/// <param name="host">The passed <see cref="IStatisticsHost"/>.</param>
		/// <param name="isExport">Flag representing whether a fractional number value is being formatted for export.</param>
		/// <returns>The format for the fractional number column.</returns>
		public static string GetFractionalNumberColumnFormat(IStatisticsHost host, bool isExport)
		{
			if (host == null)
			{
				return PlotConstants.DefaultValueFormat;
			}

			// The chosen format string is itself a composite format; the host's decimal digits are
			// inserted into it to build the final value format, so a digit count of 4 yields a
			// format for four decimals.
			return string.Format(CultureInfo.CurrentCulture, (isExport || !host.UseFractionalNumberGroupSeparator ?
				PlotConstants.FractionalNumberFormat : PlotConstants.FractionalNumberWithGroupSeparatorFormat),
				host.FractionalNumberDecimalDigits);
		}

		/// <summary>
		/// Gets the format used to format absolute count and percent number column associated with the passed host.
		/// </summary>
		/// <param name="host">The passed <see cref="IStatisticsHost"/>.</param>
		/// <param name="isExport">Flag representing whether a fractional number value is being formatted for export.</param>
		/// <returns>The format for the absolute count column.</returns>
		public static string GetAbsCntColumnFormat(IStatisticsHost host, bool isExport)
		{
			if (host == null)
			{
				return PlotConstants.DefaultValueFormat;
			}

			// This uses the fractional-number separator setting but the percent digit count, so
			// absolute counts match the percent columns' precision.
			return string.Format(CultureInfo.CurrentCulture, (isExport || !host.UseFractionalNumberGroupSeparator ?
				PlotConstants.FractionalNumberFormat : PlotConstants.FractionalNumberWithGroupSeparatorFormat),
				host.PercentValueDecimalDigits);
		}

		/// <summary>
		/// Gets the format used to format the percent value column.
		/// </summary>
		/// <param name="host">The passed IStatisticsHost</param>
		/// <param name="isExport">Flag representing whether a percent value is being formatted for export.</param>
		/// <returns>The percent value column format.</returns>
		public static string GetPercentValueColumnFormat(IStatisticsHost host, bool isExport)
		{
			if (host == null)
			{
				return PlotConstants.DefaultValueFormat;
			}

			// Percent columns follow the fractional-number separator setting, since there is no
			// separate percent separator setting.
			return string.Format(CultureInfo.CurrentCulture, (isExport || !host.UseFractionalNumberGroupSeparator ?
				PlotConstants.FractionalNumberFormat : PlotConstants.FractionalNumberWithGroupSeparatorFormat),
				host.PercentValueDecimalDigits);
		}
	}
}
