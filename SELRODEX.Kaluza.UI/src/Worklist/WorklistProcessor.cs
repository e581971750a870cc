/*
 * Runs batch printing, PDF sheet export and statistics CSV export over worklist entries on top of
 * BaseProcessor. Each static entry point builds a processor around a ProcessorOutputAccumulator,
 * sets which outputs are wanted, lets it prompt for a destination and runs it under a
 * ProgressDialog. The statistics entry point then writes the gathered CSV files and offers retries
 * when a write fails recoverably. Each PerformProcessing pass outputs the entry the model
 * currently has selected and ends by selecting the next one. CurrentEntryIndex starts at -1, so
 * the first pass only selects. The AllSheetsToOne job instead selects the chosen entries in turn
 * and exports all of them to one file in a single call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.UI.Worklist.Batch;
using System.IO;
using SELRODEX.Kaluza.UI.Properties;
using System.Globalization;


namespace SELRODEX.Kaluza.UI.Worklist
{
    using Sheet = SELRODEX.Kaluza.Model.Sheet;

    /// <summary>
    /// Provides the infrastructure for batch processing the Worklist.
    /// </summary>
    public class WorklistProcessor : BaseProcessor
    {

        #region Private data

        /// <summary>
        /// The model whose worklist selection is changed as entries are processed; the processor
        /// reads the entry to output back through this model's current selection.
        /// </summary>
        private AnalysisModel _Model;
        /// <summary>
        /// Entries to process, fixed at construction: either a copy of the model's selection or the
        /// list the user chose in the export dialog.
        /// </summary>
        private List<WorklistEntry> _SelectedEntries;
        /// <summary>
        /// Upper bound for CurrentEntryIndex. The first constructor takes it from the worklist's
        /// own count rather than from the list.
        /// </summary>
        private int SelectedEntryCount;
        /// <summary>
        /// Index into _SelectedEntries of the entry being processed; -1 means nothing has been
        /// selected yet. When it reaches SelectedEntryCount, HasMoreEntriesToProcess turns false.
        /// </summary>
        private int CurrentEntryIndex = -1;

        #endregion

        #region Static Methods for Exporting CSV and PDF

        /// <summary>
        /// Exports the sheets and any associated statistics to file, prompting the user for an input directory path.
        /// </summary>
        /// <param name="model">An <see cref="AnalysisModel"/>.</param>
        /// <param name="printJobType">The <see cref="PrintJobType"/>.</param>
        public static void ExportSheetsToFile(AnalysisModel model, PrintJobType printJobType)
        {
            // Checked before any accumulator or dialog is created, so a null model starts nothing.
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            // The accumulator gathers output during the run and is disposed when the using block
            // ends, whether or not the user went ahead.
            using (ProcessorOutputAccumulator accumulator = new ProcessorOutputAccumulator())
            {
                WorklistProcessor worklistProcessor = new WorklistProcessor(model,
                    accumulator);
                // Only sheet export is switched on, so PerformProcessing skips printing and
                // statistics; PrintJobType then decides which sheets of each entry are written.
                worklistProcessor.IsExportingStatistics = false;
                worklistProcessor.IsExportingSheets = true;
                worklistProcessor.IsPrintingSheets = false;
                worklistProcessor.PrintJobType = printJobType;

                // When prompting returns false, nothing is processed and the accumulator is simply
                // disposed.
                if (worklistProcessor.PerformUserPrompting())
                {
                    // The dialog allows cancelling; PerformProcessing checks IsCanceling between
                    // its steps, so a cancel takes effect at the next step boundary.
                    ProgressDialog.DoWork(
                        ProgressDialogCancelAbility.Allow,
                        worklistProcessor,
                        true,
                        ProgressDialog.CloseDialog);
                }
            }
        }
        /// <summary>
        /// exports multiple sheets to one file
        /// </summary>
        /// <param name="model"></param>
        /// <param name="printJobType"></param>
        public static void ExportSheetsToOneFile(AnalysisModel model, PrintJobType printJobType)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            // The presenter and the window each get their own copy of the analysis worklist's
            // selected entries; after the dialog closes, the presenter's ExportSelectEntries holds
            // the user's choice.
            ExportSheetsSelectPresenter epView = new ExportSheetsSelectPresenter(model.Analysis.Worklist.SelectedEntries.ToList());
            // create SelectSheetsToExport view
            ExportSheetsSelectWindow epWindow = new ExportSheetsSelectWindow(model.Analysis.Worklist.SelectedEntries.ToList(), epView);
            
            // show view
            bool? dialogResult = epWindow.ShowDialog(Application.Current.MainWindow); 

            // A null or false result means the dialog was dismissed, and nothing is exported.
            if (dialogResult == true)
            {

                List<WorklistEntry> exportWorklistEntries = epView.ExportSelectEntries;
                // Only an empty list returns early here; a null list goes on to the constructor,
                // which throws ArgumentNullException for it.
                if (exportWorklistEntries != null && exportWorklistEntries.Count == 0)
                {
                    // user clicked OK but no sheet selected
                    return;
                }

                using (ProcessorOutputAccumulator accumulator = new ProcessorOutputAccumulator())
                {
                    // Uses the Next process type with only the chosen entries.
                    // CalculateProcessNextProgressMaximum accepts that only when PrintJobType is
                    // AllSheetsToOne.
                    WorklistProcessor worklistProcessor = new WorklistProcessor(model, exportWorklistEntries, accumulator, BatchProcessType.Next);
                    worklistProcessor.IsExportingStatistics = false;
                    worklistProcessor.IsExportingSheets = true;
                    worklistProcessor.IsPrintingSheets = false;
                    worklistProcessor.PrintJobType = printJobType;

                    if (worklistProcessor.PerformUserPrompting())
                    {
                        ProgressDialog.DoWork(
                            ProgressDialogCancelAbility.Allow,
                            worklistProcessor,
                            true,
                            ProgressDialog.CloseDialog);
                    }
                }
            }
        }

        /// <summary>
        /// Prints the sheets and any associated statistics.
        /// </summary>
        /// <param name="model">An <see cref="AnalysisModel"/>.</param>
        /// <param name="printJobType">The <see cref="PrintJobType"/>.</param>
        public static void PrintSheets(AnalysisModel model, PrintJobType printJobType)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            using (ProcessorOutputAccumulator accumulator = new ProcessorOutputAccumulator())
            {
                WorklistProcessor worklistProcessor = new WorklistProcessor(model,
                    accumulator);
                // Same setup as the export path, but sheets go to the physical printer instead of
                // to files.
                worklistProcessor.IsExportingStatistics = false;
                worklistProcessor.IsExportingSheets = false;
                worklistProcessor.IsPrintingSheets = true;
                worklistProcessor.PrintJobType = printJobType;

                if (worklistProcessor.PerformUserPrompting())
                {
                    ProgressDialog.DoWork(
                        ProgressDialogCancelAbility.Allow,
                        worklistProcessor,
                        true,
                        ProgressDialog.CloseDialog);
                }
            }
        }
        #endregion

        #region Statistics

        /// <summary>
        /// Exports the statistics.
        /// </summary>
        /// <param name="model">An <see cref="AnalysisModel"/>.</param>
        /// <param name="exportType">The <see cref="StatisticExportType"/>.</param>
        public static void ExecuteExportStatistics(AnalysisModel model, StatisticExportType exportType)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            using (ProcessorOutputAccumulator accumulator = new ProcessorOutputAccumulator())
            {
                WorklistProcessor worklistProcessor = new WorklistProcessor(model,
                    accumulator);
                // Statistics only. PrintJobType is not set here, so the sheet-output steps do
                // nothing because their flags are off.
                worklistProcessor.IsExportingStatistics = true;
                worklistProcessor.IsExportingSheets = false;
                worklistProcessor.IsPrintingSheets = false;
                worklistProcessor.StatisticExportType = exportType;

                // Copied before processing runs. This copy, not the processor, is what
                // WriteStatistics later uses to name and group the files.
                List<WorklistEntry> selectedEntriesForAccumulator = worklistProcessor.SelectedEntries.ToList();

                if (worklistProcessor.PerformUserPrompting())
                {
                    ProgressDialog.DoWork(
                        ProgressDialogCancelAbility.Allow,
                        worklistProcessor,
                        true,
                        ProgressDialog.CloseDialog);

                    // Runs once the progress dialog returns and writes whatever the accumulator
                    // gathered during processing.
                    try
                    {
                        WriteStatistics(accumulator, selectedEntriesForAccumulator, exportType);
                    }
                    catch (Exception exc)
                    {
                        // The caught exception is first mapped to a KaluzaException. Only
                        // batch-recoverable errors get the retry prompt; anything else is rethrown
                        // with its original stack.
                        BatchRecoverableKaluzaException recoverable = KaluzaException.GetKaluzaExceptionFromGenericException(exc) as BatchRecoverableKaluzaException;

                        if (recoverable == null)
                        {
                            throw;
                        }
                        else
                        {
                            RetryRecoverableError(recoverable);
                        }
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Performs the actual writing of the statistics to .CSV or other supported file type.
        /// </summary>
        /// <param name="outputAccumulator">The <see cref="ProcessorOutputAccumulator"/> that holds the statistics.</param>
        /// <param name="entries">The <see cref="WorklistEntry"/>s from whence the statistics come.</param>
        /// <param name="exportType">The <see cref="StatisticExportType"/>.</param>
        private static void WriteStatistics(ProcessorOutputAccumulator outputAccumulator, List<WorklistEntry> entries, StatisticExportType exportType)
        {
            // Get the file extension and file name/path for all entries.
            string statisticsFilePath = string.Empty;
            string informationFilePath = string.Empty;
            string comparisonFilePath = string.Empty;
            string cellCycleFilePath = string.Empty;
            string informationSheetFilePath = string.Empty;
            bool waitBetweenItem;
            // Maps each target path to the accumulator whose write to it failed. This map and the
            // collected messages travel together in the exception thrown at the end.
            Dictionary<string, StatisticsAccumulator> retryStatistics = new Dictionary<string, StatisticsAccumulator>();
            List<KaluzaMessage> messages = new List<KaluzaMessage>();

            // AllSheets derives each path from all entries. CurrentSheet derives it from the first
            // entry only, so an empty list throws InvalidOperationException from First. Any other
            // export type leaves all five paths empty.
            switch (exportType)
            {
                case StatisticExportType.AllSheets:
                    statisticsFilePath = outputAccumulator.GetStatisticsPath(StatisticsFileOutput.PopulationAndParameterStatistics, entries);
                    informationFilePath = outputAccumulator.GetStatisticsPath(StatisticsFileOutput.InformationTableStatistics, entries);
                    comparisonFilePath = outputAccumulator.GetStatisticsPath(StatisticsFileOutput.ComparisonPlotStatistics, entries);
                    cellCycleFilePath = outputAccumulator.GetStatisticsPath(StatisticsFileOutput.CellCycleStatistics, entries);
                    informationSheetFilePath = outputAccumulator.GetStatisticsPath(StatisticsFileOutput.InformationSheetStatistics, entries);
                    break;
                case StatisticExportType.CurrentSheet:
                    statisticsFilePath = outputAccumulator.GetStatisticsCurrentSheetPath(StatisticsFileOutput.PopulationAndParameterStatistics, entries.First());
                    informationFilePath = outputAccumulator.GetStatisticsCurrentSheetPath(StatisticsFileOutput.InformationTableStatistics, entries.First());
                    comparisonFilePath = outputAccumulator.GetStatisticsCurrentSheetPath(StatisticsFileOutput.ComparisonPlotStatistics, entries.First());
                    cellCycleFilePath = outputAccumulator.GetStatisticsCurrentSheetPath(StatisticsFileOutput.CellCycleStatistics, entries.First());
                    informationSheetFilePath = outputAccumulator.GetStatisticsCurrentSheetPath(StatisticsFileOutput.InformationSheetStatistics, entries.First());
                    break;
            }

            // Tie into user settings here.
            waitBetweenItem = !Settings.Default.User_Options_UseFixedColumnExport;

            // Each of the five writes has its own try, so one failure does not stop the others.
            // waitBetweenItem is true whenever the fixed-column export option is off. Only
            // CsvBatchRecoverableKaluzaException is caught; any other exception escapes at once
            // and skips the remaining writes.
            try
            {
                outputAccumulator.StatisticsCsvAccumulator.Write(statisticsFilePath, waitBetweenItem);
            }
            catch (CsvBatchRecoverableKaluzaException exc)
            {
                retryStatistics.Add(statisticsFilePath, outputAccumulator.StatisticsCsvAccumulator);
                messages.AddRange(exc.Messages);
            }

            try
            {
                outputAccumulator.CellCycleCsvAccumulator.Write(cellCycleFilePath, waitBetweenItem);
            }
            catch (CsvBatchRecoverableKaluzaException exc)
            {
                retryStatistics.Add(cellCycleFilePath, outputAccumulator.CellCycleCsvAccumulator);
                messages.AddRange(exc.Messages);
            }

            try
            {
                outputAccumulator.InformationCsvAccumulator.Write(informationFilePath, waitBetweenItem);
            }
            catch (CsvBatchRecoverableKaluzaException exc)
            {
                retryStatistics.Add(informationFilePath, outputAccumulator.InformationCsvAccumulator);
                messages.AddRange(exc.Messages);
            }

            try
            {
                outputAccumulator.ComparisonCsvAccumulator.Write(comparisonFilePath, waitBetweenItem);
            }
            catch (CsvBatchRecoverableKaluzaException exc)
            {
                retryStatistics.Add(comparisonFilePath, outputAccumulator.ComparisonCsvAccumulator);
                messages.AddRange(exc.Messages);
            }

            try
            {
                outputAccumulator.InformationSheetCsvAccumulator.Write(informationSheetFilePath, waitBetweenItem);
            }
            catch (CsvBatchRecoverableKaluzaException exc)
            {
                retryStatistics.Add(informationSheetFilePath, outputAccumulator.InformationSheetCsvAccumulator);
                messages.AddRange(exc.Messages);
            }

            // Example: if only the cell cycle and comparison writes fail, the map holds those two
            // paths, and both sets of messages are combined into one thrown exception.
            if (retryStatistics.Count > 0)
            {
                throw new CsvBatchRecoverableKaluzaException(messages, retryStatistics);
            }
        }

        /// <summary>
        /// Retries a recoverable error.
        /// </summary>
        /// <param name="recoverable">The <see cref="BatchRecoverableKaluzaException" />.</param>
        private static void RetryRecoverableError(BatchRecoverableKaluzaException recoverable)
        {
            // Loops until a retry succeeds (recoverable becomes null), the user cancels, or a
            // retry fails with an error that is not batch-recoverable.
            while (recoverable != null)
            {
                // Each message becomes one bulleted line, and the trimmed block is inserted into
                // the export error text shown to the user.
                StringBuilder builder = new StringBuilder();

                foreach (KaluzaMessage message in recoverable.Messages)
                {
                    builder.Append(Resources.Common_Bullet);
                    builder.Append(" ");
                    builder.AppendLine(message.Message);
                }

                // The buttons are listed as Retry then Cancel, so a result of 0 is taken as Retry;
                // any other result goes to the cancel branch.
                if (ThemedMessageBox.Show(
                        Application.Current.MainWindow,
                        false,
                        null,
                        string.Format(CultureInfo.CurrentCulture, Resources.Sheet_UnableToExport, builder.ToString().Trim()),
                        Resources.Sheet_ExportError,
                        new List<string>() { Resources.Common_Retry, Resources.Common_Cancel },
                        MessageBoxImage.Question,
                        1) == 0)
                {
                    try
                    {
                        // If Recover completes, clearing recoverable ends the loop and the export
                        // counts as done.
                        recoverable.Recover();
                        recoverable = null;
                    }
                    catch (Exception exc)
                    {
                        // A retry that fails recoverably replaces the current error, so the next
                        // prompt shows the new messages instead of the old ones.
                        BatchRecoverableKaluzaException newReco = KaluzaException.GetKaluzaExceptionFromGenericException(exc) as BatchRecoverableKaluzaException;

                        if (newReco == null)
                        {
                            throw;
                        }
                        else
                        {
                            recoverable = newReco;
                        }
                    }
                }
                else
                {
                    // Cancelling rethrows the current recoverable exception, which propagates out
                    // of ExecuteExportStatistics to its caller.
                    throw recoverable;
                }
            }
        }

        #endregion

        #region BaseProcessor Abstract Implementation

        /// <summary>
        /// Processes the model's whole selection with BatchProcessType.All.
        /// </summary>
        internal WorklistProcessor(AnalysisModel model,
                                   ProcessorOutputAccumulator outputAccumulator)
            : base(BatchProcessType.All, outputAccumulator)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            _Model = model;
            // ToList takes a copy, so the SelectSingleEntry calls made during processing do not
            // change which entries are processed.
            _SelectedEntries = model.Worklist.SelectedEntries.ToList<WorklistEntry>();
            SelectedEntryCount = model.Worklist.SelectedEntryCount;
        }

        /// <summary>
        /// Used for the single-file export with an explicit entry list; only that list is
        /// null-checked here.
        /// </summary>
        internal WorklistProcessor(AnalysisModel model, List<WorklistEntry> exportWorklistEntries,
                                      ProcessorOutputAccumulator outputAccumulator, BatchProcessType processtype)
            : base(processtype, outputAccumulator)
        {
            if (exportWorklistEntries == null)
            {
                throw new ArgumentNullException("exportWorklistEntries");
            }
            _Model = model;
            _SelectedEntries = exportWorklistEntries;
            SelectedEntryCount = exportWorklistEntries.Count;
        }

        internal AnalysisModel Model
        {
            get { return _Model; }
        }

        /// <summary>
        /// A read-only wrapper over the live list, not a copy; a caller that needs a stable
        /// snapshot calls ToList, as ExecuteExportStatistics does.
        /// </summary>
        internal IList<WorklistEntry> SelectedEntries
        {
            get { return _SelectedEntries.AsReadOnly(); }
        }

        /// <summary>
        /// Each pass prints, exports sheets, exports statistics and then advances, checking for a
        /// cancel before every step. For per-entry jobs, the first pass at index -1 only advances.
        /// Example with two entries: pass one selects entry 0; pass two outputs entry 0 and selects
        /// entry 1; pass three outputs entry 1 and moves the index to 2, which ends the run.
        /// </summary>
        protected override void PerformProcessing()
        {
            if (IsCanceling)
            {
                return;
            }

            PerformPrint();

            if (IsCanceling)
            {
                return;
            }

            PerformExportSheetToFile();

            if (IsCanceling)
            {
                return;
            }

            PerformExportStatistics();

            if (IsCanceling)
            {
                return;
            }

            PerformSelectNextEntry();
        }

        /// <summary>
        /// Counts one tick per entry for the selection step, one per entry for statistics, and, for
        /// each enabled sheet output, one per counted sheet. Example: two entries of three sheets
        /// each with AllSheets export only gives (3 + 1) * 2 = 8.
        /// </summary>
        protected override int CalculateProcessAllProgressMaximum()
        {
            // worklist entry processes report count when generating output,
            // models process points.
            Func<WorklistEntry, int> outputtingGetter = (we) =>
            {
                switch (PrintJobType)
                {
                    case PrintJobType.AllSheets:
                    case PrintJobType.AllSheetsToOne:
                        // AllSheets counts every sheet, including comparison sheets, even though
                        // those are skipped when printing.
                        return we.Protocol.Sheets.Count;

                    case PrintJobType.CurrentSheet:
                        return 1;

                    // Counts only report sheets, matching the ticks PrintSpecifiedSheets sends for
                    // report sheets alone.
                    case PrintJobType.ReportSheets:
                        return (from s in we.Protocol.Sheets where s is ReportSheet select s).Count();

                    // Any other job type throws, but the lambda is only called when sheets are
                    // exported or printed.
                    default:
                        throw new NotImplementedException();
                }
            };

            int progressMaximum = 0;

            foreach (WorklistEntry worklistEntry in _SelectedEntries)
            {
                if (IsExportingStatistics)
                {
                    progressMaximum++;
                }

                if (IsExportingSheets)
                {
                    progressMaximum += outputtingGetter(worklistEntry);
                }

                if (IsPrintingSheets)
                {
                    progressMaximum += outputtingGetter(worklistEntry);
                }

                // This tick for every entry corresponds to the one PerformSelectNextEntry
                // broadcasts when it selects that entry.
                progressMaximum++;
            }

            return progressMaximum;
        }

        protected override int CalculateProcessNextProgressMaximum()
        {
            // only one operation for all sheets to one
            if (PrintJobType.AllSheetsToOne == PrintJobType)
                return CalculateProcessAllProgressMaximum();
            else
                throw new InvalidOperationException();
        }


        /// <summary>
        /// Determines the first sheet to be processed.
        /// </summary>
        /// <returns>The <see cref="Sheet"/> to be processed first, or <c>null</c> if the user
        /// has chosen to process on reports but the current data has no report sheets to print.</returns>
        protected override Model.Sheet DetermineFirstSheet()
        {
            // Looks only at the first entry to process, so an empty list throws from the indexer.
            // AllSheetsToOne is not listed and falls through to the default throw.
            switch (PrintJobType)
            {
                case PrintJobType.CurrentSheet:
                    return _SelectedEntries[0].Protocol.Sheets.SelectedSheet;

                case PrintJobType.AllSheets:
                    return _SelectedEntries[0].Protocol.Sheets[0];

                case PrintJobType.ReportSheets:
                    foreach (Sheet sheet in _SelectedEntries[0].Protocol.Sheets)
                    {
                        if (sheet is ReportSheet)
                        {
                            return sheet;
                        }
                    }

                    // no report sheets exist, so there is no first sheet to examine.
                    return null;

                default:
                    throw new NotImplementedException();

            }
        }

        protected override bool HasMoreEntriesToProcess
        {
            get
            {
                // With three entries this is true for indexes -1 through 2; after the last entry
                // is output the index becomes 3 and the run ends. Because AllSheetsToOne never
                // advances the index, this stays true for that job.
                return (CurrentEntryIndex < SelectedEntryCount);
            }
        }

        /// <summary>
        /// Set by the static entry points before prompting. Each flag gates one step of
        /// PerformProcessing and feeds the progress count and the overwrite check.
        /// </summary>
        protected override bool IsExportingStatistics { get; set; }

        protected override bool IsExportingSheets { get; set; }

        protected override bool IsPrintingSheets { get; set; }

        protected override bool IsSavingAnalysis { get; set; }

        protected override string FolderBrowserDescription
        {
            get
            {
                // The statistics description is used whenever statistics are exported, even if
                // sheets are exported as well.
                return IsExportingStatistics ? Resources.Worklist_StatisticsFolderBrowserDescription : Resources.Worklist_PdfFolderBrowserDescription;
            }
        }

        protected override int CurrentEntryDisplayIndex
        {
            get
            {
                // Turns the zero-based index into a 1-based position shown against
                // TotalDisplayCount; for example, index 0 of 3 entries shows as 1 of 3.
                return (CurrentEntryIndex + 1);
            }
        }

        protected override int TotalDisplayCount
        {
            get
            {
                return SelectedEntryCount;
            }
        }


        /// <summary>
        /// Asks for a single save file only when the run would produce exactly one output file. If
        /// it would produce more, it defers to the base PerformFileOutputPrompting; when no file
        /// output is needed, it returns true without prompting.
        /// </summary>
        protected override bool PerformFileOutputPrompting()
        {
            if (IsGeneratingFileOutputs)
            {
                // Prompting happens only while neither an output directory nor an output file name
                // has been set.
                if (OutputDirectory == null && string.IsNullOrEmpty(OutputFileName))
                {
                    // One visitor is reused for every entry, so its flags accumulate: a statistics
                    // kind found in an earlier entry still counts for the later ones.
                    StatisticsAccumulationVisitor accumulationVisitor =
                        new StatisticsAccumulationVisitor();
                    int sheetCount = 0;
                    string defaultFileName = null;

                    // After each entry it checks whether more than one file would result. As soon
                    // as one would, it stops and uses the base prompt instead.
                    foreach (WorklistEntry worklistEntry in _SelectedEntries)
                    {
                        if (IsExportingStatistics)
                        {
                            switch (StatisticExportType)
                            {
                                case StatisticExportType.AllSheets:
                                    worklistEntry.Protocol.Sheets.VisitAll(accumulationVisitor);
                                    // Overwritten for each entry, so if the loop completes, the
                                    // name from the last entry is offered.
                                    defaultFileName = DetermineStatisticFileDefaultNameAllSheets(accumulationVisitor);
                              
                                    break;

                                case StatisticExportType.CurrentSheet:
                                    worklistEntry.Protocol.Sheets.SelectedSheet.VisitAll(accumulationVisitor);
                                    defaultFileName = DetermineStatisticFileDefaultNameCurrentSheet(accumulationVisitor, worklistEntry);
                                    break;
                            }
                        }

                        if (IsExportingSheets)
                        {
                            switch (PrintJobType)
                            {
                                case PrintJobType.AllSheets:
                                    // Counts every sheet here, comparison sheets included;
                                    // defaultFileName ends up as the name generated for the last
                                    // sheet.
                                    foreach (Sheet sheet in worklistEntry.Protocol.Sheets)
                                    {
                                        defaultFileName = NameGenerator.DetermineUniqueSheetFileName(FileDialogUtilities.LastUsedSaveDirectory,
                                            FileType.PDF.Extensions[0], worklistEntry, sheet);
                                        sheetCount++;
                                    }
                                    break;

                                case PrintJobType.CurrentSheet:
                                    defaultFileName = NameGenerator.DetermineUniqueSheetFileName(FileDialogUtilities.LastUsedSaveDirectory,
                                        FileType.PDF.Extensions[0], worklistEntry, worklistEntry.Protocol.Sheets.SelectedSheet);
                                    sheetCount++;
                                    break;

                                case PrintJobType.ReportSheets:
                                    foreach (Sheet sheet in worklistEntry.Protocol.Sheets)
                                    {
                                        if (sheet is ReportSheet)
                                        {
                                            defaultFileName = NameGenerator.DetermineUniqueSheetFileName(FileDialogUtilities.LastUsedSaveDirectory,
                                                FileType.PDF.Extensions[0], worklistEntry, sheet);
                                            sheetCount++;
                                        }
                                    }
                                    break;
                                case PrintJobType.AllSheetsToOne:
                                    // there is just one file for all 
                                    sheetCount = 1;
                                    break;

                                default:
                                    throw new InvalidOperationException();
                            }
                        }

                        // The number of distinct statistics kinds found so far plus the sheet
                        // files. Example: one entry exporting its current sheet gives 0 + 1 = 1, a
                        // single PDF; two such entries give 2 after the second entry, so the base
                        // prompt is used.
                        int statsCount =
                            (accumulationVisitor.PopulationAndParameterStatistics ? 1 : 0) +
                            (accumulationVisitor.InformationStatistics ? 1 : 0) +
                            (accumulationVisitor.ComparisonStatistics ? 1 : 0) +
                            (accumulationVisitor.CellCycleStatistics ? 1 : 0) +
                            (accumulationVisitor.InformationSheetStatistics ? 1 : 0) +
                            sheetCount;
                        if (statsCount > 1)
                        {
                            NameGenerator.Reset();
                            return base.PerformFileOutputPrompting();
                        }
                        else if (PrintJobType.AllSheetsToOne == PrintJobType)
                        {
                            // With one file for all entries, the default name is built from the
                            // whole list and the loop stops after the first entry.
                            defaultFileName = NameGenerator.DetermineUniqueSheetFileName(FileDialogUtilities.LastUsedSaveDirectory,
                                            FileType.PDF.Extensions[0], _SelectedEntries);
                            break;
                        }
                    }

                    List<FileType> fileTypes;
                    // A single sheet file gets a PDF dialog. Example: one entry whose sheets yield
                    // only population and parameter statistics, with no sheet export, gives
                    // sheetCount 0 and a CSV dialog named for that kind.
                    if (sheetCount == 1)
                    {
                        fileTypes = new List<FileType>() { FileType.PDF };
                    }
                    else if (accumulationVisitor.PopulationAndParameterStatistics ||
                             accumulationVisitor.InformationStatistics ||
                             accumulationVisitor.ComparisonStatistics ||
                             accumulationVisitor.CellCycleStatistics ||
                             accumulationVisitor.InformationSheetStatistics)
                    {
                        fileTypes = new List<FileType>() { FileType.CSV };
                    }
                    else
                    {
                        // Reached when neither a sheet nor any statistics would be written.
                        throw new KaluzaException(WorklistMessages.ExportEmptyStatistics());
                    }

                    string title = Resources.Worklist_ExportStatistics_DialogTitle;
                    if (IsExportingSheets)
                    {
                        title = Resources.Worklist_ExportSheet_DialogTitle;
                    }
                    // Only the file-name part of the generated default is offered. The chosen path
                    // becomes OutputFileName, or null if the dialog is cancelled.
                    FileDialogUtilities.Result fileResult = FileDialogUtilities.ShowSaveDialog(title,
                        Path.GetFileName(defaultFileName), fileTypes);
                    OutputFileName = (fileResult.OK ? fileResult.Paths[0] : null);

                    // NameGenerator is reset before each return from this method.
                    NameGenerator.Reset();

                    return fileResult.OK;
                }
            }

            NameGenerator.Reset();
            return true;
        }

        /// <summary>
        /// Returns the name for the first statistics kind found, in the order population and
        /// parameter, information table, comparison, cell cycle, information sheet. If none is
        /// found it returns an empty string.
        /// </summary>
        private string DetermineStatisticFileDefaultNameAllSheets(StatisticsAccumulationVisitor visitor)
        {
            string retString = "";
            if (visitor.PopulationAndParameterStatistics)
            {
                retString = OutputNameGenerator.DetermineStatisticsFileName(
                    FileDialogUtilities.LastUsedSaveDirectory,
                     StatisticsFileOutput.PopulationAndParameterStatistics, _SelectedEntries, false);
            }
            else if (visitor.InformationStatistics)
            {
                retString = OutputNameGenerator.DetermineStatisticsFileName(
                    FileDialogUtilities.LastUsedSaveDirectory,
                     StatisticsFileOutput.InformationTableStatistics, _SelectedEntries, false);
            }
            else if (visitor.ComparisonStatistics)
            {
                retString = OutputNameGenerator.DetermineStatisticsFileName(
                    FileDialogUtilities.LastUsedSaveDirectory,
                     StatisticsFileOutput.ComparisonPlotStatistics, _SelectedEntries, false);
            }
            else if (visitor.CellCycleStatistics)
            {
                retString = OutputNameGenerator.DetermineStatisticsFileName(
                    FileDialogUtilities.LastUsedSaveDirectory,
                     StatisticsFileOutput.CellCycleStatistics, _SelectedEntries, false);
            }
            else if (visitor.InformationSheetStatistics)
            {
                retString = OutputNameGenerator.DetermineStatisticsFileName(
                    FileDialogUtilities.LastUsedSaveDirectory,
                     StatisticsFileOutput.InformationSheetStatistics, _SelectedEntries, false);
            }

            return retString;
        }

        /// <summary>
        /// Checks the same kinds in the same order as the all-sheets variant, but builds the name
        /// from the single given entry instead of the whole list.
        /// </summary>
        private string DetermineStatisticFileDefaultNameCurrentSheet(StatisticsAccumulationVisitor visitor, WorklistEntry entry)
        {
            string retString = "";
            if (visitor.PopulationAndParameterStatistics)
            {
                retString = OutputNameGenerator.DetermineStatisticsFileNameWithSheet(
                    FileDialogUtilities.LastUsedSaveDirectory,
                     StatisticsFileOutput.PopulationAndParameterStatistics, entry);
            }
            else if (visitor.InformationStatistics)
            {
                retString = OutputNameGenerator.DetermineStatisticsFileNameWithSheet(
                    FileDialogUtilities.LastUsedSaveDirectory,
                     StatisticsFileOutput.InformationTableStatistics, entry);
            }
            else if (visitor.ComparisonStatistics)
            {
                retString = OutputNameGenerator.DetermineStatisticsFileNameWithSheet(
                    FileDialogUtilities.LastUsedSaveDirectory,
                     StatisticsFileOutput.ComparisonPlotStatistics, entry);
            }
            else if (visitor.CellCycleStatistics)
            {
                retString = OutputNameGenerator.DetermineStatisticsFileNameWithSheet(
                    FileDialogUtilities.LastUsedSaveDirectory,
                     StatisticsFileOutput.CellCycleStatistics, entry);
            }
            else if (visitor.InformationSheetStatistics)
            {
                retString = OutputNameGenerator.DetermineStatisticsFileNameWithSheet(
                    FileDialogUtilities.LastUsedSaveDirectory,
                     StatisticsFileOutput.InformationSheetStatistics, entry);
            }


            return retString;
        }
        /// <summary>
        /// Returns true as soon as one existing file in the directory could collide with the
        /// output. That means any PDF when exporting sheets, any analysis file when saving an
        /// analysis, or a CSV with the statistics, information or comparison default name when
        /// exporting statistics. The comparisons ignore case, and only the directory's top level is
        /// listed.
        /// </summary>
        protected override bool IsOverwritePromptNeeded(string directoryName)
        {
            string statisticsCsvFileName = string.Format(CultureInfo.CurrentCulture, "{0}{1}",
                Resources.Sheet_StatisticsCsvDefaultFileNameRoot, FileType.CSV.Extensions[0]);
            string informationCsvFileName = string.Format(CultureInfo.CurrentCulture, "{0}{1}",
                Resources.Sheet_InformationCsvDefaultFileNameRoot, FileType.CSV.Extensions[0]);
            string comparisonCsvFileName = string.Format(CultureInfo.CurrentCulture, "{0}{1}",
                Resources.Sheet_ComparisonCsvDefaultFileNameRoot, FileType.CSV.Extensions[0]);

            foreach (string fileName in Directory.GetFiles(directoryName))
            {
                if (IsExportingSheets && string.Compare(Path.GetExtension(fileName), FileType.PDF.Extensions[0], true, CultureInfo.CurrentCulture) == 0)
                {
                    return true;
                }

                if (IsSavingAnalysis && string.Compare(Path.GetExtension(fileName), FileType.Analysis.Extensions[0], true, CultureInfo.CurrentCulture) == 0)
                {
                    return true;
                }

                if (IsExportingStatistics && string.Compare(Path.GetFileName(fileName), statisticsCsvFileName, true, CultureInfo.CurrentCulture) == 0)
                {
                    return true;
                }

                if (IsExportingStatistics && string.Compare(Path.GetFileName(fileName), informationCsvFileName, true, CultureInfo.CurrentCulture) == 0)
                {
                    return true;
                }

                if (IsExportingStatistics && string.Compare(Path.GetFileName(fileName), comparisonCsvFileName, true, CultureInfo.CurrentCulture) == 0)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Chosen by the static entry points. It decides which sheets each pass outputs, and
        /// AllSheetsToOne switches to the single-file path.
        /// </summary>
        private PrintJobType PrintJobType { get; set; }

        private StatisticExportType StatisticExportType { get; set; }

        private void PerformPrint()
        {
            if (!IsPrintingSheets)
            {
                return;
            }
            // Sends sheets to the printer; PerformExportSheetToFile uses the same routine with
            // file output instead.
            PrintSpecifiedSheets(true);
        }

        private void PerformExportSheetToFile()
        {
            if (!IsExportingSheets)
            {
                return;
            }
            PrintSpecifiedSheets(false);
        }


        /// <summary>
        /// printToPhysical chooses between the printer and file export. The AllSheetsToOne path
        /// ignores it and always exports.
        /// </summary>
        private void PrintSpecifiedSheets(bool printToPhysical)
        {
            if (PrintJobType == PrintJobType.AllSheetsToOne)
            {
                // select and export
                PerformSelectEntries();
                BroadcastProgressUpdate();
                ExecuteExportSheet(_SelectedEntries, OutputFileName, true);
                return;
            }
            // An index of -1 means this is the first pass, before any entry has been selected, so
            // there is nothing to output yet.
            if (CurrentEntryIndex == -1)
            {
                return;
            }

            // The entry is read through the model's current selection, which SelectSingleEntry set
            // at the end of the previous pass, not directly from _SelectedEntries.
            WorklistEntry worklistEntry = _Model.Worklist[_Model.Worklist.SelectedEntryIndex];
            switch (PrintJobType)
            {
                case PrintJobType.CurrentSheet:
                    BroadcastProgressUpdate();

                    if (printToPhysical)
                    {
                        ExecuteSheetPrint(_Model, worklistEntry, worklistEntry.Protocol.Sheets.SelectedSheet);
                    }
                    else
                    {
                        ExecuteExportSheet(_Model, worklistEntry, worklistEntry.Protocol.Sheets.SelectedSheet,
                            OutputFileName);
                    }
                    break;

                case PrintJobType.AllSheets:
                    foreach (Sheet sheet in worklistEntry.Protocol.Sheets)
                    {
                        // A comparison sheet is skipped, but still counts toward progress, and
                        // sheets after it in the protocol are still printed or exported.
                        if (sheet is ComparedSheet)
                        {
                            // don't print comparison sheets
                            BroadcastProgressUpdate();
                            continue;
                        }

                        BroadcastProgressUpdate();

                        if (printToPhysical)
                        {
                            ExecuteSheetPrint(_Model, worklistEntry, sheet);
                        }
                        else
                        {
                            this.ExecuteExportSheet(_Model, worklistEntry, sheet, OutputFileName);
                        }
                    }
                    break;

                case PrintJobType.ReportSheets:
                    foreach (Sheet sheet in worklistEntry.Protocol.Sheets)
                    {
                        // Non-report sheets get no progress tick, which keeps the count in line
                        // with the ReportSheets case of the progress maximum.
                        if (sheet is ReportSheet)
                        {
                            BroadcastProgressUpdate();

                            if (printToPhysical)
                            {
                                ExecuteSheetPrint(_Model, worklistEntry, sheet);
                            }
                            else
                            {
                                this.ExecuteExportSheet(_Model, worklistEntry, sheet, OutputFileName);
                            }
                        }
                    }
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        private void PerformExportStatistics()
        {
            if (!IsExportingStatistics)
            {
                return;
            }
            // Skipped on the first pass, like sheet output. After that, one tick is sent per
            // entry, matching the single statistics tick counted for each entry.
            if (CurrentEntryIndex == -1)
            {
                return;
            }

            BroadcastProgressUpdate();
            // Like sheet output, this works on the model's currently selected entry.
            this.ExecuteExportStatistics(_Model, _Model.Worklist[_Model.Worklist.SelectedEntryIndex],
                StatisticExportType);

        }

        private void PerformSelectNextEntry()
        {
            // For AllSheetsToOne the index stays at -1, because PerformSelectEntries does the
            // selecting instead.
            if (PrintJobType == PrintJobType.AllSheetsToOne)
                return;

            CurrentEntryIndex++;

            // Once the index passes the last entry, nothing is selected and no tick is sent, and
            // HasMoreEntriesToProcess then returns false.
            if (CurrentEntryIndex < SelectedEntryCount)
            {
                BroadcastProgressUpdate();

                _Model.Worklist.SelectSingleEntry(_SelectedEntries[CurrentEntryIndex]);

                // Pumps the dispatcher at Render priority so the newly selected entry is drawn
                // before output starts. It is skipped when there is no WPF application or when
                // running off that application's dispatcher thread.
                if (Application.Current != null &&
                    Application.Current.Dispatcher == Dispatcher.CurrentDispatcher)
                {
                    Application.Current.Dispatcher.DoEvents(DispatcherPriority.Render);
                }
            }
        }
        /// <summary>
        /// Selects entries within query
        /// </summary>
        private void PerformSelectEntries()
        {
            if (PrintJobType != PrintJobType.AllSheetsToOne)
                return;

            if (_SelectedEntries == null || _SelectedEntries.Count < 1)
                return;
            // Copied first, because SelectSingleEntry changes the model's selection inside the
            // loop. Entries are visited in the model's selection order, and only those also in
            // _SelectedEntries are selected; the last one matched stays selected.
            List<WorklistEntry> allEntries = _Model.Worklist.SelectedEntries.ToList<WorklistEntry>();
            for (int i = 0, entryCount = allEntries.Count; i < entryCount; i++)
            {
                var entry = allEntries[i];
                if(HasWorklistEntryBeenSelected(entry))
                {
                    BroadcastProgressUpdate();

                    _Model.Worklist.SelectSingleEntry(entry);

                    if (Application.Current != null &&
                        Application.Current.Dispatcher == Dispatcher.CurrentDispatcher)
                    {
                        Application.Current.Dispatcher.DoEvents(DispatcherPriority.Render);
                    }
                }
            }
        }

        /// <summary>
        /// A linear scan using Equals. With n chosen entries and m model-selected entries, the
        /// selection pass makes up to n * m comparisons.
        /// </summary>
        private bool HasWorklistEntryBeenSelected(WorklistEntry entry)
        {
            for (int i = 0; i < _SelectedEntries.Count; i++)
            {
                var cur = _SelectedEntries[i];
                if (cur.Equals(entry))
                    return true;
            }
            return false;
        }

        protected override void BroadcastProgressUpdate()
        {
            // only broadcast progress when more than one entry is processed
            if (SelectedEntryCount > 1)
                base.BroadcastProgressUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Drops the model and entry list and resets the index when disposing; base cleanup
                // runs last in either case.
                _Model = null;
                _SelectedEntries = null;
                CurrentEntryIndex = -1;
            }
            base.Dispose(disposing);
        }

        #endregion

    }
}
