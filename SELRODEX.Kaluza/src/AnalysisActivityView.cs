/*
 * Builds the analysis tab's layout and menu once, in the constructor: the worklist goes into the
 * left pane, two assistive views join the output column, and the application menu list is filled.
 * Each time the base calls UpdateVisibilitiesAndSizes, the model's count of selected worklist
 * entries picks what the output column shows. The worklist view is created by its field
 * initializer, so it already exists when the constructor places it in the pane. AnalysisActivity
 * and its presenter reach the worklist through WorklistView for saving on close, for drag-and-drop
 * forwarding and for opening files given on the command line.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Pane;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Worklist;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// The analysis tab: the worklist in the left pane and, in the output column, the sheets of
    /// the one selected entry, or an assistive view when no entry or several entries are
    /// selected.</summary>
    public class AnalysisActivityView : BaseActivityView
    {
        public AnalysisActivityView()
        {
            // The element takes the header text, two sizes (235 by 190 and 235 by 400) and the
            // worklist view; _WorklistView is not null here because field initializers run before
            // the constructor body.
            PaneLeft.SetElements(new Element(UI.Properties.Resources.Main_Worklist, new Size(235, 190), new Size(235, 400), WorklistView));
            // Both assistive views are registered with the output column so that
            // UpdateVisibilitiesAndSizes can switch between them and SheetManagerView.
            AddToOutputColumn(_EmptySelectionView);
            AddToOutputColumn(_MultiSelectionView);

            // The application menu of the analysis tab, which also exports sheets, to LIS and
            // compensation, and opens the batch and QC report tabs and the plug-in manager.
            _AppMenuItems = new List<object>
            {
                CreateMenuItem(UI.Properties.Resources.Main_NewHeader, null, null,
                    CreateMenuItem(Properties.Resources.Main_NewAnalysisListDescription, ApplicationCommands.New, ApplicationMenuParameter.AnalysisList),
                    CreateMenuItem(Properties.Resources.Main_NewProtocolDescription, ApplicationCommands.New, ApplicationMenuParameter.Analysis),
                    CreateMenuItem(Properties.Resources.Main_NewCompositeDescription, ApplicationCommands.New, ApplicationMenuParameter.Composite),
                    CreateMenuItem(Properties.Resources.Main_NewCompensationDescription, ApplicationCommands.New, ApplicationMenuParameter.Compensation)),
                CreateMenuItem(UI.Properties.Resources.Common_Open, ApplicationCommands.Open, null),
                CreateMenuItem(UI.Properties.Resources.Common_Save, ApplicationCommands.Save, null),
                CreateMenuItem(UI.Properties.Resources.Main_SaveAsHeader, null, null,
                    CreateMenuItem(UI.Properties.Resources.Common_SaveAsAnalysisListDescription, ApplicationCommands.SaveAs, ApplicationMenuParameter.AnalysisList),
                    CreateMenuItem(Properties.Resources.Main_SaveAsAnalysisDescription, ApplicationCommands.SaveAs, ApplicationMenuParameter.Analysis),
                    CreateMenuItem(Properties.Resources.Main_SaveAsProtocolDescription, ApplicationCommands.SaveAs, ApplicationMenuParameter.Protocol),
                    CreateMenuItem(Properties.Resources.Main_SaveAsCompositeDescription, ApplicationCommands.SaveAs, ApplicationMenuParameter.Composite),
                    CreateMenuItem(Properties.Resources.Main_SaveAsCompensationDescription, ApplicationCommands.SaveAs, ApplicationMenuParameter.Compensation)),
                CreateMenuItem(Properties.Resources.Main_ExportHeader, null, null,
                    CreateMenuItem(UI.Properties.Resources.Common_ExportStatistics, CommonCommands.ExportStatisticsCommand, StatisticExportType.AllSheets),
                    CreateMenuItem(UI.Properties.Resources.Common_ExportStatisticsInCurrentSheet, CommonCommands.ExportStatisticsInCurrentSheetCommand, StatisticExportType.CurrentSheet),
                    CreateMenuItem(UI.Properties.Resources.Common_ExportCurrentSheet, CommonCommands.ExportSheetToFile, PrintJobType.CurrentSheet),
                    CreateMenuItem(UI.Properties.Resources.Common_ExportAllSheets, CommonCommands.ExportSheetToFile, PrintJobType.AllSheets),
                    CreateMenuItem(UI.Properties.Resources.Common_ExportAllSheetsToOnePdf, CommonCommands.ExportSheetToFile, PrintJobType.Combined),
                    CreateMenuItem(UI.Properties.Resources.Common_ExportReportSheets, CommonCommands.ExportSheetToFile, PrintJobType.ReportSheets),
                    CreateMenuItem(UI.Properties.Resources.Add_To_LIS, CommonCommands.ExportToLIS, PrintJobType.ExportToLIS)),
                CreateMenuItem(UI.Properties.Resources.Worklist_DialogTitle_ImportCompensation, CommonCommands.ImportCompensation, null),
                CreateMenuItem(UI.Properties.Resources.Worklist_DialogTitle_SaveCompensation, CommonCommands.ExportCompensation, null),
                CreateMenuItem(Properties.Resources.Main_PrintHeader, ApplicationCommands.Print, null),
                CreateMenuItem(Properties.Resources.Main_Batch_ActivityName, AnalysisActivityCommands.OpenActivity, ActivityType.Batch),
                CreateMenuItem(Properties.Resources.Main_QCReport_ActivityName, AnalysisActivityCommands.OpenActivity, ActivityType.QCReport),
                CreateMenuItem(Properties.Resources.Main_Plugin_Management, AnalysisActivityCommands.PluginManagerCommand, null)
            };
        }

        /// <summary>
        /// Hands out the list built in the constructor, typed as IEnumerable, so every call returns
        /// the same items; AnalysisActivity.ApplicationMenuItems returns it.
        /// </summary>
        public IEnumerable<object> AppMenuItems
        {
            get { return _AppMenuItems; }
        }

        /// <summary>
        /// Returns null once Dispose has run, so callers such as CloseConcerns and the drop
        /// forwarding must not use it after disposal.
        /// </summary>
        public WorklistView WorklistView
        {
            get
            {
                return _WorklistView;
            }
        }

        protected override void UpdateVisibilitiesAndSizes()
        {
            base.UpdateVisibilitiesAndSizes();

            // The count comes from the model's worklist, so the choice follows the selection and
            // not the view's own state.
            var selectedCount = Model.Worklist.SelectedEntryCount;
            // Traced: 0 selected shows the empty-selection view, 1 shows the sheets of that entry,
            // and 2 or more show the multi-selection view; the UIElement cast lets the
            // conditional's differently typed branches share one type.
            ShowInOutputColumn(selectedCount == 0 ? _EmptySelectionView : selectedCount > 1 ? (UIElement)_MultiSelectionView : SheetManagerView);
        }

        protected override void Dispose(bool disposing)
        {
            // The null check makes a second Dispose do nothing, because the first one clears the
            // field.
            if (disposing && _WorklistView != null)
            {
                _WorklistView.Dispose();
                // Clearing the field makes WorklistView return null from here on, so it cannot
                // hand out a disposed view.
                _WorklistView = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Filled only in the constructor; readonly keeps the list instance fixed for AppMenuItems.
        /// </summary>
        private readonly List<object> _AppMenuItems;
        /// <summary>
        /// Not readonly, because Dispose sets it to null.
        /// </summary>
        private WorklistView _WorklistView = new WorklistView();
        private readonly EmptySelectionAssistiveView _EmptySelectionView = new EmptySelectionAssistiveView();
        private readonly MultiSelectionAssistiveView _MultiSelectionView = new MultiSelectionAssistiveView();
    }
}
