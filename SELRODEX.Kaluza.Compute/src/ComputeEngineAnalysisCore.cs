/*
 * Allocates and frees the analysis's unmanaged core block, and exposes the data set that stores
 * appended rows and the protocol that is told of them.
 */
using System.Runtime.InteropServices;

namespace SELRODEX.Kaluza.Compute
{
    internal partial class ComputeEngineAnalysis
    {
        internal ComputeEngineDataSet DataSetCore
        {
            get { return _DataSet; }
        }

        internal ComputeEngineProtocol ProtocolCore
        {
            get { return _Protocol; }
        }

        private unsafe void CreateAnalysisCore(object[] arguments)
        {
            _Core = (ComputeEngine.ICEProtocol*)Marshal.AllocHGlobal(sizeof(ComputeEngine.ICEProtocol));
        }

        private unsafe void DeleteAnalysisCore(object[] arguments)
        {
            if (_Core != null)
            {
                Marshal.FreeHGlobal((System.IntPtr)_Core);
                // Clearing the pointer makes a second delete do nothing and makes AppendDataCore
                // drop any rows that arrive afterwards.
                _Core = null;
            }
        }

        /// <summary>
        /// Frees the slot AppendData took, stores the rows and marks every item for an update.
        /// </summary>
        private unsafe void AppendDataCore(object[] arguments)
        {
            // Released before the null check, so the slot is returned even when the analysis is
            // already deleted.
            _AppendDataSemaphore.Release(1);
            if (_Core == null)
            {
                return;
            }

            _DataSet.AppendCore((float[,])arguments[0]);
            _Protocol.OnDataAppended();
            SetUpdateRequired();
        }
    }
}
