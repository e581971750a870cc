/*
 * Implements Regular-mode dragging for report sheets. On drag enter, it builds a list of wrapper
 * and start-rectangle pairs. A new item gets its default size, items from this entry are looked up
 * by id, and items from another entry are laid out in rows. Each message-loop call moves every
 * pair by the pointer's offset from the drag point, snapped unless Ctrl is held. A drop converts
 * the wrapper positions to nominal units and executes an add or position action. Leaving ends size
 * updates and unfreezes the page count; scroll offsets captured at drag start fix the drag point
 * when this tool is the source.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using System.Windows.Input;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    public abstract class BaseReportDragDropTool: BaseDragDropTool
    {
        #region Private Members
        /// <summary>
        /// Each pair holds the wrapper being moved and its rectangle at drag entry; moves are
        /// always computed from that stored rectangle.
        /// </summary>
        private List<Pair<NodeWrapper,Rect>> _DraggedItems;
        /// <summary>
        /// Stays true unless the drag started from this tool, so drags from elsewhere use the
        /// scroll offsets current at drag enter.
        /// </summary>
        private bool _UseCurrentScrollOffsets = true;
        private Point _DragPoint; // Where the drag started in scrolled units using the sheet as the coordinate space.
        /// <summary>
        /// Scroll offsets captured when this tool starts a drag, used instead of the live offsets
        /// if autoscroll has moved since.
        /// </summary>
        private double _HorizontalOffset;
        private double _VerticalOffset;
        #endregion
        #region Properties
        /// <summary>
        /// Created anew on each drag enter and cleared on drag leave.
        /// </summary>
        internal SnappingUtility Snapper { get; private set; }
        #endregion
        #region Protected Accessors
        protected ReportBackgroundPanel ReportPanel
        {
            get { return (ReportBackgroundPanel) SheetView.ItemPanel; }
        }
        /// <summary>
        /// Gap between items laid out in rows, one eighth of a nominal unit converted to sheet
        /// units.
        /// </summary>
        private double Spacing
        {
            get { return SheetPresenter.NominalValueToUnits(.125); }
        }
        #endregion
        #region Constructors
        protected BaseReportDragDropTool(ReportSheetView reportSheetView)
            : base(reportSheetView)
        {
        }
        #endregion
        #region Protected Methods
        protected override Visual MakeDragVisual(DependencyObject dragged)
        {
            // No separate drag image is used; the wrappers themselves move on the sheet.
            return null;
        }
        protected override void OnDragStartOverride()
        {
            _UseCurrentScrollOffsets = false;
            _HorizontalOffset = ScrollingElement.HorizontalOffset;
            _VerticalOffset = ScrollingElement.VerticalOffset;
        }
        protected abstract void RecalculateItemPosition(Pair<NodeWrapper,Rect> pair, Point point);
        protected override void OnDragEndOverride()
        {
            _UseCurrentScrollOffsets = true;
        }
        protected override void DoDrop(IDataObject obj)
        {
            SheetItemSerializedData ssid = obj.GetData(typeof(SheetItemSerializedData)) as SheetItemSerializedData;
            List<NodePositionInfo> nodePositionInfo = new List<NodePositionInfo>();

            foreach(Pair<NodeWrapper,Rect> pair in _DraggedItems)
            {
                // Wrappers without a node are given id -1; positions and sizes are converted back
                // from sheet units.
                nodePositionInfo.Add(
                    new NodePositionInfo(pair.First.Node != null ? pair.First.Node.ID : -1, 
                        pair.First.PageNumber, SheetPresenter.UnitsToNominalValue(pair.First.XPos), 
                        SheetPresenter.UnitsToNominalValue(pair.First.YPos),
                        UnitConverter.UnitsToInches(pair.First.BaseWidth), 
                        UnitConverter.UnitsToInches(pair.First.BaseHeight)));
            }

            SheetItemSerializedDataSource dataSource = ssid.GetExternalDataType(SheetPresenter.WorklistEntry);

            switch(dataSource)
            {
                case SheetItemSerializedDataSource.New:
                    // A new item uses only the first position, since a single wrapper is built for
                    // it.
                    SheetPresenter.Model.Execute(new AddNewSheetItemAction(ssid.ItemType, new SheetSelection(SheetPresenter.WorklistEntry.UniqueId,
                        SheetPresenter.Sheet.ID, RibbonTabType.None), nodePositionInfo[0], SheetPresenter.SheetHost.EditingMasterPage));
                    // The data is disposed after local moves and new items; for other entries it
                    // is handed to the action instead.
                    ssid.Dispose();
                    break;
                    // Move from this worklist entry
                case SheetItemSerializedDataSource.ThisEntry:
                    SheetPresenter.Model.Execute(new PositionSheetItemsAction(new WorklistModelSelection(SheetPresenter.WorklistEntry), nodePositionInfo));
                    ssid.Dispose();
                    break;
                case SheetItemSerializedDataSource.ChildEntry:
                case SheetItemSerializedDataSource.DifferentEntry:
                    SheetPresenter.Model.Execute(new AddExistingSheetItemsAction(ssid, new SheetSelection(SheetPresenter.WorklistEntry.UniqueId,
                        SheetPresenter.Sheet.ID, RibbonTabType.None), nodePositionInfo, SheetPresenter.SheetHost.EditingMasterPage));
                    break;
            }
        }
        /// <summary>
        /// The offset is measured from the drag point, then snapped at the dragged item's initial
        /// position. For example, with initial X 100 and a raw offset of 13, if SnapXValue maps 113
        /// to 112, every item moves 12.
        /// </summary>
        protected override void RecalculateDropPosition(IDragDropManagerEventInfo info, Point scrollPoint)
        {
            Vector v = Point.Subtract(scrollPoint, _DragPoint);
            // Holding Ctrl disables snapping.
            if((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
            {
                v.X = Snapper.SnapXValue(DraggedItemInitialPoint.X + v.X) - DraggedItemInitialPoint.X;
                v.Y = Snapper.SnapYValue(DraggedItemInitialPoint.Y + v.Y) - DraggedItemInitialPoint.Y;
            }

            foreach(Pair<NodeWrapper,Rect> pair in _DraggedItems)
            {
                // Each item moves from its rectangle at drag entry, not from its last position, so
                // offsets never accumulate.
                RecalculateItemPosition(pair, new Point(pair.Second.X + v.X, pair.Second.Y + v.Y));
            }
        }

        internal override void OnDragEnterOverride(IDragDropManagerEventInfo info, SheetItemSerializedData data)
        {
            Point? dragStart = info.GetDragStartPoint(ScrollingElement);
            // Uses the manager's drag start point when one is known, otherwise the current pointer
            // position.
            _DragPoint = dragStart != null ? dragStart.Value : info.GetPosition(ScrollingElement);

            if(_UseCurrentScrollOffsets)
            {
                _DragPoint.X += ScrollingElement.HorizontalOffset;
                _DragPoint.Y += ScrollingElement.VerticalOffset;
            }
            else
            {
                _DragPoint.X += _HorizontalOffset;
                _DragPoint.Y += _VerticalOffset;
            }

            Snapper = new SnappingUtility(SheetPresenter.Sheet);
            // The page count is frozen during the drag unless the master page is being edited.
            ReportPanel.FreezeNumberOfPagesToRender = !SheetPresenter.SheetHost.EditingMasterPage;
            // The page hit test takes a copy by ref, so _DragPoint is left unchanged.
            Point loc = _DragPoint;

            Rect pageRect = ReportPanel.GetPageRect(ReportPanel.PageHitTest(ref loc));
            Point startPoint = MakeStartPoint(_DragPoint, pageRect);
            SheetItemSerializedDataSource dataSource = data.GetExternalDataType(SheetPresenter.WorklistEntry);
            _DraggedItems = new List<Pair<NodeWrapper,Rect>>();

            switch(dataSource)
            {
                case SheetItemSerializedDataSource.New:

                    NodeWrapper nodeWrapper0 = MakeNodeWrapper(data.ItemType.DefaultSize().Width, data.ItemType.DefaultSize().Height);
                    _DraggedItems.Add(new Pair<NodeWrapper,Rect>(nodeWrapper0, 
                        new Rect(startPoint.X, startPoint.Y, nodeWrapper0.ScaledWidth, nodeWrapper0.ScaledHeight)));
                    break;
                case SheetItemSerializedDataSource.ThisEntry:

                    foreach(int id in data.NodeIds)
                    {
                        Pair<NodeWrapper, Rect> p = FindExistingNode(id);
                        // Each BeginSizeUpdates here is paired with an EndSizeUpdates in
                        // OnDragLeaveOverride.
                        p.First.BeginSizeUpdates();
                        // The maximum layer keeps the moved items above all others while dragging.
                        p.First.Layer = int.MaxValue;
                        _DraggedItems.Add(p);
                    }

                    break;
                case SheetItemSerializedDataSource.ChildEntry:
                case SheetItemSerializedDataSource.DifferentEntry:

                    // Lays items out left to right with Spacing gaps, and wraps to a new row below
                    // the tallest item so far once the row exceeds the page width. For example,
                    // with page width 8, item width 3 and spacing 0.125, x goes 0, 3.125, 6.25;
                    // after the third item x is 9.375, so the next item wraps.
                    double x = startPoint.X; 
                    double y = startPoint.Y; 
                    double height = 0;

                    for(int index = 0; index < data.NodeIds.Count; index++)
                    {
                        NodeWrapper nodeWrapper = MakeNodeWrapper(data.ClientSizes[index].Width, data.ClientSizes[index].Height);

                        _DraggedItems.Add(new Pair<NodeWrapper, Rect>(nodeWrapper,
                           new Rect(x, y, nodeWrapper.ScaledWidth, nodeWrapper.ScaledHeight)));
                        if(nodeWrapper.ScaledHeight > height)
                        {
                            height = nodeWrapper.ScaledHeight;
                        }
                        x += nodeWrapper.ScaledWidth + Spacing;
                        // The width is checked after an item is placed, so the last item of a row
                        // can extend past the page width.
                        if(x - startPoint.X > Snapper.ScreenPageSize.Width)
                        {
                            y += height + Spacing;
                            x = startPoint.X;
                            height = 0;
                        }
                    }

                    break;
            }
        }
        protected override void OnDragLeaveOverride(IDragDropManagerEventInfo info)
        {
            if(_DraggedItems != null)
            {
                foreach(Pair<NodeWrapper,Rect> pair in _DraggedItems)
                {
                    pair.First.EndSizeUpdates();
                }

                _DraggedItems = null;
            }

            Snapper = null;
            // Unfreezing the page count and invalidating measure let the panel recompute its pages
            // after the drag.
            ReportPanel.FreezeNumberOfPagesToRender = false;
            ReportPanel.InvalidateMeasure();

        }

        protected abstract Point MakeStartPoint(Point dragPoint, Rect pageRect);

        protected abstract NodeWrapper MakeNodeWrapper(double width, double height);

        /// <summary>
        /// Given the ID of a node, return the nodewrapper and coordinates of it.
        /// </summary>
        protected abstract Pair<NodeWrapper, Rect> FindExistingNode(int id);

        #endregion
    }
}
