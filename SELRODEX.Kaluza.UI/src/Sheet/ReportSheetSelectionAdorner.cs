/*
 * Draws the selection frame of a report sheet item and, when it can be resized, four corner
 * handles plus transparent edge bands. OnMouseMove hit-tests the pointer against the corner
 * rectangles stored by the most recent render to choose a cursor and a resize direction, which
 * ResizeDirection exposes. The corner fields are the state shared between the two methods, so
 * hit-testing depends on an earlier render that took the resizable branch. Unlinked or unselected
 * items get only a dotted gray outline.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet
{
	/// <summary>
	/// Represents a custom <see cref="Adorner"/> that has the ability to resize the adorned element.
	/// </summary>
	public class ReportSheetSelectionAdorner : SheetSelectionAdorner
	{
		#region Private - Fields

		/// <summary>
		/// Handle rectangles in adorner coordinates, set only by OnRender when resizing is
		/// possible; otherwise they keep their previous or default values.
		/// </summary>
		private Rect _TopRightCorner;
		private Rect _BottomRightCorner;
		private Rect _TopLeftCorner;
		private Rect _BottomLeftCorner;
		private ResizeDirections _CurrentDirection;

		#endregion Private - Fields

		#region Constructors

		/// <summary>
		/// Constructs an instance of the class.
		/// </summary>
		public ReportSheetSelectionAdorner(BaseSheetItemView adornedElement, SheetBaseView sheetView)
			: base(adornedElement, sheetView)
		{
		}

		#endregion Constructors

		#region Public - Properties

		/// <summary>
		/// The direction chosen by the latest OnMouseMove; None when the pointer is on no handle or
		/// band, or the item is not eligible.
		/// </summary>
		public override ResizeDirections ResizeDirection => _CurrentDirection;

		#endregion Public - Properties

		#region Protected - Methods (Override)

		/// <summary>
		/// Invoked when the mouse is moved over the element.
		/// </summary>
		/// <param name="e">An instance of <see cref="MouseEventArgs"/>.</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			var pt = e.GetPosition(this);
			// Resizing is offered only for a linked, selected item in normal interaction mode
			// while the selection tool is active.
			if (!SheetItemView.IsMVPLinked || !SheetItemView.Presenter.Node.Item.IsSelected || SheetView.Presenter.InteractionMode != InteractionMode.Normal || SheetView.Presenter.CurrentSheetToolType != SheetTool.Selection)
			{
				ClearValue(CursorProperty);
				_CurrentDirection = ResizeDirections.None;
			}
			else if (_BottomRightCorner.Contains(pt))
			{
				// Corners are tested before the edge bands because each corner also lies inside
				// two bands, and the diagonal cursor must win there.
				KaluzaCursors.CurrentCursors.SetCursor(this, "SizeNWSE");
				_CurrentDirection = ResizeDirections.BottomRight;
			}
			else if (_TopLeftCorner.Contains(pt))
			{
				KaluzaCursors.CurrentCursors.SetCursor(this, "SizeNWSE");
				_CurrentDirection = ResizeDirections.TopLeft;
			}
			else if (_BottomLeftCorner.Contains(pt))
			{
				KaluzaCursors.CurrentCursors.SetCursor(this, "SizeNESW");
				_CurrentDirection = ResizeDirections.BottomLeft;
			}
			else if (_TopRightCorner.Contains(pt))
			{
				KaluzaCursors.CurrentCursors.SetCursor(this, "SizeNESW");
				_CurrentDirection = ResizeDirections.TopRight;
			}
			else if (pt.X >= _TopRightCorner.Left && pt.X <= _TopRightCorner.Right)
			{
				// Edge tests check one axis against a corner's span: for width 100 the right band
				// covers X from 96.5 to 103.5 at any height.
				KaluzaCursors.CurrentCursors.SetCursor(this, "SizeEW");
				_CurrentDirection = ResizeDirections.Right;
			}
			else if (pt.X >= _TopLeftCorner.Left && pt.X <= _TopLeftCorner.Right)
			{
				KaluzaCursors.CurrentCursors.SetCursor(this, "SizeEW");
				_CurrentDirection = ResizeDirections.Left;
			}
			else if (pt.Y <= _TopRightCorner.Bottom && pt.Y >= _TopRightCorner.Top)
			{
				// Top and bottom bands reuse the corners' Y spans, for example -3.5 to 3.5 at the
				// top.
				KaluzaCursors.CurrentCursors.SetCursor(this, "SizeNS");
				_CurrentDirection = ResizeDirections.Top;
			}
			else if (pt.Y <= _BottomLeftCorner.Bottom && pt.Y >= _BottomLeftCorner.Top)
			{
				KaluzaCursors.CurrentCursors.SetCursor(this, "SizeNS");
				_CurrentDirection = ResizeDirections.Bottom;
			}
			else
			{
				KaluzaCursors.CurrentCursors.ClearCursor(this);
				_CurrentDirection = ResizeDirections.None;
			}
			base.OnMouseMove(e);
		}

		/// <summary>
		/// Renders the visuals of this adorner.
		/// </summary>
		/// <param name="drawingContext">An instance of <see cref="DrawingContext"/>.</param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			// An unlinked or unselected item gets a dotted gray outline with no handles, and the
			// corner fields are left unchanged.
			if (!SheetItemView.IsMVPLinked || !SheetItemView.Presenter.Node.Item.IsSelected)
			{
				var grayPen = new Pen(SELRODEX.Kaluza.UI.Common.Resources.AllStyles.FindGlobalResource<Brush>(SystemColors.ControlDarkBrushKey), 1);
				grayPen.DashStyle = DashStyles.Dot;
				drawingContext.DrawRectangle(null, grayPen, new Rect(0, 0, this.AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height));
				return;
			}
			var brush = this.SelectionBrush;
			if (SheetView.Presenter.InteractionMode == InteractionMode.Normal && SheetItemView.CanBeResized)
			{
				// Each handle is 7 units square around a corner: for width 100 the top-right one
				// spans X 96.5 to 103.5 and Y -3.5 to 3.5.
				_TopRightCorner = new Rect(this.AdornedElement.RenderSize.Width - 4 + 0.5, -4 + 0.5, 7, 7);
				_BottomRightCorner = new Rect(this.AdornedElement.RenderSize.Width - 4 + 0.5, this.AdornedElement.RenderSize.Height - 4 + 0.5, 7, 7);
				_TopLeftCorner = new Rect(-4 + 0.5, -4 + 0.5, 7, 7);
				_BottomLeftCorner = new Rect(-4 + 0.5, this.AdornedElement.RenderSize.Height - 4 + 0.5, 7, 7);
				drawingContext.DrawRectangle(brush, null, _TopRightCorner);
				drawingContext.DrawRectangle(brush, null, _BottomRightCorner);
				drawingContext.DrawRectangle(brush, null, _TopLeftCorner);
				drawingContext.DrawRectangle(brush, null, _BottomLeftCorner);
				// The transparent bands make the strips between handles hit-testable, so
				// OnMouseMove still receives events there and can show the edge cursors.
				drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(_TopLeftCorner.Left, 0, _TopLeftCorner.Width, AdornedElement.RenderSize.Height));
				drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(_TopRightCorner.Left, 0, _TopRightCorner.Width, AdornedElement.RenderSize.Height));
				drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, _TopLeftCorner.Top, AdornedElement.RenderSize.Width, _TopLeftCorner.Height));
				drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, _BottomLeftCorner.Top, AdornedElement.RenderSize.Width, _BottomLeftCorner.Height));
			}
			// The frame is 3 units thick when the item is the alignment focus, otherwise 1.
			drawingContext.DrawRectangle(null, new Pen(brush, SheetItemView.Presenter.Node.Item.IsAlignFocus ? 3 : 1), new Rect(0, 0, this.AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height));
		}

		#endregion Protected - Methods (Override)
	}
}
