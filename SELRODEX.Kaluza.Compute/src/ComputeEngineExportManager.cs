using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// Hands the rows of an export to the caller's exporter in blocks, on the engine thread.
    /// </summary>
    internal class ComputeEngineExportManager
    {
        private const int BlockSize = 65536;
        private readonly Func<float[,], bool> _Exporter;

        internal ComputeEngineExportManager(Func<float[,], bool> exporter)
        {
            _Exporter = exporter;
        }

        /// <summary>
        /// Exports the events of the gate (every event for Ungated), compensated as the engine
        /// computes on them, or else with no compensation of the protocol's. Returns false when
        /// the exporter asked to stop.
        /// </summary>
        internal bool ExportData(ComputeEngineAnalysis analysis, int gateId, bool compensated)
        {
            var gating = analysis.ProtocolCore.CreateGating();
            var events = compensated ? gating.Events : analysis.DataSetCore.GetEvents(null);
            int columns = analysis.DataSetCore.ParameterCount;
            var rows = new List<float[]>(BlockSize);
            for (int i = 0; i <= events.Count; i++)
            {
                if (i < events.Count && gating.Contains(gateId, i))
                {
                    rows.Add(events[i]);
                }

                if (rows.Count == BlockSize || (i == events.Count && rows.Count > 0))
                {
                    var block = new float[rows.Count, columns];
                    for (int j = 0; j < rows.Count; j++)
                    {
                        for (int k = 0; k < columns; k++)
                        {
                            block[j, k] = rows[j][k];
                        }
                    }

                    rows.Clear();
                    if (!_Exporter(block))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
