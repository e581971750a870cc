/*
 * Reports which title part a hit test landed on: None, DataSet, Gate or Value.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum HitTitleLocation
	{
		None,
		DataSet,
		Gate,
		Value
	}
}
