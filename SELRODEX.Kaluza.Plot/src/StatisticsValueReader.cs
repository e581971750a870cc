/*
 * Reads one statistic value from paired X and Y compute engine statistics values.
 */
using SELRODEX.Kaluza.Compute;

namespace SELRODEX.Kaluza.Plot
{
	public delegate object StatisticsValueReader(IComputeEngineStatisticsValues xValues, IComputeEngineStatisticsValues yValues);
}
