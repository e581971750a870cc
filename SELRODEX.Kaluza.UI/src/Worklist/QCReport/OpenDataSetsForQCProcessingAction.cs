using SELRODEX.Kaluza.Core;
using System;
using System.Linq;
using SELRODEX.Kaluza.UI.Properties;
using System.Collections.Generic;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.Model;
[assembly: RegisterForPersistence(typeof(SELRODEX.Kaluza.UI.Worklist.QCReport.OpenDataSetsForQCProcessingAction))]

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    /// <summary>
    /// Append batch entry is added here to insert or acts mostly like append batch entry in batch list
    /// </summary>
    [System.Serializable]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public sealed class OpenDataSetsForQCProcessingAction : BaseQCAction
    {
        [System.NonSerialized]
        private bool ClearList;
      
        [System.NonSerialized]
        private int InsertAt;

        [System.NonSerialized]
        private string[] FileNames;
        
        [System.NonSerialized]
        private Func<bool> ConfirmClearBatchList;
        [System.NonSerialized]
        private Action<System.Exception> DisplayUnloadableFiles;
        [System.NonSerialized]
        private Action DisplayLimitReached;
        /// <summary>
        /// Never set in the code shown, so the CurrentEntryIndexMoved property always reports
        /// false.
        /// </summary>
        [System.NonSerialized]
        private bool _CurrentEntryIndexMoved;
        /// <summary>
        /// Let the presenter know if the current batch entry index moved so that
        /// the presenter can make sure that the qc input entry that is currently being interacted with
        /// is still valid.
        /// </summary>
        /// <param name="presenter">QCpresenter</param>
        /// <param name="fileNames">File names of all qc input data sets starting with the first entry</param>
        /// <param name="insertAt">Index in the list where the files will be inserted at</param>
        /// <param name="displayUnloadableFiles">To diaply unaloadable files</param>
        /// <param name="displayLimitReached">To notify all the files has been scheduled for loading and max number of files has been hit</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "The presenter is asserted with the Presenter parameter property setter")]
        public static void ExecuteInsertIntoQCReportProcessList(QCReportPresenter presenter,
            string[] fileNames, int insertAt, Action<System.Exception> displayUnloadableFiles, Action displayLimitReached)
        {
            if (presenter == null)
            {
                throw new System.ArgumentNullException("presenter");
            }
            //No need of confirmation for opening new datasets in case of QC
            //No need of clear list flag so no constructor validation for the same
            OpenDataSetsForQCProcessingAction action = new OpenDataSetsForQCProcessingAction(presenter, fileNames, insertAt, null,
                displayUnloadableFiles, displayLimitReached);
            action.Perform(presenter.Model);
            // PerformChange runs after Perform so the model reports the change only once all files
            // are in.
            presenter.Model.PerformChange();
        }

        /// <summary>
        /// Append to the quality check report process list which is associated with 'Add datasets' menu
        /// item in quality check report
        /// </summary>
        /// <param name="presenter">QCReportPresenter</param>
        /// <param name="fileNames">File Names</param>
        /// <param name="displayUnloadableFiles">To diaply unaloadable files</param>
        /// <param name="displayLimitReached">To notify all the files has been scheduled for loading and max number of files has been hit</param>
        public static void ExecuteAppendToQCReportProcessList(QCReportPresenter presenter, string[] fileNames,
            Action<System.Exception> displayUnloadableFiles, Action displayLimitReached)
        {
            if (presenter == null)
            {
                throw new System.ArgumentNullException("presenter");
            }

            //passed model by presenter
            //passed selection by presenter
            OpenDataSetsForQCProcessingAction.ExecuteInsertIntoQCReportProcessList(
                presenter, fileNames, 0, displayUnloadableFiles, displayLimitReached);
        }
        [System.NonSerialized]
        private List<KaluzaMessage> FileOpenErrors = new List<KaluzaMessage>();

        /// <summary>
        /// To open qc data set
        /// </summary>
        /// <param name="presenter">QCPresenter</param>
        /// <param name="fileNames">File Name</param>
        /// <param name="insertAt">Position to be inserted at, always zero for QC</param>
        /// <param name="confirmClearBatchList">Not used as clear is set to false</param>
        /// <param name="displayUnloadableFiles">To diaply unaloadable files</param>
        /// <param name="displayLimitReached">To notify all the files has been scheduled for loading and max number of files has been hit</param>
        private OpenDataSetsForQCProcessingAction(QCReportPresenter presenter, string[] fileNames,
            int insertAt, Func<bool> confirmClearBatchList, Action<System.Exception> displayUnloadableFiles, Action displayLimitReached)
            : base(presenter)
        {
            if (fileNames == null || fileNames.Length == 0)
            {
                throw new System.ArgumentNullException("fileNames");
            }
            if (displayUnloadableFiles == null)
            {
                throw new System.ArgumentNullException("displayUnloadableFiles");
            }
            if (displayLimitReached == null)
            {
                throw new System.ArgumentNullException("displayLimitReached");
            }
            FileNames = fileNames;
            InsertAt = insertAt;
            ConfirmClearBatchList = confirmClearBatchList;
            DisplayUnloadableFiles = displayUnloadableFiles;
            DisplayLimitReached = displayLimitReached;
        }
        /// <summary>
        /// Gets the description of the action
        /// </summary>
        public override string Description
        {
            get
            {
                return QCReportResources.QC_ActionDescription_AppendToQCReportProcessList;
            }
        }

        /// <summary>
        /// Gets whether the current batch entry index moved when 
        /// the action was performed.
        /// </summary>
        public bool CurrentEntryIndexMoved
        {
            get
            {
                return _CurrentEntryIndexMoved;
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
        /// Execute
        /// </summary>
        protected override void Execute(IModel model)
        {
            QCReportPresenter presenter = Selection.Presenter;
            bool isOpenCanceled = false;
            bool isMaxBatchCountHit = false;
            List<FileContents> loadedFiles = new List<FileContents>();
            // Loading runs behind a progress dialog. The callback reports whether the user
            // canceled and whether the count limit was hit, with the current input count passed in
            // as the starting point.
            ProgressDialog.DoWork(
                new OpenQCDataSetsConstituent(
                    presenter.Model,
                    FileNames,
                    ref loadedFiles,
                    ref FileOpenErrors,
                    (c, m) =>
                    {
                        isOpenCanceled = c;
                        isMaxBatchCountHit = m;
                    }, presenter.QCInputList.Count));

            //If import was cancelled, the worklist must be deleted and the protocol reverted to whatever came before.
            if (isOpenCanceled)
            {
                // On cancel nothing is inserted, and errors collected so far are not shown.
                IsCanceled=true;
            }
            //If file load actually occurred, then fill in the worklist and protocol
            else
            {
                foreach(FileContents fileContents in loadedFiles)
                {
                     // Files are inserted in load order, and only after the dialog closes.
                     presenter.QCInputList.Insert(fileContents);
                }
                if (FileOpenErrors.Count > 0)
                {
                    // Files that did load are kept even when others failed.
                    DisplayUnloadableFiles(new KaluzaException(FileOpenErrors));
                }
                if (isMaxBatchCountHit)
                {
                    // The limit notice comes after the error notice, and both can be shown.
                    DisplayLimitReached();
                }
            }
        }
    }
}
