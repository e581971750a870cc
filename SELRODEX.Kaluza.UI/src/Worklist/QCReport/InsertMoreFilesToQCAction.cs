using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.AuditTrail;
using System;
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.Kaluza.UI.Common;

[assembly: RegisterForPersistence(typeof(SELRODEX.Kaluza.UI.Worklist.QCReport.InsertMoreFilesToQCAction))]
namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    /// <summary>
    /// Open a data set for input in the worklist and open the
    /// protocol
    /// </summary>
    [System.Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class InsertMoreFilesToQCAction : BaseQCAction
    {
        private ContainerType ContainerType;

        [System.NonSerialized]
        private string[] FileNames;
        [System.NonSerialized]
        private Func<bool> ConfirmClearBatchList;
        [System.NonSerialized]
        private Action<System.Exception> DisplayUnloadableFiles;
        [System.NonSerialized]
        private Action DisplayLimitReached;

        /// <param name="presenter"></param>
        /// <param name="fileNames">
        /// list of files; must not be null or empty
        /// </param>
        /// <param name="displayUnloadableFiles"></param>
        /// <param name="displayLimitReached"></param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "The presenter is asserted with the Presenter parameter property setter")]
        public static void Execute(QCReportPresenter presenter, string[] fileNames,
            Action<System.Exception> displayUnloadableFiles, Action displayLimitReached)
        {
            if (presenter == null)
            {
                throw new ArgumentNullException("presenter");
            }
            // An empty array is rejected in the same way as null.
            if (fileNames == null || fileNames.Length == 0)
            {
                throw new ArgumentNullException("fileNames");
            }
            if (displayUnloadableFiles == null)
            {
                throw new ArgumentNullException("displayUnloadableFiles");
            }
            if (displayLimitReached == null)
            {
                throw new ArgumentNullException("displayLimitReached");
            }
            InsertMoreFilesToQCAction action = new InsertMoreFilesToQCAction(presenter, fileNames,
                displayUnloadableFiles, displayLimitReached);
            action.Perform(presenter.Model);
        }
        [System.NonSerialized]
        private List<KaluzaMessage> FileOpenErrors = new List<KaluzaMessage>();

        private InsertMoreFilesToQCAction(QCReportPresenter presenter, string[] fileNames,
            Action<System.Exception> displayUnloadableFiles, Action displayLimitReached)
            : base(presenter)
        {
            FileNames = fileNames;
            DisplayUnloadableFiles = displayUnloadableFiles;
            DisplayLimitReached = displayLimitReached;
        }

        /// <summary>
        /// Gets the description for the action
        /// </summary>
        public override string Description
        {
            get
            {
                return string.Format(CultureInfo.CurrentCulture,
                    Resources.Worklist_ActionDescription_CreateContainerFromSelected,
                    ContainerType.Description());
            }
        }

        /// <summary>
        /// Gets a value indicating whether worklist actions ignore the selection.
        /// By definition, all worklist actions must modify worklist entries so when this
        /// value is true, the worklist entries that are modified change behind the scenes so that
        /// Undo will perform a predictable action.
        /// </summary>
        public override bool ModifyWorklistEntryIgnoresActionSelection
        {
            get
            {
                return true;
            }
        }


        public QCReportSelection Selection
        {
            get
            {
                return (QCReportSelection)base.Selection;
            }
        }

        /// <summary>
        /// Execute the InsertMoreFilesToQC action
        /// </summary>
        /// <param name="model"></param>
        protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = WorklistUtilities.GetAnalysisModel(model);
            QCReportPresenter presenter = Selection.Presenter;
            for (int index = 0; index < FileNames.Length; index++)
            {
                // These file contents are never disposed in this loop; ownership is assumed to
                // pass to the QC input list.
                FileContents fileContents = new FileContents(FileNames[index], analysisModel.Repository, false);
                fileContents.MarkCompensationFilesAsErrors();

                fileContents.ExecuteLoad();
                // Errors are gathered here and shown once all files have been processed.
                FileOpenErrors.AddRange(fileContents.ErrorMessages);

                bool isLimitReached = presenter.QCInputList.InsertDragFiles(fileContents, analysisModel);
                if (isLimitReached)
                {
                    DisplayLimitReached();
                    // If the first file import fails because we are at the limit, there could be an old
                    // BatchEntry worklist entry or protocol and we will not modify it.
                    if (index > 0 && analysisModel.Worklist.Count == 1)
                        analysisModel.Worklist[0].IsModified = true;
                    // The files after the limit are not loaded at all.
                    break;
                }
                else
                {
                    // Marks the single worklist entry as changed so that saving and undo pick up
                    // the inserted files.
                    if (analysisModel.Worklist.Count == 1)
                    {
                        analysisModel.Worklist[0].IsModified = true;
                    }
                }
            }
            if (FileOpenErrors.Count > 0)
            {
                DisplayUnloadableFiles(new KaluzaException(FileOpenErrors));
            }
        }
    }
}
