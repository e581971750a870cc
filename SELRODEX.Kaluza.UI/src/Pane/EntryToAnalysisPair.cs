using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Pane
{
    /// <summary>
    /// A single-stain control entry and its analysis on the compute engine.
    /// </summary>
    public class EntryToAnalysisPair : Pair<WorklistEntry, IComputeEngineAnalysis>
    {
        public EntryToAnalysisPair(WorklistEntry entry, IComputeEngineAnalysis analysis)
            : base(entry, analysis)
        {
        }
    }
}
