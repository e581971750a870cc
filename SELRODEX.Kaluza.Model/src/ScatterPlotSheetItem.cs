/*
 * Models a two-parameter scatter plot placed on a sheet, holding its axes, gates, annotations,
 * lines, text formats, colour bands and a packed set of boolean display flags, and exposing them
 * as overrides of the transformation-plot base. Some setters go through Constrained, while other
 * flags and the geometry values are written directly. CopyTo and Clone both rebuild gate
 * references by looking gates up by name in the target protocol instead of sharing the source's
 * gate objects. The colour-band helpers turn the custom start and end colours into an HSV gradient
 * and evenly spaced percentage thresholds. SwapAxes exchanges the two axes and then mirrors the
 * visible gates or their constraints.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model.Properties;

namespace SELRODEX.Kaluza.Model
{
	public sealed class ScatterPlotSheetItem : TransformationPlotSheetItem, IEquatable<ScatterPlotSheetItem>
	{
		/// <summary>
		/// Each flag is a distinct power of two, so all of them can be packed into the single
		/// _BitField and tested or set independently.
		/// </summary>
		private const int IS_SELECTED = 1;
		private const int COMPUTE_COLOR_BANDS = 2;
		private const int SHOW_CONTOURS = 4;
		private const int SHOW_DATA_SET_NAME_IN_TITLE = 8;
		private const int SHOW_INPUT_GATE_NAME_IN_TITLE = 16;
		private const int SHOW_STATISTICS = 32;
		private const int SHOW_TRANSFORMATION_DESCRIPTION = 64;
		private const int SHOW_TRANSFORMATION_NAME = 128;
		private const int SHOW_TRANSFORMATION_SCALE = 256;
		private const int USE_CUSTOM_TITLE = 512;
		private const int USE_LOG_BANDS = 1024;
		private const int IS_HIGH_CONTRAST = 2048;
		/// <summary>
		/// Stored inverted: ShowTheAllItem reads and writes the negation of this bit, so an item
		/// whose field lacks the bit shows the All item.
		/// </summary>
		private const int HIDE_THE_ALL_ITEM = 4096;
		private const int IS_ALIGN_FOCUS = 8192;

		private AnnotationList _Annotations;
		private LineItemList _Lines;
		private readonly TextFormat _AxisFormat;
		private readonly BitField _BitField;
		private ColorPattern _CustomColorBandStart;
		private ColorPattern _CustomColorBandEnd;
		private ColorBandList _ColorBands;
		private DisplayEventInfo _DisplayEventInfo;
		private ColorMode _ColorMode;
		private DataSetRef _DataSetRef;
		private EventDisplayMode _EventDisplayMode;
		private Geometry _Geometry;
		private ImageSize _ImageSize;
		private Gate _InputGate;
		private PopulationStatistics _Statistics;
		private readonly TextFormat _TextFormat;
		private string _Title;
		private readonly TextFormat _TitleFormat;
		private readonly TextFormat _StatisticsFormat;
		private PlotGateList<ScatterPlotSheetItem> _VisibleGates;
		private PlotAxis<ScatterPlotSheetItem> _XAxis;
		private PlotAxis<ScatterPlotSheetItem> _YAxis;
		private bool _ColorEventEnabled;
		private PlotGateList<ScatterPlotSheetItem> _ColorEventList;
		/// <summary>
		/// Held only as the list reference passed to the setter; neither CopyTo nor Clone carries
		/// it over to the other item.
		/// </summary>
		private List<PointM> _autoGatePoints;

		private static readonly Geometry _DefaultGeometry = new Geometry(new SizeM(Settings.Default.DefaultScatterPlotSheetItemWidth, Settings.Default.DefaultScatterPlotSheetItemHeight));
		private static readonly SizeM _MaximumSize = new SizeM(Settings.Default.MaximumScatterPlotSheetItemWidth, Settings.Default.MaximumScatterPlotSheetItemHeight);
		private static readonly SizeM _MinimumSize = new SizeM(Settings.Default.MinimumScatterPlotSheetItemWidth, Settings.Default.MinimumScatterPlotSheetItemHeight);

		/// <summary>
		/// Each coordinate is converted by its own axis, so X and Y scalings stay independent;
		/// WorldToLogical below is the per-axis inverse path.
		/// </summary>
		public override PointM LogicalToWorld(PointM logicalPoint) { return new PointM(this.XAxis.LogicalToWorld(logicalPoint.X), this.YAxis.LogicalToWorld(logicalPoint.Y)); }
		public override PointM WorldToLogical(PointM worldPoint) { return new PointM(this.XAxis.WorldToLogical(worldPoint.X), this.YAxis.WorldToLogical(worldPoint.Y)); }	

		public override AnnotationList Annotations { get { return this._Annotations; } }

		public override LineItemList Lines { get { return this._Lines; } }

		public override TextFormat AxisFormat { get { return this._AxisFormat; } }
		

		public ColorBandList ColorBands { get { return this._ColorBands; } }


		public override DisplayEventInfo DisplayEventInfo
		{
			get { return this._DisplayEventInfo; }
			// Mode-like settings such as this one are assigned inside Constrained, unlike the
			// plain display flags further down, which set their bit directly.
			set { Constrained(this, a => a._DisplayEventInfo = value); }
		}

		public ColorPattern CustomColorBandStart
		{
			get { return this._CustomColorBandStart; }
			// Read by GenerateHSVGradients as the colour at index 0 of the custom gradient.
			set { this._CustomColorBandStart = value; }
		}

		public ColorPattern CustomColorBandEnd
		{
			get { return this._CustomColorBandEnd; }
			// Read by GenerateHSVGradients as the colour at the last index of the custom gradient.
			set { this._CustomColorBandEnd = value; }
		}

		public ColorMode ColorMode
		{
			get { return this._ColorMode; }
			set { Constrained(this, a => a._ColorMode = value); }
		}

		public List<PointM> AutoGatePoints
		{
			get { return _autoGatePoints; }
			set { _autoGatePoints = value; }	
		}
		
		public bool ComputeColorBands
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.COMPUTE_COLOR_BANDS); }
			set { Constrained(this, a => a._BitField.Set(ScatterPlotSheetItem.COMPUTE_COLOR_BANDS, value)); }
		}

        /// <summary>
        /// Number of bands used by GenerateColor and GenerateRange, both of which return without
        /// writing anything when their array is shorter than this. The field starts at 5, matching
        /// the five default bands built in the constructor.
        /// </summary>
        public int ColorBandNum
        {
            get { return _ColorBandsNum; }
            set { _ColorBandsNum = value; }
        }

		public override DataSetRef DataSetRef
		{
			get { return this._DataSetRef; }

			set
			{
				// The checks run in order: a null value, an item that has no data set yet (and so
				// no protocol), then a value taken from a different protocol.
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}

				if (this._DataSetRef == null)
				{
					throw new ArgumentException("this sheet item does not belong to a protocol");
				}

				if (this.Protocol != value.Owner.Owner)
				{
					throw new ArgumentException("value does not belong to the same protocol as this sheet item");
				}

				// The old reference is kept so that, after the assignment, TransferMeasurements
				// receives the previous and the new protocol together with the current X and Y
				// measurement names.
				DataSetRef previousDataSetRef = this._DataSetRef;

				Constrained(this, a => a._DataSetRef = value);

				Protocol.TransferMeasurements(previousDataSetRef.Protocol, this._DataSetRef.Protocol, this._XAxis.MeasurementName, this._YAxis.MeasurementName);
			}
		}

		public static SizeM DefaultSize { get { return _DefaultGeometry.Size; } }

		public override IEnumerable<ISelectable> Elements
		{
			get
			{
				// Union yields gates first, then annotations, then lines, and drops any element
				// that appears more than once.
				return this._VisibleGates.Cast<ISelectable>().Union(this._Annotations.Cast<ISelectable>()).Union(this._Lines.Cast<ISelectable>());
			}
		}

		public EventDisplayMode EventDisplayMode
		{
			get { return this._EventDisplayMode; }
			set { Constrained(this, a => a._EventDisplayMode = value); }
		}

		public ImageSize ImageSize
		{
			get { return this._ImageSize; }
			set { Constrained(this, a => a._ImageSize = value); }
		}

		public override Gate InputGate
		{
			get { return this._InputGate; }

			set
			{
				if (value != null && !this.Protocol.OwnsGate(value))
				{
					throw new ArgumentException("value does not belong to the same protocol as this sheet item");
				}

				Constrained(this, a => a._InputGate = value);
			}
		}

		public override bool IsHighContrast
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.IS_HIGH_CONTRAST); }
			// The display flags from here on are set directly in the bit field, without going
			// through Constrained.
			set { this._BitField.Set(ScatterPlotSheetItem.IS_HIGH_CONTRAST, value); }
		}

		public override bool IsSelected
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.IS_SELECTED); }
			set { this._BitField.Set(ScatterPlotSheetItem.IS_SELECTED, value); }
		}

		public override bool IsAlignFocus
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.IS_ALIGN_FOCUS); }
			set { this._BitField.Set(ScatterPlotSheetItem.IS_ALIGN_FOCUS, value); }
		}

		public override int Layer
		{
			get { return this._Geometry.Layer; }
			// The geometry field is replaced by the value CopySetLayer returns; Location and Page
			// below follow the same pattern.
			set { this._Geometry = this._Geometry.CopySetLayer(value); }
		}

		public override PointM Location
		{
			get { return this._Geometry.Location; }
			set { this._Geometry = this._Geometry.CopySetLocation(value); }
		}

		public static double MaximumHeight { get { return _MaximumSize.Height; } }

		public static double MaximumWidth { get { return _MaximumSize.Width; } }

		public static double MinimumHeight { get { return _MinimumSize.Height; } }

		public static double MinimumWidth { get { return _MinimumSize.Width; } }

		public override int Page
		{
			get { return this._Geometry.Page; }
			set { this._Geometry = this._Geometry.CopySetPage(value); }
		}

		public bool ShowContours
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.SHOW_CONTOURS); }
			set { Constrained(this, a => a._BitField.Set(ScatterPlotSheetItem.SHOW_CONTOURS, value)); }
		}

		public override bool ShowDataSetNameInTitle
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.SHOW_DATA_SET_NAME_IN_TITLE); }
			set { this._BitField.Set(ScatterPlotSheetItem.SHOW_DATA_SET_NAME_IN_TITLE, value); }
		}

		public override bool ShowInputGateNameInTitle
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.SHOW_INPUT_GATE_NAME_IN_TITLE); }
			set { this._BitField.Set(ScatterPlotSheetItem.SHOW_INPUT_GATE_NAME_IN_TITLE, value); }
		}

		public override bool ShowStatistics
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.SHOW_STATISTICS); }
			set { this._BitField.Set(ScatterPlotSheetItem.SHOW_STATISTICS, value); }
		}

		public override bool ShowTheAllItem
		{
			get { return !this._BitField.Get(ScatterPlotSheetItem.HIDE_THE_ALL_ITEM); }
			// Setting true clears HIDE_THE_ALL_ITEM and setting false sets it.
			set { this._BitField.Set(ScatterPlotSheetItem.HIDE_THE_ALL_ITEM, !value); }
		}

		public override bool ShowTransformationDescriptionInTitle
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.SHOW_TRANSFORMATION_DESCRIPTION); }
			set { this._BitField.Set(ScatterPlotSheetItem.SHOW_TRANSFORMATION_DESCRIPTION, value); }
		}

		public override bool ShowTransformationNameInTitle
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.SHOW_TRANSFORMATION_NAME); }
			set { this._BitField.Set(ScatterPlotSheetItem.SHOW_TRANSFORMATION_NAME, value); }
		}

		public override bool ShowTransformationScaleInTitle
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.SHOW_TRANSFORMATION_SCALE); }
			set { this._BitField.Set(ScatterPlotSheetItem.SHOW_TRANSFORMATION_SCALE, value); }
		}

		public override SizeM Size
		{
			get { return this._Geometry.Size; }

			set
			{
				// Bounds come from IsValidSize and are inclusive; a width or height outside the
				// configured minimum and maximum leaves the geometry unchanged and throws.
				if (!this.CheckSize(value))
				{
					throw new ArgumentOutOfRangeException("value");
				}

				this._Geometry = this._Geometry.CopySetSize(value);
			}
		}

		public override PopulationStatistics Statistics { get { return this._Statistics; } }

		public override TextFormat TextFormat { get { return this._TextFormat; } }

		public override string Title
		{
			get { return this._Title; }

			set
			{
				// IsValidTitle reports a problem by returning an exception rather than throwing
				// it; null means the title is accepted, otherwise that exception is thrown here
				// before anything is assigned.
				Exception exception = ScatterPlotSheetItem.IsValidTitle(value);

				if (exception != null)
				{
					throw exception;
				}

				Constrained(this, a => a._Title = value);
			}
		}

		public override TextFormat TitleFormat { get { return this._TitleFormat; } }

		public override TextFormat StatisticsFormat { get { return this._StatisticsFormat; } }

		public override bool UseCustomTitle
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.USE_CUSTOM_TITLE); }
			set { this._BitField.Set(ScatterPlotSheetItem.USE_CUSTOM_TITLE, value); }
		}

		public bool UseLogBands 
		{
			get { return this._BitField.Get(ScatterPlotSheetItem.USE_LOG_BANDS); }
			set { Constrained(this, a => a._BitField.Set(ScatterPlotSheetItem.USE_LOG_BANDS, value)); }
		}

		
		public override IPlotGateList VisibleGates { get { return this._VisibleGates; } }

        public IPlotAxis XAxis { get { return this._XAxis; } }

        public IPlotAxis YAxis { get { return this._YAxis; } }


		public override void Accept(ISheetItemVisitor visitor) { visitor.Visit(this); }

		public override bool CheckSize(SizeM size) { return ScatterPlotSheetItem.IsValidSize(size); }

		/// <summary>
		/// Overwrites an existing item with this item's settings and points it at
		/// destinationDataSet; every gate is re-resolved by name in the destination data set's
		/// protocol. Colour-event gates that are not found are skipped, while a missing input or
		/// visible gate throws, and fields copied before the throw stay copied into other.
		/// </summary>
		public void CopyTo(ScatterPlotSheetItem other, DataSetRef destinationDataSet)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			if (destinationDataSet == null)
			{
				throw new ArgumentNullException("destinationDataSet");
			}

			// The destination protocol is the owner of the data set's owner; all gate lookups
			// below go through it.
			Protocol destinationProtocol = destinationDataSet.Owner.Owner;

			this._Annotations.CopyTo(other._Annotations);

			this._Lines.CopyTo(other._Lines);

			this.ZoomMarkers.CopyTo(other.ZoomMarkers);

			this._AxisFormat.CopyTo(other._AxisFormat);

			this._BitField.CopyTo(other._BitField);

			this._ColorBands.CopyTo(other._ColorBands);

			other._ColorMode = this._ColorMode;

			other._DataSetRef = destinationDataSet;

			other._EventDisplayMode = this._EventDisplayMode;

			other._Geometry = this._Geometry;

			other._ImageSize = this._ImageSize;
            
            other._ColorBandsNum = this._ColorBandsNum;

			other._CustomColorBandStart = this._CustomColorBandStart;

			other._CustomColorBandEnd = this._CustomColorBandEnd;

			other._ColorEventEnabled = _ColorEventEnabled;
			foreach (Gate gate in this._ColorEventList)
			{
				Gate otherGate = destinationProtocol.Gates.Find(destinationDataSet, gate.Name);
				if (otherGate != null)
				{
					other._ColorEventList.Add(otherGate);
				}
			}


			// Cleared first so that, when this item has no input gate, other ends with none
			// instead of keeping its old one.
			other._InputGate = null;

			if (this._InputGate != null)
			{
				other._InputGate = destinationProtocol.Gates.Find(destinationDataSet, this._InputGate.Name);

				if (other._InputGate == null)
				{
					throw new ArgumentException("input gate does not exist in target protocol");
				}
			}

			this._Statistics.CopyTo(other._Statistics);

			this._TextFormat.CopyTo(other._TextFormat);

			other._Title = this._Title;

			this._TitleFormat.CopyTo(other._TitleFormat);
			this._StatisticsFormat.CopyTo(other._StatisticsFormat);

			// Cleared before refilling so other's visible gates end up listing only the
			// counterparts of this item's gates, in the same order.
			other._VisibleGates.Clear();

			foreach (Gate gate in this._VisibleGates)
			{
				Gate otherGate = destinationProtocol.Gates.Find(destinationDataSet, gate.Name);

				if (otherGate == null)
				{
					throw new ArgumentException("visible gate does not exist in target protocol");
				}

				other._VisibleGates.Add(otherGate);
			}

			this._XAxis.CopyTo(other._XAxis);

			this._YAxis.CopyTo(other._YAxis);

			other._DisplayEventInfo = this._DisplayEventInfo;
		}

		public override bool Equals(object obj) { return this.Equals(obj as ScatterPlotSheetItem); }

		public override bool Equals(PlotSheetItem other) { return this.Equals(other as ScatterPlotSheetItem); }

		/// <summary>
		/// The data set is compared by index through DataSetRef.IndexEquals instead of by
		/// reference, so items in different protocols can be equal. Members that are not in this
		/// list, such as the custom band colours, ColorBandNum, ColorEventEnabled, DisplayEventInfo
		/// and the zoom markers, do not affect the result.
		/// </summary>
		public bool Equals(ScatterPlotSheetItem other)
		{
			return other != null
				&& object.Equals(this._Annotations, other._Annotations)
				&& object.Equals(this._AxisFormat, other._AxisFormat)
				&& object.Equals(this._BitField, other._BitField)
				&& object.Equals(this._ColorBands, other._ColorBands)
				&& object.Equals(this._ColorMode, other._ColorMode)
				&& DataSetRef.IndexEquals(this._DataSetRef, other._DataSetRef)
				&& object.Equals(this._EventDisplayMode, other._EventDisplayMode)
				&& object.Equals(this._Geometry, other._Geometry)
				&& object.Equals(this._ImageSize, other._ImageSize)
				&& object.Equals(this._InputGate, other._InputGate)
				&& object.Equals(this._Statistics, other._Statistics)
				&& object.Equals(this._TextFormat, other._TextFormat)
				&& object.Equals(this._Title, other._Title)
				&& object.Equals(this._TitleFormat, other._TitleFormat)
				&& object.Equals(this._VisibleGates, other._VisibleGates)
				&& object.Equals(this._ColorEventList, other._ColorEventList)
				&& object.Equals(this._XAxis, other._XAxis)
				&& object.Equals(this._YAxis, other._YAxis)
				&& object.Equals(this._StatisticsFormat, other._StatisticsFormat)
				&& object.Equals(this._Lines, other._Lines);
		}

		public override bool Equals(SheetItem other) { return this.Equals(other as ScatterPlotSheetItem); }

		public override bool Equals(TransformationPlotSheetItem other) { return this.Equals(other as ScatterPlotSheetItem); }

		public override int GetHashCode()
		{
			// Combines the base hash with each field by XOR. The data set contributes only its
			// Index hash, to agree with the index-based comparison in Equals, and a null data set
			// or input gate contributes 0.
			return
				base.GetHashCode()
				^ this._Annotations.GetHashCode()
				^ this._AxisFormat.GetHashCode()
				^ this._BitField.GetHashCode()
				^ this._ColorBands.GetHashCode()
				^ this._ColorMode.GetHashCode()
				^ (this._DataSetRef == null ? 0 : this._DataSetRef.Index.GetHashCode())
				^ this._EventDisplayMode.GetHashCode()
				^ this._Geometry.GetHashCode()
				^ this._ImageSize.GetHashCode()
				^ (this._InputGate == null ? 0 : this._InputGate.GetHashCode())
				^ this._Statistics.GetHashCode()
				^ this._TextFormat.GetHashCode()
				^ this._Title.GetHashCode()
				^ this._TitleFormat.GetHashCode()
				^ this._VisibleGates.GetHashCode()
				^ this._ColorEventList.GetHashCode()
				^ this._XAxis.GetHashCode()
				^ this._YAxis.GetHashCode()
				^ this._StatisticsFormat.GetHashCode()
				^ this._Lines.GetHashCode();
		}

		public override double GetMaximumHeight() { return _MaximumSize.Height; }

		public override double GetMaximumWidth() { return _MaximumSize.Width; }

		public override double GetMinimumHeight() { return _MinimumSize.Height; }

		public override double GetMinimumWidth() { return _MinimumSize.Width; }

		/// <summary>
		/// All four bounds are inclusive, so a size exactly at the minimum or the maximum passes.
		/// </summary>
		public static bool IsValidSize(SizeM size)
		{
			return size.Height <= ScatterPlotSheetItem._MaximumSize.Height
				&& size.Width <= ScatterPlotSheetItem._MaximumSize.Width
				&& size.Height >= ScatterPlotSheetItem._MinimumSize.Height
				&& size.Width >= ScatterPlotSheetItem._MinimumSize.Width;
		}

		/// <summary>
		/// Passes a null owner and null data set, so the item has no protocol and its data set
		/// reference stays null.
		/// </summary>
		public ScatterPlotSheetItem() : this(null, null) { }

		/// <summary>
		/// Swaps the axes first, then the visible gates. A gate without constraints swaps itself;
		/// otherwise each of its constraints is swapped instead, except
		/// LinkMultiQuadrantGatesConstraint. The points argument is passed through unchanged.
		/// </summary>
		public void SwapAxes(bool points)
		{
			Constrained(this, a => a.Swap());

			// Tracked by reference so that a constraint shared by several visible gates is swapped
			// only once; swapping it a second time would undo the first swap.
			var visitedAxisConstraints = new List<GateConstraint>();
			foreach (Gate gate in this._VisibleGates)
			{
				if (gate.Constraints.Any() == false)
				{
					gate.SwapAxes(points);
				}
				else
				{
					foreach (GateConstraint constraint in gate.Constraints)
					{
						if (!(constraint is LinkMultiQuadrantGatesConstraint) && !visitedAxisConstraints.Any(a => ReferenceEquals(a, constraint)))
						{
							visitedAxisConstraints.Add(constraint);
							constraint.SwapAxes(gate, points);
						}
					}
				}
			}
		}

        /// <summary>
        /// Builds ColorBandNum colours from the custom start and end colours. The gradient is
        /// computed in HSV with last index ColorBandNum - 1, and each entry is then converted back
        /// to RGB and narrowed to bytes.
        /// </summary>
        public void GenerateColor(ref ColorPattern[] colors)
        {
            if (colors == null || colors.Length < ColorBandNum)
                return;

            double[] h = new double[ColorBandNum];
            double[] s = new double[ColorBandNum];
            double[] v = new double[ColorBandNum];
            // Passing ColorBandNum - 1 makes the end colour land in the last slot, so with 5 bands
            // the start colour is at index 0, the end colour at index 4, and indices 1 to 3 are
            // interpolated.
            GenerateHSVGradients(ref h, ref s, ref v, ColorBandNum - 1);

            for (int index = 0; index < ColorBandNum; ++index)
            {
                int red = 0;
                int green = 0;
                int blue = 0;

                Util.HSVToRGB(h[index], s[index], v[index], out red, out green, out blue);

                colors[index] = new ColorPattern((byte)red, (byte)green, (byte)blue);
            }
        }
        /// <summary>
        /// Fills h, s and v from index 0 to index lastIndex, so each array needs at least lastIndex + 1
        /// entries. The two ends come from the custom start and end colours, and each interior
        /// entry i lies the fraction i/lastIndex of the way between them.
        /// </summary>
        private void GenerateHSVGradients(ref double[] h, ref double[] s, ref double[] v, int lastIndex)
        {
            // The mask and shift take bits 16 to 23 as red, 8 to 15 as green and 0 to 7 as blue
            // from the packed colour value; the same split is used for the end colour below.
            int sr = (this.CustomColorBandStart.Color & 0x00FF0000) >> 16;
            int sg = (this.CustomColorBandStart.Color & 0x0000FF00) >> 8;
            int sb = (this.CustomColorBandStart.Color & 0x000000FF);

            int er = (this._CustomColorBandEnd.Color & 0x00FF0000) >> 16;
            int eg = (this._CustomColorBandEnd.Color & 0x0000FF00) >> 8;
            int eb = (this._CustomColorBandEnd.Color & 0x000000FF);

            Util.RGBToHSV(sr, sg, sb, out h[0], out s[0], out v[0]);
            // The end colour is written at index lastIndex before any interpolation. With lastIndex 0 it
            // overwrites the start colour at index 0, and no loop body runs, so no division by lastIndex
            // happens.
            Util.RGBToHSV(er, eg, eb, out h[lastIndex], out s[lastIndex], out v[lastIndex]);


            // Chooses the direction around the hue circle and the span mh to cover. A hue
            // difference of up to 300 degrees is interpolated directly between the two hues; above
            // 300 the other way round the circle is taken, with span 360 minus the difference. For
            // example, start 10 and end 330 differ by 320, so the hue moves backwards by 40
            // through 0.
            bool isForward = false;

            double sh = h[0];
            double eh = h[lastIndex];

            double mh = 0.0;
            if (eh > sh)
            {
                if (eh - sh > 300)
                {
                    isForward = false;
                    mh = 360.0 - (eh - sh);
                }
                else
                {
                    isForward = true;
                    mh = eh - sh;
                }
            }
            else if (eh < sh)
            {
                if (sh - eh > 300)
                {
                    isForward = true;
                    mh = 360.0 - (sh - eh);
                }
                else
                {
                    isForward = false;
                    mh = sh - eh;
                }            
            }
            else if (DoubleUtilities.AreClose(eh, sh) == true)
            {
                for (int i = 1; i < lastIndex; ++i)
                {
                    h[i] = sh;

                    if (s[0] < s[lastIndex])
                    {
                        s[i] = s[0] + i * (s[lastIndex] - s[0]) / lastIndex;
                    }
                    else
                    {
                        s[i] = s[0] - i * (s[0] - s[lastIndex]) / lastIndex;
                    }


                    if (v[0] < v[lastIndex])
                    {
                        v[i] = v[0] + i * (v[lastIndex] - v[0]) / lastIndex;
                    }
                    else
                    {
                        v[i] = v[0] - i * (v[0] - v[lastIndex]) / lastIndex;
                    }
                }

                return;
            }

            for (int i = 1; i < lastIndex; ++i)
            {
                if (isForward == true)
                {
                    h[i] = sh + i * mh / lastIndex;
                }
                else
                {
                    h[i] = sh - i * mh / lastIndex;
                }

                // A single wrap is enough, because mh never exceeds 300 and i * mh / lastIndex stays
                // below mh. For example, with start 350, mh 30 and lastIndex 4, h[2] is 365 and wraps to
                // 5.
                if (h[i] >= 360)
                {
                    h[i] = h[i] - 360;
                }
                else if (h[i] < 0)
                {
                    h[i] = h[i] + 360;
                }

                
                // Both branches give the same linear value s[0] + i/lastIndex * (s[lastIndex] - s[0]); the
                // same applies to v below.
                if (s[0] < s[lastIndex])
                {
                    s[i] = s[0] + i * (s[lastIndex] - s[0]) / lastIndex;
                }
                else
                {
                    s[i] = s[0] - i * (s[0] - s[lastIndex]) / lastIndex;
                }



                if (v[0] < v[lastIndex])
                {
                    v[i] = v[0] + i * (v[lastIndex] - v[0]) / lastIndex;
                }
                else
                {
                    v[i] = v[0] - i * (v[0] - v[lastIndex]) / lastIndex;
                }
            }
        }


        /// <summary>
        /// Fills the first ColorBandNum entries with equal steps of 100 / ColorBandNum using
        /// integer division. With 5 bands this gives 20, 40, 60, 80 and 100; with 3 it gives 33, 66
        /// and 99, so the last threshold can fall short of 100.
        /// </summary>
        public void GenerateRange(ref int[] ranges)
        {
            if (ranges == null || ranges.Length < ColorBandNum)
                return;

            int range = 100 / ColorBandNum;
            for (int index = 0; index < ColorBandNum; ++index)
            {
                ranges[index] = range * (index + 1);  
            }
        }


	#region Internal Members

		internal BitField BitField { get { return this._BitField; } }

		/// <summary>
		/// The setter rebuilds the geometry from its canonical string, with the default geometry's
		/// size supplied as the fallback size.
		/// </summary>
		internal string CanonicalGeometry
		{
			get { return this._Geometry.Canonical; }
			set { this._Geometry = Geometry.CreateFromCanonical(ScatterPlotSheetItem._DefaultGeometry.DefaultSize, value); }
		}

		/// <summary>
		/// Creates a new item under owner with this item's data set reference, which the
		/// constructor remaps into owner's protocol. Each gate is then looked up by its own data
		/// set index and name in that protocol. As in CopyTo, missing colour-event gates are
		/// dropped and a missing input or visible gate throws.
		/// </summary>
		internal override SheetItem Clone(SheetItemNode owner)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}

			// The clone's constructor has already created its lists, formats and axes, so the
			// steps below copy into those objects rather than replacing them.
			ScatterPlotSheetItem clone = new ScatterPlotSheetItem(owner, this._DataSetRef);

			Protocol protocol = owner.Sheet._Owner._Owner;

			this._Annotations.CopyTo(clone._Annotations);

			this._Lines.CopyTo(clone._Lines);

			this.ZoomMarkers.CopyTo(clone.ZoomMarkers);

			this._AxisFormat.CopyTo(clone._AxisFormat);

			this._BitField.CopyTo(clone._BitField);

			this._ColorBands.CopyTo(clone._ColorBands);

			clone._ColorMode = this._ColorMode;

			clone._EventDisplayMode = this._EventDisplayMode;

			clone._Geometry = this._Geometry;

			clone._ImageSize = this._ImageSize;

            clone._ColorBandsNum = this._ColorBandsNum;

			clone._CustomColorBandStart = this._CustomColorBandStart;

			clone._CustomColorBandEnd = this._CustomColorBandEnd;

			clone._ColorEventEnabled = _ColorEventEnabled;
			foreach (Gate gate in this._ColorEventList)
			{
				Gate otherGate = protocol.Gates.Find(protocol.DataSetRefs.Find(gate.DataSetRef.Index), gate.Name);
				if (otherGate != null)
				{
					clone._ColorEventList.Add(otherGate);
				}
			}

			clone._InputGate = null;

			if (this._InputGate != null)
			{
				clone._InputGate = protocol.Gates.Find(clone.Protocol.DataSetRefs.Find(this._InputGate.DataSetRef.Index), this._InputGate.Name);

				if (clone._InputGate == null)
				{
					throw new ArgumentException("input gate does not exist in target protocol");
				}
			}

			this._Statistics.CopyTo(clone._Statistics);

			this._TextFormat.CopyTo(clone._TextFormat);

			clone._Title = this._Title;

			this._TitleFormat.CopyTo(clone._TitleFormat);
			this._StatisticsFormat.CopyTo(clone._StatisticsFormat);

			foreach (Gate gate in this._VisibleGates)
			{
				Gate otherGate = protocol.Gates.Find(protocol.DataSetRefs.Find(gate.DataSetRef.Index), gate.Name);

				if (otherGate == null)
				{
					throw new ArgumentException("visible gate does not exist in target protocol");
				}

				clone._VisibleGates.Add(otherGate);
			}

			this._XAxis.CopyTo(clone._XAxis);

			this._YAxis.CopyTo(clone._YAxis);

			clone._DisplayEventInfo = this._DisplayEventInfo;

			return clone;
		}

		/// <summary>
		/// Default band count; CopyTo and Clone carry this value over to the other item.
		/// </summary>
		private int _ColorBandsNum = 5;

		/// <summary>
		/// Requires ds to be null when the owner gives no protocol. A ds from another protocol is
		/// swapped for the data set with the same index in this protocol, or for the default data
		/// set when that index does not exist; with no ds at all, the default is used whenever a
		/// protocol is present.
		/// </summary>
		internal ScatterPlotSheetItem(SheetItemNode owner, DataSetRef ds) : base(owner)
		{
			if (ds != null)
			{
				if (this.Protocol == null)
				{
					throw new ArgumentException("if owner is null, then ds must be null");
				}

				if (!ReferenceEquals(this.Protocol, ds.Owner.Owner))
				{
					ds = this.Protocol.DataSetRefs.Find(ds.Index) ?? this.Protocol.DataSetRefs.Default;
				}
			}
			else if (this.Protocol != null)
			{
				ds = this.Protocol.DataSetRefs.Default;
			}

			this._Annotations = new AnnotationList(this);

			this._Lines = new LineItemList(this);

			this._AxisFormat = new TextFormat();

			// Initial flags: compute colour bands, show the input gate name, statistics and
			// transformation description, plus high contrast when DefaultIsHighContrast is true.
			// HIDE_THE_ALL_ITEM is absent, so the All item starts shown.
			this._BitField = new BitField(new Int32[]
				{
					ScatterPlotSheetItem.COMPUTE_COLOR_BANDS,
					(ScatterPlotSheetItem.DefaultIsHighContrast ? ScatterPlotSheetItem.IS_HIGH_CONTRAST : 0),
					ScatterPlotSheetItem.SHOW_INPUT_GATE_NAME_IN_TITLE,
					ScatterPlotSheetItem.SHOW_STATISTICS,
					ScatterPlotSheetItem.SHOW_TRANSFORMATION_DESCRIPTION
				});

			this._ColorBands = new ColorBandList(this);

			// Five default bands with thresholds 20 to 100 in steps of 20, the same thresholds
			// GenerateRange gives for the default band count of 5.
			this._ColorBands.Add(new ColorBand() { Color = new ColorPattern() { Color = -8355712 }, Threshold = 20 });
			this._ColorBands.Add(new ColorBand() { Color = new ColorPattern() { Color = -65281 }, Threshold = 40 });
			this._ColorBands.Add(new ColorBand() { Color = new ColorPattern() { Color = -16733441 }, Threshold = 60 });
			this._ColorBands.Add(new ColorBand() { Color = new ColorPattern() { Color = -16711936 }, Threshold = 80 });
			this._ColorBands.Add(new ColorBand() { Color = new ColorPattern() { Color = -65536 }, Threshold = 100 });

			this._CustomColorBandStart = new ColorPattern() { Color = -65536 };
			this._CustomColorBandEnd = new ColorPattern() { Color = -3407617 };

			this._ColorMode = ColorMode.Event;

			this._DataSetRef = ds;

			this._Geometry = ScatterPlotSheetItem._DefaultGeometry;

			this._ImageSize = ImageSize.Size256;

			this._Statistics = new PopulationStatistics();

			this._TextFormat = new TextFormat();

			this._Title = String.Empty;

			this._TitleFormat = new TextFormat();
			this._StatisticsFormat = new TextFormat();

			// Each list receives a selector that reads the matching field back from an item, tying
			// the list to the field that holds it.
			this._VisibleGates = new PlotGateList<ScatterPlotSheetItem>(this, a => a._VisibleGates, a => null);

			// Each axis is given a selector for its own field; Swap exchanges these selectors
			// along with the axis objects.
			this._XAxis = new PlotAxis<ScatterPlotSheetItem>(this, i => i._XAxis);
			this._YAxis = new PlotAxis<ScatterPlotSheetItem>(this, i => i._YAxis);

			this._ColorEventEnabled = false;
			this._ColorEventList = new PlotGateList<ScatterPlotSheetItem>(this, a => a._ColorEventList, a => null);

			// The formats are first created empty and then filled from the shared SheetItem
			// defaults, so this item does not hold the shared default objects themselves.
			SheetItem.DefaultAxisFormat.CopyTo(this._AxisFormat);

			SheetItem.DefaultTextFormat.CopyTo(this._TextFormat);

			SheetItem.DefaultTitleFormat.CopyTo(this._TitleFormat);
			SheetItem.DefaultStatisticsFormat.CopyTo(this._StatisticsFormat);

			this._DisplayEventInfo = new DisplayEventInfo();
			this._DisplayEventInfo.Type = DisplayEventType.All;
			this._DisplayEventInfo.Count = Settings.Default.DefaultDisplayEventCount;
			this._DisplayEventInfo.Percentage = Settings.Default.DefaultDisplayEventPercentage;
		}

		
		/// <summary>
		/// Exchanges both the axis objects and their _Property selectors. After the swap the object
		/// that was the Y axis sits in _XAxis, and swapping the selectors gives it i =&gt;
		/// i._XAxis, so each axis still names the field it now occupies.
		/// </summary>
		private void Swap()
		{
			PlotAxis<ScatterPlotSheetItem> axis = this._XAxis;

			this._XAxis = this._YAxis;

			this._YAxis = axis;

			Func<ScatterPlotSheetItem, PlotAxis<ScatterPlotSheetItem>> property = this._XAxis._Property;

			this._XAxis._Property = this._YAxis._Property;

			this._YAxis._Property = property;
		}

		public override IPlotAxis GetXAxis() { return this.XAxis; }

		public override IPlotAxis GetYAxis() { return this.YAxis; }

        public bool ColorEventEnabled 
        {
			get { return this._ColorEventEnabled; }
			// Plain field assignment that does not go through Constrained.
			set { this._ColorEventEnabled = value; }         
        }

		public IPlotGateList ColorEventList
		{
			get { return this._ColorEventList; }
        }

        /// <summary>
        /// Replaces the colour-event list wholesale by clearing it and then adding the given gates
        /// in order; unlike the InputGate setter, no protocol-ownership check is made here.
        /// </summary>
        public void SetColorEventList(List<Gate> value)
        {
			_ColorEventList.Clear();
			foreach(Gate gate in value)
			{
				_ColorEventList.Add(gate);
			}
        }
		#endregion Internal Members
	}
}
