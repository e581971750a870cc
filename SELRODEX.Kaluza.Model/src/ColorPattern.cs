namespace SELRODEX.Kaluza.Model
{
	using System;
	using System.Text;

	/// <summary>
	/// A color and a pattern.
	/// </summary>
	[Serializable]
	public struct ColorPattern : IEquatable<ColorPattern>
	{
		/// <summary>
		/// Packed as 0xAARRGGBB, with alpha in the top byte.
		/// </summary>
		private int _Color;
		private Pattern _Pattern;

		/// <summary>
		/// Gets or sets the color as an ARGB value.
		/// </summary>
		public int Color
		{
			get { return _Color; }
			set { _Color = value; }
		}

		/// <summary>
		/// Gets or sets the fill pattern.
		/// </summary>
		public Pattern Pattern
		{
			get { return _Pattern; }
			set { _Pattern = value; }
		}

		/// <summary>
		/// Creates a color pattern with an opaque color built from the given components
		/// and a solid fill pattern.
		/// </summary>
		/// <param name="red">
		/// The red component of the color, ranging from 0 to 255.
		/// </param>
		/// <param name="green">
		/// The green component of the color, ranging from 0 to 255.
		/// </param>
		/// <param name="blue">
		/// The blue component of the color, ranging from 0 to 255.
		/// </param>
		public ColorPattern(byte red, byte green, byte blue)
		{
			byte alpha = 0xff;
			// Alpha 0xff shifted left by 24 sets the sign bit, so opaque colors are negative ints.
			// For example, opaque red is 0xFFFF0000, which is -65536.
			_Color = (alpha << 24) | (red << 16) | (green << 8) | blue;
			_Pattern = Pattern.Solid;
		}

		/// <summary>
		/// Creates a color pattern with a color built from the given components
		/// and a solid fill pattern.
		/// </summary>
		/// <param name="alpha">
		/// The alpha value (that is, the opacity) of the color. A value of 0 is completely
		/// transparent; a value of 255 is completely opaque.
		/// </param>
		/// <param name="red">
		/// The red component of the color, ranging from 0 to 255.
		/// </param>
		/// <param name="green">
		/// The green component of the color, ranging from 0 to 255.
		/// </param>
		/// <param name="blue">
		/// The blue component of the color, ranging from 0 to 255.
		/// </param>
		public ColorPattern(byte alpha, byte red, byte green, byte blue)
		{
			_Color = (alpha << 24) | (red << 16) | (green << 8) | blue;
			_Pattern = Pattern.Solid;
		}

		/// <summary>
		/// Checks whether this object is equal to an other object.
		/// </summary>
		/// <param name="obj">
		/// The other object.
		/// </param>
		/// <returns>
		/// Whether the two objects are equal.
		/// </returns>
		public override bool Equals(object obj)
		{
			return obj is ColorPattern && this.Equals((ColorPattern)obj);
		}

		/// <summary>
		/// Checks whether this color pattern is equal to another one.
		/// </summary>
		/// <param name="other">
		/// The other color pattern.
		/// </param>
		/// <returns>
		/// Whether the two color patterns are equal.
		/// </returns>
		public bool Equals(ColorPattern other)
		{
			// object.Equals boxes both values. For these value types it gives the same result as
			// ==.
			return object.Equals(_Color, other._Color)
				&& object.Equals(_Pattern, other._Pattern);
		}

		/// <summary>
		/// Provides a hash code for this object.
		/// </summary>
		/// <returns>
		/// A hash code for this object.
		/// </returns>
		public override int GetHashCode()
		{
			return _Color.GetHashCode() ^ _Pattern.GetHashCode();
		}

		/// <summary>
		/// Compares whether two color patterns are unequal.
		/// </summary>
		/// <param name="left">
		/// The left comparand.
		/// </param>
		/// <param name="right">
		/// The right comparand.
		/// </param>
		/// <returns>
		/// Whether the two color patterns are unequal.
		/// </returns>
		public static bool operator !=(ColorPattern left, ColorPattern right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Compares whether two color patterns are equal.
		/// </summary>
		/// <param name="left">
		/// The left comparand.
		/// </param>
		/// <param name="right">
		/// The right comparand.
		/// </param>
		/// <returns>
		/// Whether the two color patterns are equal.
		/// </returns>
		public static bool operator ==(ColorPattern left, ColorPattern right)
		{
			return left.Equals(right);
		}

		/// <summary>
		/// Gets a string representation of this color pattern.
		/// </summary>
		/// <returns>
		/// A string representation of this color pattern.
		/// </returns>
		public override string ToString()
		{
			StringBuilder b = new StringBuilder();
			// The x8 format always prints all 8 hex digits, sign bit included. For example, opaque
			// red prints as Color=0xffff0000.
			b.AppendFormat("Color=0x{0:x8}", _Color);
			b.Append(", Pattern=");
			b.Append(_Pattern);
			return b.ToString();
		}
	}
}
