/*
 * Lists the four plot sides an axis can be placed on, plus None for no side.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum AxisOrientation
	{
		None,
		Left,
		Top,
		Right,
		Bottom
	}
}
