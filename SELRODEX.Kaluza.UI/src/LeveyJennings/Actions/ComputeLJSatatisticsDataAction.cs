/*
 * Recomputes Levey-Jennings QC statistics for the unlocked datasets of the first worklist and
 * stores the results in each dataset's QCResult. Execute gathers the QC plot items flagged
 * UpdateComputeIsRequired. For each unlocked dataset it switches the worklist's current protocol
 * to that entry's unlocked or template protocol and builds a QCStatisticsCalculateParameter for
 * each eligible plot index. It then runs definition update, value computation and disposal as
 * three separate passes and writes the values back. Finally it restores the protocol of the
 * selected worklist entry and clears both the plot flags and the engine-side QC data-changed
 * flags, so the same plots are not recomputed until they are flagged again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.LeveyJennings.Actions
{
    [Serializable]
    public class ComputeLJSatatisticsDataAction : BaseAction
    {
        /// <summary>
        /// These fields are not serialized. After deserialization ComputedDataSetRefs is null, so
        /// Execute falls back to every dataset ref of the protocol.
        /// </summary>
        [NonSerialized]
        private List<SheetItem> _SheetItemList;
        [NonSerialized]
        private List<DataSetRef> ComputedDataSetRefs;

        private string DateKeyWords = "$DATE";

        [NonSerialized]
        private AnalysisModel Model;

        public ComputeLJSatatisticsDataAction(SheetItemSelection selection)
            : base(selection)
        { }

        /// <summary>
        /// Limits the computation to the given dataset refs; the other constructors leave the list
        /// null, which means all of the protocol's datasets.
        /// </summary>
        public ComputeLJSatatisticsDataAction(List<DataSetRef> computedDatasetRefs)
        { 
            ComputedDataSetRefs = computedDatasetRefs;
        }

        public ComputeLJSatatisticsDataAction()
        { }

        public override string Description
        {
            get { return Resources.LJ_ComputeLJStatisticsActionDescription; }
        }

        /// <summary>
        /// Returns the items of the action's selection when one was given, otherwise
        /// _SheetItemList, which none of the constructors set, so that branch yields null.
        /// </summary>
        private List<SheetItem> GetSheetItemList(IModel model)
        {
            // note: if the selection is set, we will performance action based on it

            List<SheetItem> list = null;
            if (this.Selection != null)
            {
                SheetItemSelection selection = this.Selection as SheetItemSelection;
                list = selection.GetSheetItems(model as AnalysisModel).ToList();
            }
            else
            {
                list = _SheetItemList;
            }

            return list;
        }

        /// <summary>
        /// Drops QC values whose index no longer matches any QCSheetItem in the protocol; an empty
        /// QCValues returns at once.
        /// </summary>
        private static void RemoveNotExistedQCValue(Protocol protocol,DataSetRef datasetRef)
        {
            if (datasetRef.DataSet.QCResult.QCValues.Count == 0)
                return;
            // Indexes are collected first so RemoveQCValue is not called while QCValues is being
            // enumerated.
            List<QCIndex> unUsedIndexList = FindUnusedQCIndex(protocol, datasetRef);
            foreach (QCIndex qcIndex in unUsedIndexList)
            {
                datasetRef.DataSet.QCResult.RemoveQCValue(datasetRef,qcIndex);
            }
        }

       

        private static List<QCIndex> FindUnusedQCIndex(Protocol protocol,DataSetRef datasetRef)
        {
            List<QCIndex> unUsedIndexList = new List<QCIndex>();
            foreach (var qcValue in datasetRef.DataSet.QCResult.QCValues)
            {
                QCIndex qcIndex = qcValue.Key;
                 bool isValid =  IsQCIndexValid(protocol, datasetRef, qcIndex);
                 if (!isValid)
                     unUsedIndexList.Add(qcIndex);
            }

            return unUsedIndexList;
        }
        
        /// <summary>
        /// Scans every sheet node. The match uses QCResult.IndexEquals rather than reference
        /// equality, so an equivalent index object still counts as used.
        /// </summary>
        private static bool IsQCIndexValid(Protocol protocol,DataSetRef datasetRef,QCIndex qcIndex)
        {
            foreach (SheetItemNode itemNode in protocol.Sheets.AllNodes)
            {
                QCSheetItem qcSheetItem = itemNode.Item as QCSheetItem;
                if (qcSheetItem != null)
                {
                    if (datasetRef.DataSet.QCResult.IndexEquals(qcSheetItem.EvaluatedIndex, qcIndex))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only sheets that are not QC template plot sheets are searched, so flagged items on
        /// template sheets are never recomputed here.
        /// </summary>
        private List<QCSheetItem> GetRequirComputedPlot(AnalysisModel model)
        {
            List<QCSheetItem> requireComputedPlotList = new List<QCSheetItem>();
            foreach (SELRODEX.Kaluza.Model.Sheet sheet in model.Worklist[0].Protocol.Sheets)
            {
                if (sheet.IsQCTemplatePlotSheet == false)
                {
                    foreach (var item in sheet)
                    {
                        if (item.Item is QCSheetItem)
                        {
                            QCSheetItem qcSheetItem = item.Item as QCSheetItem;
                            if (qcSheetItem.UpdateComputeIsRequired == true)
                            {
                                requireComputedPlotList.Add(qcSheetItem);
                            }
                        }
                    }
                }
            }

            return requireComputedPlotList;
        }

       
        /// <summary>
        /// Writes each parameter's value into the dataset's QCResult and creates an empty result on
        /// first use. An existing index is updated and a missing one is added, in both cases keyed
        /// by a clone of the parameter's index.
        /// </summary>
        private void UpdateUnlcokedDataSetStatistics(Protocol protocol,DataSetRef datasetRef, List<QCStatisticsCalculateParameter> StatisticsParameterList)
        {
            DataSet dataSet = datasetRef.DataSet;
            foreach (QCStatisticsCalculateParameter Param in StatisticsParameterList)
            {
                // A parameter built for a different engine analysis aborts the update with
                // KaluzaException; values already stored for earlier parameters remain.
                if (dataSet.EngineID != Param.AnalysisId)
                {
                    throw new KaluzaException("QC Dataset engineId is not same with QCStatisticsCalculateParameter's analysisID ");
                }

                if (dataSet.QCResult == null)
                {
                    QCDataSetResultData resultData = new QCDataSetResultData();
                    resultData.QCValues = new Dictionary<QCIndex, double>();
                    datasetRef.DataSet.QCResult = resultData;
                }
               
                double value = Param.GetValue();

                if (!dataSet.QCResult.ContainsKey(Param.EvaluateIndex))
                {
                   
                    datasetRef.DataSet.QCResult.AddQCValue(datasetRef, Param.EvaluateIndex.Clone(), value);
                }
                else
                {
                    datasetRef.DataSet.QCResult.UpdateQCValue(datasetRef, Param.EvaluateIndex.Clone(), value);
                }
            }
        }

        protected override void Execute(IModel model)
        {
           
            Model = model as AnalysisModel;
            // With no worklist or no selected entry nothing is computed, and the compute flags
            // stay set.
            if (Model.Worklist.Count < 1)
                return;
            //实际上是得到索引，这个worklist只选择一个wordlistEntry
            int worklistEntryIndex = Model.Worklist[0].Children.FirstIndex(c => c.IsSelected);
           if (worklistEntryIndex < 0)
               return;

            //通过Model选择一些sheetList   ，得到这些sheetList的索引
            var plotSheetList = Model.Worklist[0].Protocol.Sheets.Where(s => s.IsQCPlotSheet);
            // Captured before any protocol swap so that each SetCurrentProtocol call can reselect
            // the same sheet position.
            int currentSheetIndex = Model.Worklist[0].Protocol.Sheets.FirstIndex(s => s.Equals(Model.Worklist[0].Protocol.Sheets.SelectedSheet));
           
            List<QCSheetItem> requireUpdatePlotList  = GetRequirComputedPlot(Model);
            // Null when the action was built from a selection, by the default constructor, or
            // after deserialization.
            if(ComputedDataSetRefs == null)
                ComputedDataSetRefs = Model.Worklist[0].Protocol.DataSetRefs.ToList();
              
            WorklistEntry worklistEntry = Model.Worklist[0].Children[worklistEntryIndex];
            Protocol tmpLockedProtocol;
            // For the selected unlocked entry, its stored unlocked protocol is refreshed only when
            // one exists and differs from the current protocol with the QC sheet removed.
            if (worklistEntry != null && worklistEntry.DataSet.IsQCLocked == false)
            {
                tmpLockedProtocol = Model.Worklist[0].CreateProtocolWithoutQCSheet(Model.Worklist[0].Protocol, worklistEntry);
                if (worklistEntry.UnLockedProtocol != null && WorklistEntry.ProtocolIsChanged(tmpLockedProtocol, worklistEntry.UnLockedProtocol))
                {
                    worklistEntry.UpdateUnLockedProtocol(tmpLockedProtocol);
                }
            }

            foreach (DataSetRef datasetRef in this.ComputedDataSetRefs)
            {
                // Locked datasets keep their stored statistics untouched.
                if(datasetRef.DataSet.IsQCLocked)
                        continue;
                List<QCStatisticsCalculateParameter> statisticsParameterList = new List<QCStatisticsCalculateParameter>();
                foreach (QCSheetItem requireUpdatePlot in requireUpdatePlotList)
                {
                    QCIndex index = requireUpdatePlot.EvaluatedIndex;
                    // Untyped and hardware indexes are skipped. Parameter statistics also need a
                    // parameter name, a scale, and a dataset containing that parameter; for
                    // example, one with an empty ParameterName is dropped before the scale is
                    // checked.
                    if ((index.IndexType != null) && (index.IndexType.IsHardwareIndex == false))
                    {
                        if ((QCIndexType.IsParameterStatistic(index.IndexType.StatisticIndex) == true)
                            && (string.IsNullOrEmpty(index.ParameterName) == true))
                            continue;
                        if (QCIndexType.IsParameterStatistic(index.IndexType.StatisticIndex) == true)
                        {
                            if (index.ParameterScale.HasValue == false)
                                continue;
                        }
                        if ((QCIndexType.IsParameterStatistic(index.IndexType.StatisticIndex) == true) && !datasetRef.DataSet.ContainParameter(index.ParameterName))
                        {
                            continue;
                        }
                        QCStatisticsCalculateParameter statisticsParameter = new QCStatisticsCalculateParameter(datasetRef, index, Model.Worklist[0].Protocol);

                        statisticsParameterList.Add(statisticsParameter);
                    }
                }
               
              
                // The dataset's position in the protocol's DataSetRefs, found by reference, is
                // used as its worklist child index, so the two lists must stay in the same order.
                int dataSetIndex =     this.Model.Worklist[0].Protocol.DataSetRefs.FirstIndex(d => d == datasetRef);
                // Makes this entry's unlocked protocol current, or its template protocol when it
                // has none, so the statistics are evaluated against that entry's layout.
                if (this.Model.Worklist[0].Children[dataSetIndex].UnLockedProtocol == null)
                {
                    tmpLockedProtocol = this.Model.Worklist[0].GetTemplateProtocol(this.Model.Worklist[0].Children[dataSetIndex]);
                    Model.Worklist[0].SetCurrentProtocol(tmpLockedProtocol, Model.Worklist[0].Protocol, plotSheetList, currentSheetIndex);
                }
                else
                {

                    Model.Worklist[0].SetCurrentProtocol(this.Model.Worklist[0].Children[dataSetIndex].UnLockedProtocol, Model.Worklist[0].Protocol, plotSheetList, currentSheetIndex);

                }
                // Notifies the model of the protocol swap with TriggerAfterChanged off before the
                // parameters are evaluated.
                Model.PerformChange(new ModelChangedEventArgs(null) { TriggerAfterChanged = false });

                //1. UpdateStatisticsDefinition
                foreach (QCStatisticsCalculateParameter Param in statisticsParameterList)
                {
                    // Every definition is updated before any value is computed, and disposal
                    // starts only after all values have been computed.
                    Param.UpdateStatisticsDefinition();
                }

                //2. ComputeStatisticsValue
                foreach (QCStatisticsCalculateParameter Param in statisticsParameterList)
                {
                    Param.ComputeStatisticsValue(datasetRef);
                }
                //3. Dispose ComputeEngine
                foreach (QCStatisticsCalculateParameter Param in statisticsParameterList)
                {
                    Param.DisposeStatistics();
                }
                //4. compute QC Data Statistics
                UpdateUnlcokedDataSetStatistics(Model.Worklist[0].Protocol, datasetRef, statisticsParameterList);
            }

            //把临时的protocol放回去
            if (this.Model.Worklist[0].Children[worklistEntryIndex].UnLockedProtocol == null)
            {
                // The loop leaves the last processed dataset's protocol current, so the selected
                // entry's own protocol is put back here, using its template when it has no
                // unlocked protocol.
                tmpLockedProtocol = this.Model.Worklist[0].GetTemplateProtocol(this.Model.Worklist[0].Children[worklistEntryIndex]);
                Model.Worklist[0].SetCurrentProtocol(tmpLockedProtocol, Model.Worklist[0].Protocol, plotSheetList, currentSheetIndex);
            }
            else
            {
                Model.Worklist[0].SetCurrentProtocol(this.Model.Worklist[0].Children[worklistEntryIndex].UnLockedProtocol, Model.Worklist[0].Protocol, plotSheetList, currentSheetIndex);
            }
         
            // Flags are cleared only after every dataset has been processed; an exception earlier
            // leaves them set, so a later run computes the same plots again.
            ResetComputeFlag(requireUpdatePlotList);
        }

        private void ResetComputeFlag(List<QCSheetItem> resetPlotList)
        {
            ResetSheetItemComputeFlag(resetPlotList);
            ResetDataSourceChanged();
        }

        /// <summary>
        /// For each unlocked dataset whose EngineID names an analysis in the current compute
        /// engine, clears that analysis protocol's QC data-changed flag when the proxy reports that
        /// a recompute was required. Datasets without a matching analysis are skipped.
        /// </summary>
        private void ResetDataSourceChanged()
        {
            if (Model.Worklist.Count < 1)
                return;
            bool isChanged = false;
            foreach (DataSetRef datasetRef in Model.Worklist[0].Protocol.DataSetRefs)
            {
                if (datasetRef.DataSet.IsQCLocked == false)
                {
                    //重置datasource changed

                    if (datasetRef.DataSet.EngineID.HasValue)
                    {
                        if (KaluzaComputeEngine.Current.Analyses.Contains(datasetRef.DataSet.EngineID.Value))
                        {
                            IComputeEngineAnalysis analysis = KaluzaComputeEngine.Current.Analyses[datasetRef.DataSet.EngineID.Value];

                            QCDataChangedValuesProxy proxy = new QCDataChangedValuesProxy(analysis.Protocol);

                            isChanged = proxy.QCDataComputeRequired;

                            if (isChanged == true)
                            {

                                analysis.Protocol.ResetQCDataChangedFlag();
                            }

                        }
                    }
                }
            }
        }

        private void ResetSheetItemComputeFlag(List<QCSheetItem> changedPlotList)
        {
            // Only the plots gathered by GetRequirComputedPlot at the start of Execute are
            // cleared.
            foreach (QCSheetItem item in changedPlotList)
            {
                item.UpdateComputeIsRequired = false;
            }
        }



    }
}
