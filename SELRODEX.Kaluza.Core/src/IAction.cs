using System;

namespace SELRODEX.Kaluza.Core
{
    /// <summary>
    /// An operation that the model performs, and that it can undo by its snapshots.
    /// </summary>
    public interface IAction : IDisposable
    {
        string Description { get; }

        ISelection Selection { get; }

        bool CanUndo { get; }

        bool IsCanceled { get; set; }

        bool ModifiesWorklistEntry { get; }

        bool ModifyWorklistEntryIgnoresActionSelection { get; }

        bool SkipsProtocolSynchronization { get; }

        void Perform(IModel model);

        bool Coalesce(IAction action);
    }
}
