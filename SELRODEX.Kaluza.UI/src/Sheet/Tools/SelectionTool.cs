using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    /// <summary>
    /// Allows for clicking and shift-clicking on items to adjust selection
    /// </summary>
    public class SelectionTool : BaseSheetTool
    {
        /// <summary>
        /// Item under the cursor at mouse down; read again in mouse up or context menu opening when
        /// the selection change is deferred, and cleared once that deferred change is applied.
        /// </summary>
        private BaseSheetItemView _MouseDownItem;
        private ModifierKeys _MouseDownModifiers;
        /// <summary>
        /// Set when the selection change must wait for the button release or the context menu, so a
        /// press alone does not discard a multi-selection that may be about to be dragged or
        /// right-clicked.
        /// </summary>
        private bool _ModifySelectionInMouseUp;


        public SelectionTool(SheetBaseView bv)
            : base(bv)
        {
        }

        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Without a linked presenter there is no sheet model to select into, so every click is
            // ignored.
            if (!View.IsMVPLinked)
                return;

            // Determine the item that was clicked (if any) and the current state of the keyboard modifiers
            _MouseDownItem = e.OriginalSource.GetSheetItemView();
            // Captured now because mouse up and context menu opening act on the modifiers held at
            // the press, not those held at the release.
            _MouseDownModifiers = Keyboard.Modifiers;

            // Any button other than the left or right buttons exit immediately, as for right button, need to select anyway
            if (e.ChangedButton != MouseButton.Left && e.ChangedButton != MouseButton.Right)
                return;

            // If an empty part of the sheet was clicked ...
            if (_MouseDownItem == null)
            {
                // Clicks on elements outside this sheet's visual tree, such as popups, are not
                // treated as clicks on empty sheet space.
                if (View.IsAncestorOf(e.OriginalSource as DependencyObject))
                {
                    // ... ensure sheet gets keyboard focus
                    Keyboard.Focus(View);

                    // Pressing mouse button (left button only)
                    if (e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed)
                    {
                        SheetSelectionAdorner adorner = e.OriginalSource as SheetSelectionAdorner;

                        // We've pressed on an adorner handle when no item selection is in progress, so ...
                        if (adorner != null && 
                            adorner.ResizeDirection != ResizeDirections.None && 
                            SheetPresenter.InteractionMode == InteractionMode.Normal)
                        {
                            // The new tool takes over the rest of the drag; this tool receives no
                            // further events until it is restored.
                            View.Tool = new ResizingTool(SheetView, adorner.ResizeDirection, adorner.AdornedElement as BaseSheetItemView);
                        }

                        // ... else assume we're starting a new marquee selection operation
                        else
                        {
                            View.Tool = new MarqueeSelectionTool(SheetView, _MouseDownModifiers);
                        }
                    }

                    // All other buttons, e.g. releasing
                    else
                    {
                        // A right press on empty space clears the selection later, in mouse up or
                        // when the context menu opens.
                        _ModifySelectionInMouseUp = true;
                    }
                }
            }

            // If individual item was clicked ...
            else
            {
                // ... ensure sheet item gets keyboard focus
                Keyboard.Focus(_MouseDownItem);

                // Double-clicking a plot item maximises that item in the plot sheet (but not when editing the master page)
                if (e.ClickCount == 2 && SheetPresenter.InteractionMode == InteractionMode.Normal && PlotSheetPresenter != null)
                {
                    // The double-click branch is tested first, so the second click of a
                    // double-click never changes selection even with Shift or Ctrl held.
                    PlotSheetPresenter.Sheet.SetMaximizedNode(_MouseDownItem.Presenter.Node, SheetPresenter.Model);
                }

                // Shift-clicking a plot item adds that item to the selection, i.e. anchoring it
                // Normally select anchor item from same sheet, but can also select plot items from plot sheet in report master page editing mode 
                else if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // A plain sheet anchor is used unless master page editing is active on a
                    // report sheet, where the master selection is anchored instead.
                    if (!SheetPresenter.SheetHost.EditingMasterPage || ReportSheetPresenter == null)
                    {
                        SheetPresenter.Sheet.AnchorSelection(_MouseDownItem.Presenter.Node, SheetPresenter.Model);
                    }
                    else
                    {
                        ReportSheetPresenter.Sheet.AnchorMasterSelection(_MouseDownItem.Presenter.Node, SheetPresenter.Model);
                    }
                }

                // Ctrl-clicking a plot item inverts the selection state of the item, but doesn't remove the item as the focus for
                // other commands, such as Align; however when removing an item from the selection other selected items become
                // the focus for those commands
                else if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    var list = SheetPresenter.Sheet.GetSelectedItems();

                    // Ensure that an node is designated as the anchor node for the Ctrl-selection command
                    if (!_MouseDownItem.Presenter.Node.Item.IsSelected)
                    {
                        // When exactly one item is selected before a Ctrl-click adds another, that
                        // existing item becomes the align focus, so Align keeps working relative
                        // to it. With a single item the loop only ever sets the first one.
                        if (list.Count == 1)
                        {
                            bool isFirst = true;
                            foreach (SheetItemNode node in list)
                            {
                                if (isFirst)
                                {
                                    node.Item.IsAlignFocus = true;
                                    isFirst = false;
                                }
                                else
                                {
                                    node.Item.IsAlignFocus = false;
                                }
                            }
                        }

                        // Flip item selection
                        SheetPresenter.Sheet.FlipItemSelectionState(_MouseDownItem.Presenter.Node, SheetPresenter.Model);
                    }
                    else
                    {
                        // Read before clearing, because the flag is reset on the next lines and
                        // the hand-over below depends on its earlier value.
                        var independentFocus = _MouseDownItem.Presenter.Node.Item.IsAlignFocus;
                        _MouseDownItem.Presenter.Node.Item.IsSelected = false;
                        _MouseDownItem.Presenter.Node.Item.IsAlignFocus = false;
                        // The list was taken before deselection and still holds the clicked item.
                        // More than two therefore means at least two others remain, and the first
                        // of them inherits the align focus.
                        if(independentFocus && list.Count > 2)
                        {
                            foreach (SheetItemNode node in list)
                            {
                                if (_MouseDownItem.Presenter.Node.Item != node.Item)
                                {
                                    node.Item.IsAlignFocus = true;
                                    break;
                                }
                            }
                        }

                        // The flags were set directly on the item, so the model is told of the
                        // change explicitly.
                        if (SheetPresenter.Model != null)
                            SheetPresenter.Model.PerformChange();
                    }
                    
                }

                // Clicking a sheet item selects that item, removing any existing selection and makes it the focus for other
                // commands, such as Align; however if the item is already selected clicking just makes it the focus for comamnds,
                // preserving the existing selection; if this behaviour is not wanted a Ctrl-click will need to be used instead
                else
                {
                    if (!_MouseDownItem.Presenter.Node.Item.IsSelected)
                    {
                        SheetPresenter.Sheet.ReplaceSheetItemSelection(_MouseDownItem.Presenter.Node, SheetPresenter.Model);

                        // If in sheet navigation mode and clicking an item in the report sheet ...
                        if (SheetPresenter.InteractionMode == InteractionMode.Normal && ReportSheetPresenter != null)
                        {
                            // Update selected item layer
                            var action = SetSheetItemsLayerAction.CalculateLayerValues(
                                new WorklistModelSelection(SheetPresenter.WorklistEntry),
                                ReportSheetPresenter.Sheet,
                                _MouseDownItem.Presenter.Node);

                            if (action != null)
                                SheetView.Model.Execute(action);
                        }
                    }
                    else
                    {
                        // An already selected item keeps the group intact at press time so a drag
                        // moves all of it; mouse up then decides between keeping the selection and
                        // replacing it.
                        SheetPresenter.WorklistEntry.Protocol.ClearPlotItemSelection(SheetPresenter.Model);
                        _ModifySelectionInMouseUp = true;
                    }
                }
            }

            // Only left presses are handled, so a right press still reaches the context menu
            // handling.
            if (e.LeftButton == MouseButtonState.Pressed)
                e.Handled = true;
        }
        /// <summary>
        /// The implicitly toggles the selection state of the current item under the mouse, if the left mouse button
        /// was used to trigger the mouse down.
        /// </summary>
        /// <param name="e"></param>
        public override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            // Nothing is pending unless mouse down deferred the change, for example after a drag
            // tool took over or a plain left click on an item.
            if (!_ModifySelectionInMouseUp)
            {
                return;
            }
            _ModifySelectionInMouseUp = false;

            // A null node means empty space, where replacing the selection with null clears it.
            SheetItemNode node = (_MouseDownItem == null) ? null : _MouseDownItem.Presenter.Node;

            // Ctrl-clicking a sheet item inverts the selection state of the item, but doesn't remove the item as the focus
            // for commands, such as Align; however when removing an item from the selection other selected items become
            // the focus for those commands
            if (_MouseDownModifiers == ModifierKeys.Control)
            {
                SheetPresenter.Sheet.FlipItemSelectionState(node, SheetPresenter.Model);
            }
            else if (node != null && node.Item.IsSelected)
            {
                // A click without a drag on an already selected item keeps the selection and only
                // moves the align focus to it.
                SheetPresenter.Sheet.ReplaceSheetItemAlignFocus(node, View.Model);
            }
            else
            {
                SheetPresenter.Sheet.ReplaceSheetItemSelection(node, SheetPresenter.Model);
            }
            
            _MouseDownItem = null;
        }


        internal override void OnCanExecuteCommand(CanExecuteRoutedEventArgs e)
        {
            // Commands stay enabled while the radial menu is open or no button is down; otherwise
            // they are disabled so they cannot run mid-drag.
            if (View.RadialMenuHost.IsOpen || !(Mouse.LeftButton == MouseButtonState.Pressed || Mouse.RightButton == MouseButtonState.Pressed))
            {
                e.Handled = false;
                return;
            }

            // Commands cannot execute while a mouse button is pressed
            e.CanExecute = false;
            e.Handled = true;
        }


        public override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // Handle any outstanding item selection
            if (_ModifySelectionInMouseUp)
            {
                _ModifySelectionInMouseUp = false;

                // Follows the same deferred rules as mouse up, but runs here because a right click
                // raises the context menu.
                SheetItemNode node = (_MouseDownItem == null) ? null : _MouseDownItem.Presenter.Node;

                // Only need to change the selection if right-clicking an item that was already selected; if right-clicking
                // on an unselected item the selection will change when the context menu opens
                if (_MouseDownModifiers != ModifierKeys.Control)
                {
                    if (node != null && node.Item.IsSelected)
                    {
                        SheetPresenter.WorklistEntry.Protocol.ClearPlotItemSelection(SheetPresenter.Model);
                    }
                    else
                    {
                        SheetPresenter.Sheet.ReplaceSheetItemSelection(node, SheetPresenter.Model);
                    }
                }
                
                // Done handling request
                _MouseDownItem = null;
            }

            // Right-clicking a sheet item that displays its own F1 or Ctrl-F1-style context menu asks that item to display the menu 
            var sheetItem = e.OriginalSource.GetSheetItemView();
            // Items with their own menu handle it only when they are the sole selection; with
            // several selected the radial menu is shown instead.
            if (SheetView.SelectedItemWrappers.Count == 1 && sheetItem != null && sheetItem.DisplaysContextMenu)
            {
                base.OnContextMenuOpening(e);
                return;
            }

            // This check no longer uses the naming convention as The Read Only sheets are being assigned to report content controls - 50712
            bool enableRadialMenu = !SheetView.Presenter.Sheet.IsQCReadOnlyPlotSheet && 
                (sheetItem!=null || !SheetView.Presenter.Sheet.IsQCPlotSheet);
            // If radial menu is available and not already open ...
            if (SheetView.RadialMenuHost != null && !SheetView.RadialMenuHost.IsOpen && enableRadialMenu != false)
            {
                // ... use this tool to show the radial menu, which may take over from this tool upon closure
                RadialMenuManager.ShowRadialMenu(SheetView.RadialMenuHost, SheetPresenter);
                e.Handled = true;
            }

            // Otherwise, suppress the context menu unless the request comes from within the radial menu host
            else
            {
                // Requests that do not come from inside the radial menu host are marked handled,
                // which stops the default context menu.
                e.Handled = VisualTreeUtilities.FindVisualParent(e.OriginalSource as DependencyObject, (parent) => { return parent == SheetView.RadialMenuHost; }, true) == null;
            }

            base.OnContextMenuOpening(e);
        }

        public override void OnKeyDown(KeyEventArgs e)
        {
            // If presented with an arrow key and the current sheet is a report sheet ..
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                if (SheetPresenter.Sheet is ReportSheet)
                {
                    // ... nudge the selected item(s) by the smallest possible amount available
                    HandleReportArrowKeys(e.Key);
                    e.Handled = true;
                }
            }
        }

        private void HandleReportArrowKeys(Key arrow)
        {
            // A snapping utility object is required to prevent nudged items from leaving the report page
            SnappingUtility snappingUtility = new SnappingUtility(SheetPresenter.Sheet);
            // Ctrl disables grid snapping so an item can be moved one unit at a time.
            bool snapToGrid = (Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control;

            // Use the grid size if not overriden by the ctrl key; if ctrl then use 1 pixel in whatever scaled screen space 
            // is currently being used (note however this is not 1 pixel when the report sheet is actually printed, as this
            // requires character conversion)
            double gridSize = snapToGrid ? snappingUtility.ScreenGridSize : 1.0;

            // Work out arrow key vector in scaled screen space
            Vector movementVector = new Vector();
            switch (arrow)
            {
                case Key.Left:
                    movementVector.X = -gridSize;
                    break;
                case Key.Right:
                    movementVector.X = gridSize;
                    break;
                case Key.Up:
                    movementVector.Y = -gridSize;
                    break;
                case Key.Down:
                    movementVector.Y = gridSize;
                    break;
            }

            // Build up a list of position updates required for the actor model
            List<NodePositionInfo> updates = new List<NodePositionInfo>();
            // Every selected item is moved by the same vector but snapped and clamped separately,
            // so items near a page edge can stop while others keep moving.
            foreach (var node in SheetView.SelectedItemWrappers)
            {
                // Only the axis of the pressed arrow is changed; the other coordinate is sent back
                // unchanged.
                double x = node.XPos;
                double y = node.YPos;

                // Move along X axis
                if (movementVector.X != 0)
                {
                    x += movementVector.X;

                    // Snap to grid if required
                    if (snapToGrid)
                        x = snappingUtility.SnapXValue(x);

                    // Ensure the report item does not move outside the boundaries of the report page (in scaled screen units)
                    x = snappingUtility.MoveConstrainXLocation(x, node.ScaledWidth);
                }

                // Move along Y axis
                if (movementVector.Y != 0)
                {
                    y += movementVector.Y;

                    // Snap to grid if required
                    if (snapToGrid)
                        y = snappingUtility.SnapYValue(y);

                    // Ensure the report item does not move outside the boundaries of the report page (in scaled screen units)
                    y = snappingUtility.MoveConstrainYLocation(y, node.ScaledHeight);
                }

                // Scaled screen positions are converted back to nominal values, and the size is
                // sent unchanged, so the whole group moves in one undoable action.
                updates.Add(new NodePositionInfo(
                    node.Node.ID, node.Item.Page, 
                    SheetPresenter.UnitsToNominalValue(x), 
                    SheetPresenter.UnitsToNominalValue(y), 
                    node.Item.Size.Width, node.Item.Size.Height));
            }

            // All positions have been recorded, now action the new ones
            SheetView.Presenter.Model.Execute(new PositionSheetItemsAction(new WorklistModelSelection(SheetView.Presenter.WorklistEntry), updates));
        }
    }
}
