using System.Linq;
using System.Windows;

using SELRODEX.Kaluza.UI.Common;
using System.Windows.Controls;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.Model;
using System.Xml.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Plot;


namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    /// <summary>
    /// This class adds the master page drag/drop functionality to the report sheet view
    /// </summary>
    public class MasterPageDragDropTool : BaseReportDragDropTool
    {
        public MasterPageDragDropTool(ReportSheetView reportSheetView)
            : base(reportSheetView)
        {
        }


        #region Helper Functions

        /// <summary>
        /// Snapper constrains the drop position using the item's size so the item stays within
        /// allowed bounds.
        /// </summary>
        protected override void RecalculateItemPosition(Pair<NodeWrapper, Rect> pair, Point point)
        {
            pair.First.XPos = Snapper.MoveConstrainXLocation(point.X, pair.Second.Width);
            pair.First.YPos = Snapper.MoveConstrainYLocation(point.Y, pair.Second.Height);
        }

        /// <summary>
        /// Create a start point for a new node wrapper based
        /// on the drag point and the dimensions of the page rect
        /// </summary>
        protected override Point MakeStartPoint(Point dragPoint, Rect pageRect)
        {
            // Converts the drag point to page-relative coordinates. Example: drag (150,220) on a
            // page at (100,200) gives (50,20).
            return new Point(dragPoint.X - pageRect.X, dragPoint.Y - pageRect.Y);
        }

        /// <summary>
        /// Override to provide type specific NodeWrapper creation
        /// </summary>
        protected override NodeWrapper MakeNodeWrapper(double width, double height)
        {
            MasterNodeWrapper node = new MasterNodeWrapper(width, height, ReportSheetPresenter);
            // The wrapper is registered in MasterItems right away, so FindExistingNode can locate
            // it by ID later.
            ReportSheetPresenter.MasterItems.Add(node);
            return node;
        }

        /// <summary>
        /// Locates the node wrapper and the width and height for the NodeWrapper
        /// </summary>
        protected override Pair<NodeWrapper, Rect> FindExistingNode(int id)
        {
            // First throws if no master item has this ID. Callers must pass an ID already present.
            var found = ReportSheetPresenter.MasterItems.First(a => a.Node.ID == id) as MasterNodeWrapper;
            // The size comes from the wrapper's first element, so the wrapper must contain at
            // least one.
            return new Pair<NodeWrapper, Rect>(found, new Rect(found.XPos, found.YPos, found[0].Rectangle.Width, found[0].Rectangle.Height));
        }

        #endregion
    }
}
