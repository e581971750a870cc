using System.Linq;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// A statistics row of a correlation plot: one analysis, with the value of each series in
	/// the column of that series. The statistics visitor writes the values in.
	/// </summary>
	public class CorrelationStatisticsRow : StatisticsRow
	{
		public CorrelationStatisticsRow(IStatisticsHost host) : base(host) { }

		/// <summary>
		/// Left empty: the values are read from the series of the plot, not from the row.
		/// </summary>
		public override void UpdateValues()
		{
		}

		internal override void UpdateRowProperties()
		{
			// With hiding on, a row without any series value is empty.
			IsHidden = Host.HideEmptyRows && Cells.Skip(1).All(cell => cell.Value == null);
		}
	}
}
