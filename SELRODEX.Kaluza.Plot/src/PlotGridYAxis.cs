/*
 * Which edge, Left or Right, the grid's Y axis uses.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum PlotGridYAxis
	{
		Left,
		Right
	}
}
