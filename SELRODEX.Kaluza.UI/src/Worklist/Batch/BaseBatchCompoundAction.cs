/*
 * Base for batch compound actions: the description is passed to CompoundAction, and by default the
 * action reports that it cannot be undone and does not modify a worklist entry.
 */
using System;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    [Serializable()]
    public abstract class BaseBatchCompoundAction : CompoundAction
    {
        protected BaseBatchCompoundAction(string description)
            : base(description)
        {
        }

        public override bool ModifiesWorklistEntry
        {
            get { return false; }
        }

        public override bool CanUndo
        {
            get { return false; }
        }
    }
}
