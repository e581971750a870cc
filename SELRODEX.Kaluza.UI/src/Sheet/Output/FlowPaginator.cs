/*
 * Lays out one sheet's nodes across printed pages. Each page is loaded starting from the node
 * stored for the current page index, and the node that Load returns becomes the start of the next
 * page. _PageStartingNode holds these start nodes and is seeded with index 0 mapped to the sheet's
 * first node. Each call advances _compositepagenum whatever pageNumber is passed, so pages come
 * out in call order. In simple mode PageCount grows by one for every page that overflows, and
 * becomes valid once Load returns null; in composite mode that null sets _SheetEnded instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
	public class FlowPaginator : SheetPaginator
	{
		#region Fields

		private readonly Dictionary<int, SheetItemNode> _PageStartingNode;
		private readonly PlotSheet _Sheet;

		#endregion

		public FlowPaginator (PlotSheet sheet, WorklistEntry entry, AnalysisModel model, Action<int> getPageCallback, Size size, string documentName)
			: base (sheet, entry, model, getPageCallback, size, documentName, false) {
			_Sheet = sheet;
			_PageStartingNode = new Dictionary<int, SheetItemNode> { { 0, _Sheet.FirstNode } };
			PageCountProtected = 1;
			// A sheet with no nodes has a single page, so its count is final at once; otherwise
			// the count grows as pages are generated.
			IsPageCountValidProtected = _Sheet.FirstNode == null;
		}

		public FlowPaginator (PlotSheet sheet, WorklistEntry entry, AnalysisModel model, Action<int> getPageCallback, Size size, string documentName, bool isComposite)
			: base (sheet, entry, model, getPageCallback, size, documentName, isComposite) {
			_Sheet = sheet;
			_PageStartingNode = new Dictionary<int, SheetItemNode> { { 0, _Sheet.FirstNode } };
			PageCountProtected = 1;
			IsPageCountValidProtected = _Sheet.FirstNode == null;
		}

		protected override PrintCanvas GetPrintCanvas (int pageNumber) {
			PrintCanvas canvas = null;
			if (_IsComposite) {
				canvas = GetCompositePrintCanvas (pageNumber);
			} else {
				canvas = GetSimplePrintCanvas (pageNumber);
			}
			return canvas;
		}

		private PrintCanvas GetCompositePrintCanvas (int pageNumber) {
			var printCanvas = new FlowPrintCanvas (_Sheet, WorklistEntry, Model, PageSize);
			// The returned node is where the following page must begin; null means the sheet's
			// content ran out on this page.
			var node = printCanvas.Load (_PageStartingNode[_compositepagenum], pageNumber);
			if (node == null) {
				_SheetEnded = true;
			} else {
				_PageStartingNode[++_compositepagenum] = node;
			}
			return printCanvas;
		}

		private PrintCanvas GetSimplePrintCanvas (int pageNumber) {
			var printCanvas = new FlowPrintCanvas (_Sheet, WorklistEntry, Model, PageSize);
			var node = printCanvas.Load (_PageStartingNode[_compositepagenum], pageNumber);
			if (node == null) {
				// The last page has been produced, so the PageCount accumulated so far is final.
				IsPageCountValidProtected = true;
			} else {
				_PageStartingNode[++_compositepagenum] = node;
				PageCountProtected += 1;
			}
			return printCanvas;
		}
	}
}
