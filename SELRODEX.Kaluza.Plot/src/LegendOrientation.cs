/*
 * Two legend placements: Right or Bottom.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum LegendOrientation
	{
		Right,
		Bottom
	}
}
