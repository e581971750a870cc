/*
 * Stores four widths, four heights and a validity flag as plain settable values; nothing here
 * computes, checks or links them, and IsValid changes only when a caller sets it.
 */
using System.Windows;

namespace SELRODEX.Kaluza.Plot
{
	public class PlotSurfaceLayout
	{
		private bool _isValid;

		private double _w2;

		private double _h2;

		public double W0
		{
			get;
			set;
		}

		public double W1
		{
			get;
			set;
		}

		public double W2
		{
			get
			{
				return _w2;
			}
			set
			{
				_w2 = value;
			}
		}

		public double W3
		{
			get;
			set;
		}

		public double H0
		{
			get;
			set;
		}

		public double H1
		{
			get;
			set;
		}

		public double H2
		{
			get
			{
				return _h2;
			}
			set
			{
				_h2 = value;
			}
		}

		public double H3
		{
			get;
			set;
		}

		/// <summary>
		/// Built fresh on each read from W0 and H0 alone, so W1 to W3 and H1 to H3 never affect it.
		/// </summary>
		public Size Size
		{
			get
			{
				return new Size(W0, H0);
			}
		}

		public bool IsValid
		{
			get
			{
				return _isValid;
			}
			set
			{
				_isValid = value;
			}
		}
	}
}
