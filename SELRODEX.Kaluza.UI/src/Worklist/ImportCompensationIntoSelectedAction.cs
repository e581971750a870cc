using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Properties;
namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Undoable action that loads a compensation file and applies it to the selected entries, or to
    /// one row of the single selected container.
    /// </summary>
    [Serializable]
    public class ImportCompensationIntoSelectedAction : BaseAction
    {
        string FileName;
        int ChildIndex;
        public static void Execute(AnalysisModel model, MruManager mruManager, string fileName, int childIndex)
        {
            #region Validate Args
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (mruManager == null)
            {
                throw new ArgumentNullException("mruManager");
            }
            // An empty file name is reported as a null argument as well.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }
            // must have a selection
            if (model.Worklist.SelectedEntryCount == 0)
            {
                throw new InvalidOperationException();
            }
            // a child index can only be passed when modifying a single selection
            if (1 < model.Worklist.SelectedEntryCount
                && -1 != childIndex)
            {
                throw new InvalidOperationException();
            }
            // if they are modifying a composite, the child index must be in the valid range of children
            WorklistEntry singleSelection;
            // A child index equal to or past the composite's row count is rejected. Its lower
            // bound is not checked here.
            if (1 == model.Worklist.SelectedEntryCount
                && (singleSelection = model.Worklist[model.Worklist.SelectedEntryIndex]).IsComposite()
                && (singleSelection.Children.Count <= childIndex))
            {
                throw new InvalidOperationException();
            }
            #endregion

            // inner optimization: exclude compensation entries from the selection - operating over those requires clearing compensation references, which is an unnecessary task
            bool compensationResurrect = false;
            var fileSelection = new List<WorklistEntry>();
            var selectedCompensationIndices = new List<int>();
            // Selected compensation entries are temporarily deselected so the action only sees
            // file entries. All selected indexes are recorded so the full selection can be
            // restored afterwards.
            for (int i = 0; i < model.Worklist.Count; ++i)
            {
                WorklistEntry entry = model.Worklist[i];
                // the crux of the inner optimization - will operate on the remaining selection to preserve the indices that they used to make the selection
                if (entry.IsSelected)
                {
                    selectedCompensationIndices.Add(i);
                    if (entry.IsCompensation())
                    {
                        entry.IsSelected = false;
                        compensationResurrect = true;
                    }
                    else
                    {
                        fileSelection.Add(entry);
                    }
                }
            }
            try
            {
                model.Execute(new ImportCompensationIntoSelectedAction(fileName, new WorklistModelSelection(fileSelection), childIndex));
            }
            catch (KaluzaException)
            {
                mruManager.RemoveFromMru(fileName);
                throw;
            }
            finally
            {
                // Runs on success and on failure, so deselected compensation entries are always
                // reselected and the view is told of the change.
                if (compensationResurrect)
                {
                    // note: hack to get around the WorklistSelection class's naivety, and to allow undo to work; this might be hacky because the viewmodel is caused to change
                    foreach (int i in selectedCompensationIndices)
                    {
                        model.Worklist[i].IsSelected = true;
                    }
                    model.PerformChange();
                }
            }
        }
        private ImportCompensationIntoSelectedAction(string fileName, WorklistModelSelection selection, int childIndex)
            : base(selection)
        {
            FileName = fileName;
            ChildIndex = childIndex;
        }
        #region BaseAction
        public override string Description
        {
            get { return Resources.Worklist_ActionDescription_ImportCompensation; }
        }
        #endregion BaseAction
        public WorklistModelSelection Selection
        {
            get { return (WorklistModelSelection)(base.Selection); }
        }
        protected override void Execute(IModel model)
        {
            #region Validate Args
            AnalysisModel am = model.GetAnalysisModel();
            #endregion

            // open up the file as edit-able worklist entries
            using (var fileContents = new FileContents(new List<string> { FileName }, am.Repository, true))
            {
                // Any load error aborts before the model changes, so the action fails without
                // partial edits.
                if (0 < fileContents.ErrorMessages.Count())
                {
                    throw new KaluzaException(fileContents.ErrorMessages);
                }

                #region Logic for COMPENSATION
                // extract the compensation description
                WorklistEntry compensationFile = fileContents.Worklist[0];
                // The path given by the user is set as the file name, overriding the one the
                // loader set.
                compensationFile.FileName = FileName;

                // look for the index in the worklist, so that we can use the file contents to modify it as a template
                var entryIndexes = Selection.Entries.Select(we => am.Worklist.IndexOf(we)).ToList();
                if (-1 == ChildIndex)
                {
                    // apply the compensation to all of the selected containers
                    ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(compensationFile, am.Worklist, entryIndexes);
                }
                else
                {
                    // apply the compensation to the specific index inside of the given container
                    var childWorklist = am.Worklist[entryIndexes[0]].Children;
                    var childIndex = new List<int> { ChildIndex };
                    ApplyCompensationActionUtilities.ApplyCompensationInnerExecute(compensationFile, childWorklist, childIndex);
                }
                #endregion
            }
        }
    }
}
