/*
 * Turns detector settings linking on or off for the worklist that owns the selected entry. The
 * flag captured at construction chooses both the behaviour and the description that is returned.
 */
namespace SELRODEX.Kaluza.Model
{
    using System;

    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model.Properties;

    [Serializable]
    public class SetDetectorSettingsLinking : BaseAction
    {
        private bool LinkState;

        public SetDetectorSettingsLinking(WorklistModelSelection source, bool isLinked)
            : base(source)
        {
            this.LinkState = isLinked;
        }

        public override string Description
        {
            get
            {
                if (!this.LinkState)
                {
                    return Resources.UnlinkSettingsDescription;
                }

                return Resources.LinkSettingsDescription;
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
                // When linking, the owner flag is set first and then LinkedDetectorSettings.Update
                // is given the selected entry; unlinking only clears the flag.
                this.Selection.Entry.Owner.LinkSettings = true;
                LinkedDetectorSettings.Update(this.Selection.Entry);
            }
            else
            {
                this.Selection.Entry.Owner.LinkSettings = false;
            }
        }
    }
}
