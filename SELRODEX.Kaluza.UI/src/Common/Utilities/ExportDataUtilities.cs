/*
 * Exports the event data of a data set, whole or restricted to one gate, to a CSV file via the
 * compute engine. ExportCompensatedEventData asks for a target with a save dialog; the public
 * ExportData overloads resolve a gate engine id, using the Ungated constant for the whole data
 * set, and the private ExportData creates the file, writes a header of column descriptions, counts
 * the events and hands off to DoExportDataInGate. Large exports run under a progress dialog;
 * ExportDataInGate streams rows through the formatter, raises Progress about every twentieth of
 * the events, and waits for the engine. The static _Result flag is shared across calls, so exports
 * must run one at a time.
 */
namespace SELRODEX.Kaluza.UI.Common.Utilities
{
    using System.Collections.Generic;
    using System.Linq;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Compute;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.Plot;
    using SELRODEX.Kaluza.UI.Properties;
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Windows.Threading;
    using System.Globalization;


    /// <summary>
    /// An abstraction of a data exporting protocol on the exporting progress.
    /// </summary>
    public static class ExportDataUtilities
    {
        private const int ExportFileBufferSize = 8192;
        /// <summary>
        /// Reset to true at the start of each export and cleared by ExportDataCompleted when the
        /// engine reports a false result.
        /// </summary>
        private static bool _Result;

        
        /// <summary>
        ///  The progress event handler is raised when the progress dialog is updated.
        /// </summary>
        public static event EventHandler<ExportProgressEventArgs> Progress;


        // Export eventData to the csv file with a determined gate
        public static void ExportCompensatedEventData(Gate inputGate)
        {
            FileDialogUtilities.Result dialogResult =
                ShowSaveDialog(inputGate.DataSetRef.DataSet.GetFileSafeDataSetIdentifier(),
                               inputGate.Name.GetFileSafeString());
            // A cancelled dialog returns without creating any file.
            if (!dialogResult.OK)
            {
                return;
            }
            // Only the first selected path is used.
            ExportData(inputGate, dialogResult.Paths[0]);
        }

        public static void ExportCompensatedEventData(DataSetRef dataSet)
        {

            FileDialogUtilities.Result dialogResult = ShowSaveDialog(dataSet.DataSet.GetFileSafeDataSetIdentifier(), Resources.Common_Ungated);
            if (!dialogResult.OK)
            {
                return;
            }
            ExportData(dataSet, dialogResult.Paths[0]);
        }


        private static FileDialogUtilities.Result ShowSaveDialog(string dataSetName, string gateName)
        {
            // The default file name is the data set and gate names joined by a space, e.g. "DS1"
            // and "CD4" give "DS1 CD4".
            string fileName =
                string.Format(CultureInfo.CurrentCulture, "{0} {1}",
                              dataSetName, gateName);

            return FileDialogUtilities.ShowSaveDialog(
                Resources.ExportEventData_DialogTitle,                            
                fileName,
                                new List<FileType>()
                                { 
                                    FileType.CSV
                                },
                                string.Empty);
        }
        // Export eventData to the csv file with a determined gate
        public static void ExportData(Gate gate, string fileName)
        {
            if (gate == null)
            {
                throw new ArgumentNullException("gate");
            }
            ExportData(gate.DataSetRef, gate.EngineID, fileName);
        }

        // Export eventData to the csv file without any gates
        public static void ExportData(DataSetRef dataSetRef, string fileName)
        {
            if (dataSetRef == null)
            {
                throw new ArgumentNullException("dataSetRef");
            }
            ExportData(dataSetRef, ComputeEngineConstants.Ungated, fileName);
        }



        // Export eventData to the csv file with a determined gate and dataSet
        private static void ExportData(DataSetRef dataSetRef, int? gateEngineId, string fileName)
        {
            // The data set must already be loaded into the compute engine, since its engine id
            // selects the analysis below.
            if (dataSetRef.DataSet.EngineID == null)
            {
                throw new ArgumentException("The dataset is not loaded into the compute engine!", "dataSetRef");
            }
            if (gateEngineId == null)
            {
                throw new ArgumentNullException("gateEngineId");
            }

            FileStream stream;
            try
            {
                // File.Create overwrites an existing file; any failure here is reported as one
                // KaluzaException naming the file, without the original exception.
                stream = System.IO.File.Create(fileName, ExportFileBufferSize);
            }
            catch
            {
                throw new KaluzaException(CommonMessages.ExportDataFailedError(fileName));
            }

            // rollback becomes true on cancel or on any exception, and then the partly written
            // file is deleted.
            bool rollback = false;
            try
            {
                IComputeEngineAnalysis analysis
                    = KaluzaComputeEngine.Current.Analyses[dataSetRef.DataSet.EngineID.Value];
                // The Ungated constant passes through unchanged; any other engine id is mapped to
                // the protocol gate's Id.
                int gateId =
                    (gateEngineId.Value == ComputeEngineConstants.Ungated)
                    ? ComputeEngineConstants.Ungated
                    : analysis.Protocol.Gates[gateEngineId.Value].Id;

                CsvFormatter formatter = new CsvFormatter(dataSetRef.DataSet.Columns.EngineCount);
                // The header row holds one description for each column that has an engine index.
                foreach (DataColumn column in
                    dataSetRef.DataSet.Columns.Where(column => column.EngineIndex != null))
                {
                    formatter.Serialize(stream, column.Description);
                }

                rollback = DoExportDataInGate(stream, formatter, analysis, gateId, GetExportEventCount(analysis, gateId));
            }
            catch
            {
                rollback = true;
                throw;
            }
            finally
            {
                // The stream is disposed before the delete, because File.Create opens the file
                // without sharing and an open file cannot be deleted.
                stream.Dispose();
                if (rollback)
                {
                    SilentDelete(fileName);
                }
            }
        }



        // Export eventData to the csv file in the case of canceling  
        private static bool DoExportDataInGate(Stream stream, IFormatter formatter, IComputeEngineAnalysis analysis, int gateId, int eventCount)
        {
            Action longAction;

            bool isCanceled = false;

            // Counts up to MaxGetDataInGateEvents are exported directly on the calling thread with
            // no dialog; larger counts run inside ProgressDialog.DoWork, and the closure's write
            // to isCanceled is read after DoWork returns.
            if (eventCount <= ComputeEngineConstants.MaxGetDataInGateEvents)
            {
                if (!ExportDataInGate(stream, formatter, analysis, gateId, eventCount))
                {
                    isCanceled = true;
                }
            }
            else
            {
                longAction =
                    () =>
                    {
                        if (!ExportDataInGate(stream, formatter, analysis, gateId, eventCount))
                        {
                            isCanceled = true;
                        }
                    };

                ProgressDialog.DoWork(new ExportProgressDialogConstituent(longAction));
            }
            return isCanceled;
        }


        // Asynchronously  use long list as parameter to execute for loop write string method
        private static bool ExportDataInGate(Stream stream, IFormatter formatter, IComputeEngineAnalysis analysis, int gateId, int eventCount)
        {

            // Progress is reported every eventCount / 20 rows: 1000 events give a threshold of 50
            // and 20 reports. Fewer than 20 events give 0, and no Progress is raised.
            int progressThreshold = eventCount / 20;
            int eventProgress = 0;

            // The handler is attached per export and removed in the finally block, so repeated
            // exports don't stack handlers.
            analysis.ExportDataCompleted += ExportDataCompleted;

            try
            {
                _Result = true;
                analysis.ExportDataAsync(gateId, true,
                    eventRows =>
                    {
                        int rowCount = eventRows.GetLength(0);
                        int columnCount = eventRows.GetLength(1);
                        for (int row = 0; row < rowCount; ++row)
                        {
                            for (int column = 0; column < columnCount; ++column)
                            {
                                formatter.Serialize(stream, eventRows[row, column]);
                            }
                            // eventProgress lives outside the callback, so the count carries
                            // across every row block the engine delivers.
                            ++eventProgress;
                            if (progressThreshold != 0 && eventProgress % progressThreshold == 0)
                            {
                                ExportProgressEventArgs args = new ExportProgressEventArgs(eventCount, eventProgress);
                                OnProgress(args);

                                // A handler that sets IsCanceled makes the callback return false
                                // to the engine.
                                if (args.IsCanceled)
                                {
                                    return false;
                                }
                            }
                        }
                        return true;
                    }, null);

                // Waits on the engine before reading _Result, which ExportDataCompleted may have
                // cleared meanwhile.
                analysis.Engine.Wait(System.Windows.Threading.DispatcherPriority.Loaded);
                return _Result;
            }
            finally
            {
                analysis.ExportDataCompleted -= ExportDataCompleted;
            }

        }


        private static void ExportDataCompleted(object sender, ComputeEngineExportDataCompletedEventArgs e)
        {
            if (!e.Result)
            {
                _Result = false;
            }
        }



        // Get event quantity according to the engine id
        private static int GetExportEventCount(IComputeEngineAnalysis analysis, int gateId)
        {
            // The event count comes from a statistics object based on the gate with ComputeCount
            // set; using disposes it once the count is read.
            using (IComputeEngineStatistics statistics = analysis.Protocol.CreateStatistics())
            {
                statistics.SetBaseGate(gateId);
                statistics.ComputeCount = true;
                return statistics.GetValues().Count;
            }
        }


        private static void SilentDelete(string path)
        {
            try
            {
                // Delete failures are swallowed so the cleanup cannot hide the exception rethrown
                // by ExportData.
                System.IO.File.Delete(path);
            }
            catch
            {
            }
        }

        /// <summary>
        ///   Raised when the progress dialog is updated.
        /// </summary>
        private static void OnProgress(ExportProgressEventArgs e)
        {
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from causing a null invocation; the sender is null because the class is static.
            EventHandler<ExportProgressEventArgs> handler = Progress;
            if (handler != null)
            {
                handler(null, e);
            }
        }
    }
}
