/*
 * Which edge, Bottom or Top, the grid's X axis uses.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum PlotGridXAxis
	{
		Bottom,
		Top
	}
}
