/*
 * Manages the sheet area for the worklist selection. When exactly one entry is selected it shows a
 * single-selection view and sets that view's ribbon tabs, tool groups, margin boxes and sheet tabs
 * from the current sheet; with any other selection count it clears the content. Model.Changed
 * drives Update, which picks the entry, refreshes the view state, rebinds the sheet tabs to the
 * entry's protocol sheets and then shows the selected sheet. Model.AfterChanged drives QC upkeep:
 * it drops stored QC values that no QC sheet item still uses, asks the compute engine which data
 * sets have changed QC data, recomputes the selected one's statistics into its QC result and then
 * clears the engine flag. Reentrancy flags stop view callbacks from writing back into the model
 * while the presenter is filling the view.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using SELRODEX.Kaluza.UI.Common;
using DevComponents.WpfRibbon;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.Compute;
using System.Linq.Expressions;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Plugin.Management;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <summary>
    /// Adds three things to the base sheet manager: the single-selection view, upkeep of QC
    /// statistics, and routing of ribbon tab hints. Most of its state lives in the view built in
    /// OnLinked.
    /// </summary>
    public class AnalysisSheetManagerPresenter : BaseSheetManagerPresenter
    {
        /// <summary>
        /// The cast throws if the linked view is of any other type.
        /// </summary>
        public new AnalysisSheetManagerView View { get { return (AnalysisSheetManagerView)base.View; } }

        /// <summary>
        /// This property and SingleSelectionView return the same instance. It is null before
        /// OnLinked and after OnUnlinked.
        /// </summary>
        public SingleSelectionView SingleViewInstance { get { return _SingleViewInstance; } }
        public SingleSelectionView SingleSelectionView { get { return _SingleViewInstance; } }
        /// <summary>
        /// Written only by SetInteractionMode and exposed read-only through the InteractionMode
        /// override.
        /// </summary>
        private InteractionMode _InteractionMode;
        private SingleSelectionView _SingleViewInstance;
        /// <summary>
        /// True while the sheet collection source is being swapped, so tab selection changes caused
        /// by the rebinding do not set CurrentSheetM.
        /// </summary>
        private bool _IgnoreSelectionChange = false;
        /// <summary>
        /// True while the margin boxes are being filled from the model. SetMarginsInModel then
        /// ignores the echo, so no SetPageMarginsAction is executed for values that came from the
        /// model itself.
        /// </summary>
        private bool _SettingMargins;
        /// <summary>
        /// Backing value for EditingMasterPage; only SetEditingMasterPage writes it.
        /// </summary>
        private bool _EditingMasterPage;
        /// <summary>
        /// A new manager is created on every OnLinked, whether or not plugins are loaded.
        /// </summary>
        public PluginManager PluginMgr { get; private set; }

        /// <summary>
        /// OnLinked reads this flag once, so it must be set before the presenter is linked.
        /// </summary>
        public bool IsPermitLoadPlugins { get; set; }
        /// <summary>
        /// Does nothing until the view is loaded. The sheet kind chooses the ribbon: a QC plot
        /// sheet selects tab 5, a QC template plot or report sheet selects tab 6, a report sheet
        /// shows the report tools, and any other sheet shows the common tools. Afterwards a
        /// collapsed selected tab falls back to tab 0, and the child views are refreshed.
        /// </summary>
        private void UpdateSingleSelectionViewState()
        {
            if (!_SingleViewInstance.IsLoaded) return;

            var reportSheet = CurrentSheetM as ReportSheet;
            var plotSheet = CurrentSheetM as PlotSheet;

            // The composite grouping buttons show only for compensation or composite entries, and
            // are hidden when no entry is current.
            if (CurrentEntry != null && (CurrentEntry.IsCompensation() || CurrentEntry.IsComposite()))
                _SingleViewInstance.CompositeGroupingButtons.Visibility = Visibility.Visible;
            else
                _SingleViewInstance.CompositeGroupingButtons.Visibility = Visibility.Collapsed;

            // The QC export bar exports a QC plot sheet, so it shows only while one is current.
            _SingleViewInstance.QCExportBar.Visibility = plotSheet != null && plotSheet.IsQCPlotSheet ? Visibility.Visible : Visibility.Collapsed;

            // Page margins and orientation apply only to report pages, so for any other sheet they
            // are zeroed and cleared.
            if (reportSheet == null)
            {
                _SingleViewInstance.ReportToolsGroup.TabsVisibility = Visibility.Collapsed;
                _SingleViewInstance.MasterPageNotification.Visibility = Visibility.Collapsed;

                // No guard flag is set here. If the boxes echo these zeros back, SetMarginsInModel
                // returns anyway because the current sheet is not a report sheet.
                _SingleViewInstance.SetMarginBoxValues(0, 0, 0, 0);
                _SingleViewInstance.SetPageOrientationState(null);

                if (plotSheet != null && plotSheet.IsQCPlotSheet)
                {
                    _SingleViewInstance.QCReportToolsGroup.TabsVisibility = Visibility.Collapsed;
                    _SingleViewInstance.CommonToolsGroup.TabsVisibility = Visibility.Collapsed;
                    _SingleViewInstance.PluginRibbonTab.Visibility = Visibility.Collapsed;

                    // The numbers are positions in SheetRibbon.Items, and ModelChanged uses the
                    // same mapping (0, 1, 2, 4, 5, 6). Reordering the ribbon tabs means changing
                    // both places.
                    _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[5];
                    _SingleViewInstance.SetQCReportTabControl();
                }
                else if (plotSheet != null && plotSheet.IsQCTemplatePlotSheet)
                {
                    _SingleViewInstance.QCReportToolsGroup.TabsVisibility = Visibility.Collapsed;
                    _SingleViewInstance.CommonToolsGroup.TabsVisibility = Visibility.Collapsed;
                    _SingleViewInstance.PluginRibbonTab.Visibility = Visibility.Collapsed;

                    _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[6];
                    _SingleViewInstance.SetQCReportTabControl();
                }
                else
                {
                    _SingleViewInstance.QCReportToolsGroup.TabsVisibility = Visibility.Collapsed;
                    _SingleViewInstance.CommonToolsGroup.TabsVisibility = Visibility.Visible;
                }

                // The QC signature button is hidden in Analysis mode and shown in every other
                // mode.
                _SingleViewInstance.QcSignatureButton.Visibility = ApplicationMode.CurrentMode == SELRODEX.Kaluza.Core.KaluzaModes.Analysis ? Visibility.Collapsed : Visibility.Visible;
            }
            else
            {
                // A report sheet flagged as a QC template gets the same stripped ribbon as a QC
                // template plot sheet, with the report tools hidden as well.
                if (reportSheet.IsQCTemplatePlotSheet)
                {
                    _SingleViewInstance.QCReportToolsGroup.TabsVisibility = Visibility.Collapsed;
                    _SingleViewInstance.CommonToolsGroup.TabsVisibility = Visibility.Collapsed;
                    _SingleViewInstance.PluginRibbonTab.Visibility = Visibility.Collapsed;
                    _SingleViewInstance.ReportToolsGroup.TabsVisibility = Visibility.Collapsed;
                    _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[6];
                    _SingleViewInstance.SetQCReportTabControl();
                }
                else
                {
                    _SingleViewInstance.CommonToolsGroup.TabsVisibility = Visibility.Visible;
                    _SingleViewInstance.SetEditMasterPageButtonState(EditingMasterPage);
                    _SingleViewInstance.ReportToolsGroup.TabsVisibility = Visibility.Visible;
                    _SingleViewInstance.SetShowGridButtonState(reportSheet.ShowGrid);
                    _SingleViewInstance.SetPageOrientationState(reportSheet.PageOrientation);
                    _SingleViewInstance.SetPageSizeState(reportSheet.PageSize, reportSheet.PageOrientation);
                    _SingleViewInstance.QCReportToolsGroup.TabsVisibility = Visibility.Collapsed;
                }
                _SingleViewInstance.SignatureButton.Visibility = ApplicationMode.CurrentMode == SELRODEX.Kaluza.Core.KaluzaModes.Analysis ? Visibility.Collapsed : Visibility.Visible;

                // The finally clause clears the flag even if filling the boxes throws; otherwise
                // every later margin edit by the user would be ignored.
                try
                {
                    _SettingMargins = true;
                    _SingleViewInstance.SetMarginBoxValues(
                    reportSheet.LeftMargin,
                    reportSheet.TopMargin,
                    reportSheet.RightMargin,
                    reportSheet.BottomMargin);
                }
                finally
                {
                    _SettingMargins = false;
                }
            }

            // Non-plot sheets pass null, which leaves no grouping mode selected.
            _SingleViewInstance.SetGroupingModeState(plotSheet == null ? (GroupingMode?)null : plotSheet.GroupingMode);
            _SingleViewInstance.IsCompensationSlidersButtonChecked = Model.Analysis.CompensationMode == CompensationMode.Slider;

            // Aligning needs at least two selected items. With one item the Align buttons are
            // disabled, and for non-report sheets they are always disabled.
            var sheetHasSelection = reportSheet != null && reportSheet.GetSelectedItemsCount() > 1;
            _SingleViewInstance.UpdateAlignButtonStatus(sheetHasSelection);

            // True for QC plot sheets, QC template plot sheets and QC template report sheets.
            // These have already chosen tab 5 or 6 and must not be reset to tab 0 below.
            var isQcTemplateConfigSheet = false;
            if (plotSheet != null)
                isQcTemplateConfigSheet = plotSheet.IsQCPlotSheet || plotSheet.IsQCTemplatePlotSheet;
            else if (reportSheet != null)
                isQcTemplateConfigSheet = reportSheet.IsQCTemplatePlotSheet;

            // If the steps above collapsed the selected tab, selection moves to tab 0. This is
            // skipped while the ribbon is minimized.
            if ((_SingleViewInstance.SheetRibbon.SelectedValue as RibbonTab).Visibility == Visibility.Collapsed && 
                 !_SingleViewInstance.SheetRibbon.IsMinimized && !isQcTemplateConfigSheet)
            {
                _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[0];
            }

            // These run last so that the child presenters see the CurrentEntry that Update has
            // already set.
            UpdateBooleanGates();
            UpdateAssignmentView();
            UpdateAddAllPlotsView();
        }

        /// <summary>
        /// The Boolean gate view is linked to its presenter on first use only; after that, each
        /// call just passes on the current entry.
        /// </summary>
        private void UpdateBooleanGates()
        {
            if (!_SingleViewInstance.BooleanGateView.IsMVPLinked)
            {
                Factory.Link(Model, _SingleViewInstance.BooleanGateView, new BooleanGatePresenter());
            }
            _SingleViewInstance.BooleanGateView.Presenter.CurrentEntry = this.CurrentEntry;
        }

        private void UpdateAddAllPlotsView()
        {
            // Linked lazily in the same way as the Boolean gate view.
            if (!_SingleViewInstance.AddAllPlotsView.IsMVPLinked)
            {
                Factory.Link(Model, _SingleViewInstance.AddAllPlotsView, new AddAllPlotsPresenter());
            }
            _SingleViewInstance.AddAllPlotsView.Presenter.CurrentEntry = this.CurrentEntry; 
        }

        private void UpdateAssignmentView()
        {
            if (!_SingleViewInstance.AssignmentView.IsMVPLinked)
            {
                Factory.Link(Model, _SingleViewInstance.AssignmentView, new AssignmentPresenter());
            }
            // Entries that should not show assignments get null, which clears the assignment view
            // instead of leaving the previous entry's data.
            if (AssignmentPresenter.ShouldDisplayAssignmentView(this.CurrentEntry))
                _SingleViewInstance.AssignmentView.Presenter.Update(this.CurrentEntry);
            else
                _SingleViewInstance.AssignmentView.Presenter.Update(null);
        }
         
        /// <summary>
        /// The view is created before the plugins load, because plugin loading gets this presenter
        /// and UpdatePluginPanelVisibility reads its result afterwards. Update and the model
        /// subscriptions come after base.OnLinked.
        /// </summary>
        protected override void OnLinked(EventArgs e)
        {
            _SingleViewInstance = new SingleSelectionView(this);
            PluginMgr = new Plugin.Management.PluginManager();
            if (this.IsPermitLoadPlugins)
            {
                string path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                // The path is cut at its last backslash, so plugins are looked for in a Plugins
                // folder beside the executing assembly.
                path = path.Substring(0, path.LastIndexOf('\\')) + "\\Plugins";
                PluginMgr.LoadPlugins(path, this);
            }
            _SingleViewInstance.UpdatePluginPanelVisibility();
            // CurrentSheetTool is a dependency property with no change event, so a value-changed
            // handler is attached through its descriptor. OnUnlinked removes it again.
            DependencyPropertyDescriptor.FromProperty(SingleSelectionView.CurrentSheetToolProperty, typeof(SingleSelectionView)).AddValueChanged(
                _SingleViewInstance, CurrentSheetToolChanged);
            _SingleViewInstance.SetEditMasterPageButtonState(_EditingMasterPage);

            _SingleViewInstance.SheetTabControl.ItemsSource = SheetCollection;
            // Tab clicks reach the model only through this handler, which sets CurrentSheetM.
            _SingleViewInstance.SheetTabControl.SelectionChanged += SheetTabControlSelectionChanged;
            base.OnLinked(e);

            Update();
            Model.Changed += ModelChanged;
            Model.AfterChanged += Model_AfterChanged;
        }
        /// <summary>
        /// Set while Model_AfterChanged runs, so an AfterChanged raised by the QC writes below
        /// returns at once instead of recursing.
        /// </summary>
        bool InAfterChanged = false;
        /// <summary>
        /// Only the first worklist entry's protocol is handled. Stale QC values are pruned first,
        /// then the selected data set is recomputed if the engine reports changed QC data, and the
        /// finally clause always clears the engine flag.
        /// </summary>
        void Model_AfterChanged(object sender, EventArgs e)
        {
            if (InAfterChanged) return;
            try
            {
                InAfterChanged = true;
                // On an empty worklist this returns early; the finally clause still runs, and
                // ResetComputeFlag also returns on an empty worklist.
                if (Model.Worklist.Count < 1) return;

                foreach (var refindex in this.Model.Worklist[0].Protocol.DataSetRefs)
                {
                    RemoveNotExistedQCValue(this.Model.Worklist[0].Protocol, refindex);
                }

                var CanComputeList = JudgeDataSourceChanged();
                if (CanComputeList.Count > 0)
                {
                    foreach (var datasetIndex in CanComputeList)
                    {
                        // Only the selected data set is recomputed. For example, if data sets 0
                        // and 2 report changes and child 2 is selected, only 2 is computed. Data
                        // set 0 keeps its engine flag, because ResetDataSourceChanged clears only
                        // the selected one, so it is picked up once it is selected.
                        int selecteddatasetIndex = 
                            this.Model.Worklist[0].Children.FirstIndex(c => c.IsSelected == true);
                        if (datasetIndex == selecteddatasetIndex)
                        {
                            // Every QC item on non-template sheets is recomputed, not only those
                            // flagged UpdateComputeIsRequired.
                            var changedPlotList = GetAllQCSheetItem();
                            if (changedPlotList.Count > 0)
                            {
                                CalculateQCStat(changedPlotList, datasetIndex);
                            }
                        }
                    }
                }
            }
            finally
            {
                InAfterChanged = false;
                // This runs after CalculateQCStat and also after an exception, so a failed
                // computation still clears the selected data set's engine flag.
                ResetComputeFlag();
            }
        }

        private void ResetComputeFlag()
        {
            ResetDataSourceChanged();
        }

        /// <summary>
        /// Sets UpdateComputeIsRequired to false on each item in the list.
        /// </summary>
        private void ResetSheetItemComputeFlag(List<QCSheetItem> changedPlotList)
        {
            foreach (var item in changedPlotList)
            {
                item.UpdateComputeIsRequired = false;
            }
        }

        /// <summary>
        /// Returns loop positions i in 0..Count-1 for which Find(i) gives an unlocked data set that
        /// has a live engine analysis reporting changed QC data. Each query blocks until the engine
        /// answers. Model_AfterChanged compares these positions with the selected child position.
        /// </summary>
        private List<int> JudgeDataSourceChanged()
        {
            var canComputeList = new List<int>();
            if (Model.Worklist.Count < 1) return canComputeList;

            bool qcDataChanged = false;
            for (int i = 0; i < this.Model.Worklist[0].Protocol.DataSetRefs.Count; i++)
            {
                var datasetRef = this.Model.Worklist[0].Protocol.DataSetRefs.Find(i);
                if (!datasetRef.DataSet.IsQCLocked)
                {
                    if (datasetRef.DataSet.EngineID.HasValue &&
                        KaluzaComputeEngine.Current.Analyses.Contains(datasetRef.DataSet.EngineID.Value))
                    {
                        var analysis = KaluzaComputeEngine.Current.Analyses[datasetRef.DataSet.EngineID.Value];

                        // A fresh proxy per data set subscribes to that analysis's protocol, asks
                        // for the flag and waits for the engine before returning.
                        QCDataChangedValuesProxy pro = new QCDataChangedValuesProxy(analysis.Protocol);
                        qcDataChanged = pro.QCDataComputeRequired;

                        if (qcDataChanged)
                        {
                            canComputeList.Add(i);
                        }
                    }
                }
            }
            return canComputeList;
        }

        /// <summary>
        /// Uses the same filter as JudgeDataSourceChanged, limited to the selected data set, and
        /// clears the flag only where it is set.
        /// This must run after CalculateQCStat, or the pending change would be lost before it is
        /// used.
        /// </summary>
        private void ResetDataSourceChanged()
        {
            if (Model.Worklist.Count < 1) return;

            bool dataChanged = false;
            // The selected child position is matched against each data set ref's Index below.
            int selectedIndex = this.Model.Worklist[0].Children.FirstIndex(c => c.IsSelected == true);
            foreach (var datasetRef in this.Model.Worklist[0].Protocol.DataSetRefs)
            {
                if (!datasetRef.DataSet.IsQCLocked && datasetRef.Index == selectedIndex)
                {
                    if (datasetRef.DataSet.EngineID.HasValue &&
                        KaluzaComputeEngine.Current.Analyses.Contains(datasetRef.DataSet.EngineID.Value))
                    {
                        var analysis = KaluzaComputeEngine.Current.Analyses[datasetRef.DataSet.EngineID.Value];

                        // The flag is queried again and reset only when set, so an unchanged data
                        // set sends no reset call to the engine.
                        QCDataChangedValuesProxy pro = new QCDataChangedValuesProxy(analysis.Protocol);
                        dataChanged = pro.QCDataComputeRequired;

                        if (dataChanged)
                        {
                            analysis.Protocol.ResetQCDataChangedFlag();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects QC items flagged UpdateComputeIsRequired from every sheet that is not a QC
        /// template sheet, in sheet order.
        /// </summary>
        private List<QCSheetItem> GetRequirComputedPlot()
        {
            var ComputeRequirQCSheetItemlist = new List<QCSheetItem>();
            foreach (var sheet in this.SheetCollection)
            {
                if (!sheet.Sheet.IsQCTemplatePlotSheet)
                {
                    foreach (var node in sheet.Sheet)
                    {
                        if (node.Item is QCSheetItem)
                        {
                            var item = node.Item as QCSheetItem;
                            if (item.UpdateComputeIsRequired) ComputeRequirQCSheetItemlist.Add(item);
                        }
                    }
                }
            }
            return ComputeRequirQCSheetItemlist;
        }

        /// <summary>
        /// Makes the same walk as GetRequirComputedPlot without the flag filter. Items on QC
        /// template sheets are never collected, so they never trigger a computation.
        /// </summary>
        private List<QCSheetItem> GetAllQCSheetItem()
        {
            var QCSheetItemlist = new List<QCSheetItem>();
            foreach (var sheet in this.SheetCollection)
            {
                if (!sheet.Sheet.IsQCTemplatePlotSheet)
                {
                    foreach (var node in sheet.Sheet)
                    {
                        if (node.Item is QCSheetItem)
                        {
                            QCSheetItemlist.Add(node.Item as QCSheetItem);
                        }
                    }
                }
            }
            return QCSheetItemlist;
        }

        /// <summary>
        /// Returns true as soon as any sheet item refers to a data set whose Index differs from
        /// datasetIndex; items without a data set ref are ignored. For example, items referring to
        /// data sets 0, 0 and 1 with datasetIndex 0 give true at the third item, and an empty
        /// protocol gives false.
        /// </summary>
        private bool ValifyProtocolIsInValid(int datasetIndex)
        {
            bool isInValid = false;
            foreach (var node in Model.Worklist[0].Protocol.Sheets.AllNodes)
            {
                SheetItem item = node.Item;
                DataSetRef dataSet = item.GetDataSetRef();

                if (dataSet != null && dataSet.Index != datasetIndex)
                {
                    isInValid = true;
                    break;
                }
            }
            return isInValid;
        }

        /// <summary>
        /// Builds one statistics parameter per eligible QC item for the given data set, then runs
        /// three separate passes (update definitions, compute, dispose). Every definition is
        /// updated before any value is computed. It then writes the values into the data set's QC
        /// result and shows each distinct error once.
        /// </summary>
        private void CalculateQCStat(List<SELRODEX.Kaluza.Model.QCSheetItem> refreshModelItems, int datasetIndex)
        {
            if (Model.Worklist.Count < 1) return;


            var selectData = this.Model.Worklist[0].Children.FirstIndex(c => c.IsSelected);

            var selectedQCSheets = this.Model.Worklist[0].Protocol.Sheets.Where(s => s.IsQCPlotSheet);
            var selectedSheets = this.Model.Worklist[0].Protocol.Sheets.
                FirstIndex(s => s.Equals(Model.Worklist[0].Protocol.Sheets.SelectedSheet));

            var QCDataSetref = this.Model.Worklist[0].Protocol.DataSetRefs.Find(datasetIndex);

            // A QC-locked data set keeps its stored values and nothing is computed.
            if (QCDataSetref.DataSet.IsQCLocked) return;

            var statParameterList = new List<QCStatisticsCalculateParameter>();

            foreach (var position in refreshModelItems)
            {
                var item = position.EvaluatedIndex;

                // Items are skipped when they have no index type or a hardware index. Parameter
                // statistics also need a parameter name, a parameter scale and a parameter the
                // data set contains. For example, a parameter statistic on a name absent from the
                // data set is skipped, and its stored value, if any, is left unchanged.
                if (item.IndexType == null || item.IndexType.IsHardwareIndex)
                    continue;
                if (QCIndexType.IsParameterStatistic(item.IndexType.StatisticIndex) && string.IsNullOrEmpty(item.ParameterName))
                    continue;
                if (QCIndexType.IsParameterStatistic(item.IndexType.StatisticIndex))
                {
                    if (item.ParameterScale == null)
                        continue;
                }
                if (QCIndexType.IsParameterStatistic(item.IndexType.StatisticIndex) &&
                    !QCDataSetref.DataSet.ContainParameter(item.ParameterName))
                    continue;

                QCStatisticsCalculateParameter stat =
                    new QCStatisticsCalculateParameter(QCDataSetref, item, Model.Worklist[0].Protocol);
                statParameterList.Add(stat);
            }

            foreach (var statisticsCalculateParameter in statParameterList)
            {
                statisticsCalculateParameter.UpdateStatisticsDefinition();
            }

            foreach (var statisticsCalculateParameter in statParameterList)
            {
                statisticsCalculateParameter.ComputeStatisticsValue(QCDataSetref); // QC compute here
            }

            foreach (var statisticsCalculateParameter in statParameterList)
            {
                statisticsCalculateParameter.DisposeStatistics();
            }

            // A mismatch between the data set's engine ID and a parameter's analysis ID throws
            // here, after the compute passes, and the error display below is then not reached.
            UpdateUnlcokedDataSetStatistics(this.Model.Worklist[0].Protocol, QCDataSetref, statParameterList);

            var errors = new List<KaluzaException>();
            foreach (var param in statParameterList)
            {
                // Errors are gathered from every parameter, because one shared failure can be
                // reported by several items.
                errors.AddRange(param.ErrorContainer.Errors);
            }

            var uniqueErrors = new List<KaluzaException>();
            foreach (var error in errors)
            {
                // Only errors that PlotUtilities.IsUniqueException treats as new are kept, so a
                // failure reported by several items produces one message box.
                if (PlotUtilities.IsUniqueException(uniqueErrors, error))
                    uniqueErrors.Add(error);
            }

            foreach (var error in uniqueErrors)
            {
                // The box is owned by the main window when an Application exists and has no owner
                // otherwise.
                ThemedMessageBox.Show(Application.Current == null ? null : Application.Current.MainWindow, error);
            }
        }

        /// <summary>
        /// The sender must be a QCStatisticsCalculateParameter or the cast throws. Its single value
        /// is stored into the first worklist entry's data set result.
        /// </summary>
        private void OnQCStatisticsParameterChanged(object sender, EventArgs e)
        {
            UpdateUnlcokedDataSetStatistics(
                this.Model.Worklist[0].Protocol,
                (QCStatisticsCalculateParameter)sender);
        }
        /// <summary>
        /// Stores one parameter's value under its EvaluateIndex. The QCResult record is created
        /// with an empty value map when missing, and the value is added when the key is absent and
        /// updated when present.
        /// </summary>
        private void UpdateUnlcokedDataSetStatistics(Protocol protocol, QCStatisticsCalculateParameter parameter)
        {
            var datasetRef = parameter.DatasetRef;
            var dataSet = datasetRef.DataSet;

            // The value must belong to the analysis behind this data set; a different engine ID
            // throws before anything is stored.
            if (dataSet.EngineID != parameter.AnalysisId)
            {                
               throw new KaluzaException("QC Dataset engineId is not same with QCStatisticsCalculateParameter's analysisID ");
            }

            if (dataSet.QCResult == null)
            {
                var record = new QCDataSetResultData
                                 {
                                     QCValues = new Dictionary<QCIndex, double>()                                     
                                 };
                datasetRef.DataSet.QCResult = record;
            }

            var value = parameter.GetValue();
            if (!dataSet.QCResult.ContainsKey(parameter.EvaluateIndex))
            {
                datasetRef.DataSet.QCResult.AddQCValue(datasetRef, parameter.EvaluateIndex.Clone(), value);
            }
            else
            {
                datasetRef.DataSet.QCResult.UpdateQCValue(datasetRef, parameter.EvaluateIndex.Clone(), value);
            }
        }

        /// <summary>
        /// Same store as the single-parameter overload, done for each parameter in order. The
        /// engine ID check runs per parameter, so a mismatch on a later parameter throws after the
        /// earlier values have already been written.
        /// </summary>
        private void UpdateUnlcokedDataSetStatistics(Protocol protocol, DataSetRef datasetRef, List<QCStatisticsCalculateParameter> StatisticsParameterList)
        {
            var dataSet = datasetRef.DataSet;
            foreach (var parameter in StatisticsParameterList)
            {
                if (dataSet.EngineID != parameter.AnalysisId)
                {                    
                    throw new KaluzaException("QC Dataset engineId is not same with QCStatisticsCalculateParameter's analysisID ");
                }     

                if (dataSet.QCResult == null)
                {
                    var record = new QCDataSetResultData
                    {
                        QCValues = new Dictionary<QCIndex, double>()                        
                    };
                    datasetRef.DataSet.QCResult = record;
                }

                var value = parameter.GetValue();

                if (!dataSet.QCResult.ContainsKey(parameter.EvaluateIndex))
                {
                    datasetRef.DataSet.QCResult.AddQCValue(datasetRef, parameter.EvaluateIndex.Clone(), value);
                }
                else
                {
                    datasetRef.DataSet.QCResult.UpdateQCValue(datasetRef, parameter.EvaluateIndex.Clone(), value);
                }
            }
        }

        private static void RemoveNotExistedQCValue(Protocol protocol, DataSetRef datasetRef)
        {
            // An empty QC result has nothing to prune.
            if (datasetRef.DataSet.QCResult.QCValues.Count == 0)
            {
                return;
            }

            // The unused keys are collected before any removal, so QCValues is not modified while
            // it is being enumerated.
            var unusedIndex = FindUnusedQCIndex(protocol, datasetRef);

            foreach (var index in unusedIndex)
            {
                datasetRef.DataSet.QCResult.RemoveQCValue(datasetRef, index);
            }
        }

        /// <summary>
        /// Returns each stored key that no QC sheet item in the protocol still evaluates. For
        /// example, with stored keys A and B and only an item for A left, the result is [B].
        /// </summary>
        private static List<QCIndex> FindUnusedQCIndex(Protocol protocol, DataSetRef datasetRef)
        {
            var qcIndex = new List<QCIndex>();                                          
            foreach (var entry in datasetRef.DataSet.QCResult.QCValues)
            {
                var qcindex = entry.Key;
                var valid = IsQCIndexValid(protocol, datasetRef, qcindex);
                if (!valid)
                {
                    qcIndex.Add(qcindex);
                }                    
            }
            return qcIndex;
        }

        private static bool IsQCIndexValid(Protocol protocol, DataSetRef datasetRef, QCIndex qcIndex)
        {
            // AllNodes is scanned, so items on QC template sheets also keep their stored values
            // alive. The scan is linear and stops at the first item whose evaluated index the
            // result treats as equal.
            foreach (var node in protocol.Sheets.AllNodes)
            {
                var qcSheetItem = node.Item as QCSheetItem;
                if (qcSheetItem != null)
                {
                    if (datasetRef.DataSet.QCResult.IndexEquals(qcSheetItem.EvaluatedIndex, qcIndex))
                    {
                        return true;                        
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Turns the engine's event-based QC changed-data query into a blocking bool. Each read of
        /// QCDataComputeRequired subscribes, sends the request, waits for the engine and
        /// unsubscribes. If no event arrives during the wait, the previous answer, false at first,
        /// is returned.
        /// </summary>
        private class QCDataChangedValuesProxy
        {
            private readonly IComputeEngineProtocol _Protocol;
            private bool _DataChanged;

            public QCDataChangedValuesProxy(IComputeEngineProtocol protocol)
            {
                _Protocol = protocol;
            }

            public bool QCDataComputeRequired
            {
                get
                {
                    // The query is reissued on every read, so reading the property twice makes two
                    // engine round trips.
                    GetValue();
                    return _DataChanged;
                }
            }

            private void GetDataCompleted(object sender, ComputeEngineQCDataChangedEventArgs e)
            {
                _DataChanged = e.DataChanged;
            }
            private void GetValue()
            {
                try
                {
                    _Protocol.QCDataSourceChanged += GetDataCompleted;
                    _Protocol.GetQCDataChangedFlag();
                    // The wait lets the engine raise QCDataSourceChanged before the handler is
                    // removed in the finally clause.
                    _Protocol.Analysis.Engine.Wait();
                }
                finally
                {
                    _Protocol.QCDataSourceChanged -= GetDataCompleted;
                }
            }
        }

        protected override void OnUnlinked(EventArgs e)
        {
            // The model handlers are removed first, so no Update reaches the view while it is
            // being torn down.
            Model.Changed -= ModelChanged;
            Model.AfterChanged -= Model_AfterChanged;
            _SingleViewInstance.SheetTabControl.SelectionChanged -= SheetTabControlSelectionChanged;

            base.OnUnlinked(e);

            if (_SingleViewInstance != null)
            {
                DependencyPropertyDescriptor.FromProperty(SingleSelectionView.CurrentSheetToolProperty, typeof(SingleSelectionView)).RemoveValueChanged(
                    _SingleViewInstance, CurrentSheetToolChanged);
                // After disposal the field is null, and SingleViewInstance and SingleSelectionView
                // return null.
                _SingleViewInstance.Dispose();
                _SingleViewInstance = null;
            }
        }

        /// <summary>
        /// A gate selection with a true Hint reveals the selected gate. Boolean gates open their
        /// editor on the Plots tab; other gates are scrolled into view and focused.
        /// </summary>
        private void ModelChanged(object sender, ModelChangedEventArgs e)
        {
            // Update runs first, so CurrentSheetPresenter and the ribbon reflect the change before
            // the selection hint is handled.
            Update();

            if (e.Selection is GateSelection)
            {
                var selection = (GateSelection)e.Selection;
                // Only hinted gate selections change the view; plain ones stop after Update.
                if ((bool)selection.Hint)
                {                    
                    if (selection.GetSingleGate(Model) is BooleanGate)
                    {
                        _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[0];
                        // The editor is opened at Render priority, so the Plots tab switch is laid
                        // out before the editor appears.
                        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, (Action)(() => _SingleViewInstance.OpenBooleanGateEditor(selection)));
                    }
                    else
                    {
                        CurrentSheetPresenter.View.ItemPanel.BringSelectedIntoView = true;
                        CurrentSheetPresenter.View.ItemPanel.FocusSelected = true;
                        var reportSheet = CurrentSheetM as ReportSheet;
                        if(reportSheet != null)
                        {
                            // Master page editing turns on when no regular node is selected and
                            // exactly one master node is. For example, 0 regular and 1 master
                            // gives true, and 1 regular gives false. The editor's own selection is
                            // not forced in either case.
                            if (reportSheet.Count(N => N.Item.IsSelected) == 0 &&
                                reportSheet.MasterNodes.Count(N => N.Item.IsSelected) == 1)
                            {
                                SetEditingMasterPage(true, false);
                            }
                            else
                            {
                                SetEditingMasterPage(false, false);
                            }
                        }

                        SheetCommands.MakeAnchorVisible(CurrentSheetPresenter, true);
                    }
                }
            }
            else if (e.Selection != null && e.Selection.Hint is RibbonTabType && !_SingleViewInstance.SheetRibbon.IsMinimized)
            {
                var tabType = (RibbonTabType)e.Selection.Hint;
                switch (tabType)
                {
                    // Plots maps to tab 5 for QC plot sheets, tab 6 for QC template plot sheets
                    // and tab 0 otherwise.
                    case RibbonTabType.Plots:
                        var plotSheet = CurrentSheetM as PlotSheet;
                        if (plotSheet != null && plotSheet.IsQCPlotSheet)
                        {
                            _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[5];
                        }
                        else if (plotSheet != null && plotSheet.IsQCTemplatePlotSheet)
                        {
                            _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[6];
                        }
                        else
                        {
                            _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[0];
                        }
                        break;
                    case RibbonTabType.Gates:
                        _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[1];
                        break;
                    case RibbonTabType.Edit:
                        _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[2];
                        break;
                    case RibbonTabType.Report:
                        // The Report tab is chosen only when the current sheet is a report sheet;
                        // otherwise the hint is ignored.
                        var reportSheet = CurrentSheetM as ReportSheet;
                        if (reportSheet == null)
                            break;
                        _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[4];
                        break;
                    case RibbonTabType.QCReport:
                        // QCReport selects tab 5 for any plot sheet, whether or not it is a QC
                        // plot sheet.
                        var QCplotSheet = CurrentSheetM as PlotSheet;
                        if (QCplotSheet != null)
                        {
                            _SingleViewInstance.SheetRibbon.SelectedValue = _SingleViewInstance.SheetRibbon.Items[5];                            
                        }
                        
                        break;
                }
            }
        }

        /// <summary>
        /// With exactly one selected entry the single view is shown and that entry becomes current;
        /// with none or several, the content and CurrentEntry are cleared. CurrentEntry is set
        /// before the view state is refreshed and the sheet tabs are rebound, and the selected
        /// sheet is shown last, after base.Update.
        /// </summary>
        public override void Update()
        {
            if (Model.Worklist.SelectedEntryCount == 1)
            {
                // The content is reassigned only when it differs, so an already shown view is not
                // reattached.
                if (View.Content != _SingleViewInstance) View.Content = _SingleViewInstance;
                CurrentEntry = Model.Worklist.SelectedEntries.ElementAt(0);
            }
            else
            {
                View.Content = null;
                CurrentEntry = null;
            }

            UpdateSingleSelectionViewState();
            UpdateSheetCollectionSource();

            base.Update();
            DisplaySelectedSheet();
        }

        /// <summary>
        /// Forwards to the view's dependency property, whose changes reach CurrentSheetToolChanged
        /// through the handler added in OnLinked.
        /// </summary>
        public override SheetTool CurrentSheetTool
        {
            get { return _SingleViewInstance.CurrentSheetTool; }
            set { _SingleViewInstance.CurrentSheetTool = value; }
        }

        public override ZoomControl ZoomControl
        {
            get { return _SingleViewInstance.ZoomControl; }
        }
        public override InteractionMode InteractionMode
        {
            get { return _InteractionMode; }
        }
        /// <summary>
        /// The only writer of the interaction mode; the public property has no setter.
        /// </summary>
        internal void SetInteractionMode(InteractionMode value)
        {
            _InteractionMode = value;
        }
        /// <summary>
        /// The setter forces selection in the report sheet editor. The ModelChanged path calls
        /// SetEditingMasterPage with false instead.
        /// </summary>
        public override bool EditingMasterPage
        {
            get
            {
                return _EditingMasterPage;
            }
            set
            {
                SetEditingMasterPage(value, true);
            }
        }

        /// <summary>
        /// Starts with no source. A source sheet and a wrapper match when their IDs are equal and
        /// the sheet equals the wrapped sheet, and the factory wraps a sheet in a new SheetWrapper.
        /// </summary>
        private readonly UpdateableCollection<Model.Sheet, SheetWrapper> _sheetCollection =
            new UpdateableCollection<Model.Sheet, SheetWrapper>(null,
                (a, b) => a.ID == b.Sheet.ID && a.Equals(b.Sheet),
                a => new SheetWrapper(a));

        public UpdateableCollection<Model.Sheet, SheetWrapper> SheetCollection
        {
            get { return _sheetCollection; }
        }

        private void UpdateSheetCollectionSource()
        {
            // With no current entry the source becomes null.
            var entryProtocolSheets = CurrentEntry == null ? null : CurrentEntry.Protocol.Sheets;
            // The source is replaced only when the entry's sheet collection is a different
            // instance; the same instance is just refreshed through Update.
            if (!ReferenceEquals(_sheetCollection.SourceCollection, entryProtocolSheets))
            {
                try
                {
                    _IgnoreSelectionChange = true;
                    _sheetCollection.SourceCollection = entryProtocolSheets;
                }
                finally
                {
                    _IgnoreSelectionChange = false;
                }
            }
            else
            {
                _sheetCollection.Update();
            }
        }

        /// <summary>
        /// Stores the flag, passes forceSelection to the current report sheet view if its presenter
        /// is linked, and then syncs the ribbon button. The button is updated even when no report
        /// sheet is current.
        /// </summary>
        private void SetEditingMasterPage(bool editingMasterPage, bool forceSelection)
        {
            this._EditingMasterPage = editingMasterPage;

            // Update SingleSelectionView if CurrentSheetPresenter is a linked ReportSheetPresenter
            var reportSheetPresenter = CurrentSheetPresenter as ReportSheetPresenter;
            if (reportSheetPresenter != null && reportSheetPresenter.IsMVPLinked)
            {
               reportSheetPresenter.View.UpdateMasterPageEditState(forceSelection);
            }

           _SingleViewInstance.SetEditMasterPageButtonState(EditingMasterPage);
        }

        private void DisplaySelectedSheet()
        {
            // Nothing else happens unless the view accepts the current sheet presenter as its
            // content.
            if (!_SingleViewInstance.SetContent(CurrentSheetPresenter)) return;

            // The tab is found by sheet ID; with no current sheet, sheetTab is null and the tab
            // selection is cleared.
            var sheetTab = CurrentSheetM == null
                              ? null
                              : SheetCollection.FirstOrDefault(a => a.Sheet.ID == CurrentSheetM.ID);

            // Assigning a different SelectedItem raises SelectionChanged, which
            // SheetTabControlSelectionChanged filters.
            if (_SingleViewInstance.SheetTabControl.SelectedItem != sheetTab)
                _SingleViewInstance.SheetTabControl.SelectedItem = sheetTab;
            else
            {
                // When the item is already selected, IsSelected is set on its container so the tab
                // shows as selected. The container is null if it has not been generated yet, and
                // the step is then skipped.
                var container = _SingleViewInstance.SheetTabControl.ItemContainerGenerator.ContainerFromItem(sheetTab);
                if (container != null)
                    container.SetValue(Selector.IsSelectedProperty, true);
            }
        }

        /// <summary>
        /// Returns without action while the boxes are being filled, when the current sheet is not a
        /// report sheet, or when all four values are close to the model by
        /// DoubleUtilities.AreClose. Otherwise all four margins go through one undoable model
        /// action.
        /// </summary>
        public void SetMarginsInModel(double left, double top, double right, double bottom)
        {
            if (_SettingMargins)
                return;

            var reportSheet = CurrentSheetM as ReportSheet;
            if (reportSheet == null)
                return;

            if (DoubleUtilities.AreClose(left, reportSheet.LeftMargin) &&
                DoubleUtilities.AreClose(top, reportSheet.TopMargin) &&
                DoubleUtilities.AreClose(right, reportSheet.RightMargin) &&
                DoubleUtilities.AreClose(bottom, reportSheet.BottomMargin))
            {
                return;
            }
            Model.Execute(new SetPageMarginsAction(new SheetSelection(this), left, top, right, bottom));
        }

        public bool IsDuplicateSheetName(string originalName, string newName)
        {
            // Duplicate checks run against the current entry, which is null when the selection
            // count is not one.
            return RenameSheetAction.IsDuplicateName(CurrentEntry, originalName, newName);
        }

        /// <summary>
        /// Commits and closes only while the Boolean gate editor is visible; otherwise the call
        /// does nothing.
        /// </summary>
        public void CommitBooleanGateChangesAndCloseView()
        {
            if (this.SingleSelectionView != null &&  this.SingleSelectionView.BooleanGateView.IsVisible)
            {
                this.SingleSelectionView.BooleanGateView.CommitChangesBeforeTeardown();
                this.SingleSelectionView.BooleanGateView.Close();
            }
        }

        /// <summary>
        /// Set while a tab selection is being handled, so selection changes raised by setting
        /// CurrentSheetM do not re-enter the handler.
        /// </summary>
        private bool _isInSelectProcessing = false;
        private void SheetTabControlSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (_isInSelectProcessing)
                return;

            try
            {
                _isInSelectProcessing = true;
                // Only changes that both add and remove items pass. Tab A to B (added [B], removed
                // [A]) sets CurrentSheetM to B, while a selection from nothing (one added, none
                // removed) or a plain deselection (none added, one removed) is ignored.
                if (_IgnoreSelectionChange ||
                (e.AddedItems.Count == 0 && e.RemovedItems.Count == 1 ||
                    e.RemovedItems.Count == 0 && e.AddedItems.Count == 1))
                {
                    return;
                }

                // When several items are added, or none, sheet is null and the current sheet is
                // cleared.
                var sheet = e.AddedItems.Count == 1 ? e.AddedItems[0] as SheetWrapper : null;
                // The long-operation cursor starts before the sheet switch, which may take time.
                MouseUtilities.BeginLongOperation();
                CurrentSheetM = sheet == null ? null : sheet.Sheet;
            }
            finally
            {
                _isInSelectProcessing = false;
            }
        }
    }
}
