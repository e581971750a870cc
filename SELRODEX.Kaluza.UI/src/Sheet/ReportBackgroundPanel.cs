namespace SELRODEX.Kaluza.UI.Sheet
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Sheet.SheetItems;

    /// <summary>
    /// Special panel for reports. Shows fake pages in the background, and supports master pages.
    /// </summary>
    public class ReportBackgroundPanel : SheetItemPanel
    {
        #region Fields

        /// <summary>
        /// Number of pixels distance between pages
        /// </summary>
        private const int PageSpacing = 5;

        /// <summary>
        /// The visual to be drawn as the grid.
        /// </summary>
        private VisualBrush _GridBrush;

        /// <summary>
        /// Master items live in this panel
        /// </summary>
        private ReportMasterPanel _MasterPanel;

        /// <summary>
        /// Regular items live in this panel.
        /// </summary>
        private ReportItemPanel _ItemPanel;

        /// <summary>
        /// The rectangles that describe the rendered form of the report on the screen.
        /// </summary>
        private List<Rect> _PageRects = new List<Rect>();

        /// <summary>
        /// The parent of this element.
        /// </summary>
        private ReportSheetView _ReportParent;

        /// <summary>
        /// The zero-based index of the last page to be actually rendered, or <c>null</c> to render all pages.
        /// </summary>
        private int? _LastPageIndexToRender = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportBackgroundPanel"/> class.
        /// </summary>
        public ReportBackgroundPanel()
        {
            this.SnapsToDevicePixels = true;

            _GridBrush = new VisualBrush();
            _GridBrush.TileMode = TileMode.Tile;
            _GridBrush.ViewportUnits = BrushMappingMode.Absolute;
            _GridBrush.Stretch = Stretch.Fill;

            _ItemPanel = new ReportItemPanel(this);
            _MasterPanel = new ReportMasterPanel(this);

            // The master panel is added first so that it lies below the item panel at equal
            // z-index; EditMasterPage sets z-index explicitly.
            this.Children.Add(_MasterPanel);
            this.Children.Add(_ItemPanel);
        }

        #endregion
        
        #region SheetView Attachment Code
        /// <summary>
        /// Called when the assoicated view is changing.
        /// </summary>
        /// <param name="view">The <see cref="SELRODEX.Kaluza.UI.Sheet.SheetBaseView"/> this panel is associated with.</param>
        protected override void HookOverride(SheetBaseView view)
        {
            // Hooking the same view again is a no-op, which avoids subscribing to the master
            // collection twice.
            if (view == _ReportParent)
            {
                return;
            }

            // The cast throws for any view that is not a ReportSheetView; a null view passes and
            // just unhooks.
            ReportSheetView newParent = (ReportSheetView)view;

            // The unsubscribe reads MasterItems through the old parent, so it must happen before
            // _ReportParent is replaced.
            if (_ReportParent != null)
            {
                this.MasterItems.CollectionChanged -= MasterItemsCollectionChanged;
            }

            //entities that are currently rendered to MasterChildren
            this.MasterChildren.Clear();

            _ReportParent = newParent;

            if (_ReportParent != null)
            {
                //render all new master items
                foreach (MasterNodeWrapper masterNodeWrapper in this.MasterItems)
                {
                    foreach (NodeTuple tuple in masterNodeWrapper)
                    {
                        this.MasterChildren.Add(tuple.Element);
                    }
                }

                // The handler is subscribed only after the existing master elements are added, so
                // initial items are not added twice.
                this.MasterItems.CollectionChanged += MasterItemsCollectionChanged;
            }
        }

        /// <summary>
        /// Handle changes to the collection of master items.  Needs to update which UIElements are rendered.
        /// </summary>
        /// <param name="sender">unused.</param>
        /// <param name="e">specific change information.</param>
        private void MasterItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // Add and Replace walk NewItems by index; in Replace, OldItems[i] is the
                    // wrapper that NewItems[i] replaces.
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        foreach (NodeTuple tuple in (MasterNodeWrapper)e.NewItems[i])
                        {
                            this.MasterChildren.Add(tuple.Element);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (MasterNodeWrapper oldMasterItem in e.OldItems)
                    {
                        foreach (NodeTuple tuple in oldMasterItem)
                        {
                            // Focus goes back to the sheet before a focused element is removed, so
                            // keyboard focus does not stay on a detached element.
                            if (tuple.Element.IsKeyboardFocusWithin)
                            {
                                this.SheetParent.Focus();
                            }
                            this.MasterChildren.Remove(tuple.Element);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        foreach (NodeTuple tuple in (MasterNodeWrapper)e.OldItems[i])
                        {
                            if (tuple.Element.IsKeyboardFocusWithin)
                            {
                                this.SheetParent.Focus();
                            }
                            this.MasterChildren.Remove(tuple.Element);
                        }
                        foreach (NodeTuple tuple in (MasterNodeWrapper)e.NewItems[i])
                        {
                            this.MasterChildren.Add(tuple.Element);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // On Reset the old wrappers are unknown, so every master element is removed
                    // and all current master items are added again.
                    this.MasterChildren.Clear();
                    if (this.IsKeyboardFocusWithin)
                    {
                        this.SheetParent.Focus();
                    }
                    foreach (MasterNodeWrapper masterNodeWrapper in this.MasterItems)
                    {
                        foreach (NodeTuple tuple in masterNodeWrapper)
                        {
                            this.MasterChildren.Add(tuple.Element);
                        }
                    }
                    break;
            }
        }
        #endregion
        
        #region Grid

        /// <summary>
        /// Gets the margin between <see cref="SheetItems.RegularSheetItemView">SheetItemNodeViews</see>.
        /// This is used both to properly size the grid element, and also to locate any reports for ReportSheets.
        /// </summary>
        /// <value>The margin size.</value>
        public override double ItemMargin
        {
            // Report items are placed absolutely on pages, so no margin is kept between items.
            get { return 0; }
        }

        #endregion
        #region ScrollViewer intercept functions
        /// <summary>
        /// Gets a value indicating whether scroking should be restored when this item is made invisible, and restored when it becomes visible.
        /// In other words, the 'cached state' of the panel won't be reset when it becomes invisible.
        /// </summary>
        protected override bool RetainScrollArea
        {
            get { return false; }
        }
        #endregion

        #region Reports
        /// <summary>
        /// Gets the sheet parent.
        /// </summary>
        /// <value>The sheet parent.</value>
        public ReportSheetView SheetParent
        {
            get { return this._ReportParent; }
        }

        /// <summary>
        /// Gets the rendered location of a page in the UI
        /// </summary>
        /// <param name="pageNumber">The zero-based page number to retrieve.</param>
        /// <returns>The rendered location of the page in the UI, relative to the top most left corner of the drawing area.</returns>
        public Rect GetPageRect(int pageNumber)
        {
            return _PageRects[pageNumber];
        }

        /// <summary>
        /// Gets the number of pages that this panel has rendered so far during the last measure.
        /// </summary>
        /// <value>The number of pages that have been rendered.</value>
        public int PageCount
        {
            get
            {
                return _PageRects.Count;
            }
        }

        #endregion
        #region PropertyMap Implementation

        /// <summary>
        /// Gets the children of this panel.  This must return the instance created in the constructor.
        /// If any classes derrive from this class, they will be unable to override this implementation.
        /// </summary>
        /// <value>The actual children of this panel.</value>
        internal override UIElementCollection RegularChildren
        {
            get { return this._ItemPanel.Children; }
        }

        /// <summary>
        /// Gets the actual UIElement collection representing the rendered page template.
        /// </summary>
        internal UIElementCollection MasterChildren
        {
            get { return this._MasterPanel.Children; }
        }

        /// <summary>
        /// Gets the <see cref="UpdateableCollection{P, M}"/> of the master page items 
        /// that have been wrapped by the current Presenter.
        /// </summary>
        /// <value>The <see cref="UpdateableCollection{P, M}"/> of <see cref="MasterNodeWrapper"/> s.</value>
        internal UpdateableCollection<SheetItemNode, MasterNodeWrapper> MasterItems
        {
            get { return _ReportParent.Presenter.MasterItems; }
        }

        #endregion

        /// <summary>
        /// Swaps between rendering report objects in Edit mode
        /// </summary>
        /// <param name="edit">if set to <c>true</c> edit master page.</param>
        public void EditMasterPage(bool edit)
        {
            if (edit)
            {
                _ItemPanel.SetValue(Panel.ZIndexProperty, 0);
                _MasterPanel.SetValue(Panel.ZIndexProperty, 1);
                _ItemPanel.SetValue(UIElement.OpacityProperty, 0.6);
                _MasterPanel.SetValue(UIElement.OpacityProperty, 1.0);
                _ItemPanel.IsHitTestVisible = false;
                _MasterPanel.IsHitTestVisible = true;
            }
            else
            {
                _ItemPanel.SetValue(Panel.ZIndexProperty, 1);
                _MasterPanel.SetValue(Panel.ZIndexProperty, 0);
                _ItemPanel.SetValue(UIElement.OpacityProperty, 1.0);
                _MasterPanel.SetValue(UIElement.OpacityProperty, 0.6);
                _ItemPanel.IsHitTestVisible = true;
                _MasterPanel.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// Bring selected item into view.
        /// </summary>
        /// <param name="focusSelected">If set to <c>true</c> focuses the selected object.</param>
        /// <returns>Whether a change was made.</returns>
        protected override bool BringSelectedItemIntoView(bool focusSelected)
        {
            // Outside master-page editing, selection is handled by the base panel for regular
            // items.
            if (_MasterPanel.IsHitTestVisible == false)
            {
                return base.BringSelectedItemIntoView(focusSelected);
            }

            // Only the first instance of the first selected master item is brought into view.
            MasterNodeWrapper item = this.MasterItems.FirstOrDefault(I => I.IsSelected);
            if (item != null)
            {
                double beforeHorizontal = this.HorizontalOffset;
                double beforeVertical = this.VerticalOffset;


                //this doesn't quite express my wish to bring an element entirely in to view. 
                this.MakeVisible(item[0].Presenter.View, new Rect(0,0, item[0].Presenter.View.ActualWidth, item[0].Presenter.View.ActualHeight));
                if (focusSelected)
                {
                    Keyboard.Focus(item[0].Presenter.View);
                }

                // The return value reports only whether scrolling happened, not whether focus
                // changed.
                if (!DoubleUtilities.AreClose(beforeHorizontal, this.HorizontalOffset) || !DoubleUtilities.AreClose(beforeVertical, this.VerticalOffset))
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Gets any sheet item by <see cref="Rect">rectangle</see>.
        /// </summary>
        /// <param name="rect">A <see cref="Rect">rectangle</see> to search within.</param>
        /// <returns>
        /// A collection of <see cref="NodeWrapper">NodeWrappers</see> contained
        /// in the given <see cref="Rect">rectangle</see>.
        /// </returns>
        public override IEnumerable<NodeWrapper> HitTest(Rect rect)
        {
            // Hit testing follows whichever panel is currently hit-testable, so rubber-band
            // selection finds master items only while the master page is being edited.
            if (this._ItemPanel.IsHitTestVisible)
            {
                return base.HitTest(rect);
            }
            else
            {
                // A master item counts as hit when any of its per-page instances intersects the
                // rectangle.
                return this.MasterItems.Where(item => item.Any(a => rect.IntersectsWith(a.Rectangle))).Cast<NodeWrapper>();
            }
        }
        #region Rendering/Measure/Arrange
        /// <summary>
        /// Creates the grid visual in our HatchBrush.
        /// </summary>
        /// <param name="side">The side length of the grid visual (a square).</param>
        private void CreateGridVisual(double side)
        {
            // The visual is rebuilt only when the tile size changes, since OnRender calls this on
            // every render.
            if (DoubleUtilities.AreClose(_GridBrush.Viewport.Width, side))
            {
                return;
            }

            _GridBrush.Viewport = new Rect(0, 0, side, side);

            DrawingVisual drawVisual = new DrawingVisual();

            using (DrawingContext dc = drawVisual.RenderOpen())
            {
                // The 12 by 12 visual with a 1 by 1 gray dot is stretched to fill each tile, so
                // each grid cell shows one dot at its top-left corner whatever the grid size.
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, 12, 12));
                dc.DrawRectangle(Brushes.Gray, null, new Rect(0, 0, 1, 1));
            }

            _GridBrush.Visual = drawVisual;
        }

        /// <summary>
        /// Measures layout of ChildFormations.
        /// </summary>
        /// <param name="availableSize">The available layout size.</param>
        /// <returns>Desired size.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // Without a linked report view there is no page size, so the panel takes the whole
            // available size.
            if (this.SheetParent == null)
            {
                return availableSize;
            }
            this.InvalidateVisual();

            _PageRects.Clear();

            //the rect describing what region of the page the actual items are laid out onto, based off of the margin size
            //and the pagesize
            Rect pageRect = new Rect(
                    new Point(PageSpacing, PageSpacing),
                    new Size(_ReportParent.Presenter.NominalValueToUnits(_ReportParent.Presenter.Sheet.PageSize.Width),
                    _ReportParent.Presenter.NominalValueToUnits(_ReportParent.Presenter.Sheet.PageSize.Height)));

            //max pages to render
            int maxPage = 0;
            if (_LastPageIndexToRender != null)
            {
                maxPage = _LastPageIndexToRender.Value;
            }
            else
            {
                // With no items a single page is laid out; otherwise pages run up to the highest
                // page any item uses.
                if (this.Items.Count == 0)
                {
                    maxPage = 0;
                }
                else
                {
                    maxPage = this.Items.Max(a => a.Item.Page);
                }
            }
            // Pages are appended starting from _PageRects.Count, which is zero after the Clear
            // above, so layout always restarts at the first page.
            pageRect = MakePages(maxPage, availableSize, pageRect);

            //currently, the final size is the same as the first rect.
            Size finalSize = new Size();
            // _PageRects always holds at least one page here, because MakePages adds indexes 0
            // through maxPage.
            var first = _PageRects[0];
            // The width is one page plus three spacings, covering the left spacing, the shadow
            // offset and a gap, and is never narrower than the viewport.
            finalSize.Width = first.Width + (PageSpacing * 3);
            finalSize.Width = Math.Max(availableSize.Width, finalSize.Width);
            finalSize.Height = _PageRects[_PageRects.Count - 1].Bottom + (PageSpacing * 3);
            // The extent keeps the full width and height for scrolling, while the size returned
            // below is clipped to the viewport.
            this.Extent = finalSize;

            finalSize.Width = Math.Min(availableSize.Width, finalSize.Width);
            finalSize.Height = Math.Min(availableSize.Height, finalSize.Height);

            foreach (MasterNodeWrapper masterNodeWrapper in this.MasterItems)
            {
                // Each master item gets exactly one instance per laid-out page, so the master page
                // repeats on pages 0 through maxPage.
                while (masterNodeWrapper.InstanceCount < maxPage + 1)
                {
                    masterNodeWrapper.AddNewInstance(this._MasterPanel.Children);
                }
                while (masterNodeWrapper.InstanceCount > maxPage + 1)
                {
                    masterNodeWrapper.RemoveInstance(this._MasterPanel.Children);
                }

            }
            this._ItemPanel.InvalidateMeasure();
            this._ItemPanel.Measure(finalSize);

            this._MasterPanel.InvalidateMeasure();
            this._MasterPanel.Measure(finalSize);

            return finalSize;
        }

        /// <summary>
        /// Arranges layout of ChildFormations.
        /// </summary>
        /// <param name="finalSize">The final size.</param>
        /// <returns>Used size.</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (this.SheetParent == null)
            {
                return finalSize;
            }
            this.InvalidateVisual();
            
            //FinalSize of the background is the viewing area rectangle, not the extent.
            //the extent is larget than the finalsize.
            VerifyScrollData(finalSize);

            this._ItemPanel.InvalidateArrange();
            this._MasterPanel.InvalidateArrange();

            // When compute-engine visibility changes, arrangement stops and a new measure is
            // requested, so children are not arranged with stale sizes.
            if (this._ItemPanel.CalculateComputeEngineVisibility(finalSize) 
                || this._MasterPanel.CalculateComputeEngineVisibility(finalSize))
            {
                this.InvalidateMeasure();
                return finalSize;
            }
            
            // Children are arranged over the whole extent, not the viewport, because page
            // positions are absolute within the scrolled area.
            Rect fullBounds = new Rect(0, 0, this.ExtentWidth, this.ExtentHeight);

            this._ItemPanel.Arrange(fullBounds);
            this._MasterPanel.Arrange(fullBounds);

            if (this.KeepSelectedScrolledInView())
            {
                return finalSize;
            }

            return finalSize;
        }

        /// <summary>
        /// Tests against point for nearest page
        /// </summary>
        /// <param name="point">The point to test.</param>
        /// <returns>The page that is the hit test</returns>
        public int PageHitTest(ref Point point)
        {
            Rect pageRect;
            for (int i = 0; i < _PageRects.Count; i++)
            {
                pageRect = _PageRects[i];
                // A page is hit within PageSpacing of its edge, which covers the gap and the
                // shadow around it.
                pageRect.Inflate(PageSpacing, PageSpacing);
                if (pageRect.Contains(point))
                {
                    // The point is rewritten to coordinates relative to that page's top-left
                    // corner.
                    point.X = point.X - _PageRects[i].X;
                    point.Y = point.Y - _PageRects[i].Y;
                    return i;
                }
            }

            Point center;
            int closestSoFar = -1;
            double closestDistance = double.PositiveInfinity;
            double distanceToPoint;
            // Points outside every page snap to the page whose centre is nearest; with no pages
            // the index stays -1 and the lookup below throws.
            for (int i = 0; i < _PageRects.Count; i++)
            {
                pageRect = _PageRects[i];
                center = new Point(pageRect.X + pageRect.Width / 2, pageRect.Y + pageRect.Height / 2);
                distanceToPoint = Point.Subtract(center, point).LengthSquared;
                if (distanceToPoint < closestDistance)
                {
                    closestDistance = distanceToPoint;
                    closestSoFar = i;
                }
            }

            point.X = point.X - _PageRects[closestSoFar].X;
            point.Y = point.Y - _PageRects[closestSoFar].Y;
            return closestSoFar;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance should freeze to render or export.
        /// </summary>
        /// <value>
        ///   <c>true</c> if number of pages should be frozen to render; otherwise, <c>false</c>.
        /// </value>
        public bool FreezeNumberOfPagesToRender
        {
            get 
            {
                return this._LastPageIndexToRender != null;
            }
            set
            {
                if (_LastPageIndexToRender.HasValue == value)
                {
                    return;
                }
                if (value)
                {
                    // Freezing stores the current page count, one more than the last index, so the
                    // measure lays out one extra page, which OnRender draws faded.
                    _LastPageIndexToRender = _PageRects.Count;
                }
                else
                {
                    _LastPageIndexToRender = null;
                }
            }
        }

        /// <summary>
        /// Helper for laying out pages.
        /// </summary>
        /// <param name="pageIndex">The _Page index.</param>
        /// <param name="availSize">Size of the available.</param>
        /// <param name="nextPageRect">The next _Page rect.</param>
        /// <returns>A page rectangle.</returns>
        private Rect MakePages(int pageIndex, Size availSize, Rect nextPageRect)
        {
            // Pages fill left to right with two spacings between them and wrap to a new row once
            // the next page would reach the available width.
            for(int i = _PageRects.Count; i <= pageIndex; i++)
            {
                _PageRects.Add(nextPageRect);

                nextPageRect.X += nextPageRect.Width + (PageSpacing * 2);

                if (nextPageRect.X + nextPageRect.Width >= availSize.Width)
                {
                    nextPageRect.X = PageSpacing;
                    nextPageRect.Y += nextPageRect.Height + (PageSpacing * 2);
                }
            }

            return nextPageRect;
        }
        #endregion
        #region Rendering
        /// <summary>
        /// Receives <see cref="DrawingContext">DrawCing Contexts</see> when rendered.
        /// </summary>
        /// <param name="dc">The drawing context.</param>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (this.SheetParent == null)
            {
                return;
            }

            ReportSheet sheetModel = _ReportParent.Presenter.Sheet;
            double leftMargin = SheetParent.Presenter.NominalValueToUnits(sheetModel.LeftMargin);
            double topMargin = SheetParent.Presenter.NominalValueToUnits(sheetModel.TopMargin);
            double rightMargin = SheetParent.Presenter.NominalValueToUnits(sheetModel.RightMargin);
            double bottomMargin = SheetParent.Presenter.NominalValueToUnits(sheetModel.BottomMargin);
            bool grid = sheetModel.ShowGrid;

            if (grid)
            {
                CreateGridVisual(this.SheetParent.Presenter.NominalValueToUnits(SheetItemPanel.GridSize));
            }

            Pen thinPen = new Pen(Brushes.Black, 1);
            Pen thinDashedPen = new Pen(Brushes.DarkGray, 1);
            thinDashedPen.DashStyle = DashStyles.Dash;

            // The half-unit shift aligns one-unit lines to pixel centres, and the scroll offsets
            // move the drawing with the scroll position.
            dc.PushTransform(new TranslateTransform(-.5 - this.HorizontalOffset, -.5 - this.VerticalOffset));

            for (int i = 0; i < _PageRects.Count; i++)
            {
                // The page at the frozen index is drawn at quarter opacity; PushOpacity must be
                // matched by the Pop below.
                if (_LastPageIndexToRender != null
                    && _LastPageIndexToRender == i)
                {
                    dc.PushOpacity(.25);
                }

                //shadow
                Rect r = _PageRects[i];
                Rect r2 = r;
                // The shadow is the page rectangle offset by PageSpacing, drawn before the page so
                // the page covers it.
                r2.Offset(PageSpacing, PageSpacing);
                dc.DrawRectangle(Brushes.DarkGray, null, r2);

                // The page fill is drawn at the page's origin so the tiled grid starts at each
                // page's corner, not at the panel's origin.
                dc.PushTransform(new TranslateTransform(r.X - .5, r.Y - .5));
                dc.DrawRectangle(grid ? (Brush)_GridBrush : (Brush)Brushes.White, null, new Rect(0, 0, r.Width + .5, r.Height + .5));
                dc.Pop();

                //margins
                dc.DrawLine(thinDashedPen, new Point(r.Left + leftMargin, r.Top), new Point(r.Left + leftMargin, r.Bottom));
                dc.DrawLine(thinDashedPen, new Point(r.Left, r.Top + topMargin), new Point(r.Right, r.Top + topMargin));
                dc.DrawLine(thinDashedPen, new Point(r.Right - rightMargin, r.Top), new Point(r.Right - rightMargin, r.Bottom));
                dc.DrawLine(thinDashedPen, new Point(r.Left, r.Bottom - bottomMargin), new Point(r.Right, r.Bottom - bottomMargin));

                dc.DrawRectangle(null, thinPen, r);

                if (_LastPageIndexToRender != null
                    && _LastPageIndexToRender == i)
                {
                    dc.Pop();
                }

            }

            dc.Pop();
        }
        #endregion
    }
}
