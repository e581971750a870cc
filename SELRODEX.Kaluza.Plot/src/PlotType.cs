/*
 * Lists the plot kinds. Undefined comes first, so it is zero and the enum's default value.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum PlotType
	{
		Undefined,
		Histogram,
		Scatter,
		Density,
		Radar,
		Tree,
		Overlay,
		Overlay_2D,
		Overlay_Density,
		Information,
        InformationEx,
        Legend,
		Correlation,
		CellCycle,
		LeveyJennings
	}
}
