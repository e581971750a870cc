/*
 * A non-undoable action over a worklist selection whose Execute makes no model changes. The
 * constructor rejects a null selection with ArgumentException, and the description is a fixed
 * English string rather than a resource.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;

    using SELRODEX.Kaluza.Core;

    [Serializable]
    public class ForceSynchronization : BaseAction
    {
        public ForceSynchronization(WorklistModelSelection selection)
            : base(selection)
        {
            if (selection == null)
            {
                throw new ArgumentException("Selection must be non null", "selection");
            }
        }

        public override bool CanUndo
        {
            get
            {
                return false;
            }
        }

        public override string Description
        {
            get
            {
                return "Force protocol synchronization.";
            }
        }

        protected override void Execute(IModel model)
        {
        }
    }
}
