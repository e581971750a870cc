/*
 * Handles input while a single plot item is shown maximized on a plot sheet. Presses on the
 * maximized-item button panel or outside the view are ignored. A double click clears the maximized
 * node and commits the change through the model. A single click clears the protocol's plot item
 * selection and focuses the maximized item's view. Left and Right arrows step through items via
 * ChangeMaximizedItemCommand, and a radial menu stands in for the context menu where no item shows
 * its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    public class MaximizedTool : BaseSheetTool
    {
        public MaximizedTool(PlotSheetView bv)
            : base(bv)
        {
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Presses on or inside the button panel are left to its buttons, and presses whose
            // source is not within this view are not handled here.
            if (PlotSheetView.MaximizedItemButtonPanel == e.OriginalSource
                || PlotSheetView.MaximizedItemButtonPanel.IsAncestorOf(e.OriginalSource as DependencyObject)
                || !View.IsAncestorOf(e.OriginalSource as DependencyObject))
                return;

            if (e.ClickCount == 2)
            {
                // Clearing MaximizedNode leaves maximized display; PerformChange commits it
                // through the model.
                PlotSheetPresenter.Sheet.MaximizedNode = null;
                PlotSheetPresenter.Model.PerformChange();
            }
            else
            {
                PlotSheetPresenter.WorklistEntry.Protocol.ClearPlotItemSelection(SheetPresenter.Model);
                Keyboard.Focus(PlotSheetPresenter.MaximizedSheetItem.View);
            }
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                SheetCommands.ChangeMaximizedItemCommand.Execute(MaximizeDirection.Previous, View);
                e.Handled = true;
            }

            if (e.Key == Key.Right)
            {
                SheetCommands.ChangeMaximizedItemCommand.Execute(MaximizeDirection.Next, View);
                e.Handled = true;
            }
        }

        public override void OnContextMenuOpening(System.Windows.Controls.ContextMenuEventArgs e)
        {
            // Valid for contextual option item
            var svb = e.OriginalSource.GetSheetItemView();
            if (svb == null || !svb.DisplaysContextMenu)
            {
                // The radial menu opens only if a host exists and it is closed. Otherwise the
                // default menu is suppressed unless the source lies inside the radial menu host.
                if (SheetView.RadialMenuHost != null && !SheetView.RadialMenuHost.IsOpen)
                {
                    RadialMenu.RadialMenuManager.ShowRadialMenu(SheetView.RadialMenuHost, SheetPresenter);
                    e.Handled = true;
                }
                else
                    e.Handled = VisualTreeUtilities.FindVisualParent(e.OriginalSource as DependencyObject, parent => parent == SheetView.RadialMenuHost, true) == null;
            }

            base.OnContextMenuOpening(e);
        }

        internal override void OnCanExecuteCommand(CanExecuteRoutedEventArgs e)
        {
            e.Handled = false;
            // Skip base class functionality as we only have one plot sheet item in view at any one time
        }
    }
}
