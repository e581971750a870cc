/*
 * Three horizontal alignment choices for a column's contents: left, center or right.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum ColumnJustification
	{
		Left,
		Center,
		Right
	}
}
