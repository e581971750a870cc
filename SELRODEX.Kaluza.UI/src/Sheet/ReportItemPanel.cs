using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet
{
	/// <summary>
	/// Represents the part of the sheet view where the sheet items are displayed.
	/// </summary>
	public class ReportItemPanel : Panel
	{
		#region Private - Fields

		private ReportBackgroundPanel _Parent;

		#endregion Private - Fields

		#region Constructors

		/// <summary>
		/// Constructs an instance of the class.
		/// </summary>
		public ReportItemPanel(ReportBackgroundPanel parent)
		{
			_Parent = parent;
		}

		#endregion Constructors

		#region Protected - Methods (Override)

		/// <summary>
		/// Measures the size of the report sheet panel.
		/// </summary>
		/// <param name="availableSize">An instance of <see cref="Size"/> that represents the maximum size of the window.</param>
		/// <returns>An instance of the <see cref="Size"/> structure.</returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			// Nothing is laid out until the panel belongs to a sheet; the desired size is returned
			// unchanged in that case as well.
			if (_Parent.SheetParent != null)
			{
				foreach (RegularNodeWrapper item in _Parent.Items)
				{
					item.Element.Measure(new Size(item.ScaledWidth, item.ScaledHeight));
					// The page number is 1-based for display, so an item on page index 0 shows as
					// page 1 of PageCount.
					item.Instance.UpdatePageNumberInfo(item.PageNumber + 1, _Parent.PageCount);
					var rect = _Parent.GetPageRect(item.PageNumber);
					rect.X += item.XPos;
					rect.Y += item.YPos;
					var desired = item.Element.DesiredSize;
					// An item is never smaller than its scaled size, even when its content
					// measures smaller; the stored rectangle is in sheet coordinates, before
					// scrolling.
					rect.Width = System.Math.Max(desired.Width, item.ScaledWidth);
					rect.Height = System.Math.Max(item.Element.DesiredSize.Height, item.ScaledHeight);
					item.Rectangle = rect;
				}
			}
			return availableSize;
		}

		/// <summary>
		/// Updates which items are on screen and returns true only if at least one item that was
		/// hidden became visible, so callers can recompute just then.
		/// </summary>
		internal bool CalculateComputeEngineVisibility(Size finalSize)
		{
			var report = new Rect(0, 0, finalSize.Width, finalSize.Height);
			bool newIntersection = false;
			if (_Parent.SheetParent != null)
			{
				foreach (RegularNodeWrapper item in _Parent.Items)
				{
					var rect = item.Rectangle;
					// The stored rectangle is in sheet coordinates, so the scroll offsets are
					// subtracted to compare it with the visible area.
					rect.X -= _Parent.HorizontalOffset;
					rect.Y -= _Parent.VerticalOffset;
					if (item.Presenter.IsSheetItemDisplayed)
					{
						item.Presenter.IsSheetItemDisplayed = report.IntersectsWith(rect);
					}
					else
					{
						item.Presenter.IsSheetItemDisplayed = report.IntersectsWith(rect);
						// Items that stay visible or become hidden never set the flag; only a
						// hidden-to-visible change does.
						if (item.Presenter.IsSheetItemDisplayed) newIntersection = true;
					}
				}
			}
			return newIntersection;
		}

		/// <summary>
		/// Arranges the sheet items on the report sheet.
		/// </summary>
		/// <param name="finalSize">An instance of actual size.</param>
		/// <returns>An instance of the <see cref="Size"/> structure.</returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// The parent's render size is the clip area, so items are arranged against the visible
			// panel rather than the size passed in.
			var clipRect = new Rect(_Parent.RenderSize);
			if (_Parent.SheetParent != null)
			{
				foreach (RegularNodeWrapper item in _Parent.Items)
				{
					item.Arrange(clipRect, _Parent.HorizontalOffset, _Parent.VerticalOffset);
				}
			}
			return finalSize;
		}

		#endregion Protected - Methods (Override)
	}
}
