namespace SELRODEX.Kaluza.UI.Worklist
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
    using SELRODEX.Kaluza.UI.Properties;
    using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
    using DataGridColumnHeadersPresenter = Microsoft.Windows.Controls.DataGridColumnHeadersPresenter;
    using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
    using DataGridRowsPresenter = Microsoft.Windows.Controls.DataGridRowsPresenter;

    /// <summary>
    /// A tool for manipulating the WorklistView through drag and drop.
    /// </summary>
    public class DragAndDropTool : BaseTool, IDragSourceAdvisor, IDropTargetAdvisor
    {
        /// <summary>
        /// The current drop state.
        /// </summary>
        private DropState State;

        /// <summary>
        /// Whether or not to show the insertion marker.
        /// </summary>
        private bool ShowInsertionMarker = false;

        /// <summary>
        /// The insertion marker.
        /// </summary>
        private InsertionMarker InsertionMarker;

        /// <summary>
        /// The location of the insertion marker.
        /// </summary>
        private Point InsertionMarkerPoint;

        /// <summary>
        /// The drag advorner.
        /// </summary>
        private DragFeedbackText DragAdorner;

        /// <summary>
        /// The location of the drag adorner.
        /// </summary>
        private Point DragAdornerPoint;

        /// <summary>
        /// This member is set when an asynchronous load has be queued but
        /// not been completed yet.
        /// </summary>
        private bool IsCompletedPending = false;

        /// <summary>
        /// An empty <see cref="Point"/>.
        /// </summary>
        private readonly Point EmptyPoint = new Point(0, 0);

        /// <summary>
        /// Initializes a new instance of the <see cref="DragAndDropTool" /> class.
        /// </summary>
        /// <param name="view">The <see cref="WorklistView" /> that owns the <see cref="DragAndDropTool" />.</param>
        public DragAndDropTool(WorklistView view)
            : this(view, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DragAndDropTool" /> class.
        /// </summary>
        /// <param name="view">The <see cref="WorklistView" /> that owns the <see cref="DragAndDropTool" />.</param>
        /// <param name="register">Whether or not to register the view for drag and drop.</param>
        /// <exception cref="ArgumentNullException">If <paramref name="view" /> is null.</exception>
        /// <exception cref="ArgumentException">If the <see cref="WorklistView.AnalysisListGrid" /> property on <paramref name="view" /> is null.</exception>
        private DragAndDropTool(WorklistView view, bool register)
            : base(view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            if (view.AnalysisListGrid == null)
            {
                throw new ArgumentException("Invalid parameter");
            }

            // When the rows presenter does not exist yet, registration is deferred until the
            // grid's Loaded event, because the advisors attach to that presenter.
            if (register)
            {
                if (View.IsVisible)
                {
                    RegisterAdvisors();
                }
                else
                {
                    View.AnalysisListGrid.Loaded += new RoutedEventHandler(ViewAnalysisListGrid_Loaded);
                }
            }

            // Decides the marker width. It is zero when the marker is hidden, the combined width
            // of the first two columns for a container child insert, and otherwise the width of
            // the rows presenter, falling back to the width it was given.
            Func<double, double> sizeFunc = w =>
                {
                    if (!ShowInsertionMarker)
                    {
                        return 0;
                    }

                    if (State != null && State.IsContainerState)
                    {
                        return view.AnalysisListGrid.Columns[0].ActualWidth + view.AnalysisListGrid.Columns[1].ActualWidth;
                    }

                    DataGridRowsPresenter presenter = VisualTreeUtilities.FindVisualChild<DataGridRowsPresenter>(view.AnalysisListGrid);
                    if (presenter != null)
                    {
                        return presenter.ActualWidth;
                    }

                    return w;
                };
            InsertionMarker = new InsertionMarker(View.AnalysisListGrid, sizeFunc);
        }

        /// <summary>
        /// Called when the AnalysisListGrid has been loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void ViewAnalysisListGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler stays attached until registration succeeds, so that a later Loaded event
            // can retry when the presenter is still missing.
            if (RegisterAdvisors())
            {
                View.AnalysisListGrid.Loaded -= new RoutedEventHandler(ViewAnalysisListGrid_Loaded);
            }
        }

        /// <summary>
        /// Registers this tool as an Drop or Drag Drop advisor.
        /// </summary>
        /// <returns>Whether or not this tool was registered or not.</returns>
        private bool RegisterAdvisors()
        {
            DataGridRowsPresenter presenter = VisualTreeUtilities.FindVisualChild<DataGridRowsPresenter>(View.AnalysisListGrid);
            if (presenter != null)
            {
                DragDropManager.RegisterDragSourceAdvisor(presenter, this);
                DragDropManager.RegisterDropTargetAdvisor(presenter, this);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the view associated with this tool.
        /// </summary>
        /// <value>The <see cref="WorklistView" />.</value>
        public WorklistView View
        {
            get
            {
                return base.View as WorklistView;
            }
        }

        /// <summary>
        /// Called when [mouse down].
        /// </summary>
        /// <param name="e">The <see cref="MouseButtonEventArgs" /> instance containing the event data.</param>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Focus the grid so that it receives keyboard input.
            Keyboard.Focus(View.AnalysisListGrid);

            base.OnMouseDown(e);
        }

        #region Drag Source

        /// <summary>
        /// Gets the drag source effects.
        /// </summary>
        /// <value>The drag source effects.</value>
        public DragDropEffects SupportedEffects
        {
            get
            {
                return DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataObject"/> that should be used when
        /// dragging the specified object over the tree.  This may return
        /// null to prevent a drag from occurring.
        /// </summary>
        /// <param name="dragged">The object being dragged.</param>
        /// <returns>
        ///  The <see cref="DataObject"/> that should be dragged.
        /// </returns>
        public DataObject GetDataObject(DependencyObject dragged)
        {
            // Returning null cancels the drag when nothing is selected. The payload itself is
            // empty, and the dragged entries are read from the selection in OnDragEnter.
            if (View.Model.Worklist.SelectedEntryCount == 0)
            {
                return null;
            }

            return new DataObject(typeof(WorklistDataObjectContents).FullName, WorklistDataObjectContents.BuildEmpty());
        }

        /// <summary>
        /// Called when the drag is starting.
        /// </summary>
        /// <param name="dragged">The object to be dragged.</param>
        /// <param name="dragObject">The dragged object.</param>
        /// <param name="startPoint">The start point.</param>
        public void DragStarting(DependencyObject dragged, IDataObject dragObject, Point startPoint)
        {
        }

        /// <summary>
        /// This method is called when the DragDropManager is finished
        /// dragging an item that this object is the drag advisor for.
        /// </summary>
        /// <param name="dragged">
        ///  The object being dragged.
        /// </param>
        /// <param name="finalEffects">
        ///  The final effects the target applied to the drag.
        /// </param>
        public void DragFinished(DependencyObject dragged, DragDropEffects finalEffects)
        {
            ClearDropVisuals();
        }

        /// <summary>
        /// This method is called to get information about whether or not
        /// the specified object can be dragged.  If this method returns
        /// true, a drag operation is initiated.
        /// </summary>
        /// <param name="dragged">The object being dragged.</param>
        /// <returns>Returns true if the object is draggable.</returns>
        public bool IsDraggable(DependencyObject dragged)
        {
            if (dragged == null)
            {
                throw new ArgumentNullException("dragged");
            }

            // A drag that starts inside a text box is left to the text box, so that text selection
            // in editing cells still works.
            TextBox textbox = VisualTreeUtilities.FindVisualParent<TextBox>(dragged);
            if (textbox != null)
            {
                return false;
            }

            return VisualTreeUtilities.FindVisualParent<DataGridRowsPresenter>(dragged) != null;
        }

        #endregion Drag Source

        #region Drop Target

        /// <summary>
        /// Gets whether or not the specified information contains valid data for this
        /// drop target.
        /// </summary>
        /// <param name="info">The <see cref="IDragDropManagerEventInfo"/> to check.</param>
        /// <returns>
        ///  Returns whether or not the data in <paramref name="info"/> is valid for this
        ///  tool to handle.
        /// </returns>
        public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if (info.Data == null)
            {
                return DragDropEffects.None;
            }

            if (IsCompletedPending)
            {
                return DragDropEffects.None;
            }

            if (DragAndDropUtilities.IsDraggingOverApplicationDialog(info))
            {
                return DragDropEffects.None;
            }

            WorklistDragData wdd = info.Tag as WorklistDragData;
            if (wdd != null)
            {
                if (wdd.IsFromWindowsExplorer)
                {
                    // When the worklist is already at its maximum size, a file drop is still
                    // reported as Copy while the pointer is over the view. If the effect were None
                    // here, the file drop could not reach the rest of the drop handling while the
                    // list is full.
                    if (View.Model.Worklist.Count == WorklistUtilities.WorklistMax)
                    {
                        HitTestResult hit = VisualTreeHelper.HitTest(View, info.GetPosition(View));
                        if (hit != null)
                        {
                            return DragDropEffects.Copy;
                        }

                        return DragDropEffects.None;
                    }
                    else
                    {
                        // A file drop with no usable files and no error messages has nothing to
                        // load or report, so it is refused.
                        if (wdd.FileContents.FileNames.Count == 0 && wdd.FileContents.ErrorMessages.Count == 0)
                        {
                            return DragDropEffects.None;
                        }

                        return DragDropEffects.Copy;
                    }
                }
                else
                {
                    // Internal worklist data is accepted only while this manager's own drag is in
                    // progress, not from a drag started elsewhere.
                    if (DragDropManager.IsDragging)
                    {
                        return DragDropEffects.Copy;
                    }

                    return DragDropEffects.None;
                }
            }

            if (info.Data.GetDataPresent(DataFormats.FileDrop))
            {
                //// Copy files from outside application.
                return DragDropEffects.Copy;
            }

            if (info.Data.GetDataPresent(typeof(WorklistDataObjectContents)))
            {
                if (DragDropManager.IsDragging)
                {
                    return DragDropEffects.Copy;
                }

                return DragDropEffects.None;
            }

            return DragDropEffects.None;
        }

        /// <summary>
        /// Gets the adorner layer source.
        /// </summary>
        /// <value>The adorner layer source.</value>
        public UIElement AdornerLayerSource
        {
            get
            {
                // When the view is hidden, adorners are drawn on the nearest logical parent
                // BaseView instead.
                if (!View.IsVisible)
                {
                    return LogicalTreeUtilities.FindLogicalParent<BaseView>(View.Parent);
                }

                return View;
            }
        }

        /// <summary>
        /// Gets the DragVisualFeedback.
        /// </summary>
        /// <value>The Drag Visual.</value>
        public Visual DragVisualFeedback
        {
            get
            {
                return DragAdorner;
            }
        }

        /// <summary>
        /// Gets the DropVisualFeedback.
        /// </summary>
        ///  <value>The drop Visual.</value>
        public Visual DropVisualFeedback
        {
            get
            {
                return InsertionMarker;
            }
        }

        /// <summary>
        /// Gets the Drag visual location.
        /// </summary>
        /// <value>The drag Visual location.</value>
        public Point DragVisualLocation
        {
            get
            {
                return DragAdornerPoint;
            }
        }

        /// <summary>
        /// Gets the Drop visual location.
        /// </summary>
        /// <value>The drop visual location.</value>
        public Point DropVisualLocation
        {
            get
            {
                return InsertionMarkerPoint;
            }
        }

        /// <summary>
        /// The Drag entered the drop target.
        /// </summary>
        /// <param name="info">The drag and drop information.</param>
        public void OnDragEnter(IDragDropManagerEventInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if (IsCompletedPending)
            {
                return;
            }

            // The drag data is built only once per drag, on the first enter. Later enters reuse
            // the Tag until the drop completes and sets it back to null.
            if (info.Tag == null)
            {
                if (info.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    //// Copy files from outside application.
                    info.Tag = new WorklistDragData(GetDraggedFileContent(info, View.Model.Repository));
                    BuildDragAdorner(info);
                }
                else if (info.Data.GetDataPresent(typeof(WorklistDataObjectContents)))
                {
                    //// Internal Worklist move.
                    info.Tag = new WorklistDragData(View.Model, new List<WorklistEntry>(View.Model.Worklist.SelectedEntries), WorklistUtilities.GetSelectedIndexes(View.Model.Worklist));
                    BuildDragAdorner(info);
                }
            }
        }

        /// <summary>
        /// The Drag left the drop target.
        /// </summary>
        /// <param name="info">The drag and drop information.</param>
        public void OnDragLeave(IDragDropManagerEventInfo info)
        {
            if (IsCompletedPending)
            {
                return;
            }

            ClearDropVisuals();
        }

        /// <summary>
        /// This method is called by the DragDropManager when the drag logic has
        /// completed its processing on the target had which had dropped.
        /// </summary>
        /// <param name="info">The drag and drop information.</param>
        public void OnDropCompleted(IDragDropManagerEventInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if (IsCompletedPending)
            {
                return;
            }

            WorklistDragData wdd = info.Tag as WorklistDragData;
            // Set before queuing so that every drag callback ignores input until the queued load
            // and drop finish. The finally block always clears it, even if the load throws.
            IsCompletedPending = true;
            // The load and the drop run later on the dispatcher rather than inside the drag
            // callback, so the DragDropManager finishes its drop processing first.
            View.Dispatcher.BeginInvoke(
                DispatcherPriority.Normal,
                new Action(() =>
                    {
                        try
                        {
                            wdd.ExecuteLoad();
                            WorklistDragData.SetDraggedData(View, wdd);
                            DropAction.Execute(View.Presenter, State);
                        }
                        catch (KaluzaException e)
                        {
                            // A KaluzaException with no messages is swallowed silently. Only
                            // exceptions that carry messages are rethrown to the dispatcher.
                            if (e.Messages.Count != 0)
                            {
                                throw;
                            }
                        }
                        finally
                        {
                            // The drag data is detached from the view and the shared state is
                            // reset whether the drop succeeded or not, so the next drag starts
                            // clean.
                            info.Tag = null;
                            WorklistDragData.SetDraggedData(View, null);

                            // ClearDropVisuals reads State, so it has to run before State is set
                            // to null. Otherwise replace highlights would stay on rows.
                            ClearDropVisuals();
                            State = null;
                            IsCompletedPending = false;
                        }
                    }));
        }

        /// <summary>
        /// Process dragging over the Worklist.
        /// </summary>
        /// <param name="info">The current drag and drop information.</param>
        public void DropTargetMessageLoop(IDragDropManagerEventInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            if (IsCompletedPending)
            {
                return;
            }

            // The caption is drawn 20 units right of and below the pointer, so that it does not
            // cover the pointer or the hit-tested row.
            DragAdornerPoint = Point.Add(info.GetPosition(AdornerLayerSource), new Vector(20, 20));

            // Highlights from the previous message are cleared while State still holds the old
            // target, and only then is the new state computed and applied.
            ClearDropVisuals();

            // The order matters. A single compensation entry is tested first, because the broader
            // tests below could also match it.
            if (IsDraggingCompensationEntry(info))
            {
                State = GetCompensationEntryDropState(info);
            }
            else if (IsDraggingProtocolEntries(info))
            {
                State = GetProtocolEntriesDropState(info);
            }
            else if (IsDraggingContainerEntries(info))
            {
                State = GetContainerEntriesDropState(info);
            }
            else if (IsDraggingHeterogeneousEntries(info))
            {
                State = GetHeterogeneousEntriesDropState(info);
            }
            else
            {
                State = GetUnknownDropState(info);
            }

            ApplyDropVisuals();

            // Any state that neither inserts nor replaces, such as DropState.Empty, refuses the
            // drop at this position.
            if (!State.IsInsert && !State.IsReplace)
            {
                info.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Called when the drag is over the Worklist, but not over an entry.
        /// </summary>
        /// <param name="info">The current drag and drop information.</param>
        public void OutsideWorklistDropTargetMessageLoop(IDragDropManagerEventInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // When the view is hidden there is no layout to scroll, so the drop state is computed
            // directly.
            if (!View.IsVisible)
            {
                DropTargetMessageLoop(info);
                return;
            }

            DataGridRowsPresenter presenter = VisualTreeUtilities.FindVisualChild<DataGridRowsPresenter>(View.AnalysisListGrid);
            Point pt = info.GetPosition(presenter);
            double width = presenter.ActualWidth;
            double height = presenter.ActualHeight;

            // With an empty list there is nothing to scroll, and the drop state falls back to
            // inserting at index 0.
            if (View.Model.Worklist.Count == 0)
            {
                DropTargetMessageLoop(info);
                return;
            }

            // Above or below the rows but within their width, the list scrolls one line per
            // message so that the user can reach rows that are off screen. Outside that width no
            // scrolling happens.
            if (pt.Y < 0 && (0 <= pt.X && pt.X <= width))
            {
                //// Scroll up, LineUp.
                ScrollAndUpdateDragState(info, true);
                return;
            }

            if (pt.Y > height && (0 <= pt.X && pt.X <= width))
            {
                //// Scroll down, LineDown.
                ScrollAndUpdateDragState(info, false);
                return;
            }

            DropTargetMessageLoop(info);
        }

        /// <summary>
        /// Scrolls the lined down or up and updates the drag state.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="lineup">if set to <c>true</c> [lineup].</param>
        private void ScrollAndUpdateDragState(IDragDropManagerEventInfo info, bool lineup)
        {
            DataGridRowsPresenter presenter = VisualTreeUtilities.FindVisualChild<DataGridRowsPresenter>(View.AnalysisListGrid);
            if (lineup)
            {
                presenter.LineUp();
            }
            else
            {
                presenter.LineDown();
            }

            DragAdornerPoint = Point.Add(info.GetPosition(AdornerLayerSource), new Vector(20, 20));

            ClearDropVisuals();

            if (IsDraggingCompensationEntry(info))
            {
                // While auto-scrolling, a compensation entry gets no target, because it can only
                // replace onto a row that is actually under the mouse.
                State = DropState.Empty;
            }
            else
            {
                // Searches the realized rows for the first pair whose list indexes are adjacent,
                // starting from the top edge when scrolling up or the bottom edge when scrolling
                // down. This skips rows that are realized but not contiguous with the visible
                // block. If no row maps to an index, maxOrMinIndex stays -1.
                int maxOrMinIndex = -1;
                int i = lineup ? 0 : presenter.Children.Count - 1;
                for ( ; ; )
                {
                    int firstIndex = -1;
                    int secondIndex = -1;
                    if (lineup)
                    {
                        // Going forward.
                        if (i < presenter.Children.Count)
                        {
                            firstIndex = GetIndexFromDataGridChild(presenter.Children[i]);
                        }

                        if (i + 1 < presenter.Children.Count)
                        {
                            secondIndex = GetIndexFromDataGridChild(presenter.Children[i + 1]);
                        }
                    }
                    else
                    {
                        // Going backward.
                        if (i >= 0)
                        {
                            firstIndex = GetIndexFromDataGridChild(presenter.Children[i]);
                        }

                        if (i - 1 >= 0)
                        {
                            secondIndex = GetIndexFromDataGridChild(presenter.Children[i - 1]);
                        }
                    }

                    if (firstIndex == -1)
                    {
                        break;
                    }

                    if (secondIndex == -1)
                    {
                        maxOrMinIndex = firstIndex;
                        break;
                    }

                    if (Math.Abs(secondIndex - firstIndex) == 1)
                    {
                        maxOrMinIndex = firstIndex;
                        break;
                    }

                    if (lineup)
                    {
                        // Going forward.
                        i += 1;
                    }
                    else
                    {
                        // Going backward.
                        i -= 1;
                    }
                }

                int index;
                if (lineup)
                {
                    // Places the marker about four rows in from the edge being scrolled toward,
                    // clamped near the list ends. For example, scrolling up with a top index of 10
                    // gives 14, while a top index of 3 gives 3. Scrolling down in a list of 50
                    // with a bottom index of 40 gives 36, while a bottom index of 47 gives 48.
                    if (maxOrMinIndex <= 4)
                    {
                        index = maxOrMinIndex;
                    }
                    else
                    {
                        index = maxOrMinIndex + 4;
                    }
                }
                else
                {
                    if (View.Model.Worklist.Count - maxOrMinIndex <= 4)
                    {
                        index = (maxOrMinIndex + 1);
                    }
                    else
                    {
                        index = maxOrMinIndex - 4;
                    }
                }

                State = DropState.BuildInsertState(index, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            ApplyDropVisuals();

            if (!State.IsInsert && !State.IsReplace)
            {
                info.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Gets whether or not the dragging data is a compensation entry.
        /// </summary>
        /// <param name="info">The drag and drop information.</param>
        /// <returns>
        ///  True if the data is a compensation entry; otherwise, false.
        /// </returns>
        private static bool IsDraggingCompensationEntry(IDragDropManagerEventInfo info)
        {
            Worklist worklist = WorklistDragData.GetWorklist(info);
            return worklist.Count == 1 && worklist[0].ContentType == ContentType.Compensation;
        }

        /// <summary>
        /// Gets whether or not the dragging data is protocol entries.
        /// </summary>
        /// <param name="info">The drag and drop information.</param>
        /// <returns>
        ///  True if the data is a protocol entry; otherwise, false.
        /// </returns>
        private static bool IsDraggingProtocolEntries(IDragDropManagerEventInfo info)
        {
            Worklist worklist = WorklistDragData.GetWorklist(info);

            // If any of the entries is a compensation entry, then it's not just protocol entries.
            bool found = false;
            foreach (WorklistEntry we in worklist)
            {
                if (we.ContentType == ContentType.Compensation)
                {
                    found = true;
                    break;
                }
            }

            return WorklistUtilities.FindSelectionType(worklist) == ListContent.ProtocolOnly && !found;
        }

        /// <summary>
        /// Gets whether or not the dragging data is container data.
        /// </summary>
        /// <param name="info">The drag and drop information.</param>
        /// <returns>
        ///  True if the data is container data; otherwise, false.
        /// </returns>
        private static bool IsDraggingContainerEntries(IDragDropManagerEventInfo info)
        {
            Worklist worklist = WorklistDragData.GetWorklist(info);
            ListContent lc = WorklistUtilities.FindSelectionType(worklist);
            return lc == ListContent.CompositeOnly || lc == ListContent.CompensationOnly;
        }

        /// <summary>
        /// Gets whether or not the dragging data is heterogeneous entries.
        /// </summary>
        /// <param name="info">The drag and drop information.</param>
        /// <returns>
        ///  True if the data is heterogeneous entries; otherwise, false.
        /// </returns>
        private static bool IsDraggingHeterogeneousEntries(IDragDropManagerEventInfo info)
        {
            Worklist worklist = WorklistDragData.GetWorklist(info);
            return WorklistUtilities.FindSelectionType(worklist) == ListContent.Heterogeneous;
        }

        /// <summary>
        /// Gets the unknown drop state.
        /// </summary>
        /// <param name="info">The <see cref="IDragDropManagerEventInfo" /> to build the <see cref="DropState"/>.</param>
        /// <returns>Returns the new drop state.</returns>
        private DropState GetUnknownDropState(IDragDropManagerEventInfo info)
        {
            return DropState.BuildInsertState(View.Model.Worklist.Count, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
        }

        /// <summary>
        /// Gets the compensation entry drop state.
        /// </summary>
        /// <param name="info">The <see cref="IDragDropManagerEventInfo" /> to build the <see cref="DropState"/>.</param>
        /// <returns>
        ///  Returns the new drop state.
        /// </returns>
        private DropState GetCompensationEntryDropState(IDragDropManagerEventInfo info)
        {
            if (!View.IsVisible)
            {
                return DropState.Empty;
            }

            Point pt = info.GetPosition(View.AnalysisListGrid);
            FrameworkElement feSource = View.AnalysisListGrid.InputHitTest(pt) as FrameworkElement;

            DataGridRow row = VisualTreeUtilities.FindVisualParent<DataGridRow>(feSource);
            if (row == null)
            {
                return DropState.Empty;
            }

            WorklistEntryWrapper wew = row.DataContext as WorklistEntryWrapper;
            // A compensation entry can only target rows that have data columns. A protocol row
            // gets its whole compensation replaced, and a compensation row refuses the drop.
            if (!wew.Entry.HasDataColumns)
            {
                return DropState.Empty;
            }

            int index = View.AnalysisListGrid.ItemContainerGenerator.IndexFromContainer(row);

            //// If we are dropping onto a protocol, then replace compensation.
            if (wew.Entry.IsProtocol())
            {
                return DropState.BuildReplaceState(WorklistUnit.Compensation, new List<int>() { index });
            }

            //// If we are dropping onto compensation, then do nothing.  Entries cannot be added compensations.
            if (wew.Entry.IsCompensation())
            {
                return DropState.Empty;
            }

            DataGridCell cell = VisualTreeUtilities.FindVisualParent<DataGridCell>(feSource);
            if (cell == null)
            {
                return DropState.BuildReplaceState(WorklistUnit.Compensation, new List<int>() { index });
            }

            //// If the column is not a data column, then replace compensation, because Composite do not have a compensation cell.
            if (cell.Column.DisplayIndex != WorklistPresenter.DataColumnIndex)
            {
                return DropState.BuildReplaceState(WorklistUnit.Compensation, new List<int>() { index });
            }

            //// Get the child index from hittesting over the ItemsControl on the DataColumn.
            Pair<int, ContentPresenter> pair = GetContainerChildIndex(info, cell);

            //// If we cannot get the child index we are replacing a dataset, so replace all of the compensation.
            if (pair.First == -1)
            {
                return DropState.BuildReplaceState(WorklistUnit.Compensation, new List<int>() { index });
            }

            //// If we can get the child index that compensation with have, then only replace the one entry.
            return DropState.BuildReplaceChildState(index, WorklistUnit.Compensation, new List<int>() { pair.First });
        }

        /// <summary>
        /// Gets the protocol entries drop state.
        /// </summary>
        /// <param name="info">The <see cref="IDragDropManagerEventInfo" /> to build the <see cref="DropState"/>.</param>
        /// <returns>Returns the new drop state.</returns>
        private DropState GetProtocolEntriesDropState(IDragDropManagerEventInfo info)
        {
            Func<IDragDropManagerEventInfo, DataGridRow, FrameworkElement, DropState> func = (i, r, h) =>
            {
                WorklistEntryWrapper wew = r.DataContext as WorklistEntryWrapper;
                if (wew.Entry.IsComposite() || wew.Entry.IsCompensation())
                {
                    return GetOverContainerEntryDropState(i, r, h);
                }

                return GetOverProtocolEntryDropState(i, r, h);
            };

            return GetDropState(info, func);
        }

        /// <summary>
        /// Gets the container entries drop state.
        /// </summary>
        /// <param name="info">The <see cref="IDragDropManagerEventInfo" /> to build the <see cref="DropState"/>.</param>
        /// <returns>Returns the new drop state.</returns>
        private DropState GetContainerEntriesDropState(IDragDropManagerEventInfo info)
        {
            return GetHeterogeneousEntriesDropState(info);
        }

        /// <summary>
        /// Gets the mixed entries drop state.
        /// </summary>
        /// <param name="info">The <see cref="IDragDropManagerEventInfo" /> to build the <see cref="DropState"/>.</param>
        /// <returns>Returns the new drop state.</returns>
        private DropState GetHeterogeneousEntriesDropState(IDragDropManagerEventInfo info)
        {
            Func<IDragDropManagerEventInfo, DataGridRow, FrameworkElement, DropState> func = (i, r, h) =>
            {
                int index = View.AnalysisListGrid.ItemContainerGenerator.IndexFromContainer(r);
                DropZone dz = GetDropZone(r.ActualHeight, info.GetPosition(r));
                return DropState.BuildInsertState(index + ((dz == DropZone.A || dz == DropZone.B) ? 0 : 1), View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            };

            return GetDropState(info, func);
        }

        /// <summary>
        /// Gets the drop state.
        /// </summary>
        /// <param name="info">The <see cref="IDragDropManagerEventInfo" /> to build the <see cref="DropState"/>.</param>
        /// <param name="func">The function used to calculate the drop location when the mouse is over a <see cref="WorklistEntry"/>.</param>
        /// <returns>
        ///  Returns the new drop state.
        /// </returns>
        private DropState GetDropState(IDragDropManagerEventInfo info, Func<IDragDropManagerEventInfo, DataGridRow, FrameworkElement, DropState> func)
        {
            if (!View.IsVisible)
            {
                return DropState.BuildInsertState(View.Model.Worklist.Count, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            DataGridRowsPresenter presenter = VisualTreeUtilities.FindVisualChild<DataGridRowsPresenter>(View.AnalysisListGrid);
            Point pt = info.GetPosition(presenter);

            // At or above the top edge of the rows the drop inserts at index 0. Outside the rows'
            // width it uses the Home type, which draws the page-up triangles.
            if (pt.Y <= 0)
            {
                if (0 <= pt.X && pt.X <= presenter.ActualWidth)
                {
                    //// Insert before the first entry.
                    return DropState.BuildInsertState(0, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
                }

                return DropState.BuildInsertState(0, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Home);
            }

            FrameworkElement feSource = View.AnalysisListGrid.InputHitTest(info.GetPosition(View.AnalysisListGrid)) as FrameworkElement;
            DataGridRow rowFromHitResult = VisualTreeUtilities.FindVisualParent<DataGridRow>(feSource);

            // Below the last row the drop inserts at the end. Outside the rows' width it uses the
            // End type, which draws the page-down triangles.
            if (rowFromHitResult == null)
            {
                if (0 <= pt.X && pt.X <= presenter.ActualWidth)
                {
                    //// Insert at the end.
                    return DropState.BuildInsertState(View.Model.Worklist.Count, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
                }

                return DropState.BuildInsertState(View.Model.Worklist.Count, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.End);
            }

            return func.Invoke(info, rowFromHitResult, feSource);
        }

        /// <summary>
        /// Gets the drop state when over a container entry.
        /// </summary>
        /// <param name="info">The <see cref="IDragDropManagerEventInfo" /> to build the <see cref="DropState"/>.</param>
        /// <param name="row">The row.</param>
        /// <param name="hit">The hit.</param>
        /// <returns>
        ///  Returns the new <see cref="DropState"/>.
        /// </returns>
        private DropState GetOverContainerEntryDropState(IDragDropManagerEventInfo info, DataGridRow row, DependencyObject hit)
        {
            int index = View.AnalysisListGrid.ItemContainerGenerator.IndexFromContainer(row);
            DataGridRow selectedRow = View.AnalysisListGrid.ItemContainerGenerator.ContainerFromIndex(index) as DataGridRow;

            if (selectedRow == null)
            {
                return DropState.BuildInsertState(index, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            DropZone dz = GetDropZone(row.ActualHeight, info.GetPosition(selectedRow));
            // A drop in the upper half (zones A or B) inserts before this row and a drop in the
            // lower half inserts after it. For example, row 3 with the mouse in zone C gives 4.
            int idx = index + ((dz == DropZone.A || dz == DropZone.B) ? 0 : 1);

            DataGridCell cell = VisualTreeUtilities.FindVisualParent<DataGridCell>(hit);
            if (cell == null)
            {
                return DropState.BuildInsertState(idx, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            // Child replacement needs a data set in every dragged entry. Without that the drop
            // falls back to inserting a row.
            if (!WorklistDragData.GetAllEntriesHaveDataSets(info))
            {
                return DropState.BuildInsertState(idx, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            if (cell.Column.DisplayIndex != WorklistPresenter.DataColumnIndex)
            {
                return DropState.BuildInsertState(idx, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            Pair<int, ContentPresenter> pair = GetContainerChildIndex(info, cell);
            int childIndex = pair.First;
            ContentPresenter cp = pair.Second;

            if (childIndex == -1)
            {
                return DropState.BuildInsertState(idx, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            dz = GetDropZone(cp.ActualHeight, info.GetPosition(cp));
            // On the outer quarters of a child, insert a child between children instead of
            // replacing. Zone A inserts before childIndex and zone D inserts after it. For
            // example, childIndex 2 in zone D gives 3.
            if (dz == DropZone.A || dz == DropZone.D)
            {
                return DropState.BuildInsertChildState(index, childIndex + ((dz == DropZone.A) ? 0 : 1), View.Model.Worklist[index].Children.Count);
            }

            int count = View.Model.Worklist[index].Children.Count;

            int childInsertIndex = -1;
            List<int> list = new List<int>();
            int treeCount = WorklistDragData.GetWorklist(info).Count;
            // Walks one child slot per dragged entry, starting at the hovered child. Slots that
            // exist are replaced, and the first slot past the end of the children becomes the
            // insert point for the rest. For example, with 3 children, a hovered child of 1 and 4
            // dragged entries, slots 1 and 2 are replaced and insertion starts at 3.
            for (int i = childIndex; i < treeCount + childIndex; ++i)
            {
                // The live child count is read from the presenter's observable list. Count, by
                // contrast, comes from the model and is passed on as the container size.
                if (View.Presenter.ObservableWorklist[index].Children.Count <= i)
                {
                    childInsertIndex = i;
                    break;
                }

                list.Add(i);
            }

            if (childInsertIndex == -1)
            {
                return DropState.BuildReplaceChildState(index, WorklistUnit.Analysis, list);
            }

            return DropState.BuildInsertAndReplaceChildState(index, childInsertIndex, count, WorklistUnit.Analysis, list);
        }

        /// <summary>
        /// Gets the drop state when over a protocol entry.
        /// </summary>
        /// <param name="info">The <see cref="IDragDropManagerEventInfo" /> to build the <see cref="DropState"/>.</param>
        /// <param name="row">The row.</param>
        /// <param name="hit">The hit.</param>
        /// <returns>
        ///  Returns the new <see cref="DropState"/>.
        /// </returns>
        private DropState GetOverProtocolEntryDropState(IDragDropManagerEventInfo info, DataGridRow row, Visual hit)
        {
            int index = View.AnalysisListGrid.ItemContainerGenerator.IndexFromContainer(row);
            DropZone dz = GetDropZone(row.ActualHeight, info.GetPosition(row));
            int idx = index + ((dz == DropZone.A || dz == DropZone.B) ? 0 : 1);

            DataGridCell cell = VisualTreeUtilities.FindVisualParent<DataGridCell>(hit);
            if (cell == null)
            {
                return DropState.BuildInsertState(idx, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            WorklistUnit wu = WorklistUnit.None;
            if (cell.Column.DisplayIndex == WorklistPresenter.DataColumnIndex)
            {
                wu = WorklistUnit.DataSet;
            }

            if (cell.Column.DisplayIndex == WorklistPresenter.ProtocolColumnIndex)
            {
                wu = WorklistUnit.Protocol;
            }

            IList<int> indexes = WorklistDragData.GetIndexesInWorklist(info);
            // This check is made after the cell and unit lookups, but it wins over them: the outer
            // quarters always insert, whatever column is under the mouse.
            if (dz == DropZone.A || dz == DropZone.D)
            {
                return DropState.BuildInsertState(idx, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            if (wu == WorklistUnit.None)
            {
                return DropState.BuildInsertState(idx, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            if (wu == WorklistUnit.DataSet)
            {
                if (!WorklistDragData.GetAllEntriesHaveDataSets(info))
                {
                    return DropState.BuildInsertState(idx, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
                }
            }

            if (wu == WorklistUnit.Protocol)
            {
                if (!WorklistDragData.GetAllEntriesHaveProtocol(info))
                {
                    return DropState.BuildInsertState(idx, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
                }
            }

            // Dropping back onto the row the drag started from inserts instead of replacing, so an
            // entry is never replaced with itself. indexes[0] assumes a non-empty list whenever it
            // is non-null.
            if (indexes != null && indexes[0] == index)
            {
                return DropState.BuildInsertState(idx, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            int treeCount = WorklistDragData.GetWorklist(info).Count;
            // A single file dropped onto a selected row replaces the chosen unit on every selected
            // row that is not part of a container, not just on the hovered row.
            if (WorklistDragData.GetIsFromWindowsExplorer(info) && treeCount == 1 && View.Presenter.ObservableWorklist[index].Entry.IsSelected)
            {
                return DropState.BuildReplaceState(wu, WorklistUtilities.GetIndexes(View.Model.Worklist, we => we.IsSelected && we.ContainerType == ContainerType.None));
            }

            int insertIndex = -1;
            List<int> list = new List<int>();
            // Walks one row per dragged entry, starting at the hovered row. Consecutive protocol
            // rows are replaced, and the walk stops at the end of the list or at the first
            // non-protocol row, which becomes the insert point. For example, with 10 rows,
            // hovering row 8 and 3 entries, rows 8 and 9 are replaced and the rest is inserted at
            // 10.
            for (int i = index; i < treeCount + index; ++i)
            {
                if (View.Model.Worklist.Count <= i)
                {
                    insertIndex = View.Model.Worklist.Count;
                    break;
                }

                if (!View.Presenter.ObservableWorklist[i].Entry.IsProtocol())
                {
                    insertIndex = i;
                    break;
                }

                list.Add(i);
            }

            if (insertIndex == -1)
            {
                return DropState.BuildReplaceState(wu, list);
            }

            return DropState.BuildInsertAndReplaceState(insertIndex, View.Model.Worklist.Count, wu, list);
        }

        /// <summary>
        /// Gets the child index and <see cref="ContentPresenter"/> for the specified <see cref="DataGridCell"/>.
        /// </summary>
        /// <param name="info">The <see cref="IDragDropManagerEventInfo" /> to build the <see cref="DropState"/>.</param>
        /// <param name="cell">The cell.</param>
        /// <returns>Returns the child index and <see cref="ContentPresenter"/>.</returns>
        private static Pair<int, ContentPresenter> GetContainerChildIndex(IDragDropManagerEventInfo info, DataGridCell cell)
        {
            //// Get the child presenter from hittesting over the ItemsControl on the DataColumn.
            ItemsControl ic = VisualTreeUtilities.FindVisualChild<ItemsControl>(cell);
            if (ic == null)
            {
                return new Pair<int, ContentPresenter>(-1, null);
            }

            FrameworkElement feSource = ic.InputHitTest(info.GetPosition(ic)) as FrameworkElement;
            if (feSource == null)
            {
                return new Pair<int, ContentPresenter>(-1, null);
            }

            ContentPresenter cp = feSource as ContentPresenter;
            if (cp == null)
            {
                cp = VisualTreeUtilities.FindVisualParent<ContentPresenter>(feSource);
            }

            // The index is -1 when the hit element is not inside a generated item container.
            return new Pair<int, ContentPresenter>(ic.ItemContainerGenerator.IndexFromContainer(cp), cp);
        }

        /// <summary>
        /// Gets the dropped file content.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="repository">Selected repository.</param>
        /// <returns>Returns the file content.</returns>
        public static FileContents GetDraggedFileContent(IDragDropManagerEventInfo info, IRepository repository)
        {
            string[] draggedFileList = info.Data.GetData(DataFormats.FileDrop) as string[];
            FileContents fc = new FileContents(draggedFileList, repository, false);
            // Compensation files are kept only when the whole drop is compensation content. In a
            // mixed drop they are marked as errors.
            if (!fc.IsCompensationContentType())
            {
                fc.MarkCompensationFilesAsErrors();
            }

            return fc;
        }

        /// <summary>
        /// Builds the drag adorner.
        /// </summary>
        /// <param name="info">The information.</param>
        private void BuildDragAdorner(IDragDropManagerEventInfo info)
        {
            Worklist worklist = WorklistDragData.GetWorklist(info);

            // An empty worklist means a file drop. The caption then counts the files, and with no
            // files there is no caption at all.
            if (worklist.Count == 0)
            {
                int count = WorklistDragData.GetTotalNumberFilesDragged(info);
                if (count == 0)
                {
                    DragAdorner = null;
                    return;
                }

                if (count == 1)
                {
                    BuildDragAdorner(Resources.Worklist_Drag_1File);
                }
                else
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyFiles, count));
                }

                return;
            }

            WorklistEntry firstEntry = worklist[0];
            ContentType ct = WorklistUtilities.FindContentType(worklist);
            ListContent lc = WorklistUtilities.FindSelectionType(worklist);
            if (ct == ContentType.Protocol)
            {
                BuildProtocolDragAdorner(worklist, firstEntry, lc);
            }
            else if (ct == ContentType.DataSet)
            {
                BuildDataSetDragAdorner(worklist, firstEntry, lc);
            }
            else if (ct == ContentType.Compensation)
            {
                BuildDragAdorner(Resources.Worklist_Drag_Compensation);
            }
            else if (ct == ContentType.Analysis)
            {
                BuildAnalysisDragAdorner(worklist, firstEntry, lc);
            }
            else if (ct == ContentType.Unknown)
            {
                BuildUnknownDragAdorner(worklist, firstEntry);
            }
        }

        /// <summary>
        /// Builds the protocol drag adorner.
        /// </summary>
        /// <param name="entries">The <see cref="Worklist"/> entries.</param>
        /// <param name="firstEntry">The first entry.</param>
        /// <param name="lc">The <see cref="ListContent"/>.</param>
        private void BuildProtocolDragAdorner(Worklist entries, WorklistEntry firstEntry, ListContent lc)
        {
            if (entries.Count == 1)
            {
                if (lc == ListContent.ProtocolOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Protocol, firstEntry.Protocol.Name));
                }
                else if (lc == ListContent.CompositeOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Composite, firstEntry.Protocol.Name));
                }
                else if (lc == ListContent.CompensationOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Compensation, firstEntry.Protocol.Name));
                }
                else
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyAnalysis, entries.Count));
                }
            }
            else
            {
                if (lc == ListContent.ProtocolOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyProtocols, entries.Count));
                }
                else if (lc == ListContent.CompositeOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyComposites, entries.Count));
                }
                else if (lc == ListContent.CompensationOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyCompensation, entries.Count));
                }
                else
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyAnalysis, entries.Count));
                }
            }
        }

        /// <summary>
        /// Builds the data set drag adorner.
        /// </summary>
        /// <param name="entries">The <see cref="Worklist"/> entries.</param>
        /// <param name="firstEntry">The first entry.</param>
        /// <param name="lc">The <see cref="ListContent"/>.</param>
        private void BuildDataSetDragAdorner(Worklist entries, WorklistEntry firstEntry, ListContent lc)
        {
            if (entries.Count == 1)
            {
                if (lc == ListContent.ProtocolOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1DataSet, firstEntry.DataSet.DisplayName));
                }
                else if (lc == ListContent.CompositeOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Composite, firstEntry.Protocol.Name));
                }
                else if (lc == ListContent.CompensationOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Compensation, firstEntry.Protocol.Name));
                }
                else
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyDataSets, entries.Count));
                }
            }
            else
            {
                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyDataSets, entries.Count));
            }
        }

        /// <summary>
        /// Builds the analysis drag adorner.
        /// </summary>
        /// <param name="entries">The <see cref="Worklist"/> entries.</param>
        /// <param name="firstEntry">The first entry.</param>
        /// <param name="lc">The <see cref="ListContent"/>.</param>
        private void BuildAnalysisDragAdorner(Worklist entries, WorklistEntry firstEntry, ListContent lc)
        {
            if (entries.Count == 1)
            {
                if (lc == ListContent.ProtocolOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Analysis, firstEntry.DataSet.DisplayName));
                }
                else if (lc == ListContent.CompositeOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Analysis, firstEntry.Protocol.Name));
                }
                else if (lc == ListContent.CompensationOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Analysis, firstEntry.Protocol.Name));
                }
                else
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyAnalysis, entries.Count));
                }
            }
            else
            {
                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyAnalysis, entries.Count));
            }
        }

        /// <summary>
        /// Builds the unknown drag adorner.
        /// </summary>
        /// <param name="entries">The <see cref="Worklist"/> entries.</param>
        /// <param name="firstEntry">The first entry.</param>
        private void BuildUnknownDragAdorner(Worklist entries, WorklistEntry firstEntry)
        {
            if (entries.Count == 1)
            {
                // The data set name is checked, but the caption shows the display name. When
                // neither name is set, no caption is built.
                if (!string.IsNullOrEmpty(firstEntry.DataSet.Name))
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Analysis, firstEntry.DataSet.DisplayName));
                }
                else if (!string.IsNullOrEmpty(firstEntry.Protocol.Name))
                {
                    if (firstEntry.IsProtocol())
                    {
                        BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Protocol, firstEntry.Protocol.Name));
                    }
                    else if (firstEntry.IsComposite())
                    {
                        BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Composite, firstEntry.Protocol.Name));
                    }
                    else if (firstEntry.IsCompensation())
                    {
                        BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_1Compensation, firstEntry.Protocol.Name));
                    }
                    else
                    {
                        BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyAnalysis, entries.Count));
                    }
                }
            }
            else
            {
                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture, Resources.Worklist_Drag_ManyAnalysis, entries.Count));
            }
        }

        /// <summary>
        /// Builds the drag adorner.
        /// </summary>
        /// <param name="text">The descriptive text.</param>
        private void BuildDragAdorner(string text)
        {
            DragAdorner = new DragFeedbackText()
            {
                Description = text
            };
        }

        /// <summary>
        /// Clears the drop visuals.
        /// </summary>
        private void ClearDropVisuals()
        {
            // Only the rows or children that the current state marked are reset, so State must
            // still describe what was highlighted.
            if (State != null)
            {
                if (State.IsContainerState)
                {
                    // For container states the parent row and all of its children are reset,
                    // whatever indexes were replaced.
                    View.Presenter.ObservableWorklist[State.ContainerIndex].ReplaceType = WorklistUnit.None;
                    foreach (WorklistEntryWrapper wew in View.Presenter.ObservableWorklist[State.ContainerIndex].Children)
                    {
                        wew.ReplaceType = WorklistUnit.None;
                    }
                }
                else
                {
                    foreach (int i in State.ReplaceIndexes)
                    {
                        View.Presenter.ObservableWorklist[i].ReplaceType = WorklistUnit.None;
                    }
                }
            }

            ShowInsertionMarker = false;
            InsertionMarkerPoint = EmptyPoint;
            InsertionMarker.InvalidateVisual();
        }

        /// <summary>
        /// Applies the drop visuals to show the insertion marker and replace.
        /// </summary>
        private void ApplyDropVisuals()
        {
            if (!View.IsVisible)
            {
                return;
            }

            if (State.IsInsert)
            {
                DataGridRowsPresenter presenter = VisualTreeUtilities.FindVisualChild<DataGridRowsPresenter>(View.AnalysisListGrid);
                DataGridColumnHeadersPresenter cph = VisualTreeUtilities.FindVisualChild<DataGridColumnHeadersPresenter>(View.AnalysisListGrid);
                Point offsetPoint = (Point)VisualTreeHelper.GetOffset(View.AnalysisListGrid);
                double yOffset = offsetPoint.Y;

                if (State.IsContainerState)
                {
                    //// Since the container will always be showing we can get the item directly from the container.
                    DataGridRow row = View.AnalysisListGrid.ItemContainerGenerator.ContainerFromIndex(State.ContainerIndex) as DataGridRow;
                    ItemsControl ic = VisualTreeUtilities.FindVisualChild<ItemsControl>(row);
                    if (ic == null)
                    {
                        // When a container's child items are not realized, the marker is pushed
                        // down by the presenter's desired height.
                        InsertionMarkerPoint = new Point(InsertionMarkerPoint.X, InsertionMarkerPoint.Y + presenter.DesiredSize.Height);
                    }
                    else
                    {
                        DataGridCell cell = ic.ItemContainerGenerator.ContainerFromIndex(WorklistPresenter.DataColumnIndex) as DataGridCell;
                        ic = VisualTreeUtilities.FindVisualChild<ItemsControl>(cell);
                        if (ic == null)
                        {
                            InsertionMarkerPoint = new Point(InsertionMarkerPoint.X, InsertionMarkerPoint.Y + presenter.DesiredSize.Height);
                        }
                        else
                        {
                            //// THIS METHOD WILL ONLY WORK ONCE THE COMPOSITE IS EXPANDED.
                            ContentPresenter cp = ic.ItemContainerGenerator.ContainerFromIndex(State.InsertIndex) as ContentPresenter;
                            if (cp == null)
                            {
                                // An insert index past the last generated child puts the marker at
                                // the bottom edge of the child list.
                                InsertionMarkerPoint = new Point(0, ic.TranslatePoint(EmptyPoint, View.AnalysisListGrid).Y + ic.ActualHeight + yOffset);
                            }
                            else
                            {
                                InsertionMarkerPoint = new Point(0, cp.TranslatePoint(EmptyPoint, View.AnalysisListGrid).Y + yOffset);
                            }
                        }
                    }
                }
                else
                {
                    // Marker positions are measured from below the column headers. The extra unit
                    // keeps an index-0 marker off the header border.
                    double height = cph.ActualHeight + yOffset + 1;
                    DataGridRow row = View.AnalysisListGrid.ItemContainerGenerator.ContainerFromIndex(State.InsertIndex) as DataGridRow;
                    // For a row that is not generated, the marker goes at the top for index 0 and
                    // otherwise below all rows. It moves up to the bottom of the row before it
                    // when that row is realized and sits higher.
                    if (row == null)
                    {
                        if (State.InsertIndex == 0)
                        {
                            InsertionMarkerPoint = new Point(0, height);
                        }
                        else
                        {
                            InsertionMarkerPoint = new Point(0, height + presenter.DesiredSize.Height);
                        }

                        //// Check the row above the insert index.
                        row = View.AnalysisListGrid.ItemContainerGenerator.ContainerFromIndex(State.InsertIndex - 1) as DataGridRow;
                        if (row != null)
                        {
                            double test = height + row.TranslatePoint(EmptyPoint, presenter).Y + row.ActualHeight;
                            if (test < InsertionMarkerPoint.Y)
                            {
                                InsertionMarkerPoint = new Point(0, test);
                            }
                        }
                    }
                    else
                    {
                        double calc = height + row.TranslatePoint(EmptyPoint, presenter).Y;
                        // A partly scrolled-off row has a negative offset, so the marker is
                        // clamped so that it never rises above the header line.
                        InsertionMarkerPoint = new Point(0, calc < height ? height : calc);
                    }
                }

                ShowInsertionMarker = true;
                // Home and End inserts show triangles pointing off screen to tell the user that
                // the target is outside the visible rows.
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

            //// Replaces the data.
            if (State.IsReplace)
            {
                if (State.IsContainerState)
                {
                    // For container states the replace indexes are child positions inside the
                    // container. Otherwise they are worklist row indexes.
                    foreach (int i in State.ReplaceIndexes)
                    {
                        View.Presenter.ObservableWorklist[State.ContainerIndex].Children[i].ReplaceType = State.ReplaceType;
                    }
                }
                else
                {
                    foreach (int i in State.ReplaceIndexes)
                    {
                        View.Presenter.ObservableWorklist[i].ReplaceType = State.ReplaceType;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the drop zone of the Point in the height.
        /// </summary>
        /// <param name="height">The height.</param>
        /// <param name="pt">The <see cref="Point"/> in the height.</param>
        /// <returns>Returns <see cref="DropZone"/> that the <see cref="Point"/> falls in.</returns>
        private static DropZone GetDropZone(double height, Point pt)
        {
            // Splits the height into four equal bands: A is the top quarter, B the second, C the
            // third and D everything from three quarters down, including points below the height.
            // For example, with a 40 pixel row the bands start at 0, 10, 20 and 30. Callers treat
            // A and B as "before this row" and C and D as "after it". When choosing between
            // replace and insert, A and D are the outer edges and mean insert, while B and C mean
            // replace.
            double partition = height / 4.0;
            if (pt.Y < partition)
            {
                return DropZone.A;
            }

            if (partition <= pt.Y && pt.Y < partition * 2)
            {
                return DropZone.B;
            }

            if (partition * 2 <= pt.Y && pt.Y < partition * 3)
            {
                return DropZone.C;
            }

            return DropZone.D;
        }

        /// <summary>
        /// Finds the index for the specified <see cref="Guid"/>, in the <see cref="Worklist"/>.
        /// </summary>
        /// <param name="value">The <see cref="Guid"/> value.</param>
        /// <returns>Returns the index, -1 if not found.</returns>
        private int FindIndex(Guid value)
        {
            for (int i = 0; i < View.Model.Worklist.Count; ++i)
            {
                if (View.Model.Worklist[i].UniqueId == value)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets the index of the data grid child.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>Returns the index.</returns>
        private int GetIndexFromDataGridChild(UIElement element)
        {
            FrameworkElement fe = element as FrameworkElement;
            WorklistEntryWrapper wew = fe.DataContext as WorklistEntryWrapper;

            // Rows are matched to list positions by UniqueId rather than by container order. The
            // result is -1 when the entry is no longer in the worklist.
            return FindIndex(wew.Entry.UniqueId);
        }

        /// <summary>
        /// Different drop zones.
        /// </summary>
        private enum DropZone
        {
            /// <summary>
            /// Upper zone.
            /// </summary>
            A,

            /// <summary>
            /// Upper middle zone.
            /// </summary>
            B,

            /// <summary>
            /// Lower middle zone.
            /// </summary>
            C,

            /// <summary>
            /// Lower zone.
            /// </summary>
            D
        }

        #endregion Drop Target
    }
}
