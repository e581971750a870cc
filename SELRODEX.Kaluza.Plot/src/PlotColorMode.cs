/*
 * Two plot coloring modes: Solid or Event.
 */
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
	public enum PlotColorMode
	{
		Solid,
		Event
	}
}
