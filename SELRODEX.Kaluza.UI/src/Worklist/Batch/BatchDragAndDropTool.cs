/*
 * Adds drag-and-drop to the batch input list: rows can be dragged to reorder them, and files
 * dragged in from outside are inserted into the list. The tool registers itself as both drag
 * source and drop target advisor on the list's VirtualizingStackPanel, waiting for the list's
 * Loaded event if the view is not yet visible. While a drag is over the list,
 * DropTargetMessageLoop repeatedly works out a DropState (insert index plus marker type),
 * scrolling when the cursor is over the header or below the rows. ApplyDropVisuals then positions
 * the InsertionMarker from that state. OnDragEnter stores the dragged payload in info.Tag, and
 * OnDropCompleted uses it with the last DropState to insert files or move rows, then clears the
 * tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Worklist.Batch
{
    public class BatchDragAndDropTool : BaseTool, IDragSourceAdvisor, IDropTargetAdvisor
    {
        /// <summary>
        /// Result of the latest DropTargetMessageLoop pass. OnDropCompleted reads its InsertIndex,
        /// so it must have been computed at least once before a drop.
        /// </summary>
        private DropState State;
        /// <summary>
        /// Read by the length function passed to InsertionMarker; false gives the marker zero
        /// length, which is how ClearDropVisuals hides it.
        /// </summary>
        private bool ShowInsertionMarker;
        private InsertionMarker InsertionMarker;
        private Point InsertionMarkerPoint;

        /// <summary>
        /// Feedback text created on each drag enter, with a description based on the dragged item
        /// count.
        /// </summary>
        private DragFeedbackText DragAdorner;
        private Point DragAdornerPoint;

        public BatchDragAndDropTool(BatchView view)
            : this(view, true)
        {
        }

        private BatchDragAndDropTool(BatchView view, bool register)
            : base(view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            if (view.BatchInputListView == null)
                throw new ArgumentException("batch input list view is null", "view");

            // When the view is already visible, the stack panel is looked up right away; otherwise
            // registration waits for the list's Loaded event.
            if (register)
            {
                if (View.IsVisible)
                {
                    RegisterAdvisors();
                }
                else
                {
                    View.BatchInputListView.Loaded += ViewGrid_Loaded;
                }
            }

            // Supplies the marker's length: zero while hidden, otherwise the width of the list's
            // DockPanel, falling back to the width argument if no DockPanel is found.
            Func<double, double> getLength = (double w) =>
                {
                    if (!ShowInsertionMarker)
                        return 0d;

                    var dockPanel = VisualTreeUtilities.FindVisualChild<DockPanel>(view.BatchInputListView);

                    if (dockPanel != null)
                        return dockPanel.ActualWidth;

                    return w;
                };

            InsertionMarker = new InsertionMarker(View.BatchInputListView, getLength);
        }

        /// <summary>
        /// Unsubscribes only after registration succeeds, so a later Loaded event retries if the
        /// VirtualizingStackPanel was not yet in the visual tree.
        /// </summary>
        private void ViewGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (RegisterAdvisors())
                View.BatchInputListView.Loaded -= ViewGrid_Loaded;
        }

        /// <summary>
        /// Returns false and registers nothing when the list has no VirtualizingStackPanel yet.
        /// </summary>
        private bool RegisterAdvisors()
        {
            VirtualizingStackPanel stackPanel = VisualTreeUtilities.FindVisualChild<VirtualizingStackPanel>(View.BatchInputListView);

            if (stackPanel != null)
            {
                DragDropManager.RegisterDragSourceAdvisor(stackPanel, this);
                DragDropManager.RegisterDropTargetAdvisor(stackPanel, this);

                return true;
            }

            return false;
        }

        public new BatchView View
        {
            get { return base.View as BatchView; }
        }

        #region IDragSourceAdvisor

        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Move; }
        }

        /// <summary>
        /// Returns null when nothing is selected. Otherwise it packs the selected entries'
        /// positions in the presenter's list, found by UniqueId, into a BatchDragData. The data is
        /// stored under the type's full name, which is the format name that
        /// GetDataPresent(typeof(BatchDragData)) looks for.
        /// </summary>
        public DataObject GetDataObject(DependencyObject dragged)
        {
            if (View.BatchInputListView.SelectedItems.Count == 0)
                return null;

            List<int> indexes = new List<int>();

            foreach (BatchEntryWrapper bew in View.BatchInputListView.SelectedItems)
            {
                indexes.Add(FindIndex(bew.Entry.UniqueId));
            }

            return new DataObject(typeof(BatchDragData).FullName, new BatchDragData(indexes));
        }

        public void DragStarting(DependencyObject dragged, System.Windows.IDataObject dragObject, Point startPoint)
        {
        }

        public void DragFinished(DependencyObject dragged, DragDropEffects finalEffects)
        {
            ClearDropVisuals();
        }

        /// <summary>
        /// Only rows of entries that are not Processed can start a drag, and a press outside any
        /// MultiselectListViewItem cannot.
        /// </summary>
        public bool IsDraggable(DependencyObject dragged)
        {
            if (dragged == null)
                throw new ArgumentNullException("dragged");

            var listViewItem = VisualTreeUtilities.FindVisualParent<MultiselectListViewItem>(dragged);

            if (listViewItem != null)
            {
                var bew = listViewItem.DataContext as BatchEntryWrapper;
                return bew.ProcessedState != ProcessedState.Processed;
            }

            return false;
        }
        #endregion

        #region IDropTargetAdvisor

        /// <summary>
        /// Nothing may be dropped when there is no data, when the batch is complete or when the
        /// cursor is over an application dialog. Files from outside are copied unless the list is
        /// at its maximum size. BatchDragData is moved only while DragDropManager reports a drag in
        /// progress, and any other format is refused.
        /// </summary>
        public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            if (info.Data == null)
                return DragDropEffects.None;

            // No dropping when the batch is complete.
            if (View.Presenter.BatchActivityState == BatchActivityState.Complete)
                return DragDropEffects.None;

            // No dropping over an application dialog.
            if (DragAndDropUtilities.IsDraggingOverApplicationDialog(info))
                return DragDropEffects.None;

            if (info.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Dragging files from Explorer.
                if (View.Presenter.BatchInputList.Count == Constants.MaximumBatchInputListCount)
                    return DragDropEffects.None;

                return DragDropEffects.Copy;
            }
            else if (info.Data.GetDataPresent(typeof(BatchDragData)))
            {
                // Dragging batch files within the list.
                if (DragDropManager.IsDragging)
                    return DragDropEffects.Move;

                return DragDropEffects.None;
            }

            return DragDropEffects.None;
        }

        /// <summary>
        /// When the view is hidden, the nearest BaseView logical ancestor hosts the adorners
        /// instead.
        /// </summary>
        public UIElement AdornerLayerSource
        {
            get
            {
                if (!View.IsVisible)
                {
                    return LogicalTreeUtilities.FindLogicalParent<BaseView>(View.Parent);
                }

                return View;
            }
        }

        public Visual DragVisualFeedback
        {
            get { return DragAdorner; }
        }

        public Visual DropVisualFeedback
        {
            get { return InsertionMarker; }
        }

        public Point DragVisualLocation
        {
            get { return DragAdornerPoint; }
        }

        public Point DropVisualLocation
        {
            get { return InsertionMarkerPoint; }
        }

        /// <summary>
        /// Sets up each drag only once: a non-null Tag means the payload was already captured. For
        /// files or BatchDragData it creates the feedback text, with a singular message for one
        /// item and a formatted count otherwise. It then stores the payload in Tag for
        /// OnDropCompleted.
        /// </summary>
        public void OnDragEnter(IDragDropManagerEventInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            if (info.Tag != null)
                return;

            if (info.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] draggedFiles = info.Data.GetData(DataFormats.FileDrop) as string[];

                if (draggedFiles != null)
                {
                    DragAdorner = new DragFeedbackText();

                    if (draggedFiles.Length == 1)
                    {
                        DragAdorner.Description = BatchResources.Batch_DraggingOneFileAdorner;
                    }
                    else
                    {
                        DragAdorner.Description = String.Format(CultureInfo.CurrentCulture,
                            BatchResources.Batch_DraggingFilesAdorner, draggedFiles.Length);
                    }

                    info.Tag = draggedFiles;
                    return;
                }
            }
            else if (info.Data.GetDataPresent(typeof(BatchDragData)))
            {
                BatchDragData data = info.Data.GetData(typeof(BatchDragData).FullName) as BatchDragData;

                if (data != null)
                {
                    DragAdorner = new DragFeedbackText();
                    int count = data.Indexes.Count;

                    if (count == 1)
                        DragAdorner.Description = BatchResources.Batch_DraggingOneBatchEntryAdorner;
                    else
                    {
                        DragAdorner.Description = String.Format(CultureInfo.CurrentCulture,
                            BatchResources.Batch_DraggingBatchEntriesAdorner, count);
                    }

                    info.Tag = data;
                }
            }
        }

        public void OnDragLeave(IDragDropManagerEventInfo info)
        {
            ClearDropVisuals();
        }

        /// <summary>
        /// Inserts the dropped files, or moves the dragged rows, at the last computed
        /// State.InsertIndex. The finally block clears Tag whether or not the action succeeds, so
        /// the next OnDragEnter captures a fresh payload.
        /// </summary>
        public void OnDropCompleted(IDragDropManagerEventInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            // info.Tag may be either an array of strings (dropped files) or
            // a list of batch indexes that are being dragged within the list.
            string[] draggedFiles = info.Tag as string[];
            BatchDragData data = info.Tag as BatchDragData;

            try
            {
                if (draggedFiles != null)
                {
                    OpenDataSetsForProcessingAction.ExecuteInsertIntoBatchInputList(
                        View.Presenter, draggedFiles, State.InsertIndex, WorklistView.DisplayFileOpenErrors, BatchView.DisplayBatchInputLimitReached);
                }
                else if (data != null)
                {
                    MoveAction.Execute(View.Presenter, data.Indexes, State.InsertIndex);
                }
            }
            catch (Exception ex)
            {
                // Rethrow the exception on the UI thread.
                Action<Exception> guiEx = e => { throw new TargetInvocationException(e); };
                // The exception is wrapped in a TargetInvocationException and thrown from a
                // delegate invoked on the application dispatcher.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, guiEx, ex);
            }
            finally
            {
                info.Tag = null;
            }
        }

        /// <summary>
        /// Called repeatedly during a drag. It places the drag feedback 20 units right of and below
        /// the cursor, hides the marker, computes a new State and redraws the marker from it.
        /// </summary>
        public void DropTargetMessageLoop(IDragDropManagerEventInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            DragAdornerPoint = Point.Add(info.GetPosition(AdornerLayerSource), new Vector(20, 20));

            ClearDropVisuals();

            int listCounnt = View.Presenter.BatchInputList.Count;

            int firstProcessingIndex;

            // A CurrentEntryIndex of -1 is treated as nothing processing, so the first allowed
            // insertion position is 0; otherwise it is StartCurrentEntryIndex.
            if (View.Presenter.CurrentEntryIndex == -1)
                firstProcessingIndex = 0;
            else
                firstProcessingIndex = View.Presenter.StartCurrentEntryIndex;

            if (View.IsVisible)
            {
                GridViewColumnHeader header = VisualTreeUtilities.FindVisualChild<GridViewColumnHeader>(View.BatchInputListView);
                DockPanel dockPanel = VisualTreeUtilities.FindVisualChild<DockPanel>(View.BatchInputListView);

                Point dockPanelPoint = info.GetPosition(dockPanel);

                double width = dockPanel.ActualWidth;
                double height = dockPanel.ActualHeight;

              // Within the dock panel's width, a cursor above the header's bottom scrolls up, one
              // below the panel scrolls down, and one over the rows is hit-tested. Outside that
              // width the drop goes to the end of the list with the page-down triangles shown.
              if (0 <= dockPanelPoint.X && dockPanelPoint.X <= width)
                {
                    if (dockPanelPoint.Y < header.ActualHeight)
                    {
                        State = GetDropStateAfterScroll(true);
                    }
                    else if (dockPanelPoint.Y > height)
                    {
                        State = GetDropStateAfterScroll(false);
                    }
                    else
                    {
                        // dockPanel is child of gridView.
                        var element = View.BatchInputListView.InputHitTest(info.GetPosition(View.BatchInputListView)) as FrameworkElement;

                        var listViewItem = VisualTreeUtilities.FindVisualParent<MultiselectListViewItem>(element);

                        // Hovering over empty space below the rows appends at the end.
                        if (listViewItem == null)
                        {
                            State = new DropState(listCounnt, InsertType.Standard);
                        }
                        else
                        {
                            var bew = listViewItem.DataContext as BatchEntryWrapper;

                            // Dropping on a processed row is redirected to firstProcessingIndex.
                            if (bew.ProcessedState == ProcessedState.Processed)
                            {
                                State = new DropState(firstProcessingIndex, InsertType.Standard);
                            }
                            else
                            {
                                //
                                // Computes the drop zone within the list item; either A or B where A corresponds to insertion of 
                                // where the drop occurred, and B corresponds to the element's next index.
                                //

                                int dragTargetIndex = View.BatchInputListView.ItemContainerGenerator.IndexFromContainer(listViewItem);
                                // Example: for a row 20 high at list index 3, a cursor 8 from its
                                // top is in zone A and inserts at 3, while a cursor 12 from its
                                // top is in zone B and inserts at 4.
                                DropZone dropZone = GetDropZone(listViewItem.ActualHeight, info.GetPosition(listViewItem));

                                State = new DropState(dragTargetIndex + (dropZone == DropZone.A ? 0 : 1), InsertType.Standard);
                            }
                        }        
                    }
                }
                else
                {
                    State = new DropState(listCounnt, InsertType.End);
                }
            }
            else
            {
                // A hidden view appends at the end and shows no marker, since ApplyDropVisuals
                // returns early.
                State = new DropState(listCounnt, InsertType.Standard);
            }

            ApplyDropVisuals();
        }

        /// <summary>
        /// Scrolls the list by one line and returns where to insert; an empty list gives 0 without
        /// scrolling. Scrolling up normally inserts at the first realized row's index. If the
        /// presenter reports that index as before or within the processing entry, the insert is
        /// clamped to StartCurrentEntryIndex and the list scrolls only when that row is within 2 of
        /// it; for example, first row 5 and start 4 scrolls and inserts at 4. Scrolling down
        /// inserts after the last realized row.
        /// </summary>
        private DropState GetDropStateAfterScroll(bool lineup)
        {
            var stackPanel = VisualTreeUtilities.FindVisualChild<VirtualizingStackPanel>(View.BatchInputListView);
            var count = View.Presenter.BatchInputList.Count;

            if (count == 0)
            {
                return new DropState(count, InsertType.Standard);
            }

            if (lineup)
            {
                count = GetIndexFromChild(stackPanel.Children[0]);

                if (View.Presenter.IsBeforeOrWithinProcessingEntry(count))
                {
                    if (Math.Abs(count - View.Presenter.StartCurrentEntryIndex) <= 2)
                        stackPanel.LineUp();

                    count = View.Presenter.StartCurrentEntryIndex;
                }
                else
                {
                    stackPanel.LineUp();
                }
            }
            else
            {
                count = GetIndexFromChild(stackPanel.Children[stackPanel.Children.Count - 1]) + 1;
                stackPanel.LineDown();
            }

            return new DropState(count, InsertType.Standard);
        }

        /// <summary>
        /// Hides the marker by zeroing its length and moving it to DragAndDropUtilities.EmptyPoint,
        /// then redraws it.
        /// </summary>
        private void ClearDropVisuals()
        {
            ShowInsertionMarker = false;
            InsertionMarkerPoint = DragAndDropUtilities.EmptyPoint;
            InsertionMarker.InvalidateVisual();
        }

        /// <summary>
        /// Positions the insertion marker for State. point is the y of the first row's top: the
        /// DockPanel's offset, plus the list's offset, plus the header height, plus 1.
        /// </summary>
        private void ApplyDropVisuals()
        {
            if (!View.IsVisible)
                return;

            var dockPanelOffset = VisualTreeHelper.GetOffset(VisualTreeUtilities.FindVisualParent<DockPanel>(View.BatchInputListView));
            var headerDockPanelOffset = VisualTreeHelper.GetOffset(View.BatchInputListView);
            var header = VisualTreeUtilities.FindVisualChild<GridViewColumnHeader>(View.BatchInputListView);
            var stackPanel = VisualTreeUtilities.FindVisualChild<VirtualizingStackPanel>(View.BatchInputListView);

            var point = dockPanelOffset.Y + headerDockPanelOffset.Y + header.ActualHeight + 1;

            var listViewItem = View.BatchInputListView.ItemContainerGenerator.ContainerFromIndex(State.InsertIndex) as MultiselectListViewItem;

            // No container exists when the insert index is at the list end or the row is not
            // realized. Index 0 then draws at the top of the rows, and any other index below the
            // stack panel's full desired height.
            if (listViewItem == null)
            {
                if (State.InsertIndex == 0)
                {
                    InsertionMarkerPoint = new Point(0, point);
                }
                else
                {
                    InsertionMarkerPoint = new Point(0, point + stackPanel.DesiredSize.Height);
                }
            }
            else
            {
                // The row's top relative to the stack panel becomes negative once the row scrolls
                // above view, and the marker is clamped to point. For example, with point 30 and
                // p.Y -20 the marker is drawn at 30 rather than 10.
                var p = listViewItem.TranslatePoint(DragAndDropUtilities.EmptyPoint, stackPanel);
                var nextY = point + p.Y;

                InsertionMarkerPoint = new Point(0, nextY < point ? point : nextY);
            }

            ShowInsertionMarker = true;

            // Standard shows no triangles, End shows page-down triangles and Home shows page-up
            // triangles.
            if (State.InsertType == InsertType.Standard)
            {
                InsertionMarker.ShowPageDownTriangles = false;
                InsertionMarker.ShowPageUpTriangles = false;
            }
            else if (State.InsertType == InsertType.End)
            {
                InsertionMarker.ShowPageDownTriangles = true;
                InsertionMarker.ShowPageUpTriangles = false;
            }
            else if (State.InsertType == InsertType.Home)
            {
                InsertionMarker.ShowPageDownTriangles = false;
                InsertionMarker.ShowPageUpTriangles = true;
            }

            InsertionMarker.InvalidateVisual();
        }
        #endregion

        /// <summary>
        /// Maps a realized row container to its list position through its BatchEntryWrapper's
        /// UniqueId.
        /// </summary>
        private int GetIndexFromChild(UIElement element)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;
            BatchEntryWrapper bew = frameworkElement.DataContext as BatchEntryWrapper;
            return FindIndex(bew.Entry.UniqueId);
        }

        /// <summary>
        /// Linear search by UniqueId that returns -1 when no entry matches.
        /// </summary>
        private int FindIndex(Guid value)
        {
            for (int i = 0; i < View.Presenter.BatchInputList.Count; ++i)
            {
                if (View.Presenter.BatchInputList[i].Entry.UniqueId == value)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The upper half of the row is zone A and the lower half zone B; a point exactly at the
        /// middle counts as B.
        /// </summary>
        private static DropZone GetDropZone(double height, Point pt)
        {
            double middle = height / 2.0;

            return pt.Y < middle ? DropZone.A : DropZone.B;
        }
    }

    /// <summary>
    /// Immutable pair of where a drop will insert and which marker variant to show.
    /// </summary>
    internal class DropState
    {
        public int InsertIndex { get; private set; }
        public InsertType InsertType { get; private set; }

        public DropState(int insertIndex, InsertType insertType)
        {
            InsertIndex = insertIndex;
            InsertType = insertType;
        }
    }

    /// <summary>
    /// Class containing the indexes of the items being dragged within the batch input list.
    /// </summary>
    [Serializable]
    internal class BatchDragData
    {
        /// <summary>
        /// Positions in the presenter's BatchInputList taken when the drag data is created, used by
        /// MoveAction on drop.
        /// </summary>
        public IList<int> Indexes { get; private set; }

        public BatchDragData(IList<int> draggedIndexes)
        {
            if (draggedIndexes == null)
                throw new ArgumentNullException("draggedIndexes");

            Indexes = draggedIndexes;
        }
    }
}
