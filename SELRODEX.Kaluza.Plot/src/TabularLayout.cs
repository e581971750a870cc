/*
 * Supplies the sizing arithmetic for a tabular plot, plus the event arguments for deleting one of
 * its rows. TabularLayout holds the row count, row size, font size and margin settings that
 * callers assign, and turns them into text sizes and a total measure size; it places nothing
 * itself. Conversions between layout and measure sizes add or remove one AxisMargin on each side.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Carries the index of the deleted row and an arbitrary tag through a routed event; both are
	/// set once, in the constructor.
	/// </summary>
	public class RowDeletedEventArgs : RoutedEventArgs
	{
		public RowDeletedEventArgs(RoutedEvent routedEvent, int rowIndex,object tag) : base(routedEvent)
		{
			RowIndex = rowIndex;
			Tag = tag;
		}

		public int RowIndex
		{
			get;
			private set;
		}

		public object Tag
		{
			get;
			private set;
		}
	}

	/// <summary>
	/// measure, margins takes account only distance between "text" and others.
	/// size takes into account margins
	/// measure does not do layout. Only determines required size of a plot
	/// layout does layout and is relative to topleft of the plot (is not the total measure size of plot)
	/// </summary>
	internal class TabularLayout
	{
		public TabularLayout(TabularPlot plot)
		{
			Plot = plot;
		}

		public TabularPlot Plot
		{
			get;
			private set;
		}

		public int RowCount
		{
			get;
			set;
		}

		/// <summary>
		/// Counts the extra row when HasExtraRow is set; for example, 3 rows with an extra row
		/// measure as 4.
		/// </summary>
		public int MeasureRowCount
		{
			get
			{
				if (HasExtraRow)
				{
					return RowCount + 1;
				}
				return RowCount;
			}
		}

		public double RowWidth
		{
			get;
			set;
		}

		public double RowHeight
		{
			get;
			set;
		}

		public double FontSize
		{
			get;
			set;
		}

		public double ColumnMargin
		{
			get;
			set;
		}

		public double MinColumnWidth
		{
			get;
			set;
		}

		public double RowMargin
		{
			get;
			set;
		}

		public double AxisMargin
		{
			get;
			set;
		}

		/// <summary>
		/// Example: RowWidth 92, AxisMargin 5, RowHeight 20 and 4 measured rows give a size of 102
		/// by 90.
		/// </summary>
		public Size MeasureSize
		{
			get
			{
				return new Size(MeasureWidthFromLayoutWidth(RowWidth), MeasureHeightFromLayoutHeight(MeasureRowCount * RowHeight));
			}
		}

		public bool HasExtraRow
		{
			get;
			set;
		}

		public Size MeasureString(string value, bool isHeader)
		{
			return MeasureString(value, 0.0, isHeader);
		}

		/// <summary>
		/// Header text uses the plot's header typeface and other text its data typeface, at this
		/// layout's FontSize rather than the plot's.
		/// </summary>
		public Size MeasureString(string value, double indent, bool isHeader)
		{
			var f = new FormattedText(value, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, (isHeader ? Plot.HeaderTypeface : Plot.DataTypeface), FontSize, Plot.Foreground);
			return MeasureString(new Size(f.Width, f.Height), indent);
		}

		public Size MeasureString(Size textSize, double indent)
		{
			// Example: text width 37.2 plus indent 5 rounds up to 43, and ColumnMargin 4 makes 47;
			// height 15.96 rounds up to 16 with no margin added.
			return new Size(Math.Ceiling(textSize.Width + indent) + ColumnMargin, Math.Ceiling(textSize.Height));
		}

		public double LayoutWidthFromMeasureWidth(double measureWidth)
		{
			// Clamped at zero, so a measure smaller than both axis margins never yields a negative
			// layout size.
			return Math.Max(measureWidth - 2.0 * AxisMargin, 0.0);
		}

		public double MeasureWidthFromLayoutWidth(double layoutWidth)
		{
			return layoutWidth + 2.0 * AxisMargin;
		}

		public double LayoutHeightFromMeasureHeight(double measureHeight)
		{
			return Math.Max(measureHeight - 2.0 * AxisMargin, 0.0);
		}

		public double MeasureHeightFromLayoutHeight(double layoutHeight)
		{
			return layoutHeight + 2.0 * AxisMargin;
		}

		/// <summary>
		/// One margin before the label, one between label and value, and one after: margin 4, label
		/// 50 and value 30 give 92.
		/// </summary>
		public double CalculateRowWidth(double labelWidth, double valueWidth)
		{
			return ColumnMargin + labelWidth + ColumnMargin + valueWidth + ColumnMargin;
		}
	}
}
