using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet
{
	/// <summary>
	/// Represents the part of the sheet view where the sheet items are displayed.
	/// </summary>
	public class ReportMasterPanel : Panel
	{
		#region Private - Fields

		private ReportBackgroundPanel _Parent;

		#endregion Private - Fields

		#region Constructors

		/// <summary>
		/// Constructs an instance of the class.
		/// </summary>
		public ReportMasterPanel(ReportBackgroundPanel parent)
		{
			_Parent = parent;
		}

		#endregion Constructors

		#region Protected - Methods (Override)

		/// <summary>
		/// Measures the size of the master pages of the report sheet panel.
		/// </summary>
		/// <param name="availableSize">An instance of <see cref="Size"/> that represents the maximum size of the window.</param>
		/// <returns>An instance of the <see cref="Size"/> structure.</returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			if (_Parent.SheetParent != null)
			{
				foreach (MasterNodeWrapper wrapper in _Parent.MasterItems)
				{
					// A master item has one instance per page, and instance index equals page
					// index, so each copy is placed on its own page.
					for (int index = 0; index < wrapper.InstanceCount; ++index)
					{
						var tuple = wrapper[index];
						// The page number is 1-based for display, so instance index 0 shows as
						// page 1 of PageCount.
						tuple.UpdatePageNumberInfo(index + 1, _Parent.PageCount);
						tuple.Element.Measure(new Size(wrapper.ScaledWidth, wrapper.ScaledHeight));
						var rect = _Parent.GetPageRect(index);
						rect.X += wrapper.XPos;
						rect.Y += wrapper.YPos;
						var desired = tuple.Element.DesiredSize;
						// An instance is never smaller than the wrapper's scaled size; the
						// rectangle is in sheet coordinates, before scrolling.
						rect.Width = System.Math.Max(desired.Width, wrapper.ScaledWidth);
						rect.Height = System.Math.Max(tuple.Element.DesiredSize.Height, wrapper.ScaledHeight);
						tuple.Rectangle = rect;
					}
				}
			}
			return availableSize;
		}

		/// <summary>
		/// Same rule as the regular panel, applied to every page instance: returns true only when
		/// some instance goes from hidden to visible.
		/// </summary>
		internal bool CalculateComputeEngineVisibility(Size finalSize)
		{
			var report = new Rect(0, 0, finalSize.Width, finalSize.Height);
			bool newIntersection = false;
			if (_Parent.SheetParent != null)
			{
				foreach (MasterNodeWrapper wrapper in _Parent.MasterItems)
				{
					for (int index = 0; index < wrapper.InstanceCount; ++index)
					{
						var rect = wrapper[index].Rectangle;
						// Subtracting the scroll offsets brings the sheet-coordinate rectangle
						// into the visible area's coordinates.
						rect.X -= _Parent.HorizontalOffset;
						rect.Y -= _Parent.VerticalOffset;
						if (wrapper[index].Presenter.IsSheetItemDisplayed)
						{
							wrapper[index].Presenter.IsSheetItemDisplayed = report.IntersectsWith(rect);
						}
						else
						{
							wrapper[index].Presenter.IsSheetItemDisplayed = report.IntersectsWith(rect);
							if (wrapper[index].Presenter.IsSheetItemDisplayed) newIntersection = true;
						}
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
			// Every page instance of a master item is clipped against the parent's visible render
			// size.
			var clipRect = new Rect(_Parent.RenderSize);
			if (_Parent.SheetParent != null)
			{
				foreach (MasterNodeWrapper wrapper in _Parent.MasterItems)
				{
					wrapper.Arrange(clipRect, _Parent.HorizontalOffset, _Parent.VerticalOffset);
				}
			}
			return finalSize;
		}

		#endregion Protected - Methods (Override)
	}
}
