/*
 * Bit flags for gate statistics, so the values combine: Count|PctTotal is 5, and None (0) means no
 * statistic is set.
 */
using System;

namespace SELRODEX.Kaluza.Plot
{
	[Flags]
	public enum PlotGateStatistic
	{
		None = 0,
		Count = 0x1,
		PctGated = 0x2,
		PctTotal = 0x4
	}
}
