/*
 * A no-op action: it passes no selection to the base class, cannot be undone, has an empty
 * description, and its Execute makes no model change.
 */
namespace SELRODEX.Kaluza.Model.Actions
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;

    [Serializable]
    public class RefreshAction : BaseAction
    {
        public RefreshAction() : base(null)
        {
        }

        public override bool CanUndo
        {
            get
            {
                return false;
            }
        }

        protected override void Execute(IModel model)
        {
        }

        public override string Description
        {
            get { return string.Empty; }
        }
    }
}
