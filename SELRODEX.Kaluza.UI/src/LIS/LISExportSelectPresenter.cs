/*
 * Presenter for a window in which the user picks what to send to a laboratory information system
 * (LIS) and then sends it. An LISExportItem holds the picked plots, statistics, keywords and
 * information rows, and it is checked against the current worklist entry in the AnalysisModel. The
 * Synchronize methods drop picks whose sheet node, data set or keyword no longer exists and
 * refresh the values and descriptions of the rest. Export builds a connection of the configured
 * type, queues every pick, starts sending and blocks in a modal waiting dialog. The result or
 * link-status callback then stops the connection, closes that dialog and reports the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using SELRODEX.LISLib;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Model.Utility;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.LIS
{
    /// <summary>
    /// Implements INotifyPropertyChanged so the window can bind to it, but only UseFCSSampleID
    /// raises a change notification; the other properties change silently.
    /// </summary>
    public class LISExportSelectPresenter : INotifyPropertyChanged
    {
        /// <summary>
        /// Owner of the waiting dialog and of every message box shown from here.
        /// </summary>
        private Window _View = null;

        /// <summary>
        /// Live connection; it is non-null only from CreateLIS until ReleaseLIS, so each Export
        /// that finds it null builds a fresh one with the current settings.
        /// </summary>
        private LISInterface _LIS = null;
        private WaitingWindowForAsyncExcecution _WaitingDialog = null;

        private AnalysisModel _Model = null;
        private LISExportItem _ExportItem = null;

        /// <summary>
        /// Shared settings object; CreateLIS reads its LIS type, network, serial and timeout values
        /// each time a connection is built, and LoadConfiguration refreshes it.
        /// </summary>
        private LISConfigData _Config = LISConfigData.GetInstance();

        private string _SampleID = string.Empty;

        public LISExportSelectPresenter(Window view,AnalysisModel model,LISExportItem exportitem)
        {
            _View = view;
            _Model = model;
            _ExportItem = exportitem;
        }

        #region Properties

        public LISExportItem ExportItem
        {
            get
            {
                return _ExportItem;
            }
            set
            {
                _ExportItem = value;
            }
        }

        /// <summary>
        /// Forwards to the export item, so the value passed into the message parameters in
        /// SetLISParameter is whatever LoadSampleID or the binding last stored there.
        /// </summary>
        public string SampleID
        {
            get
            {
                return _ExportItem.SampleID;
            }
            set
            {
                _ExportItem.SampleID = value;
            }
        }

        /// <summary>
        /// Shown as the test ID but stored as the export item's UniversalID, which SetLISParameter
        /// copies into the message.
        /// </summary>
        public string TestID
        {
            get
            {
                return _ExportItem.UniversalID;
            }
            set
            {
                _ExportItem.UniversalID = value;
            }
        }

        public bool UseFCSSampleID
        {
            get
            {
                return _ExportItem.UseFCSSampleID;
            }
            set
            {
                _ExportItem.UseFCSSampleID = value;
                OnChanged("UseFCSSampleID");
            }
        }

        /// <summary>
        /// Builds a new collection on every read, with keywords first and statistics after them;
        /// plots and information rows are left out, and changes to the returned collection do not
        /// reach the export item.
        /// </summary>
        public ObservableCollection<LISNodeItem> ExportValueItem
        {
            get
            {
                ObservableCollection<LISNodeItem> valueitems = new ObservableCollection<LISNodeItem>();
                foreach (LISNodeItem item in _ExportItem.ExportKeyWords)
                {
                    valueitems.Add(item);
                }
                foreach (LISNodeItem item in _ExportItem.ExportStatistics)
                {
                    valueitems.Add(item);
                }
                return valueitems;
            }
        }
        #endregion

        /// <summary>
        /// Returns true only when the current entry and all of its children have no data set
        /// columns. For example, an entry with 0 columns and one child with 3 columns gives false.
        /// The entry is used without a null check.
        /// </summary>
        public bool IsEmptyEntry(AnalysisModel model)
        {
            WorklistEntry entry = LISUtilities.GetCurrentWorklistEntry(model);


            if (entry.DataSet.Columns.Count > 0)
            {
                return false;
            }

            foreach (WorklistEntry child in entry.Children)
            {
                if (child.DataSet.Columns.Count > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// When UseFCSSampleID is off, the stored sample ID is returned unchanged. When it is on,
        /// the ID is read from the keyword named by the protocol's cytometer information, in the
        /// protocol's first data set, and written back into the export item.
        /// </summary>
        public string LoadSampleID()
        {
            if (_ExportItem.UseFCSSampleID)
            {
                WorklistEntry entry = LISUtilities.GetCurrentWorklistEntry(_Model);

                // A missing entry, protocol or data set reference falls back to the ID already
                // stored.
                if (entry == null)
                {
                    return _ExportItem.SampleID;
                }

                if (entry.Protocol == null)
                {
                    return _ExportItem.SampleID;
                }

                // The cytometer information is loaded on demand; if it is still null afterwards,
                // an empty string is returned and the stored ID is left as it was.
                if (entry.Protocol.CytInfoInstance == null)
                {
                    entry.Protocol.LoadCytInfo(false);
                }

                CytInformation Info = entry.Protocol.CytInfoInstance;

                if(Info==null)
                {
                    return string.Empty;
                }

                LISKeyWordService keyService = new LISKeyWordService();

                DataSetRef dataSetRef = entry.Protocol.DataSetRefs.FirstOrDefault();

                if (dataSetRef == null)
                {
                    return _ExportItem.SampleID;
                }

                int dataSetIndex = dataSetRef.Index;

                bool valueexisted = true;

                // The out flag is not checked, so whatever GetKeywordValue returns replaces the
                // stored ID, even when the keyword was not found.
                _ExportItem.SampleID=keyService.GetKeywordValue(entry, dataSetIndex,Info.SampleID, out valueexisted);
            }

            return _ExportItem.SampleID;
        }

        /// <summary>
        /// Looks the ID up only among keywords and statistics, through ExportValueItem. The item's
        /// LISItemType then chooses the delete method; an unknown ID, or a type that no case
        /// handles, gives false.
        /// </summary>
        public bool DeleteValueItem(int ID)
        {
            LISNodeItem valueItem = ExportValueItem.FirstOrDefault(item => item.ID == ID);

            if (valueItem == null)
            {
                return false;
            }

            bool isDeleted = false;

            switch (valueItem.LISItemType)
            {
                case ItemType.KeyWord:
                    isDeleted = _ExportItem.DeleteKeyWord(ID);
                    break;
                case ItemType.Statistics:
                    isDeleted = _ExportItem.DeleteStatistics(ID);
                    break;
                case ItemType.Information:
                    isDeleted = _ExportItem.DeleteInformationItem(ID);
                    break;
            }

            return isDeleted;
        }

        public void LoadConfiguration()
        {
            _Config.LoadConfigData();
        }

        /// <summary>
        /// Does nothing without an export item. Connections are reused, so a connection left from
        /// an earlier export that is still open is used as it is.
        /// </summary>
        public void Export()
        {
            if (_ExportItem == null)
            {
                return;
            }

            if (_LIS == null)
            {
                CreateLIS();
            }

            // When nothing at all was queued, the unused connection is stopped and the user is
            // told there is nothing to export.
            bool exportflag = AddItemToLISQueue();

            if (exportflag)
            {
                // Sending starts before the modal dialog opens. ShowDialog blocks this call until
                // a callback closes the dialog through CloseWaitingDialog.
                _LIS.Export();
                ShowWaitingDialog();
            }
            else
            {
                ReleaseLIS();
                ThemedMessageBox.Show(_View, false, Resources.LIS_Hint_Message_Title, Resources.LIS_HINTMESSAGE_NOTHINGTOEXPORT, "", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Looks the node up in the first selected worklist entry rather than through
        /// GetCurrentWorklistEntry, and returns null when no such node exists. The selected index
        /// is read but not used.
        /// </summary>
        public byte[] ConverPlotSheetItemToImageBytes(int nodeId)
        {
            IEnumerable<WorklistEntry> entries = _Model.Worklist.SelectedEntries;
            int entryindex = _Model.Worklist.SelectedEntryIndex;

            WorklistEntry currententry = entries.FirstOrDefault();
            SheetItemNode node = currententry.Protocol.Sheets.FindNode(nodeId);

            if (node == null)
            {
                return null;
            }

            byte[] bytearray = LISImageUtilities.GenerateImageBytes(node);

            return bytearray;
        }

        /// <summary>
        /// A new dialog is created on each call and kept in _WaitingDialog so that the callbacks
        /// can close it.
        /// </summary>
        private void ShowWaitingDialog()
        {
            _WaitingDialog = new WaitingWindowForAsyncExcecution();
            _WaitingDialog.Owner = _View;
            _WaitingDialog.SetOperationDescription(Resources.LIS_WaitMessage);
            _WaitingDialog.ShowDialog();
        }

        /// <summary>
        /// Any exception from Close is swallowed. The field is cleared only after a successful
        /// Close, so a second call does nothing.
        /// </summary>
        private void CloseWaitingDialog()
        {
            try
            {
                if (_WaitingDialog != null)
                {
                    _WaitingDialog.Close();
                    _WaitingDialog = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Message parameters are filled first, then the configured type picks the builder. A type
        /// not listed here leaves _LIS unset.
        /// </summary>
        private void CreateLIS()
        {
            LISMessageParameter param = new LISMessageParameter();

            SetLISParameter(ref param);

            switch (_Config.LisType)
            {
                case LISTYPE.HL7:
                    {
                        CreateHL7(param);
                    }
                    break;
                case LISTYPE.ASTM_TCP:
                    {
                        CreateASTMTCPIP(param);
                    }
                    break;
                case LISTYPE.ASTM_SERIALPORT:
                    {
                        CreateASTMSerialPort(param);
                    }
                    break;
            }
        }

        /// <summary>
        /// All four queues are filled before their results are combined, so a short-circuit cannot
        /// skip any of them. The result is true if at least one of them queued something.
        /// </summary>
        private bool AddItemToLISQueue()
        {
            bool plotflag = EnqueuePlotImage();
            bool statisticsflag = EnqueueStatistics();
            bool keywordsflag = EnqueueKeyWords();
            bool informationflag = EnqueueInformations();

            return (plotflag || statisticsflag || keywordsflag || informationflag);
        }

        /// <summary>
        /// Turns each picked plot into image bytes from its sheet node in the current entry and
        /// queues it under the format tag "jpg". Returns false when there is no export item, no
        /// current entry or no plot.
        /// </summary>
        private bool EnqueuePlotImage()
        {
            if (_ExportItem == null)
            {
                return false;
            }

            WorklistEntry currententry = LISUtilities.GetCurrentWorklistEntry(_Model);

            if (currententry == null)
            {
                return false;
            }


            if (_ExportItem.ExportPlots.Count < 1)
            {
                return false;
            }

            for (int i = 0; i < _ExportItem.ExportPlots.Count; i++)
            {
                LISNodeItem nodeitem = _ExportItem.ExportPlots[i];
                int sheetnodeid = nodeitem.LISSheetItemNodeID;
                SheetItemNode node = currententry.Protocol.Sheets.FindNode(sheetnodeid);

                byte[] bytearray = LISImageUtilities.GenerateImageBytes(node);

                _LIS.Enqueue(bytearray, "jpg", nodeitem.Channel, nodeitem.Description);
            }

            return true;
        }

        /// <summary>
        /// Queues each statistic as a number. Its text value is the string written by
        /// SynchronizeLISExportStatistics.
        /// </summary>
        private bool EnqueueStatistics()
        {
            if (_ExportItem == null)
            {
                return false;
            }

            if (_ExportItem.ExportStatistics.Count < 1)
            {
                return false;
            }

            for (int i = 0; i < _ExportItem.ExportStatistics.Count; i++)
            {
                LISNodeItem nodeitem = _ExportItem.ExportStatistics[i];

                double valueason = double.NaN;

                if (nodeitem.Value.Equals(Resources.StatisticsValueNA))
                {
                    valueason = double.NaN;
                }
                else
                {
                    valueason = Convert.ToDouble(nodeitem.Value);
                }

                _LIS.Enqueue(valueason, nodeitem.Channel, "", nodeitem.Description);
            }

            return true;
        }

        /// <summary>
        /// Keyword values are queued as the text they hold, with their channel and description.
        /// </summary>
        private bool EnqueueKeyWords()
        {
            if (_ExportItem == null)
            {
                return false;
            }

            if (_ExportItem.ExportKeyWords.Count < 1)
            {
                return false;
            }

            for (int i = 0; i < _ExportItem.ExportKeyWords.Count; i++)
            {
                LISNodeItem nodeitem = _ExportItem.ExportKeyWords[i];

                _LIS.Enqueue(nodeitem.Value, nodeitem.Channel, nodeitem.Description);
            }

            return true;
        }

        /// <summary>
        /// Information rows are queued as text, in the same way as keywords.
        /// </summary>
        private bool EnqueueInformations()
        {
            if (_ExportItem == null)
            {
                return false;
            }

            if (_ExportItem.ExportInformations.Count < 1)
            {
                return false;
            }

            for (int i = 0; i < _ExportItem.ExportInformations.Count; i++)
            {
                LISNodeItem nodeitem = _ExportItem.ExportInformations[i];

                _LIS.Enqueue(nodeitem.Value, nodeitem.Channel, nodeitem.Description);
            }

            return true;
        }

        /// <summary>
        /// HL7 and ASTM over TCP are built with the same network address, port and command timeout,
        /// and differ only in Type.
        /// </summary>
        private void CreateHL7(LISMessageParameter msgParam)
        {
            Configuration configuration = new Configuration();

            configuration.Type = LISTYPE.HL7;
            configuration.LISAddress = _Config.NetWork.LISAddress;
            configuration.LISPort = _Config.NetWork.LISPort;
            configuration.CommandTimeoutSeconds = _Config.CommandTimeoutSeconds;

            _LIS = LISFactory.CreateLIS(configuration, msgParam, OnLISResultHandler, OnConnectHandler);
        }

        private void CreateASTMTCPIP(LISMessageParameter msgParam)
        {
            Configuration configuration = new Configuration();

            configuration.Type = LISTYPE.ASTM_TCP;
            configuration.LISAddress = _Config.NetWork.LISAddress;
            configuration.LISPort = _Config.NetWork.LISPort;
            configuration.CommandTimeoutSeconds = _Config.CommandTimeoutSeconds;

            _LIS = LISFactory.CreateLIS(configuration, msgParam, OnLISResultHandler, OnConnectHandler);
        }

        /// <summary>
        /// A serial-port connection takes the port, data bits, baud rate, stop bits and parity, and
        /// no command timeout is set here.
        /// </summary>
        private void CreateASTMSerialPort(LISMessageParameter msgParam)
        {
            Configuration configuration = new Configuration();

            configuration.Type = LISTYPE.ASTM_SERIALPORT;
            configuration.ComPort = _Config.SerialPort.ComPort;
            configuration.DataBits = _Config.SerialPort.DataBits;
            configuration.BaudRate = _Config.SerialPort.BaudRate;
            configuration.StopBits = _Config.SerialPort.StopBits;
            configuration.Parity = _Config.SerialPort.Parity;

            // Both callbacks are handed to the factory, and either one ends the export.
            _LIS = LISFactory.CreateLIS(configuration, msgParam, OnLISResultHandler, OnConnectHandler);
        }

        /// <summary>
        /// Fixed sender names and processing ID, with the test ID, time range and sample ID taken
        /// from the export item. The sample ID is read through the SampleID property, so
        /// LoadSampleID must run first for an ID taken from the data file to be sent.
        /// </summary>
        private void SetLISParameter(ref LISMessageParameter msgParam)
        {
            msgParam.ProcessingID = "P";
            msgParam.SendApplication = "Kaluza";
            msgParam.SendFacility = "Kaluza";
            msgParam.UniversalID = _ExportItem.UniversalID;
            msgParam.StartTime = _ExportItem.BeginTime;
            msgParam.EndTime = _ExportItem.EndTime;
            msgParam.SampleID = SampleID;
        }

        /// <summary>
        /// The connection is stopped and the waiting dialog closed before the message box opens, so
        /// the box does not sit behind the modal dialog. The hint message is shown with an
        /// information icon when ErrorCode is 2 and with a warning icon for any other code.
        /// </summary>
        private void OnLISResultHandler(ResultEventArgs e)
        {
            ReleaseLIS();

            CloseWaitingDialog();

            string message = e.HintMessage;
            MessageBoxImage image = MessageBoxImage.Asterisk;

            if (e.ErrorCode != 2)
            {
                image = MessageBoxImage.Warning;
            }

            ThemedMessageBox.Show(_View, false, Resources.LIS_Hint_Message_Title, message, "", MessageBoxButton.OK, image, MessageBoxResult.OK);
        }

        /// <summary>
        /// Every link-status report stops the connection and closes the waiting dialog; only an
        /// Inactive status also shows the connection-failed warning.
        /// </summary>
        private void OnConnectHandler(object sender, LISLinkStatusArgs e)
        {
            ReleaseLIS();

            CloseWaitingDialog();

            if (e.LinkStatus == LISLinkStatus.Inactive)
            {
                ThemedMessageBox.Show(_View, false, Resources.LIS_Connetion_Title, Resources.LIS_Connectiong_Failed, "", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Stops the connection and forgets it, so the next Export builds a new one. It is public
        /// so that the window can release the connection too.
        /// </summary>
        public void ReleaseLIS()
        {
            if (_LIS != null)
            {
                _LIS.Stop();
                _LIS = null;
            }
        }

        /// <summary>
        /// True only when there is a current entry and its sheets contain the node ID.
        /// </summary>
        public bool IsValidPlotSheetItem(int nodeid)
        {
            WorklistEntry currententry = LISUtilities.GetCurrentWorklistEntry(_Model);

            if (currententry == null)
            {
                return false;
            }

            SheetItemNode sheetnode = currententry.Protocol.Sheets.FindNode(nodeid);

            if (sheetnode == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets the description of the first picked plot that points at this sheet node to the
        /// plot's current name. Returns false when the node or the plot pick is missing.
        /// </summary>
        public bool ChangePlotName(int nodeid)
        {
            if (!IsValidPlotSheetItem(nodeid))
            {
                return false;
            }

            WorklistEntry currententry = LISUtilities.GetCurrentWorklistEntry(_Model);

            if (currententry == null)
            {
                return false;
            }

            SheetItemNode sheetnode = currententry.Protocol.Sheets.FindNode(nodeid);

            if (sheetnode == null)
            {
                return false;
            }

            ObservableCollection<LISNodeItem> nodeitems = _ExportItem.ExportPlots;
            LISNodeItem plotItem = nodeitems.FirstOrDefault(item => item.LISSheetItemNodeID == nodeid);

            if (plotItem == null)
            {
                return false;
            }

            string newname = LISImageUtilities.GetPlotName(sheetnode.Item);

            plotItem.Description = newname;

            return true;
        }

        /// <summary>
        /// The selected plot node is reset to -1 whether or not the delete succeeded.
        /// </summary>
        public bool DeletePlotItem(int ID)
        {
            bool isDeleted = _ExportItem.DeletePlot(ID);

            _ExportItem.SelectPlotNodeId = -1;

            return isDeleted;
        }

        /// <summary>
        /// Scans from the end and removes only the last plot pick that points at the node, then
        /// returns. For example, with picks for node 7 at positions 0 and 2, only position 2 is
        /// removed.
        /// </summary>
        public bool DeleteExportPlotBySheetItemNodeId(int nodeid)
        {
            if (_ExportItem == null)
            {
                return false;
            }

            ObservableCollection<LISNodeItem> nodeitems = _ExportItem.ExportPlots;

            if (nodeitems.Count == 0)
            {
                return false;
            }

            for (int i = nodeitems.Count; i > 0; i--)
            {
                LISNodeItem nodeitem = nodeitems[i - 1];
                if (nodeid == nodeitem.LISSheetItemNodeID)
                {
                    _ExportItem.DeletePlot(nodeitem.ID);
                    _ExportItem.SelectPlotNodeId = -1;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs plots, then statistics, then keywords. Information rows are synchronized on their
        /// own by SynchronizeLISExportInformationSheetItem.
        /// </summary>
        public void SynchronizeLISExportItemWithWorkSheet()
        {
            SynchronizeLISExportSheetItem();
            SynchronizeLISExportStatistics();
            SynchronizeLISExportKeyWords();
        }


        /// <summary>
        /// Drops plot picks whose sheet node is gone and renames the others after their plot. The
        /// scan runs backwards so that a removal cannot shift entries that have not been visited
        /// yet.
        /// </summary>
        private void SynchronizeLISExportSheetItem()
        {
            if (_ExportItem == null)
            {
                return;
            }

            ObservableCollection<LISNodeItem> nodeitems = _ExportItem.ExportPlots;

            if (nodeitems.Count == 0)
            {
                return;
            }

            WorklistEntry currententry = LISUtilities.GetCurrentWorklistEntry(_Model);

            if (currententry == null)
            {
                return;
            }

            for (int i = nodeitems.Count; i > 0; i--)
            {
                LISNodeItem nodeitem = nodeitems[i - 1];
                int sheetnodeid = nodeitem.LISSheetItemNodeID;
                SheetItemNode sheetnode = currententry.Protocol.Sheets.FindNode(sheetnodeid);

                if (sheetnode == null)
                {
                    _ExportItem.DeletePlot(nodeitem.ID);
                }
                else
                {
                    nodeitem.Description = LISImageUtilities.GetPlotName(sheetnode.Item);
                }
            }

            // When no plot is left, the selected plot node is reset to -1.
            if (_ExportItem.ExportPlots.Count == 0)
            {
                _ExportItem.SelectPlotNodeId = -1;
            }
        }

        public void ClearInformation()
        {
            _ExportItem.ClearInformation();
        }

        /// <summary>
        /// When the current entry has no data set columns, every information pick is dropped.
        /// </summary>
        public void SynchronizeLISExportInformationSheetItem()
        {
            if (_ExportItem == null)
            {
                return;
            }

            if (IsEmptyEntry(_Model))
            {
                _ExportItem.ClearInformation();
                return;
            }

            ObservableCollection<LISNodeItem> nodeitems = _ExportItem.ExportInformations;

            if (nodeitems.Count == 0)
            {
                return;
            }

            WorklistEntry currententry = LISUtilities.GetCurrentWorklistEntry(_Model);

            if (currententry == null)
            {
                return;
            }

            List<LISNodeItem> tobeuseInformationItemList = new List<LISNodeItem>();

            // Every pick is deleted first. Those whose sheet node still exists are kept aside,
            // skipping any ID already kept, and only they are added back in the next loop.
            for (int i = nodeitems.Count; i > 0; i--)
            {
                LISNodeItem item = nodeitems[i - 1];

                _ExportItem.DeleteInformationItem(item.ID);

                int sheetnodeid = item.LISSheetItemNodeID;

                SheetItemNode sheetnode = currententry.Protocol.Sheets.FindNode(sheetnodeid);

                if (sheetnode!=null&&tobeuseInformationItemList.Exists(el => el.ID == item.ID) == false)
                {
                    tobeuseInformationItemList.Add(item);
                }
            }

            for (int k = 0; k < tobeuseInformationItemList.Count; k++)
            {
                LISNodeItem nodeitem = tobeuseInformationItemList[k];

                SheetItemNode sheetnode = currententry.Protocol.Sheets.FindNode(nodeitem.LISSheetItemNodeID);

                // Only picks whose node is still an information sheet item are added back; picks
                // pointing at any other kind of node are dropped.
                InformationSheetItem informationitem = sheetnode.Item as InformationSheetItem;

                if (informationitem != null)
                {
                    List<InformationSheetItemRowResult> list = informationitem.ResultList;

                    InformationSheetItemRowResult result = list.FirstOrDefault(el => el.Key == nodeitem.Description);

                    _ExportItem.AddInformation(nodeitem);
                }
            }
        }

        /// <summary>
        /// Recomputes the values of the picked statistics. Picks are split into parameter
        /// statistics, where ParameterIndex is not -1, and population statistics, where
        /// PopulationStatisticIndex is not -1; a pick with both at -1 goes to neither list.
        /// </summary>
        private void SynchronizeLISExportStatistics()
        {
            if (_ExportItem == null)
            {
                return;
            }

            ObservableCollection<LISNodeItem> nodeitems = _ExportItem.ExportStatistics;

            if (nodeitems.Count == 0)
            {
                return;
            }

            List<SelectStatisticItem> parameters = new List<SelectStatisticItem>();
            List<SelectStatisticItem> popstatistics = new List<SelectStatisticItem>();

            for (int i = nodeitems.Count; i > 0; i--)
            {
                LISNodeItem item = nodeitems[i - 1];
               

                SelectStatisticItem statisticitem = item.LISStatisticItemSource;

                if (statisticitem.ParameterIndex != -1)
                {
                    parameters.Add(statisticitem);
                }
                else if (statisticitem.PopulationStatisticIndex != -1)
                {
                    popstatistics.Add(statisticitem);
                }
            }


            // Both lists are passed by ref to compute their values in the model. The next loop
            // reads the results back through each pick's LISStatisticItemSource.
            LISUtilities.ComputeStatistics(ref parameters, ref popstatistics, _Model);

            // The scan runs backwards because invalid picks are removed from the collection during
            // it.
            for (int i = nodeitems.Count; i > 0; i--)
            {
                LISNodeItem nodeitem = nodeitems[i - 1];


                // Invalid statistics are removed only when the entry has data; for an empty entry
                // they are kept and shown as not available.
                if ((!IsEmptyEntry(_Model))&&nodeitem.LISStatisticItemSource.IsValid == false)
                {
                    
                    nodeitems.Remove(nodeitem);
                }

                string valuestr = nodeitem.LISStatisticItemSource.Value.ToString();

                // NaN is stored as the "not available" resource text, which EnqueueStatistics
                // turns back into NaN; any other value is stored through ToString, for example
                // "12.5".
                if (double.IsNaN(nodeitem.LISStatisticItemSource.Value))
                {
                    valuestr = Resources.StatisticsValueNA;
                }


                nodeitem.Value = valuestr;
            }
        }

        /// <summary>
        /// Removes keyword picks whose data set index is not among the protocol's data set
        /// references, or whose key is not found in that data set, and refreshes the value of each
        /// remaining pick. For example, with references 0 and 1, a pick on data set 2 is removed.
        /// </summary>
        private void SynchronizeLISExportKeyWords()
        {
            if (_ExportItem == null)
            {
                return;
            }

            ObservableCollection<LISNodeItem> nodeitems = _ExportItem.ExportKeyWords;

            WorklistEntry currententry = LISUtilities.GetCurrentWorklistEntry(_Model);

            if (currententry == null)
            {
                return;
            }

            List<DataSetRef> dataSetRefs = currententry.Protocol.DataSetRefs.ToList();

            // The scan runs backwards so that removals keep the unvisited indices valid.
            for (int i = nodeitems.Count; i > 0; i--)
            {
                LISNodeItem item = nodeitems[i - 1];

                int dataSetIndex = item.LISKeyWordItemSource.DataSetIndex;

                bool existed = false;

                for (int k = 0; k < dataSetRefs.Count; k++)
                {
                    DataSetRef dataSetRef = dataSetRefs[k];

                    int index = dataSetRef.Index;

                    if (dataSetIndex == index)
                    {
                        existed = true;
                        break;
                    }
                }

                if (existed == false)
                {
                    nodeitems.Remove(item);
                }
                else
                {
                    bool internalexisted = true;

                    string value = LISUtilities.GetKeyWordValue(currententry, item.LISKeyWordItemSource.DataSetIndex, item.LISKeyWordItemSource.Key, out internalexisted);

                    if (internalexisted)
                    {
                        item.Value = value;
                    }
                    else
                    {
                        nodeitems.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the descriptions of statistic and keyword picks from the current display names
        /// of their data sets, so that a renamed data set shows up in the list. The current entry
        /// is used without a null check.
        /// </summary>
        public void SychDescriptionForDataSetNameWithWorklist()
        {
            WorklistEntry currententry = LISUtilities.GetCurrentWorklistEntry(_Model);
            
            if(_ExportItem==null)
            {
                return;
            }

            foreach (LISNodeItem item in _ExportItem.ExportStatistics)
            {
                DataSetRef dataSetRef = currententry.Protocol.DataSetRefs.Find(item.LISStatisticItemSource.DataSetIndex);

                string datasetname = dataSetRef.DataSet.DisplayName;
                string paramname = item.LISStatisticItemSource.ParameterName;
                string scalename = item.LISStatisticItemSource.ScaleName;
                string gatename = item.LISStatisticItemSource.GateName;
                string statisticsname = item.LISStatisticItemSource.StatisticName;

                item.Description = LISUtilities.BuildStatisticsDescription(datasetname, paramname, scalename, gatename, statisticsname);
            }

            foreach (LISNodeItem item in _ExportItem.ExportKeyWords)
            {
                DataSetRef dataSetRef = currententry.Protocol.DataSetRefs.Find(item.LISKeyWordItemSource.DataSetIndex);
                string datasetname = dataSetRef.DataSet.DisplayName;

                string keyname = item.LISKeyWordItemSource.Key;

                item.Description = LISUtilities.BuildKeyWordDescription(datasetname, keyname);
            }

        }

        /// <summary>
        /// Both log calls are passed straight to LISFactory.
        /// </summary>
        public void OpenLog()
        {
            LISFactory.OpenLog();
        }

        public void TerminateLog()
        {
            LISFactory.TerminateLog();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name when at least one handler is
        /// attached.
        /// </summary>
        public void OnChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
