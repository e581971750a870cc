using System;
using System.Linq;
using SELRODEX.Kaluza.Compute;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Works out the value of one cell of a statistics row: value columns read the computed
	/// statistics, other columns keep what the row holds. A cell marked in error shows the error
	/// value.
	/// </summary>
	internal sealed class EvaluateStatisticsColumnVisitor : IStatisticsColumnVisitor
	{
		private readonly StatisticsRow _Row;
		private readonly IComputeEngineStatisticsValues _XValues;
		private readonly IComputeEngineStatisticsValues _YValues;

		public EvaluateStatisticsColumnVisitor(StatisticsRow row, IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues)
		{
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}
			_Row = row;
			_XValues = xValues;
			_YValues = yValues;
		}

		/// <summary>
		/// For a legend row, whose value columns read its list of gate statistics.
		/// </summary>
		public EvaluateStatisticsColumnVisitor(LegendStatisticsRow row)
			: this(row, null, null)
		{
		}

		public object Value { get; private set; }

		public bool IsError { get; private set; }

		public void Visit(FormattedStatisticsColumn column)
		{
			KeepCell(column);
		}

		public void Visit(StatisticsColumn column)
		{
			KeepCell(column);
		}

		public void Visit(StatisticsValueColumn column)
		{
			StatisticsCell cell = GetCell(column);
			if (cell != null && cell.IsError)
			{
				Value = PlotConstants.ErrorValue;
				IsError = true;
				return;
			}
			var legendRow = _Row as LegendStatisticsRow;
			Value = legendRow != null ? column.GetValue(legendRow.GateStatisticsValuesList) : column.GetValue(_XValues, _YValues);
			IsError = false;
		}

		private void KeepCell(StatisticsColumn column)
		{
			StatisticsCell cell = GetCell(column);
			Value = cell == null ? null : cell.Value;
			IsError = cell != null && cell.IsError;
		}

		private StatisticsCell GetCell(StatisticsColumn column)
		{
			return _Row.Cells.FirstOrDefault(cell => ReferenceEquals(cell.Column, column));
		}
	}
}
