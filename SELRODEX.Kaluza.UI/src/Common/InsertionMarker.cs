using System;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace SELRODEX.Kaluza.UI.Common
{
	#region class InsertionMarker

	/// <summary>
	/// A decorator that is adorned around a DataGridRow to indicate to the user that he/she can reposition an object.
	/// </summary>
	public class InsertionMarker : FrameworkElement
	{
		/// <summary>
		/// Initializes a new instance of this type.
		/// </summary>
		/// <param name="adornedElement">The element being adorned (required).</param>
		/// <param name="adjustWidth">An optional transform function that accepts the adorned element's width and optionally
		/// adjusts it.</param>
		public InsertionMarker(UIElement adornedElement, Func<double, double> adjustWidth)
			: base()
		{
			if (adornedElement == null)
			{
				throw new ArgumentNullException("adornedElement");
			}

			AdornedElement = adornedElement;
			AdjustWidth = adjustWidth;

			// FindResource throws if "penInsertMarker" cannot be found, so that resource must be
			// reachable from this element.
			Pen = FindResource("penInsertMarker") as Pen;

			// The single triangle.
			LineSegment pRightSideUpSeg1 = new LineSegment(new Point(0, -8), false);
			// Every segment, figure and geometry is frozen so it can be shared and rendered
			// without change tracking.
			pRightSideUpSeg1.Freeze();
			LineSegment pRightSideUpSeg2 = new LineSegment(new Point(0, 8), false);
			pRightSideUpSeg2.Freeze();

			PathFigure pRightSideUpFigure = new PathFigure();
			pRightSideUpFigure.StartPoint = new Point(8, 0);
			pRightSideUpFigure.Segments.Add(pRightSideUpSeg1);
			pRightSideUpFigure.Segments.Add(pRightSideUpSeg2);
			pRightSideUpFigure.Freeze();

			Triangle = new PathGeometry();
			Triangle.Figures.Add(pRightSideUpFigure);
			Triangle.Freeze();

			// The first half of the double triangle that represents a page-up/page-down action.
			LineSegment pPreSeg1 = new LineSegment(new Point(8, -8), false);
			pPreSeg1.Freeze();
			LineSegment pPreSeg2 = new LineSegment(new Point(-8, -8), false);
			pPreSeg2.Freeze();

			PathFigure pPreFigure = new PathFigure();
			pPreFigure.StartPoint = new Point(0, 0);
			pPreFigure.Segments.Add(pPreSeg1);
			pPreFigure.Segments.Add(pPreSeg2);
			pPreFigure.Freeze();

			// The second half of the double triangle that represents a page-up/page-down action.
			LineSegment pPostSeg1 = new LineSegment(new Point(8, -16), false);
			pPostSeg1.Freeze();
			LineSegment pPostSeg2 = new LineSegment(new Point(-8, -16), false);
			pPostSeg2.Freeze();

			PathFigure pPostFigure = new PathFigure();
			pPostFigure.StartPoint = new Point(0, -8);
			pPostFigure.Segments.Add(pPostSeg1);
			pPostFigure.Segments.Add(pPostSeg2);
			pPostFigure.Freeze();

			// The double triangle used to represent a page up/page down action.
			Page = new PathGeometry();
			Page.Figures.Add(pPreFigure);
			Page.Figures.Add(pPostFigure);
			Page.Freeze();
		}

		/// <summary>
		/// Indicates whether we are to show the "page up" command for next drawing.
		/// </summary>
		public bool ShowPageUpTriangles
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates whether we are to show the "page down" command for next drawing.
		/// </summary>
		public bool ShowPageDownTriangles
		{
			get;
			set;
		}

		/// <summary>
		/// Overriden.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext)
		{
			// The start point is always (0,0), so checking X against the end only skips the
			// drawing when the adjusted width is zero.
			Pair<Point, Point> z = CalculateStartAndEnd();

			// Remember that z.First.X == 0.
			if (z.First.X != z.Second.X)
			{
				// The one-unit X shift nudges the whole marker to the right, and it is undone by
				// the Pop at the end.
				drawingContext.PushTransform(new TranslateTransform(z.First.X + 1, z.First.Y));
				drawingContext.DrawLine(Pen, z.First, z.Second);

				// Draw the triangle at the start.
				DrawGeometry(drawingContext, Triangle, z.First, 0);

				// Draw the triangle at the end.
				DrawGeometry(drawingContext, Triangle, z.Second, 180);

				if (ShowPageUpTriangles)
				{
					// Draw the page up indicator.
					Point origin = new Point((z.Second.X - z.First.X) / 2, (z.Second.Y - z.First.Y) / 2);
					DrawGeometry(drawingContext, Page, origin, 180);
				}
				else if (ShowPageDownTriangles)
				{
					// Draw the page down indicator.
					Point origin = new Point((z.Second.X - z.First.X) / 2, (z.Second.Y - z.First.Y) / 2);
					DrawGeometry(drawingContext, Page, origin, 0);
				}

				drawingContext.Pop();
			}
		}

		/// <summary>
		/// A helper method to simplify the process of drawing a geometry on a drawing context at a specified origin and angle.  Most
		/// of the work involved some mundane transform objects pushing and popping.
		/// </summary>
		private void DrawGeometry(DrawingContext dc, PathGeometry geo, Point origin, double angle)
		{
			// The translation is pushed before the rotation, so the shape turns about its own
			// origin and then moves to the given point, and the two Pops undo them in reverse
			// order.
			dc.PushTransform(new TranslateTransform(origin.X, origin.Y));
			dc.PushTransform(new RotateTransform(angle));
			dc.DrawGeometry(Pen.Brush, Pen, geo);
			dc.Pop();
			dc.Pop();
		}

		/// <summary>
		/// Calculates the start and end points of the marker line.  The start is always the origin; the end lies at the
		/// adorned element's (optionally adjusted) width, with a Y coordinate of <c>0</c>.
		/// </summary>
		private Pair<Point, Point> CalculateStartAndEnd()
		{
			Point p = new Point();

			p.X = AdornedElement.RenderSize.Width;

			if (AdjustWidth != null)
			{
				// The value returned by the delegate is used as the end X as is, with no limits
				// applied.
				p.X = AdjustWidth(p.X);
			}

			return new Pair<Point, Point>(new Point(), p);
		}

		// Private members.

		/// <summary>
		/// The pen to draw member geometries.
		/// </summary>
		private Pen Pen;

		/// <summary>
		/// The triangles that appear at each end of the horizontal line.
		/// </summary>
		private PathGeometry Triangle;

		/// <summary>
		/// The "double triangle" shape used to represent a page-up and page-down action.
		/// </summary>
		private PathGeometry Page;

		/// <summary>
		/// The element being adorned.
		/// </summary>
		private UIElement AdornedElement;

		/// <summary>
		/// An optional function that transforms the element's width before we calculate where to draw the insertion mark.
		/// </summary>
		private Func<double, double> AdjustWidth;
	}

	#endregion // class InsertionMarker
}
