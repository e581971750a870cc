using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities.AuditTrail;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;


namespace SELRODEX.Kaluza.UI.Worklist
{
    [Serializable]
    public class CreateContainerFromSelectedAction : BaseAction
    {
        #region Fields

        readonly ContainerType ContainerType;
        
        #endregion Fields

        #region Interface
        #region Public

        public static void Execute(AnalysisModel model, WorklistPresenter presenter, ContainerType containerType)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }
            // Only Matrix and Composite containers can be built from a selection, and the
            // selection must be protocols only.
            if (containerType != ContainerType.Matrix && containerType != ContainerType.Composite)
            {
                throw new InvalidOperationException();      // Command should have been disabled if desired containerType not valid.
            }
            if (model.Worklist.SelectedEntryCount == 0)
            {
                throw new InvalidOperationException();      // Command should have been disabled if the selection has already been emptied out.
            }
            if (WorklistUtilities.FindSelectionType(model.Worklist.SelectedEntries) != ListContent.ProtocolOnly)
            {
                throw new InvalidOperationException();      // Command should have been disabled if there is something other than Protocol(s) selected.
            }

            model.Execute(new CreateContainerFromSelectedAction(new WorklistSelection(presenter, RibbonTabType.None), containerType));
        }

        #endregion Public 

        #endregion Interface

        #region Implementation
        #region Construction

        private CreateContainerFromSelectedAction(WorklistSelection selection, ContainerType containerType)
            : base(selection)
        {
            ContainerType = containerType;
        }

        public override string Description
        {
            get { return string.Format(CultureInfo.CurrentCulture, Resources.Worklist_ActionDescription_CreateContainerFromSelected, ContainerType.Description()); }
        }

        /// <summary>
        /// When the Add Folder/Matrix/Compensation Matrix from Selected operation finishes, all of the child 
        /// WorklistEntrys that joined together for the new Container will be converted to a new WorklistEntry,
        /// so any controller should ignore the Selected states of all of the WorklistEntry items.
        /// </summary>
        public override bool ModifyWorklistEntryIgnoresActionSelection
        {
            get
            {
                return true;
            }
        }
        #endregion Construction

        #region Methods 
        #region Protected

        /// <summary>
        /// Perform the Action of joining the Selected OBJECTS together by creating a new Container OBJECT.
        /// </summary>
        protected override void Execute(IModel model)
        {
            Execute(WorklistUtilities.GetAnalysisModel(model));
        }

        #endregion Protected

        #region Private
        private void Execute(AnalysisModel model)
        {
            // The Analysis scope is disposed when the grouping finishes, even if a step throws.
            using (Analysis a = new Analysis(model))
            {
                WorklistEntry newContainer = a.Worklist.AddNew();
                WorklistUtilities.ApplyNewProtocolConfiguration(model, newContainer, ContainerType);
                // ApplyNewProtocolConfiguration adds a sample child; removing it leaves the
                // container holding only the selected entries.
                newContainer.Children.Clear();                                          // Clear out the sample that got added when ApplyNewProtocolConfiguration() was called.
                if (ContainerType == ContainerType.Matrix)
                {
                    newContainer.Protocol.ClearProtocolContent(true);   // Should not have any children at this point, so should not be too time consuming to remove their corresponding Worklist Analysis Sheet(s).
                }

                // Indexes are taken before any deletion, so they still point at the original
                // entries while they are copied in.
                IList<int> selectedIndexes = WorklistUtilities.GetSelectedIndexes(model.Worklist);
                foreach (int i in selectedIndexes)
                {
                    WorklistEntry newChild = newContainer.Children.AddNew();
                    // The child just added is at Count - 1, so each selected entry fills the slot
                    // created for it.
                    WorklistUtilities.ReplaceChildWorklistUnit(model.Worklist[i], newContainer, newContainer.Children.Count - 1, WorklistUnit.Analysis,
                                                                                ContainerType == ContainerType.Matrix, true);
                    // Only the first child ends up selected; with three selected entries, children
                    // 0, 1, 2 get true, false, false.
                    newChild.IsSelected = newContainer.Children.Count == 1;
                    newChild.Protocol.CurrentMode = newContainer.Protocol.CurrentMode;
                }

                if (ContainerType == ContainerType.Composite)
                {
                    foreach (WorklistEntry child in newContainer.Children)
                    {
                        child.Protocol.Compensation.Clear();            // The Ribbon's IsEnabled() disallows Create Composite if all of its children do not have no Compensation. So this operation is just taking any remaining precautions to make sure Compensation is cleaned up.
                    }
                }

                // Since Protocol focus has now moved to the new Matrix worklist entry, it
                // should be checked for any Worklist Analysis sheets.  If the protocol does not hold
                // any sheets then we must create a default one.
                if (ContainerType == ContainerType.Matrix && newContainer.Protocol.Sheets.Count == 0)
                {
                    newContainer.Protocol.Sheets.AddNewPlotSheet(CommonExtensionMethods.MakeUniqueSheetName(
                                                                         newContainer.Protocol.Sheets, SheetType.Plot));
                }

                // Delete the originals first, clear the selection, then append the container at
                // the end of the now shorter worklist.
                WorklistUtilities.DoDelete(model, selectedIndexes);
                WorklistUtilities.ClearWorklistSelection(model);
                WorklistUtilities.DoInsert(model, newContainer, model.Worklist.Count, true);

                // The audit entry is written only after the container has been inserted.
                if (ProtocolLevelAuditTrail.IsAuditTrailSupported)
                {
                    ProtocolLevelAuditTrail.AddAuditTrailForCreatingNewDocument(ContainerType, newContainer.Protocol.Name);
                }
            }
        }
        #endregion Private 

        #endregion Methods

        #endregion Implementation
    }
}
