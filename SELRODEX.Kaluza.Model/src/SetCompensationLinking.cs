/*
 * Turns compensation linking on or off for the worklist that owns the selected entry. The flag
 * given at construction chooses both the behaviour and whether the link or the unlink description
 * is returned.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;

    [Serializable]
    public class SetCompensationLinking : BaseAction
    {
        private bool LinkState;

        public SetCompensationLinking(WorklistModelSelection linkSource, bool linkItems)
            : base(linkSource)
        {
            this.LinkState = linkItems;
        }

        public override string Description
        {
            get
            {
                if (!this.LinkState)
                {
                    return Resources.UnlinkCompensationDescription;
                }

                return Resources.LinkCompensationDescription;
            }
        }

        public override bool ModifiesWorklistEntry
        {
            get
            {
                return false;
            }
        }

        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)base.Selection; }
        }

        protected override void Execute(IModel model)
        {
            if (this.LinkState)
            {
                // When linking, the owner flag is set before Update is given the selected entry's
                // protocol compensation; turning linking off only clears the flag.
                this.Selection.Entry.Owner.LinkCompensation = true;
                LinkedCompensation.Update(this.Selection.Entry.Protocol.Compensation);
            }
            else
            {
                this.Selection.Entry.Owner.LinkCompensation = false;
            }
        }
    }
}
