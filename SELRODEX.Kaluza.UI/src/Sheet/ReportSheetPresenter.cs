using System;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet
{
	/// <summary>
	/// Represents the class that will be responsible for communicating with the Report Sheet view.
	/// </summary>
	public class ReportSheetPresenter : SheetBasePresenter
	{
		#region Private - Fields

		private ReportSheet _ReportSheet;
		private UpdateableCollection<SheetItemNode, MasterNodeWrapper> _MasterItems;

		#endregion Private - Fields

		#region Constructors

		/// <summary>
		/// Constructs an instance of the class.
		/// </summary>
		public ReportSheetPresenter(ReportSheet sheet, BaseSheetManagerPresenter host)
			: base(sheet, host)
		{
			_ReportSheet = sheet;
			// Master wrappers are matched to nodes by ID, so an update keeps an existing wrapper
			// for the same node instead of making a new one.
			_MasterItems = new UpdateableCollection<SheetItemNode, MasterNodeWrapper>(
				null,
				(node, info) => info.Node != null && node.ID == info.Node.ID,
				node => new MasterNodeWrapper(node, this)
			);
			// Only one layer can hold a selection: in master-page editing, regular items are
			// deselected and an anchor on a regular node is cleared, and the reverse otherwise.
			if (host.EditingMasterPage)
			{
				foreach (SheetItemNode node in this.Sheet) node.Item.IsSelected = false;
				if (this.Sheet.Contains(Sheet.AnchorPoint)) Sheet.AnchorPoint = null;
			}
			else
			{
				foreach (SheetItemNode node in this.Sheet.MasterNodes) node.Item.IsSelected = false;
				if (this.Sheet.MasterNodes.Contains(Sheet.AnchorPoint)) Sheet.AnchorPoint = null;
			}
		}

		#endregion Constructors

		#region Protected - Methods

		/// <summary>
		/// This callback is executed when the Presenter and View are linked together.
		/// </summary>
		/// <param name="e">An instance of <see cref="EventArgs"/>.</param>
		protected override void OnLinked(EventArgs e)
		{
			base.OnLinked(e);
			// Master items are filled only once the view is linked; before that the collection has
			// no source.
			_MasterItems.SourceCollection = this.Sheet.MasterNodes;
		}

		/// <summary>
		/// This callback is executed when the Presenter and View are unlinked.
		/// </summary>
		/// <param name="e">An instance of <see cref="EventArgs"/>.</param>
		protected override void OnUnlinked(EventArgs e)
		{
			// Sheet returns null from here on, so code running after unlinking must not rely on
			// it.
			_ReportSheet = null;
			base.OnUnlinked(e);
			// Detaching the source stops master wrappers from following the sheet after unlinking.
			_MasterItems.SourceCollection = null;
		}

		#endregion Protected - Methods

		#region Public - Properties

		/// <summary>
		/// Gets the master page item nodes.
		/// </summary>
		public UpdateableCollection<SheetItemNode, MasterNodeWrapper> MasterItems => _MasterItems;

		/// <summary>
		/// Casts the <see cref="BaseSheetPresenter.View"/> to <see cref="ReportSheetView"/>.
		/// </summary>
		public new ReportSheetView View => (ReportSheetView)base.View;

		/// <summary>
		/// Casts the <see cref="BaseSheetPresenter.Sheet"/> to <see cref="ReportSheet"/>.
		/// </summary>
		public new ReportSheet Sheet => _ReportSheet;

		#endregion Public - Properties

		#region Public - Methods

		/// <summary>
		/// Overridden to create a Selection Adorner of type <see cref="ReportSheetSelectionAdorner"/>.
		/// </summary>
		/// <param name="itemView">An instance of <see cref="BaseSheetItemView"/>.</param>
		/// <returns>An instance of <see cref="Adorner"/>.</returns>
		public override Adorner CreateSelectionAdorner(BaseSheetItemView itemView)
		{
			return new ReportSheetSelectionAdorner(itemView, View);
		}

		/// <summary>
		/// Invoked when this presenter is updated.
		/// </summary>
		protected override void UpdateOverride()
		{
			// Only the master items are updated here; the regular items are left to the base
			// class.
			MasterItems.Update();
		}

		#endregion Public - Methods

		#region Private - Methods

		/// <summary>
		/// Returns the point on the page together with the number of the page at the supplied position.
		/// </summary>
		/// <param name="position">The mouse position.</param>
		/// <returns>A pair of the point in nominal units and the page number.</returns>
		private Pair<Point, int> GetPointAndPage(MousePosition position)
		{
			// The mouse point is turned into sheet coordinates by adding the scroll offsets before
			// the page hit test.
			var point = position.GetPosition(View.ItemPanel);
			point.X += View.ItemPanel.HorizontalOffset;
			point.Y += View.ItemPanel.VerticalOffset;
			// PageHitTest returns the page under the point and, through ref, changes the point;
			// the result is then converted to nominal units.
			int page = ((ReportBackgroundPanel)View.ItemPanel).PageHitTest(ref point);
			return new Pair<Point, int>(new Point(this.UnitsToNominalValue(point.X), this.UnitsToNominalValue(point.Y)), page);
		}

		#endregion Private - Methods

		#region Internal - Methods

		/// <summary>
		/// Generates a paste action based on the supplied parameters.
		/// </summary>
		/// <param name="data">The sheet items to paste.</param>
		/// <param name="position">The position where the items will be pasted.</param>
		/// <param name="link">If <c>true</c> generates an action to paste the items as links, else generates an action to paste the
		/// items as duplicates.</param>
		/// <returns>An instance of <see cref="IAction"/>.</returns>
		internal override IAction GeneratePasteAction(SheetItemSerializedData data, MousePosition position, bool link)
		{
			/*
			 * Unlike the PlotSheet paste logic, we need to get a pair of point and page
			 * number. Also do not normalize the point here.
			 */
			if (position == null) return base.GeneratePasteAction(data, position, link);
			// Without a position, the base paste logic handles the call; otherwise the items go
			// onto the page under the mouse.
			var pointAndPage = GetPointAndPage(position);
			var selection = new SheetSelection(WorklistEntry.UniqueId, Sheet.ID, RibbonTabType.None);
			if (link)
			{
				// Items are added to the master page or to the regular pages depending on whether
				// the master page is being edited.
				return new AddLinkedSheetItemsAction(
					data, selection, pointAndPage.First, pointAndPage.Second, SheetHost.EditingMasterPage);
			}
			return new AddExistingSheetItemsAction(
					data, selection, pointAndPage.First, pointAndPage.Second, SheetHost.EditingMasterPage);
		}

		/// <summary>
		/// Adds a sheet item to this sheet based on the supplied parameters.
		/// </summary>
		/// <param name="type">The type of the sheet item to add.</param>
		/// <param name="position">The location where the sheet item needs to be added.</param>
		internal override void AddItem(SheetItemType type, MousePosition position)
		{
			/*
			 * Unlike the PlotSheet add logic, we need to get a pair of point and page
			 * number. Also do not normalize the point here.
			 */
			if (position == null)
			{
				base.AddItem(type, position);
				return;
			}
			// A page-relative point and page number are used, and the new item is created with a
			// zero size.
			var pointAndPage = GetPointAndPage(position);
			Model.Execute(
				new AddNewSheetItemAction(type,
					new SheetSelection(WorklistEntry.UniqueId, Sheet.ID, RibbonTabType.None),
					new NodePositionInfo(-1, pointAndPage.Second, pointAndPage.First.X, pointAndPage.First.Y, 0, 0),
					SheetHost.EditingMasterPage
				)
			);
		}

		internal override void AddMergedFileTimeHistogram(MousePosition position)
		{
			/*
			 * Unlike the PlotSheet add logic, we need to get a pair of point and page
			 * number. Also do not normalize the point here.
			 */
			if (position == null)
			{
				base.AddMergedFileTimeHistogram(position);
				return;
			}
			// Same placement as AddItem: page under the mouse, point in nominal units, zero size.
			var pointAndPage = GetPointAndPage(position);
			Model.Execute(
				new AddMergedFileTimeHistogramAction(
					new SheetSelection(WorklistEntry.UniqueId, Sheet.ID, RibbonTabType.None),
					new NodePositionInfo(-1, pointAndPage.Second, pointAndPage.First.X, pointAndPage.First.Y, 0, 0),
					SheetHost.EditingMasterPage
				)
			);
		}

		/// <summary>
		/// Call to flush/reset the compute matrix for sheet items.
		/// </summary>
		public override void FlushSheetItems()
		{
			// Every page instance of every master item is also marked hidden, so the next
			// visibility pass sees each visible one as newly shown.
			base.FlushSheetItems();
			foreach (MasterNodeWrapper wrapper in MasterItems)
			{
				foreach (NodeTuple tuple in wrapper)
				{
					tuple.Presenter.IsSheetItemDisplayed = false;
				}
			}
		}

		#endregion Internal - Methods
	}
}
