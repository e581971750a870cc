using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using SELRODEX.Kaluza.UI.Sheet.Actions;

using ModifierKeys = System.Windows.Input.ModifierKeys;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    /// <remarks>
    /// This is the primary extensibility point for defining new or modified plot interaction behaviour. It adheres
    /// to the following principles:
    ///   - Operations are initiated within the OnXXXX methods.
    ///   - Operations are terminated, either by user action (via return to the default tool) or by programmatic
    ///     cancellation, see CancelCurrentOperation. (There should be no need to duplicate cancellation in internal
    ///     logic.)
    ///   - Cancellable operations are only completed after becoming inactive, either through cancellation or user
    ///     action. (This is broadly similar to the Title control's TitleTool which preview changes until focus is
    ///     lost).
    ///   - While a cancellable operation is active the tool is responsible for updating the UI, whether indirectly
    ///     through model manipulation or via direct view manipulation.
    ///   - While a cancellable operation is active the tool is responsible for initialising and maintaining the
    ///     cursor. To initialise the cursor set the Cursor member of the CaptureEventArgs within OnMouseDownOutsideCapture.,
    ///     To maintain the cursor set the Cursor member of the MouseEventArgs within OnMouseMove.
    ///   - Once the operation is complete the tool should call Host.ResetToDefaultTool, possibly after persisting a
    ///     record of the operation.
    ///   - The tool is allowed to maintain an internal state (indeed some operations require this).
    ///   - It is assumed that the derived tool consumes any captured mouse events via the Handled member of the provided
    ///     EventArgs.
    /// </remarks>
    public class PlotInteractionTool : BaseTool
    {
        private SingleSelectionGateMenu ActiveGatingMenu;

        public new PlotSheetItemView View
        {
            get
            {
                return base.View as PlotSheetItemView;
            }
        }

        protected internal AnalysisModel Model
        {
            get
            {
                return (AnalysisModel)View.Model;
            }
        }

        public ISheetItemHost Host
        {
            get
            {
                return View.Presenter.Host;
            }
        }

        public PlotInteractionTool(PlotSheetItemView view)
            : base(view)
        {
        }

        /// <summary>
        /// Running the action with after-execute processing turned off lets a preview be shown
        /// while the operation stays active; it is either finished or undone later.
        /// </summary>
        protected internal void ExecuteCancellableOperation(IAction action)
        {
            Model.ShouldPerformAfterExecute = false;
            Model.Execute(action, false);
        }
        
        /// <summary>
        /// The flag is restored and the tool reset before the final run, so the committed action
        /// gets full after-execute processing.
        /// </summary>
        protected internal void FinishCancellableOperation(IAction action)
        {
            Model.ShouldPerformAfterExecute = true;
            Host.ResetToDefaultTool();
            Model.Execute(action, true);
        }
        
        /// <summary>
        /// Undoing the preview assumes the cancellable action is the most recent one on the undo
        /// stack.
        /// </summary>
        protected internal void CancelCurrentOperation()
        {
            Model.ShouldPerformAfterExecute = true;
            Host.ResetToDefaultTool();

            if (Model.CanUndo())
            {
                Model.Undo(false);
            }
        }

        protected internal void UpdateSheetItemSelection(bool forceSingleSelection)
        {
            SheetItem item = View.Presenter.Node.Item;

            // Without forcing, clicking an item that is already selected keeps the current
            // multi-selection.
            if (!forceSingleSelection && item.IsSelected)
            {
                return;
            }

            // Modifiers must match exactly, so Shift with Control counts as neither and replaces
            // the selection.
            bool isShiftSelecting = !forceSingleSelection && Keyboard.Modifiers == ModifierKeys.Shift;
            bool isControlSelecting = !forceSingleSelection && Keyboard.Modifiers == ModifierKeys.Control;

            if (isControlSelecting)
            {
                View.Presenter.Host.Sheet.FlipItemSelectionState(View.Presenter.Node, View.Model);
            }
            else if (isShiftSelecting)
            {
                View.Presenter.Host.Sheet.AnchorSelection(View.Presenter.Node, View.Model);
            }
            else
            {
                View.Presenter.Host.Sheet.ReplaceSheetItemSelection(View.Presenter.Node, View.Model);
            }
        }

        protected internal void UpdateSheetItemSelection(bool forceSingleSelection, bool allowDeselection)
        {
            SheetItem item = View.Presenter.Node.Item;
            bool isShiftSelecting = !forceSingleSelection && Keyboard.Modifiers == ModifierKeys.Shift;
            bool isControlSelecting = !forceSingleSelection && Keyboard.Modifiers == ModifierKeys.Control;

            // Unless deselection is allowed, Control-clicking an item that is already selected
            // falls through and replaces the selection with this item.
            if (isControlSelecting && (allowDeselection || !item.IsSelected))
            {
                View.Presenter.Host.Sheet.FlipItemSelectionState(View.Presenter.Node, View.Model);
            }
            else if (isShiftSelecting)
            {
                View.Presenter.Host.Sheet.AnchorSelection(View.Presenter.Node, View.Model);
            }
            else
            {
                View.Presenter.Host.Sheet.ReplaceSheetItemSelection(View.Presenter.Node, View.Model);
            }
        }

        protected internal static bool ElementIsSelected(PlotElementHandle handle)
        {
            if (handle == null)
            {
                throw new ArgumentNullException("handle");
            }

            ISelectable tag = handle.Element.Tag as ISelectable;
            return tag != null && tag.IsSelected;
        }

        protected internal void SelectPlotItem(PlotElementHandle handle, bool forceSingleSelection = false)
        {
            var tag = handle.Element.Tag as ISelectable;
            // Alt-clicking toggles only gates, and only when single selection is not forced.
            bool isAltSelecting = !forceSingleSelection && tag is Gate && Keyboard.Modifiers == ModifierKeys.Alt;
            // A click starts a fresh selection unless the item is already selected, Control is
            // held and the element can be selected; only then is the element toggled within the
            // current selection.
            bool isInitialSelecting = forceSingleSelection || !View.Presenter.Node.Item.IsSelected || (Keyboard.Modifiers & ModifierKeys.Control) == 0 || tag == null;

            if (isAltSelecting)
            {
                View.Presenter.Host.Sheet.FlipPlotGateItemSelectionState(View.Presenter.Node, tag, View.Model);
                return;
            }
            
            if (isInitialSelecting)
            {
                View.Presenter.Host.Sheet.ReplaceSheetItemSelection(View.Presenter.Node, tag, View.Model);
            }
            else
            {
                View.Presenter.Host.Sheet.FlipPlotElementSelectionState(View.Presenter.Node, tag, View.Model);
            }
        }

        public virtual void OnCanExecuteCommand(CanExecuteRoutedEventArgs e)
        {
        }
        
        public virtual void OnExecuteCommand(ExecutedRoutedEventArgs e)
        {
        }

        public virtual void OnMouseDownOutsideCapture(MouseButtonEventArgs e)
        {
        }

        public virtual void OnCanDragSheetItem(CanDragSheetItemEventArgs e)
        {
        }
        
        public virtual void OnPlotAxisHit(HitAxisRoutedEventArgs e)
        {
        }

        public virtual void OnPlotLegendHit(HitLegendRoutedEventArgs e)
        {
        }
        
        public virtual void OnPlotSurfaceHit(HitPlotRoutedEventArgs e)
        {
        }
        
        public virtual void OnPlotTitleHit(HitTitleRoutedEventArgs e)
        {
            UpdateSheetItemSelection(forceSingleSelection: false);

            // The menu is kept in a field so Update can refresh it while it is open; clearing it
            // on close stops updates to a menu that has closed.
            ActiveGatingMenu = new SingleSelectionGateMenu(View.Presenter.Protocol, true, false);
            ActiveGatingMenu.SelectedDataSet = View.Presenter.DataSetRef;
            ActiveGatingMenu.SelectedGate = View.Presenter.InputGate;
            ActiveGatingMenu.ShowDataSets = !Host.Sheet.IsQCTemplatePlotSheet && View.Presenter.IsCompositeProtocol;
            ActiveGatingMenu.ShowUngatedEntry = true;
            ActiveGatingMenu.DataSetChanged = delegate(DataSetRef newDataSet)
            {
                var selection = SheetItemSelection.FromActiveSheet(View.Model);
                // The selection is read when the menu is used, not when it opened, so the action
                // applies to the sheet's current selection.
                View.Model.Execute(new SelectDataSetAction(selection, newDataSet.Index));
            };
            ActiveGatingMenu.GateSelectionChanged = delegate(Gate gateSelection)
            {
                var selection = SheetItemSelection.FromActiveSheet(View.Model);
                // null is used for the ungated entry.
                var action = gateSelection == null ? new SelectInputGateAction(selection, string.Empty) : new SelectInputGateAction(selection, gateSelection.Name);

                // Picking the gate that is already set runs no action and adds no undo step.
                if (action.ModifiesAnyItems(View.Model))
                {
                    View.Model.Execute(action);
                }
            };
            ActiveGatingMenu.GateSelectionDisplayClosed = () => ActiveGatingMenu = null;
            ActiveGatingMenu.Display(View.PlotDisplay.PlotSurface.Title, PlacementMode.Top);
        }

        public virtual void OnTrackLogicleThumb(TrackThumbRoutedEventArgs e)
        {
        }

        public virtual void OnTrackPlotItem(TrackHandleRoutedEventArgs e)
        {
        }
 
        public virtual void OnSliderDragStarted(RoutedEventArgs e)
        {
        }
        
        public virtual void OnSliderDragCompleted(RoutedEventArgs e)
        {
        }
        
        public virtual void OnSliderValueChanged(RoutedPropertyChangedEventArgs<double> e)
        {
        }
        
        public virtual void OnBringItemIntoView(RequestBringIntoViewEventArgs e)
        {
        }

        /// <summary>
        /// This keeps an open gating menu in step with the presenter's current data set and input
        /// gate.
        /// </summary>
        public virtual void Update()
        {
            if (ActiveGatingMenu != null)
            {
                ActiveGatingMenu.SelectedDataSet = View.Presenter.DataSetRef;
                ActiveGatingMenu.SelectedGate = View.Presenter.InputGate;
                ActiveGatingMenu.Update();
            }
        }
    }
}
