using System.Windows;

using SELRODEX.Kaluza.UI.Pane;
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
            PaneLeft.SetElements(new Element(UI.Properties.Resources.Main_Worklist, new Size(235, 190), new Size(235, 400), WorklistView));
            AddToOutputColumn(_EmptySelectionView);
            AddToOutputColumn(_MultiSelectionView);
        }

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

            var selectedCount = Model.Worklist.SelectedEntryCount;
            ShowInOutputColumn(selectedCount == 0 ? _EmptySelectionView : selectedCount > 1 ? (UIElement)_MultiSelectionView : SheetManagerView);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _WorklistView != null)
            {
                _WorklistView.Dispose();
                _WorklistView = null;
            }

            base.Dispose(disposing);
        }

        private WorklistView _WorklistView = new WorklistView();
        private readonly EmptySelectionAssistiveView _EmptySelectionView = new EmptySelectionAssistiveView();
        private readonly MultiSelectionAssistiveView _MultiSelectionView = new MultiSelectionAssistiveView();
    }
}
