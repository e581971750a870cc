using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using Size = System.Windows.Size;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Contains misc. plot-related utility methods.
	/// </summary>
	public static class PlotUtilities
	{
		/// <summary>
		/// Binds two elements using dependency objects.
		/// </summary>
		/// <param name="element"> The first element to be bound. </param>
		/// <param name="property"> The dependency object to use. </param>
		/// <param name="source"> Data object to bind to. </param>
		/// <param name="path"> String representation for a path on the data object, used to identify which property to bind against. </param>
		public static void BindTwoWay(this FrameworkElement element, DependencyProperty property, object source,
			string path)
		{
			// Passing null means values flow between source and target without a converter.
			BindTwoWay(element, property, source, path, null);
		}

		/// <summary>
		/// Same as another BindTwoWay but adds a converter argument.
		/// </summary>
		/// <param name="element"> The first element to be bound. </param>
		/// <param name="property"> The dependency object to use. </param>
		/// <param name="source"> Data object to bind to. </param>
		/// <param name="path"> String representation for a path on the data object, used to identify which property to bind against. </param>
		/// <param name="converter"> Converter used to modify the values between source (data) type and target type. </param>
		public static void BindTwoWay(this FrameworkElement element, DependencyProperty property, object source,
			string path, IValueConverter converter)
		{
			// The converter is only assigned when given, so a null argument leaves the binding's
			// default conversion in place.
			var binding = new Binding {Source = source, Path = new PropertyPath(path), BindsDirectlyToSource = true, Mode = BindingMode.TwoWay};
			if (converter != null) binding.Converter = converter;
			element.SetBinding(property, binding);
		}

		/// <summary>
		/// Binds two elements using dependency objects.
		/// </summary>
		/// <param name="element"> The first element to be bound. </param>
		/// <param name="property"> The dependency object to use. </param>
		/// <param name="source"> Data object to bind to. </param>
		/// <param name="path"> String representation for a path on the data object, used to identify which property to bind against. </param>
		public static void BindOneWay(this FrameworkElement element, DependencyProperty property, object source, string path)
		{
			// Changes flow only from source to target. Edits on the element are not written back.
			var binding = new Binding {Source = source, Path = new PropertyPath(path), BindsDirectlyToSource = true, Mode = BindingMode.OneWay};
			element.SetBinding(property, binding);
		}

		/// <summary>
		/// Checks that the input is of type double or int and is greater than or equal to 0.
		/// </summary>
		/// <param name="value"> Object to validate. </param>
		public static bool ValidateZeroOrPositiveValueCallback(object value)
		{
			if (value != null)
			{
				// Only boxed double or int pass. Other numeric types such as float, long or
				// decimal return false. NaN fails the comparison and is rejected.
				if (value is double)
				{
					var doubleValue = (double) value;
					return doubleValue >= 0;
				}
				if (value is int)
				{
					var intValue = (int) value;
					return intValue >= 0;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks that the input is of type double or int and is greater than 0.
		/// </summary>
		/// <param name="value"> Object to validate. </param>
		public static bool ValidatePositiveValueCallback(object value)
		{
			if (value != null)
			{
				if (value is double)
				{
					var doubleValue = (double) value;
					// Zero and NaN are both rejected here.
					return doubleValue > 0;
				}
				if (value is int)
				{
					var intValue = (int) value;
					return intValue > 0;
				}
			}
			return false;
		}

		/// <summary>
		/// Checks that the input is of type double and greater than or equal to 1.0.
		/// </summary>
		/// <param name="value"> Object to validate. </param>
		public static bool ValidateScaleMarginCallback(object value)
		{
			// Only a boxed double passes; an int such as 1 is rejected. NaN and values below 1.0
			// fail.
			if (value == null || !(value is double)) return false;
			var doubleValue = (double) value;
			return doubleValue >= 1.0;
		}

		/// <summary>
		/// returns DefaultBandColors[index]
		/// </summary>
		public static int GetDefaultDataBandColor(int index)
		{
			// Only indices 0 to 4 are valid. Any other index throws IndexOutOfRangeException.
			return DefaultBandColors[index];
		}

		/// <summary>
		/// Converts an int into a Color.
		/// </summary>
		/// <param name="input"> Integer to convert. </param>
		/// <returns> Expected color. </returns>
		public static Color IntToColor(int input)
		{
			// The int is read as 0xAARRGGBB. Example: 0x80FF0000 gives a=128, r=255, g=0, b=0.
			// Negative ints are values whose alpha byte has its top bit set.
			var b = (byte) ((input >> 0) & 0xFF);
			var g = (byte) ((input >> 8) & 0xFF);
			var r = (byte) ((input >> 16) & 0xFF);
			var a = (byte) ((input >> 24) & 0xFF);
			return Color.FromArgb(a, r, g, b);
		}

		public static Brush BrushFromPatternColor(ColorPattern color)
		{
			// Brushes are cached per ColorPattern, so equal patterns share one brush instance. The
			// lookup depends on how ColorPattern defines equality and hashing.
			if (!Brushes.ContainsKey(color))
			{
				var colorValue = IntToColor(color.Color);

				switch (color.Pattern)
				{
					case Model.Pattern.Solid:
						var solid = new SolidColorBrush(colorValue);
						// A frozen brush cannot be modified, which lets the cached instance be
						// shared by every caller and used from other threads.
						if (solid.CanFreeze)
							solid.Freeze();
						Brushes[color] = solid;
						break;
					default:
						// Only solid patterns are supported. Other patterns throw every time and
						// are never cached.
						throw new NotSupportedException();
				}
			}
			return Brushes[color];
		}

		/// <summary>
		/// Does a point hit-test with a specified radius
		/// </summary>
		/// <param name="point"> The point to check </param>
		/// <param name="center"> The center of the ellipse </param>
		/// <param name="radius"> The radii of the ellipse. </param>
		/// <param name="slop"> The extra space (In pixels) to consider for the hit testing. </param>
		/// <returns> Whether the point is in the ellipse. </returns>
		public static bool IsPointInEllipse(Point point, Point center, Size radius, double slop)
		{
			var tempRadiusX = radius.Width + slop;
			var tempRadiusY = radius.Height + slop;

			var radiusXSquared = tempRadiusX * tempRadiusX;
			var radiusYSquared = tempRadiusY * tempRadiusY;

			var differenceX = point.X - center.X;
			var differenceY = point.Y - center.Y;

			var differenceXSquared = differenceX * differenceX;
			var differenceYSquared = differenceY * differenceY;

			// This is the ellipse equation dx²/rx² + dy²/ry² <= 1 multiplied through by rx²·ry²,
			// so it needs no division and a zero radius does not fail. Example: radius 3×2 with
			// slop 1 gives 4×3. A point with dx=4, dy=0 gives 9·16=144 <= 16·9=144, which is a hit
			// on the edge.
			var inEllipse = radiusYSquared * differenceXSquared + radiusXSquared * differenceYSquared <= radiusXSquared * radiusYSquared;
			return inEllipse;
		}

		/// <summary>
		/// Does a point hit test of a circle with a specified radius
		/// </summary>
		/// <param name="point"> The point to check. </param>
		/// <param name="center"> The center of the circle. </param>
		/// <param name="radius"> The radius of the circle. </param>
		/// <param name="slop"> The extra space (In pixels) to consider for the hit testing. </param>
		/// <returns> Whether the point is in the circle. </returns>
		public static bool IsPointInCircle(Point point, Point center, double radius, double slop)
		{
			return IsPointInEllipse(point, center, new Size(radius, radius), slop);
		}

		/// <summary>
		/// Does a point hit test of a given polygon with a specified radius.
		/// </summary>
		/// <param name="point"> The point to check. </param>
		/// <param name="polygon"> An array of vertices on the polygon. Assumes the polygon consists of lines between the vertices. </param>
		/// <param name="slop"> The extra space (In pixels) to consider for the hit testing. </param>
		/// <returns> Whether the point is in the polygon. </returns>
		public static bool IsPointInPolygon(Point point, Point[] polygon, double slop)
		{
			if (polygon == null)
				throw new ArgumentNullException("polygon");

			var inside = false;
			var pointCount = polygon.Length;
			// An empty array returns false. A single vertex becomes a zero-length edge, which only
			// hits within slop of that vertex.
			if (pointCount > 0)
			{
				// Starting from the last vertex makes the first edge the closing one, from the
				// last vertex back to the first. The caller does not need to repeat the first
				// vertex.
				var oldPoint = polygon[pointCount - 1];
				for (var i = 0; i < pointCount; i++)
				{
					var newPoint = polygon[i];
					// Edges are tested before the crossing rule, so a point within slop of the
					// boundary counts as inside even when it lies outside the polygon.
					if (IsPointOnLine(point, newPoint, oldPoint, slop)) return true;
					

					// The interval is half-open, so a vertex lying exactly on the ray is counted
					// for only one of its two edges. Horizontal edges never pass this test.
					if (newPoint.Y <= point.Y && point.Y < oldPoint.Y
						||
						oldPoint.Y <= point.Y && point.Y < newPoint.Y)
					{
						// Both edge endpoints cannot share a Y value here, because the test above
						// needs one endpoint at or below point.Y and the other strictly above it.
						// So the division never divides by zero. The right-hand side is the X
						// where the edge crosses the horizontal line through the point. Each
						// crossing to the right of the point flips the even-odd state.
						if (point.X < (oldPoint.X - newPoint.X) * (point.Y - newPoint.Y) / (oldPoint.Y - newPoint.Y) + newPoint.X)
							inside = !inside;
					}

					oldPoint = newPoint;
				}
			}
			return inside;
		}

		/// <summary>
		/// Determines whether a given point on or in a rectangle.
		/// </summary>
		/// <param name="point"> The point to check. </param>
		/// <param name="rectangle"> The rectangle to check against. </param>
		/// <param name="slop"> The extra space (In pixels) to consider for the hit testing. </param>
		/// <returns> Whether the point is in the rectangle. </returns>
		public static bool IsPointInRectangle(Point point, Rect rectangle, double slop)
		{
			// The left and top edges are inclusive and the right and bottom edges are exclusive,
			// each widened by slop on every side.
			return rectangle.Left - slop <= point.X && point.X < rectangle.Right + slop
				&& rectangle.Top - slop <= point.Y && point.Y < rectangle.Bottom + slop;
		}

		/// <summary>
		/// Determines whether a given point is on a line, with tolerance.
		/// </summary>
		/// <param name="point"> The given point. </param>
		/// <param name="endpoint0"> The first endpoint of the line. </param>
		/// <param name="endpoint1"> The second endpoint of the line. </param>
		/// <param name="slop"> Determines the amount of 'blur' to use for determining an intersection. </param>
		public static bool IsPointOnLine(Point point, Point endpoint0, Point endpoint1, double slop)
		{
			var slopSquared = slop * slop;
			var d1 = point.X - endpoint0.X;
			var d2 = point.Y - endpoint0.Y;

			var areaX = endpoint1.X - endpoint0.X;
			var areaY = endpoint1.Y - endpoint0.Y;
			var areaDotProduct = d1 * areaX + d2 * areaY; // <|p - l0, l1 - l0>
			var lengthSquared = areaX * areaX + areaY * areaY;
			// The projection parameter lies within [0, lengthSquared] only when the foot of the
			// perpendicular falls on the segment. A zero-length segment skips this branch and is
			// handled by the endpoint checks.
			if (lengthSquared > 0 && (areaDotProduct >= 0 && areaDotProduct <= lengthSquared)) // Some component is on the line
			{
				var crossProduct = d1 * areaY - d2 * areaX; // |p × (l1 - l0)|
				// The squared perpendicular distance is cross²/length². Comparing cross² with
				// slop²·length² avoids the square root and the division. Example: segment
				// (0,0)-(10,0), point (5,2), slop 2 gives cross=-20, and 400 <= 4·100 is a hit.
				return crossProduct * crossProduct <= slopSquared * lengthSquared; // Within distance check
			}
			// When the point projects beyond the segment, the slop region becomes round caps
			// centred on each endpoint.
			var startDistance = d1 * d1 + d2 * d2;
			if (startDistance <= slopSquared) return true; // Near Endpoint 1

			d1 = point.X - endpoint1.X;
			d2 = point.Y - endpoint1.Y;
			var endDistance = d1 * d1 + d2 * d2;
			return endDistance <= slopSquared;// Near Endpoint 2
		}

		/// <summary>
		/// Gets the brush for the given key and if none is found the default is returned. It is used for global brushes only.
		/// </summary>
		/// <param name="brushKey"> The global brush resource key. </param>
		/// <param name="defaultBrush"> The default brush. </param>
		/// <returns> The <see cref="Brush"/> instance for the given key, or <paramref name="defaultBrush"/> if none is found. </returns>
		public static Brush GetSystemBrush(ResourceKey brushKey, Brush defaultBrush)
		{
			// Without a running Application, for example in a designer or a test, the default is
			// returned.
			if (Application.Current != null)
			{
				// Try to get the brush for the key, and return it if it's not null.
				var found = Application.Current.TryFindResource(brushKey);
				if (found != null)
				{
					// The cast throws if the resource found under the key is not a Brush.
					return (Brush)found;
				}
			}

			// The key did not find a Brush, so return the default.
			return defaultBrush;
		}

		/// <summary>
		/// Gets the color for the given key and if none is found the default is returned. It is used for global colors only.
		/// </summary>
		/// <param name="colorKey"> The global color resource key. </param>
		/// <param name="defaultColor"> The default color. </param>
		/// <returns> The <see cref="Color"/> instance for the given key, or <paramref name="defaultColor"/> if none is found. </returns>
		public static Color GetSystemColor(ResourceKey colorKey, Color defaultColor)
		{
			if (Application.Current != null)
			{
				// Try to get the color for the key, and return it if it's not null.
				var found = Application.Current.TryFindResource(colorKey);
				if (found != null)
				{
					// The unboxing throws if the resource found under the key is not a Color.
					return (Color)found;
				}
			}

			// The key did not find a Color, so return the default.
			return defaultColor;
		}

		/// <summary>
		/// Determines if the input exception has unique error codes when compared to the list exceptions. Takes a deep approach to making this determination.
		/// </summary>
		/// <param name="exceptions"> Exceptions to compare errors against. Goes through all of the causal exceptions and their messages. </param>
		/// <param name="exception"> This exception will be checked against the list of saved exceptions. </param>
		/// <returns> Whether the exception is unique in its error codes. </returns>
		public static bool IsUniqueException(IList<KaluzaException> exceptions, KaluzaException exception)
		{
			// Returns true if at least one message carries a code that appears in no saved
			// exception. An exception with no messages is never unique, and against an empty list
			// any message makes it unique.
			return exception.Messages.Any(message => IsUniqueErrorCode(exceptions, message.ErrorCode));
		}

		private static bool IsUniqueErrorCode(IEnumerable<KaluzaException> exceptions, int errorCode)
		{
			// Every message of every saved exception is scanned, so the cost grows with the total
			// number of saved messages.
			return exceptions.All(savedException => savedException.Messages.All(savedMessage => savedMessage.ErrorCode != errorCode));
		}

		/// <summary>
		/// Determines whether a double precision number can be seen as an integer, up to floating point rounding.
		/// </summary>
		/// <param name="value"> A double to check. </param>
		internal static bool IsInteger(double value)
		{
			// Comparing with the floor means a value just below an integer, such as 2.9999999, is
			// only treated as an integer if AreClose accepts its distance to 2.
			var floor = Math.Floor(value);
			return DoubleUtilities.AreClose(floor, value);
		}

		public static Point ToPoint(this PointM pt)
		{
			return new Point(pt.X, pt.Y);
		}

		public static PointM ToPointM(this Point pt)
		{
			return new PointM(pt.X, pt.Y);
		}


		public static double LegacyToWorld(double legacyValue, double dRange)
		{
			return Kaluza.Model.CoordinateTransform.LegacyToWorld(legacyValue, dRange);
		}

		public static double LegacyToWorldForLog(double legacyValue, double decadesValue, double rangeValue)
		{
			return Kaluza.Model.CoordinateTransform.LegacyToWorldForLog(legacyValue, decadesValue, rangeValue);
		}

		public static double WorldToLegacy(double worldValue, double dRange)
		{
			return Kaluza.Model.CoordinateTransform.WorldToLegacy(worldValue, dRange);
		}

		public static double WorldToLegacyForLog(double worldValue, double decadesValue, double rangeValue)
		{
			return Kaluza.Model.CoordinateTransform.WorldToLegacyForLog(worldValue, decadesValue, rangeValue);
		}

		public static double WorldToAstrios(double worldValue, double dRange)
		{
			return Kaluza.Model.CoordinateTransform.WorldToAstrios(worldValue, dRange);
		}

		public static double WorldToAstriosForLog(double worldValue, double decadesValue, double rangeValue)
		{
			return Kaluza.Model.CoordinateTransform.WorldToAstriosForLog(worldValue, decadesValue, rangeValue);
		}

		public static double AstriosToWorld(double astriosValue, double rangeValue)
		{
			return Kaluza.Model.CoordinateTransform.AstriosToWorld(astriosValue, rangeValue);
		}

		public static double AstriosToWorldForLog(double astriosValue, double decadesValue, double rangeValue)
		{
			return Kaluza.Model.CoordinateTransform.AstriosToWorldForLog(astriosValue, decadesValue, rangeValue);
		}

		private static readonly int[] DefaultBandColors = {-10461088, -16777024, -16728064, -256, -65536,};

		private static Dictionary<ColorPattern, Brush> Brushes = new Dictionary<ColorPattern, Brush>();
	}
}
