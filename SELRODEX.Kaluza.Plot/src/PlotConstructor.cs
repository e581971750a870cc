/*
 * An internal callback with no access modifier that receives the PlotSurface it works on.
 */
using SELRODEX.Kaluza.Compute;

namespace SELRODEX.Kaluza.Plot
{
	delegate void PlotConstructor( PlotSurface plotSurface );
}
