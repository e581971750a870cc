/*
 * Holds one region's geometry: its kind, the parameters on its axes, an ordered list of points and
 * an optional quadrant group. Assigning NameText keeps the trimmed copy in Name. The first point
 * added also becomes the label position. ToString gives a short summary of the name and kind.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SELRODEX.Kaluza.Core.Protocol
{
	public class XLRegion : IRegion
	{
		private Int32 _ID;
		private List<Point> _Points = new List<Point>();
		private Double _LabelX;
		private Double _LabelY;
		private String _Name;
		private String _NameText;
		private Nullable<Int32> _QuadrantID;
		private RegionType _RegionType;
		private Nullable<Int32> _XParameter;
		private Nullable<Int32> _YParameter;

		public Int32 ID
		{
			get { return (_ID); }
			internal set { _ID = value; }
		}

		public Double LabelX
		{
			get { return (_LabelX); }
		}

		public Double LabelY
		{
			get { return (_LabelY); }
		}

		public String Name
		{
			get { return (_Name); }
		}

		public String NameText
		{
			get { return (_NameText); }
			set
			{
				_NameText = value;
				UpdateName();
			}
		}

		public IEnumerable<Point> Points
		{
			get { return (_Points); }
		}

		public Nullable<Int32> QuadrantID
		{
			get { return (_QuadrantID); }
			internal set { _QuadrantID = value; }
		}

		public RegionType RegionType
		{
			get { return (_RegionType); }
			internal set { _RegionType = value; }
		}

		public Nullable<Int32> XParameter
		{
			get { return (_XParameter); }
			internal set { _XParameter = value; }
		}

		public Nullable<Int32> YParameter
		{
			get { return (_YParameter); }
			internal set { _YParameter = value; }
		}

		/// <summary>
		/// The label position is fixed by the first point, and later points never move it.
		/// </summary>
		internal void AddPoint(Double x, Double y)
		{
			if (_Points.Count <= 0)
			{
				_LabelX = x;
				_LabelY = y;
			}

			_Points.Add(new Point { X = x, Y = y });
		}

		public override String ToString()
		{
			StringBuilder result = new StringBuilder();

			if (!String.IsNullOrEmpty(_Name))
				result.AppendFormat("{0}: ", _Name);

			result.Append(_RegionType.ToString());
			// Only polygonal regions report their point count.
			if (_RegionType == RegionType.Polygonal)
				result.AppendFormat(" ({0} points)", _Points.Count);

			return (result.ToString());
		}


		/// <summary>
		/// A null NameText gives a null Name. Any other text is stored trimmed, so "  Lymph "
		/// becomes "Lymph".
		/// </summary>
		private void UpdateName()
		{
			_Name = null;

			if (_NameText != null)
				_Name = _NameText.Trim();
		}
	}
}
