/*
 * Selects what a density image shows: Density, Outliers, or None.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum DensityImageMode
	{
		Density,
		Outliers,
		None
	}
}
