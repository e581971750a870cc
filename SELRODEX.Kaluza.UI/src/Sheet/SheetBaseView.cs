/*
 * Base WPF view for a sheet, typed against the analysis model and SheetBasePresenter. The active
 * tool handles the sheet's tool commands and is switched by SetSheetTool. When linked, the view
 * binds those commands, restores the sheet's saved scroll position, and writes later scroll
 * changes back to the sheet. Subclasses supply the item panel, scroll viewer and radial menu host
 * through virtual properties that return null here.
 */
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Documents;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using InputEventArgs = System.Windows.Input.InputEventArgs;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System.Windows.Media.Animation;
using System;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.UI.Sheet.Tools;


namespace SELRODEX.Kaluza.UI.Sheet
{
    public class SheetBaseView : BaseView
    {
        static SheetBaseView()
        {
            // Runs once, before this type or any subclass is first used.
            ScrollTimerWrapper.Initialize();
        }

        protected SheetBaseView()
        {
            // The view must be focusable so it can take keyboard focus, which routes command and
            // key input to the bound tool commands.
            Focusable = true;
        }



        public new AnalysisModel Model
        {
            get
            {
                return (AnalysisModel)base.Model;
            }
        }

        public new SheetBasePresenter Presenter
        {
            get
            {
                return (SheetBasePresenter)base.Presenter;
            }
        }

        public new BaseSheetTool Tool
        {
            get
            {
                return (BaseSheetTool)base.Tool;
            }
            set
            {
                base.Tool = value;
            }
        }

        public virtual void SetSheetTool(SheetTool value)
        {
            // Removes any local cursor so the new tool's cursor, or the inherited one, takes
            // effect.
            ClearValue(CursorProperty);
            switch (value)
            {
                case SheetTool.Annotation:
                case SheetTool.Marker:
                case SheetTool.Vertical:
                case SheetTool.Linear:
                case SheetTool.Rectangle:
                case SheetTool.Ellipse:
                case SheetTool.Quadrant:
                case SheetTool.Hinged:
                case SheetTool.Polygon:
                case SheetTool.Freehand:
                case SheetTool.ZoomIn:
                case SheetTool.ZoomOut:
                case SheetTool.PanTool:
                case SheetTool.AutoGate:
        case SheetTool.BasicLine:
                case SheetTool.ArrowLine:
                case SheetTool.RectangleFrame:
                case SheetTool.CellCycleG1Peak:
                case SheetTool.CellCycleG2Peak:
                    // Drawing and zoom tools take effect only in Template interaction mode; in any
                    // other mode they fall back to the default tool.
                    if (Presenter.InteractionMode == InteractionMode.Template)
                    {
                            Tool = new PlotItemCreationTool(this);
                    }
                    else
                    {
                        Tool = MakeCurrentDefaultTool();
                    }
                    break;
                case SheetTool.Selection:
                default:
                    // Any tool value not listed above also falls back to the default tool.
                    Tool = MakeCurrentDefaultTool();
                    break;
            }
        }

        public virtual IList<NodeWrapper> SelectedItemWrappers
        {
            // Selection is read from each wrapper's item, so this list reflects the item state at
            // the time the property is read.
            get { return Presenter.Items.Where(a => a.Item.IsSelected).ConvertAll(a => (NodeWrapper)a); }
        }

        /// <summary>
        /// Subclasses override this to supply a different default tool; it is used for the
        /// selection tool, for unknown tools, and outside Template mode.
        /// </summary>
        protected virtual BaseSheetTool MakeCurrentDefaultTool()
        {
            return new SelectionTool(this);
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            // Call after IsKeyboardFocusWithinChanged to ensure the adorner is synced when the focus 
            // is lost and the user presses del to remove an item. This would result in the "Remove Plot" 
            // Button not being refreshed.

            // http://msdn.microsoft.com/en-us/library/system.windows.documents.adorner.aspx (Remark section)

            if (!IsMVPLinked)
            {
                return;
            }
            foreach (var itemWrapper in Presenter.Items)
            {
                // Only selected items with a node and a linked presenter are refreshed, because an
                // unlinked presenter has no view to fetch an adorner layer for.
                if (itemWrapper.Node != null && itemWrapper.Item.IsSelected
                    && itemWrapper.Presenter.IsMVPLinked)
                {
                    AdornerLayer.GetAdornerLayer(itemWrapper.Presenter.View).Update();
                }
            }
        }

        public void Update()
        {
            if (RadialMenuHost != null)
            {
                RadialMenuHost.Update();
            }
            // The radial menu updates first, and then the subclass hook runs.
            UpdateOverride();
        }
        protected virtual void UpdateOverride()
        {
        }

        #region Protected Implementation

        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);
            foreach (var command in SheetCommands.ToolCommands)
            {
                CommandBindings.Add(new CommandBinding(command, ExecuteCommand, CanExecuteCommand));
            }

            // OnLinked dereferences ItemScrollViewer and ItemPanel, so a subclass must return
            // non-null values for both before it is linked.
            ItemScrollViewer.ScrollToHorizontalOffset(Presenter.Sheet.ScrollPosition.X);
            ItemScrollViewer.ScrollToVerticalOffset(Presenter.Sheet.ScrollPosition.Y);
            // Scrolling is saved back to the sheet from this point on, so reopening the sheet
            // returns to the same offsets.
            ItemScrollViewer.ScrollChanged += ScrollOwnerScrollChanged;
            ItemPanel.HookToParent(this);
        }

        protected override void OnUnlinked(EventArgs e)
        {
            ItemScrollViewer.ScrollChanged -= ScrollOwnerScrollChanged;
            ItemPanel.HookToParent(null);
            // Clears every command binding on the view, including any not added in OnLinked.
            CommandBindings.Clear();
            base.OnUnlinked(e);
        }

        private void CanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            // With no tool set, the command stays in its default state: it cannot execute and
            // nothing handles it.
            if (Tool != null)
            {
                Tool.OnCanExecuteCommand(e);
            }
        }

        private void ExecuteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (Tool != null)
            {
                Tool.OnExecuteCommand(e);
            }
        }

        private void ScrollOwnerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scroll events can arrive after unlinking, when there is no presenter to save the
            // position to.
            if (!IsMVPLinked)
            {
                return;
            }
            Presenter.Sheet.ScrollPosition = new PointM(e.HorizontalOffset, e.VerticalOffset);
        }
        public virtual RadialMenuHost RadialMenuHost
        {
            get
            {
                return null;
            }
        }

        public virtual SheetItemPanel ItemPanel
        {
            get
            {
                return null;
            }
        }

        public virtual ScrollViewer ItemScrollViewer
        {
            get
            {
                return null;
            }
        }
        #endregion
    }
}
