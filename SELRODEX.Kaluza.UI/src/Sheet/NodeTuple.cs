/*
 * Pairs a sheet item presenter with its layout Rectangle and its element, and arranges the element
 * at that rectangle shifted by the scroll offsets. Before arranging, it tells the presenter's view
 * which part of the item lies inside the viewport, so the error adorner can fit that part.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet
{
    public class NodeTuple
	{
		#region Presenter
		public BaseSheetItemPresenter Presenter { get; set; }
		#endregion
		#region Rectangle
		public Rect Rectangle { get; set; }
		#endregion
		#region Element
		public FrameworkElement Element { get; set; }
		#endregion

		/// <summary>
		/// Only page number presenters receive the page counts; others ignore the call.
		/// </summary>
		public void UpdatePageNumberInfo(int current, int total)
		{
			if (this.Presenter is PageNumberSheetItemPresenter)
				((PageNumberSheetItemPresenter)this.Presenter).SetPageInformation(current, total);
		}

		public void Arrange(Rect viewport, double horizontalOffset, double verticalOffset, double scale)
		{
			Rect itemRectangle = GetArrangeRectangle(horizontalOffset, verticalOffset);

			this.ArrangeErrorAdorner(viewport, itemRectangle, scale);
			this.Element.Arrange(itemRectangle);
		}

		private Rect GetArrangeRectangle(double horizontalOffset, double verticalOffset)
		{
			Rect itemRectangle = this.Rectangle;
			itemRectangle.X -= horizontalOffset;
			itemRectangle.Y -= verticalOffset;

			return itemRectangle;
		}

		/// <summary>
		/// The visible part is made relative to the item's top-left and divided by scale. Example:
		/// item at (50, -20), 100 by 80, viewport 500 by 400, scale 2: intersection (50, 0, 100,
		/// 60), relative (0, 20, 100, 60), scaled (0, 10, 50, 30). With no intersection the whole
		/// item is used.
		/// </summary>
		private void ArrangeErrorAdorner(Rect viewport, Rect arrangeRectangle, double scale)
		{
			// Find the actual visible area of the sheet.
			Rect arrangeActualVisibleRectangle = arrangeRectangle;
			if (arrangeActualVisibleRectangle.IntersectsWith(viewport))
				arrangeActualVisibleRectangle.Intersect(viewport);

			arrangeActualVisibleRectangle.X -= arrangeRectangle.X;
			arrangeActualVisibleRectangle.Y -= arrangeRectangle.Y;

			arrangeActualVisibleRectangle.X /= scale;
			arrangeActualVisibleRectangle.Y /= scale;
			arrangeActualVisibleRectangle.Width /= scale;
			arrangeActualVisibleRectangle.Height /= scale;

			this.Presenter.View.UpdateErrorAdornerLayout(arrangeActualVisibleRectangle);

		}
	}
}
