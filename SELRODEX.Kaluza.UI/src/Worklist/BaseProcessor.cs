/*
 * Drives a batch run for a progress dialog: DoWork picks, from the stored process type, either a
 * loop that calls the subclass's PerformProcessing while entries remain or a single call, and both
 * paths end with OnComplete. Subclasses supply the per-entry work, the progress maximum, the first
 * sheet and the output flags, while the helpers here print, export PDFs and feed the CSV
 * accumulators. Print queue, ticket, output folder, file name and CSV accumulators all live in the
 * shared ProcessorOutputAccumulator, so choices made in one run are reused by any processor
 * holding the same accumulator. The Execute helpers read the queue, ticket and folder that
 * PerformUserPrompting stores, so prompting must have filled them before those helpers run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Worklist.Batch;

namespace SELRODEX.Kaluza.UI.Worklist
{
    /// <summary>
    /// Runs batch processing either over all entries or for a single next entry, reporting
    /// progress. Prompts and outputs are shared through the accumulator.
    /// </summary>
    public abstract class BaseProcessor : ProgressConstituent
    {
        /// <summary>
        /// Count of progress updates in the current run; ProcessAll and ProcessNext reset it to
        /// zero and BroadcastProgressUpdate raises it by one per call.
        /// </summary>
        private double ProgressValue;
        /// <summary>
        /// Upper bound reported to the progress dialog, taken from the subclass for the kind of run
        /// being started.
        /// </summary>
        private double ProgressMaximum;
        /// <summary>
        /// Decides the branch taken in DoWork; it can be changed through ProcessType, so one
        /// processor can switch between runs.
        /// </summary>
        private BatchProcessType _ProcessType;
        /// <summary>
        /// Never null once constructed; every shared output property below reads and writes through
        /// it.
        /// </summary>
        private readonly ProcessorOutputAccumulator _OutputAccumulator;
        /// <summary>
        /// Called once per loop pass in ProcessAll and once in ProcessNext; it must change what
        /// HasMoreEntriesToProcess reports, or ProcessAll only stops through cancellation.
        /// </summary>
        protected abstract void PerformProcessing();
        /// <summary>
        /// Should equal the number of BroadcastProgressUpdate calls the run makes, because each
        /// call adds one; a maximum of 4 with four updates ends at 4 of 4.
        /// </summary>
        protected abstract int CalculateProcessAllProgressMaximum();
        protected abstract int CalculateProcessNextProgressMaximum();
        /// <summary>
        /// Used only to preset the print dialog's page size; a result that is not a ReportSheet
        /// leaves the media size alone.
        /// </summary>
        protected abstract SELRODEX.Kaluza.Model.Sheet DetermineFirstSheet();
        protected abstract bool HasMoreEntriesToProcess { get; }
        /// <summary>
        /// Exporting sheets, exporting statistics and saving analysis together make up
        /// IsGeneratingFileOutputs, which gates the folder prompt; IsPrintingSheets gates only the
        /// print dialog.
        /// </summary>
        protected abstract bool IsExportingStatistics { get; set; }
        protected abstract bool IsExportingSheets { get; set; }
        protected abstract bool IsPrintingSheets { get; set; }
        protected abstract bool IsSavingAnalysis { get; set; }
        protected abstract string FolderBrowserDescription { get; }
        /// <summary>
        /// This index and TotalDisplayCount become the first and second format arguments of the
        /// default progress text.
        /// </summary>
        protected abstract int CurrentEntryDisplayIndex { get; }
        protected abstract int TotalDisplayCount { get; }

        /// <summary>
        /// Passes true to the ProgressConstituent base; the accumulator is required because all
        /// output state is read through it.
        /// </summary>
        protected BaseProcessor(BatchProcessType processType, ProcessorOutputAccumulator outputAccumulator)
            : base(true)
        {
            if (outputAccumulator == null)
            {
                throw new ArgumentNullException(nameof(outputAccumulator));
            }

            this._ProcessType = processType;
            this._OutputAccumulator = outputAccumulator;
        }

        /// <summary>
        /// An enum value other than All or Next throws InvalidOperationException before any
        /// progress value is reset or any work is done.
        /// </summary>
        public override void DoWork()
        {
            switch (_ProcessType)
            {
                case BatchProcessType.All:
                    ProcessAll();
                    return;
                case BatchProcessType.Next:
                    ProcessNext();
                    return;
                default:
                    throw new InvalidOperationException();
            }
        }

        public override void Cancel()
        {
            // Cancelling only sets a flag. ProcessAll checks it after each finished entry, so the
            // current entry always completes.
            IsCanceling = true;
        }

        /// <summary>
        /// If no entries remain at the start, nothing is processed but OnComplete still runs, as it
        /// does after a cancelled loop. IsCanceling is not cleared here, so a processor cancelled
        /// once and run again stops after its first entry.
        /// </summary>
        protected virtual void ProcessAll()
        {
            ProgressMaximum = CalculateProcessAllProgressMaximum();
            ProgressValue = 0.0;
            while (HasMoreEntriesToProcess)
            {
                PerformProcessing();
                if (IsCanceling)
                {
                    break;
                }
            }

            OnComplete();
        }

        /// <summary>
        /// Calls PerformProcessing exactly once, without checking HasMoreEntriesToProcess or
        /// IsCanceling.
        /// </summary>
        protected virtual void ProcessNext()
        {
            // The progress maximum and value are reset on each run, because
            // BroadcastProgressUpdate increments from this value.
            ProgressMaximum = CalculateProcessNextProgressMaximum();
            ProgressValue = 0.0;
            PerformProcessing();

            OnComplete();
        }

        /// <summary>
        /// Returns false when the user cancels either the print dialog or the folder dialog; the
        /// print step comes first, so cancelling it means the folder prompt never appears.
        /// </summary>
        protected virtual bool PerformUserPrompting()
        {
            if (IsPrintingSheets)
            {
                // The print dialog appears only until a queue and ticket are stored in the
                // accumulator. Later runs reuse them without asking again.
                if (PrintQueue == null || PrintTicket == null)
                {
                    PrintDialog dialog = new PrintDialog();

                    // Portrait and the report sheet's page size are preset before the dialog
                    // opens, and the user may still change them.
                    DetermineDefaultPageSizeAndOrientation(dialog.PrintTicket);

                    try
                    {
                        // ShowDialog returns a nullable bool, and a null result is treated as a
                        // cancel, just like false.
                        if (!dialog.ShowDialog().GetValueOrDefault())
                        {
                            return false;
                        }
                    }
                    catch (PrintQueueException ex)
                    {
                        // A print queue failure while the dialog is shown becomes a
                        // KaluzaException whose message names the printer, with the original as
                        // its inner exception.
                        throw new KaluzaException(SheetMessages.PrinterDriverError(ex.PrinterName), ex);
                    }

                    // The ticket is cloned so that later changes to the dialog's ticket do not
                    // affect the stored one.
                    PrintTicket = dialog.PrintTicket.Clone();
                    // Queue and ticket are stored only after the user confirms, so a cancelled
                    // dialog leaves them unset and the next run prompts again.
                    PrintQueue = dialog.PrintQueue;
                }
            }

            if (!PerformFileOutputPrompting())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true at once when no file output is enabled or a folder is already stored in the
        /// accumulator.
        /// </summary>
        protected virtual bool PerformFileOutputPrompting()
        {
            // A folder is asked for only once per accumulator. Cancelling the folder dialog
            // returns false and aborts the run.
            if (IsGeneratingFileOutputs && OutputDirectory == null)
            {
                LockFile directory;
                while (true)
                {
                    // The loop repeats until a folder passes the overwrite check or the folder
                    // dialog is cancelled.
                    directory = FileInteraction.SelectBatchingOutputDirectory(FolderBrowserDescription);
                    if (directory == null)
                    {
                        return false;
                    }

                    // Declining the overwrite prompt releases the folder lock and asks for another
                    // folder, so only an accepted folder stays locked.
                    if (IsOverwritePromptNeeded(directory.DirectoryName) &&
                        MessageBoxResult.Yes != PromptForFileOverwrite(directory.DirectoryName))
                    {
                        directory.Dispose();
                        directory = null;
                    }
                    else
                    {
                        break;
                    }
                }

                // The locked folder now belongs to the shared accumulator, and later prompts with
                // the same accumulator skip the dialog because it is no longer null.
                OutputDirectory = directory;
            }

            return true;
        }

        /// <summary>
        /// The question is modal over the main window with No as the default button; the caller
        /// treats any result other than Yes as a refusal.
        /// </summary>
        protected virtual MessageBoxResult PromptForFileOverwrite(string directoryName)
        {
            return ThemedMessageBox.Show(Application.Current.MainWindow, false, null, string.Format(CultureInfo.CurrentCulture,
                    Kaluza.UI.Properties.BatchResources.Batch_ConfirmDirectoryOverwriteMessage, directoryName),
                Kaluza.UI.Properties.BatchResources.Batch_ConfirmDirectoryOverwriteCaption,
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        }

        /// <summary>
        /// An overwrite prompt is needed if the folder holds any PDF or analysis file, or any of
        /// the five default CSV names, compared case-insensitively. Subfolders are not searched.
        /// </summary>
        protected virtual bool IsOverwritePromptNeeded(string directoryName)
        {
            // Each name is a resource root followed by the first CSV extension; with a root of
            // "Stats" and an extension of ".csv" the name would be "Stats.csv".
            string statsFileName = string.Format(CultureInfo.CurrentCulture, "{0}{1}",
                Kaluza.UI.Properties.Resources.Sheet_StatisticsCsvDefaultFileNameRoot,
                FileType.CSV.Extensions[0]);
            string infoFileName = string.Format(CultureInfo.CurrentCulture, "{0}{1}",
                Kaluza.UI.Properties.Resources.Sheet_InformationCsvDefaultFileNameRoot,
                FileType.CSV.Extensions[0]);
            string comparisonFileName = string.Format(CultureInfo.CurrentCulture, "{0}{1}",
                Kaluza.UI.Properties.Resources.Sheet_ComparisonCsvDefaultFileNameRoot,
                FileType.CSV.Extensions[0]);
            string cellCycleFileName = string.Format(CultureInfo.CurrentCulture, "{0}{1}",
                Kaluza.UI.Properties.Resources.Sheet_CellCycleCsvDefaultFileNameRoot,
                FileType.CSV.Extensions[0]);
            string infoSheetFileName = string.Format(CultureInfo.CurrentCulture, "{0}{1}",
                Kaluza.UI.Properties.Resources.Sheet_InformationSheetCsvDefaultFileNameRoot,
                FileType.CSV.Extensions[0]);
            // Directory.GetFiles lists only the folder's own files and throws for a missing folder
            // instead of returning false; the first matching file returns true.
            foreach (string fileName in Directory.GetFiles(directoryName))
            {
                // The extension checks match any file with that extension, while the CSV checks
                // below need the exact default name.
                if (string.Compare(Path.GetExtension(fileName), FileType.PDF.Extensions[0], true, CultureInfo.CurrentCulture) == 0)
                {
                    return true;
                }

                if (string.Compare(Path.GetExtension(fileName), FileType.Analysis.Extensions[0], true, CultureInfo.CurrentCulture) == 0)
                {
                    return true;
                }

                if ((string.Compare(Path.GetFileName(fileName), statsFileName, true, CultureInfo.CurrentCulture) == 0))
                {
                    return true;
                }

                if ((string.Compare(Path.GetFileName(fileName), infoFileName, true, CultureInfo.CurrentCulture) == 0))
                {
                    return true;
                }

                if ((string.Compare(Path.GetFileName(fileName), comparisonFileName, true, CultureInfo.CurrentCulture) == 0))
                {
                    return true;
                }

                if ((string.Compare(Path.GetFileName(fileName), cellCycleFileName, true, CultureInfo.CurrentCulture) == 0))
                {
                    return true;
                }

                if ((string.Compare(Path.GetFileName(fileName), infoSheetFileName, true, CultureInfo.CurrentCulture) == 0))
                {
                    return true;
                }
            }

            // An empty folder, or one holding only unrelated files, needs no prompt.
            return false;
        }

        /// <summary>
        /// Set by Cancel and read between entries in ProcessAll; nothing in this class clears it.
        /// </summary>
        protected bool IsCanceling { get; set; }
        protected ProcessorOutputAccumulator OutputAccumulator
        {
            get { return _OutputAccumulator; }
        }

        protected OutputNameGenerator NameGenerator
        { get { return OutputAccumulator.OutputNameGenerator; } }
        /// <summary>
        /// These properties keep nothing in the processor; reads and writes go straight to the
        /// shared accumulator, so any other processor using it sees the change.
        /// </summary>
        protected string OutputFileName
        {
            get { return OutputAccumulator.OutputFileName; }
            set { OutputAccumulator.OutputFileName = value; }
        }

        protected LockFile OutputDirectory
        {
            get { return OutputAccumulator.OutputDirectory; }
            set { OutputAccumulator.OutputDirectory = value; }
        }

        protected PrintTicket PrintTicket
        {
            get { return OutputAccumulator.PrintTicket; }
            set { OutputAccumulator.PrintTicket = value; }
        }

        protected PrintQueue PrintQueue
        {
            get { return OutputAccumulator.PrintQueue; }
            set { OutputAccumulator.PrintQueue = value; }
        }

        /// <summary>
        /// The five CSV accumulators are handed together to StatisticsConstituent on each
        /// statistics export.
        /// </summary>
        protected StatisticsAccumulator StatisticsCsvAccumulator
        {
            get { return OutputAccumulator.StatisticsCsvAccumulator; }
        }

        protected StatisticsAccumulator InformationCsvAccumulator
        {
            get { return OutputAccumulator.InformationCsvAccumulator; }
        }

        protected StatisticsAccumulator ComparisonCsvAccumulator
        {
            get { return OutputAccumulator.ComparisonCsvAccumulator; }
        }

        protected StatisticsAccumulator CellCycleCsvAccumulator
        {
            get { return OutputAccumulator.CellCycleCsvAccumulator; }
        }

        protected StatisticsAccumulator InformationSheetCsvAccumulator
        {
            get { return OutputAccumulator.InformationSheetCsvAccumulator; }
        }

        /// <summary>
        /// Printing on its own does not count, so a print-only run never asks for an output folder.
        /// </summary>
        protected bool IsGeneratingFileOutputs
        {
            get { return IsExportingSheets || IsExportingStatistics || IsSavingAnalysis; }
        }

        /// <summary>
        /// Setting this before DoWork switches between the all-entries loop and a single-entry run.
        /// </summary>
        public BatchProcessType ProcessType 
        {
            get { return _ProcessType; }
            set { _ProcessType = value; }
        }

        /// <summary>
        /// Uses the stored queue and ticket, so prompting must have set them; the name generator
        /// makes the document name unique for the entry and sheet.
        /// </summary>
        protected void ExecuteSheetPrint(AnalysisModel model, WorklistEntry entry, SELRODEX.Kaluza.Model.Sheet sheet)
        {
            PrintConstituent.ExecutePrint(model, sheet, PrintQueue, PrintTicket,
                NameGenerator.DetermineUniqueSheetDocumentName(entry, sheet));
        }

        protected void ExecuteExportSheet(AnalysisModel model, WorklistEntry entry, SELRODEX.Kaluza.Model.Sheet sheet, string userSpecifiedFileName = null)
        {
            // With no name given, a unique PDF name is generated inside the chosen output folder,
            // which must already be set.
            if (string.IsNullOrEmpty(userSpecifiedFileName))
            {
                userSpecifiedFileName = NameGenerator.DetermineUniqueSheetFileName(OutputDirectory.DirectoryName,
                    FileType.PDF.Extensions[0], entry, sheet);
            }

            PdfPrintConstituent.ExecutePrint(model, sheet, userSpecifiedFileName);
        }

        /// <summary>
        /// Exports several entries to a single file name and passes the optional flag through
        /// unchanged; as in the single-sheet overload, an empty name needs OutputDirectory to be
        /// set.
        /// </summary>
        protected void ExecuteExportSheet(List<WorklistEntry> exportWorklistEntry, string userSpecifiedFileName, bool optional)
        {
            if (string.IsNullOrEmpty(userSpecifiedFileName))
            {
                userSpecifiedFileName = NameGenerator.DetermineUniqueSheetFileName(OutputDirectory.DirectoryName,
                    FileType.PDF.Extensions[0], exportWorklistEntry);
            }

            PdfPrintConstituent.ExecutePrint(exportWorklistEntry, userSpecifiedFileName, optional);
        }

        /// <summary>
        /// Passes the model, entry and export type through together with all five shared
        /// accumulators.
        /// </summary>
        protected void ExecuteExportStatistics(AnalysisModel model, WorklistEntry entry, StatisticExportType exportType)
        {
            StatisticsConstituent.ExecuteExport(model, entry,
                StatisticsCsvAccumulator, InformationCsvAccumulator, ComparisonCsvAccumulator, CellCycleCsvAccumulator,
                InformationSheetCsvAccumulator, exportType);
        }

        /// <summary>
        /// With a maximum of 3, three calls report 1, 2 and 3 of 3; nothing here caps the value, so
        /// extra calls go past the maximum.
        /// </summary>
        protected void BroadcastProgressUpdate(string progressMessage)
        {
            // The value is incremented before it is reported, so the first update shows 1 of the
            // maximum.
            ProgressDialogEventArgs eArgs = new ProgressDialogEventArgs()
            {
                LeftText = progressMessage,
                ProgressValue = ++ProgressValue,
                ProgressMaximum = ProgressMaximum,
                ProgressMinimum = 0.0
            };

            OnProgressUpdate(eArgs);
        }

        /// <summary>
        /// Builds the message from the batch progress resource, using the current display index and
        /// the total display count.
        /// </summary>
        protected virtual void BroadcastProgressUpdate()
        {
            BroadcastProgressUpdate(string.Format(CultureInfo.CurrentCulture,
                Kaluza.UI.Properties.BatchResources.Batch_ProcessAll_ProgressText, CurrentEntryDisplayIndex, TotalDisplayCount));
        }

        /// <summary>
        /// Runs only before the print dialog opens and edits the dialog's own ticket, which the
        /// caller later clones.
        /// </summary>
        private void DetermineDefaultPageSizeAndOrientation(PrintTicket ticket)
        {
            SELRODEX.Kaluza.Model.Sheet sheet = DetermineFirstSheet();
            // An orientation already on the ticket is kept. Only a missing one defaults to
            // portrait.
            if (!ticket.PageOrientation.HasValue)
            {
                ticket.PageOrientation = System.Printing.PageOrientation.Portrait;
            }

            var reportSheet = sheet as ReportSheet;
            if (reportSheet != null)
            {
                // The media size is always replaced for a report sheet, unlike the orientation,
                // which is kept if already set.
                ticket.PageMediaSize = BasePrintConstituent.PrinterEquivalentPageMediaSize(reportSheet);
            }
        }
    }
}
