/*
 * Lays out the QC report tab. The left pane holds the QC list and the hardware configuration view,
 * the output column holds one assistive view, and the application menu is a fixed list of QC
 * commands. UpdateVisibilitiesAndSizes chooses between the empty-selection view and the sheets by
 * the number of selected entries. Dispose releases the three views this class creates.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Pane;
using SELRODEX.Kaluza.UI.Pane.Hardware;
using SELRODEX.Kaluza.UI.Worklist.QCReport;

namespace SELRODEX.Kaluza
{
    /// <summary>
    /// The QC report tab: the QC list and the hardware configuration in the left pane and, in
    /// the output column, the sheets, or the empty-selection view while no entry is
    /// selected.</summary>
    public class QCReportActivityView : BaseActivityView
    {
        public QCReportActivityView()
        {
            // Both elements share a width of 235; the list is given the sizes 235 by 190 and 235
            // by 400, and the hardware view is given 235 by 140 and 235 by 200.
            PaneLeft.SetElements(new[]
            {
                new Element(Properties.Resources.Main_QCReport_ActivityName, new Size(235, 190), new Size(235, 400), WorklistView),
                new Element(UI.Properties.Resources.Main_HardwareConfigurationHeader, new Size(235, 140), new Size(235, 200), HardwareConfigurationView)
            });
            // Only the empty-selection view is added, because any selection at all shows the
            // sheets.
            AddToOutputColumn(EmptySelectionView);

            // The menu is built once and never changes, so AppMenuItems always returns these seven
            // items.
            _AppMenuItems = new List<object>
            {
                CreateMenuItem(Properties.Resources.Main_QCReport_MruDescription, CommonCommands.NewQCReport, null),
                CreateMenuItem(UI.Properties.Resources.Common_Open, CommonCommands.OpenQCDataFiles, null),
                CreateMenuItem(UI.Properties.QCReportResources.QCReport_OpenProtocol, CommonCommands.OpenQCProtocolTemplate, null),
                CreateMenuItem(Properties.Resources.Main_QCReport_Save, CommonCommands.SaveQCR, null),
                CreateMenuItem(UI.Properties.QCReportResources.QCReport_SaveQCR, CommonCommands.SaveAsQCR, null),
                CreateMenuItem(UI.Properties.QCReportResources.QCReport_SaveQCProtocol, CommonCommands.SaveAsQCProtocol, null),
                CreateMenuItem(Properties.Resources.Main_PrintCurrentDescription, ApplicationCommands.Print, null)
            };
        }

        public IEnumerable<object> AppMenuItems
        {
            get { return _AppMenuItems; }
        }

        public QCReportView WorklistView
        {
            get { return _WorklistView; }
        }

        public EmptyQCAssistiveView EmptySelectionView
        {
            get { return _EmptySelectionView; }
        }

        public HardwareParameterView HardwareConfigurationView
        {
            get { return _HardwareConfigurationView; }
        }

        protected override void UpdateVisibilitiesAndSizes()
        {
            base.UpdateVisibilitiesAndSizes();
            // Traced: 0 selected shows EmptySelectionView, while 1 or 3 selected show
            // SheetManagerView; the cast lets both branches share the UIElement type.
            ShowInOutputColumn(Model.Worklist.SelectedEntryCount == 0 ? (UIElement)EmptySelectionView : SheetManagerView);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each view is disposed only when disposing is true; the fields are readonly, so
                // they keep pointing to the disposed views afterwards.
                _WorklistView.Dispose();
                _EmptySelectionView.Dispose();
                _HardwareConfigurationView.Dispose();
            }

            base.Dispose(disposing);
        }

        private readonly List<object> _AppMenuItems;
        /// <summary>
        /// QCReportActivity.CloseConcerns reaches FileInteraction and QCInputList through this
        /// view's Presenter.
        /// </summary>
        private readonly QCReportView _WorklistView = new QCReportView();
        private readonly EmptyQCAssistiveView _EmptySelectionView = new EmptyQCAssistiveView();
        private readonly HardwareParameterView _HardwareConfigurationView = new HardwareParameterView();
    }
}
