/*
 * Produces a string from a statistics host, and is told whether the output is for export.
 */
namespace SELRODEX.Kaluza.Plot
{
	public delegate string StatisticsFormatProvider(IStatisticsHost host, bool isExport);
}
