using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// An action that changes an item drawn on a plot; it merges into the action that created the
    /// item unless it starts a new interaction.
    /// </summary>
    public interface IPlotItemModificationAction : IAction
    {
        bool StartsNewInteraction { get; }
    }
}
