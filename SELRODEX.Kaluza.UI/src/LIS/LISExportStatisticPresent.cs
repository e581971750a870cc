/*
 * Builds and queries a tree of statistic choices for LIS export, held in the object returned by
 * LISStatisticDataSource.GetInstance() rather than in this class. LoadData reads the current
 * worklist entry's protocol and, for each dataset, adds one node to PopulationStatisticList and
 * one node under each of the first three ScaleList entries. Each dataset node gets an ungated gate
 * followed by the protocol's gates, and each gate under a scale gets one parameter item per
 * measurement. The three Select*Index properties pick the node the UI shows and edits. The Fetch
 * methods flatten checked statistics into SelectStatisticItem records, ComputeStatistics fills in
 * their values, and AddToLISPreview hands description and value to the export item.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Collections.Generic;
using System.Linq;


namespace SELRODEX.Kaluza.UI.LIS
{
    public class LISExportStatisticPresent
    {
        /// <summary>
        /// Every property and loader below reads and writes the tree in this source object; the
        /// presenter itself keeps only the selection indices, the model and the export item.
        /// </summary>
        LISStatisticDataSource _Source = LISStatisticDataSource.GetInstance();
        AnalysisModel _Model;
        /// <summary>
        /// The three indices are not range-checked here; the getters below index ScaleList,
        /// DataSetStatisticList and the gate lists with them directly, so they must point inside
        /// the lists that LoadData built.
        /// </summary>
        int _SelectScaleIndex;
        int _SelectDataSetIndex;
        int _SelectGateIndex;
        LISExportItem _ExportItem;

        /// <summary>
        /// Snapshot of the protocol's dataset references taken by LoadData; its order decides the
        /// order of dataset nodes, so SelectDataSetIndex lines up with it.
        /// </summary>
        List<DataSetRef> _DataSetRefCollection;

        public LISExportStatisticPresent( AnalysisModel model,LISExportItem exportItem )
        {
            this._Model = model;
            this._ExportItem = exportItem;
        }

        public int SelectScaleIndex
        {
            get { return _SelectScaleIndex; }
            set { _SelectScaleIndex = value; }
        }

        public int SelectDataSetIndex
        {
            get { return _SelectDataSetIndex; }
            set { _SelectDataSetIndex = value; }
        }

        public int SelectGateIndex
        {
            get { return _SelectGateIndex; }
            set { _SelectGateIndex = value; }
        }

        #region 统计数据模型

        //是否只包含单个数据集
        public bool IsSingleDataSet
        {
            get
            {
                // Only the selected scale is checked, but LoadParameterStatisticRelatedData adds
                // one dataset node to each of the three scales per reference, so the count is the
                // same in all of them.
                if (_Source.ScaleList[SelectScaleIndex].DataSetStatisticList.Count != 1)
                {
                    return false;
                }
                return true;
            }
        }

        public string SingleDataSetName
        {
            get
            {
                return _Source.ScaleList[SelectScaleIndex].DataSetStatisticList[SelectDataSetIndex].DataSetDisplaySingleName;
            }
        }

        public string SelectDataSetName
        {
            get
            {
                return _Source.ScaleList[SelectScaleIndex].DataSetStatisticList[SelectDataSetIndex].DataSetName;
            }
        }

        //获取当前选择的参数统计项列表
        public List<ParameterStatisticItem> ParameterStatisticCollection
        {
            get
            {
                return _Source.ScaleList[SelectScaleIndex].DataSetStatisticList[SelectDataSetIndex].GateParameterStatisticsList[SelectGateIndex].ParameterStatisticList;
            }
        }

        //获取当前选择的细胞群统计子项
        public PopulationStatisticItem PopulationStatistic
        {
            get
            {
                // Population nodes are not split by scale, so only the dataset and gate indices
                // apply here; gate index 0 is the ungated node.
                return _Source.PopulationStatisticList[SelectDataSetIndex].GatePopulationStatisticsList[SelectGateIndex].PopulationStatistic;
            }
        }

        public List<DataSetStatisticItem> DataSetStatisticCollection
        {
            get
            {
                return _Source.ScaleList[SelectScaleIndex].DataSetStatisticList;
            }
        }

        public List<GateStatisticItem> GateStatisticCollection
        {
            get
            {
                return _Source.ScaleList[SelectScaleIndex].DataSetStatisticList[SelectDataSetIndex].GateParameterStatisticsList;
            }
        }

        //从当前分析报告中加载数据
        public void LoadData()
        {
            // With no current entry the tree is left as it is.
            WorklistEntry worklistEntry = LISUtilities.GetCurrentWorklistEntry(_Model);
            if (worklistEntry == null)
            {
                return;
            }

            // LoadData only appends nodes, so ClearData is expected to run first; calling it twice
            // without clearing would add every dataset again.
            _DataSetRefCollection = worklistEntry.Protocol.DataSetRefs.ToList();
            GateList gates = worklistEntry.Protocol.Gates;

            for (int i = 0; i < _DataSetRefCollection.Count; i++)
            {
                DataSetRef datasetref = _DataSetRefCollection[i];
                // Number of gates defined for this dataset; the ungated node is added on top, so a
                // dataset with 2 gates gets 3 gate nodes.
                int gatenum = gates.GetCount(datasetref);

                //统计细胞群
                LoadPopulationStatisticRelatedData(gates, datasetref, gatenum);
                LoadParameterStatisticRelatedData(gates, datasetref, gatenum);
            }
        }

        #region 创建统计组节点

        //创建细胞群统计数据节点
        private void LoadPopulationStatisticRelatedData(GateList gatelist, DataSetRef datasetref, int gatenum)
        {
            string name = datasetref.DataSet.Name;//细胞群统计只统计原始数据集名称,不统计用户重命名的数据集名称
            int index = datasetref.Index;

            DataSetStatisticItem parent = new DataSetStatisticItem(name, index);
            _Source.PopulationStatisticList.Add(parent);

            LoadPopulationStatisticRelatedData(parent, gatelist, gatenum, datasetref);
        }

        //创建参数统计数据节点
        private void LoadParameterStatisticRelatedData(GateList gatelist, DataSetRef datasetref, int gatenum)
        {
            // ScaleList must hold entries 0 to 2; a fresh dataset node is made for each scale so
            // every scale owns its own gate and parameter items.
            for (int i = 0; i < 3; i++)//for each scale
            {
                // Parameter nodes use the display name, while population nodes use DataSet.Name.
                string name = datasetref.DataSet.DisplayName;
                int index = datasetref.Index;

                ScaleStatisticItem scaleParent = _Source.ScaleList[i];

                DataSetStatisticItem parent = new DataSetStatisticItem(name, index);
                // These Parent links are what FetchSelectParameterStatistic walks up to reach the
                // scale name and type.
                parent.Parent = scaleParent;
                LoadParameterStatisticRelatedGates(parent, gatelist, gatenum, datasetref);
                scaleParent.DataSetStatisticList.Add(parent);
            }
        }

        //为数据集加载细胞群统计的门项
        private void LoadPopulationStatisticRelatedData(DataSetStatisticItem parent, GateList gates, int gatenum, DataSetRef datasetref)
        {
            GateStatisticItem ungate = new GateStatisticItem(Resources.Common_Ungated);
            ungate.Parent = parent;
            // -1 marks the ungated node; gates without an EngineID also get -1, so GateId alone
            // does not tell them apart.
            ungate.GateId = -1;
            // Linking the population item back to its gate lets FetchPopulationStatisticItem reach
            // gate and dataset fields through Parent and Parent.Parent.
            ungate.PopulationStatistic.Parent = ungate;

            parent.GatePopulationStatisticsList.Add(ungate);

            for (int i = 0; i < gatenum; i++)
            {
                Gate gate = gates.GetGateAt(datasetref, i);
                string gatename = gate.Name;
                int gateid = gate.EngineID ?? -1;

                GateStatisticItem node = new GateStatisticItem(gatename);
                node.GateId = gateid;
                node.Parent = parent;
                node.PopulationStatistic.Parent = node;

                parent.GatePopulationStatisticsList.Add(node);
            }
        }

        //为数据集加载参数统计的门项
        public void LoadParameterStatisticRelatedGates(DataSetStatisticItem parent, GateList gates, int gatenum, DataSetRef datasetref)
        {
            // Every gate node of this dataset, ungated included, is filled from the same
            // measurement list, so each gate has one parameter item per measurement, in protocol
            // order.
            IReadOnlyNamedItemList<Measurement> measurements = datasetref.Protocol.Measurements;
            string gatename = Resources.Common_Ungated;
            int gateid = -1;

            GateStatisticItem ungate = new GateStatisticItem(gatename);
            ungate.Parent = parent;
            ungate.GateId = gateid;

            //加载ungate下面的参数
            LoadParameters(ungate, measurements);
            parent.GateParameterStatisticsList.Add(ungate);

            for (int i = 0; i < gatenum; i++)
            {
                Gate gate = gates.GetGateAt(datasetref, i);
                gatename = gate.Name;
                gateid = gate.EngineID ?? -1;

                GateStatisticItem node = new GateStatisticItem(gatename);
                node.GateId = gateid;
                node.Parent = parent;

                //加载门下面的参数
                LoadParameters(node, measurements);
                parent.GateParameterStatisticsList.Add(node);
            }
        }

        //返回某个门下所有参数节点
        public void LoadParameters(GateStatisticItem parent, IReadOnlyNamedItemList<Measurement> measurements)
        {
            for (int i = 0; i < measurements.Count; i++)
            {
                Measurement paraentity = measurements[i];
                string paraname = paraentity.Name;
                ParameterStatisticItem param = new ParameterStatisticItem(paraname);
                param.Parent = parent;
                // The measurement ID stored here is what FetchSelectParameterStatistic exports as
                // ParameterIndex.
                param.ParameterId = paraentity.ID;
                parent.ParameterStatisticList.Add(param);
            }
        }
        #endregion

        public void ClearData()
        {
            // Clears the same three scales LoadData fills, plus the population list; the selection
            // indices are left unchanged.
            for (int i = 0; i < 3; i++)
            {
                _Source.ScaleList[i].DataSetStatisticList.Clear();
            }
            _Source.PopulationStatisticList.Clear();
        }


        //UI显示相关方法
        public void UnSelectParameterStatistics()
        {
            // Only the parameters of the currently selected scale, dataset and gate are cleared;
            // UnSelectAllParameterStatistics below covers the whole tree.
            ScaleStatisticItem scaleItem = _Source.ScaleList[SelectScaleIndex];
            DataSetStatisticItem dataSetItem = scaleItem.DataSetStatisticList[SelectDataSetIndex];
            GateStatisticItem gateItem = dataSetItem.GateParameterStatisticsList[SelectGateIndex];
            foreach (ParameterStatisticItem paraItem in gateItem.ParameterStatisticList)
            {
                paraItem.SetAllStatistic(false);
            }
        }

        public void UnSelectAllParameterStatistics()
        {
            foreach (ScaleStatisticItem scaleItem in _Source.ScaleList)
            {
                foreach (DataSetStatisticItem dataSetItem in scaleItem.DataSetStatisticList)
                {
                    foreach (GateStatisticItem gateItem in dataSetItem.GateParameterStatisticsList)
                    {
                        foreach (ParameterStatisticItem paraItem in gateItem.ParameterStatisticList)
                        {
                            paraItem.SetAllStatistic(false);
                        }
                    }
                }
            }
        }

        public void UnSelectAllPopulationStatistics()
        {
            // Only the selected dataset and gate are affected; other population items keep their
            // checks.
            DataSetStatisticItem dataSetItem = _Source.PopulationStatisticList[SelectDataSetIndex];
            GateStatisticItem gateItem = dataSetItem.GatePopulationStatisticsList[SelectGateIndex];

            gateItem.PopulationStatistic.SetAllStatistic(false);
        }

        // 将某个节点的统计数据对象保存到这个列表中
        public List<SelectStatisticItem> FetchSelectParameterStatistic()
        {
            // First pass collects parameter items that have at least one checked statistic,
            // narrowing level by level through each node's GetParameterSelectStatistic.
            List<ParameterStatisticItem> selectPList = new List<ParameterStatisticItem>();
            foreach (ScaleStatisticItem scaleItem in _Source.ScaleList)
            {
                List<DataSetStatisticItem> dataSetList = scaleItem.GetParameterSelectStatistic();
                foreach (DataSetStatisticItem dataSetItem in dataSetList)
                {
                    List<GateStatisticItem> gateList = dataSetItem.GetParameterSelectStatistic();
                    foreach (GateStatisticItem gateItem in gateList)
                    {
                        List<ParameterStatisticItem> paraList = gateItem.GetParameterSelectStatistic();

                        if (paraList.Count > 0)
                        {
                            selectPList.AddRange(paraList);
                        }
                    }
                }
            }

            /*
             * 把节点对象转换为为书签保存的数据格式
             */
            List<SelectStatisticItem> selectList = new List<SelectStatisticItem>();
            foreach (ParameterStatisticItem pitem in selectPList)
            {
                // Each checked statistic index becomes its own record, so two parameters with
                // three checked statistics each give six records.
                List<int> sList = pitem.GetSelectStatistic();
                foreach (int sindex in sList)
                {
                    SelectStatisticItem ssItem = new SelectStatisticItem();
                    // The chain runs parameter, gate, dataset, scale, and relies on the Parent
                    // links set while loading.
                    ssItem.ScaleName = pitem.Parent.Parent.Parent.ScaleName;
                    ssItem.ScaleType = pitem.Parent.Parent.Parent.ScaleType;
                    ssItem.GateName = pitem.Parent.GateName;
                    ssItem.GateId = pitem.Parent.GateId;
                    ssItem.DataSetIndex = pitem.Parent.Parent.DataSetIndex;
                    ssItem.DataSetName = pitem.Parent.Parent.DataSetName;
                    ssItem.ParameterName = pitem.ParameterName;
                    ssItem.ParameterIndex = pitem.ParameterId;
                    ssItem.StatisticName = pitem.GetStatisticName(sindex);
                    ssItem.ParameterStatisticIndex = sindex;
                    selectList.Add(ssItem);
                }
            }
            return selectList;
        }

        public List<SelectStatisticItem> FetchPopulationStatisticItem()
        {
            List<PopulationStatisticItem> selectPList = new List<PopulationStatisticItem>();
            foreach (DataSetStatisticItem dataSetItem in _Source.PopulationStatisticList)
            {
                // Datasets with nothing checked are skipped; for the rest, each gate returned by
                // GetPopulationSelectStatistic contributes its population item.
                if (dataSetItem.IsPopulationStatisticSelect())
                {
                    List<GateStatisticItem> gateList = dataSetItem.GetPopulationSelectStatistic();

                    foreach (GateStatisticItem gateItem in gateList)
                    {
                        PopulationStatisticItem paraItem = gateItem.PopulationStatistic;
                        selectPList.Add(paraItem);
                    }
                }
            }

            /*
             * 把节点对象转换为为书签保存的数据格式
             */
            List<SelectStatisticItem> selectList = new List<SelectStatisticItem>();
            for (int i = 0; i < selectPList.Count; i++)
            {
                PopulationStatisticItem pitem = selectPList[i];
                List<int> sList = pitem.GetSelectStatistic();

                foreach (int sindex in sList)
                {
                    SelectStatisticItem ssItem = new SelectStatisticItem();
                    // Population records fill only dataset, gate and statistic fields; scale and
                    // parameter fields are not set, and the index goes to PopulationStatisticIndex
                    // instead of ParameterStatisticIndex.
                    ssItem.DataSetIndex = pitem.Parent.Parent.DataSetIndex;
                    ssItem.DataSetName = pitem.Parent.Parent.DataSetName;
                    ssItem.GateName = pitem.Parent.GateName;
                    ssItem.GateId = pitem.Parent.GateId;
                    ssItem.StatisticName = pitem.GetStatisticName(sindex);
                    ssItem.PopulationStatisticIndex = sindex;
                    selectList.Add(ssItem);
                }
            }
            return selectList;
        }
        #endregion

        /// <summary>
        /// Delegates to LISUtilities with the model; both lists are passed by ref, so the callee
        /// may replace them as well as fill in Value.
        /// </summary>
        public void ComputeStatistics(ref List<SelectStatisticItem> SelectParameterStatisticList, ref  List<SelectStatisticItem> SelectPopulationStatisticList)
        {
            LISUtilities.ComputeStatistics(ref SelectParameterStatisticList, ref SelectPopulationStatisticList, _Model);
        }

        /// <summary>
        /// Value is read as it stands, so the records should already have passed through
        /// ComputeStatistics.
        /// </summary>
        public void AddToLISPreview(List<SelectStatisticItem> SelectStatisticList)
        {
            for (int i = 0; i < SelectStatisticList.Count; i++)
            {
                SelectStatisticItem ssitem = SelectStatisticList[i];

                //取出统计描述文本
                string description = LISUtilities.BuildStatisticsDescription(ssitem.DataSetName, ssitem.ParameterName,
                    ssitem.ScaleName, ssitem.GateName, ssitem.StatisticName);

                double value = ssitem.Value;

                _ExportItem.AddStatistic(description, value, ssitem);
            }
        }
    }


}
