/*
 * Base for batch actions: the presenter is wrapped in a new BatchSelection, which subclasses read
 * back as their selection. Each such action reports itself as neither undoable nor modifying a
 * worklist entry.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.LIS;
using SELRODEX.Kaluza.UI.Worklist;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    [Serializable()]
    public abstract class BaseBatchAction : BaseAction
    {
        protected BaseBatchAction(BatchPresenter presenter)
            : base(new BatchSelection(presenter))
        {
        }

        public override bool CanUndo
        {
            get { return false; }
        }

        public override bool ModifiesWorklistEntry
        {
            get { return false; }
        }
    }
}
