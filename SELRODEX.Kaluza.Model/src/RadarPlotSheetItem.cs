/*
 * Models a radar plot placed on a sheet: its data set, its input and visible gates, its axes,
 * annotations, lines, text formats, display flags and page geometry, with size and rate limits
 * read once from application settings. Setters for plot state go through SheetItem.Constrained,
 * and the data-set setter also moves the axes' measurements into the new data set's protocol.
 * Geometry is replaced with a new value on each change, and the boolean options share one
 * BitField. CopyTo and Clone rebuild gate references in a target protocol by data set and gate
 * name, and equality compares data sets by index rather than by reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Special object for displaying IGRP radar plots.
    /// </summary>
	public sealed class RadarPlotSheetItem : PlotSheetItem,
		IDefinesGates, IDisplaysGatedEvents,
		IEquatable<RadarPlotSheetItem>
	{
		public double AnimationRate
		{
			get
			{
				return this._AnimationRate;
			}
			set
			{
				// The assignment is passed to SheetItem.Constrained as a lambda rather than
				// written to the field directly, as is done for every constrained setter in this
				// class.
				SheetItem.Constrained(this,
					a => a._AnimationRate = value);
			}
		}

		public override AnnotationList Annotations
		{
			get { return this._Annotations; }
		}

        public override LineItemList Lines
        {
            get { return this._Lines; }
        }

		public RadarPlotAxisCollection Axes
		{
			get { return this._Axes; }
		}

		public override TextFormat AxisFormat
		{
			get { return this._AxisFormat; }
		}

		public ColorMode ColorMode
		{
			get
			{
				return this._ColorMode;
			}
			set
			{
				SheetItem.Constrained(this,
					a => a._ColorMode = value);
			}
		}

		public override DataSetRef DataSetRef
		{
			get { return this._DataSetRef; }
			// Checks run in a fixed order: a null value, an item with no protocol (its current
			// data set is null), then a value from a different protocol; each throws before
			// anything changes.
			set
			{
				if(value == null)
				{
					throw new System.ArgumentNullException("value");
				}
				if(this._DataSetRef == null)
				{
					throw new System.ArgumentException(
						"this sheet item does not belong to a " +
						"protocol");
				}
				if(this.Protocol != value.Owner.Owner)
				{
					throw new System.ArgumentException(
						"value does not belong to the same " +
						"protocol as this sheet item");
				}
				// The old reference must be captured before the assignment, because afterwards
				// _DataSetRef already points at the new data set and the source protocol for the
				// transfer would be lost.
				DataSetRef oldDataSetRef = this._DataSetRef;
				SheetItem.Constrained(this,
					a => a._DataSetRef = value);
				// Only the measurements named by this plot's axes are transferred, from the old
				// data set's protocol to the new one.
				Protocol.TransferMeasurements(oldDataSetRef.Protocol,
					this._DataSetRef.Protocol,
					from a in this._Axes
					select a.MeasurementName);
			}
		}

		/// <summary>
		/// Static readonly, so the settings are read once when the type is initialised; later
		/// changes to the settings do not affect items created afterwards.
		/// </summary>
		private static readonly Geometry _DefaultGeometry =
			new Geometry(new SizeM(SELRODEX.Kaluza.Model.Properties.Settings.Default.DefaultRadarPlotSheetItemWidth,
				SELRODEX.Kaluza.Model.Properties.Settings.Default.DefaultRadarPlotSheetItemHeight));

		public static SizeM DefaultSize
		{
			get { return RadarPlotSheetItem._DefaultGeometry.Size; }
		}

		public override IEnumerable<ISelectable> Elements
		{
			get
			{
				// Union removes duplicates using each element's equality, and its output lists
				// gates first, then annotations, then lines.
				return this._VisibleGates.Cast<ISelectable>(
					).Union(this._Annotations.Cast<ISelectable>(
					)).Union(this._Lines.Cast<ISelectable>());
			}
		}

		public ImageSize ImageSize
		{
			get { return this._ImageSize; }
			set
			{
				SheetItem.Constrained(this,
					a => a._ImageSize = value);
			}
		}

		public override Gate InputGate
		{
			get { return this._InputGate; }
			// Null is accepted and clears the input gate; a non-null gate must be owned by this
			// item's protocol, or an ArgumentException is thrown before any change.
			set
			{
				if(value != null)
				{
					if(!this.Protocol.OwnsGate(value))
					{
						throw new System.ArgumentException(
							"value does not belong to the same " +
							"protocol as this sheet item");
					}
				}
				SheetItem.Constrained(this,
					a => a._InputGate = value);
			}
		}

		/// <summary>
		/// Each option flag is a separate bit in _BitField, so the masks must stay distinct powers
		/// of two; they run from 0x0001 to 0x0200 here.
		/// </summary>
		private const int IS_HIGH_CONTRAST = 0x0100;

		public override bool IsHighContrast
		{
			get
			{
				return this._BitField.Get(RadarPlotSheetItem.IS_HIGH_CONTRAST);
			}
			set
			{
				this._BitField.Set(RadarPlotSheetItem.IS_HIGH_CONTRAST,
					value);
			}
		}

		private const int IS_SELECTED = 0x0001;

		public override bool IsSelected
		{
			get { return this._BitField.Get(RadarPlotSheetItem.IS_SELECTED); }
			set { this._BitField.Set(RadarPlotSheetItem.IS_SELECTED, value); }
		}

		private const int IS_ALIGN_FOCUS = 0x0200;

		public override bool IsAlignFocus
		{
			get
			{
				return this._BitField.Get(RadarPlotSheetItem.IS_ALIGN_FOCUS);
			}
			set
			{
				this._BitField.Set(RadarPlotSheetItem.IS_ALIGN_FOCUS, value);
			}
		}

		public override int Layer
		{
			get { return this._Geometry.Layer; }
			// Layer, Location and Page build a new Geometry through its CopySet methods and bypass
			// SheetItem.Constrained; Size is the only geometry part that is range-checked.
			set { this._Geometry = this._Geometry.CopySetLayer(value); }
		}

		public override PointM Location
		{
			get { return this._Geometry.Location; }
			set { this._Geometry = this._Geometry.CopySetLocation(value); }
		}

		private static readonly double _MaximumAnimationRate =
			SELRODEX.Kaluza.Model.Properties.Settings.Default.MaximumRadarPlotSheetItemAnimationRate;

		public static double MaximumAnimationRate
		{
			get { return RadarPlotSheetItem._MaximumAnimationRate; }
		}

		private static readonly double _MaximumZoom =
			SELRODEX.Kaluza.Model.Properties.Settings.Default.MaximumRadarPlotSheetItemZoom;

		private static readonly SizeM _MaximumSize =
			new SizeM(SELRODEX.Kaluza.Model.Properties.Settings.Default.MaximumRadarPlotSheetItemWidth,
				SELRODEX.Kaluza.Model.Properties.Settings.Default.MaximumRadarPlotSheetItemHeight);

		private static readonly SizeM _MinimumSize =
			new SizeM(SELRODEX.Kaluza.Model.Properties.Settings.Default.MinimumRadarPlotSheetItemWidth,
				SELRODEX.Kaluza.Model.Properties.Settings.Default.MinimumRadarPlotSheetItemHeight);

		public static double MaximumHeight
		{
			get { return RadarPlotSheetItem._MaximumSize.Height; }
		}

		public static double MaximumWidth
		{
			get { return RadarPlotSheetItem._MaximumSize.Width; }
		}

		public static double MaximumZoom
		{
			get { return RadarPlotSheetItem._MaximumZoom; }
		}

		private static readonly double _MinimumAnimationRate =
			SELRODEX.Kaluza.Model.Properties.Settings.Default.MinimumRadarPlotSheetItemAnimationRate;

		private static readonly double _MinimumZoom =
			SELRODEX.Kaluza.Model.Properties.Settings.Default.MinimumRadarPlotSheetItemZoom;


		public static double MinimumHeight
		{
			get { return RadarPlotSheetItem._MinimumSize.Height; }
		}

		public static double MinimumWidth
		{
			get { return RadarPlotSheetItem._MinimumSize.Width; }
		}

		public static double MinimumAnimationRate
		{
			get { return RadarPlotSheetItem._MinimumAnimationRate; }
		}

		public static double MinimumZoom
		{
			get { return RadarPlotSheetItem._MinimumZoom; }
		}

		public PointM Origin
		{
			get { return this._Origin; }
			set
			{
				SheetItem.Constrained(this,
					a => a._Origin = value);
			}
		}

		public override int Page
		{
			get { return this._Geometry.Page; }
			set { this._Geometry = this._Geometry.CopySetPage(value); }
		}

		private const int SHOW_DATA_SET_NAME_IN_TITLE = 0x0002;

		public override bool ShowDataSetNameInTitle
		{
			get
			{
				return this._BitField.Get(
					RadarPlotSheetItem.SHOW_DATA_SET_NAME_IN_TITLE);
			}
			set
			{
				this._BitField.Set(
					RadarPlotSheetItem.SHOW_DATA_SET_NAME_IN_TITLE,
					value);
			}
		}

		private const int SHOW_INPUT_GATE_NAME_IN_TITLE = 0x0004;

		public override bool ShowInputGateNameInTitle
		{
			get
			{
				return this._BitField.Get(
					RadarPlotSheetItem.SHOW_INPUT_GATE_NAME_IN_TITLE);
			}
			set
			{
				this._BitField.Set(
					RadarPlotSheetItem.SHOW_INPUT_GATE_NAME_IN_TITLE,
					value);
			}
		}

		private const int SHOW_STATISTICS = 0x0008;

		public override bool ShowStatistics
		{
			get
			{
				return this._BitField.Get(RadarPlotSheetItem.SHOW_STATISTICS);
			}
			set
			{
				this._BitField.Set(RadarPlotSheetItem.SHOW_STATISTICS, value);
			}
		}

		private const int SHOW_TRANSFORMATION_DESCRIPTION = 0x0010;

		public bool ShowTransformationDescription
		{
			get
			{
				return this._BitField.Get(
					RadarPlotSheetItem.SHOW_TRANSFORMATION_DESCRIPTION);
			}
			set
			{
				this._BitField.Set(
					RadarPlotSheetItem.SHOW_TRANSFORMATION_DESCRIPTION, value);
			}
		}

		private const int SHOW_TRANSFORMATION_NAME = 0x0020;

		public bool ShowTransformationName
		{
			get
			{
				return this._BitField.Get(
					RadarPlotSheetItem.SHOW_TRANSFORMATION_NAME);
			}
			set
			{
				this._BitField.Set(
					RadarPlotSheetItem.SHOW_TRANSFORMATION_NAME, value);
			}
		}

		private const int SHOW_TRANSFORMATION_SCALE = 0x0040;

		public bool ShowTransformationScale
		{
			get
			{
				return this._BitField.Get(
					RadarPlotSheetItem.SHOW_TRANSFORMATION_SCALE);
			}
			set
			{
				this._BitField.Set(
					RadarPlotSheetItem.SHOW_TRANSFORMATION_SCALE, value);
			}
		}

		public override SizeM Size
		{
			get { return this._Geometry.Size; }
			set
			{
				// CheckSize uses the inclusive bounds in IsValidSize, so an invalid size throws
				// and leaves the current geometry unchanged.
				if(!this.CheckSize(value))
				{
					throw new System.ArgumentOutOfRangeException("value");
				}
				this._Geometry = this._Geometry.CopySetSize(value);
			}
		}

		public override PopulationStatistics Statistics
		{
			get { return this._Statistics; }
		}

		public override TextFormat TextFormat
		{
			get { return this._TextFormat; }
		}

		public override string Title
		{
			get { return this._Title; }
			set
			{
				// IsValidTitle returns the exception instead of throwing it, and it is thrown here
				// before assignment, so a rejected title leaves the old one in place.
				Exception error = SheetItem.IsValidTitle(value);
				if(error != null)
				{
					throw error;
				}
				SheetItem.Constrained(this,
					a => a._Title = value);
			}
		}

		public override TextFormat TitleFormat
		{
			get { return this._TitleFormat; }
		}

		public override TextFormat StatisticsFormat
		{
			get { return this._StatisticsFormat; }
		}

		private const int USE_CUSTOM_LABEL = 0x0080;

		public bool UseCustomLabel
		{
			get
			{
				return this._BitField.Get(
					RadarPlotSheetItem.USE_CUSTOM_LABEL);
			}
			set
			{
				this._BitField.Set(
					RadarPlotSheetItem.USE_CUSTOM_LABEL, value);
			}
		}

		public IPlotGateList VisibleGates
		{
			get { return this._VisibleGates; }
		}

		public double Zoom
		{
			get
			{
				return this._Zoom;
			}
			set
			{
				SheetItem.Constrained(this,
					a => a._Zoom = value);
			}
		}

		public override void Accept(ISheetItemVisitor visitor)
		{
			// Double dispatch: the visitor receives the concrete RadarPlotSheetItem type rather
			// than the base type.
			visitor.Visit(this);
		}

		public override bool CheckSize(SizeM size)
		{
			return RadarPlotSheetItem.IsValidSize(size);
		}

		public void CopyTo(RadarPlotSheetItem other,
			DataSetRef destinationDataSet)
		{
			if(other == null)
			{
				throw new System.ArgumentNullException("other");
			}
			if(destinationDataSet == null)
			{
				throw new System.ArgumentNullException("destinationDataSet");
			}
			// Get this outside of the loop, since getting it has a side effect, calling get page or currentdataset.
			// If you get this inside of the loop, it causes the number of loop iterations to increase with each loop.
			Protocol destinationProtocol = destinationDataSet.Owner.Owner;
			// Plain values are assigned, and nested objects are copied into other's existing
			// instances through their own CopyTo; the format fields are readonly and cannot be
			// replaced.
			other._AnimationRate = this._AnimationRate;
			this._Annotations.CopyTo(other._Annotations);
			this._AxisFormat.CopyTo(other._AxisFormat);
			this._BitField.CopyTo(other._BitField);
            this._Lines.CopyTo(other._Lines);
			other._ColorMode = this._ColorMode;
			// The target is bound to destinationDataSet, not to this item's data set, so gate
			// lookups below resolve against that data set.
			other._DataSetRef = destinationDataSet;
			other._Geometry = this._Geometry;
			other._ImageSize = this._ImageSize;
			this._Axes.CopyTo(other._Axes);
			// Cleared first so a source with no input gate also clears any input gate the target
			// already had.
			other._InputGate = null;
			if(this._InputGate != null)
			{
				other._InputGate = destinationProtocol.Gates.Find(
					destinationDataSet, this._InputGate.Name);
				if(other._InputGate == null)
				{
					// Throwing here does not roll back: fields already copied above remain on
					// other.
					throw new System.ArgumentException(
						"input gate does not exist in the target " +
						"protocol");
				}
			}
			other._Origin = this._Origin;
			this._Statistics.CopyTo(other._Statistics);
			this._TextFormat.CopyTo(other._TextFormat);
			other._Title = this._Title;
			this._TitleFormat.CopyTo(other._TitleFormat);
			this._StatisticsFormat.CopyTo(other._StatisticsFormat);
			// Cleared so that copying into a reused item replaces its visible gates instead of
			// appending to them.
			other._VisibleGates.Clear();
			Gate otherGate;
			foreach(Gate thisGate in this._VisibleGates)
			{
				// Gates are matched by name in the destination protocol; the first name with no
				// match throws, and gates added before it stay in other's list.
				otherGate = destinationProtocol.Gates.Find(
					destinationDataSet, thisGate.Name);
				if(otherGate == null)
				{
					throw new System.ArgumentException(
						"visible gate does not exist in target " +
						"protocol");
				}
				other._VisibleGates.Add(otherGate);
			}
			other._Zoom = this._Zoom;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "The method 'Equals(object obj)' cannot validate 'obj' because doing so would prevent it from properly overriding 'Object.Equals(object obj)'.")]
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			Justification = "The method 'Equals(object obj)' cannot validate 'obj' because doing so would prevent it from properly overriding 'Object.Equals(object obj)'.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Prevents proper overriding of Object.Equals")]
		public override bool Equals(object obj)
		{
			// Each Equals overload funnels here through an as-cast; a null or a different item
			// type becomes null and fails the other != null test.
			return this.Equals(obj as RadarPlotSheetItem);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "The method Equals(PlotSheetItem other) cannot validate 'other' because doing so would prevent it from properly overriding Equals(PlotSheetItem other).")]
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			Justification = "The method Equals(PlotSheetItem other) cannot validate 'other' because doing so would prevent it from properly overriding Equals(PlotSheetItem other).")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Prevents proper overriding of Object.Equals")]
		public override bool Equals(PlotSheetItem other)
		{
			return this.Equals(other as RadarPlotSheetItem);
		}

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Prevents proper overriding of Object.Equals")]
		public bool Equals(RadarPlotSheetItem other)
		{
			// The data set is compared by index through DataSetRef.IndexEquals, so two items
			// pointing at same-index data sets in different protocols can compare equal on that
			// field; everything else uses object.Equals.
			return other != null
				&& object.Equals(this._AnimationRate, other._AnimationRate)
				&& object.Equals(this._Annotations, other._Annotations)
				&& object.Equals(this._Axes, other._Axes)
				&& object.Equals(this._AxisFormat, other._AxisFormat)
				&& object.Equals(this._BitField, other._BitField)
				&& object.Equals(this._ColorMode, other._ColorMode)
				&& DataSetRef.IndexEquals(this._DataSetRef, other._DataSetRef)
				&& object.Equals(this._Geometry, other._Geometry)
				&& object.Equals(this._ImageSize, other._ImageSize)
				&& object.Equals(this._InputGate, other._InputGate)
				&& object.Equals(this._Origin, other._Origin)
				&& object.Equals(this._Statistics, other._Statistics)
				&& object.Equals(this._TextFormat, other._TextFormat)
				&& object.Equals(this._Title, other._Title)
				&& object.Equals(this._TitleFormat, other._TitleFormat)
				&& object.Equals(this._VisibleGates, other._VisibleGates)
				&& object.Equals(this._Zoom, other._Zoom)
				&& object.Equals(this._StatisticsFormat,
					other._StatisticsFormat)
				&& object.Equals(this._Lines, other._Lines);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "The method Equals(SheetItem other) cannot validate 'other' because doing so would prevent it from properly overriding Equals(SheetItem other).")]
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			Justification = "The method Equals(SheetItem other) cannot validate 'other' because doing so would prevent it from properly overriding Equals(SheetItem other).")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Prevents proper overriding of Object.Equals")]
		public override bool Equals(SheetItem other)
		{
			return this.Equals(other as RadarPlotSheetItem);
		}

		public override int GetHashCode()
		{
			// The data set contributes only its Index hash, matching the index-based comparison in
			// Equals; null data set and input gate each contribute 0.
			return base.GetHashCode()
				^ this._AnimationRate.GetHashCode()
				^ this._Annotations.GetHashCode()
				^ this._Axes.GetHashCode()
				^ this._AxisFormat.GetHashCode()
				^ this._BitField.GetHashCode()
				^ this._ColorMode.GetHashCode()
				^ (this._DataSetRef == null ?
					0 : this._DataSetRef.Index.GetHashCode())
				^ this._Geometry.GetHashCode()
				^ this._ImageSize.GetHashCode()
				^ (this._InputGate == null ?
					0 : this._InputGate.GetHashCode())
				^ this._Origin.GetHashCode()
				^ this._Statistics.GetHashCode()
				^ this._TextFormat.GetHashCode()
				^ this._Title.GetHashCode()
				^ this._TitleFormat.GetHashCode()
				^ this._VisibleGates.GetHashCode()
				^ this._Zoom.GetHashCode()
				^ this._StatisticsFormat.GetHashCode()
				^ this._Lines.GetHashCode();
		}

		/// <summary>
		/// These instance methods return the same static bounds as MaximumHeight and the related
		/// properties, so callers holding only the base type can read them.
		/// </summary>
		public override double GetMaximumHeight()
		{
			return RadarPlotSheetItem._MaximumSize.Height;
		}

		public override double GetMaximumWidth()
		{
			return RadarPlotSheetItem._MaximumSize.Width;
		}

		public override double GetMinimumHeight()
		{
			return RadarPlotSheetItem._MinimumSize.Height;
		}

		public override double GetMinimumWidth()
		{
			return RadarPlotSheetItem._MinimumSize.Width;
		}

		public static bool IsValidSize(SizeM size)
		{
			// All four bounds are inclusive and must hold together: a size exactly at MaximumWidth
			// passes, while any larger width fails even if the height is valid.
			return size.Height <= RadarPlotSheetItem._MaximumSize.Height
				&& size.Width <= RadarPlotSheetItem._MaximumSize.Width
				&& size.Height >= RadarPlotSheetItem._MinimumSize.Height
				&& size.Width >= RadarPlotSheetItem._MinimumSize.Width;
		}

		/// <summary>
		/// Passes no owner and no data set, so the item starts with no protocol and a null data
		/// set; the DataSetRef setter then throws until the item is built with an owner.
		/// </summary>
		public RadarPlotSheetItem()
			: this(null, null)
		{
		}

		internal BitField BitField
		{
			get { return this._BitField; }
		}

		internal string CanonicalGeometry
		{
			get { return this._Geometry.Canonical; }
			set
			{
				// The default geometry's DefaultSize is supplied along with the canonical string
				// when the geometry is rebuilt.
				this._Geometry = Geometry.CreateFromCanonical(
					RadarPlotSheetItem._DefaultGeometry.DefaultSize,
					value);
			}
		}

		internal override SheetItem Clone(SheetItemNode owner)
		{
			if(owner == null)
			{
				throw new System.ArgumentNullException("owner");
			}
			// Passing this item's data set lets the constructor remap it by index when owner
			// belongs to a different protocol.
			RadarPlotSheetItem clone = new RadarPlotSheetItem(
				owner, this._DataSetRef);
			// The target protocol is reached from the owner's sheet, not from this item, so gates
			// are resolved in the protocol the clone is placed into.
			Protocol otherProtocol = owner.Sheet._Owner._Owner;
			clone._AnimationRate = this._AnimationRate;
			this._Annotations.CopyTo(clone._Annotations);
			this._Lines.CopyTo(clone._Lines);
			this._Axes.CopyTo(clone._Axes);
			this._AxisFormat.CopyTo(clone._AxisFormat);
			this._BitField.CopyTo(clone._BitField);
			clone._ColorMode = this._ColorMode;
			clone._Geometry = this._Geometry;
			clone._ImageSize = this._ImageSize;
			clone._InputGate = null;
			if(this._InputGate != null)
			{
				// The input gate's data set is found by index in the clone's protocol, then the
				// gate by name there; if either lookup gives nothing, the clone is abandoned with
				// an ArgumentException.
				clone._InputGate = otherProtocol.Gates.Find(
					clone.Protocol.DataSetRefs.Find(
						this._InputGate.DataSetRef.Index),
					this._InputGate.Name);
				if(clone._InputGate == null)
				{
					throw new System.ArgumentException(
						"input gate does not exist in target " +
						"protocol");
				}
			}
			clone._Origin = this._Origin;
			this._Statistics.CopyTo(clone._Statistics);
			this._TextFormat.CopyTo(clone._TextFormat);
			clone._Title = this._Title;
			this._TitleFormat.CopyTo(clone._TitleFormat);
			this._StatisticsFormat.CopyTo(clone._StatisticsFormat);
			Gate otherGate;
			// No Clear is needed here, because the clone's visible-gate list was created empty by
			// the constructor.
			foreach(Gate thisGate in this._VisibleGates)
			{
				otherGate = otherProtocol.Gates.Find(
					otherProtocol.DataSetRefs.Find(thisGate.DataSetRef.Index),
					thisGate.Name);
				if(otherGate == null)
				{
					throw new System.ArgumentException(
						"visible gate does not exist in target " +
						"protocol");
				}
				clone._VisibleGates.Add(otherGate);
			}
			clone._Zoom = this._Zoom;
			return clone;
		}

		internal RadarPlotSheetItem(SheetItemNode owner, DataSetRef ds)
			: base(owner)
		{
			if(ds != null)
			{
				// A data set cannot be bound without a protocol to own it.
				if(this.Protocol == null)
				{
					throw new System.ArgumentException(
						"if owner is null, then ds must be null");
				}
				// A data set from another protocol, compared by reference, is swapped for the
				// same-index data set in this protocol, or that protocol's default data set when
				// no index matches.
				if(!object.ReferenceEquals(this.Protocol, ds.Owner.Owner))
				{
					ds = this.Protocol.DataSetRefs.Find(ds.Index) ??
						this.Protocol.DataSetRefs.Default;
				}
			}
			else if(this.Protocol != null)
			{
				ds = this.Protocol.DataSetRefs.Default;
			}
			this._AnimationRate = 1.0;
            this._Annotations = new AnnotationList(this);
            this._Lines = new LineItemList(this);
            this._Axes = new RadarPlotAxisCollection(this);
			this._AxisFormat = new TextFormat();
			// The masks listed are the flags requested at creation; the high-contrast entry
			// becomes 0 when SheetItem.DefaultIsHighContrast is false, and selection, align focus,
			// custom label, transformation name and scale are not listed.
			this._BitField = new BitField(new int[] {
				SheetItem.DefaultIsHighContrast ?
					RadarPlotSheetItem.IS_HIGH_CONTRAST : 0,
				RadarPlotSheetItem.SHOW_DATA_SET_NAME_IN_TITLE,
				RadarPlotSheetItem.SHOW_INPUT_GATE_NAME_IN_TITLE,
				RadarPlotSheetItem.SHOW_STATISTICS,
				RadarPlotSheetItem.SHOW_TRANSFORMATION_DESCRIPTION
			});
			this._ColorMode = ColorMode.Event;
			this._DataSetRef = ds;
			this._Geometry = RadarPlotSheetItem._DefaultGeometry;
			this._ImageSize = ImageSize.Size512;
            this._Statistics = new PopulationStatistics();
			this._TextFormat = new TextFormat();
			this._Title = string.Empty;
			this._TitleFormat = new TextFormat();
			this._StatisticsFormat = new TextFormat();
			this._VisibleGates = new PlotGateList<RadarPlotSheetItem>(this,
				a => a._VisibleGates, a => null);
			this._Zoom = 1.0;

			// Fresh TextFormat instances are filled from the shared defaults, so later edits to
			// this item's formats stay on this item and do not reach the defaults.
			SheetItem.DefaultAxisFormat.CopyTo(this._AxisFormat);
			SheetItem.DefaultTextFormat.CopyTo(this._TextFormat);
			SheetItem.DefaultTitleFormat.CopyTo(this._TitleFormat);
			SheetItem.DefaultStatisticsFormat.CopyTo(this._StatisticsFormat);
			// Set last, after all fields exist; ShowTheAllItem is not declared in this class.
			this.ShowTheAllItem = true;
		}

		/// <summary>
		/// The fields below are compared in Equals, folded into GetHashCode and copied by CopyTo
		/// and Clone, so a field added here has to be handled in all four.
		/// </summary>
		private double _AnimationRate;
		private AnnotationList _Annotations;
        private LineItemList _Lines;
		private RadarPlotAxisCollection _Axes;
		private readonly TextFormat _AxisFormat;
		/// <summary>
		/// Holds every boolean option as one bit, addressed by the mask constants above.
		/// </summary>
		private readonly BitField _BitField;
		private ColorMode _ColorMode;
		/// <summary>
		/// Null only when the item has no protocol; otherwise the constructor always resolves it to
		/// a data set of the item's own protocol.
		/// </summary>
		private DataSetRef _DataSetRef;
		/// <summary>
		/// Treated as a value: it is replaced by a new Geometry on every change, and copies share
		/// the instance safely only as long as it is not altered in place.
		/// </summary>
		private Geometry _Geometry;
		private ImageSize _ImageSize;
		/// <summary>
		/// Null means no input gate; when set, it must belong to this item's protocol.
		/// </summary>
		private Gate _InputGate;
		private PointM _Origin;
		private PopulationStatistics _Statistics;
		private readonly TextFormat _TextFormat;
		private string _Title;
		private readonly TextFormat _TitleFormat;
		private readonly TextFormat _StatisticsFormat;
		private PlotGateList<RadarPlotSheetItem> _VisibleGates;
		private double _Zoom;
	}
}
