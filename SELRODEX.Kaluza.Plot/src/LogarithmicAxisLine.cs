/*
 * Maps world values to display positions on a base-10 logarithmic scale. It caches log10 of
 * WorldMin and WorldMax whenever those bounds change. WorldToDisplay and DisplayToWorld use those
 * cached logs with Length and Origin as exact inverses, and tick positions and labels go to the
 * shared log helpers of ScaledAxisLine.
 */
namespace SELRODEX.Kaluza.Plot {
	using System;
	using System.Collections.Generic;
	using System.Linq;

  using System.Windows;
  using System.Windows.Media;

	using SELRODEX.Kaluza.Core;

	/// <summary>
	/// Represents a logarithmic <see cref="AxisLine"/>.
	/// </summary>
	public class LogarithmicAxisLine : ScaledAxisLine {
		#region private double LogWorldMin = Double.NaN;
		/// <summary>
		/// Stays NaN until WorldMin changes to a value above zero; the same holds for LogWorldMax.
		/// </summary>
		private double LogWorldMin = Double.NaN;
		#endregion

		#region private double LogWorldMax = Double.NaN;
		private double LogWorldMax = Double.NaN;
		#endregion

		#region public override void GetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions, double length)
		public override void GetTickPositions(IList<double> largeTickPositions, IList<double> smallTickPositions, double length) {

			// The helper receives both the raw and the log bounds, so it can place ticks without
			// computing the logs again.
			ScaledAxisLine.GetLogTickPositions(largeTickPositions, smallTickPositions,
				length, WorldMin, LogWorldMin, WorldMax, LogWorldMax, LargeTickStep,
        LargeTickValue
			);
		}
		#endregion

		#region public override IList<double> WorldToDisplay(IList<double> coordinates, double offset, bool round)
		public override IList<double> WorldToDisplay(IList<double> coordinates, double offset, bool round) {
			if (coordinates == null) {
				throw new ArgumentNullException("coordinates");
			}

			List<double> result = new List<double>(coordinates.Count);
			// Rounding is applied to the scaled distance before the offset and origin are added.
			Func<double, double> transform = round ? (Func<double, double>)Math.Round : a => a;
			// Display units per decade: with WorldMin 1, WorldMax 1000 and Length 300, the span is
			// 3 and the scale is 100. So 100 maps to Origin + offset + 200. A zero span maps every
			// value to Origin + offset. A coordinate of zero or less, or NaN bounds, gives NaN
			// results.
			double scale = LogWorldMax - LogWorldMin;
			scale = DoubleUtilities.IsZero(scale) ? 0 : Length / scale;

			offset += Origin;
			result.AddRange(coordinates.Select(coordinate => offset + transform((Math.Log10(coordinate) - LogWorldMin) * scale)));

			return result;
		}
		#endregion

		#region public override IList<double> DisplayToWorld(IList<double> coordinates, double offset)
		public override IList<double> DisplayToWorld(IList<double> coordinates, double offset) {
			if (coordinates == null) {
				throw new ArgumentNullException("coordinates");
			}

			List<double> result = new List<double>(coordinates.Count);
			double length = Length;
			double scale = LogWorldMax - LogWorldMin;
			// This is the inverse of WorldToDisplay: with the example above, position 200 past
			// Origin + offset gives 10^(0 + 200 * 0.01) = 100. A zero span or zero length maps
			// every position to 10^LogWorldMin.
			scale = DoubleUtilities.IsZero(scale) || DoubleUtilities.IsZero(length) ? 0 : scale / length;

			offset += Origin;
			result.AddRange(coordinates.Select(coordinate => Math.Pow(10, LogWorldMin + ((coordinate - offset) * scale))));

			return result;
		}
		#endregion

		#region protected override void DrawTickLabel(DrawingContext drawingContext, double position, Point point)
		protected override void DrawTickLabel(DrawingContext drawingContext, double position, Point point) {
			DrawLogTickLabel(drawingContext, position, point);
		}
		#endregion

		#region protected override Size CalculateTickLabelSize(double position)
		protected override Size CalculateTickLabelSize(double position) {
			return CalculateLogTickLabelSize(position);
		}
		#endregion

		#region protected override void OnWorldMinChanged()
		protected override void OnWorldMinChanged() {
			base.OnWorldMinChanged();

			// Values at or close to zero count as non-positive, so they leave the log bound NaN
			// instead of producing negative infinity.
			if (double.IsNaN(WorldMin) || DoubleUtilities.LessThanOrClose(WorldMin, 0)) {
				LogWorldMin = Double.NaN;
			}
			else {
				LogWorldMin = Math.Log10(WorldMin);
			}
		}
		#endregion

		#region protected override void OnWorldMaxChanged()
		protected override void OnWorldMaxChanged() {
			base.OnWorldMaxChanged();

			if (double.IsNaN(WorldMax) || DoubleUtilities.LessThanOrClose(WorldMax, 0)) {
				LogWorldMax = Double.NaN;
			}
			else {
				LogWorldMax = Math.Log10(WorldMax);
			}
		}
		#endregion
	}
}
