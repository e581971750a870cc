using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;

using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.LIS;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Utilities routines for use with IModel implementions for worklist related actions
    /// </summary>
    public static class WorklistUtilities
    {
        /// <summary>
        /// Maximum number of top-level entries (level 0). FindLocations also uses it as the top of
        /// the location cycle.
        /// </summary>
        public static readonly int WorklistMax = Model.Worklist.GetMaximumCount(0);
        /// <summary>
        /// Maximum number of children in a container entry (level 1).
        /// </summary>
        public static readonly int ContainerMax = Model.Worklist.GetMaximumCount(1);

        /// <summary>
        /// Check whether any entry in the given model has been modified
        /// </summary>
        /// <param name="model">Analaysis Model</param>
        /// <returns>True if any worklist entry has been modified</returns>
        public static bool ContainsModifiedEntries(AnalysisModel model)
        {
            // Check if there are any modifed entries
            foreach (WorklistEntry we in model.Worklist)
            {
                if (we.IsModified)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Retrieves current selected indexes in a worklist as a sorted list
        /// </summary>
        public static IList<int> GetSelectedIndexes(this Model.Worklist wl)
        {
            return WorklistUtilities.GetIndexes(wl, we => we.IsSelected);
        }

        /// <summary>
        /// Returns a list of the indexes of all entries in the worklist matching a given predicate.
        /// </summary>
        /// <param name="wl">Worklist</param>
        /// <param name="predicate">Predicate function to test each entry in worklist against</param>
        /// <returns>List of indexes</returns>
        /// <exception cref="ArgumentNullException">'wl' and/or 'predicate' is invalid</exception>
        public static IList<int> GetIndexes(Model.Worklist wl, Func<WorklistEntry, bool> predicate)
        {
            if (wl == null)
            {
                throw new ArgumentNullException("wl");
            }
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }

            List<int> indexes = new List<int>();
            for (int index = 0; index < wl.Count; index++)
            {
                if (predicate(wl[index]))
                {
                    indexes.Add(index);
                }
            }
            return indexes;
        }


        /// <summary>
        /// Check if the given list holds a single WorklistEntry which is a protocol entry
        /// </summary>
        /// <param name="wes">List of WorklistEntry</param>
        /// <returns>True if not empty and the only member of the list is a protocol</returns>
        public static bool IsProtocolEntry(IEnumerable<WorklistEntry> wes)
        {
            if (wes == null)
            {
                return false;
            }
            // Only a list of exactly one entry qualifies; an empty list or several protocols give
            // false.
            if (wes.Count() != 1)
            {
                return false;
            }

            return wes.ElementAt(0).IsProtocol();
        }

        /// <summary>
        /// Finds if the worklist selection contains a protocol or composite or compensation or mixture of these entries
        /// </summary>
        /// <param name="wes">Collection of worklist entries</param>
        /// <returns>Returns the type of list selected but not the content in that list</returns>
        public static ListContent FindSelectionType(IEnumerable<WorklistEntry> wes)
        {
            bool containsProtocol = false;
            bool containsComposite = false;
            bool containsCompensation = false;

            if (wes != null)
            {
                foreach (WorklistEntry we in wes)
                {
                    // At this point there must be at least 1 item else no selection
                    if (we.IsProtocol())
                    {
                        // Atleast one selected protocol
                        containsProtocol = true;
                    }
                    else if (we.IsComposite())
                    {
                        // Atleast one selected composite
                        containsComposite = true;
                    }
                    else if (we.IsCompensation())
                    {
                        // Atleast one selected compensation
                        containsCompensation = true;
                    }
                }
            }

            // No items in selection
            if (!containsProtocol && !containsComposite &&
                !containsCompensation)
            {
                return ListContent.None;
            }

            // Only protocol in selection
            if (containsProtocol && !containsComposite &&
                !containsCompensation)
            {
                return ListContent.ProtocolOnly;
            }

            // Only composite in selection
            if (!containsProtocol && containsComposite &&
                !containsCompensation)
            {
                return ListContent.CompositeOnly;
            }

            // Only compensation in selection
            if (!containsProtocol && !containsComposite &&
                containsCompensation)
            {
                return ListContent.CompensationOnly;
            }

            // Any two kinds together give Heterogeneous. Entries that are none of the three kinds
            // are ignored, so a list of only those gives None.
            return ListContent.Heterogeneous;
        }

        /// <summary>
        /// Finds if the worklist selection contains a control or QC or unknown or mixture of these entries
        /// </summary>
        /// <param name="entries">Collection of worklist entries</param>
        public static ContentType FindContentType(IEnumerable<WorklistEntry> entries)
        {
            // Each flag starts true and stays true only if every entry has that type. An empty
            // collection therefore gives Control.
            bool containsControl = true;
            bool containsQC = true;
            bool containsSample = true;
            bool containsUnknown = true;

            foreach (var entry in entries)
            {
                // All selected are controls
                containsControl &= (entry.ContentType == ContentType.Control);
                // All selected are QC
                containsQC &= (entry.ContentType == ContentType.QCCube);
                // All selected are samples
                containsSample &= (entry.ContentType == ContentType.Sample);
                // All selected are unknown
                containsUnknown &= (entry.ContentType == ContentType.Unknown);
            }

            if (containsControl)
            {
                return ContentType.Control;
            }
            else if (containsQC)
            {
                return ContentType.QCCube;
            }
            else if (containsSample)
            {
                return ContentType.Sample;
            }
            else if (containsUnknown)
            {
                return ContentType.Unknown;
            }
            else
            {
                return ContentType.Mixed;
            }
        }

        /// <summary>
        /// Apply settings to the given WorklistEntry(which is for a protocol with no children) to make it empty
        /// (i.e. what it looks like when created new)
        /// </summary>
        /// <param name="model">current model</param>
        /// <param name="entry">entry to apply settings to</param>
        public static void ApplyEmptyProtocolSettings(AnalysisModel model, WorklistEntry entry)
        {
            // Clears content before renaming; the protocol's old name is still in the worklist, so
            // the name picked must differ from it.
            entry.Protocol.ClearProtocolContent();

            // Set name to be an unused one.
            entry.Protocol.Name = WorklistUtilities.FindUniqueProtocolName(model.Analysis, entry.ContainerType);

            if (entry.ContainerType == ContainerType.Protocol ||
                entry.ContainerType == ContainerType.Composite)
            {
                // Add initial plot sheet.
                string sheetName = entry.Protocol.Sheets.MakeUniqueSheetName(SheetType.Plot);
                entry.Protocol.Sheets.AddNewPlotSheet(sheetName);
            }
            else if (entry.ContainerType == ContainerType.Compensation)
            {
                foreach (WorklistEntry child in entry.Children)
                {
                    // Compensation children lose their control role, so none of them is marked as
                    // a control.
                    child.ComponentType = ComponentType.Unknown;
                    child.ControlDetector = string.Empty;
                }
            }
        }

        /// <summary>
        /// Find a unique name for the protocol
        /// </summary>
        public static string FindUniqueProtocolName(Analysis analysis, ContainerType containerType)
        {
            // Returns an empty name when there is no analysis.
            if (analysis == null)
            {
                return string.Empty;
            }

            // find an unused new protocol name
            int count = 1;
            // Names are tried from 1 upward; every duplicate found starts the scan of all entries
            // over with the next number.
            string testName = string.Format(CultureInfo.CurrentCulture, Resources.Worklist_NewRoot, containerType.Description(), count.ToString(CultureInfo.CurrentCulture));
            while (true)
            {
                bool foundDuplicate = false;
                foreach (WorklistEntry w in analysis.Worklist)
                {
                    // Only top-level protocol names are compared, and the comparison is ordinal
                    // and case-sensitive.
                    if (testName.Equals(w.Protocol.Name))
                    {
                        // Duplicate so update name and go again
                        count++;
                        testName = string.Format(CultureInfo.CurrentCulture, Resources.Worklist_NewRoot, containerType.Description(), count.ToString(CultureInfo.CurrentCulture));
                        foundDuplicate = true;
                        break;
                    }
                }

                if (!foundDuplicate)
                {
                    // Protocol name is fine
                    break;
                }
            }

            return testName;
        }

        /// <summary>
        /// Apply the given type of protocol configuration to the worklist entry
        /// </summary>
        /// <param name="model">current model</param>
        /// <param name="entry">WorklistEntry to apply config to</param>
        /// <param name="containerType">protocol type to be applied on</param>
        public static void ApplyNewProtocolConfiguration(AnalysisModel model, WorklistEntry entry, ContainerType containerType)
        {
            // Validatation
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            // Set to protocol
            entry.ContainerType = containerType;

            // Clear old child
            entry.DataSet.Clear();
            entry.Children.Clear();

            ApplyEmptyProtocolSettings(model, entry);

            if (containerType == ContainerType.Composite)
            {
                // Create two child protocols, populated with same common information as origional protocol
                for (int index = 0; index < 2; index++)
                {
                    // Two children are added for a composite and six for compensation, and the
                    // first child is selected.
                    entry.Children.AddNew();
                }
                entry.Children[0].IsSelected = true;
            }
            else if (containerType == ContainerType.Compensation)
            {
                // Create six child protocols, populated with same common information as origional
                // protocol.  Five single compenstion and 6th comp matrix
                for (int index = 0; index < 6; index++)
                {
                    entry.Children.AddNew();
                }

                entry.Children[0].IsSelected = true;
                // A new compensation container uses the last compensation algorithm the user
                // chose.
                entry.CompensationAlgorithm = Settings.Default.LastUsedCompensationAlgorithm;
            }
        }

        /// <summary>
        /// Returns an AnalysisModel if given model is one, otherwise throws an exception.
        /// </summary>
        public static AnalysisModel GetAnalysisModel(this IModel model)
        {
            AnalysisModel am = model as AnalysisModel;
            if (am == null)
            {
                throw new ArgumentException("Invalid parameter");
            }
            return am;
        }

        /// <summary>
        /// Clear all selections in the worklist
        /// </summary>
        /// <param name="model">current model</param>
        public static void ClearWorklistSelection(this AnalysisModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            foreach (WorklistEntry entry in model.Worklist.SelectedEntries)
            {
                entry.IsSelected = false;
            }
        }

        /// <summary>
        /// Determine if the current worklist selection and a given index are valid for
        /// child related operations.
        /// </summary>
        public static bool AreSelectionAndChildIndexValid(this AnalysisModel model, int childIndex)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            // Child operations need exactly one selected entry, which must be a composite or
            // compensation container.
            if (model.Worklist.SelectedEntryCount != 1)
            {
                return false;
            }

            WorklistEntry entry = model.Worklist[model.Worklist.SelectedEntryIndex];
            if (!entry.IsComposite() && !entry.IsCompensation())
            {
                return false;
            }

            // The child index must be an existing child, so unlike the insert methods an index
            // equal to Count is rejected.
            if (childIndex < 0 || entry.Children.Count <= childIndex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inserts copies of a WorklistEntry into a worklist at a given index.
        /// </summary>
        /// <param name="model">Analaysis Model</param>
        /// <param name="sourceWE">WorklistEntry copied into worklist</param>
        /// <param name="insertIndex">Index position to insert the worklist</param>
        /// <param name="isSelected">Insert the worklist entry selected or deselected</param>
        public static int DoInsert(AnalysisModel model, WorklistEntry sourceWE, int insertIndex, bool isSelected)
        {
            // Validation
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (sourceWE == null)
            {
                throw new ArgumentNullException("sourceWE");
            }
            // insertIndex may equal Count, which appends at the end.
            if (insertIndex < 0 || model.Worklist.Count < insertIndex)
            {
                throw new ArgumentOutOfRangeException("insertIndex");
            }

            model.Worklist.InsertCopy(insertIndex, sourceWE);
            // Selection is set on the inserted copy at insertIndex, not on sourceWE.
            model.Worklist[insertIndex].IsSelected = isSelected;

            return insertIndex;
        }

        /// <summary>
        /// Delete worklist entries at given indexes from the worklist.
        /// </summary>
        /// <param name="model">Analaysis Model</param>
        /// <param name="indexesToModify">Indexes of worklist entry to remove</param>
        /// <returns>The indexes of the items removed</returns>
        public static IList<int> DoDelete(this AnalysisModel model, IList<int> indexesToModify)
        {
            // Validation
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (indexesToModify == null)
            {
                throw new ArgumentNullException("indexesToModify");
            }
            // An empty index list is rejected here because sortedIndexes.Min() further down would
            // throw on it.
            if (!indexesToModify.Any())
            {
                throw new InvalidOperationException("indexesToModify");
            }

            // A copy is sorted so the caller's list is left in its own order; duplicate indexes
            // are kept and would remove two entries.
            List<int> sortedIndexes = indexesToModify.ToList();
            sortedIndexes.Sort();

            //Remove Preview Data for selected Worklist Entries

            for (int indexWL = 0; indexWL < sortedIndexes.Count; indexWL++)
            {
                int wlEntry = sortedIndexes[indexWL];
                WorklistEntry workListEntry = model.Worklist[wlEntry];

                Guid entryID = workListEntry.UniqueId;

                // Preview data is deleted by UniqueId before any entry is removed, while every
                // sorted index still points at its original entry.
                WorklistUtilities.DeleteLISPreviewData(entryID);
            }


            // Removal runs from the highest index down so earlier removals do not shift the
            // positions of indexes still waiting to be removed.
            for (int index = sortedIndexes.Count - 1; index >= 0; index--)
            {
                model.Worklist.RemoveAt(sortedIndexes[index]);
            }

            // ensure there is a selection
            if (model.Worklist.Count > 0 && model.Worklist.SelectedEntryCount == 0)
            {
                // Reselects the entry now sitting at the lowest deleted position, clamped to the
                // last entry when the deletion reached the end. Deleting indexes 3 and 4 from a
                // list of 5 leaves 3 entries, so index 2 is selected.
                model.Worklist[Math.Max(0, Math.Min(sortedIndexes.Min(), model.Worklist.Count - 1))].IsSelected = true;
            }

            // Returns the caller's list in its original order, not the sorted copy.
            return indexesToModify;
        }

        /// <summary>
        /// Delete LIS Preview Data on worklist deletions
        /// </summary>
        /// <param name="uniqueid">UniqueId of the worklist entry</param>
        public static void DeleteLISPreviewData(Guid uniqueid)
        {
            //Remove the export item of the worklist entry from the DB
            LISPreviewData.DeleteExportItem(uniqueid);

        }


        /// <summary>
        /// Inserts copies of a WorklistEntry as a child of another WorklistEntry in
        /// the worklist.
        /// </summary>
        /// <param name="model">Analaysis Model</param>
        /// <param name="wlIndexToModify">Target container in worklist</param>
        /// <param name="sourceWE">WorklistEntry copied into worklist</param>
        /// <param name="childIndex">Index position within container to insert the worklist</param>
        /// <param name="isSelected">Insert the worklist entry selected or deselected</param>
        /// <returns>New location of target container in worklist</returns>
        public static int DoInsertChild(
                AnalysisModel model,
                int wlIndexToModify,
                WorklistEntry sourceWE,
                int childIndex,
                bool isSelected)
        {
            // Validation
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (sourceWE == null)
            {
                throw new ArgumentNullException("sourceWE");
            }

            WorklistEntry entry = model.Worklist[wlIndexToModify];
            // childIndex may equal Children.Count, which appends after the last child.
            if (childIndex < 0 || entry.Children.Count < childIndex)
            {
                throw new ArgumentOutOfRangeException("childIndex");
            }

            using (entry.StartBatchUpdate(SyncReason.Other))
            {
                // The copy is inserted inside the batch update, so the container syncs once for
                // the whole step.
                WorklistEntry newChild = entry.Children.InsertCopy(childIndex, sourceWE);

                if (entry.IsComposite())
                {
                    // The template protocol is copied into the new child before coefficients are
                    // matched, so the matching sees the child's measurements.
                    CompositeProtocolUtilities.CopyChildProtocol(entry, childIndex, true);

                    // Having a composite with no template means that
                    // we should update coefficients on the new child point
                    // to the equivalent measurements on the other children
                    if (!sourceWE.HasProtocol && newChild.Protocol != null)
                    {
                        Dictionary<string, Dictionary<Scale, ScaleCoefficients>> updatedMeasurements =
                                new Dictionary<string, Dictionary<Scale, ScaleCoefficients>>();
                        for (int index = 0; index < entry.Children.Count; index++)
                        {
                            if (index != childIndex)
                            {
                                WorklistEntry other = entry.Children[index];

                                // Prefer other protocols over template for updates.
                                foreach (Measurement measurement in other.Protocol.Measurements)
                                {
                                    // A measurement name that has already been taken keeps its
                                    // first value; later children are not checked again for it.
                                    if (!updatedMeasurements.ContainsKey(measurement.Name))
                                    {
                                        bool sameRange = false;
                                        if (newChild.Protocol.Measurements.Contains(measurement.Name))
                                        {
                                            Measurement newMeasurement = newChild.Protocol.Measurements[measurement.Name];
                                            sameRange = DoubleUtilities.AreClose(newMeasurement.Range, measurement.Range);
                                        }

                                        if (other.Protocol != null)
                                        {
                                            if (sameRange)
                                            {
                                                Dictionary<Scale, ScaleCoefficients> source = new Dictionary<Scale, ScaleCoefficients>();
                                                measurement.CopyCoefficientsTo(source);
                                                updatedMeasurements.Add(measurement.Name, source);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (updatedMeasurements.Count > 0)
                        {
                            newChild.Protocol.UpdateMeasurementCoeffs(updatedMeasurements);
                        }
                    }
                }

                //Clear preview
                newChild.Protocol.ClearProtocolContent();
            }
            // The selection flag is set on the container, not on the new child.
            model.Worklist[wlIndexToModify].IsSelected = isSelected;
            return wlIndexToModify;
        }

        /// <summary>
        /// Inserts copies of a WorklistEntry as a 
        /// qc child of another WorklistEntry in
        /// the worklist.
        /// </summary>
        /// <param name="model">Analaysis Model</param>
        /// <param name="wlIndexToModify">Target container in worklist</param>
        /// <param name="sourceWe">WorklistEntry copied into worklist</param>
        /// <param name="childIndex">Index position within container to insert the worklist</param>
        /// <param name="isSelected">Insert the worklist entry selected or deselected</param>
        /// <returns>New location of target container in worklist</returns>
        public static int DoInsertQCChild(AnalysisModel model,
                                          int wlIndexToModify,
                                          WorklistEntry sourceWe,
                                          int childIndex,
                                          bool isSelected)
        {
            // Validation
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            if (sourceWe == null)
            {
                throw new ArgumentNullException("sourceWe");
            }

            WorklistEntry entry = model.Worklist[wlIndexToModify];
            // Unlike DoInsertChild there is no upper bound check; how an index past the end is
            // handled is left to InsertQCCopy.
            if (childIndex < 0)
            {
                throw new ArgumentOutOfRangeException("childIndex");
            }

            using (entry.StartBatchUpdate(SyncReason.Other))
            {
                //Do a Special QC Insert
                WorklistEntry newChild = entry.Children.InsertQCCopy(childIndex, sourceWe);

                //Clear preview
                newChild.Protocol.ClearProtocolContent();
            }
            model.Worklist[wlIndexToModify].IsSelected = isSelected;
            return wlIndexToModify;
        }


        /// <summary>
        /// Apply defaults to a new WorklistEntry which was just imported from a file
        /// </summary>
        /// <param name="am">Analaysis Model</param>
        /// <param name="we">WorklistEntry to update</param>
        /// <returns>Update WorklistEntry</returns>
        public static WorklistEntry ApplyPostOpenFileDefaults(AnalysisModel am, WorklistEntry we)
        {
            // Validation
            if (am == null)
            {
                throw new ArgumentNullException("am");
            }
            if (we == null)
            {
                throw new ArgumentNullException("we");
            }

            // An entry with no name gets a unique one; an entry that already has a name keeps it,
            // even if the worklist already uses that name.
            bool isNewRoot = string.IsNullOrEmpty(we.Protocol.Name);
            if (isNewRoot)
            {
                // Set name to be an unused one.  Need to do here when LoadAsRoot will not pass a name in.
                we.Protocol.Name = FindUniqueProtocolName(am.Analysis, we.ContainerType);
            }

            // A plot sheet is added only when the entry has no sheets at all, so sheets that came
            // from the file are kept.
            if (we.Protocol.Sheets.Count == 0)
            {
                // Add initial plot sheet if one is not already defined.
                if (we.ContainerType == ContainerType.Protocol ||
                    we.ContainerType == ContainerType.Composite)
                {
                    string sheetName = we.Protocol.Sheets.MakeUniqueSheetName(SheetType.Plot);
                    we.Protocol.Sheets.AddNewPlotSheet(sheetName);
                }
            }

            // Select first child.
            if (we.ContainerType == ContainerType.Composite || we.ContainerType == ContainerType.Compensation)
            {
                if (we.Children.Count > 0)
                {
                    we.Children[0].IsSelected = true;
                }
            }

            return we;
        }

        /// <summary>
        /// Check if the the number of items in the worklist is less than the maximum i.e. if
        /// the user has hit the worklist limit then ask the user if they wish to continue.
        /// </summary>
        /// <param name="cancelAction">False if the user selected yes to continue</param>
        /// <returns>True if worklist has hit the limit</returns>
        public static bool HitWorklistLimit(Model.Worklist worklist, int level, Func<ContainerType, bool> continueOnOverflow,
                                            ContainerType containerType, out bool cancelAction)
        {
            if (worklist == null)
            {
                throw new ArgumentNullException("worklist");
            }

            if (continueOnOverflow == null)
            {
                throw new ArgumentNullException("continueOnOverflow");
            }

            // Only levels 0 (top-level) and 1 (children) have a maximum; WorklistMax and
            // ContainerMax hold these same two values.
            if (level != 0 && level != 1)
            {
                throw new InvalidOperationException("level must be 0 or 1");
            }

            // Sanity check inputs
            if (worklist.Count < Model.Worklist.GetMaximumCount(level))
            {
                cancelAction = false;
                return false;
            }

            // End long operation before asking user if they wish to continue
            SELRODEX.Kaluza.UI.Common.MouseUtilities.EndLongOperation();

            // The callback returns true to go on, so cancelAction is its inverse. The return value
            // is still true, so callers stop inserting either way.
            cancelAction = !continueOnOverflow(containerType);
            return true;
        }

        /// <summary>
        /// Construct a description for the actions based on their description.
        /// </summary>
        /// <param name="actions">Action list</param>
        /// <returns>Actions description</returns>
        public static string BuildDescription(IList<IAction> actions)
        {
            if (actions == null)
            {
                throw new ArgumentNullException("actions");
            }

            StringBuilder sb = new StringBuilder();
            foreach (IAction a in actions)
            {
                // Only undoable actions appear. Each description is followed by a period, with one
                // space between entries.
                if (a.CanUndo)
                {
                    // Add space between entries
                    if (sb.Length > 0)
                    {
                        sb.Append(" ");
                    }
                    sb.AppendFormat("{0}.", a.Description);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Replace the WorklistEntry with child of another container WorklistEntry to an
        /// empty container.
        /// </summary>
        /// <param name="entry">Container entry containing child to update</param>
        /// <param name="childIndex">Child index</param>
        public static void ClearContainerChild(AnalysisModel model, WorklistEntry entry, int childIndex)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            // The temporary analysis is disposed after the replacement has been copied into the
            // child.
            using (Analysis analysis = new Analysis(model))
            {
                using (entry.Children[childIndex].StartBatchUpdate(Model.SyncReason.Other))
                {
                    // Copy the child to the temp analysis to allow the data to changed without changing the listview immediately,
                    // or what's copied to it.
                    WorklistEntry tempEntry = analysis.Worklist.AddCopy(entry.Children[childIndex]);

                    // Clear top level worklist entry data before storing for undo
                    tempEntry.DataSet.Clear();
                    ReplaceContainerChild(entry, childIndex, tempEntry);
                }
            }
        }

        /// <summary>
        /// Replace a WorklistEntry with child of another container WorklistEntry
        /// </summary>
        /// <param name="entry">Container entry containing child to replace</param>
        /// <param name="childIndex">Child index</param>
        /// <param name="replacementEntry">Replacement WorklistEntry</param>
        /// <param name="replaceCustomizedParameters">Whether to replace the customized Parameters</param>
        public static void ReplaceContainerChild(
            WorklistEntry containerEntry, int childIndex, WorklistEntry replacementEntry, bool replaceCustomizedParameters = true)
        {
            if (containerEntry == null)
            {
                throw new ArgumentNullException("containerEntry");
            }
            if (replacementEntry == null)
            {
                throw new ArgumentNullException("replacementEntry");
            }
            // Replacement needs an existing child, so childIndex must be below Count.
            if (childIndex < 0 || containerEntry.Children.Count <= childIndex)
            {
                throw new ArgumentOutOfRangeException("childIndex");
            }
            // Only a plain protocol entry may replace a child.
            if (replacementEntry.ContainerType != ContainerType.Protocol)
            {
                throw new ArgumentException("Invalid parameter");
            }

            // If this is a compensation child and the current compensation row
            // contains 'dirty' data (i.e. protocol settings have changed or a dataset
            // has been imported, but a compensation has not been applied yet) then preserve
            // the 'dirty' state.
            bool dirtyCompensation = false;
            if (containerEntry.IsCompensation())
            {
                dirtyCompensation = false;
                foreach (WorklistEntry we in containerEntry.Children)
                {
                    if (we.ComponentType != ComponentType.Unknown)
                    {
                        // Only the first child with a known ComponentType is looked at. The row
                        // counts as dirty when that child has data columns and its compensated
                        // detector names equal the replacement's, compared by
                        // Detector.NameComparer.
                        dirtyCompensation = replacementEntry.Protocol.Compensation.CompensatedDetectorNames.SetEquals(we.Protocol.Compensation.CompensatedDetectorNames, Detector.NameComparer.Equals) &&
                                 we.HasDataColumns;
                        break;
                    }
                }

                // Preserve 'dirty' state if either the child worklist entry is dirty
                // or if there are data sheets loaded already.
                dirtyCompensation = dirtyCompensation || containerEntry.Protocol.Sheets.Count > 0;

                // Always clear the compensation of the replacement entry.
                replacementEntry.Protocol.Compensation.Clear();
            }

            WorklistEntry child = containerEntry.Children[childIndex];
            // Selection, control detector and component type are read before the copy below
            // overwrites the child.
            var selected = child.IsSelected;
            var controlDetector = child.ControlDetector;
            var componentType = child.ComponentType;

            // try to get detectors from the old entry for sheets.
            foreach (SheetItem sheet in containerEntry.Protocol.Sheets.AllNodes.Select(a => a.Item))
            {
                TransformationPlotSheetItem plot = sheet as TransformationPlotSheetItem;
                // Plots with no dataset reference are included too, along with those bound to this
                // child.
                if (plot != null && (plot.DataSetRef == null || plot.DataSetRef.Index == childIndex))
                {
                    // Do this before updating things (we want to use the old protocol to adjust against).
                    SetTimeGateVisitor stuff = new SetTimeGateVisitor(plot);
                    plot.VisibleGates.VisitAll(stuff);
                }
            }

            CopyPreservingMeasurements(replacementEntry, child, replaceCustomizedParameters);

            child.IsSelected = selected;

            // If the child is a compensation control, preserve the
            // ControlDetector and ComponentType from the old child if the
            // current row is 'dirty' (i.e. the user has modified it).
            // Otherwise reset it as the protocol line has changed and this
            // can't be assumed to be a control any more.
            child.ControlDetector = dirtyCompensation ? controlDetector : string.Empty;
            child.ComponentType = dirtyCompensation ? componentType : ComponentType.Unknown;

            // We are going to load a dataset - so choose the correct time gate
            containerEntry.Protocol.IsTimeGateLoaded = false;

            foreach (SheetItem sheet in containerEntry.Protocol.Sheets.AllNodes.Select(a => a.Item))
            {
                TransformationPlotSheetItem plot = sheet as TransformationPlotSheetItem;
                // Plots with no dataset reference are skipped here, unlike the loop above.
                if (plot != null && plot.DataSetRef != null && object.ReferenceEquals(plot.DataSetRef.DataSet, containerEntry.Children[childIndex].DataSet))
                {
                    bool validColumns = false;
                    foreach (DataColumn column in containerEntry.Children[childIndex].DataSet.Columns.Where(c => c.IsEnabled))
                    {
                        // The time gate counts as loaded only when an enabled TIME column has a
                        // maximum above zero.
                        if (column.SourceType == SourceType.Time && column.MaximumValue > 0)
                        {
                            validColumns = true;
                            containerEntry.Protocol.IsTimeGateLoaded = true;
                            break;
                        }
                    }

                    // A clear replacement dataset means the old gate positions are copied across,
                    // as they are for an old-version protocol.
                    bool useOldProtocol = replacementEntry.DataSet.CheckDatasetIsClear();
                    if (containerEntry.Protocol.VersionIsOld || useOldProtocol)
                    {
                        // Copy over the display information from our old protocol.
                        UpdateGatePositionVisitor visitor = new UpdateGatePositionVisitor(useOldProtocol == false, child.Protocol);
                        plot.VisibleGates.VisitAll(visitor);
                    }

                    // The range setter is told whether a usable time column exists, both through
                    // the constructor and through IsTimeLoaded.
                    SetGateRangeVisitor rangeSetter = new SetGateRangeVisitor(plot, false == validColumns);
                    rangeSetter.IsTimeLoaded = validColumns;
                    plot.VisibleGates.VisitAll(rangeSetter);
                }
            }

            // Container measurement ranges are updated from every child that has a measurement of
            // the same name, after the replacement, so the new child's ranges count.
            foreach (Measurement m in containerEntry.Protocol.Measurements)
            {
                foreach (WorklistEntry w in containerEntry.Children)
                {
                    if (w.Protocol.Measurements.Contains(m.Name))
                    {
                        Measurement dss = w.Protocol.Measurements[m.Name];
                        m.UpdateRange(dss.Range);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the measurements from the target entry into the replacement entry and then
        /// copies this object to the target entry.
        /// </summary>
        /// <param name="replacementEntry">Replacement entry</param>
        /// <param name="targetEntry">Target entry</param>
        /// <param name="replaceCustomizedParameters">Whether to replace the customized Parameters</param>
        public static void CopyPreservingMeasurements(WorklistEntry replacementEntry, WorklistEntry targetEntry, bool replaceCustomizedParameters = true)
        {
            // Store off if we had data before the copy to allow us to use latest information
            bool useOldProtocol = targetEntry.Protocol.DataSetRefs.Default.DataSet.CheckDatasetIsClear();

            // Copy over all the existing measurements (SSC etc.) unless the replacement
            // protocol contains one with the same name.
            List<Measurement> lMeasurement = new List<Measurement>(targetEntry.Protocol.Measurements);

            // Copy old customized parameters
            List<CustomizedParameter> lCustParam = new List<CustomizedParameter>(targetEntry.Protocol.CustomizedParameters.Values);

            // A copy of the target without its dataset is kept so its coefficients can be applied
            // again once the replacement has been copied in.
            WorklistEntry oldTarget = new Model.WorklistEntry(targetEntry.Owner);
            targetEntry.CopyWithoutDataSet(oldTarget,false);

            replacementEntry.CopyTo(targetEntry);
            // Only measurements whose names the replacement lacks are added back; same-named ones
            // come from the replacement.
            foreach (Measurement measurement in lMeasurement.Where(measurement =>
                                                                   targetEntry.Protocol.Measurements.Contains(measurement.Name) == false))
            {
                Measurement newMeasurement = targetEntry.Protocol.AddMeasurement(measurement.Name);

                // The range itself from the measurement being copied in
                // isn't as up to date as the range could be.
                newMeasurement.UpdateRange(measurement.Range);
            }

            // Copy Old coefficients (with new detectors) where possible
            targetEntry.UpdateCoefficients(oldTarget, useOldProtocol);

            // Copy old customized parameters
            if (replaceCustomizedParameters == false)
            {
                targetEntry.UpdateCustomizedParamters(lCustParam);
            }
        }

        /// <summary>
        /// Copy data columns from one WorklistEntry to selected worklist entries
        /// </summary>
        /// <param name="source">WorklistEntry which is the source of data columns</param>
        /// <param name="worklist">Worklist entries to replace to/from</param>
        /// <param name="destinationIndexes">Destinations to which data columns are applied to</param>
        public static void ReplaceDataColumns(WorklistEntry source, IEnumerable<WorklistEntry> worklist, IEnumerable<int> destinationIndexes)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (worklist == null)
            {
                throw new ArgumentNullException("worklist");
            }
            if (destinationIndexes == null)
            {
                throw new ArgumentNullException("destinationIndexes");
            }

            List<KaluzaMessage> errors = new List<KaluzaMessage>();
            foreach (int destination in destinationIndexes)
            {
                // Indexes are positions within this enumeration; ElementAt walks from the start on
                // every call.
                WorklistEntry entry = worklist.ElementAt(destination);
                switch (entry.ContainerType)
                {
                    case ContainerType.Protocol:
                        KaluzaMessage errorMessage = entry.ReplaceDataColumns(source);
                        if (errorMessage != null)
                        {
                            errors.Add(errorMessage);
                        }
                        break;
                    case ContainerType.Composite:
                    case ContainerType.Compensation:
                        foreach (WorklistEntry childEntry in entry.Children)
                        {
                            errorMessage = childEntry.ReplaceDataColumns(source);
                            if (errorMessage != null)
                            {
                                errors.Add(errorMessage);
                            }
                        }
                        break;
                    default:
                        // Only Protocol, Composite and Compensation entries are accepted; any
                        // other container type throws at once, before errors collected so far are
                        // reported.
                        throw new InvalidOperationException();
                }
            }

            if (errors.Count > 0)
            {
                // Every failure from every destination is gathered and thrown together once all
                // destinations have been tried.
                throw new KaluzaException(errors);
            }
        }

        /// <summary>
        /// Replaces content of particular units for a list of entries to given content for that unit
        /// </summary>
        /// <param name="model">Analysis Model</param>
        /// <param name="source">WorklistEntry whose content is copied</param>
        /// <param name="targetIndexes">Target worklist entries whose content has to be replaced</param>
        /// <param name="unit">Unit of item to replace</param>
        public static void ReplaceWorklistUnit(AnalysisModel model, WorklistEntry source, IList<int> targetIndexes, WorklistUnit unit)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (targetIndexes == null)
            {
                throw new ArgumentNullException("targetIndexes");
            }

            if (unit == WorklistUnit.Protocol)
            {
                if (source.ContainerType != ContainerType.Protocol)
                {
                    throw new ArgumentException("Invalid parameter");
                }

                foreach (var targetIndex in targetIndexes)
                {
                    // In acquisition state only compensation is kept; otherwise detector and
                    // acquisition settings are kept as well.
                    if (ApplicationState.CurrentState.IsAcquisition)
                    {
                        CopyProtocolPreservingCompensationSettings(source, model.Worklist[targetIndex], true);
                    }
                    else
                    {
                        CopyProtocolPreservingCompensationAcquisitionAndDetectorSettings(source, model.Worklist[targetIndex], true);
                    }
                }
            }
            else if (unit == WorklistUnit.DataSet)
            {
                WorklistEntry target;

                if (source.ContainerType != ContainerType.Protocol)
                {
                    throw new ArgumentException("Invalid parameter");
                }

                foreach (var targetIndex in targetIndexes)
                {
                    target = model.Worklist[targetIndex];
                    if (target.ContainerType == ContainerType.Protocol)
                    {
                        // Copies the dataset and then the source's compensation, onto the protocol
                        // itself or onto every child of a container.
                        source.DataSet.CopyTo(target.DataSet, false);
                        target.Protocol.Compensation.Copy(source.Protocol.Compensation);
                    }
                    else
                    {
                        for (int childIndex = 0; childIndex < target.Children.Count; childIndex++)
                        {
                            source.DataSet.CopyTo(target.Children[childIndex].DataSet, false);
                            target.Children[childIndex].Protocol.Compensation.Copy(source.Protocol.Compensation);
                        }
                    }
                }
            }
            else if (unit == WorklistUnit.Compensation)
            {
                if (source.ContainerType != ContainerType.Protocol &&
                    source.ContainerType != ContainerType.Compensation)
                {
                    throw new ArgumentException("Invalid parameter");
                }

                // A compensation source hands on its Comp child when it has one; otherwise the
                // source is used as it is.
                foreach (WorklistEntry entry in source.Children)
                {
                    if (entry.ComponentType == ComponentType.Comp)
                    {
                        // Reassigns the parameter, so the rest of the method sees the Comp child.
                        source = entry;
                        break;
                    }
                }

                ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(source, model.Worklist, targetIndexes);
            }
            else if (unit == WorklistUnit.Parameters)
            {
                if (source.ContainerType != ContainerType.Protocol)
                {
                    throw new ArgumentException("Invalid parameter");
                }

                ReplaceDataColumns(source, model.Worklist, targetIndexes);
            }
            else
            {
                throw new ArgumentException("Invalid parameter");
            }
        }

        private static void CopyTimeMeasurementOriginalSettings(WorklistEntry source, WorklistEntry destination)
        {
            if (source == null || destination == null)
            {
                return;
            }

            Protocol protocol = source.Protocol;
            double origTimeRange = double.NaN;
            double origTimeStep = double.NaN;
            foreach (Measurement m in protocol.Measurements)
            {
                if (m.MeasurementType == SignalMeasurement.Time && m.IsValid)
                {
                    origTimeRange = m.OriginalTimeRange;
                    origTimeStep = m.OriginalTimeStep;
                    break;
                }
            }

            // Time settings are copied only when the source has a valid time measurement; only the
            // first valid one on each side is used.
            if (!double.IsNaN(origTimeRange) && !double.IsNaN(origTimeStep))
            {
                protocol = destination.Protocol;
                foreach (Measurement m in protocol.Measurements)
                {
                    if (m.MeasurementType == SignalMeasurement.Time && m.IsValid)
                    {
                        m.OriginalTimeRange = origTimeRange;
                        m.OriginalTimeStep = origTimeStep;
                        break;
                    }
                }
            }
        }

        private static void CopyProtocolPreservingCompensationSettings(WorklistEntry source, WorklistEntry target, bool maintainFileName)
        {
            using (target.StartBatchUpdate(SyncReason.Protocol))
            {
                // The target's compensation is cloned before the protocol copy overwrites it, then
                // put back.
                DetectorCompensation dcTemp = target.Protocol.Compensation.Clone();

                source.Protocol.CopyTo(target.Protocol, maintainFileName);

                // restore data from stored instance above..
                target.Protocol.Compensation.Copy(dcTemp);
            }
        }

        private static void CopyProtocolPreservingCompensationAcquisitionAndDetectorSettings(WorklistEntry source, WorklistEntry target, bool maintainFileName)
        {
            using (target.StartBatchUpdate(SyncReason.Protocol))
            {
                using (Analysis analysis = new Analysis(target.Analysis.Model))
                {
                    // A copy of the target is taken before the overwrite so its detectors and
                    // acquisition settings can be restored.
                    WorklistEntry targetTemp = analysis.Worklist.AddCopy(target);

                    // Over write new worklist entry with old protocol (compensation will be lost on copy)
                    CopyProtocolPreservingCompensationSettings(source, target, maintainFileName);

                    foreach (Detector detector in targetTemp.Protocol.Detectors)
                    {
                        // Do not copy new detectors to old protocols.
                        if (target.Protocol.Detectors.Contains(detector.Name) == false)
                        {
                            continue;
                        }

                        // Copy detector information - to get new parameter ranges
                        target.Protocol.Detectors[detector.Name].Copy(detector);
                    }

                    // Copy acquisition settings
                    if (targetTemp.Protocol.AcquisitionSettings != null)
                    {
                        target.Protocol.CreateAcquisitionSettings();
                        foreach (Measurement measurement in targetTemp.Protocol.AcquisitionSettings.EnabledMeasurements)
                        {
                            // Enabled acquisition measurements missing from the new protocol are
                            // added before the settings are copied, so the settings find every
                            // measurement.
                            if (target.Protocol.Measurements.Contains(measurement.Name) == false)
                            {
                                target.Protocol.AddMeasurement(measurement);
                            }
                        }

                        target.Protocol.AcquisitionSettings.Copy(targetTemp.Protocol.AcquisitionSettings);
                    }

                    CopyTimeMeasurementOriginalSettings(source, target);
                }
            }
        }

        public static void CopyProtocolTemplate(WorklistEntry entry, int childIndex)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            CompositeProtocolUtilities.CopyChildProtocol(entry, childIndex, true);
        }

        /// <summary>
        /// Copy particular units for a child entry of container worklist entries
        /// </summary>
        /// <param name="source">Source protocol to copy</param>
        /// <param name="entry">Container entry containing the child to update</param>
        /// <param name="childIndex">Child index</param>
        /// <param name="unit">Unit of content to replace</param>
        public static void ReplaceChildWorklistUnit(WorklistEntry source, WorklistEntry entry, int childIndex, WorklistUnit unit, bool copyChildProtocol, bool replaceCustomizedParameters = true)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }

            if (entry.ContainerType != ContainerType.Composite && entry.ContainerType != ContainerType.Compensation)
            {
                throw new ArgumentException("Invalid parameter");
            }

            if (childIndex < 0 || entry.Children.Count <= childIndex)
            {
                throw new ArgumentOutOfRangeException("childIndex");
            }

            if (unit == WorklistUnit.Analysis)
            {
                if (source.ContainerType != ContainerType.Protocol)
                {
                    throw new ArgumentException("Invalid parameter");
                }

                using (entry.StartBatchUpdate(SyncReason.Other))
                {
                    ReplaceContainerChild(entry, childIndex, source, replaceCustomizedParameters);
                    if (copyChildProtocol)
                    {
                        CompositeProtocolUtilities.CopyChildProtocol(entry, childIndex, true);
                    }
                }

                //ClearCustParamProtocolContent clears Sheet,Gatset, Sample, ComputeSet, LimitSet, ReportSht & IsContainsShadowGate
                //Clear Preview only for RBC w/o changing Cust Param
                entry.Children[childIndex].Protocol.ClearCustParamProtocolContent(false, true);

            }
            else if (unit == WorklistUnit.Compensation)
            {
                if (source.ContainerType != ContainerType.Protocol &&
                    source.ContainerType != ContainerType.Compensation)
                {
                    throw new ArgumentException("Invalid parameter");
                }

                foreach (WorklistEntry childEntry in source.Children)
                {
                    if (childEntry.ComponentType == ComponentType.Comp)
                    {
                        source = childEntry;
                        break;
                    }
                }

                // The single child index is wrapped in a list so the worklist-wide apply works on
                // the container's children.
                ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(source, entry.Children, new List<int>() { childIndex });
            }
            else if (unit == WorklistUnit.Parameters)
            {
                if (source.ContainerType != ContainerType.Protocol)
                {
                    throw new ArgumentException("Invalid parameter");
                }

                ReplaceDataColumns(source, entry.Children, new List<int> { childIndex });
            }
            else
            {
                throw new ArgumentException("Invalid parameter");
            }
        }

        /// <summary>
        /// Add worklist entries from a FileContents and to the worklist from the given container at given location .
        /// </summary>
        /// <param name="model">Analaysis Model</param>
        /// <param name="fileContents">Entries to add in the worklist</param>
        /// <param name="containerIndex">Container into which we have to place the entries from file contents</param>
        /// <param name="insertAtIndex">Index location into which we have to insert the file contents</param>
        /// <param name="fileContentsOffset">Index from where entries have to be placed in worklist</param>
        /// <param name="continueOpenOnOverflow">Function which is true if opening operation should continue</param>
        /// <param name="displayUnloadableFiles">Display action for unloadable files</param>
        /// <param name="selectionEffect">Effect on selection</param>
        /// <param name="cancelAction">True if action was cancelled by user</param>
        /// <returns>List of WorklistEntries added</returns>
        public static List<WorklistEntry> AddFileContentsToWorklist(
            AnalysisModel model,
            MruManager mruManager,
            FileContents fileContents,
            int containerIndex,
            int insertAtIndex,
            int fileContentsOffset,
            Func<ContainerType, bool> continueOpenOnOverflow,
            Action<Exception> displayUnloadableFiles,
            SelectionSideEffect selectionEffect,
            out bool cancelAction)
        {
            // Validation
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (mruManager == null)
            {
                throw new ArgumentNullException("mruManager");
            }
            if (fileContents == null)
            {
                throw new ArgumentNullException("fileContents");
            }
            if (continueOpenOnOverflow == null)
            {
                throw new ArgumentNullException("continueOpenOnOverflow");
            }
            if (displayUnloadableFiles == null)
            {
                throw new ArgumentNullException("displayUnloadableFiles");
            }

            cancelAction = false;
            int total = fileContents.Worklist.Count;
            if (total != 0)
            {
                // The offset is only checked when there are entries. With an empty file list any
                // offset is accepted and the loop below does nothing.
                if (fileContentsOffset < 0 || total <= fileContentsOffset)
                {
                    throw new ArgumentOutOfRangeException("fileContentsOffset");
                }
            }
            if (containerIndex == -1)
            {
                // insertAtIndex may be one past Count. An index of Count+1 passes this check but
                // is rejected by DoInsert, which only allows up to Count.
                if (insertAtIndex < 0 || (model.Worklist.Count + 1) < insertAtIndex)
                {
                    throw new ArgumentOutOfRangeException("insertAtIndex");
                }
            }
            else
            {
                if (containerIndex < 0 || model.Worklist.Count <= containerIndex)
                {
                    throw new ArgumentOutOfRangeException("containerIndex");
                }
                WorklistEntry container = model.Worklist[containerIndex];
                if (!(container.IsComposite() || container.IsCompensation()))
                {
                    throw new System.ArgumentException("Invalid parameter", "containerIndex");
                }
                if (insertAtIndex < 0 || (container.Children.Count + 1) < insertAtIndex)
                {
                    //indexes bigger by one are accepted to be able to use them as destination to append new items
                    throw new ArgumentOutOfRangeException("insertAtIndex");
                }
            }

            // Captured before any insert; the finally block compares against it.
            int initialCount = model.Worklist.Count;
            MouseUtilities.BeginLongOperation(false);
            try
            {
                List<string> successFilenames = new List<string>();
                List<WorklistEntry> entriesToSelect = new List<WorklistEntry>();

                // Append files to end of current document if current document is not empty
                for (int fileIndex = fileContentsOffset; fileIndex < fileContents.Worklist.Count; fileIndex++)
                {
                    WorklistEntry entry = fileContents.Worklist[fileIndex];
                    string filename = entry.FileName;

                    // Prune unwanted file name.
                    PruneUnwantedFileName(entry);

                    if (containerIndex == -1)
                    {
                        // The limit is checked before each insert, so a refusal stops the loop at
                        // that file and the files after it. Inserts already done remain.
                        if (HitWorklistLimit(model.Worklist, 0, continueOpenOnOverflow, ContainerType.Protocol, out cancelAction))
                        {
                            break;
                        }

                        // Defaults such as a unique name and the first plot sheet are applied
                        // before the copy is inserted, so the copy carries them.
                        int insertIndex = WorklistUtilities.DoInsert(model, WorklistUtilities.ApplyPostOpenFileDefaults(model, entry), insertAtIndex, selectionEffect == SelectionSideEffect.All);

                        entriesToSelect.Add(model.Worklist[insertIndex]);
                    }
                    else
                    {
                        WorklistEntry container = model.Worklist[containerIndex];
                        // Children are checked against level 1 (ContainerMax) and top-level
                        // entries against level 0 (WorklistMax).
                        if (HitWorklistLimit(container.Children, 1, continueOpenOnOverflow, container.ContainerType, out cancelAction))
                        {
                            break;
                        }

                        // Insert file as a composite child.
                        int parentIndex = WorklistUtilities.DoInsertChild(model,
                                                                          containerIndex,
                                                                          entry,
                                                                          insertAtIndex,
                                                                          selectionEffect == SelectionSideEffect.All);
                        // For a child insert the entry recorded is the parent container, not the
                        // new child, so the same container may be added once for each file.
                        entriesToSelect.Add(model.Worklist[parentIndex]);
                    }
                    // Each file goes one position after the previous one, so files keep their
                    // order from fileContents.
                    insertAtIndex++;
                    successFilenames.Add(filename);
                }

                if (ProtocolLevelAuditTrail.IsAuditTrailSupported && fileContents.FileNames.Count > 0)
                    ProtocolLevelAuditTrail.AddAuditTrailForOpenDocumentInBulk(fileContents.FileNames);

                // Set selection state for inserted items.
                if (entriesToSelect.Any() && selectionEffect == SelectionSideEffect.First)
                {
                    // With SelectionSideEffect.First only the first inserted entry is selected.
                    // With All, each insert was selected as it went in.
                    entriesToSelect.First().IsSelected = true;
                }

                if (cancelAction)
                {
                    // On cancel the method returns null instead of the list, and the MRU, error
                    // display and link flags below are skipped. Entries already inserted before
                    // the cancel stay in the worklist and the first may already be selected.
                    return null;
                }

                // Display unloadable files
                if (fileContents.ErrorMessages.Count() > 0)
                {
                    MouseUtilities.EndLongOperation();
                    displayUnloadableFiles(new KaluzaException(fileContents.ErrorMessages));
                }

                // Update MRU items here rather than deserialiser to ensure
                // that a solid list (of succesfully loaded files) is there when
                // using the serialisers elsewhere.
                mruManager.Update(fileContents.ErrorFileNames, successFilenames);

                // Link flags and sort order are taken from the file only when the worklist was
                // empty at the start, so opening into a worklist that already has entries keeps
                // its settings.
                if (initialCount == 0)
                {
                    // Ensure that the Link Flag is correctly set after copying protocols
                    // Should only be done once at a ctrl+v rather than at each ctrl+v.
                    model.Worklist.LinkCompensation = fileContents.Worklist.LinkCompensation && model.Worklist.CanLinkCompensation && model.Worklist.CanLinkCompensation;
                    model.Worklist.LinkSettings = fileContents.Worklist.LinkSettings && model.Worklist.CanLinkSettings && model.Worklist.CanLinkSettings;

                    model.Analysis.Worklist.WorkListSort = fileContents.Worklist.WorkListSort;

                }
                return entriesToSelect;

            }
            finally
            {
                // Runs on every exit, including the early return on cancel and any exception, so
                // the busy cursor started above is always ended.
                MouseUtilities.EndLongOperation();
                // Exactly one new top-level entry means a single file was opened, so the busy
                // cursor is started again for the gate calculation that follows. Child inserts
                // leave the top-level count unchanged and never restart it.
                if (model.Worklist.Count == initialCount + 1)
                {
                    // A worklist entry has been opened, so turn on the long
                    // operation prior to auto-calculate of gates.
                    MouseUtilities.BeginLongOperation();
                }
            }
        }

        /// <summary>
        /// Blanks the file name unless its extension belongs to one of the application's master
        /// file types.
        /// </summary>
        private static void PruneUnwantedFileName(WorklistEntry we)
        {
            // Ensure that for single files we can only use files of the same type i.e. we can not
            // mix and match .fcs and .flk or .lmd and .csv files.
            var masterFileType = ApplicationState.CurrentState.MasterFileTypes.SelectMany(type => type.Extensions);

            // Extensions are compared upper-cased with the invariant culture, so ".fcs" and ".FCS"
            // match. A file with no extension gets an empty string and is blanked unless an empty
            // extension is listed.
            if (!masterFileType.Select(ext => ext.ToUpperInvariant()).Contains(Path.GetExtension(we.FileName).ToUpperInvariant()))
            {
                // Ignore the file name - we do not need it.
                we.FileName = string.Empty;
            }
        }

        /// <summary>
        /// Get indexes of unused locations 
        /// </summary>
        /// <param name="worklist">Analaysis Model</param>
        /// <param name="startIndex">Index from which search to be done upon</param>
        /// <param name="skipUsedLocations">whether locations in the worklist have to be skipped for searching or not</param>
        /// <returns>Enumarated give location </returns>
        public static IEnumerable<int> FindLocations(Model.Worklist worklist, int startIndex, bool skipUsedLocations)
        {
            // When skipUsedLocations is false the set stays empty, so every location in the cycle
            // is yielded, including ones already held by entries.
            var usedLocations = skipUsedLocations ? new HashSet<int>(worklist.Select(we => we.Location)) : new HashSet<int>();
            // A startIndex of 0 or above WorklistMax is yielded first but never reached again
            // after the wrap, so the loop only ends if it was within 1..WorklistMax.
            int i = startIndex;
            do
            {
                if (!usedLocations.Contains(i))
                    yield return i;
                // Wraps from WorklistMax back to 1, never to 0, so locations run 1..WorklistMax.
                // With startIndex 5 and WorklistMax 96 the walk is 5..96, then 1..4, and it stops
                // on returning to 5.
                i = i >= WorklistMax ? 1 : i + 1;
            }
            while (i != startIndex);
        }
    }
}
