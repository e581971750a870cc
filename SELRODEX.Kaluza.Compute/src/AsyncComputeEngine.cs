/*
 * Creates each analysis with the next id from a counter and keeps it in the engine's list. Opening
 * fills the information object with host details and allocates an unmanaged block the size of the
 * core handle.
 */
using System;
using System.Runtime.InteropServices;

namespace SELRODEX.Kaluza.Compute
{
    internal partial class AsyncComputeEngine
    {
        public virtual IComputeEngineAnalysis CreateAnalysis(int parameterCount, int maxEventCount)
        {
            CheckNotDisposed();
            // The post-increment hands out the counter's current value before advancing it, so
            // analyses of one engine get distinct ids.
            var analysis = new ComputeEngineAnalysis(this, _NextAnalysisId++, parameterCount, maxEventCount);
            _Analyses.Add(analysis);
            return analysis;
        }

        /// <summary>
        /// The engine computes on the host processor, whatever acceleration was asked for.
        /// </summary>
        private unsafe void OpenComputeEngineCore(object[] arguments)
        {
            var information = (ComputeEngineInformation)arguments[1];
            information.EngineType = ComputeEngineType.CPU;
            information.HardwareName = string.Format("Host ({0} processors)", Environment.ProcessorCount);
            information.DriverVersion = string.Empty;
            information.MinimumDriverVersion = string.Empty;
            _Core = (ComputeEngine.ICEComputeEngine*)Marshal.AllocHGlobal(sizeof(ComputeEngine.ICEComputeEngine));
        }
    }
}
