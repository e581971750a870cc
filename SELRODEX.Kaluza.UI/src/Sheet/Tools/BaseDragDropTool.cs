/*
 * Adapts the sheet view to the DragDropManager by registering this tool as both drag-source
 * advisor and drop-target advisor. As a source, it decides which elements may start a drag and
 * builds the data object: gate data in Alt mode, otherwise serialized sheet items. It also builds
 * the visual shown while dragging. As a target, OnDragEnter picks a DragMode (Gating, Overlay or
 * Regular), DropTargetMessageLoop updates effects and positions, and OnDropCompleted executes the
 * model action. Regular mode hands positioning and dropping to the abstract subclass hooks.
 * OnDragEnter must run before the message loop and drop, because both branch on the mode it sets;
 * DragFinished resets the shared drag state.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Tools
{
    /// <summary>
    /// Adapter for the DragDropManager
    /// </summary>
    public abstract class BaseDragDropTool : BaseSheetTool, IDragSourceAdvisor, IDropTargetAdvisor
    {
        /// <summary>
        /// Static, so one visual is shared by every instance of this class and its subclasses.
        /// DragStarting sets it, OnDragEnter replaces it for gate drags, and DragFinished clears
        /// it; OnDragLeave clears it only in Gating mode.
        /// </summary>
        private static Visual _DragVisual;

        /// <summary>
        /// Where the drag visual is drawn, in AdornerLayerSource coordinates; DropTargetMessageLoop
        /// recomputes it on each call.
        /// </summary>
        private Point _DragVisualLocation;
        /// <summary>
        /// Where the item was grabbed, relative to its border. It is set only when exactly one item
        /// is selected; otherwise it stays (0,0) and the visual's corner follows the pointer.
        /// </summary>
        private Point _DragVisualLocationOffset;
        /// <summary>
        /// Pointer position relative to ScrollingElement, without scroll offsets; HitTest and the
        /// message loop add the current offsets to it.
        /// </summary>
        private Point _FlowScrollPoint;
        private DragMode _DragMode;

        /// <summary>
        /// Sheet position of the item the drag began on, recorded in GetDataObject; subclasses snap
        /// relative to it and DragFinished resets it to (0,0).
        /// </summary>
        protected Point DraggedItemInitialPoint { get; private set; }

        protected BaseDragDropTool(SheetBaseView bv)
            : base(bv)
        {
            DraggedItemInitialPoint = new Point(0, 0);
            // Registration is tied to SheetView and stays until Detach unregisters both advisors.
            DragDropManager.RegisterDragSourceAdvisor(SheetView, this);
            DragDropManager.RegisterDropTargetAdvisor(SheetView, this);
        }

        /// <summary>
        /// Make a visual to display while dragging. If a single item, then show an image of item. 
        /// If multiple items, then show a count.
        /// </summary>
        protected virtual Visual MakeDragVisual(DependencyObject dragged)
        {
            // The selection count, not the dragged element, decides between an item snapshot and a
            // count label.
            int count = SheetPresenter.Sheet.GetSelectedItemsCount();

            if (count == 1)
            {
                // The snapshot is taken of the item view's parent Border, so the item's frame is
                // included in the image.
                Border originalBorder = dragged.GetSheetItemView().Parent as Border;

                // The size is rounded up to whole pixels at 96 DPI, so one device-independent unit
                // maps to one pixel; for example, a 120.3 x 80.7 border renders into a 121 x 81
                // bitmap.
                RenderTargetBitmap bitmapSource = new RenderTargetBitmap((int)Math.Ceiling(originalBorder.ActualWidth), (int)Math.Ceiling(originalBorder.ActualHeight),
                    96, 96, PixelFormats.Pbgra32);
                bitmapSource.Render(originalBorder);

                Border dragBorder = new Border();
                Image image = new Image();

                dragBorder.BorderThickness = new Thickness(1);
                dragBorder.BorderBrush = AllStyles.FindGlobalResource<Brush>(SystemColors.ControlDarkBrushKey);
                dragBorder.Background = AllStyles.FindGlobalResource<Brush>(SystemColors.WindowBrushKey);
                // Half opacity lets the sheet under the dragged image stay visible.
                dragBorder.Opacity = 0.5;
                dragBorder.Width = originalBorder.ActualWidth;
                dragBorder.Height = originalBorder.ActualHeight;
                image.Width = originalBorder.ActualWidth;
                image.Height = originalBorder.ActualHeight;
                image.Source = bitmapSource;
                dragBorder.Child = image;

                return dragBorder;
            }

            // Every count other than one, including zero, shows the formatted count text instead
            // of an image.
            return new DragFeedbackText(String.Format(CultureInfo.CurrentCulture, Resources.Sheet_PlotSheetDragText, count));
        }

        /// <summary>
        /// Optional subclass override for startup work
        /// </summary>
        protected virtual void OnDragStartOverride()
        {
        }

        /// <summary>
        /// Optional subclass override for cleanup work
        /// </summary>
        protected virtual void OnDragEndOverride()
        {
        }

        /// <summary>
        /// Undoes the two registrations made in the constructor, so the manager no longer consults
        /// this tool for SheetView.
        /// </summary>
        public void Detach()
        {
            DragDropManager.UnregisterDragSourceAdvisor(SheetView);
            DragDropManager.UnregisterDropTargetAdvisor(SheetView);
        }

        /// <summary>
        /// Visual to display while dragging
        /// </summary>
        public static Visual DragVisual
        {
            get { return _DragVisual; }
            set { _DragVisual = value; }
        }

        /// <summary>
        /// The element which is scrolling.
        /// </summary>
        protected SheetItemPanel ScrollingElement
        {
            get { return SheetView.ItemPanel; }
        }

        #region IDragSourceAdvisor Members

        /// <summary>
        /// Dragging is allowed only while the selection tool is active and the element is not
        /// inside a slider, text box or scroll bar. The owning item view must also exist and report
        /// CanBeDragged.
        /// </summary>
        public bool IsDraggable(DependencyObject dragged)
        {
            if ((!(SheetView.Tool is SelectionTool)))
            {
                return false;
            }

            // Disable drag from slider in the popup
            Slider slider = dragged.FindVisualParent<Slider>();

            if (slider != null)
            {
                return false;
            }

            // Disable drag from a text box in case popup edit
            TextBox textBox = dragged.FindVisualParent<TextBox>();

            if (textBox != null)
            {
                return false;
            }

            // Disable drag if in scroll bar
            ScrollBar scrollBar = dragged.FindVisualParent<ScrollBar>();

            if (scrollBar != null)
            {
                return false;
            }

            BaseSheetItemView view = dragged.GetSheetItemView();
            // only allow dragging from a subset of views

            return view != null && view.CanBeDragged;
        }

        /// <summary>
        /// Returns null to refuse a drag. The Alt key is read once, so the gate branch, the flow
        /// pruning and the serialization all use the same value.
        /// </summary>
        public DataObject GetDataObject(DependencyObject dragged)
        {
            if ((!(this.SheetView.Tool is SelectionTool)))
            {
                return null;
            }

            BaseSheetItemView view = dragged.GetSheetItemView();

            if ((view == null) || (!view.CanBeDragged))
            {
                return null;
            }

            bool isAltMode = _IsAltMode();

            if (isAltMode)
            {
                // If Alt-mode gate data cannot be built, execution falls through to ordinary
                // serialization, still flagged as Alt mode.
                DataObject dataObject = AltModeDataObject(view);

                if (dataObject != null)
                {
                    return dataObject;
                }
            }

            // drag/drop support
            if (PlotSheetPresenter != null
                && !isAltMode
                && PlotSheetPresenter.Sheet.GroupingMode == GroupingMode.Flow)
            {
                // In Flow grouping, only selected items from the dragged item's dataset stay
                // selected. For example, dragging an item from dataset 2 deselects selected items
                // from dataset 0 or 1 before serialization.
                int dataSetIndex = view.Presenter.Node.Item.GetDataSetIndex();

                // same dataset index? normally we would want them all in one dataset...
                // otherwise, unselect all items that are not from the dataset the user is dragging
                bool changes = false;

                foreach (SheetItemNode node in SheetPresenter.Sheet.GetSelectedItems())
                {
                    if ((node.Item.IsSelected) && (node.Item.GetDataSetIndex() != dataSetIndex))
                    {
                        node.Item.IsSelected = false;
                        node.Item.IsAlignFocus = false;
                        changes = true;
                    }
                }

                if (changes)
                {
                    // The model is notified once, and only if at least one item was deselected.
                    SheetPresenter.Model.PerformChange();
                }
            }

            NodeWrapper w = NodeWrapper.FindWrapperByNode(view.Presenter.Node, this.SheetPresenter);

            // Records the wrapper's position at drag start; BaseReportDragDropTool uses it as the
            // base when snapping.
            DraggedItemInitialPoint = new Point(w.XPos, w.YPos);
            // Serializes the current selection, which reflects any pruning done above.
            return BaseSerializedData.Create(this.SheetPresenter, false, isAltMode);
        }

        /// <summary>
        /// Checks a selected tree-plot bar first, then a single selected gate on the item; any
        /// other case returns null.
        /// </summary>
        private static DataObject AltModeDataObject(BaseSheetItemView view)
        {
            // check TreePlot special cases first
            TreePlotInteractionTool tool = view.Tool as TreePlotInteractionTool;

            // A SelectedBarIndex of -1 means no bar is selected, so the boolean-gate case is
            // skipped.
            if ((tool != null) && tool.SelectedBarIndex != -1)
            {
                BooleanGateDefinition definition = AddNewBooleanGateAction.BooleanGateFromTreeBar((TreePlotSheetItem)view.Presenter.Node.Item, tool.SelectedBarIndex);

                if (definition != null)
                {
                    // Carries the gate expression, so the drop can create a new boolean gate
                    // before using it.
                    return new DataObject(new GateDragData(definition.DataSetIndex, definition.Name, definition.Expression));
                }
            }

            // general case (alt-mode, single selected gates)
            IList<Model.Gate> gates = view.Presenter.Node.Item.GetSelectedGates();

            if (gates.Count == 1)
            {
                // Carries only a gate name without an expression, so IsValidDragData accepts it
                // only if the gate already exists in the protocol.
                return new DataObject(new GateDragData(gates[0].DataSetRef.Index, new Collection<string> { gates[0].Name }));
            }

            // no gate manipulations
            return null;
        }

        /// <summary>
        /// Start dragging. Prepare the visual to be used while dragging.
        /// </summary>
        public void DragStarting(DependencyObject dragged, IDataObject dragObject, Point startPoint)
        {
            // Gate drags carry no SheetItemSerializedData and get no visual here; OnDragEnter
            // gives them a text visual instead.
            if (!dragObject.GetDataPresent(typeof(SheetItemSerializedData)))
            {
                return;
            }

            int selCount = this.SheetPresenter.Sheet.GetSelectedItemsCount();

            if (selCount == 1)
            {
                // only true when one item is selected
                BaseSheetItemView view = dragged.GetSheetItemView();
                // Converts the start point from sheet-view coordinates into the item's parent
                // coordinates, which gives the grab point inside the border that the message loop
                // later subtracts.
                _DragVisualLocationOffset = this.AdornerLayerSource.TransformToVisual((Visual)view.Parent).Transform(startPoint);
            }

            DragVisual = MakeDragVisual(dragged);
            // subclass may want to call this to do specialized work at the beginning of a drag
            OnDragStartOverride();
        }

        /// <summary>
        /// As a source this tool offers only Move, although IsValidDragData reports Copy or Move as
        /// a target.
        /// </summary>
        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Move; }
        }

        public void DragFinished(DependencyObject dragged, DragDropEffects finalEffects)
        {
            // Clears all shared drag state before the subclass cleanup hook runs.
            _DragVisual = null;
            _DragVisualLocationOffset = new Point(0, 0);
            DraggedItemInitialPoint = new Point(0, 0);
            OnDragEndOverride();
        }
        #endregion

        #region IDropTargetAdvisor Members

        public UIElement AdornerLayerSource
        {
            get { return this.SheetView; }
        }

        private delegate bool isAltModeDel();
        /// <summary>
        /// Static delegate that reports whether Alt is currently held, tested as a flag so other
        /// modifiers may be held too.
        /// </summary>
        private static isAltModeDel _IsAltMode = delegate()
        {
            return (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.Alt;
        };

        public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info)
        {
            // Drops are refused outside Normal interaction mode, and unless this tool or a
            // selection tool is the active tool.
            if (SheetPresenter.InteractionMode != InteractionMode.Normal || !((SheetView.Tool == this) || (SheetView.Tool is SelectionTool)))
            {
                return DragDropEffects.None;
            }

            if (info.Data.GetDataPresent(typeof(SheetItemSerializedData)))
            {
                SheetItemSerializedData data = info.Data.GetData(typeof(SheetItemSerializedData)) as SheetItemSerializedData;

                // Serialized data that cannot be loaded is refused in every application type.
                if (!data.IsLoadableVersion)
                {
                    return DragDropEffects.None;
                }

                // FCS, anything goes
                if (AnalysisModel.ApplicationType == ApplicationType.Fcs)
                {
                    // In the Fcs application type, any loadable sheet items are accepted.
                    return DragDropEffects.Copy | DragDropEffects.Move;
                }

                // Acq, filter out restricted item types
                if ((data.ItemsRestrictedToAnalysis > 0) || !data.ItemType.IsValidForAcquisition())
                {
                    // Otherwise, data with items restricted to analysis, or an item type not valid
                    // for acquisition, is refused.
                    return DragDropEffects.None;
                }

                return DragDropEffects.Copy | DragDropEffects.Move;
            }

            // Data that is neither serialized sheet items nor GateDragData is refused.
            GateDragData gateData = info.Data.GetData(typeof(GateDragData)) as GateDragData;

            if (gateData == null)
            {
                return DragDropEffects.None;
            }

            Model.Protocol protocol = SheetPresenter.WorklistEntry.Protocol;
            Model.DataSetRef dataSetRef = protocol.DataSetRefs.Find(gateData.DataSetIndex);

            // Gate data needs exactly one name, plus either an existing gate of that name in the
            // dataset or an expression to create it from.
            if (gateData.Names.Count != 1 || (protocol.Gates.Find(dataSetRef, gateData.Names[0]) == null && gateData.Expression == null))
            {
                return DragDropEffects.None;
            }

            return DragDropEffects.Copy | DragDropEffects.Move;
        }

        /// <summary>
        /// Gets the visual used to provide feedback during the drag and drop operation.
        /// </summary>
        public Visual DragVisualFeedback
        {
            get { return _DragVisual; }
        }

        /// <summary>
        /// Gets the visual used to provide feedback for the drop location.
        /// </summary>
        public Visual DropVisualFeedback
        {
            // No drop-location visual is provided, so the drop location is always reported as
            // (0,0).
            get { return null; }
        }

        /// <summary>
        /// Gets the location of the visual used to provide drag feedback.
        /// </summary>
        public Point DragVisualLocation
        {
            get { return _DragVisualLocation; }
        }

        /// <summary>
        /// Gets the location of the visual used to provide drop feedback.
        /// </summary>
        public Point DropVisualLocation
        {
            get { return new Point(0, 0); }
        }

        /// <summary>
        /// Runs repeatedly while the drag is over this target; it repositions the drag visual and
        /// sets the effects or drop position for the current mode.
        /// </summary>
        public void DropTargetMessageLoop(IDragDropManagerEventInfo info)
        {
            // Get the mouse position relative to ScrollingElement
            _FlowScrollPoint = info.GetPosition(ScrollingElement);

            // Get the mouse position relative to AdornerLayerSource
            _DragVisualLocation = info.GetPosition(AdornerLayerSource);

            // Move the visual by its original offset values
            _DragVisualLocation.X -= _DragVisualLocationOffset.X;
            // For example, with the pointer at (200,150) and a grab offset of (30,20), the
            // visual's corner is placed at (170,130) before the shift below.
            _DragVisualLocation.Y -= _DragVisualLocationOffset.Y;

            // Shifts the visual 10 units right of the computed position.
            _DragVisualLocation.X += 10;

            // Get the mouse position relative to ItemsPanel
            Point scrollPoint = new Point(_FlowScrollPoint.X + ScrollingElement.HorizontalOffset,
                _FlowScrollPoint.Y + ScrollingElement.VerticalOffset);

            // Regular mode delegates to the subclass with the pointer in scrolled panel
            // coordinates and skips hit testing.
            if (_DragMode == DragMode.Regular)
            {
                RecalculateDropPosition(info, scrollPoint);
                return;
            }

            NodeWrapper node = HitTest();

            // Gating allows Move only when the topmost item under the pointer displays gated
            // events or is a statistics item, and its dataset index matches the gate's.
            if (_DragMode == DragMode.Gating)
            {
                info.Effects = DragDropEffects.None;

                if (node != null)
                {
                    IDisplaysGatedEvents sItem = node.Node.Item as IDisplaysGatedEvents;

                    if (sItem != null)
                    {
                        GateDragData gdd = info.Data.GetData(typeof(GateDragData)) as GateDragData;

                        if (sItem.DataSetRef.Index == gdd.DataSetIndex)
                        {
                            info.Effects = DragDropEffects.Move;
                        }
                    }
                    else
                    {
                        StatisticsSheetItem lItem = node.Node.Item as StatisticsSheetItem;

                        if (lItem != null)
                        {
                            GateDragData gdd = info.Data.GetData(typeof(GateDragData)) as GateDragData;

                            if (lItem.DataSetRef.Index == gdd.DataSetIndex)
                            {
                                info.Effects = DragDropEffects.Move;
                            }
                        }
                    }
                }
            }
            else if (_DragMode == DragMode.Overlay)
            {
                bool valid = false;

                if (node != null)
                {
                    OverlaySheetItem overlaySheetItem = node.Node.Item as OverlaySheetItem;
                    // Overlay allows Copy only onto an overlay item that still has room for
                    // another layer.
                    valid = overlaySheetItem != null && overlaySheetItem.OverlayLayers.Count < OverlayLayerCollection.MaximumLayerCount;
                }

                info.Effects = valid ? DragDropEffects.Copy : DragDropEffects.None;
            }
        }

        /// <summary>
        /// A special form of hit-testing used exclusively for drag/drop.  It finds the last item it would have
        /// given a hit for.
        /// </summary>
        private NodeWrapper HitTest()
        {
            // Probes a 1x1 rectangle at the pointer in panel-content coordinates, adding the
            // scroll offsets to the stored pointer point.
            IEnumerable<NodeWrapper> hits = SheetView.ItemPanel.HitTest(new Rect(_FlowScrollPoint.X + ScrollingElement.HorizontalOffset,
                _FlowScrollPoint.Y + ScrollingElement.VerticalOffset, 1, 1));

            // When items overlap, the one with the highest Layer wins; null is returned when
            // nothing is under the pointer.
            return hits.OrderByDescending(a => a.Layer).FirstOrDefault();
        }

        public void OnDropCompleted(IDragDropManagerEventInfo info)
        {
            if (_DragMode == DragMode.Regular)
            {
                DoDrop(info.Data);
                // Asks WPF to requery command states, since the drop may have changed what
                // commands can do.
                CommandManager.InvalidateRequerySuggested();
                return;
            }

            NodeWrapper node = HitTest();

            if (_DragMode == DragMode.Gating)
            {
                GateDragData gateData = (GateDragData)info.Data.GetData(typeof(GateDragData));
                // Collects up to two actions so that a gate created here and its use on the target
                // item are executed together.
                CompoundAction action = new CompoundAction(Resources.Sheet_TreeBarGate);

                if (gateData.Expression != null)
                {
                    // The new boolean gate is added before the action that references it by name.
                    action.Add(new AddNewBooleanGateAction(new WorklistModelSelection(SheetPresenter.WorklistEntry), gateData.DataSetIndex,
                        gateData.Names[0], gateData.Expression));
                }

                // Statistics items receive the gate through a legend action; other items get it as
                // their input gate.
                if (node.Node.Item is StatisticsSheetItem)
                {
                    action.Add(new AddLegendPlotGateAction(new SheetItemSelection(SheetPresenter.WorklistEntryIndex, node.Node), gateData.DataSetIndex,
                        gateData.Names[0]));
                }
                else
                {
                    action.Add(new SelectInputGateAction(new SheetItemSelection(SheetPresenter.WorklistEntryIndex, node.Node), gateData.Names[0]));
                }

                // A lone action is executed unwrapped; for example, a drag with no expression
                // yields one action, so the compound is skipped.
                SheetPresenter.Model.Execute(action.Actions.Count == 1 ? action.Actions[0] : action);
            }
            else if (_DragMode == DragMode.Overlay)
            {
                OverlaySheetItem overlaySheetItem = node.Node.Item as OverlaySheetItem;

                if (overlaySheetItem != null)
                {
                    SheetItemSerializedData data = info.Data.GetData(typeof(SheetItemSerializedData)) as SheetItemSerializedData;
                    // The dropped sheet items are added as layers of the overlay item under the
                    // pointer.
                    AddOverlayLayerAction.AddLayersFromExternalData(SheetPresenter, overlaySheetItem, data);
                }
            }
        }

        public void OnDragEnter(IDragDropManagerEventInfo info)
        {
            // Making this tool active lets IsValidDragData pass its active-tool check; the scroll
            // timer runs until OnDragLeave stops it.
            SheetView.Tool = this;
            ScrollTimerWrapper.Start(SheetView);
            if (info.Data.GetDataPresent(typeof(GateDragData)))
            {
                _DragMode = DragMode.Gating;
                // Gate drags replace the shared visual with a text label of the gate name.
                _DragVisual = new DragFeedbackText(((GateDragData)info.Data.GetData(typeof(GateDragData))).Names[0]);
            }
            else
            {
                // Any data that is not gate data is treated as serialized sheet items; its
                // AddAsOverlayLayers flag chooses between Overlay and Regular mode.
                SheetItemSerializedData sheetItemSerializedData = info.Data.GetData(typeof(SheetItemSerializedData)) as SheetItemSerializedData;

                if (sheetItemSerializedData.AddAsOverlayLayers)
                {
                    _DragMode = DragMode.Overlay;
                }
                else
                {
                    _DragMode = DragMode.Regular;
                    // Only Regular mode calls the subclass hook, so subclasses build their drag
                    // state just for ordinary item moves.
                    OnDragEnterOverride(info, sheetItemSerializedData);
                }
            }
        }

        internal abstract void OnDragEnterOverride(IDragDropManagerEventInfo info, SheetItemSerializedData data);

        public void OnDragLeave(IDragDropManagerEventInfo info)
        {
            ScrollTimerWrapper.Stop();
            // Restores a fresh selection tool, undoing the tool switch made in OnDragEnter.
            SheetView.Tool = new SelectionTool(SheetView);

            if (_DragMode == DragMode.Regular)
            {
                OnDragLeaveOverride(info);
            }
            else if (_DragMode == DragMode.Gating)
            {
                _DragVisual = null;
            }

            if (SheetPresenter != null)
            {
                // Refreshes the presenter after the tool change and any subclass cleanup.
                SheetPresenter.Update();
            }
        }

        /// <summary>
        /// Regular-mode hooks: leave cleanup, per-move repositioning with the pointer in scrolled
        /// panel coordinates, and the final drop.
        /// </summary>
        protected abstract void OnDragLeaveOverride(IDragDropManagerEventInfo info);
        protected abstract void RecalculateDropPosition(IDragDropManagerEventInfo info, Point scrollPoint);
        protected abstract void DoDrop(IDataObject obj);
        #endregion
    }
}
