/*
 * Handles drags onto a plot sheet whose items flow in sequence. On drag enter it builds
 * placeholder wrappers sized like the dragged items, and for items already on this sheet it
 * removes their real wrappers. As the pointer moves, it hit-tests the item rectangles and
 * reinserts the placeholders into the presenter's item list at the hit index. On drop it turns the
 * placeholder index into a target node and a before/after placement, then runs one model action
 * chosen by whether the data is new, from this worklist entry, or from a child or different entry.
 * State set on enter is read by the later calls and cleared on leave.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    /// <summary>
    /// <see cref="DragDropTool"/> for operating on the <see cref="PlotSheetView"/>
    /// </summary>
    public class PlotSheetDragDropTool : BaseDragDropTool
    {
        #region Member Variables

        /// <summary>
        /// Rectangles the hit test runs over. With grouping these are only the rectangles of one
        /// data set, and the offset returned with them is passed to the hit test as well.
        /// </summary>
        IList<Rect> _ItemRects;
        List<RegularNodeWrapper> _Placeholders;
        /// <summary>
        /// Item-list index where the placeholder block was last put; null until the first hit test
        /// after entering, and again after leaving.
        /// </summary>
        int? _CurrentPlaceholderIndex = null;
        int _RectIndexOffset = 0;
        /// <summary>
        /// Set on drag enter from the dragged data; decides the placeholder setup, the data-set
        /// clamping during moves and the action run on drop.
        /// </summary>
        SheetItemSerializedDataSource _CurrentSource;
        /// <summary>
        /// Data set of the dragged items; for items from this entry with grouping it is replaced by
        /// the data set of the first dragged wrapper.
        /// </summary>
        int _DataSetIndex;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a <see cref="PlotSheetDragDropTool"/>
        /// </summary>
        /// <param name="plotSheetView"></param>
        public PlotSheetDragDropTool(PlotSheetView plotSheetView)
            : base(plotSheetView)
        {
            
        }

        #endregion

        #region IDropTool Members

        protected override void DoDrop(IDataObject obj)
        {
            if (!_CurrentPlaceholderIndex.HasValue)
            {
                //there has to be a placeholder index in order to drop. You won't get one if the drop position is invalid
                //this works quite well, because it prevents the drop from happening before previously dropped items are added to the view
                return;
            }

            // nodeID stays -1 when there is no node to anchor the drop to.
            NodePlacement placement = NodePlacement.After;
            int nodeID = -1;
            // Placeholders are still in the item list at drop time, starting at the current index,
            // so this is the index of the first real item after them. Example: index 0 with 2
            // placeholders gives 2, the item that followed the block.
            int nodePlaceHolderIndex = _CurrentPlaceholderIndex.Value + _Placeholders.Count;
            // A hit of -1 had the placeholders appended at the end of the list, so the drop goes
            // after the sheet's last node, or keeps nodeID -1 on an empty sheet.
            if (_CurrentPlaceholderIndex == -1)
            {
                //it's before the first one
                if (SheetPresenter.Sheet.LastNode != null)
                    nodeID = SheetPresenter.Sheet.LastNode.ID;
                placement = NodePlacement.After;
            }
            else if (_CurrentPlaceholderIndex == 0)
            {
                // At the front, no real item after the block means the list holds only
                // placeholders, so the drop goes after the last node; otherwise it goes before the
                // first real item.
                if (nodePlaceHolderIndex >= SheetPresenter.Items.Count)
                {
                    nodeID = SheetPresenter.Sheet.LastNode.ID;
                    placement = NodePlacement.After;
                }
                else
                {
                    BaseSheetItemPresenter plotPresenter = SheetPresenter.Items[nodePlaceHolderIndex].Presenter;
                    nodeID = plotPresenter.Node.ID;
                    placement = NodePlacement.Before;
                }
            }
            else 
            {
                if (nodePlaceHolderIndex >= SheetPresenter.Items.Count)
                {
                    nodeID = SheetPresenter.Sheet.LastNode.ID;
                    placement = NodePlacement.After;
                }
                else
                {
                    // Anchors to the real item just before the block; it sits below the
                    // placeholders, so its index isn't shifted by them.
                    BaseSheetItemPresenter plotPresenter = SheetPresenter.Items[_CurrentPlaceholderIndex.Value - 1].Presenter;
                    nodeID = plotPresenter.Node.ID;
                    placement = NodePlacement.After;
                }
            }

            // The dragged payload. The switch disposes it for new items and for moves within this
            // entry; for other entries it is handed to the action without being disposed here.
            SheetItemSerializedData data = obj.GetData(typeof(SheetItemSerializedData)) as SheetItemSerializedData;

            SheetItemSerializedDataSource source = data.GetExternalDataType(SheetPresenter.WorklistEntry);

            switch (source)
            {
                case SheetItemSerializedDataSource.New:
                    SheetPresenter.Model.Execute(new AddNewSheetItemAction(data.ItemType, new SheetSelection(SheetPresenter.WorklistEntry.UniqueId, SheetPresenter.Sheet.ID, RibbonTabType.None), nodeID, placement));
                    data.Dispose();
                    return;
                case SheetItemSerializedDataSource.ThisEntry:
                    // A drop that would leave the dragged items in the same order runs no action.
                    if (DidMoveOccur(data, nodeID, placement))
                    {
                        SheetPresenter.Model.Execute(new RearrangeSheetItemsAction(new WorklistModelSelection(SheetPresenter.WorklistEntry), nodeID, data.NodeIds, placement));
                    }
                    data.Dispose();
                    return;
                case SheetItemSerializedDataSource.ChildEntry:
                case SheetItemSerializedDataSource.DifferentEntry:
                    SheetPresenter.Model.Execute(new AddExistingSheetItemsAction(data, new SheetSelection(SheetPresenter.WorklistEntry.UniqueId, SheetPresenter.Sheet.ID, RibbonTabType.None), nodeID, placement));
                    return;
            }
        }

        #endregion

        #region Core

        /// <summary>
        /// Reports whether a rearrange would change the sheet order. Dragged items forming one
        /// contiguous run don't move when the target is inside or right next to that run. Example:
        /// dragged nodes at indexes 3 and 4; After the node at 2 or Before the node at 5 returns
        /// false, Before the node at 6 returns true. Items that aren't contiguous always count as a
        /// move.
        /// </summary>
        bool DidMoveOccur(SheetItemSerializedData sied, int nodeID, NodePlacement placement)
        {
            List<SheetItemNode> nodes = SheetPresenter.Sheet.ToList();
            IEnumerable<SheetItemNode> items = nodes.Where(N => sied.NodeIds.Contains(N.ID));
            // Where keeps sheet order, so these indexes ascend.
            List<int> indexes = items.Select(N => nodes.IndexOf(N)).ToList();

            // -1 when nodeID names no node, as with the -1 used for an empty sheet.
            int droppedIndex = nodes.FindIndex(N => N.ID == nodeID);

            bool contiguous = true;
            for (int ii = 0; ii < indexes.Count - 1; ++ii)
            {
                if (indexes[ii] != indexes[ii + 1] - 1)
                {
                    contiguous = false;
                    break;
                }
            }

            if (contiguous)
            {
                int firstSelected = indexes.First();
                int lastSelected = indexes.Last();

                if (placement == NodePlacement.Before && droppedIndex >= firstSelected && droppedIndex <= lastSelected + 1)
                    return false;
                else if (placement == NodePlacement.After && droppedIndex >= firstSelected - 1 && droppedIndex <= lastSelected)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the placeholder block to the index under the pointer, touching the item list only
        /// when the hit changes.
        /// </summary>
        protected override void RecalculateDropPosition(IDragDropManagerEventInfo info, Point scrollPoint)
        {
            int newHit = FlowPanel.HitTest(scrollPoint, _ItemRects, _RectIndexOffset);
            if (_CurrentPlaceholderIndex.HasValue && _CurrentPlaceholderIndex.Value == newHit)
                return; //nothing changed, no need to update

            if (_CurrentPlaceholderIndex.HasValue)
            {
                // Takes the block out of its old place, so the indexes and Items.Count below are
                // those without placeholders.
                foreach (var pair in _Placeholders)
                    SheetPresenter.Items.Remove(pair);
            }

            //perform the DataSet translation
            if (_CurrentSource == SheetItemSerializedDataSource.ThisEntry
                && PlotSheetPresenter.Sheet.GroupingMode == GroupingMode.DataSet)
            {
                // For moves within this entry grouped by data set, steps the index back until the
                // item before it is in the dragged data set or an earlier one. Example: if items 4
                // and 5 belong to a higher data set and the hit is 6, the index falls to 4. A hit
                // past the end first drops to Items.Count.
                while (newHit > 0 && (newHit > SheetPresenter.Items.Count || SheetPresenter.Items[newHit - 1].Presenter.Node.Item.GetDataSetIndex() > _DataSetIndex))
                    newHit--;
            }

            _CurrentPlaceholderIndex = newHit;

            // Out of range, including -1, appends the block; otherwise each placeholder goes in at
            // the next index, so the block keeps its order.
            if (newHit < 0 || newHit >= SheetPresenter.Items.Count)
            {
                foreach (var pair in _Placeholders)
                    SheetPresenter.Items.Add(pair);
            }
            else
            {
                foreach (var pair in _Placeholders)
                    SheetPresenter.Items.Insert(newHit++, pair);
            }
        }

        internal override void OnDragEnterOverride(IDragDropManagerEventInfo info, SheetItemSerializedData data)
        {
            // The out parameter fills _DataSetIndex, which the child and different entry cases use
            // for their rectangles and placeholders.
            _CurrentSource = data.GetExternalDataType(SheetPresenter.WorklistEntry, out _DataSetIndex);
            _Placeholders = new List<RegularNodeWrapper>();

            switch (_CurrentSource)
            {
                case SheetItemSerializedDataSource.New:
                    // Without grouping every current item rectangle is a target; with grouping
                    // only those of the item type's default data set are.
                    if (PlotSheetPresenter.Sheet.GroupingMode == GroupingMode.None)
                        _ItemRects = SheetView.ItemPanel.CurrentItemRectangles;
                    else
                        _ItemRects = ((FlowPanel)SheetView.ItemPanel).GetItemRectanglesForDataSet(data.ItemType.DefaultDataSetIndex(), out _RectIndexOffset);

                    _Placeholders.Add(new RegularNodeWrapper(data.ItemType.DefaultSize().Width, data.ItemType.DefaultSize().Height, data.ItemType.DefaultDataSetIndex(), SheetPresenter));
                    break;
                case SheetItemSerializedDataSource.ThisEntry:
                    // Finds the live wrapper for each dragged node id in NodeIds order; First
                    // throws if an id has no wrapper.
                    List<RegularNodeWrapper> wrappers = data.NodeIds.ConvertAll(a => SheetPresenter.Items.First(b => b.Presenter.Node.ID == a));
                    
                    if (PlotSheetPresenter.Sheet.GroupingMode == GroupingMode.None)
                        _ItemRects = SheetView.ItemPanel.CurrentItemRectangles;
                    else
                    {
                        // With grouping, the first dragged item's data set decides where the whole
                        // drag may drop.
                        _DataSetIndex = wrappers[0].Item.GetDataSetIndex();
                        _ItemRects = ((FlowPanel)SheetView.ItemPanel).GetItemRectanglesForDataSet(_DataSetIndex, out _RectIndexOffset);
                    }

                    // Each dragged item gets a placeholder of its client size, and its real
                    // wrapper is removed from the list and disposed, so only placeholders
                    // represent it during the drag.
                    for (int ii = 0; ii < data.NodeIds.Count; ++ii)
                    {
                        var wrapper = wrappers[ii];
                        _Placeholders.Add(new RegularNodeWrapper(data.ClientSizes[ii].Width, data.ClientSizes[ii].Height, wrapper.Node.Item.GetDataSetIndex(), SheetPresenter));
                        SheetPresenter.Items.Remove(wrapper);
                        wrapper.Dispose();
                    }
                    break;
                case SheetItemSerializedDataSource.ChildEntry:
                case SheetItemSerializedDataSource.DifferentEntry:
                    if (PlotSheetPresenter.Sheet.GroupingMode == GroupingMode.None)
                        _ItemRects = SheetView.ItemPanel.CurrentItemRectangles;
                    else
                        _ItemRects = ((FlowPanel)SheetView.ItemPanel).GetItemRectanglesForDataSet(_DataSetIndex, out _RectIndexOffset);

                    for (int ii = 0; ii < data.NodeIds.Count; ++ii)
                    {
                        // Every placeholder uses the one data set index taken from the data.
                        _Placeholders.Add(new RegularNodeWrapper(data.ClientSizes[ii].Width, data.ClientSizes[ii].Height, _DataSetIndex, SheetPresenter));
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears the drag state, so a drop after leaving is ignored until a new hit test sets an
        /// index; _CurrentSource and _DataSetIndex stay until the next enter sets them.
        /// </summary>
        protected override void OnDragLeaveOverride(IDragDropManagerEventInfo info)
        {
            _ItemRects = null;
            _Placeholders = null;
            _CurrentPlaceholderIndex = null;
            _RectIndexOffset = 0;
        }

        #endregion
    }
}
