using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;



namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
	/// <summary>
	/// Lays out its children as equal-size round items evenly spaced on a ring, clockwise from the
	/// top, and paints a donut-shaped background behind them.
	/// </summary>
	public class RadialMenuPanel: Panel
	{
		public RadialMenuPanel()
		{
			IsHitTestVisible = true;

			_InnerEllipse = new EllipseGeometry();
			_OuterEllipse = new EllipseGeometry();
			// Xor of the two ellipses leaves only the ring between them; the ellipses are updated
			// in ArrangeOverride, so the combined geometry follows without being rebuilt.
			_Donut = new CombinedGeometry(GeometryCombineMode.Xor, _InnerEllipse, _OuterEllipse);

			_DonutBrush = Common.Resources.AllStyles.FindGlobalResource<RadialGradientBrush>("brRadialDonutBackground");
		}


		const int ItemPadding = 4;

		const int ItemDiameter = 37;

		/// <summary>
		/// 37 + 4 + 4 = 45, the space one item takes on the ring including padding on both sides.
		/// </summary>
		const int ItemDiameterWithPadding = ItemDiameter + ItemPadding + ItemPadding;

		static readonly Size ItemSize = new Size(ItemDiameter, ItemDiameter);

		// Argument is the number of leafs the panel will have
		public static double GetCircleRadius(int leafCount)
		{
			// Calculate the radius of the circle the leaves will be positioned on
			double radius = 0.5 * ItemDiameterWithPadding;
			// Adjacent centres on a circle of radius r are 2r·sin(π/n) apart, so r = 22.5 /
			// sin(π/n) keeps them 45 apart; the extra 22.5 lets the outer items fit inside the
			// returned size. For 6 items: 22.5 + 22.5/0.5 = 67.5. With 0 or 1 item the result is
			// just 22.5.
			if(leafCount> 1)
				radius += 0.5 * ItemDiameterWithPadding / Math.Sin(Math.PI / leafCount);
			
			return radius;
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			foreach(UIElement child in Children)
				child.Measure(ItemSize);
			
			// The size depends only on the child count, not on availableSize, so the panel can
			// exceed the space offered.
			double radius = GetCircleRadius(Children.Count);

			// Return the radius*2 as the total size, so the user can see the full circle
			return new Size(radius * 2, radius * 2);
		}

		CombinedGeometry _Donut;

		EllipseGeometry _InnerEllipse;

		EllipseGeometry _OuterEllipse;

		RadialGradientBrush _DonutBrush;

		protected override Size ArrangeOverride(Size finalSize)
		{
			// Only the height is used, on the assumption that the panel is arranged square as
			// MeasureOverride requested.
			double radius = finalSize.Height / 2;

			_OuterEllipse.RadiusX = _OuterEllipse.RadiusY = radius;
			_OuterEllipse.Center = new Point(radius, radius);

			// 45 equals ItemDiameterWithPadding, so the ring is exactly one padded item wide.
			_InnerEllipse.RadiusX = _InnerEllipse.RadiusY = radius - 45.0;
			_InnerEllipse.Center = new Point(radius, radius);

			for(int i = 0; i < Children.Count; i++)
				Children[i].Arrange(new Rect(IndexToPoint(i, Children.Count, radius), ItemSize));
			
			return finalSize;
		}

		// Convert an element index to its position on the circle.
		static Point IndexToPoint(int index, int count, double radius)
		{
			// With count 0 the loop in ArrangeOverride never runs, so the division by zero is
			// never reached.
			double angle = Math.PI * 2 / count * index;
			// Correct the location, because first should be next to index 0 (at 100 %)
			angle -= Math.PI / 2;

			double orbitRadius = radius - (ItemDiameterWithPadding / 2.0);
			Point point = new Point(orbitRadius * Math.Cos(angle), orbitRadius * Math.Sin(angle));
			// Moves from the circle centre to the item's top-left corner, because Arrange takes a
			// rectangle origin rather than a centre.
			point.X += radius - (ItemDiameter / 2.0);
			point.Y += radius - (ItemDiameter / 2.0);
			return point;
		}

		protected override void OnRender(DrawingContext dc)
		{
			dc.DrawGeometry(_DonutBrush, null, _Donut);
			// A transparent fill over the hole makes the inside of the ring hit-testable too; the
			// Xor geometry alone leaves it empty.
			dc.DrawEllipse(Brushes.Transparent, null, _InnerEllipse.Center, _InnerEllipse.RadiusX, _InnerEllipse.RadiusY);
			base.OnRender(dc);
		}
	}
}
