namespace SELRODEX.Kaluza.UI.Sheet
{
    using System;
    using System.Drawing.Printing;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using SELRODEX.Kaluza.Compute;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Sheet.Tools;
    using Microsoft.VisualBasic;

    /// <summary>
    /// View for the <see cref="Kaluza.Model.PlotSheetSheet"/>.
    /// </summary>
    public partial class PlotSheetView : SheetBaseView
    {
        #region Private Membership

        /// <summary>
        /// Drop selection takes care of rubber band drags
        /// </summary>
        private PlotSheetDragDropTool _DragDropTool;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlotSheetView"/> class.
        /// </summary>
        public PlotSheetView()
            : base()
        {
            InitializeComponent();
        }

        #endregion
        
        #region Properties
        /// <summary>
        /// Gets the Presenter this View represents.
        /// </summary>
        /// <value>The <see cref="PlotSheetView"/> this Presenter represents.</value>
        public new PlotSheetPresenter Presenter
        {
            get { return (PlotSheetPresenter)base.Presenter; }
        }
        #endregion
        #region Protected Methods

        /// <summary>
        ///Raises the <see cref="E:SELRODEX.Kaluza.UI.BaseView.Linked"/> event.
        /// </summary>
        protected override void OnLinked(EventArgs e)
        {
            base.OnLinked(e);

            _DragDropTool = new SELRODEX.Kaluza.UI.Sheet.Tools.PlotSheetDragDropTool(this);
        }

        /// <summary>
        /// Refreshes the UI from the current presenter state.
        /// </summary>
        protected override void UpdateOverride()
        {
            // The lock is only checked when the worklist is non-empty; the first selected entry of
            // the first worklist item decides for the whole sheet, and no selected entry leaves it
            // editable.
            if (this.Presenter.Sheet.IsQCTemplatePlotSheet && this.Presenter.View.Model.Worklist.Count > 0)
            {
                if (this.Presenter.View.Model.Worklist[0].Children.SelectedEntries.FirstOrDefault()?.DataSet.IsQCLocked == true)
                {
                    // Disabling the item panel blocks editing of every plot on a QC template sheet
                    // once its data set is QC locked.
                    ItemPanel.IsEnabled = false;
                }
                else
                {
                    ItemPanel.IsEnabled = true;
                }
            }
            else
            {
                // Every sheet that is not a QC template, and a QC template with an empty worklist,
                // is always left editable here, so a lock set earlier is undone on the next
                // update.
                ItemPanel.IsEnabled = true;
            }
            //check empty condition and show assistive text accordingly
            string assitiveText = string.Empty;
            // The hint names a different tab during acquisition, so the same format string is
            // filled with one of two resource strings.
            if (!this.Presenter.Sheet.IsQCPlotSheet)
            {
                assitiveText = string.Format(
                    CultureInfo.InvariantCulture,
                    Properties.Resources.Sheet_SheetNoItemsAssistiveText,
                    ApplicationState.CurrentState.IsAcquisition ? Properties.Resources.Sheet_PlotSheetItemsTabNoTables : Properties.Resources.Sheet_PlotsSheetItemsTab); 
            }
            else
            {   
                // The QC hint has no placeholders; it goes through the same formatting call only
                // to keep both branches alike.
                assitiveText = string.Format(
                    CultureInfo.InvariantCulture,
                    Properties.Resources.Sheet_QCSheetNoItemsAssistiveText);
            }
            // The hint stays visible while the view is unlinked, even if the presenter holds
            // items.
            this._InfoTextBorder.Visibility = this.IsMVPLinked && this.Presenter.Items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
            // An unlinked view, or any mode other than Editing, shows the read-only empty text
            // instead of the editing hint.
            this._InfoText.Text = this.IsMVPLinked && this.Presenter.InteractionMode == InteractionMode.Normal ? assitiveText : Properties.Resources.Sheet_ReadonlyEmpty;
            // The panel must be re-measured because IsEnabled and the hint may have changed
            // without any change to the items.
            this.ItemPanel.InvalidateMeasure();
        }

        /// <summary>
        /// Raises the input event for when the mouse button has been pressed.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // On read-only QC sheets the event is marked handled and the base handler is skipped,
            // so the sheet tools never see the press and no selection or drag can start.
            if (this.IsMVPLinked && this.Presenter.Sheet.IsQCReadOnlyPlotSheet)
            {
                e.Handled = true;
            }
            else
            {
                base.OnMouseDown(e);
            }
        }

        /// <summary>
        /// Raises the input event for when the mouse button has been released.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Release is swallowed under the same rule as the press, so tools never get a release
            // without a matching press.
            if (this.IsMVPLinked && this.Presenter.Sheet.IsQCReadOnlyPlotSheet)
            {
                e.Handled = true;
            }
            else
            {
                base.OnMouseUp(e);
            }
        }

        /// <summary>
        /// Raises the input event for when the mouse is moved.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            // Moves are swallowed too, so no hover feedback or rubber band appears on read-only QC
            // sheets.
            if (this.IsMVPLinked && this.Presenter.Sheet.IsQCReadOnlyPlotSheet)
            {
                e.Handled = true;
            }
            else
            {
                base.OnMouseMove(e);
            }
        }

        /// <summary>
        ///Raises the <see cref="E:SELRODEX.Kaluza.UI.BaseView.Unlinked"/> event.
        /// </summary>
        protected override void OnUnlinked(EventArgs e)
        {
            // The drag tool is created in OnLinked, so unlinking assumes a link happened first; a
            // second unlink without a new link would fail on the null field.
            _DragDropTool.Detach();
            _DragDropTool = null;

            // The tool is detached before the base unlink, while the view and presenter it uses
            // still exist.
            base.OnUnlinked(e);
        }

        #endregion
        #region Tools
        /// <summary>
        /// Creates the default tool for the sheet.
        /// </summary>
        /// <returns>The default tool for the sheet.</returns>
        protected override BaseSheetTool MakeCurrentDefaultTool()
        {
            // While a node is maximized, input goes to the maximized tool instead of normal
            // selection.
            if (this.Presenter.Sheet.MaximizedNode != null)
            {
                return new MaximizedTool(this);
            }
            return new SelectionTool(this);
        }
        #endregion
        #region Template Overrides
        /// <summary>
        /// Gets the actual maximized item panel.
        /// </summary>
        /// <value>The maximized item panel.</value>
        public StackPanel MaximizedItemButtonPanel
        {
            get
            {
                return this._MaximizedItemButtonPanel;
            }
        }

        /// <summary>
        /// Gets the actual maximized item holder.
        /// </summary>
        /// <value>The maximized item holder.</value>
        public ContentPresenter MaximizedItemHolder
        {
            get
            {
                return this._MaximizedItemHolder;
            }
        }

        /// <summary>
        /// Gets the actual maximized item panel.
        /// </summary>
        /// <value>The maximized item panel.</value>
        public Grid MaximizedItemPanel
        {
            get
            {
                return this._MaximizedItemPanel;
            }
        }

        /// <summary>
        /// Gets the actual RadialMenuHost used to present the Radial Menus.
        /// </summary>
        /// <value>The RadialMenuHost template instance.</value>
        public override RadialMenu.RadialMenuHost RadialMenuHost
        {
            get
            {
                return this._RadialMenuHost;
            }
        }

        /// <summary>
        /// Gets the actual item panel.
        /// </summary>
        /// <value>The item panel.</value>
        public override SheetItemPanel ItemPanel
        {
            get
            {
                return (this._FlowPanel);
            }
        }

        /// <summary>
        /// Gets the actual scroll viewer for the item panel.
        /// </summary>
        /// <value>The scrollviewer.</value>
        public override ScrollViewer ItemScrollViewer
        {
            get
            {
                return this._PlotSheetItemsScrollViewer;
            }
        }

        #endregion
        #region Event Handlers
        /// <summary>
        /// Handles the Click event of the Restore Button
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void RestoreClick(object sender, RoutedEventArgs e)
        {
            // Clearing the maximized node and then calling PerformChange lets the model update the
            // views and switch the default tool back to selection.
            this.Presenter.Sheet.MaximizedNode = null;
            Model.PerformChange();
        }
        #endregion

    }
}
