/*
 * Returns a yes-or-no visibility decision from a statistics host's settings.
 */
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
	public delegate bool StatisticsVisibleReader(IStatisticsHost host);
}
