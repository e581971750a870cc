/*
 * Binds a new plot axis to its plot, so that each of the axis's four actions calls the plot's
 * matching core setter for parameter, angle, radius or transformation.
 */
namespace SELRODEX.Kaluza.Compute
{
    internal partial class ComputeEnginePlotAxis
    {
        internal ComputeEnginePlotAxis(ComputeEnginePlot plot)
        {
            _Plot = plot;
            _SetAxisParameterAction = plot.SetAxisParameterCore;
            _SetAxisAngleAction = plot.SetAxisAngleCore;
            _SetAxisRadiusAction = plot.SetAxisRadiusCore;
            _SetAxisTransformationAction = plot.SetAxisTransformationCore;
        }
    }
}
