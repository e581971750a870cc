/*
 * Reads one legend statistic from a list of gate statistics values, given a parameter name, a
 * scale and a correlation statistic type.
 */
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plot
{
	public delegate object LegendStatisticsValueReader(IList<GateStatisticsValues> values, string ParameterName, Scale scale, CorrelationStatistic statType);
}
