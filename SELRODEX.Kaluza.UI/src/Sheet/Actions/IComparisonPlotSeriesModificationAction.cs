using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// An action that changes one series of a comparison plot; it merges into the previous action
    /// on the same series unless it starts a new interaction.
    /// </summary>
    public interface IComparisonPlotSeriesModificationAction : IAction
    {
        bool StartsNewInteraction { get; }
    }
}
