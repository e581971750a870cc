/*
 * Background progress step that loads a batch of files as QC data sets, one at a time, into lists
 * the caller supplied. DoWork opens each file and gathers its error messages. It keeps only files
 * that produced worklist entries and adds their entry counts to a running total. It stops early on
 * Cancel, or once the total reaches the QC report maximum. It then records an audit trail for the
 * files it tried, reports the outcome through the callback, and finally signals completion.
 */
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.AuditTrail;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using System;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    public class OpenQCDataSetsConstituent : ProgressConstituent
    {
        /// <summary>
        /// Number of files in the batch, used as the progress bar's upper bound.
        /// </summary>
        private int ProgressMaximum;

        /// <summary>
        /// Count of files started so far; it drives the progress text and bar.
        /// </summary>
        private int ProgressValue;

        /// <summary>
        /// Set by Cancel and read only at the start of each loop pass, so a file that is already
        /// loading finishes first.
        /// </summary>
        private bool IsCanceled;

        private AnalysisModel Model;

        private string[] FileNames;

        /// <summary>
        /// Same list object the caller passed in, so loaded files added here are visible to the
        /// caller. Dispose leaves it untouched.
        /// </summary>
        private List<FileContents> FileContentsList;

        /// <summary>
        /// Caller's error list; the messages from every opened file are appended to it, whether or
        /// not that file yielded entries.
        /// </summary>
        private List<KaluzaMessage> FileOpenErrors;

        /// <summary>
        /// Called once at the end of DoWork with the cancel flag and the early-stop flag computed
        /// there.
        /// </summary>
        private Action<bool, bool> CountAndCancelCallback;

        /// <summary>
        /// Starts at the caller's current input count and grows as files are loaded.
        /// </summary>
        private int QCInputListCount;

        public OpenQCDataSetsConstituent(AnalysisModel model, string[] fileNames, ref List<FileContents> fileContentsList, ref List<KaluzaMessage> fileOpenErrors, Action<bool, bool> countAndCancelCallback, int qcInputListCount)
            : base(true)
        {
            this.Model = model;
            this.FileNames = fileNames;
            this.FileContentsList = fileContentsList;
            this.FileOpenErrors = fileOpenErrors;
            this.CountAndCancelCallback = countAndCancelCallback;
            this.QCInputListCount = qcInputListCount;
            this.ProgressMaximum = fileNames.Length;
        }

        private void PerformProgressUpdate()
        {
            // Incremented before reporting, so the first file shows as 1 of N.
            this.ProgressValue++;
            var args = new ProgressDialogEventArgs();
            args.LeftText = string.Format(CultureInfo.CurrentCulture, QCReportResources.QC_OpenFileToProcess_ConstituentProgress, this.ProgressValue, this.ProgressMaximum);
            args.ProgressValue = this.ProgressValue;
            args.ProgressMaximum = this.ProgressMaximum;
            args.ProgressMinimum = 0;
            args.Trim = ProgressDialogTrim.Right;
            this.OnProgressUpdate(args);
        }

        public override void Cancel()
        {
            this.IsCanceled = true;
        }

        public override void DoWork()
        {
            bool addToRecentFilesLocal = false;
            int index = 0;
            List<string> filePaths = new List<string>();
            for (var count = this.FileNames.Length; index < count; index++)
            {
                if (IsCanceled)
                {
                    break;
                }
                PerformProgressUpdate();
                var fileContents = new FileContents(this.FileNames[index], this.Model.Repository, false);
                // Every attempted path is recorded for the audit trail, including files that load
                // nothing.
                filePaths.Add(this.FileNames[index]);
                fileContents.MarkCompensationFilesAsErrors();
                fileContents.ExecuteLoad();
                this.FileOpenErrors.AddRange(fileContents.ErrorMessages);
                // Files with no entries add only their errors.
                if (fileContents.Worklist.Count > 0)
                {
                    this.FileContentsList.Add(fileContents);
                    foreach (var entry in fileContents.Worklist)
                    {
                        // A plain entry counts as one input, and WKMP and WKML containers count
                        // their children; other container types add nothing. For example, one
                        // plain entry plus a WKMP with 3 children adds 4.
                        switch (entry.ContainerType)
                        {
                            case ContainerType.None:
                                this.QCInputListCount++;
                                break;

                            case ContainerType.WKMP:
                                this.QCInputListCount += entry.Children.Count;
                                break;

                            case ContainerType.WKML:
                                this.QCInputListCount += entry.Children.Count;
                                break;
                        }
                    }
                }
                // Checked after each file, so the last file loaded can push the total past the
                // maximum. The remaining files are not opened.
                if (this.QCInputListCount >= Constants.MaximumQCReportListCount)
                {
                    break;
                }
            }
            if (ProtocolLevelAuditTrail.IsAuditTrailSupported && filePaths.Count > 0)
            {
                ProtocolLevelAuditTrail.AddAuditTrailForOpenDocumentInBulk(filePaths);
            }
            // True if the total went over the maximum, or if the loop broke before the last file.
            // For example, 5 files with no break leave index at 5, so the second test is false. A
            // break while handling the second file leaves index at 1, which is below 4, so it is
            // true.
            addToRecentFilesLocal = this.QCInputListCount > Constants.MaximumQCReportListCount || index < this.FileNames.Length - 1;
            // The callback runs before OnComplete, so the caller has both flags before completion
            // is signalled.
            this.CountAndCancelCallback(this.IsCanceled, addToRecentFilesLocal);
            this.OnComplete();
        }

        /// <summary>
        /// Releases the model, file names and callback. The shared result lists are not cleared.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Model = null;
                this.FileNames = null;
                this.CountAndCancelCallback = null;
            }
            base.Dispose(disposing);
        }
    }
}
