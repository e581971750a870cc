/*
 * Holds the measured sizes and counts used to lay out a legend in a grid of equal-sized columns.
 */
namespace SELRODEX.Kaluza.Plot {
	#region using statements


	using System.Windows;

	#endregion

	internal class LegendLayout {
		public double Scale {
			get;
			set;
		}
		public double Margin {
			get;
			set;
		}
		public int MaxLabelRows {
			get;
			set;
		}
		public Size ColumnSize {
			get;
			set;
		}
		public int ColumnCount {
			get;
			set;
		}
		public int RowCount {
			get;
			set;
		}
		public double Height {
			get;
			set;
		}
		/// <summary>
		/// A margin precedes every column and the first one, so a margin of 4 with three 50-wide
		/// columns gives 4 + 3 * (50 + 4) = 166.
		/// </summary>
		public double Width {
			get {
				return Margin + (ColumnCount * (ColumnSize.Width + Margin));
			}
		}
		public Size LabelSize {
			get;
			set;
		}
	}
}
