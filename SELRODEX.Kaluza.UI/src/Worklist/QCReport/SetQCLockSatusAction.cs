/*
 * Locks or unlocks QC report entries as one model action. For each changed entry, the lock flag is
 * written to the wrapper, to the wrapper's data set and to the matching child of the first
 * worklist entry, and the locking user is recorded when known. Unlocking flags QC sheet items for
 * recomputation and gives each unlocked child an unlocked protocol, applied at once when that
 * child is selected. Locking drops unlocked protocols that no longer differ from the current or
 * template protocol. When the protocol-level audit trail is supported, the names of changed data
 * sets are recorded in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Entities.UserMgnt;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{

    [Serializable]
    public class SetQCLockSatusAction : BaseAction
    {

        /// <summary>
        /// The model whose first worklist entry owns the children that the wrappers' 1-based
        /// IndexString values address.
        /// </summary>
        [NonSerialized]
        private AnalysisModel Model;
        /// <summary>
        /// Provides the selection state of protocols
        /// that have been provided as input to the compute process
        /// </summary>
        [NonSerialized]
        private List<QCReportEntryWrapper> QCWrapperList;

        /// <summary>
        /// LockStatusValue indicates whether we want to remain locked or pending state.
        /// </summary>
        [NonSerialized]
        private bool LockStatusValue;
        private ContainerType ContainerType;

        /// <summary>
        /// entryList must not be null, since its Count is read. An empty list returns false without
        /// executing anything; otherwise the action runs and true is returned.
        /// </summary>
        public static bool Execute(AnalysisModel model, List<QCReportEntryWrapper> entryList, bool newValue)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            if (entryList.Count == 0)
            {
                return false; // early exit
            }

            model.Execute(new SetQCLockSatusAction(model, entryList, newValue));
            return true;
        }

        /// <summary>
        /// Locks every entry of qcInputList that is not yet locked. Returns false and executes
        /// nothing when all entries are locked or the collection is empty.
        /// </summary>
        public static bool Execute(AnalysisModel model, QCReportEntryWrapperCollection qcInputList)
        {
            if (model == null)
                throw new ArgumentNullException("model");

            List<QCReportEntryWrapper> filterList = new List<QCReportEntryWrapper>();

            foreach (QCReportEntryWrapper entry in qcInputList)
            {
                if (entry.IsLocked == false)
                {
                    filterList.Add(entry);
                }
            }

            if (filterList.Count == 0)
            {
                return false; // early exit
            }

            // Lock selected Qc data
            model.Execute(new SetQCLockSatusAction(model, filterList, true));
            return true;
        }

        /// <summary>
        /// Both audit helpers delegate only when the protocol-level audit trail is supported, and
        /// do nothing otherwise.
        /// </summary>
        public static void OutputAuditTrailForDataSet()
        {
            if (ProtocolLevelAuditTrail.IsAuditTrailSupported)
            {
                ProtocolLevelAuditTrail.OutputAuditTrailForDataSet();
            }
        }

        public static void ClearAuditTrailForDataSet()
        {
            if (ProtocolLevelAuditTrail.IsAuditTrailSupported)
            {
                ProtocolLevelAuditTrail.ClearAuditTrailForDataSet();
            }
        }

        public SetQCLockSatusAction(AnalysisModel model, List<QCReportEntryWrapper> entry, bool newValue)
        {
            Model = model;
            QCWrapperList = entry;
            LockStatusValue = newValue;

        }

        public override string Description
        {
            get
            {
                return String.Format(
                    System.Globalization.CultureInfo.CurrentCulture,
                    Properties.Resources.Worklist_ActionDescription_CreateContainerFromSelected,
                    ContainerType.Description());
            }
        }

        public override bool ModifyWorklistEntryIgnoresActionSelection
        {
            get
            {
                return true;
            }
        }

        protected override void Execute(IModel model)
        {
            var loginUserId = string.Empty;
            bool isOneOfListPendingSelected = false;

            // In Analysis mode, loginUserId stays empty, so no owner is recorded and no ownership
            // rule applies. In other modes, an unlock by a user whose first role is named Operator
            // may change only entries with no lock owner or owned by that user. First() requires
            // the user to have at least one role.
            if (ApplicationMode.CurrentMode != KaluzaModes.Analysis)
            {
                var user = UserSession.CurrentLoginUser;
                loginUserId = user.Id;

                if (!LockStatusValue && user.Roles.First().Name.Equals("Operator"))
                {
                    isOneOfListPendingSelected = true;
                }
            }

            List<string> auditTrailAddedList = new List<string>();
            foreach (QCReportEntryWrapper qcInput in QCWrapperList)
            {
                // Entries already in the requested state are skipped, so they get no audit record.
                if (qcInput.IsLocked != LockStatusValue)
                {
                    if (!isOneOfListPendingSelected ||
                        string.IsNullOrEmpty(qcInput.Entry.DataSet.LockedUserId) ||
                        qcInput.Entry.DataSet.LockedUserId.Equals(loginUserId))
                    {
                        qcInput.Entry.DataSet.IsQCLocked = LockStatusValue;
                        qcInput.IsLocked = LockStatusValue;

                        // Save Lock of QC worklist
                        int selectedindex = Int16.Parse(qcInput.IndexString) - 1;
                        // IndexString is a 1-based position, so "3" addresses child 2 of the first
                        // worklist entry.
                        var selectWorklistEntryInQc = Model.Worklist[0].Children[selectedindex];
                        selectWorklistEntryInQc.DataSet.IsQCLocked = LockStatusValue;
                        // The owner is written only when locking. Unlocking leaves LockedUserId as
                        // it was, and that value is what the Operator check above reads on later
                        // unlocks.
                        if (LockStatusValue && !string.IsNullOrEmpty(loginUserId))
                        {
                            selectWorklistEntryInQc.DataSet.LockedUserId = loginUserId;
                            qcInput.Entry.DataSet.LockedUserId = loginUserId;
                        }
                        if (ProtocolLevelAuditTrail.IsAuditTrailSupported)
                        {
                            auditTrailAddedList.Add(selectWorklistEntryInQc.DataSet.Name);
                        }
                    }
                }
            }

            //  Update UnlockedProtocol value of compute setting
            if (!LockStatusValue)
            {
                // Update all QC Plot sheet
                UpdateAllLJPlotStatisticsComputeFlag();

                // Process selected one only.
                foreach (QCReportEntryWrapper qcInput in QCWrapperList)
                {
                    // Entries left locked above, for ownership, keep their protocol; ones that
                    // were unlocked already still pass here.
                    if (qcInput.IsLocked)
                        continue;
                    // An entry whose child has no unlocked protocol gets one, built from its
                    // template protocol and the current worklist protocol.
                    int selectedindex = Convert.ToInt32(qcInput.IndexString) - 1;

                    var selectedSheet = Model.Worklist[0].Protocol.DataSetRefs.Find(selectedindex);

                    var qcPlotSheets = this.Model.Worklist[0].Protocol.Sheets.Where(s => s.IsQCPlotSheet);

                    // Captures the position of the selected sheet, so SetCurrentProtocol below
                    // keeps the user on the same sheet index.
                    int currentSheetIndex = Model.Worklist[0].Protocol.Sheets.FirstIndex(s => s.Equals(Model.Worklist[0].Protocol.Sheets.SelectedSheet));

                    if (this.Model.Worklist[0].Children[selectedindex].UnLockedProtocol == null)
                    {
                        var templateProtocol = this.Model.Worklist[0].GetTemplateProtocol(Model.Worklist[0].Children[selectedindex]);
                        Model.Worklist[0].Children[selectedindex].CreateUnLockedProtocol(templateProtocol, Model.Worklist[0].Protocol);
                    }

                    // Only the child currently selected in the worklist has its unlocked protocol
                    // applied to the editing protocol, together with the QC plot sheets. Other
                    // children keep theirs stored until they are selected.
                    if (Model.Worklist[0].Children.SelectedEntryIndex == selectedindex)
                    {
                        // Apply the unlocked protocol once in the current editing protocol
                        Model.Worklist[0].SetCurrentProtocol(
                            Model.Worklist[0].Children[selectedindex].UnLockedProtocol,
                            Model.Worklist[0].Protocol,
                            qcPlotSheets,
                            currentSheetIndex);
                    }
                }
            }
            else
            {
                // LockStatusValue is true, unlocked protocol needs to be released.
                foreach (QCReportEntryWrapper qcInput in QCWrapperList)
                {
                    // Unlike the unlock branch, this processes every listed entry, including ones
                    // already locked or skipped above.
                    int selectedindex = Int16.Parse(qcInput.IndexString) - 1;
                    var entry = Model.Worklist[0].Children[selectedindex];

                    ProcessProtocolChanged(entry);
                }
            }

            // One audit record covers all changed data sets, with separate record kinds for lock
            // and unlock.
            if (auditTrailAddedList.Count() > 0 && ProtocolLevelAuditTrail.IsAuditTrailSupported)
            {
                if (LockStatusValue)
                {
                    ProtocolLevelAuditTrail.AddAuditTrailForLockDataSet(auditTrailAddedList);
                }
                else
                {
                    ProtocolLevelAuditTrail.AddAuditTrailForUnLockDataSet(auditTrailAddedList);
                }
            }
        }

        /// <summary>
        /// Decides whether an entry's unlocked protocol is still needed. For a selected entry, the
        /// current worklist protocol without QC sheets is compared with it. If they match and the
        /// template protocol matches too, the unlocked protocol is cleared; if they differ, the
        /// current protocol is copied into it so edits made while selected are kept. For an
        /// unselected entry, it is cleared only when it equals the template protocol.
        /// </summary>
        private void ProcessProtocolChanged(WorklistEntry entry)
        {
            if (entry.UnLockedProtocol != null)
            {
                if (entry.IsSelected)
                {
                    var protocol = this.Model.Worklist[0].CreateProtocolWithoutQCSheet(
                        this.Model.Worklist[0].Protocol,
                        entry);

                    if (!WorklistEntry.ProtocolIsChanged(protocol, entry.UnLockedProtocol))
                    {
                        var templateProtocol = this.Model.Worklist[0].GetTemplateProtocol(entry);

                        if (!WorklistEntry.ProtocolIsChanged(templateProtocol, entry.UnLockedProtocol))
                        {
                            entry.ClearUnLockedProtocol();
                        }
                    }
                    else
                    {
                        if (entry.IsSelected)
                        {
                            // Update UnLockedProtocol when there is any compute setting changing in locking or pending state.
                            protocol.CopyTo(entry.UnLockedProtocol);
                        }
                    }
                }
                else
                {
                    var templateProtocol = this.Model.Worklist[0].GetTemplateProtocol(entry);
                    if (!WorklistEntry.ProtocolIsChanged(templateProtocol, entry.UnLockedProtocol))
                    {
                        entry.ClearUnLockedProtocol();
                    }
                }
            }
        }

        /// <summary>
        /// Sets UpdateComputeIsRequired on every QCSheetItem of every sheet that is not a QC
        /// template plot sheet, so those statistics are recomputed after an unlock.
        /// </summary>
        private void UpdateAllLJPlotStatisticsComputeFlag()
        {
            foreach (var sheet in Model.Worklist[0].Protocol.Sheets)
            {
                if (!sheet.IsQCTemplatePlotSheet)
                {
                    foreach (SheetItemNode node in sheet)
                    {
                        // if template compute were the same.
                        // it would reduce computing, but GUI would not reconstruct
                        if (node.Item is QCSheetItem)
                        {
                            var item = node.Item as QCSheetItem;
                            item.UpdateComputeIsRequired = true;
                        }
                    }
                }
            }
        }
    }
}
