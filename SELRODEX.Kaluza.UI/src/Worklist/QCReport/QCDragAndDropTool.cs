/*
 * Lets the QC report's analysis list grid act as a drag source and as a drop target for worklist
 * entries and dropped files. The constructor attaches this tool to the grid's rows presenter
 * through DragDropManager, either at once or when the grid loads. During a drag, OnDragEnter
 * stores the payload in info.Tag as WorklistDragData and builds the text adorner. On each move,
 * DropTargetMessageLoop (or OutsideWorklistDropTargetMessageLoop, which may scroll first)
 * recomputes a DropState and redraws the insertion marker from it. OnDropCompleted posts the load
 * and insert work to the dispatcher, and IsCompletedPending makes the other callbacks do nothing
 * until that work has reset the shared state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.LeveyJennings.Actions;
using SELRODEX.Kaluza.Model;
using Microsoft.Windows.Controls;
using DataGridRow = Microsoft.Windows.Controls.DataGridRow;
using DataGridCell = Microsoft.Windows.Controls.DataGridCell;
using DataGridRowsPresenter = Microsoft.Windows.Controls.DataGridRowsPresenter;
using DataGridColumnHeadersPresenter = Microsoft.Windows.Controls.DataGridColumnHeadersPresenter;

namespace SELRODEX.Kaluza.UI.Worklist.QCReport
{
    /// <summary>
    /// Acts as both drag source advisor and drop target advisor for the same rows presenter, so one
    /// instance holds the drag state for drags that start in the grid and for drags that arrive
    /// from elsewhere.
    /// </summary>
    public class QCDragAndDropTool : BaseTool, IDragSourceAdvisor, IDropTargetAdvisor
    {
        /// <summary>
        /// The four equal horizontal quarters of a row or item presenter, from top to bottom, as
        /// computed by GetDropZone. A and B fall in the upper half and C and D in the lower half.
        /// </summary>
        private enum DropZone
        {
            A, B, C, D
        }

        /// <summary>
        /// Origin used as the source point for TranslatePoint and as the reset value of the marker
        /// position.
        /// </summary>
        private readonly Point EmptyPoint = new Point(0.0, 0.0);

        /// <summary>
        /// Most recent drop state computed during a drag. ClearDropVisuals reads it to undo replace
        /// highlighting, the marker length lambda reads it, and QCDropAction applies it on a
        /// non-file drop. It is null before the first computation and is set back to null after
        /// each drop.
        /// </summary>
        private DropState State;
        /// <summary>
        /// While false, the length lambda given to InsertionMarker returns 0. ClearDropVisuals
        /// clears it and ApplyDropVisuals sets it for insert states.
        /// </summary>
        private bool ShowInsertionMarker;
        /// <summary>
        /// Set on every call of OutsideWorklistDropTargetMessageLoop and cleared only in
        /// OnDropCompleted. While it is true, ApplyDropVisuals keeps the insertion marker hidden.
        /// </summary>
        private bool DragFromWorklistOutSide;
        private InsertionMarker InsertionMarker;
        /// <summary>
        /// Where the insertion marker is drawn, reported through DropVisualLocation. The point is
        /// in grid coordinates plus the grid's vertical offset.
        /// </summary>
        private Point InsertionMarkerPoint;
        private DragFeedbackText DragAdorner;
        /// <summary>
        /// Where the drag text is drawn, reported through DragVisualLocation. It is set to the
        /// pointer position plus (20, 20) in AdornerLayerSource coordinates.
        /// </summary>
        private Point DragAdornerPoint;

        /// <summary>
        /// True from the moment a drop is accepted until the posted drop work has finished. While
        /// it is true, drag enter, leave, validation and move callbacks are ignored, so the state
        /// being consumed is not overwritten.
        /// </summary>
        private bool IsCompletedPending;

        /// <summary>
        /// The public constructor always asks for the tool to be registered with DragDropManager.
        /// </summary>
        public QCDragAndDropTool(QCReportView view)
            : this(view, true)
        { }

        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        private QCDragAndDropTool(QCReportView view, bool register)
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

            // RegisterAdvisors needs a DataGridRowsPresenter in the grid's visual tree. If the
            // view is not visible yet, registration waits for the grid's Loaded event.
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

            // Supplies the insertion marker's length, with w as the fallback. A hidden marker gets
            // 0. A container state gets the combined width of the first two grid columns. Any
            // other state gets the rows presenter's width, or w when no presenter is found.
            Func<double, double> getLength = (double w) => 
            {
                if (!ShowInsertionMarker)
                {
                    return 0.0;
                }
                if (State != null && State.IsContainerState)
                {
                    return view.AnalysisListGrid.Columns[0].ActualWidth + view.AnalysisListGrid.Columns[1].ActualWidth;
                }

                Microsoft.Windows.Controls.DataGridRowsPresenter drp = view.AnalysisListGrid.FindVisualChild<Microsoft.Windows.Controls.DataGridRowsPresenter>();
                if (drp != null)
                {
                    return drp.ActualWidth;
                }
                return w;
            };
            InsertionMarker = new InsertionMarker(View.AnalysisListGrid, getLength);
        }

        /// <summary>
        /// The handler stays attached until registration succeeds, so a Loaded event that fires
        /// before the rows presenter exists is retried on the next load. Removing a new delegate
        /// works because delegate equality compares target and method.
        /// </summary>
        private void ViewAnalysisListGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (RegisterAdvisors())
            {
                View.AnalysisListGrid.Loaded -= new RoutedEventHandler(ViewAnalysisListGrid_Loaded);
            }
        }

        /// <summary>
        /// Returns false and registers nothing when the rows presenter is not yet in the visual
        /// tree. Otherwise the same presenter is registered as both drag source and drop target.
        /// </summary>
        private bool RegisterAdvisors()
        {
            Microsoft.Windows.Controls.DataGridRowsPresenter presenter = View.AnalysisListGrid.FindVisualChild<Microsoft.Windows.Controls.DataGridRowsPresenter>();
            if (presenter != null)
            {
                DragDropManager.RegisterDragSourceAdvisor(presenter, this);
                DragDropManager.RegisterDropTargetAdvisor(presenter, this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Hides the base View with a typed cast. It returns null if the base view is not a
        /// QCReportView.
        /// </summary>
        public new QCReportView View
        {
            get
            {
                return base.View as QCReportView;
            }
        }

        #region BaseTool Overrides

        /// <summary>
        /// Keyboard focus moves to the analysis grid before the base handler runs, so keyboard
        /// input after a click goes to the grid.
        /// </summary>
        public override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            Keyboard.Focus(View.AnalysisListGrid);
            base.OnMouseDown(e);
        }

        #endregion

        #region IDragSourceAdvisor Members

        /// <summary>
        /// Drags started from this grid only ever offer a copy.
        /// </summary>
        public System.Windows.DragDropEffects SupportedEffects
        {
            get
            {
                return System.Windows.DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Returns null when no worklist entry is selected. Otherwise it returns a format named
        /// after WorklistDataObjectContents that holds empty contents. The real entries are read
        /// from View.Model.Worklist.SelectedEntries in OnDragEnter, not from this object.
        /// </summary>
        public DataObject GetDataObject(DependencyObject dragged)
        {
            if (View.Model.Worklist.SelectedEntryCount == 0)
            {
                return null;
            }
            return new DataObject(typeof(WorklistDataObjectContents).FullName, WorklistDataObjectContents.BuildEmpty());
        }

        /// <summary>
        /// Nothing is prepared when a drag starts; OnDragEnter builds the drag data instead.
        /// </summary>
        public void DragStarting(DependencyObject dragged, IDataObject dragObject, Point startPoint)
        { }

        /// <summary>
        /// Whatever the final effect, any replace highlighting and the insertion marker left by the
        /// drag are removed.
        /// </summary>
        public void DragFinished(DependencyObject dragged, DragDropEffects finalEffects)
        {
            ClearDropVisuals();
        }

        /// <summary>
        /// Rejects a drag that begins inside a text box so that text selection still works. Also
        /// rejects any element outside the rows presenter, such as headers or blank grid area.
        /// </summary>
        public bool IsDraggable(DependencyObject dragged)
        {
            if (dragged == null)
            {
                throw new ArgumentNullException("dragged");
            }

            // Make sure in text box for new protocol or data set field
            if (dragged.FindVisualParent<TextBox>() != null)
            {
                return false;
            }

            // Only allow drag out from grid area
            if (dragged.FindVisualParent<Microsoft.Windows.Controls.DataGridRowsPresenter>() == null)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region IDropTargetAdvisor Members

        /// <summary>
        /// Checks run in a fixed order: no data, drop in progress, over an application dialog, file
        /// drop, tagged drag data, and finally the internal worklist format. The first check that
        /// matches decides the result.
        /// </summary>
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

            // Check for private application dialogs
            if (DragAndDropUtilities.IsDraggingOverApplicationDialog(info))
            {
                return DragDropEffects.None;
            }
            // File drops from outside the application come through here. When OnDragEnter has
            // already tagged file contents, a single file not ending in .lmd, .fcs or .analysis
            // (in any case) rejects the whole drag.
            if (info.Data.GetDataPresent(DataFormats.FileDrop))
            {
                if (info.Tag != null)
                {
                    var wdd = info.Tag as WorklistDragData;
                    if (wdd != null && wdd.FileContents != null)
                    {
                        foreach (var file in wdd.FileContents.FileNames)
                        {
                            var isLmd = file.EndsWith(".lmd", StringComparison.CurrentCultureIgnoreCase);
                            var isFcs = file.EndsWith(".fcs", StringComparison.CurrentCultureIgnoreCase);
                            var isAnalysis = file.EndsWith(".analysis", StringComparison.CurrentCultureIgnoreCase);

                            var skip = !(isLmd || isFcs || isAnalysis);
                            if (skip)
                            {
                                return DragDropEffects.None;
                            }
                        }
                    }
                }
                // can be dragged from windows explorer
                if (View.Presenter.IsProtocolTemplateConfigured == false ||
                    View.Presenter.QCInputList.Count == Core.Constants.MaximumQCReportListCount)
                {
                    return DragDropEffects.None;
                }
                return DragDropEffects.Copy;
            }
            // Tagged drag data without a file-drop format arrives here; data tagged as coming from
            // the file system is judged on the worklist's fill level and file contents.
            var data = info.Tag as WorklistDragData;
            if (data != null)
            {
                // can be dragged from outside the app (items out of QC analysis list)
                if (data.IsFromWindowsExplorer)
                {
                    // When the worklist is at WorklistMax, copy is still shown as long as the
                    // pointer hit-tests onto some element of the view. Otherwise, a tag with no
                    // file names and no error messages is refused.
                    if (View.Model.Worklist.Count == WorklistUtilities.WorklistMax)
                    {
                        var hitTestResult = VisualTreeHelper.HitTest(View, info.GetPosition(View));
                        if (hitTestResult != null)
                        {
                            return DragDropEffects.Copy;
                        }
                        return DragDropEffects.None;
                    }
                    else if(data.FileContents.FileNames.Count == 0 && data.FileContents.ErrorMessages.Count == 0)
                    {
                        // no files present, and no error messages
                        return DragDropEffects.None;
                    }
                    else
                    {
                        return DragDropEffects.Copy;
                    }
                }
                // can be dragged from within the app (Samples list in worklist page)
                else if(DragDropManager.IsDragging)
                {
                    return DragDropEffects.Copy;
                }
                return DragDropEffects.None;
            }
            if (info.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return DragDropEffects.Copy;
            }
            // Beyond this point only the internal worklist format is considered;
            // GetDataPresent(Type) looks the format up by the type's full name, matching
            // GetDataObject.
            if (info.Data.GetDataPresent(typeof(WorklistDataObjectContents)) == false)
            {
                return DragDropEffects.None;
            }
            // An internal drag is refused when more than one QC entry is selected in the list.
            if (DragDropManager.IsDragging)
            {
                if (View.Presenter.QCInputList.SelectedList.Count > 1)
                {
                    return DragDropEffects.None;
                }
                return DragDropEffects.Copy;
            }
            return DragDropEffects.None;
        }

        /// <summary>
        /// Surface for the drag and drop adorners and the reference for pointer positions. When the
        /// view is hidden, the adorners go onto the nearest BaseView found by walking logical
        /// parents from View.Parent.
        /// </summary>
        public UIElement AdornerLayerSource
        {
            get
            {
                //if view is not visible, add adorner to mainWindow
                if (View.IsVisible == false)
                {
                    return View.Parent.FindLogicalParent<BaseView>();
                }
                return View;
            }
        }

        /// <summary>
        /// May be null when BuildDragAdorner found nothing to describe, in which case no drag text
        /// is shown.
        /// </summary>
        public Visual DragVisualFeedback
        {
            get
            {
                return DragAdorner;
            }
        }

        /// <summary>
        /// Always the insertion marker built in the constructor. Whether it shows anything depends
        /// on ShowInsertionMarker and InsertionMarkerPoint.
        /// </summary>
        public Visual DropVisualFeedback
        {
            get
            {
                return InsertionMarker;
            }
        }

        public Point DragVisualLocation
        {
            get
            {
                return DragAdornerPoint;
            }
        }

        public Point DropVisualLocation
        {
            get
            {
                return InsertionMarkerPoint;
            }
        }

        /// <summary>
        /// The drag payload is built only once per drag, on the first enter while info.Tag is still
        /// null. Later enters reuse the same WorklistDragData and adorner.
        /// </summary>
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

            if (info.Tag == null)
            {
                // Dropped files are read through the model's repository into file contents, and
                // the adorner text is taken from the file count.
                if (info.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    info.Tag = new WorklistDragData(GetDraggedFileContent(info, View.Model.Repository));
                    BuildDragAdorner(info);
                }
                else if(info.Data.GetDataPresent(typeof(WorklistDataObjectContents)))
                {
                    // Data set indexes are collected only when the worklist holds exactly one
                    // entry with children. IndexString is one-based, so "3" gives 2 and "0" gives
                    // -1, which is skipped. Convert.ToInt32 throws on text that is not a number.
                    List<Int32> dataSetsIndex = new List<Int32>();
                    foreach (QCReportEntryWrapper item in View.Presenter.QCInputList.SelectedList)
                    {
                        if (View.Model.Worklist.Count == 1 && View.Model.Worklist[0].Children != null)
                        {
                            Int32 index = Convert.ToInt32(item.IndexString) - 1;
                            if (index >= 0)
                            {
                                dataSetsIndex.Add(index);
                            }
                        }
                    }

                    // The selected entries are copied into a new list, so later selection changes
                    // in the model do not alter the dragged set. Any pending worklist reordering
                    // is cancelled after the adorner is built.
                    info.Tag = new WorklistDragData(View.Model,
                            new List<Kaluza.Model.WorklistEntry>(View.Model.Worklist.SelectedEntries), dataSetsIndex);
                    BuildDragAdorner(info);
                    View.CancelWorkListOrder();
                }
            }
        }
        
        /// <summary>
        /// Leaving the grid removes the marker and highlighting unless a drop is already being
        /// processed.
        /// </summary>
        public void OnDragLeave(IDragDropManagerEventInfo info)
        {
            if (IsCompletedPending)
            {
                return;
            }

            ClearDropVisuals();
        }

        /// <summary>
        /// The flag is reset first, before the null check, so a drop that came through the outside
        /// loop does not leave the marker suppressed for the next drag.
        /// </summary>
        public void OnDropCompleted(IDragDropManagerEventInfo info)
        {
            DragFromWorklistOutSide = false;
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if (IsCompletedPending)
            {
                return;
            }
            // The pending flag is raised before the work is posted. Any drag callbacks that arrive
            // between now and the dispatcher running the work then return early instead of
            // changing State or info.Tag.
            var wdd = info.Tag as WorklistDragData;
            IsCompletedPending = true;
            // The loading and insertion run later on the view's dispatcher at Normal priority.
            // This method returns before any data is loaded.
            View.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    // The drag data is loaded first and then published on the view through
                    // SetDraggedData. The finally block clears it again.
                    wdd.ExecuteLoad();
                    WorklistDragData.SetDraggedData(View, wdd);
                    if (wdd.FileContents != null && wdd.FileContents.FileNames.Count > 0)
                    {
                        var fileNames = wdd.FileContents.FileNames;
 
                        // The file names are copied into an array, the form expected by both QC
                        // actions below.
                        string[] fileArray = new string[fileNames.Count];
                        for (int i = 0; i < fileNames.Count; i++)
                        {
                            fileArray[i] = fileNames[i];
                        }

                        //Insert data into row[0] when no data
                        if (View.Presenter.QCInputList.Count == 0)
                        {
                            View.Presenter.CreateQCContainer = true;

                            //this will assure QC report order by this confection
                            OpenDataSetsForQCProcessingAction.ExecuteAppendToQCReportProcessList(
                                View.Presenter, fileArray,
                                new Action<Exception>(QCReportView.DisplayFileOpenErrors),
                                new Action(QCReportView.DisplayQCReportLimitReached));

                            // A worklist with entries is marked runtime-sorted and sorted. An
                            // empty worklist keeps its natural order.
                            if (View.Model.Worklist.Count > 0)
                            {
                                View.CurrentSortStatus = Kaluza.Model.SortStatus.RuntimeSorted;
                                View.Presenter.SortWorkList();
                            }
                            else
                            {
                                View.CurrentSortStatus = Kaluza.Model.SortStatus.NaturalOrder;
                            }
                            //Select the first data entry.
                     
                            foreach (QCReportEntryWrapper item in View.Presenter.QCInputList)
                            {
                                View.Presenter.QCInputList.AddSelectedList(item);
                            }
                            if (View.Model.Worklist.Count > 0)
                            {
                                SetUnLockAndComputeData();
                            }
                            if (View.Presenter.QCInputList.Count > 0)
                            {
                                View.Presenter.QCInputList.SelectedList.Clear();
                                View.Presenter.QCInputList.AddSelectedList(View.Presenter.QCInputList[0]);
                                View.Presenter.SetWorklistSelectedItem();
                            }
                        }
                        else
                        {
                            // The existing entries are snapshotted before the insert, so that
                            // afterwards only the entries the action added are selected. Contains
                            // uses the wrapper's equality.
                            List<QCReportEntryWrapper> existingItemList = new List<QCReportEntryWrapper>(View.Presenter.QCInputList);
                            View.AnalysisListGrid.UnselectAll();
                            View.Presenter.QCInputList.SelectedList.Clear();
                            View.Presenter.SelectedDataSet = null;
                            InsertMoreFilesToQCAction.Execute(View.Presenter, fileArray,
                                new Action<Exception>(QCReportView.DisplayFileOpenErrors),
                                new Action(QCReportView.DisplayQCReportLimitReached));
                            foreach (QCReportEntryWrapper item in View.Presenter.QCInputList)
                            {
                                if (existingItemList.Contains(item) == false)
                                {
                                    View.Presenter.QCInputList.AddSelectedList(item);
                                }
                            }
                            View.Presenter.SetWorklistSelectedItem();
                            SetUnLockAndComputeData();                            
                        }
                                                
                    }
                    else
                    {
                        // Drops without files, such as internal moves, are applied from the State
                        // computed by the last DropTargetMessageLoop.
                        QCDropAction.Execute(View.Presenter, State);
                    }
                }
                catch(Core.KaluzaException ex)
                {
                    if (ex.Messages.Count != 0)
                    {
                        throw;
                    }
                }
                finally
                {
                    // Runs even when the exception is rethrown. The tag, published drag data,
                    // visuals and State are cleared, and the pending flag is lowered last so
                    // callbacks resume only after the cleanup.
                    info.Tag = null;
                    WorklistDragData.SetDraggedData(View, null);
                    ClearDropVisuals();
                    State = null;
                    IsCompletedPending = false;
                }
            }));
        }

        /// <summary>
        /// Works on the first worklist entry and its Children, and reads the current QC selection.
        /// The selected entries are unlocked, the children take the first entry's protocol mode,
        /// and Levey-Jennings statistics are computed for the data sets behind the selected
        /// entries.
        /// </summary>
        private void SetUnLockAndComputeData()
        {                                                
            SetQCLockSatusAction.Execute(View.Model, View.Presenter.QCInputList.SelectedList, false);
            // Each child's protocol mode is overwritten with the mode of the first worklist
            // entry's protocol.
            foreach (Kaluza.Model.WorklistEntry we in View.Model.Worklist[0].Children)
            {
                we.Protocol.CurrentMode = View.Model.Worklist[0].Protocol.CurrentMode;
            }

            {
                List<DataSetRef> lstDataSetRef = new List<DataSetRef>();
                foreach (QCReportEntryWrapper item in View.Presenter.QCInputList.SelectedList)
                {
                    // IndexString is one-based, so "1" maps to data set ref 0. Values that give a
                    // negative index are skipped.
                    Int32 index = Convert.ToInt32(item.IndexString) - 1;
                    if (index >= 0)
                    {
                        // Whatever Find returns for the index is added as it is, including for an
                        // index the protocol has no ref for.
                        var childData = View.Model.Worklist[0].Protocol.DataSetRefs.Find(index);
                        lstDataSetRef.Add(childData);
                    }
                }

               {
                    // The compute action receives the whole collected list and runs through the
                    // model's Execute.
                    ComputeLJSatatisticsDataAction computeDataAction =
                    new ComputeLJSatatisticsDataAction(lstDataSetRef);
                   View.Model.Execute(computeDataAction);
               }
               
            }            
        }

        /// <summary>
        /// Called on each drag move over the grid. The old visuals are cleared before State is
        /// replaced, because ClearDropVisuals uses the old State's indexes to reset ReplaceType.
        /// </summary>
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

            DragAdornerPoint = Point.Add(info.GetPosition(AdornerLayerSource), new Vector(20, 20));
            ClearDropVisuals();
            // Container-only and heterogeneous selections both resolve through the same row-based
            // insert logic. Any other selection type appends at the end of the worklist.
            if (IsDraggingContainerEntries(info))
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
            
            //if No dropstate data disable cursor effect
            if (State.IsInsert == false && State.IsReplace == false)
            {
                info.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// True only when exactly one entry is dragged and its content type is Compensation.
        /// </summary>
        private static Boolean IsDraggingCompensationEntry(IDragDropManagerEventInfo info)
        {
            var worklist = WorklistDragData.GetWorklist(info);
            return worklist.Count == 1 && worklist[0].ContentType == ContentType.Compensation;
        }

        /// <summary>
        /// True when the selection type is ProtocolOnly and no dragged entry is a compensation. The
        /// flag turns true on the first compensation entry found.
        /// </summary>
        private static Boolean IsDraggingProtocolEntries(IDragDropManagerEventInfo info)
        {
            var worklist = WorklistDragData.GetWorklist(info);
            Boolean singleCompensation = false;
            foreach (var we in worklist)
            {
                if (we.ContentType == ContentType.Compensation)
                {
                    singleCompensation = true;
                    break;
                }
            }
            return WorklistUtilities.FindSelectionType(worklist) == ListContent.ProtocolOnly && singleCompensation == false;
        }

        /// <summary>
        /// True when the selection type is CompositeOnly or CompensationOnly.
        /// </summary>
        private static Boolean IsDraggingContainerEntries(IDragDropManagerEventInfo info)
        {
            var worklist = WorklistDragData.GetWorklist(info);
            var type = WorklistUtilities.FindSelectionType(worklist);

            return type == ListContent.CompositeOnly || type == ListContent.CompensationOnly;
        }

        private static Boolean IsDraggingHeterogeneousEntries(IDragDropManagerEventInfo info)
        {
            var worklist = WorklistDragData.GetWorklist(info);
            var type = WorklistUtilities.FindSelectionType(worklist);
            return type == ListContent.Heterogeneous;
        }

        /// <summary>
        /// Always appends: the insert index equals the current worklist count, with the Standard
        /// insert type.
        /// </summary>
        private DropState GetUnknownDropState(IDragDropManagerEventInfo info)
        {
            return DropState.BuildInsertState(
                View.Model.Worklist.Count,
                View.Model.Worklist.Count,
                WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
        }

        /// <summary>
        /// A compensation can be dropped on a protocol row, or on a child of another row's data
        /// column. A hidden view, blank area, a row without data columns or a compensation row
        /// gives the empty state. Outside the data column, or off any child, the whole row's
        /// compensation is replaced.
        /// </summary>
        private DropState GetCompensationEntryDropState(IDragDropManagerEventInfo info)
        {
            // when the regular tab not be initialized.
            if (View.IsVisible == false)
            {
                return DropState.Empty;
            }

            Point position = info.GetPosition(View.AnalysisListGrid);
            FrameworkElement hit = View.AnalysisListGrid.InputHitTest(position) as FrameworkElement;
            DataGridRow row = hit.FindVisualParent<DataGridRow>();
            if (row == null)
            {
                // drag over a empty row
                return DropState.Empty;
            }

            QCReportEntryWrapper qcwrapper = row.DataContext as QCReportEntryWrapper;
            
            if (qcwrapper.Entry.HasDataColumns == false)
            {
                // can't overlay when it doesn't have data
                return DropState.Empty;
            }

            // Index of the row's container in the grid, the index that a whole-row replacement
            // targets.
            Int32 overlayIndex = View.AnalysisListGrid.ItemContainerGenerator.IndexFromContainer(row);
            if (qcwrapper.Entry.IsProtocol())
            {
                return DropState.BuildReplaceState(WorklistUnit.Compensation, new List<Int32> { overlayIndex });
            }
            else if (qcwrapper.Entry.IsCompensation())
            {
                return DropState.Empty;
            }
            DataGridCell cell = hit.FindVisualParent<DataGridCell>();
            if (cell == null)
            {
                return DropState.BuildReplaceState(WorklistUnit.Compensation, new List<Int32> { overlayIndex });
            }
            if (cell.Column.DisplayIndex != WorklistPresenter.DataColumnIndex)
            {
                // should have replaced protocol
                return DropState.BuildReplaceState(WorklistUnit.Compensation, new List<Int32> { overlayIndex });
            }

            Pair<Int32, ContentPresenter> index = GetContainerChildIndex(info, cell);
            if (index.First == -1)
            {
                return DropState.BuildReplaceState(WorklistUnit.Compensation, new List<Int32> { overlayIndex });
            }
            // Over a child in the data column, only that child's compensation inside the row is
            // replaced.
            return DropState.BuildReplaceChildState(overlayIndex, WorklistUnit.Compensation, new List<Int32> { index.First });
        }

        /// <summary>
        /// Container entries use exactly the same rules as heterogeneous entries.
        /// </summary>
        private DropState GetContainerEntriesDropState(IDragDropManagerEventInfo info)
        {
            return GetHeterogeneousEntriesDropState(info);
        }

        private DropState GetHeterogeneousEntriesDropState(IDragDropManagerEventInfo info)
        {
            // The upper half of a row (zones A and B) inserts before it and the lower half (C and
            // D) after it. For example, with a 40 px row, y = 25 falls in C, so row 5 gives insert
            // index 6.
            Func<IDragDropManagerEventInfo, DataGridRow, FrameworkElement, DropState> func = (i, r, h) =>
            {
                Int32 row = View.AnalysisListGrid.ItemContainerGenerator.IndexFromContainer(r);
                DropZone zone = GetDropZone(r.ActualHeight, info.GetPosition(r));

                return DropState.BuildInsertState(row + ((zone == DropZone.A || zone == DropZone.B) ? 0 : 1), 
                    View.Model.Worklist.Count,
                    WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            };

            return GetDropState(info, func);
        }
        
        /// <summary>
        /// Shared front end for the row-based drop states. The cases that depend on no particular
        /// row are handled here, and the rest goes to func with the row and element under the
        /// pointer.
        /// </summary>
        private DropState GetDropState(IDragDropManagerEventInfo info,
            Func<IDragDropManagerEventInfo, DataGridRow, FrameworkElement, DropState> func)
        {
            // when the regular tab not be initialized.
            if (View.IsVisible == false)
            {
                // A hidden grid cannot be hit-tested, so the drop appends at the end.
                return DropState.BuildInsertState(View.Model.Worklist.Count, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
        
            DataGridRowsPresenter drp = View.AnalysisListGrid.FindVisualChild<DataGridRowsPresenter>();
            // The position is taken relative to the rows presenter, so Y <= 0 means the pointer is
            // at or above the first row. Within the presenter's width this inserts at 0 with a
            // Standard marker; to the side it uses Home, which shows the page-up triangles.
            Point dropPointInGrid = info.GetPosition(drp);
            if (dropPointInGrid.Y <= 0.00)
            {
                if (0 <= dropPointInGrid.X && dropPointInGrid.X <= drp.ActualWidth)
                {
                    // this is the top right index
                    return DropState.BuildInsertState(0, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
                }

                //drag to the region upon the header
                return DropState.BuildInsertState(0, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Home);
            }
        
            FrameworkElement hit = View.AnalysisListGrid.InputHitTest(info.GetPosition(View.AnalysisListGrid)) as FrameworkElement;
            DataGridRow row = hit.FindVisualParent<DataGridRow>();
            // No row under the pointer means blank area below the rows. This appends at the end,
            // with a Standard marker within the presenter's width and an End marker outside it.
            if (row == null)
            {
                if (0 <= dropPointInGrid.X && dropPointInGrid.X <= drp.ActualWidth)
                {
                    return DropState.BuildInsertState(View.Model.Worklist.Count, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
                }

                return DropState.BuildInsertState(View.Model.Worklist.Count, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.End);
            }
        
            return func(info, row, hit);
        }

        /// <summary>
        /// Decides between inserting rows and inserting or replacing children inside a container
        /// row. The row's quarter decides the row-level insert index. The child's quarter decides
        /// whether to insert a child before or after it, or to replace children starting at it.
        /// </summary>
        private DropState GetOverContainerEntryDropState(IDragDropManagerEventInfo info, DataGridRow row, DependencyObject hit)
        {
            Int32 rowIndex = View.AnalysisListGrid.ItemContainerGenerator.IndexFromContainer(row);
            DataGridRow container = View.AnalysisListGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
            if (container == null)
            {
                return DropState.BuildInsertState(rowIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }

            // Zones A and B insert before this row and zones C and D after it.
            DropZone zone = GetDropZone(row.ActualHeight, info.GetPosition(container));
            Int32 insertIndex = rowIndex + ((zone == DropZone.A || zone == DropZone.B) ? 0 : 1);
            DataGridCell cell = hit.FindVisualParent<DataGridCell>();
            if (cell == null)
            {
                return DropState.BuildInsertState(insertIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard); 
            }
            // When any dragged entry has no data set, it cannot go into the children, so the
            // row-level insert is used.
            if (WorklistDragData.GetAllEntriesHaveDataSets(info) == false)
            {
                // drag data from Data Sets to Protocols
                return DropState.BuildInsertState(insertIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
            if (cell.Column.DisplayIndex != WorklistPresenter.DataColumnIndex)
            {
                return DropState.BuildInsertState(insertIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
            
            Pair<Int32, ContentPresenter> index = GetContainerChildIndex(info, cell);
            Int32 childIndex = index.First;
            ContentPresenter presenter = index.Second;
            if (childIndex == -1)
            {
                return DropState.BuildInsertState(insertIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
         
            // The quarter is recomputed against the child under the pointer. A inserts before the
            // child, D inserts after it, and B or C replace.
            zone = GetDropZone(presenter.ActualHeight, info.GetPosition(presenter));
            if (zone == DropZone.A || zone == DropZone.D)
            {
                // at the first half, insert
                return DropState.BuildInsertChildState(
                    rowIndex,
                    childIndex + ((zone == DropZone.A) ? 0 : 1),
                    View.Model.Worklist[rowIndex].Children.Count);
            }

            Int32 insertIndexOfChild = -1;
            var indexes = new List<Int32>();
            // One child is replaced for each dragged entry, starting at childIndex. When the row
            // runs out of children, the rest switch to insertion. For example, 3 entries at
            // childIndex 1 in a row with 2 children replace child 1 and insert at 2.
            for (int insert = WorklistDragData.GetWorklist(info).Count, i = childIndex; i < insert + childIndex; i++)
            {
                if (View.Presenter.QCInputList[rowIndex].Children.Count <= i)
                {
                    insertIndexOfChild = i;
                    break;
                }

                indexes.Add(i);
            }

            if (insertIndexOfChild == -1)
            {
                // only replace
                return DropState.BuildReplaceChildState(rowIndex, WorklistUnit.Analysis, indexes);
            }
            // insert and replace
            return DropState.BuildInsertAndReplaceChildState(rowIndex, insertIndexOfChild, View.Model.Worklist[rowIndex].Children.Count,
                WorklistUnit.Analysis, indexes);
        }

        /// <summary>
        /// Decides whether dropping over a protocol row inserts new rows, or replaces the data set
        /// or protocol of one or more rows. The replace kind follows the column under the pointer.
        /// Replacing needs the pointer in zone B or C.
        /// </summary>
        private DropState GetOverProtocolEntryDropState(IDragDropManagerEventInfo info, DataGridRow row, Visual hit)
        {
            Int32 rowIndex = View.AnalysisListGrid.ItemContainerGenerator.IndexFromContainer(row);
            DropZone zone = GetDropZone(row.ActualHeight, info.GetPosition(row));
            Int32 insertIndex = rowIndex + ((zone == DropZone.A || zone == DropZone.B) ? 0 : 1);

            DataGridCell cell = hit.FindVisualParent<DataGridCell>();
            if (cell == null)
            {
                return DropState.BuildInsertState(insertIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
            
            WorklistUnit unit = WorklistUnit.None;
            // Only the data and protocol columns can be replaced; any other column leaves the unit
            // at None and falls back to inserting.
            if (cell.Column.DisplayIndex == WorklistPresenter.DataColumnIndex)
            {
                unit = WorklistUnit.DataSet;
            }
            if (cell.Column.DisplayIndex == WorklistPresenter.ProtocolColumnIndex)
            {
                unit = WorklistUnit.Protocol;
            }
            
            IList<Int32> indices = WorklistDragData.GetIndexesInWorklist(info);
            if (zone == DropZone.A || zone == DropZone.D)
            {
                // at the first half, insert
                return DropState.BuildInsertState(insertIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
            if (unit == WorklistUnit.None)
            {
                return DropState.BuildInsertState(insertIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
            if (unit == WorklistUnit.DataSet && WorklistDragData.GetAllEntriesHaveDataSets(info) == false)
            {
                // drag protocols to Data Sets
                return DropState.BuildInsertState(insertIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
            if (unit == WorklistUnit.Protocol && WorklistDragData.GetAllEntriesHaveProtocol(info) == false)
            {
                // drag data Sets to protocols
                return DropState.BuildInsertState(insertIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
            // If the first dragged entry already sits at this row, replacing would overwrite the
            // entry with itself, so an insert is used.
            if (indices != null && indices[0] == rowIndex)
            {
                // do not need to replace itself
                return DropState.BuildInsertState(insertIndex, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
            Int32 count = WorklistDragData.GetWorklist(info).Count;
            // A single file from the file system dropped on a selected row replaces that unit in
            // every selected sample row, not just the one under the pointer.
            if (WorklistDragData.GetIsFromWindowsExplorer(info) && count == 1 && 
                View.Presenter.QCInputList[rowIndex].Entry.IsSelected)
            {
                return DropState.BuildReplaceState(unit, WorklistUtilities.GetIndexes(View.Model.Worklist,
                    (we) => { return we.IsSelected && we.ContainerType == ContainerType.Sample; }));
            }

            Int32 insertIndexOfSample = -1;
            var indexes = new List<Int32>();
            // Consecutive protocol rows from rowIndex are replaced, one per dragged entry. It
            // stops at the worklist's end or the first non-protocol row, and the rest are inserted
            // there. Bounds are checked against the model worklist while rows are read from
            // QCInputList at the same index. For example, 2 entries at row 3 in a 4-row worklist
            // replace row 3 and insert at 4.
            for (Int32 insert = count, i = rowIndex; i < insert + rowIndex; i++)
            {
                // row > worklist count
                if (View.Model.Worklist.Count <= i)
                {
                    insertIndexOfSample = View.Model.Worklist.Count;
                    break;
                }
                // row is not protocol
                
                if (View.Presenter.QCInputList[i].Entry.IsProtocol() == false)
                {
                    insertIndexOfSample = i;
                    break;
                }

                indexes.Add(i);
            }

            if (insertIndexOfSample == -1)
            {
                // only replace
                return DropState.BuildReplaceState(unit, indexes);
            }
            // insert and replace
            return DropState.BuildInsertAndReplaceState(insertIndexOfSample, View.Model.Worklist.Count, unit, indexes);
        }

        /// <summary>
        /// Returns the index and presenter of the item under the pointer within the ItemsControl in
        /// the cell. The result is (-1, null) when the cell has no ItemsControl or the pointer is
        /// over blank space. A presenter that is not one of the control's containers also gives
        /// index -1.
        /// </summary>
        private static Pair<Int32, ContentPresenter> GetContainerChildIndex(IDragDropManagerEventInfo info, DataGridCell cell)
        {
            ItemsControl items = cell.FindVisualChild<ItemsControl>();
            if (items == null)
            {
                // can't be in LJ, composite, etc.
                return new Pair<int, ContentPresenter>(-1, null);
            }

            FrameworkElement presenter = items.InputHitTest(info.GetPosition(items)) as FrameworkElement;
            if (presenter == null)
            {
                // blank space
                return new Pair<int, ContentPresenter>(-1, null);
            }

            // The hit element may be a descendant of the item's ContentPresenter, so the presenter
            // is found by walking visual parents.
            ContentPresenter contentPresenter = presenter as ContentPresenter;
            if (contentPresenter == null)
            {
                contentPresenter = presenter.FindVisualParent<ContentPresenter>();
            }
            return new Pair<int, ContentPresenter>(items.ItemContainerGenerator.IndexFromContainer(contentPresenter), contentPresenter);
        }

        /// <summary>
        /// Reads the dropped paths from the FileDrop format, which is an array of path strings,
        /// into FileContents. Unless the contents as a whole are of compensation type, the
        /// compensation files among them are marked as errors.
        /// </summary>
        public static FileContents GetDraggedFileContent(IDragDropManagerEventInfo info, Kaluza.Model.IRepository repository)
        {
            var fileDataObjects = info.Data.GetData(DataFormats.FileDrop) as string[];
            
            var fileContents = new FileContents(fileDataObjects, repository, false);
            if (!fileContents.IsCompensationContentType())
            {
                fileContents.MarkCompensationFilesAsErrors();
            }
            return fileContents;
        }

        #endregion

        #region Visuals

        /// <summary>
        /// With no worklist entries, the text comes from the number of dragged files: none leaves
        /// DragAdorner null, one uses the single-file text, and more use the count. Otherwise the
        /// text follows the content type. A content type that matches no branch keeps the previous
        /// adorner.
        /// </summary>
        private void BuildDragAdorner(IDragDropManagerEventInfo info)
        {
            var worklist = WorklistDragData.GetWorklist(info);
            if (worklist.Count == 0)
            {
                var count = WorklistDragData.GetTotalNumberFilesDragged(info);
                if (count == 0)
                {
                    DragAdorner = null;
                    return;
                }
                if(count == 1)
                {
                    BuildDragAdorner(SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1File);
                    return;
                }
                
                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyFiles, count));
                return;
            }     
            var firstEntry = worklist[0];
            var contentType = WorklistUtilities.FindContentType(worklist);
            var lc = WorklistUtilities.FindSelectionType(worklist);

            if (contentType == ContentType.Protocol)
            {
                BuildProtocolDragAdorner(worklist, firstEntry, lc);
                return;
            }
            if (contentType == ContentType.Sample)
            {
                BuildDataSetDragAdorner(worklist, firstEntry, lc);
                return;
            }
            if (contentType == ContentType.Compensation)
            {
                BuildDragAdorner(SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_Compensation);
                return;
            }
            if (contentType == ContentType.Analysis)
            {
                BuildAnalysisDragAdorner(worklist, firstEntry, lc);
                return;
            }
            if (contentType == ContentType.Unknown)
            {
                BuildUnknownDragAdorner(worklist, firstEntry);
                return;
            }
        }

        /// <summary>
        /// A single entry is described by its protocol name, with wording chosen by selection type.
        /// Several entries show a count. A single heterogeneous entry falls through to the
        /// many-analysis text with count 1.
        /// </summary>
        private void BuildProtocolDragAdorner(Kaluza.Model.Worklist entries, Kaluza.Model.WorklistEntry firstEntry, ListContent lc)
        {
            if (entries.Count == 1)
            {
                if (lc == ListContent.ProtocolOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Protocol, firstEntry.Protocol.Name));
                    return;
                }
                if (lc == ListContent.CompositeOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Composite, firstEntry.Protocol.Name));
                    return;
                }

                if (lc == ListContent.CompensationOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Compensation, firstEntry.Protocol.Name));
                    return;
                }

                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyAnalysis, entries.Count));
                return;
            }
            if (lc == ListContent.ProtocolOnly)
            {
                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyProtocols, entries.Count));
                return;
            }
            if (lc == ListContent.CompositeOnly)
            {
                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyComposites, entries.Count));
                return;
            }
            if (lc == ListContent.CompensationOnly)
            {
                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyCompensation, entries.Count));
                return;
            }
            BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyAnalysis, entries.Count));
        }

        /// <summary>
        /// A single protocol-only entry is named by its data set's display name, while composite
        /// and compensation entries use the protocol name. Every multi-entry case shows the data
        /// set count.
        /// </summary>
        private void BuildDataSetDragAdorner(Kaluza.Model.Worklist entries, Kaluza.Model.WorklistEntry firstEntry, ListContent lc)
        {
            if (entries.Count == 1)
            {
                if (lc == ListContent.ProtocolOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1DataSet, firstEntry.DataSet.DisplayName));
                    return;
                }
                if (lc == ListContent.CompositeOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Composite, firstEntry.Protocol.Name));
                    return;
                }

                if (lc == ListContent.CompensationOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Compensation, firstEntry.Protocol.Name));
                    return;
                }

                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyDataSets, entries.Count));
                return;
            }
            BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyDataSets, entries.Count));
        }

        /// <summary>
        /// All single-entry cases use the same one-analysis text. The name comes from the data
        /// set's display name for protocol-only entries and from the protocol name for composite or
        /// compensation entries.
        /// </summary>
        private void BuildAnalysisDragAdorner(Kaluza.Model.Worklist entries, Kaluza.Model.WorklistEntry firstEntry, ListContent lc)
        {
            if (entries.Count == 1)
            {
                if (lc == ListContent.ProtocolOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Analysis, firstEntry.DataSet.DisplayName));
                    return;
                }
                if (lc == ListContent.CompositeOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Analysis, firstEntry.Protocol.Name));
                    return;
                }

                if (lc == ListContent.CompensationOnly)
                {
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Analysis, firstEntry.Protocol.Name));
                    return;
                }

                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyAnalysis, entries.Count));
                return;
            }
            BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                        SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyAnalysis, entries.Count));
        }

        /// <summary>
        /// For one entry, a named data set wins over the protocol name, and the protocol wording
        /// depends on whether the entry is a protocol, composite or compensation. If both names are
        /// empty, no text is built and the previous adorner stays.
        /// </summary>
        private void BuildUnknownDragAdorner(Kaluza.Model.Worklist entries, Kaluza.Model.WorklistEntry firstEntry)
        {
            if (entries.Count == 1)
            {
                if (!string.IsNullOrEmpty(firstEntry.DataSet.Name))
                {
                   BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                            SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Analysis, firstEntry.DataSet.DisplayName));
                    return;
                }
                if (!string.IsNullOrEmpty(firstEntry.Protocol.Name))
                {
                    if (firstEntry.IsProtocol())
                    {
                        BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                            SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Protocol, firstEntry.Protocol.Name));
                        return;
                    }
                    if (firstEntry.IsComposite())
                    {
                        BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                            SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Composite, firstEntry.Protocol.Name));
                        return;
                    }
                    if (firstEntry.IsCompensation())
                    {
                        BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                            SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_1Compensation, firstEntry.Protocol.Name));
                        return;
                    }
                    BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                            SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyAnalysis, entries.Count));
                    return;
                }
            }
            else
            {
                BuildDragAdorner(string.Format(CultureInfo.CurrentCulture,
                            SELRODEX.Kaluza.UI.Properties.Resources.Worklist_Drag_ManyAnalysis, entries.Count));
            }
        }

        /// <summary>
        /// Each call replaces the adorner with a new text visual; the old one is dropped.
        /// </summary>
        private void BuildDragAdorner(String text)
        {
            DragAdorner = new DragFeedbackText
                              {
                                  Description = text
                              };
        }

        /// <summary>
        /// Undoes the replace highlighting of the current State. For a container state that is the
        /// container row and each of its children; otherwise each replace index. The marker is then
        /// hidden and invalidated. State itself is kept, so callers can replace it afterwards.
        /// </summary>
        private void ClearDropVisuals()
        {
            if (State != null)
            {
                if (State.IsContainerState)
                {
                    View.Presenter.QCInputList[State.ContainerIndex].ReplaceType = WorklistUnit.None;
                    foreach (var qc in View.Presenter.QCInputList[State.ContainerIndex].Children)
                    {
                        qc.ReplaceType = WorklistUnit.None;
                    }
                }
                else
                {
                    foreach (var index in State.ReplaceIndexes)
                    {
                        View.Presenter.QCInputList[index].ReplaceType = WorklistUnit.None;
                    }
                }
            }
            
            ShowInsertionMarker = false;
            InsertionMarkerPoint = EmptyPoint;
            InsertionMarker.InvalidateVisual();
        }

        /// <summary>
        /// Only insert states get a marker; a replace-only state draws nothing here. Nothing is
        /// drawn while the view is hidden, since its rows cannot be located.
        /// </summary>
        private void ApplyDropVisuals()
        {
            // when the regular tab not be initialized.
            if (View.IsVisible == false)
            {
                return;
            }

            if (State.IsInsert)
            {
                DataGridRowsPresenter drp = View.AnalysisListGrid.FindVisualChild<DataGridRowsPresenter>();
                DataGridColumnHeadersPresenter chp = View.AnalysisListGrid.FindVisualChild<DataGridColumnHeadersPresenter>();
                Double offsetY = VisualTreeHelper.GetOffset(View.AnalysisListGrid).Y;

                // Inside a container, the marker sits at the top of the child at InsertIndex. If
                // there is no such child, it sits below the last one. Without an inner
                // ItemsControl, the marker is moved down by the presenter's desired height.
                if (State.IsContainerState)
                {
                    // composite or compensation
                    DataGridRow row = View.AnalysisListGrid.ItemContainerGenerator.ContainerFromIndex(State.ContainerIndex) as DataGridRow;
                    ItemsControl items = row.FindVisualChild<ItemsControl>();
                    if (items == null)
                    {
                        // these compensation entries don't have logical children
                        InsertionMarkerPoint = new Point(
                            InsertionMarkerPoint.X,
                            InsertionMarkerPoint.Y + drp.DesiredSize.Height);
                    }
                    else
                    {
                        DataGridCell cell = items.ItemContainerGenerator.ContainerFromIndex(WorklistPresenter.DataColumnIndex) as DataGridCell;
                        items = cell.FindVisualChild<ItemsControl>();
                        if (items == null)
                        {
                            // these compensation entries don't have logical children
                            InsertionMarkerPoint = new Point(
                                InsertionMarkerPoint.X,
                                InsertionMarkerPoint.Y + drp.DesiredSize.Height);
                        }
                        else
                        {
                            var container = items.ItemContainerGenerator.ContainerFromIndex(State.InsertIndex) as ContentPresenter;
                            if (container == null)
                            {
                                InsertionMarkerPoint = new Point(0, items.TranslatePoint(EmptyPoint, View.AnalysisListGrid).Y + items.ActualHeight + offsetY);
                            }
                            else
                            {
                                InsertionMarkerPoint = new Point(0, container.TranslatePoint(EmptyPoint, View.AnalysisListGrid).Y + offsetY);
                            }
                        }
                    }
                }
                else
                {
                    // The marker is kept below the column header. For example, a 24 px header with
                    // a grid offset of 10 gives 35.
                    Double headerOffset = chp.ActualHeight + offsetY + 1;

                    //Not hit other analysis entries, just insertion.
                    DataGridRow tempRow =
                      View.AnalysisListGrid.ItemContainerGenerator.ContainerFromIndex(State.InsertIndex) as DataGridRow;
                    // When the target row is not realized, the marker first goes below the header
                    // for index 0, or below the whole presenter otherwise. If the row before it is
                    // realized and its bottom lies higher, the marker moves up to that bottom
                    // instead.
                    if (tempRow == null)
                    {
                        if (State.InsertIndex == 0)
                        {
                            InsertionMarkerPoint = new Point(0, headerOffset);
                        }
                        else
                        {
                            InsertionMarkerPoint = new Point(0, headerOffset + drp.DesiredSize.Height);
                        }

                        tempRow =
                      View.AnalysisListGrid.ItemContainerGenerator.ContainerFromIndex(State.InsertIndex - 1) as DataGridRow;
                        if (tempRow != null)
                        {
                            Double existingInsertPoint =
                                headerOffset + tempRow.TranslatePoint(EmptyPoint, drp).Y + tempRow.ActualHeight;
                            if (existingInsertPoint < InsertionMarkerPoint.Y)
                            {
                                InsertionMarkerPoint = new Point(0, existingInsertPoint);
                            }
                        }
                    }
                    else
                    {
                        // A realized row puts the marker at its top edge. A row scrolled above the
                        // header is clamped to the header bottom.
                        Double y = headerOffset + tempRow.TranslatePoint(EmptyPoint, drp).Y;
                        InsertionMarkerPoint = new Point(0, y < headerOffset ? headerOffset : y);
                    }
                }
                // The marker stays hidden while the pointer is handled by the outside-worklist
                // loop.
                ShowInsertionMarker = !DragFromWorklistOutSide;
                // End insertions show the page-down triangles, Home insertions the page-up
                // triangles, and Standard ones neither.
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
        }

        /// <summary>
        /// Splits the height into four equal quarters. For height 40 the limits are 10, 20 and 30:
        /// y = 5 gives A, 15 gives B, 25 gives C and 35 gives D. Negative y gives A and y at or
        /// past the height gives D.
        /// </summary>
        private static DropZone GetDropZone(Double height, Point pt)
        {
            Double zoneHeight = height / 4;
            if (pt.Y < zoneHeight)
            {
                return DropZone.A;
            }
            else if (zoneHeight <= pt.Y && pt.Y < zoneHeight * 2)
            {
                return DropZone.B;
            }
            else if (zoneHeight * 2 <= pt.Y && pt.Y < zoneHeight * 3)
            {
                return DropZone.C;
            }
            return DropZone.D;
        }
        #endregion

        #region Scrolling

        /// <summary>
        /// Handles moves reported from outside the grid. Just above or below the rows presenter,
        /// within its width, it scrolls one line and appends. For a hidden view, an empty worklist,
        /// or any other position, it falls back to DropTargetMessageLoop.
        /// </summary>
        public void OutsideWorklistDropTargetMessageLoop(IDragDropManagerEventInfo info)
        {
            DragFromWorklistOutSide = true;
            ShowInsertionMarker = false;
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if (View.IsVisible == false)
            {
                DropTargetMessageLoop(info);
                return;
            }
            DataGridRowsPresenter drp = View.AnalysisListGrid.FindVisualChild<DataGridRowsPresenter>();
            Point position = info.GetPosition(drp);
            Double width = drp.ActualWidth;
            Double height = drp.ActualHeight;

            if (View.Model.Worklist.Count == 0)
            {
                DropTargetMessageLoop(info);
                return;
            }
            // Above the rows presenter scrolls up one line; the check below scrolls down one line.
            // Both require the pointer to lie within the presenter's width.
            if (position.Y < 0 && 0 <= position.X && position.X <= width)
            {
                ScrollAndUpdateDragState(info, true);
                return;
            }

            if (position.Y > height && 0 <= position.X && position.X <= width)
            {
                ScrollAndUpdateDragState(info, false);
                return;
            }
            DropTargetMessageLoop(info);
        }

        /// <summary>
        /// Scrolls one line and then rebuilds the drop state in the same order as the normal loop.
        /// A single dragged compensation gets the empty state; anything else appends at the end of
        /// the worklist.
        /// </summary>
        private void ScrollAndUpdateDragState(IDragDropManagerEventInfo info, Boolean lineup)
        {
            DataGridRowsPresenter drp = View.AnalysisListGrid.FindVisualChild<DataGridRowsPresenter>();
            if (lineup)
            {
                drp.LineUp();
            }
            else
            {
                drp.LineDown();
            }

            DragAdornerPoint = Point.Add(info.GetPosition(AdornerLayerSource), new Vector(20, 20));
            ClearDropVisuals();
            // A lone compensation entry cannot be appended, so the state is empty and the cursor
            // effect is turned off below.
            if (IsDraggingCompensationEntry(info))
            {
                State = DropState.Empty;
            }
            else
            {
                Int32 row = View.Model.Worklist.Count;
                State = DropState.BuildInsertState(row, View.Model.Worklist.Count, WorklistDragData.GetIsFromWindowsExplorer(info), InsertType.Standard);
            }
                   
            ApplyDropVisuals();
            
            //if No dropstate data disable cursor effect
            if (State.IsInsert == false && State.IsReplace == false)
            {
                info.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Walks the realized children of the rows presenter from the top (lineup) or the bottom.
        /// Each child is mapped to a worklist index, and the walk stops at the first child whose
        /// neighbour's index differs by exactly 1, or at the last child. That index is then shifted
        /// by 4.
        /// </summary>
        private Int32 FindTheInsertPositionInQCReportWorklist(Boolean lineup, DataGridRowsPresenter dgrp)
        {
            Int32 relativePosition = -1;
            Int32 childPosition = lineup ? 0 : dgrp.Children.Count - 1;
            while (true)
            {
                Int32 current = -1;
                Int32 next = -1;
                if (lineup)
                {
                    if (childPosition < dgrp.Children.Count)
                    {
                        current = GetIndexFromDataGridChild(dgrp.Children[childPosition]);
                    }
                    if (childPosition + 1 < dgrp.Children.Count)
                    {
                        next = GetIndexFromDataGridChild(dgrp.Children[childPosition + 1]);
                    }
                }
                else
                {
                    if (childPosition >= 0)
                    {
                        current = GetIndexFromDataGridChild(dgrp.Children[childPosition]);
                    }
                    if (childPosition - 1 >= 0)
                    {
                        next = GetIndexFromDataGridChild(dgrp.Children[childPosition - 1]);
                    }
                }
                if (current == -1)
                {
                    break;
                }
                if (next == -1)
                {
                    relativePosition = current;
                    break;
                }

                // Adjacent rows whose worklist indexes differ by exactly 1 end the walk at the
                // current child.
                if (Math.Abs(next - current) == 1)
                {
                    relativePosition = current;
                    break;
                }

                childPosition += lineup ? 1 : -1;
            }
            Int32 position;
            // Worked values: scrolling up from index 7 gives 11 and from 3 gives 3. Scrolling down
            // in a 20-entry worklist from 18 gives 19 and from 10 gives 6. With no realized
            // children, -1 goes through the same arithmetic.
            if (lineup)
            {
                position = relativePosition <= 4 ? relativePosition : relativePosition + 4;
            }
            else
            {
                position = View.Model.Worklist.Count - relativePosition <= 4 ? relativePosition + 1 : relativePosition - 4;
            }
            return position;
        }

        /// <summary>
        /// Linear search of the model worklist by unique id. Returns the first match, or -1 when no
        /// entry has that id.
        /// </summary>
        private Int32 FindIndex(Guid value)
        {
            for (Int32 index = 0; index < View.Model.Worklist.Count; index++)
            {
                if (View.Model.Worklist[index].UniqueId == value)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Maps a rows presenter child to its position in the model worklist, through its
        /// QCReportEntryWrapper data context and the entry's unique id.
        /// </summary>
        private Int32 GetIndexFromDataGridChild(UIElement element)
        {
            FrameworkElement dgrItem = element as FrameworkElement;
            QCReportEntryWrapper dataContext = dgrItem.DataContext as QCReportEntryWrapper;
            Int32 indexItemInWork = FindIndex(dataContext.Entry.UniqueId);
            return indexItemInWork;
        }

        #endregion


    }
}
