/*
 * Reports which part of a legend a hit test landed on: None, Color or Label.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum HitLegendLocation
	{
		None,
		Color,
		Label
	}
}
