/*
 * Grid density choice for a plot: None, Coarse or Fine.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum PlotGridType
	{
		None,
		Coarse,
		Fine
	}
}
