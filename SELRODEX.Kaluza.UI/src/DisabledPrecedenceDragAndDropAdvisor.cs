/*
 * Lets gates in the disabled list box be dragged out, and accepts drops on that list box and its
 * expander header by asking the presenter to change the dropped gates' enabled state. The
 * constructor registers this instance with DragDropManager: as drag source for the list, and as
 * drop target for both the list and the header. Detach removes those registrations and clears the
 * view and presenter references. During a drag, DragStarting or OnDragEnter builds a text visual
 * from the gate names, and DropTargetMessageLoop tracks the mouse in coordinates of the list's
 * enclosing Grid. On drop, the presenter is called only when the gates come from the enabled set.
 */
namespace SELRODEX.Kaluza.UI
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Common.DragDropUtilities;
    using SELRODEX.Kaluza.UI.Common.Resources;
    using SELRODEX.Kaluza.UI.Pane;

    internal class DisabledPrecedenceDragAndDropAdvisor : IDragSourceAdvisor, IDropTargetAdvisor
    {
        /// <summary>
        /// Passed unchanged, together with the adorner source, to the shared validity check in
        /// IsValidDragData.
        /// </summary>
        private const int Threshold = 150;
        private ColorPrecedencePresenter Presenter;
        private UIElement _DragVisual;
        private ListBox _DisabledListBox;
        private Expander _DisabledHeader;
        private Border _InsertionMarker;
        private Point _DragVisualLocation;

        public DisabledPrecedenceDragAndDropAdvisor(ColorPrecedencePresenter presenter, ColorPrecedenceView view)
        {
            this.Presenter = presenter;
            this._DisabledListBox = view.DisabledList;
            this._DisabledHeader = view.DisabledHeader;

            this._InsertionMarker = new Border();
            this._InsertionMarker.BorderBrush = AllStyles.FindResource<Brush>(view, SystemColors.HotTrackBrushKey);
            this._InsertionMarker.BorderThickness = new Thickness(2);
            // At construction the list may not be laid out yet, so this size can be zero;
            // DropVisualLocation resizes the marker every time it is read.
            this._InsertionMarker.Height = this._DisabledListBox.RenderSize.Height;
            this._InsertionMarker.Width = this._DisabledListBox.RenderSize.Width;

            DragDropManager.RegisterDragSourceAdvisor(this._DisabledListBox, this);
            DragDropManager.RegisterDropTargetAdvisor(this._DisabledListBox, this);
            DragDropManager.RegisterDropTargetAdvisor(this._DisabledHeader, this);
        }

        public void Detach()
        {
            DragDropManager.UnregisterDragSourceAdvisor(this._DisabledListBox);
            DragDropManager.UnregisterDropTargetAdvisor(this._DisabledListBox);
            DragDropManager.UnregisterDropTargetAdvisor(this._DisabledHeader);

            this._DisabledListBox = null;
            this._DisabledHeader = null;
            this.Presenter = null;
        }

        #region IDragSourceAdvisor Members

        public bool IsDraggable(DependencyObject dragged)
        {
            return ColorPrecedenceDragDropCommon.IsDraggable(dragged, this._DisabledListBox);
        }

        public DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Move; }
        }

        public DataObject GetDataObject(DependencyObject dragged)
        {
            return ColorPrecedenceDragDropCommon.GetDataObject(dragged, this._DisabledListBox);
        }

        public void DragStarting(DependencyObject dragged, IDataObject dragObject, Point startPoint)
        {
            var items = new System.Collections.ObjectModel.Collection<string>();
            // Each selected item is cast to ObservableGate by the foreach, so any other item type
            // in the list would throw InvalidCastException.
            foreach (ObservableGate g in this._DisabledListBox.SelectedItems)
            {
                items.Add(g.Name);
            }
            this._DragVisual = ColorPrecedenceDragDropCommon.MakeDragFeedbackText(items);
        }

        public void DragFinished(DependencyObject dragged, DragDropEffects finalEffects)
        {
            //No action needed, implemented as a part of the DragSourceAdvisor Interface
        }

        #endregion

        #region IDropTargetAdvisor Members

        public DragDropEffects IsValidDragData(IDragDropManagerEventInfo info)
        {
            return ColorPrecedenceDragDropCommon.IsValidDragData(info, AdornerLayerSource, Threshold);
        }

        public void OnDropCompleted(IDragDropManagerEventInfo info)
        {
            var gateDragData = info.Data.GetData(typeof(GateDragData)) as GateDragData;
            // Only the first dragged name is tested. If it belongs to an enabled gate, the whole
            // batch goes to ChangeEnabledState; gates that are already disabled, as when dragging
            // within this list, return without change.
            if (!this.Presenter.EnabledGates.Any(G => G.Name == gateDragData.Names[0]))
            {
                return;
            }
            this.Presenter.ChangeEnabledState(gateDragData.Names);

        }

        public System.Windows.Media.Visual DragVisualFeedback
        {
            get { return this._DragVisual; }
        }

        public System.Windows.Media.Visual DropVisualFeedback
        {
            get { return this._InsertionMarker; }
        }

        public Point DragVisualLocation
        {
            get { return this._DragVisualLocation; }
        }

        public Point DropVisualLocation
        {
            get
            {
                // The marker is stretched over the whole Grid at each read, so it follows any
                // resize; the returned point is the Grid origin expressed in the adorner source,
                // which is that same Grid.
                this._InsertionMarker.Height = this.Grid.RenderSize.Height;
                this._InsertionMarker.Width = this.Grid.RenderSize.Width;
                return this.Grid.TranslatePoint(new Point(0, 0), this.AdornerLayerSource);
            }
        }

        public UIElement AdornerLayerSource
        {
            get { return this.Grid; }
        }

        private Grid Grid
        {
            // This walks up the visual tree from the list box on every access rather than caching
            // the result, so it always reflects the current tree.
            get { return VisualTreeUtilities.FindVisualParent<Grid>(this._DisabledListBox); }
        }

        public void OnDragEnter(IDragDropManagerEventInfo info)
        {
            if (!info.Data.GetDataPresent(typeof(GateDragData)))
            {
                return;
            }

            var gateDragData = info.Data.GetData(typeof(GateDragData)) as GateDragData;
            // The visual is rebuilt from the drag data's own names, so a drag that started in
            // another list still shows feedback over this target.
            this._DragVisual = ColorPrecedenceDragDropCommon.MakeDragFeedbackText(gateDragData.Names);
        }

        public void OnDragLeave(IDragDropManagerEventInfo info)
        {
            //No action needed, implemented as a part of the DropTargetAdvisor Interface
        }

        public void DropTargetMessageLoop(IDragDropManagerEventInfo info)
        {
            // Converts the current screen mouse position into Grid coordinates; DragVisualLocation
            // hands this value back to the manager.
            this._DragVisualLocation = this.Grid.PointFromScreen(MousePosition.CurrentScreenPoint);
        }
        #endregion
    }
}
