/*
 * Reads FCS keyword metadata and per-event parameter values for a data set of a worklist entry.
 * The keyword methods start from the host's selected top worklist entry, pick a child by index
 * from its Owner, and then pick the data set by index. GetParameterEventData starts from the
 * host's current worklist entry instead. It finds the parameter's column by name in the protocol's
 * measurements. It then exports event rows from the compute engine analysis tied to the data set's
 * engine id, blocking until the export finishes.
 */
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using SELRODEX.Kaluza.Plugin.DataObject;

namespace SELRODEX.Kaluza.Plugin
{
    public class FcsService : BasePluginService
    {

        internal FcsService(PluginServiceManager host) : base(host) { }

        public string GetFcsValueByKeyword(int workListIndex, int datasetIndex, string keywordName)
        {
            var worklistEntry = Host.GetSelectedTopWorkListEntry();

            var worklistEntryChild = worklistEntry.Owner[workListIndex]; //child model
            var dataSet = worklistEntryChild.FindDataSet(datasetIndex); //search all data

            // A missing keyword throws instead of returning null. The message names the data set
            // only when the protocol has more than one, shown 1-based, so index 0 appears as data
            // set 1.
            if (!dataSet.Metadata.ContainsKey(keywordName))
            {
                // no exist data
                string message = string.Empty;
                int dataSetCount = worklistEntryChild.Protocol.DataSetRefs.Count;

                if (dataSetCount == 1)
                {
                    message = string.Format("Keyword {0} does not exist.", keywordName);
                }
                else
                {
                    message = string.Format("Keyword {0} does not exist in data set {1}.", keywordName, (datasetIndex + 1));
                }
                throw new KaluzaException(message);
            }
            return dataSet.Metadata[keywordName];
        }

        public Dictionary<string, string> GetAllFcsKeywordValue(int workListIndex, int datasetIndex)
        {
            var worklistEntry = Host.GetSelectedTopWorkListEntry();

            var worklistEntryChild = worklistEntry.Owner[workListIndex]; //child model
            var dataSet = worklistEntryChild.FindDataSet(datasetIndex); //search all data
            var keyValuePairs = new Dictionary<string, string>();

            var metaData = dataSet.Metadata;
            // Copies into a new dictionary, so the caller can change the result without touching
            // the data set's metadata; any key already added is skipped.
            foreach (var keyValuePair in metaData)
            {
                if (!keyValuePairs.ContainsKey(keyValuePair.Key))
                {
                    keyValuePairs.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }

            return keyValuePairs;
        }

        public double[] GetParameterEventData(int selectedWorklistEntryIndex, int dataSetIndex, string parameterName, bool compensated)
        {
            WorklistEntry selectedWorklistEntry = null;
            // When the current entry's owner has no owner, the current entry itself is used and
            // selectedWorklistEntryIndex is ignored. Otherwise the index picks an entry from
            // Owner.Owner.Owner.
            if (Host.CurrentWorkListEntry.Owner.Owner == null)
            {
                selectedWorklistEntry = Host.CurrentWorkListEntry;
            }
            else
            {
                selectedWorklistEntry = Host.CurrentWorkListEntry.Owner.Owner.Owner[selectedWorklistEntryIndex];
            }
            DataSet dataSet = selectedWorklistEntry.FindDataSet(dataSetIndex);

            // Column of the named parameter in the protocol's measurement order; the match uses
            // string.Equals, which is exact and case-sensitive.
            int parameterIndex = dataSet.Owner.Protocol.Measurements.FirstIndex((i) =>
            {
                return i.Name.Equals(parameterName);
            });

            // When no engine analysis exists for this data set, the method returns an empty array.
            if (KaluzaComputeEngine.Current.Analyses.Contains(dataSet.EngineID.Value))
            {
                var computeEngineAnalysis = KaluzaComputeEngine.Current.Analyses[dataSet.EngineID.Value];

                int eventCount = computeEngineAnalysis.DataSet.EventCount;
                int parameterCount = computeEngineAnalysis.DataSet.ParameterCount;

                // Sized for the data set's full event count. The export may deliver fewer rows, so
                // actualCount tracks how many slots were filled.
                var eventValue = new double[eventCount];

                int actualCount = 0;
                // Rows arrive in blocks. Each callback copies the parameter's column of its block
                // into eventValue starting at actualCount, then advances actualCount. For example,
                // blocks of 1000 and 500 rows fill indexes 0 to 999 and then 1000 to 1499, leaving
                // actualCount at 1500.
                computeEngineAnalysis.ExportDataAsync(-1, compensated, (eventRows) =>
                {
                    int rowCount = eventRows.GetLength(0);
                    for (int i = 0; i < rowCount; i++)
                    {
                        eventValue[actualCount + i] = eventRows[i, parameterIndex];
                    }
                    actualCount += rowCount;
                    return true;
                }, null);
                // Blocks until the engine finishes the export, so eventValue and actualCount are
                // final before the copy.
                computeEngineAnalysis.Engine.Wait(DispatcherPriority.Loaded);

                // Trims the array to the rows actually delivered; for example, 1500 filled of 2000
                // allocated returns 1500 values.
                var value = new double[actualCount];
                Array.ConstrainedCopy(eventValue, 0, value, 0, actualCount);

                return value;
            }

            return new double[0] { };
        }
    }
}
