/*
 * Base row for population statistics: it ties a row to an analysis id and reaches its fixed cells
 * by position, with count at 1, % total at 2, % gated at 3, grandparent % gated at 4 and logic in
 * the last cell.
 */
namespace SELRODEX.Kaluza.Plot
{
	public abstract class PopulationStatisticsRow : StatisticsRow
	{
		private int? _AnalysisId;

		public int? AnalysisId
		{
			get
			{
				return _AnalysisId;
			}
			set
			{
				int? analysisId = _AnalysisId;
				int? newAnalysisId = value;
				// Assigning the same id, or null over null, does nothing. Any other change clears
				// the row first, which for gate rows also deletes their engine statistics.
				if (((analysisId.GetValueOrDefault() == newAnalysisId.GetValueOrDefault()) & (analysisId.HasValue == newAnalysisId.HasValue)))
				{
					return;
				}
				this.ClearValues();
				_AnalysisId = value;
			}
		}

		public StatisticsCell Count
		{
			get
			{
				return base.Cells[1];
			}
		}

		public StatisticsCell PctTotal
		{
			get
			{
				return base.Cells[2];
			}
		}

		public StatisticsCell PctGated
		{
			get
			{
				return base.Cells[3];
			}
		}

		public StatisticsCell GptPctGated
		{
			get
			{
				return base.Cells[4];
			}
		}

		public StatisticsCell Logic
		{
			get
			{
				return base.Cells[base.Cells.Count - 1];
			}
		}

		protected PopulationStatisticsRow(IStatisticsHost host) : base(host)
		{
		}
	}
}
