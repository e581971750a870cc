using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using ResourcesWL = SELRODEX.Kaluza.UI.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Adds new container entry to the worklist.
    /// </summary>
    /// <remarks>Worklist holds a limited number of container protocol/data set.</remarks>
    [System.SerializableAttribute()]
    public class NewWorklistEntryAction : BaseAction
    {
        /// <summary>
        /// Container type - FCS, CFX, Panel.
        /// </summary>
        private ContainerType ContainerType;

        /// <summary>
        /// Runs New Worklist Entry Action.
        /// </summary>
        /// <param name="model">The analysis model.</param>
        /// <param name="presenter">The worklist presenter.</param>
        /// <param name="containerType">Container type - FCS, CFX, Panel.</param>
        public static void Execute(AnalysisModel model, WorklistPresenter presenter, ContainerType containerType)
        {
            if (model == null)
            {
                throw new System.ArgumentNullException("model");
            }
            if (presenter == null)
            {
                throw new System.ArgumentNullException("presenter");
            }
            // Equality with the maximum count is the only full condition checked here; reaching it
            // makes the command unavailable.
            if (model.Worklist.Count == Model.Worklist.GetMaximumCount(0))
            {
                throw new System.InvalidOperationException();
            }

            model.Execute(new NewWorklistEntryAction(new WorklistSelection(presenter, RibbonTabType.None), containerType));
        }

        private NewWorklistEntryAction(WorklistSelection selection, ContainerType containerType)
            : base(selection)
        {
            this.ContainerType = containerType;
        }

        /// <summary>
        /// Gets a description of the action.
        /// </summary>
        /// <remarks>
        /// The description may be an empty string.  The description must not be shadowed
        /// in derived classes because it is also used in overridden <c>Coallesce</c> methods
        /// to determine if the actions are equivalent.
        /// </remarks>
        public override string Description
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture, ResourcesWL.Worklist_ActionDescription_NewWorklistEntryAction, ContainerType.Description());
            }
        }

        /// <summary>
        /// Gets a value indicating whether action skips protocol synchronization.
        /// </summary>
        public override bool SkipsProtocolSynchronization
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether action has to sync latest protocol changes.
        /// </summary>
        public override bool ModifiesWorklistEntry
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="model">The <c>Model</c>.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when an error occurred.</exception>
        /// <exception cref="SELRODEX.Kaluza.Core.KaluzaException">Newly created entry rejected by model validator due to functional validation failure.</exception>
        protected override void Execute(IModel model)
        {
            AnalysisModel am = WorklistUtilities.GetAnalysisModel(model);

            // The selection is cleared before the entry is added so the new entry is the only
            // selected one afterwards.
            WorklistUtilities.ClearWorklistSelection(am);
            WorklistEntry newEntry = am.Worklist.AddNew();
            newEntry.IsSelected = true;
            // The new entry is flagged as modified at once so it counts as unsaved.
            newEntry.IsModified = true;
            // The protocol configuration is applied before the audit trail and link checks, which
            // read the protocol name and settings from the entry.
            WorklistUtilities.ApplyNewProtocolConfiguration(am, newEntry, this.ContainerType);

            // Add Audit Trail for New Document
            // Note that audit trail isn't supported for canned protocol so there should be no entry for it
            if (ProtocolLevelAuditTrail.IsAuditTrailSupported)
            {
                ProtocolLevelAuditTrail.AddAuditTrailForCreatingNewDocument(this.ContainerType, newEntry.Protocol.Name);
            }

            // update Linked protocol data, if 'Analysis' is required in the worklist entry
            LinkedCompensation.CheckLink(newEntry);
            // Both linked compensation and linked detector settings are checked against the
            // freshly configured entry.
            LinkedDetectorSettings.CheckLink(newEntry);
        }
    }
}
