/*
 * Lists the clustering kinds: none, one-dimensional or two-dimensional.
 */
namespace SELRODEX.Kaluza.AutoClustering
{
	public enum EnumClusterType { None, OneDimension, TwoDimension };
}
