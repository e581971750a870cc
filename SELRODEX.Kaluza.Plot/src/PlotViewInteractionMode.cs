/*
 * A plot view runs either in Print mode or in Interactive mode.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum PlotViewInteractionMode
	{
		Print,
		Interactive
	}
}
