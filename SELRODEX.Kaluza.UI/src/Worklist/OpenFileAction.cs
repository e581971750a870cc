using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Give an action to importing the given XML file names and placing his at
    /// the end of the worklist.
    /// </summary>
    /// <remarks>
    /// During execution of this action the <c>DataProtocol</c> of each loaded
    /// file will be converted to the protocol version currently in use by
    /// Kaluza.
    /// </remarks>
    [SerializableAttribute()]
    public class OpenFileAction : BaseAction
    {
        /// <summary>
        /// MRU Manager
        /// </summary>
        [NonSerialized]
        private MruManager MruManager;

        /// <summary>
        /// UI interaction callback to display unloadable file errors
        /// </summary>
        private Action<Exception> DisplayUnloadableFiles;

        /// <summary>
        /// UI interaction callback to ask user whether to continue opening or to
        /// stop when we hit worklist limit.
        /// </summary>
        private Func<ContainerType, bool> ContinueOpenOnOverflow;


        /// <summary>
        /// A list of file names for Files to be opened in worklist
        /// </summary>
        private IList<String> FileNames;

        /// <summary>
        /// Set whether after open the imported files will replace the current selection in Worklist or not.
        /// </summary>
        private SelectionSideEffect SelectionSideEffect;

        /// <summary>
        /// If the worklist entry needs to be flowed to a particular location. 
        /// </summary>
        private int? TargetLocation;

        /// <summary>
        /// Whether the entry needs to be pushed to a particular location.
        /// </summary>
        private bool Push;

        /// <summary>
        /// Run Open File Action
        /// </summary>
        /// <param name="mruManager">MruManager</param>
        /// <param name="model">The AnalysisModel</param>
        /// <param name="fileNames">The file names</param>
        /// <param name="continueOpenOnOverflow">Process to execute when user tries to import file when worklist already has max entries</param>
        /// <param name="displayUnloadableFiles">Process to execute when some files are unloadable</param>
        public static void Execute(MruManager mruManager, AnalysisModel model, IList<String> fileNames, Func<ContainerType, bool> continueOpenOnOverflow, Action<Exception> displayUnloadableFiles, SelectionSideEffect selectionSideEffect, Nullable<int> targetLocation, bool push)
        {
            if (mruManager == null)
            {
                throw new ArgumentNullException("mruManager");
            }
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            if (fileNames == null)
            {
                throw new ArgumentNullException("fileNames");
            }
            if (continueOpenOnOverflow == null)
            {
                throw new ArgumentNullException("continueOpenOnOverflow");
            }
            if (displayUnloadableFiles == null)
            {
                throw new ArgumentNullException("displayUnloadableFiles");
            }
            if (fileNames.Count == 0)
            {
                throw new InvalidOperationException();  //Action is not available when no file is specified to fill the worklist
            }
            model.Execute(new OpenFileAction(mruManager, fileNames, continueOpenOnOverflow, displayUnloadableFiles, selectionSideEffect, targetLocation, push));
        }

        /// <summary>
        /// Constructs an OpenFileAction for a worklist model.
        /// </summary>
        /// <param name="mruManager">MruManager</param>
        /// <param name="fileNames">The file names</param>
        /// <param name="continueOpenOnOverflow">Process to execute when user tries to import file when worklist already has max entries</param>
        /// <param name="displayUnloadableFiles">Process to execute when some files are unloadable</param>
        private OpenFileAction(MruManager mruManager, IList<String> fileNames, Func<ContainerType, bool> continueOpenOnOverflow, Action<Exception> displayUnloadableFiles, SelectionSideEffect selectionSideEffect, Nullable<int> targetLocation, bool push)
        {
            this.MruManager = mruManager;
            this.FileNames = fileNames;
            this.ContinueOpenOnOverflow = continueOpenOnOverflow;
            this.DisplayUnloadableFiles = displayUnloadableFiles;
            this.SelectionSideEffect = selectionSideEffect;
            this.TargetLocation = targetLocation;
            this.Push = push;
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
                return Properties.Resources.Worklist_ActionDescription_OpenFile;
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
        /// Places all the entries from the loaded files at the end of the worklist.
        /// </summary>
        /// <param name="model">The worklist.</param>
        /// <exception cref="System.ArgumentException">Thrown when an error occurred.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown when an error occurred.</exception>
        protected override void Execute(IModel model)
        {
            AnalysisModel am = WorklistUtilities.GetAnalysisModel(model);

            // This is captured before any file is loaded, because the location rules below depend
            // on whether the worklist had entries before this import.
            bool worklistContainsEntries = am.Worklist.Count > 0;

            // Opening into a full worklist fails at once with a limit message instead of loading
            // files that could not be placed.
            if (am.Worklist.Count == Model.Worklist.GetMaximumCount(0))
            {
                throw new KaluzaException(WorklistMessages.OpenReachedLimitAlready(Model.Worklist.GetMaximumCount(0)));
            }

            bool hitWorklistCountLimit = false;
            if (SelectionSideEffect != SelectionSideEffect.NoSelection)
            {
                WorklistUtilities.ClearWorklistSelection(am);
            }

            List<WorklistEntry> entriesFromFileContents = null;

            // The busy cursor covers only the FileContents constructor; it is ended as soon as the
            // using block is entered.
            MouseUtilities.BeginLongOperation();

            using (FileContents fileContents = new FileContents(FileNames, am.Repository, false))
            {
                MouseUtilities.EndLongOperation();

                // any files missing a corresponding spill file become errors
                fileContents.MarkCompensationFilesAsErrors();

                // if compensation files failed to load, any data sets are applied with the current compensation
                fileContents.ExecuteLoad();

                // -1, the current count and 0 are passed as arguments; hitWorklistCountLimit
                // reports whether the import stopped at the maximum.
                entriesFromFileContents = WorklistUtilities.AddFileContentsToWorklist(am, MruManager,
                    fileContents, -1, am.Worklist.Count, 0, ContinueOpenOnOverflow, DisplayUnloadableFiles, SelectionSideEffect, out hitWorklistCountLimit);

                // if user tries to import >max worklist entries, then process is halted at max and the rest are ignored. So, need to stop action.
                this.IsCanceled = (fileContents.Worklist.Count == 0 || hitWorklistCountLimit) ? true : false;
            }

            #region Observed behavior of setting the target location

            /******************************************

            When TargetLocation is not specified

            (i) Worklist has 0 entries

                a. Single entry imported
                    => location should be 1

                b. Multiple entries with same location
                    => location should be batch location + 1

                c. Multiple entries with different locations
                    => location should be assigned as is for multiple entries

            (ii) Worklist already has entries

                a. Single entry imported
                    => location should be 0 (no input location i.e. auto)

                b. Multiple entries with same location
                    => location should be 0 (no input location i.e. auto)

                c. Multiple entries with different locations
                    => location should be assigned as is for multiple entries

            When TargetLocation is specified
            (i) Agnostic to number of entries; the location becomes the input target location
                , if push is true then locations get pushed as required

                a. Input target location = 0
                    => the importing entry is assigned this location regardless of the worklist                        not empty or empty condition

                b. Input target location is not 0
                    => location should be input target location regardless of the worklist not                         empty or empty condition

            ******************************************/

            #endregion

            if (ApplicationState.CurrentState.IsAcquisition
                && entriesFromFileContents != null &&  entriesFromFileContents.Count > 0)
            {
                // if worklist did not have entries, then user might have imported entries with multiple locations,
                // so flow by location
                bool areWorklistLocationsFlowed =
                        entriesFromFileContents.Select(we => we.Location).Distinct().Count() != entriesFromFileContents.Count;

                // With an empty worklist and all locations distinct, only entries whose location
                // is 0 are flowed, so the locations read from the files are kept. For example,
                // three imported entries at locations 2, 5 and 7 keep those locations.
                IEnumerable<WorklistEntry> entriesToLocationFlow = (worklistContainsEntries || areWorklistLocationsFlowed)
                    ? entriesFromFileContents : am.Worklist.Where(we => we.Location == 0);

                // Nothing is flowed when no entry qualifies, for example when every entry already
                // has a location.
                if (entriesToLocationFlow.Any())
                {
                    // SetLocation is performed directly inside this action rather than through
                    // model.Execute, so it is part of the same undo step.
                    SetLocation setLocationAction = new SetLocation(new WorklistModelSelection(entriesToLocationFlow), TargetLocation, Push);
                    setLocationAction.Perform(am);
                }
            }
        }
    }
}
