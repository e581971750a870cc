/*
 * Implements a WPF DocumentPaginator that prints sheets one page at a time. The parameterless form
 * is a composite that holds child paginators ordered by their sheet's PdfNumber; it draws pages
 * from the current child until that child sets _SheetEnded, then moves to the next child. Derived
 * single-sheet paginators override GetPrintCanvas instead. GetPage unloads the canvases it made
 * before, builds the next canvas, wraps it in a DocumentPage and reports the page number through
 * the callback. PageCount grows one page at a time and becomes valid only when pagination
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Properties;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet.Output
{
	using Sheet = SELRODEX.Kaluza.Model.Sheet;

	public class SheetPaginator : DocumentPaginator
	{
		#region Fields

		private readonly string _DocumentName;
		private readonly List<PrintCanvas> _Pages = new List<PrintCanvas>();
		private Size _PageSize;
		private bool _PageCountValid;
		private int _PageCount;
		private readonly AnalysisModel _Model;
		private readonly WorklistEntry _Entry;
		private readonly Sheet _Sheet;
		private readonly Action<int> _GetPageCallback;
		private List<SheetPaginator> _PaginatorList = new List<SheetPaginator> ();
		private int _nextPaginator;
		protected bool _IsComposite;
		protected bool _SheetEnded;
		protected int _compositepagenum;

		#endregion

		protected SheetPaginator (Sheet sheet, WorklistEntry entry, AnalysisModel model, Action<int> getPageCallback, Size size, string documentName, bool isComposite) {
			_Sheet = sheet;
			_Entry = entry;
			_Model = model;
			_PageSize = size;
			_GetPageCallback = getPageCallback;
			_DocumentName = documentName;
			_IsComposite = isComposite;
		}

		/// <summary>
		/// The composite starts at one page and uses a no-op callback; its page count is extended
		/// in GetPrintCanvas.
		/// </summary>
		public SheetPaginator () {
			PageCountProtected = 1;
			_GetPageCallback = i => {
			};
		}

		/// <summary>
		/// Example with two children, the first holding two pages. Call 0 leaves the count at 2.
		/// Call 1 ends the first child and moves to the second, giving a count of 3. Call 2 ends
		/// the second child and reaches the list's end, so the count becomes valid and the index
		/// resets to 0. An empty list yields a null canvas.
		/// </summary>
		protected virtual PrintCanvas GetPrintCanvas (int pageNumber) {
			if (_PaginatorList.Count == 0) {
				return null;
			}
			var paginator = _PaginatorList[_nextPaginator];
			// The page size is taken from the child, so each DocumentPage uses its own sheet's
			// size.
			_PageSize = paginator.PageSize;
			var canvas = paginator.GetPrintCanvas (pageNumber);
			if (paginator._SheetEnded) {
				_nextPaginator++;
			}
			if (_nextPaginator == _PaginatorList.Count) {
				IsPageCountValidProtected = true;
				_nextPaginator = 0;
			} else {
				PageCountProtected += 1;
			}
			return canvas;
		}

		/// <summary>
		/// Inserts before the first child whose sheet PdfNumber is greater than index, so equal
		/// numbers go after existing children. With PdfNumbers 1 and 3, index 2 lands between them.
		/// The first child is added without any comparison.
		/// </summary>
		public void Add (SheetPaginator paginator, int index) {
			//add
			if (_PaginatorList.Count == 0) {
				_PaginatorList.Add (paginator);
				return;
			}
			for (int i = 0; i < _PaginatorList.Count; i++) {
				if (index < _PaginatorList[i].Sheet.PdfNumber) {
					_PaginatorList.Insert (i, paginator);
					return;
				}
			}
			_PaginatorList.Add (paginator);
		}


		public override DocumentPage GetPage (int pageNumber) {
			// _Pages keeps every canvas handed out, and all of them are unloaded before the next
			// one is built.
			UnloadPages ();
			var printCanvas = GetPrintCanvas (pageNumber);
			_Pages.Add (printCanvas);
			var page = new DocumentPage (printCanvas, PageSize, Rect.Empty, Rect.Empty);
			_GetPageCallback (pageNumber);
			return page;
		}

		public void UnloadPages () {
			foreach (var sheetPage in _Pages) {
				sheetPage.Unload ();
			}
		}

		#region Properties

		/// <summary>
		/// Derived paginators extend the count through these protected setters while pages are
		/// generated.
		/// </summary>
		protected int PageCountProtected {
			get { return _PageCount; }
			set { _PageCount = value; }
		}

		public override int PageCount {
			get { return _PageCount; }
		}

		protected bool IsPageCountValidProtected {
			get { return _PageCountValid; }
			set { _PageCountValid = value; }
		}

		public override bool IsPageCountValid {
			get { return _PageCountValid; }
		}

		public Sheet Sheet {
			get { return _Sheet; }
		}

		public AnalysisModel Model {
			get { return _Model; }
		}

		public WorklistEntry WorklistEntry {
			get { return _Entry; }
		}

		public override Size PageSize {
			get { return _PageSize; }
			set { _PageSize = value; }
		}

		public override IDocumentPaginatorSource Source {
			get { return null; }
		}

		#endregion

		public override string ToString () {
			return _DocumentName;
		}
	}
}
