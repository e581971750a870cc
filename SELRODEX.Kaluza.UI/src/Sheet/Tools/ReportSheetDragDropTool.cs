/*
 * Handles drags on a report sheet, where items sit at free positions on pages rather than in a
 * flow. Each drag point becomes a page number and a snapped position, and new placeholders are
 * added straight to the presenter's item list.
 */
using SELRODEX.Kaluza.UI.Common;
using System.Linq;
using System.Windows;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    /// <summary>
    /// <see cref="DragDropTool"/> for operating on the <see cref="ReportSheetView"/>
    /// </summary>
    public class ReportSheetDragDropTool : BaseReportDragDropTool
    {
        #region Constructors

        /// <summary>
        /// Initializes a <see cref="ReportSheetDragDropTool"/>
        /// </summary>
        /// <param name="reportSheetView"></param>
        public ReportSheetDragDropTool(ReportSheetView reportSheetView)
            : base(reportSheetView)
        { 
        
        }

        #endregion

        #region Core

        /// <summary>
        /// Performs actions to resize an item during a drag and drop operation.
        /// </summary>
        protected override void RecalculateItemPosition(Pair<NodeWrapper, Rect> pair, Point point)
        {
            // The hit test takes the point by reference, so the X and Y used below are the values
            // it leaves there.
            int pageNumber = ReportPanel.PageHitTest(ref point);

            // Constrains the position using the item's width and height from the paired rectangle.
            pair.First.XPos = Snapper.MoveConstrainXLocation(point.X, pair.Second.Width);
            pair.First.YPos = Snapper.MoveConstrainYLocation(point.Y, pair.Second.Height);
            pair.First.PageNumber = pageNumber;           
        }

        protected override Point MakeStartPoint(Point dragPoint, Rect pageRect)
        {
            return dragPoint;
        }

        protected override NodeWrapper MakeNodeWrapper(double width, double height)
        {
            // New wrappers use data set index 0 and are added to the list so they show during the
            // drag.
            RegularNodeWrapper node = new RegularNodeWrapper(width, height, 0, SheetPresenter);
            SheetPresenter.Items.Add(node);

            return node;
        }

        protected override Pair<NodeWrapper, Rect> FindExistingNode(int id)
        {
            // First throws when no wrapper has that node id.
            RegularNodeWrapper node = SheetPresenter.Items.First(a => a.Node.ID == id);
            return new Pair<NodeWrapper, Rect>(node, node.Rectangle);
        }

        #endregion
    }
}
