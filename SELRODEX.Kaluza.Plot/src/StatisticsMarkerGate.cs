/*
 * Keeps at most one compute-engine range gate, tracked by its analysis id and engine id, and
 * rebuilds it from a marker. Update reuses the held gate when its analysis and type still match;
 * otherwise it deletes the gate and creates a new one. It then sets the input gate, axis, clamp
 * and marker range, and returns the gate id. A null marker, an invalid axis or an invalid input
 * gate deletes the held gate and returns null. Engine failures also delete it and are then
 * rethrown.
 */
using System;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
    public class StatisticsMarkerGate
    {
        private int? _AnalysisId;
        private int? _EngineId;

        public int? Update(MarkerGate markerGate, OverlayParameter parameter)
        {
            if (markerGate != null)
            {
                try
                {
					if (parameter.AxisParameter.IsValid(parameter.AnalysisId)
	                    && ComputedPlot.IsValidGateId(parameter.AnalysisId, parameter.Gate))
	                {
	                    IComputeEngineGate gate = ConstructEngineGate(parameter.AnalysisId, ComputeEngineGateType.Range,
	                                                                  parameter.Gate);
	                    parameter.AxisParameter.UpdateAxis(gate, 0);
	                    // Clamped to the axis as a linear gate is, so a marker at an edge takes the
	                    // events that the histogram draws in its edge bin.
	                    gate.SetClamp((float)Constants.MinimumLogicalValue, (float)Constants.MaximumLogicalValue - 1, float.MinValue, float.MaxValue);
	                    // The range is ordered whatever direction the marker was drawn in: X0 300
	                    // and X1 120 give a range from 120 to 300.
	                    gate.SetGeometry(Math.Min(markerGate.X0, markerGate.X1),
	                                     Math.Max(markerGate.X0, markerGate.X1));
	                    return gate.Id;
	                }
                }
                catch (ComputeEngineException)
                {
                    Clear();
                    // The held gate is deleted before rethrowing, so a failed update leaves no
                    // partly configured gate behind.
                    throw;
                }
            }

            Clear();
            return null;
        }

        private IComputeEngineGate ConstructEngineGate(int? analysisId, ComputeEngineGateType gateType, int? inputGate)
        {
            IComputeEngineGate gate = ComputedPlot.GetGate(_AnalysisId, _EngineId);
            // The held gate is reused only if it still exists, is of the requested type and
            // belongs to the same analysis; any difference causes it to be deleted and recreated.
            if (!_AnalysisId.HasValue || gate == null || gate.GateType != gateType || _AnalysisId.Value != analysisId.Value)
            {
                Clear();
                gate = ComputedPlot.CreateGate(analysisId, gateType, true);
                if (gate == null)
                    throw new InvalidOperationException();
                gate.IsColorPrecedenceEnabled = false;

                _EngineId = gate.Id;
                _AnalysisId = analysisId;
            }

            // The input gate is reapplied on every update, including when the held gate is reused.
            gate.SetBaseGate(inputGate.Value);
            return gate;
        }

        public void Clear()
        {
            // Called even when no gate is held, in which case both ids passed are null.
            ComputedPlot.DeleteGate(_AnalysisId, _EngineId);
            _AnalysisId = null;
            _EngineId = null;
        }
    }
}
