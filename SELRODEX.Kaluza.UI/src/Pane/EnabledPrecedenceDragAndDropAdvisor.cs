/*
 * Handles drag-and-drop reordering inside the enabled list of the color precedence view, acting as
 * both drag source and drop target for the same list box. The constructor registers it with
 * DragDropManager, and Detach unregisters it. At drag start, feedback text is built from the
 * selected gate names. While the pointer is over the list, DropTargetMessageLoop records the
 * pointer position and recomputes the insertion index, DropVisualLocation places the insertion
 * marker from that index, and a timer scrolls when the pointer is beyond the list's edges. On
 * drop, the presenter moves the named gates to the index, and DragFinished resets it to -1.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;

namespace SELRODEX.Kaluza.UI.Pane
{
    class EnabledPrecedenceDragAndDropAdvisor : IDragSourceAdvisor, IDropTargetAdvisor
    {
        #region Private Members

        ColorPrecedencePresenter Presenter;
        DispatcherTimer _ScrollTimer;
        const int Threshold = 150;
        const int ScrollMultiplier = 20;
        UIElement _DragVisual;
        /// <summary>
        /// Row index where a drop would insert the gates; -1 when no drop position has been
        /// computed. DropTargetMessageLoop rewrites it on every pass.
        /// </summary>
        int _DropAtIndex = -1;
        ListBox _EnabledListBox;
        InsertionMarker _InsertionMarker;
        /// <summary>
        /// Pointer position relative to the list box, refreshed in DropTargetMessageLoop;
        /// ScrollTimerTick reads it to choose scroll direction and amount.
        /// </summary>
        Point _DragVisualLocation;
        #endregion // Private Members

        #region Constructors
        public EnabledPrecedenceDragAndDropAdvisor(ColorPrecedencePresenter presenter, ColorPrecedenceView view)
        {
            Presenter = presenter;
            
            _EnabledListBox = view.EnabledList;

            // The marker's width callback ignores its argument and returns the viewport width of
            // the list box's inner ScrollViewer, so the line spans the visible content area.
            Func<double, double> AccessorFunc = w =>
            {
                ScrollViewer scrollViewer = VisualTreeUtilities.FindVisualChild<ScrollViewer>(_EnabledListBox);
                return scrollViewer.ViewportWidth;
            };

            _InsertionMarker = new InsertionMarker(_EnabledListBox, AccessorFunc);

            // Ticks every 50 ms between OnDragEnter and OnDragLeave.
            _ScrollTimer = new DispatcherTimer();
            _ScrollTimer.Interval = TimeSpan.FromMilliseconds(50);
            _ScrollTimer.Tick += new EventHandler(ScrollTimerTick);

            DragDropManager.RegisterDragSourceAdvisor(_EnabledListBox, this);
            DragDropManager.RegisterDropTargetAdvisor(_EnabledListBox, this);
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Drops the references to the list box and presenter, so the advisor must not be used
        /// after this call; most members dereference the list box.
        /// </summary>
        public void Detach()
        {
            DragDropManager.UnregisterDragSourceAdvisor(_EnabledListBox);
            DragDropManager.UnregisterDropTargetAdvisor(_EnabledListBox);

            _EnabledListBox = null;
            Presenter = null;
        }

        public bool IsDraggable(DependencyObject dragged)
        {
            return ColorPrecedenceDragDropCommon.IsDraggable(dragged, _EnabledListBox);
        }

        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Move; }
        }

        public DataObject GetDataObject(DependencyObject dragged)
        {
            return ColorPrecedenceDragDropCommon.GetDataObject(dragged, _EnabledListBox);
        }

        public void DragStarting(DependencyObject dragged, IDataObject dragObject, Point startPoint)
        {
            // Feedback lists the names of all selected gates, not only the item under the pointer.
            var names = new System.Collections.ObjectModel.Collection<string>();
            foreach (ObservableGate gate in _EnabledListBox.SelectedItems)
            {
                names.Add(gate.Name);
            }
            _DragVisual = ColorPrecedenceDragDropCommon.MakeDragFeedbackText(names);
        }

        public void DragFinished(DependencyObject dragged, DragDropEffects finalEffects)
        {
            _DropAtIndex = -1;
        }

        public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info)
        {
            return ColorPrecedenceDragDropCommon.IsValidDragData(info, AdornerLayerSource, Threshold);
        }

        public void OnDropCompleted(IDragDropManagerEventInfo info)
        {
            GateDragData dragData = info.Data.GetData(typeof(GateDragData)) as GateDragData;

            // Moves the dragged gates by name to the index last computed by DropTargetMessageLoop.
            Presenter.MoveGatesToIndex(dragData.Names, _DropAtIndex);
        }

        public Visual DragVisualFeedback
        {
            get
            {
                return _DragVisual;
            }
        }

        public Visual DropVisualFeedback
        {
            get
            {
                return _InsertionMarker;
            }
        }
        
        public Point DragVisualLocation
        {
            get
            {
                return _DragVisualLocation;
            }
        }
        
        public Point DropVisualLocation
        {
            get
            {
                // Clamps the index to one past the last row. Index 0 or less puts the marker at
                // the list's top-left. Otherwise it goes at the bottom edge of the row before the
                // index, with Y held between 0 and the list's height.
                if (_DropAtIndex > _EnabledListBox.Items.Count)
                {
                    _DropAtIndex = _EnabledListBox.Items.Count;
                }

                if (_DropAtIndex <= 0)
                {
                    return AdornerLayerSource.TranslatePoint(new Point(0, 0),
                        AdornerLayerSource);
                }

                ListBoxItem previousItem =
                _EnabledListBox.ItemContainerGenerator.ContainerFromIndex(_DropAtIndex - 1)
                as ListBoxItem;

                Point location = previousItem.TranslatePoint(
                    new Point(0, previousItem.RenderSize.Height), AdornerLayerSource);

                location.Y = Math.Min(Math.Max(0, location.Y),
                    AdornerLayerSource.RenderSize.Height);

                return location;
            }
        }

        public UIElement AdornerLayerSource
        {
            get
            {
                return _EnabledListBox;
            }
        }

        public void OnDragEnter(IDragDropManagerEventInfo info)
        {
            if (!info.Data.GetDataPresent(typeof(GateDragData))) return;
            _ScrollTimer.Start();
            GateDragData dragData = info.Data.GetData(typeof(GateDragData)) as GateDragData;
            
            // Rebuilds the feedback from the dragged data's own names, which also covers drags
            // that did not start in this list.
            _DragVisual = ColorPrecedenceDragDropCommon.MakeDragFeedbackText(dragData.Names);
        }

        public void OnDragLeave(IDragDropManagerEventInfo info)
        {
            _ScrollTimer.Stop();
        }

        public void DropTargetMessageLoop(IDragDropManagerEventInfo info)
        {
            // Walks the rows top to bottom, stepping the index past each row the pointer is below
            // and returning at the first row where the drop belongs. Reaching the end leaves the
            // index at Items.Count.
            _DragVisualLocation = _EnabledListBox.PointFromScreen(MousePosition.CurrentScreenPoint);

            _DropAtIndex = 0;
            bool realizedSeen = false;

            foreach (ObservableGate gate in _EnabledListBox.Items)
            {
                ListBoxItem item = _EnabledListBox.ItemContainerGenerator.ContainerFromItem(gate)
                    as ListBoxItem;

                // Rows without a container are virtualized: those before the visible rows are
                // passed, those after them end the count.
                if (item == null)
                {
                    if (realizedSeen)
                    {
                        return;
                    }
                    _DropAtIndex++;
                    continue;
                }
                realizedSeen = true;

                Point pointAtBottom =
                    item.TranslatePoint(new Point(0, item.RenderSize.Height), _EnabledListBox);

                // A row whose bottom lies past the list's bottom edge is not fully visible, so the
                // drop lands before it.
                if (pointAtBottom.Y > _EnabledListBox.RenderSize.Height)
                {
                    return;
                }

                Point pointAtTop = item.TranslatePoint(new Point(0, 0), _EnabledListBox);

                // Rows whose top is at or above the list's top edge are passed whatever the
                // pointer does. For the others, a pointer in the upper half stops before the row.
                // Example: with five fully visible rows and the pointer in the upper half of row
                // 4, rows 0 to 3 are passed, giving index 4.
                if (pointAtTop.Y > 0)
                {
                    Point position = info.GetPosition(item);

                    if (position.Y < item.ActualHeight / 2)
                    {
                        return;
                    }
                }

                _DropAtIndex++;
            }
        }

        /// <summary>
        /// Each tick scrolls one line per started 20 pixels the pointer is beyond the top or bottom
        /// edge. Example: a pointer 45 pixels above the top gives Ceiling(45 / 20) = 3 LineUp calls
        /// every 50 ms.
        /// </summary>
        void ScrollTimerTick(object sender, EventArgs e)
        {
            ScrollViewer scrollViewer = VisualTreeUtilities.FindVisualChild<ScrollViewer>(_EnabledListBox);

            if (_DragVisualLocation.Y < 0)
            {
                // User is dragging above the ListBox.

                int ScrollAmount = (int)Math.Ceiling(-_DragVisualLocation.Y / ScrollMultiplier);

                for (int i = 0; i < ScrollAmount; i++) scrollViewer.LineUp();
            }
            else if (_DragVisualLocation.Y > scrollViewer.RenderSize.Height)
            {
                // User is dragging below the ListBox.

                int ScrollAmount = (int)Math.Ceiling(
                    (_DragVisualLocation.Y - scrollViewer.RenderSize.Height) / ScrollMultiplier);

                for (int i = 0; i < ScrollAmount; i++) scrollViewer.LineDown();
            }
        }
        #endregion // Methods
    }
}
