/*
 * Holds one plot's settings: its type, the parameter on each axis, an optional gate and the
 * indices of the regions drawn on it. Setting AxisLabel1 or AxisLabel2 switches that axis to a
 * custom label and hides its name, scale and description. Setting ShowRegionsText rebuilds the
 * region list from a comma-separated string. GateStatistics, StopCount, UseAsStop, XPosition and
 * YPosition return fixed values and have no backing field.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SELRODEX.Kaluza.Core.Protocol
{
	public class XLPlot : IPlot
	{
		/// <summary>
		/// Indices into the reader's region list. AddRegion appends to this list, and assigning
		/// ShowRegionsText clears and replaces it.
		/// </summary>
		private List<Int32> _Regions = new List<Int32>();
		private Nullable<Int32> _Gate;
		private PlotType _PlotType;
		private String _ShowRegionsText;
		private Boolean _ShowXCustom;
		private Boolean _ShowXDescription;
		/// <summary>
		/// Name and scale are shown by default until a custom label is set through AxisLabel1 or
		/// AxisLabel2.
		/// </summary>
		private Boolean _ShowXName = true;
		private Boolean _ShowXScale = true;
		private Boolean _ShowYCustom;
		private Boolean _ShowYDescription;
		private Boolean _ShowYName = true;
		private Boolean _ShowYScale = true;

		private String _XCustomLabel;
		private String _AxisLabel1;
		private Nullable<Int32> _XParameter;

		private String _YCustomLabel;
		private String _AxisLabel2;
		private Nullable<Int32> _YParameter;

		public Nullable<Int32> Gate
		{
			get { return (_Gate); }
			internal set { _Gate = value; }
		}

		public Boolean GateStatistics
		{
			get { return (false); }
		}

		public PlotType PlotType
		{
			get { return (_PlotType); }
			internal set { _PlotType = value; }
		}

		public IEnumerable<Int32> Regions
		{
			get { return (_Regions); }
		}

		public String ShowRegionsText
		{
			get { return (_ShowRegionsText); }
			set
			{
				_ShowRegionsText = value;
				// Parsing happens at once, so Regions reflects the new text as soon as the setter
				// returns.
				UpdateRegions();
			}
		}

		public Boolean ShowXCustom
		{
			get { return (_ShowXCustom); }
		}

		public Boolean ShowXDescription
		{
			get { return (_ShowXDescription); }
		}

		public Boolean ShowXName
		{
			get { return (_ShowXName); }
		}

		public Boolean ShowXScale
		{
			get { return (_ShowXScale); }
		}

		public Boolean ShowYCustom
		{
			get { return (_ShowYCustom); }
		}

		public Boolean ShowYDescription
		{
			get { return (_ShowYDescription); }
		}

		public Boolean ShowYName
		{
			get { return (_ShowYName); }
		}

		public Boolean ShowYScale
		{
			get { return (_ShowYScale); }
		}

		public Nullable<Int32> StopCount
		{
			get { return (null); }
		}

		public Nullable<Boolean> UseAsStop
		{
			get { return (null); }
		}

		public String XCustomLabel
		{
			get { return (_XCustomLabel); }
		}

		public String AxisLabel1
		{
			get { return (_AxisLabel1); }
			set
			{
				_AxisLabel1 = value;
				// Any assigned label, including an empty one, turns on the custom X label.
				UpdateXLabel();
			}
		}

		public Nullable<Int32> XParameter
		{
			get { return (_XParameter); }
			internal set { _XParameter = value; }
		}

		public Int32 XPosition
		{
			get { return (0); }
		}

		public String YCustomLabel
		{
			get { return (_YCustomLabel); }
		}

		public String AxisLabel2
		{
			get { return (_AxisLabel2); }
			set
			{
				_AxisLabel2 = value;
				UpdateYLabel();
			}
		}

		public Nullable<Int32> YParameter
		{
			get { return (_YParameter); }
			internal set { _YParameter = value; }
		}

		public Int32 YPosition
		{
			get { return (0); }
		}

		internal void AddRegion(Int32 index)
		{
			_Regions.Add(index);
		}

		/// <summary>
		/// A null XParameter or YParameter adds nothing after its "=", while a null gate is written
		/// out as "(null)".
		/// </summary>
		public override String ToString()
		{
			StringBuilder result = new StringBuilder();

			result.Append("PlotType="); result.Append(_PlotType);
			result.Append(", XParameter="); result.Append(_XParameter);
			result.Append(", YParameter="); result.Append(_YParameter);
			result.Append(", Gate=");
			if (_Gate.HasValue)
				result.Append(_Gate.Value);
			else
				result.Append("(null)");

			return (result.ToString());
		}



		private void UpdateRegions()
		{
			// Parsing replaces the whole list, so region indices added earlier through AddRegion
			// are discarded.
			_Regions.Clear();

			// A null text is treated as empty, which leaves the list empty. Parts that do not
			// parse are dropped, so "1,x,3" gives [1, 3].
			String[] parts = (_ShowRegionsText ?? String.Empty).Split(',');
			foreach (var part in parts)
			{
				Int32 index;
				if (Invariant.TryParse(part, out index))
					_Regions.Add(index);
			}
		}

		/// <summary>
		/// The label must not be null, because Trim is called on it. The trimmed text becomes the
		/// custom label, and the description, name and scale flags are all turned off.
		/// </summary>
		private void UpdateXLabel()
		{
			String axis1 = _AxisLabel1.Trim();

			_XCustomLabel = axis1;
			_ShowXCustom = true;
			_ShowXDescription = false;
			_ShowXName = false;
			_ShowXScale = false;
		}

		private void UpdateYLabel()
		{
			String axis2 = _AxisLabel2.Trim();

			_YCustomLabel = axis2;
			_ShowYCustom = true;
			_ShowYDescription = false;
			_ShowYName = false;
			_ShowYScale = false;
		}
	}
}
