/*
 * Opens one file and, if it yields any worklist entries, copies the first entry's protocol into a
 * new QCReport worklist entry. It also turns on data set names in every plot title and records the
 * file in the presenter's recently used list. If the load reports any error messages, the file is
 * removed from that list again. The error is then passed to the caller's callback and the action
 * is marked canceled. Otherwise the presenter's current entry index is reset and group
 * highlighting is refreshed.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using System;
using System.Linq;
using SELRODEX.Kaluza.UI.Properties;
using System.Collections.Generic;
using SELRODEX.Kaluza.UI.Common;

[assembly: RegisterForPersistence(typeof(SELRODEX.Kaluza.UI.Worklist.QCReport.Actions.OpenAndAppendFirstQCEntryAction))]
namespace SELRODEX.Kaluza.UI.Worklist.QCReport.Actions 
{
    [System.Serializable]
    internal class OpenAndAppendFirstQCEntryAction:BaseAction
    {
        /// <summary>
        /// These fields are not serialized, so they hold values only in the instance built by the
        /// constructor.
        /// </summary>
        [System.NonSerialized]
        private string FileName;
        [System.NonSerialized]
        private Action<System.Exception> DisplayUnloadableFiles;
       
        public OpenAndAppendFirstQCEntryAction(QCReportPresenter presenter,string fileName,
            Action<System.Exception> displayUnloadableFiles) :
            base(new QCReportSelection(presenter))
        {
            // An empty file name is rejected as well as null, and the error callback is required
            // because Execute always calls it when errors occur.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new System.ArgumentNullException("fileName");
            }
            if (displayUnloadableFiles == null)
            {
                throw new System.ArgumentNullException("displayUnloadableFiles");
            }
            FileName = fileName;
            DisplayUnloadableFiles = displayUnloadableFiles;
        }
        public override string Description
        {
            get
            {
                // The description is an empty string.
                return string.Empty;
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
        /// To open first qc file
        /// </summary>
        /// <param name="model">Analysis Model</param>
       protected override void Execute(IModel model)
        {
            AnalysisModel analysisModel = WorklistUtilities.GetAnalysisModel(model);
            QCReportPresenter qcReportPresenter = Selection.Presenter;
           
                // The using block disposes the loaded contents once the protocol has been copied
                // and errors have been checked.
                using (FileContents fileContents = new FileContents(FileName, analysisModel.Repository, false))
                {
                    // Compensation files are marked as errors before loading, so they surface
                    // through ErrorMessages instead of being used.
                    fileContents.MarkCompensationFilesAsErrors();
                    fileContents.ExecuteLoad();
                    if (fileContents.Worklist.Count > 0)
                    {
                        // Only the first loaded entry supplies the protocol; any further entries
                        // are ignored.
                        WorklistEntry worklistEntry = fileContents.Worklist[0];
                        //onlyh first QC file can set  up protocol originating from file
                        worklistEntry.FileName = string.Empty;

                        // A fresh QCReport entry is set up with an empty child list and cleared
                        // custom parameter content before the file's protocol is copied onto it.
                        WorklistEntry newEntry = analysisModel.Worklist.AddNew();
                        WorklistUtilities.ApplyNewProtocolConfiguration(analysisModel, newEntry, ContainerType.QCReport);
                        newEntry.Children.Clear();
                        newEntry.Protocol.ClearCustParamProtocolContent(false, true);

                        worklistEntry.Protocol.CopyTo(newEntry.Protocol);
                        // Plot items get data set names in their titles because the QC report
                        // shows more than one data set.
                        foreach (var sheetNode in newEntry.Protocol.Sheets.AllNodes)
                        {
                            var plotItem = sheetNode.Item as PlotSheetItem;
                            if (plotItem != null)
                                plotItem.ShowDataSetNameInTitle = true;
                        }
                        qcReportPresenter.MruManager.AddToMru(FileName);
                    }

                    if (ProtocolLevelAuditTrail.IsAuditTrailSupported)
                    {
                        ProtocolLevelAuditTrail.AddAuditTrailForOpenDocumentInBulk(fileContents.FileNames);
                    }

                    // The file is added to the recently used list only when it yielded an entry,
                    // but it is removed whenever any error message exists. The new entry is not
                    // rolled back here; the action is only marked canceled.
                    if (fileContents.ErrorMessages.Count() > 0)
                    {
                        qcReportPresenter.MruManager.RemoveFromMru(FileName);
                        // Let the caller know about the error
                        DisplayUnloadableFiles(new KaluzaException(fileContents.ErrorMessages));
                        IsCanceled=true;
                    }
                    else
                    {
                        // -1 means no QC input entry is current after the open.
                        qcReportPresenter.CurrentEntryIndex = -1;
                        qcReportPresenter.UpdateGroupHighlight();
                    }
                }
        }
    }
}
