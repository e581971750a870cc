/*
 * Extends the information plot tool for the InformationEx table: a single left press on an
 * unselected item is also passed to the host view's tool, and dragging the item is refused while
 * the table resizes a column or edits a cell.
 */
using System.Windows;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    internal class InformationExPlotSheetItemInteractionTool : InformationPlotSheetItemInteractionTool
    {
        public InformationExPlotSheetItemInteractionTool(PlotSheetItemView view) : base(view)
        {
        }

        public override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // Only a single left press counts; double clicks and other buttons skip the
            // forwarding.
            if (e.ChangedButton == MouseButton.Left && e.ButtonState == MouseButtonState.Pressed && e.ClickCount == 1)
            {
                SheetItem item = View.Presenter.Node.Item;

                if (!item.IsSelected)
                {
                    var presenter = Host as BasePresenter;
                    var view = presenter.View as BaseView;
                    var tool = view.Tool as BaseTool;
                    tool.OnMouseDown(e);
                    // Cleared after forwarding, so later handlers still see the press.
                    e.Handled = false;
                }
            }
        }

        public override void OnCanDragSheetItem(CanDragSheetItemEventArgs e)
        {
            base.OnCanDragSheetItem(e);

            var infoPlot = View.PlotDisplay.PlotSurface.PlotLayer as InformationExPlot;
            // A plot layer that is not an InformationExPlot also blocks dragging.
            if (infoPlot == null || infoPlot.IsColumnWidthChanging || infoPlot.IsEditingCell)
            {
                e.CanBeDragged = false;
            }
        }
    }
}
