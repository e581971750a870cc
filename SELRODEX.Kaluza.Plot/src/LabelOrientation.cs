/*
 * Places a label at the top or the bottom.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum LabelOrientation
	{
		Top,
		Bottom
	}
}
