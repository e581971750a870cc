/*
 * Resizes the selected sheet items together from one edge or corner handle. The constructor drops
 * unresizable items from the selection. It then snapshots each remaining wrapper's rectangle and
 * size limits, and sets the cursor for the handle direction. Each mouse update recomputes every
 * item from that snapshot with one delta, snapped against the item pressed at the start. Ending
 * the tool sends the final positions and sizes to the model as one action, and BeginSizeUpdates
 * from the constructor is paired with EndSizeUpdates there.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    /// <summary>
    /// Resizes a set of <see cref="IResizableItem"/>.
    /// </summary>
    public class ResizingTool : ScrollTool
    {
        #region Member Variables

        /// <summary>
        /// Snapping and constraint helper for this sheet; its Scale also converts the size limits
        /// in ResizeInfo.
        /// </summary>
        SnappingUtility _Snapper;
        ResizeDirections _ResizeDirection;
        List<ResizeInfo> _Items;
        /// <summary>
        /// Item whose edges are snapped; the resulting delta is applied to every item.
        /// </summary>
        ResizeInfo _MouseDownItem;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a <see cref="ResizingTool"/>.
        /// </summary>       
        public ResizingTool(SheetBaseView bv, ResizeDirections direction, BaseSheetItemView mouseDownItem)
            : base(bv)
        {
            // Deselecting items that can't be resized runs before the wrappers are gathered below,
            // and the model is told once, only if something changed.
            bool changed = false;
            foreach (SheetItemNode item in SheetPresenter.Sheet.GetSelectedItems())
            {
                if (!item.CanBeResized())
                {
                    item.Item.IsSelected = false;
                    item.Item.IsAlignFocus = false;
                    changed = true;
                }
            }

            if (changed)
                SheetPresenter.Model.PerformChange();

            _Snapper = new SnappingUtility(SheetPresenter.Sheet);
            _Items = SheetView.SelectedItemWrappers.ConvertAll(item =>
                {
                    item.BeginSizeUpdates();
                    // Gives each resized wrapper the largest layer value while the tool runs.
                    item.Layer = int.MaxValue;
                    return new ResizeInfo(item, _Snapper.Scale);
                });

            // Uses the wrapper of the pressed item when that view is linked; otherwise falls back
            // to the first selected wrapper.
            if (mouseDownItem != null && mouseDownItem.IsMVPLinked)
                _MouseDownItem = new ResizeInfo(NodeWrapper.FindWrapperByNode(mouseDownItem.Presenter.Node, SheetPresenter), _Snapper.Scale);
            else
                _MouseDownItem = _Items[0];

            _ResizeDirection = direction;
            // Any direction not listed clears the cursor instead.
            switch (_ResizeDirection)
            {
                case ResizeDirections.Top:
                case ResizeDirections.Bottom:
                    KaluzaCursors.CurrentCursors.SetCursor(SheetView, "SizeNS");
                    break;
                case ResizeDirections.Left:
                case ResizeDirections.Right:
                    KaluzaCursors.CurrentCursors.SetCursor(SheetView, "SizeEW");
                    break;
                case ResizeDirections.TopLeft:
                case ResizeDirections.BottomRight:
                    KaluzaCursors.CurrentCursors.SetCursor(SheetView, "SizeNWSE");
                    break;
                case ResizeDirections.TopRight:
                case ResizeDirections.BottomLeft:
                    KaluzaCursors.CurrentCursors.SetCursor(SheetView, "SizeNESW");
                    break;
                default:
                    KaluzaCursors.CurrentCursors.ClearCursor(SheetView);
                    return;
            }
        }

        #endregion

        #region Core

        /// <summary>
        /// Performs actions to resize an item during a drag and drop operation.
        /// </summary>
        protected override void MousePointsUpdated()
        {
            // Total offset from the mouse-down point. Every update starts again from the original
            // rectangles, so deltas don't accumulate.
            Vector moveVector = Point.Subtract(ScrollMouseCurrentPoint, ScrollMouseDownPoint);

            #region Snap to grid

            // Holding Control turns snapping off. Otherwise the moving edge of the pressed item is
            // snapped and the delta rewritten to reach it. Example: X 10, width 50 and delta 7 put
            // the right edge at 67; if SnapXValue gives 70, the delta becomes 70 - 50 - 10 = 10.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            {
                if ((_ResizeDirection & ResizeDirections.Right) == ResizeDirections.Right)
                    moveVector.X = _Snapper.SnapXValue(moveVector.X + _MouseDownItem.OriginalRectangle.Width + _MouseDownItem.OriginalRectangle.X) - _MouseDownItem.OriginalRectangle.Width - _MouseDownItem.OriginalRectangle.X;
                else if ((_ResizeDirection & ResizeDirections.Left) == ResizeDirections.Left)
                    moveVector.X = _Snapper.SnapXValue(moveVector.X + _MouseDownItem.OriginalRectangle.X) - _MouseDownItem.OriginalRectangle.X;

                if ((_ResizeDirection & ResizeDirections.Bottom) == ResizeDirections.Bottom)
                    moveVector.Y = _Snapper.SnapYValue(moveVector.Y + _MouseDownItem.OriginalRectangle.Height + _MouseDownItem.OriginalRectangle.Y) - _MouseDownItem.OriginalRectangle.Height - _MouseDownItem.OriginalRectangle.Y;
                else if ((_ResizeDirection & ResizeDirections.Top) == ResizeDirections.Top)
                    moveVector.Y = _Snapper.SnapYValue(moveVector.Y + _MouseDownItem.OriginalRectangle.Y) - _MouseDownItem.OriginalRectangle.Y;
            }

            if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                if (_ResizeDirection == ResizeDirections.BottomLeft
                    || _ResizeDirection == ResizeDirections.BottomRight
                    || _ResizeDirection == ResizeDirections.TopLeft
                    || _ResizeDirection == ResizeDirections.TopRight)
                {
                    // Shift on a corner makes both deltas the larger one (with Y mirrored for the
                    // top-right and bottom-left corners), so the X and Y changes match in size; an
                    // item keeps its aspect ratio only if its width and height are equal.
                    if (_ResizeDirection == ResizeDirections.TopRight || _ResizeDirection == ResizeDirections.BottomLeft)
                    {
                        // Example: for top-right, a delta of (5, -8) becomes (8, -8).
                        moveVector.X = Math.Max(moveVector.X, -moveVector.Y);
                        moveVector.Y = -moveVector.X;
                    }
                    else
                    {
                        moveVector.X = Math.Max(moveVector.X, moveVector.Y);
                        moveVector.Y = moveVector.X;
                    }
                }
            }

            #endregion

            foreach (ResizeInfo item in _Items)
            {
                double newXPos;
                double newYPos;
                double newWidth;
                double newHeight;

                newYPos = item.OriginalRectangle.Y;
                newXPos = item.OriginalRectangle.X;
                newWidth = item.OriginalRectangle.Width;
                newHeight = item.OriginalRectangle.Height;

                // Right or bottom handles only change the size; left or top handles move that edge
                // and change the size by the opposite amount, keeping the far edge fixed.
                if ((_ResizeDirection & ResizeDirections.Right) == ResizeDirections.Right)
                    newWidth += moveVector.X;
                else if ((_ResizeDirection & ResizeDirections.Left) == ResizeDirections.Left)
                {
                    newXPos += moveVector.X;
                    // The constrained X keeps the width within its limits; the width then changes
                    // by how far X actually moved. Example: X 100, width 40, X moved to 90 gives
                    // width 40 - (90 - 100) = 50.
                    newXPos = _Snapper.ResizeConstrainXLocation(newXPos, item.OriginalRectangle.X, item.OriginalRectangle.Width, item.MinimumWidth, item.MaximumWidth);
                    newWidth -= newXPos - item.OriginalRectangle.X;
                }

                if ((_ResizeDirection & ResizeDirections.Bottom) == ResizeDirections.Bottom)
                    newHeight += moveVector.Y;
                else if ((_ResizeDirection & ResizeDirections.Top) == ResizeDirections.Top)
                {
                    newYPos += moveVector.Y;
                    newYPos = _Snapper.ResizeConstrainYLocation(newYPos, item.OriginalRectangle.Y, item.OriginalRectangle.Height, item.MinimumHeight, item.MaximumHeight);
                    newHeight -= newYPos - item.OriginalRectangle.Y;
                }

                // Applies the final constraints to position and size together before they are
                // written to the wrapper.
                _Snapper.ResizeConstrainAll(ref newXPos, ref newYPos, ref newWidth, ref newHeight, item.MinimumWidth, item.MaximumWidth, item.MinimumHeight, item.MaximumHeight);
                item.Node.XPos = newXPos;
                item.Node.YPos = newYPos;
                item.Node.ScaledWidth = newWidth;
                item.Node.ScaledHeight = newHeight;
            }
            // Marks the layout for a new measure pass so the changed sizes show.
            ScrollingElement.InvalidateMeasure();
        }

        public override void EndTool(bool cancelChanges)
        {
            // Base cleanup and clearing the cursor run before the link check.
            base.EndTool(cancelChanges);

            KaluzaCursors.CurrentCursors.ClearCursor(View);

            // An unlinked view stops here, and no action is sent.
            if (!View.IsMVPLinked)
                return;

            if (!cancelChanges)
            {
                var model = SheetView.Presenter.Model;
                WorklistModelSelection selection = new WorklistModelSelection(SheetPresenter.WorklistEntry);
                // Positions go in as nominal values, and sizes as inches converted from BaseWidth
                // and BaseHeight rather than from the scaled sizes set during the drag.
                var info = _Items.ConvertAll(pair =>
                    new NodePositionInfo(pair.Node.Node.ID,
                                         pair.Node.PageNumber,
                                         SheetPresenter.UnitsToNominalValue(pair.Node.XPos),
                                         SheetPresenter.UnitsToNominalValue(pair.Node.YPos),
                                         UnitConverter.UnitsToInches(pair.Node.BaseWidth),
                                         UnitConverter.UnitsToInches(pair.Node.BaseHeight)));

                // One action carries every item's new page, position and size.
                model.Execute(new PositionSheetItemsAction(selection, info));
            }

            // Ends the size updates begun in the constructor, after both commit and cancel.
            foreach (ResizeInfo pair in _Items)
            {
                pair.Node.EndSizeUpdates();
            }
        }

        /// <summary>
        /// Snapshot of one wrapper taken when the tool starts: its rectangle in scaled units and
        /// its size limits converted from inches with the snapper's scale.
        /// </summary>
        class ResizeInfo
        {
            public NodeWrapper Node { get; private set; }
            public Rect OriginalRectangle { get; private set; }
            public double MinimumWidth { get; private set; }
            public double MaximumWidth { get; private set; }
            public double MinimumHeight { get; private set; }
            public double MaximumHeight { get; private set; }

            public ResizeInfo(NodeWrapper node, double scale)
            {
                Node = node;
                OriginalRectangle = new Rect(node.XPos, node.YPos, node.ScaledWidth, node.ScaledHeight);
                MinimumWidth = UnitConverter.InchesToUnitsScaled(node.Node.Item.GetMinimumWidth(), scale);
                MaximumWidth = UnitConverter.InchesToUnitsScaled(node.Node.Item.GetMaximumWidth(), scale);
                MinimumHeight = UnitConverter.InchesToUnitsScaled(node.Node.Item.GetMinimumHeight(), scale);
                MaximumHeight = UnitConverter.InchesToUnitsScaled(node.Node.Item.GetMaximumHeight(), scale);
            }
        }

        #endregion
    }
}
