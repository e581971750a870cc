using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// The model of a model-view-presenter triad: it runs actions, keeps their undo and redo
    /// history and tells its listeners when it changes.
    /// </summary>
    public interface IModel
    {
        void Execute(IAction action);

        void Execute(IAction action, bool clearRedo);

        bool CanUndo();

        void Undo();

        bool CanRedo();

        void Redo();

        void PerformChange(ModelChangedEventArgs e);

        bool ShouldPerformAfterExecute { get; set; }

        event EventHandler<ModelChangedEventArgs> Changed;

        event EventHandler AfterChanged;

        event EventHandler<LowMemoryResourcesEventArgs> LowMemoryResources;
    }
}
