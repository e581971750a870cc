/*
 * The kinds of handle a plot element can expose, from Center and Label through ScaleVertex and
 * ScaleEdge.
 */
namespace SELRODEX.Kaluza.Plot
{
	public enum PlotElementHandleType
	{
		Center,
		Label,
		Vertex,
		Edge,
		Intersection,
		Bar,
		Pivot,
		ScaleVertex,
		ScaleEdge
	}
}
