/*
 * The four quadrants of a plot area, with None for no quadrant.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum Quadrant
	{
		None,
		TopLeft,
		TopRight,
		BottomLeft,
		BottomRight
	}
}
