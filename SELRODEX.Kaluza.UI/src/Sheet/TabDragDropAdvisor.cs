using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet
{
    /// <include file='SheetCollectionView.xml' path='Documentation/Class[@name="TabDragDropAdvisor"]'/>
    public class TabDragDropAdvisor : IDragSourceAdvisor, IDropTargetAdvisor
    {
        #region private fields

        BaseSheetManagerPresenter _SheetMgrPres;
        SingleSelectionView _SingleSelectionView;
        Canvas _DragVisual;
        ScrollViewer _ScrollViewer;
        StackPanel _StackPanel;
        Polygon _InsertionMarker;
        Point _DragVisualLocation;
        int _DropAtIndex = -1;
        const int Threshold = 150;
        const int ScrollMultiplier = 20;
        DispatcherTimer _ScrollTimer;

        #endregion

        #region Constructor
        public TabDragDropAdvisor(BaseSheetManagerPresenter manager,SingleSelectionView singleView) {
            _SheetMgrPres = manager;
            _SingleSelectionView = singleView;
            // The tab control's template must already be applied. Otherwise FindName finds no
            // "Scroller" part, and this line and the next one fail.
            _ScrollViewer = (ScrollViewer)_SingleSelectionView.SheetTabControl.Template.FindName("Scroller", _SingleSelectionView.SheetTabControl);
            _StackPanel = (StackPanel)_ScrollViewer.Content;
            _InsertionMarker = new Polygon();

            // 3 point insertion marker, like a down facing arrow
            var points = new PointCollection();
            points.Add(new Point(-4, -8));
            points.Add(new Point(0, 0));
            points.Add(new Point(4, -8));
            _InsertionMarker.Points = points;
            _InsertionMarker.Margin = new Thickness(2, 0, 0, 0);
            _InsertionMarker.Fill = Brushes.Black;

            _ScrollTimer = new DispatcherTimer();
            _ScrollTimer.Interval = TimeSpan.FromMilliseconds(50);
            _ScrollTimer.Tick += new EventHandler(ScrollTimerTick);

            // register the scrollviewer as a dragdrop source(for moving the tabitems around) and
            // a drop target (for dropping tabitems from another tabcontrol)
            DragDropManager.RegisterDragSourceAdvisor(_ScrollViewer, this);
            // The same ScrollViewer is both source and target, so tabs can be reordered by
            // dragging within the strip.
            DragDropManager.RegisterDropTargetAdvisor(_ScrollViewer, this);
        } 
        #endregion

        #region Methods 

        public void Detach()
        {
            DragDropManager.UnregisterDragSourceAdvisor(_ScrollViewer);
            DragDropManager.UnregisterDropTargetAdvisor(_ScrollViewer);
            _SheetMgrPres = null;
            _SingleSelectionView = null;
            _ScrollViewer = null;
            _StackPanel = null;
        }
        // only tabitems in this tabcontrol are draggable
        public bool IsDraggable(DependencyObject dragged)
        {
            // Drags can start on any element inside a tab header, such as text or a border, so
            // walk up the tree to the owning TabItem.
            TabItem item = dragged.FindVisualParent<TabItem>();
            return item != null && item.IsDescendantOf(_StackPanel);
        }

        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Move; }
        }


        public DataObject GetDataObject(DependencyObject dragged)
        {
            TextBox finder = dragged.FindVisualParent<TextBox>();

            // dont allow drags to initiate when the mouse is over a textbox that has captured it already
            if (finder != null && finder.IsMouseCaptureWithin)
            {
                return null;
            }

            TabDragData data = new TabDragData();
            TabItem item = dragged.FindVisualParent<TabItem>();
            // The index is the tab's position in the tab control's items, and OnDropCompleted
            // moves the sheet from this position.
            data.Index = _SingleSelectionView.SheetTabControl.ItemContainerGenerator.IndexFromContainer(item);
            return new DataObject(data);
        }

        public void DragStarting(DependencyObject dragged, IDataObject dragObject, Point startPoint)
        {
            TabItem tabItem = dragged.FindVisualParent<TabItem>();

            // This relies on the tab template naming "ContentSite" and the header template naming
            // "TabHeaderBorder". If either name is missing, the cast or the lookup fails.
            ContentPresenter presenter = (ContentPresenter)tabItem.Template.FindName("ContentSite", tabItem);
            Border rectangle = (Border)presenter.ContentTemplate.FindName("TabHeaderBorder", presenter);

            // create a "snapshot" of the tabitem to be used as the drag visual feedback
            _DragVisual = new Canvas();
            _DragVisual.Width = rectangle.RenderSize.Width;
            _DragVisual.Height = rectangle.RenderSize.Height;
            // The VisualBrush draws the live header, so the 0.7-opacity image follows the header's
            // current appearance instead of a frozen copy.
            _DragVisual.Background = new VisualBrush(rectangle) { Opacity = 0.7 };
        }

        public void DragFinished(DependencyObject dragged, DragDropEffects finalEffects)
        {
            // Resetting makes DropVisualLocation return to (0,0) until the next
            // DropTargetMessageLoop pass computes a new index.
            _DropAtIndex = -1; // valid indices are 0..n-1, so -1 is invalid
        }
        public UIElement AdornerLayerSource
        {
            get { return _ScrollViewer; }
        }

        /// <summary>Accepts only tab drag data that is dropped not too far away from the control.</summary>
        public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info)
        {
            if (!info.Data.GetDataPresent(typeof(TabDragData)))
            {
                return DragDropEffects.None;
            }

            // we only want to accept drops that aren't too far away from the actual control
            Point location = info.GetPosition(AdornerLayerSource);
            // This is a 150 px tolerance band around the ScrollViewer. With a width of 600, X from
            // -150 to 750 is accepted, which lets the pointer go past the edges to trigger
            // auto-scroll.
            if (location.X < -Threshold || location.X > AdornerLayerSource.RenderSize.Width + Threshold ||
                location.Y < -Threshold || location.Y > AdornerLayerSource.RenderSize.Height + Threshold)
            {
                return DragDropEffects.None;
            }
            return DragDropEffects.Move;
        }

        public void OnDropCompleted(IDragDropManagerEventInfo info)
        {
            // get the dragged item's index
            TabDragData data = (TabDragData)info.Data.GetData(typeof(TabDragData));
            int sourceIndex = data.Index;

            // figure out where we dropped
            int droppedAtIndex = _DropAtIndex;

            // if we dropped in the same place, ignore the drop
            if (sourceIndex == droppedAtIndex )
            {
                return;
            }

            // move the tab
             _SheetMgrPres.Model.Execute(new MoveSheetAction(new WorklistModelSelection(_SheetMgrPres.CurrentEntry), sourceIndex, droppedAtIndex));
        }

        /// <summary>This method can be used to override the default drag visual feedback.
        /// Any WPF element derived from <see cref="Visual"/> can be returned from this method.</summary>
        public Visual DragVisualFeedback
        {
            get { return _DragVisual; }
        }

        /// <summary>This method can be used to override the default drag insertion point 
        /// feedback, which Microsoft calls a "Drop Target Adorner."  Any WPF element derived 
        /// from <see cref="Visual"/> can be returned from this method.</summary>
        public Visual DropVisualFeedback
        {
            get { return _InsertionMarker; }
        }

        /// <summary>Returns the location where the drag visual feedback should be 
        /// drawn in the adorner's coordinate space.</summary>
        public Point DragVisualLocation
        {
            get { return _DragVisualLocation; }
        }
        /// <summary>Returns the location where the drop visual feedback should be
        /// drawn in the adorner's coordinate space, based on the current index we should
        /// droppoing the item at</summary>
        public Point DropVisualLocation
        {
            get
            {
                if (_DropAtIndex < 0)
                {
                    return new Point(0, 0);
                }
                // An index equal to Children.Count means after the last tab, so the marker goes at
                // that tab's right edge instead.
                if (_DropAtIndex < _StackPanel.Children.Count)
                {
                    return _StackPanel.Children[_DropAtIndex].TranslatePoint(new Point(0, 0), AdornerLayerSource);
                }
                var lastItem = (TabItem)_StackPanel.Children[_StackPanel.Children.Count - 1];
                var point = lastItem.TranslatePoint(new Point(lastItem.ActualWidth, 0), AdornerLayerSource);
                // The stackpanel's actual width can exceed the scrollviewer's render width, 
                // so if this is the last tab we should clip it's point X value to the scrollviewer's render width
                point.X = Math.Min(Math.Max(0, point.X), AdornerLayerSource.RenderSize.Width);
                return point;
            }
        }
        /// <summary>This method is called when a dragged item first enters the target area</summary>
        public void OnDragEnter(IDragDropManagerEventInfo info)
        {
            // Auto-scroll runs only while the drag is over the target. OnDragLeave stops the timer
            // again.
            _ScrollTimer.Start();
        }

        /// <summary>This method is called when a dragged item leaves the target area</summary>
        public void OnDragLeave(IDragDropManagerEventInfo info)
        {
            _ScrollTimer.Stop();
        }

        /// <summary>This method is called continuously while the dragged item is over the drop target area</summary>
        public void DropTargetMessageLoop(IDragDropManagerEventInfo info)
        {
            _DragVisualLocation = info.GetPosition(_ScrollViewer);
            // This is recomputed from zero on every pass, so the result is the number of tabs the
            // pointer has passed, from 0 to the tab count.
            _DropAtIndex = 0;

            // go through all of the tabitems find where to drop the dragged item
            foreach (TabItem tabItem in _StackPanel.Children)
            {
                Point tabLocation = tabItem.TranslatePoint(new Point(tabItem.RenderSize.Width, 0), _ScrollViewer);
                // we passed the scrollviewer so break out
                if (tabLocation.X > _ScrollViewer.RenderSize.Width)
                {
                    // A tab whose right edge is beyond the viewport is not visible, so no
                    // insertion point is offered after it.
                    break;
                }
                tabLocation = tabItem.TranslatePoint(new Point(0, 0), _ScrollViewer);

                // Tabs scrolled off to the left (X <= 0) are always counted as passed, so a drop
                // lands after them.
                if (tabLocation.X > 0)
                {
                    Point location = info.GetPosition(tabItem);
                    // if the drag happens in the...
                    //      1st half: insert before
                    //      2st half: insert after
                    if (location.X < tabItem.ActualWidth / 2)
                    {
                        break;
                    }
                }
                _DropAtIndex++;
            }
        }
        /// <summary>
        /// Ticks come every 50 ms. For each 20 px, or part of 20 px, that the pointer is outside
        /// the viewport, one line is scrolled. At X = -45, Math.Ceiling(45/20) = 3 LineLeft calls,
        /// so dragging farther out scrolls faster.
        /// </summary>
        private void ScrollTimerTick(object sender, EventArgs e)
        {
            // the timer is ticking, that means we should be scrolling...
            // determine which direction to scroll
            if (_DragVisualLocation.X < 0)
            {
                // since we're starting at the left and going right, we need to 
                // figure out how far we actually went over before increasing the .X location
                int maxMultiples = (int)Math.Ceiling((-_DragVisualLocation.X) / ScrollMultiplier);

                // if we were to scroll more than one line, just scroll enough so 
                // that the drop location is visible
                for (int i = 0; i < maxMultiples; i++)
                {
                    _ScrollViewer.LineLeft();
                }
            }
            else if (_DragVisualLocation.X > _ScrollViewer.RenderSize.Width)
            {

                // since we're starting at the right and going left, we need to 
                // figure out how far we actually went over before increasing the .X location
                int maxMultiples = (int)Math.Ceiling((_DragVisualLocation.X - _ScrollViewer.RenderSize.Width) / ScrollMultiplier);

                // if we were to scroll more than one line, just scroll enough so 
                // that the drop location is visible
                for (int i = 0; i < maxMultiples; i++)
                {
                    _ScrollViewer.LineRight();
                }
            }
        }
        #endregion
        #region supporting types
        internal class TabDragData
        {
            public int Index { get; set; }
        }


        #endregion
    }
}
