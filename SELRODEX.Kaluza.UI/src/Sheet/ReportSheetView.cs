using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu;
using SELRODEX.Kaluza.UI.Sheet.Tools;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.UI.Sheet
{
	/// <summary>
	/// Represents the view/front-end of the report sheet.
	/// </summary>
	public partial class ReportSheetView : SheetBaseView
	{
		private BaseDragDropTool _DragDropTool;

		public SheetBaseView ParentSheetView { get; set; }

		public ReportSheetView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Casts the <see cref="Presenter"/> to <see cref="ReportSheetPresenter"/>.
		/// </summary>
		public new ReportSheetPresenter Presenter => (ReportSheetPresenter)base.Presenter;

		#region Protected - Methods

		protected override void OnLinked(EventArgs e)
		{
			base.OnLinked(e);
			UpdateMasterPageEditState(false);
		}

		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			// A read-only QC sheet swallows every mouse press, so no selection or drag can start
			// on it.
			if (IsMVPLinked && Presenter.Sheet.IsQCReadOnlyPlotSheet)
			{
				e.Handled = true;
				return;
			}
			base.OnMouseDown(e);
			// This view sits inside a compared sheet, which is told about the press so it can
			// react; the cast assumes that parent type.
			if (ParentSheetView != null)
			{
				(ParentSheetView as ComparedSheetView).OnChildViewMouseDown(this);
			}
		}

		protected override void OnUnlinked(EventArgs e)
		{
			// The drag-drop tool must be detached before the view is unlinked;
			// UpdateMasterPageEditState creates it when linking.
			_DragDropTool.Detach();
			_DragDropTool = null;
			base.OnUnlinked(e);
		}

		protected override void UpdateOverride()
		{
			// Editing is disabled only for a QC template sheet whose first worklist entry has a
			// first selected entry with a locked data set.
			if (Presenter.Sheet.IsQCTemplatePlotSheet && Presenter.View.Model.Worklist.Count > 0)
			{
				if (Presenter.View.Model.Worklist[0].Children.SelectedEntries.FirstOrDefault()?.DataSet.IsQCLocked == true)
				{
					ItemPanel.IsEnabled = false;
				}
				else
				{
					ItemPanel.IsEnabled = true;
				}
			}
			else
			{
				ItemPanel.IsEnabled = true;
			}
			// A new measure pass recomputes every item rectangle after an update.
			ItemPanel.InvalidateMeasure();
		}

		#endregion Protected

		/// <summary>
		/// Switches the panel and the drag-drop tool between master-page and regular editing; the
		/// old tool is detached first so only one handles input.
		/// </summary>
		public void UpdateMasterPageEditState(bool forceSelection)
		{
			if (!IsMVPLinked) return;
			_ReportPanel.EditMasterPage(Presenter.SheetHost.EditingMasterPage);
			if (_DragDropTool != null) _DragDropTool.Detach();
			if (Presenter.SheetHost.EditingMasterPage)
				_DragDropTool = new MasterPageDragDropTool(this);
			else
				_DragDropTool = new ReportSheetDragDropTool(this);
			/*
			 * Clear any sheet item selection if the selection was made within this
			 * sheet.
			 */
			if (forceSelection) Presenter.Sheet.ClearSheetItemSelection(Model);
		}

		/// <summary>
		/// Returns all selected <see cref="NodeWrapper"/> wrappers.
		/// </summary>
		public override IList<NodeWrapper> SelectedItemWrappers
		{
			get
			{
				// In master-page editing only selected master items count as selected; otherwise
				// the base selection applies.
				if (Presenter.SheetHost.EditingMasterPage)
					return Presenter.MasterItems.Where(a => a.Item.IsSelected).ConvertAll(a => (NodeWrapper)a);
				else
					return base.SelectedItemWrappers;
			}
		}

		#region Overrides of SheetBaseView

		/// <summary>
		/// Returns the instance of <see cref="RadialMenuHost"/> in this sheet.
		/// </summary>
		public override RadialMenuHost RadialMenuHost => _RadialMenuHost;

		/// <summary>
		/// Returns the instance of <see cref="SheetItemPanel"/> in this sheet.
		/// </summary>
		public override SheetItemPanel ItemPanel => _ReportPanel;

		/// <summary>
		/// Returns the instance of <see cref="ScrollViewer"/> in this sheet.
		/// </summary>
		public override ScrollViewer ItemScrollViewer => _ReportSheetItemsScrollViewer;

		#endregion Overrides of SheetBaseView
	}
}
