/*
 * Binds a new gate axis to its gate, so that each of the axis's four actions calls the gate's
 * matching core setter for parameter, angle, radius or transformation.
 */
namespace SELRODEX.Kaluza.Compute
{
    internal partial class ComputeEngineGateAxis
    {
        internal ComputeEngineGateAxis(ComputeEngineGate gate)
        {
            _Gate = gate;
            _SetAxisParameterAction = gate.SetAxisParameterCore;
            _SetAxisAngleAction = gate.SetAxisAngleCore;
            _SetAxisRadiusAction = gate.SetAxisRadiusCore;
            _SetAxisTransformationAction = gate.SetAxisTransformationCore;
        }
    }
}
