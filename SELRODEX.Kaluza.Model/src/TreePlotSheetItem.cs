using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model.Properties;

// ReSharper disable AssignNullToNotNullAttribute
// ReSharper disable LoopCanBeConvertedToQuery

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// A sheet item which automatically visualises a hierachical classified population
    /// and the result of classification at each level in the hierarchical classifier.
    /// </summary>
    public sealed class TreePlotSheetItem : PlotSheetItem, IScalesYAxis, IEquatable<TreePlotSheetItem>
    {
        #region Constants

        private const int
            IS_SELECTED = 1 << 0,
            COMPUTE_Y_AXIS_MAXIMUM = 1 << 1,
            HIDE_EMPTY_STATISTICS_ROWS = 1 << 2,
            SHOW_DATA_SET_NAME_IN_TITLE = 1 << 3,
            SHOW_GRID = 1 << 4,
            SHOW_INPUT_GATE_NAME_IN_TITLE = 1 << 5,
            SHOW_LEGEND = 1 << 6,
            SHOW_STATISTICS = 1 << 7,
            SHOW_TICK_MARKS = 1 << 8,
            SHOW_Y_AXIS_LABEL = 1 << 9,
            IS_HIGH_CONTRAST = 1 << 10,
            IS_ALIGN_FOCUS = 1 << 11;

        #endregion

        #region Fields

        /// <summary>
        /// The annotations attached to this sheet item.
        /// </summary>
        AnnotationList _Annotations;

        /// <summary>
        /// The axis format.
        /// </summary>
        readonly TextFormat _AxisFormat;

        /// <summary>
        /// A container for the bitfield which stores several smaller properties.
        /// </summary>
        readonly BitField _BitField;

        /// <summary>
        /// The gates in this plot which refer to intermediate classified populations.
        /// </summary>
        PlotGateList<TreePlotSheetItem> _BranchGates;

        /// <summary>
        /// The colors to use to draw the plot gates.
        /// </summary>
        List<ColorPattern> _ClassifierColors;

        /// <summary>
        /// The data set refernce used as the index.
        /// </summary>
        DataSetRef _DataSetRef;

        /// <summary>
        /// The geometry of this sheet item.
        /// </summary>
        Geometry _Geometry;

        /// <summary>
        /// The lines overlaid on the plot.
        /// </summary>
        LineItemList _Lines;

        /// <summary>
        /// The gate in the data set which defines the inclusion criteria for this plot.
        /// Can reference a compensation or classifier gate.
        /// </summary>
        Gate _InputGate;

        /// <summary>
        /// The plot gates which represent the populations of terminal or root classified leaf populations.
        /// </summary>
        PlotGateList<TreePlotSheetItem> _LeafGates;

        /// <summary>
        /// The population statistics.
        /// </summary>
        PopulationStatistics _Statistics;

        /// <summary>
        /// The statistics format.
        /// </summary>
        readonly TextFormat _StatisticsFormat;

        /// <summary>
        /// The text format.
        /// </summary>
        readonly TextFormat _TextFormat;

        /// <summary>
        /// The title.
        /// </summary>
        string _Title;

        /// <summary>
        /// The title format.
        /// </summary>
        readonly TextFormat _TitleFormat;

        /// <summary>
        /// The maximum value of the y axis.
        /// </summary>
        double _YAxisMaximum;

        /// <summary>
        /// The minimum value of the y axis.
        /// </summary>
        double _YAxisMinimum;

        /// <summary>
        /// The binning scale used for the y axis scale.
        /// </summary>
        BinScale _YAxisScale;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this sheet item is selected.
        /// </summary>
        public override bool IsSelected
        {
            get { return _BitField.Get(IS_SELECTED); }
            set { _BitField.Set(IS_SELECTED, value); }
        }

        /// <summary>
        /// Gets the layer on which this sheet item sits.
        /// </summary>
        public override int Layer
        {
            get { return _Geometry.Layer; }
            // Geometry is replaced with a modified copy rather than changed in place, so other
            // items sharing the same geometry instance are not affected.
            set { _Geometry = _Geometry.CopySetLayer(value); }
        }

        /// <summary>
        /// Gets or sets the location of the sheet item.
        /// </summary>
        public override PointM Location
        {
            get { return _Geometry.Location; }
            set { _Geometry = _Geometry.CopySetLocation(value); }
        }

        /// <summary>
        /// Gets the maximum permitted height.
        /// </summary>
        public static double MaximumHeight
        {
            get { return _MaximumSize.Height; }
        }

        /// <summary>
        /// Gets the maximum total number of branch and leaf gates.
        /// </summary>
        public static int MaximumTotalGates
        {
            get { return _MaximumTotalGates; }
        }

        /// <summary>
        /// Gets the maximum permitted width.
        /// </summary>
        public static double MaximumWidth
        {
            get { return _MaximumSize.Width; }
        }

        /// <summary>
        /// Gets the minimum permitted height.
        /// </summary>
        public static double MinimumHeight
        {
            get { return _MinimumSize.Height; }
        }

        /// <summary>
        /// Gets the minimum permitted width.
        /// </summary>
        public static double MinimumWidth
        {
            get { return _MinimumSize.Width; }
        }

        /// <summary>
        /// Gets the page on which this sheet item sits.
        /// </summary>
        /// <value>The page.</value>
        public override int Page
        {
            get { return _Geometry.Page; }
            set { _Geometry = _Geometry.CopySetPage(value); }
        }

        /// <summary>
        /// Gets the size of this sheet item.
        /// </summary>
        public override SizeM Size
        {
            get { return _Geometry.Size; }
            set
            {
                // Sizes outside the minimum and maximum from settings are rejected before the
                // geometry is replaced.
                if (!CheckSize(value))
                    throw new ArgumentOutOfRangeException("value");
                _Geometry = _Geometry.CopySetSize(value);
            }
        }

        /// <summary>
        /// Gets the default color in ARGB format to paint into the ellipse gates
        /// from 1 to N-1 on a tree plot sheet item.
        /// </summary>
        public static ColorPattern DefaultClassifierColor
        {
            get { return new ColorPattern(0xff, 0x00, 0x00); }
        }

        /// <summary>
        /// Gets a <see cref="SizeM" /> which corresponds to the default size for a sheet item.
        /// </summary>
        public static SizeM DefaultSize
        {
            get { return _DefaultGeometry.Size; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applies a visitor to this sheet item.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(ISheetItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Returns a value which indicates if a size is valid for a sheet item.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns><c>true</c>, if <paramref name="size" /> is valid,
        /// <paramref name="size" /> is in inches.</returns>
        /// <remarks>
        /// Overrunning the command line sometimes generates tiny plots that shouldn't have been created,
        /// so in fact this method accepts very small sheet item sizes.
        /// </remarks>
        public override bool CheckSize(SizeM size)
        {
            return IsValidSize(size);
        }

        /// <summary>
        /// Copies this object into another and attaches the copy to the specified data set.
        /// </summary>
        /// <param name="other">The sheet item to copy into.</param>
        /// <param name="destinationDataSet">The destination data set.</param>
        /// <exception cref="System.ArgumentNullException">other or destinationDataSet</exception>
        /// <remarks>
        /// Ugly, but don't see another way to avoid it without taking the whole
        /// protocol for the source. The fun this creates is in not allowing copying of
        /// <see cref="TreePlotSheetItem"/> sheet items which use dataset refs not attached
        /// to protocols.
        /// </remarks>
        public void CopyTo(TreePlotSheetItem other, DataSetRef destinationDataSet)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            if (destinationDataSet == null)
                throw new ArgumentNullException("destinationDataSet");

            // The target protocol is two owner steps up from the data set. Every gate is looked up
            // again by name in that protocol, so the copy never holds gates from the source
            // protocol.
            var destinationProtocol = destinationDataSet.Owner.Owner;

            // When a lookup fails, the members already copied stay copied, because the copy is
            // made in place one member at a time.
            _Annotations.CopyTo(other._Annotations);
            _AxisFormat.CopyTo(other._AxisFormat);
            _BitField.CopyTo(other._BitField);
            _Lines.CopyTo(other._Lines);
            // The target's list is cleared before the colours are added, so it ends up as an exact
            // copy instead of having the source colours appended to its own.
            other._ClassifierColors.Clear();
            other._ClassifierColors.AddRange(_ClassifierColors);

            // Ugly, but don't see another way around.
            other._BranchGates.Clear();
            foreach (Gate gate in _BranchGates)
            {
                // Branch gates are looked up in the destination data set regardless of which data
                // set they came from. A name missing there throws, and by that point the branch
                // list of 'other' has already been partly filled.
                Gate newGate = destinationProtocol.Gates.Find(destinationDataSet, gate.Name);
                if (newGate == null)
                    throw new ArgumentException("branch gate does not exist in target protocol");

                other._BranchGates.Add(newGate);
            }

            // Ugly, but don't see another way around.
            other._DataSetRef = destinationDataSet;
            other._Geometry = _Geometry;

            // Ugly, but don't see another way around.
            other._InputGate = null;
            if (_InputGate != null)
            {
                other._InputGate = destinationProtocol.Gates.Find(destinationDataSet, _InputGate.Name);
                if (other._InputGate == null)
                    throw new ArgumentException("input gate does not exist in target protocol");
            }

            // Ugly, but don't see another way around.
            other._LeafGates.Clear();
            foreach (Gate gate in _LeafGates)
            {
                Gate newGate = destinationProtocol.Gates.Find(destinationDataSet, gate.Name);
                if (newGate == null)
                    throw new ArgumentException("leaf gate does not exist in target protocol");

                other._LeafGates.Add(newGate);
            }
            _Statistics.CopyTo(other._Statistics);
            _TextFormat.CopyTo(other._TextFormat);
            other._Title = _Title;
            _TitleFormat.CopyTo(other._TitleFormat);
            _StatisticsFormat.CopyTo(other._StatisticsFormat);
            other._YAxisMaximum = _YAxisMaximum;
            other._YAxisMinimum = _YAxisMinimum;
            other._YAxisScale = _YAxisScale;
        }

        /// <summary>
        /// Indicates whether this object is equal to another.
        /// </summary>
        /// <param name="other">The object to test against this one.</param>
        /// <returns>
        /// <c>true</c> if objects are equal; otherwise <c>false</c>.
        /// </returns>
        public bool Equals(TreePlotSheetItem other)
        {
            // Data sets are compared by index alone, so two items in different protocols with data
            // sets at the same index count as equal. Colours are compared in order.
            return other != null &&
                   Equals(_Annotations, other._Annotations) &&
                   Equals(_AxisFormat, other._AxisFormat) &&
                   Equals(_BitField, other._BitField) &&
                   Equals(_BranchGates, other._BranchGates) &&
                   _ClassifierColors.SequenceEqual(other._ClassifierColors) &&
                   DataSetRef.IndexEquals(_DataSetRef, other._DataSetRef) &&
                   Equals(_Geometry, other._Geometry) &&
                   Equals(_InputGate, other._InputGate) &&
                   Equals(_LeafGates, other._LeafGates) &&
                   Equals(_Statistics, other._Statistics) &&
                   Equals(_TextFormat, other._TextFormat) &&
                   Equals(_Title, other._Title) &&
                   Equals(_TitleFormat, other._TitleFormat) &&
                   Equals(_YAxisMaximum, other._YAxisMaximum) &&
                   Equals(_YAxisMinimum, other._YAxisMinimum) &&
                   Equals(_YAxisScale, other._YAxisScale) &&
                   Equals(_StatisticsFormat, other._StatisticsFormat) &&
                   Equals(_Lines, other._Lines);
        }

        /// <summary>
        /// Indicates whether this object is equal to another.
        /// </summary>
        /// <param name="obj">The object to test against this one.</param>
        /// <returns><c>true</c> if objects are equal, otherwise <c>false</c></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as TreePlotSheetItem);
        }

        /// <summary>
        /// Indicates whether this object is equal to another.
        /// </summary>
        /// <param name="other">The sheet item.</param>
        /// <returns><c>true</c>if objects are equal; otherwise <c>false</c></returns>
        public override bool Equals(PlotSheetItem other)
        {
            return Equals(other as TreePlotSheetItem);
        }

        /// <summary>
        /// Indicates whether this object is equal to another.
        /// </summary>
        /// <param name="other">The sheet item.</param>
        /// <returns><c>true</c>if objects are equal; otherwise <c>false</c></returns>
        public override bool Equals(SheetItem other)
        {
            return Equals(other as TreePlotSheetItem);
        }

        /// <summary>
        /// Returns an integer that suitable for use as a hash code.
        /// </summary>
        /// <returns>An integer that suitable for use as a hash code.</returns>
        public override int GetHashCode()
        {
            // The hash uses the data set index, in line with the index comparison in Equals. It
            // also XORs in base.GetHashCode(), while Equals does not call the base class.
            return base.GetHashCode() ^
                   _Annotations.GetHashCode() ^ _AxisFormat.GetHashCode() ^ _BitField.GetHashCode() ^
                   _BranchGates.GetHashCode() ^
                   _ClassifierColors.Aggregate(0, (hash, next) => hash = hash ^ next.GetHashCode()) ^
                   (_DataSetRef == null ? 0 : _DataSetRef.Index.GetHashCode()) ^ _Geometry.GetHashCode() ^
                   (_InputGate == null ? 0 : _InputGate.GetHashCode()) ^ _LeafGates.GetHashCode() ^
                   _Statistics.GetHashCode() ^ _TextFormat.GetHashCode() ^ _Title.GetHashCode() ^
                   _TitleFormat.GetHashCode() ^ _YAxisMaximum.GetHashCode() ^ _YAxisMinimum.GetHashCode() ^
                   _YAxisScale.GetHashCode() ^
                   _StatisticsFormat.GetHashCode() ^ _Lines.GetHashCode();
        }

        /// <summary>
        /// Gets the maximum height of a sheet item.
        /// </summary>
        /// <returns>The maximum height.</returns>
        public override double GetMaximumHeight()
        {
            return _MaximumSize.Height;
        }

        /// <summary>
        /// Gets the maximum width of a sheet item.
        /// </summary>
        /// <returns>The maximum width.</returns>
        public override double GetMaximumWidth()
        {
            return _MaximumSize.Width;
        }

        /// <summary>
        /// Gets the minimum height of a sheet item.
        /// </summary>
        /// <returns>The minimum height.</returns>
        public override double GetMinimumHeight()
        {
            return _MinimumSize.Height;
        }

        /// <summary>
        /// Gets the minimum width of a sheet item.
        /// </summary>
        /// <returns>The minimum width.</returns>
        public override double GetMinimumWidth()
        {
            return _MinimumSize.Width;
        }

        /// <summary>
        /// Returns a value which indicates if a size is valid for a <see cref="TreePlotSheetItem" />.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <returns><c>true</c>, if <paramref name="size" /> is valid,
        /// <paramref name="size" /> is in inches.</returns>
        /// <remarks>
        /// Overrunning the command line sometimes generates tiny plots that shouldn't have been created,
        /// so in fact this method accepts very small sheet item sizes.
        /// </remarks>
        public static bool IsValidSize(SizeM size)
        {
            // The bounds are inclusive, so a size exactly at the minimum or maximum counts as
            // valid. Width and height are checked on their own.
            return
                size.Height <= _MaximumSize.Height &&
                size.Width <= _MaximumSize.Width &&
                size.Height >= _MinimumSize.Height &&
                size.Width >= _MinimumSize.Width;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Gets all the annotations which are members of this plot.
        /// </summary>
        /// <value>All the annotations which are members of this plot.</value>
        public override AnnotationList Annotations
        {
            get { return _Annotations; }
        }

        /// <summary>
        /// Gets the default format used to 
        /// render text on the x and y-axes.
        /// </summary>
        public override TextFormat AxisFormat
        {
            get { return _AxisFormat; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all the tree view nodes are selected.
        /// </summary>
        public override bool IsAlignFocus
        {
            get { return _BitField.Get(IS_ALIGN_FOCUS); }
            set { _BitField.Set(IS_ALIGN_FOCUS, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the tree viewer is in high contrast mode.
        /// </summary>
        public override bool IsHighContrast
        {
            get { return _BitField.Get(IS_HIGH_CONTRAST); }
            set { _BitField.Set(IS_HIGH_CONTRAST, value); }
        }

        /// <summary>
        /// Gets all the lines which are members of this plot.
        /// </summary>
        /// <value>All the lines which are members of this plot.</value>
        public override LineItemList Lines
        {
            get { return _Lines; }
        }

        /// <summary>
        /// Gets, as an ordered sequence, all the <see cref="ISelectable" /> elements in this plot.
        /// </summary>
        /// <value>The <see cref="ISelectable" /> elements in <see cref="TreePlotSheetItem" /> z-order.</value>
        public override IEnumerable<ISelectable> Elements
        {
            // Union drops duplicates and puts annotations ahead of lines in the order returned.
            get { return _Annotations.Cast<ISelectable>().Union(_Lines.Cast<ISelectable>()); }
        }

        /// <summary>
        /// Gets the statistics format for this sheet item.
        /// </summary>
        /// <value>
        /// The <see cref="TextFormat" /> used for text in the statistics view.
        /// </value>
        public override TextFormat StatisticsFormat
        {
            get { return _StatisticsFormat; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether empty rows in the statistics are hidden.
        /// </summary>
        /// <value>
        /// <c>true</c> if empty rows are to be hidden; otherwise, <c>false</c>.
        /// </value>
        public bool HideEmptyStatisticsRows
        {
            get { return _BitField.Get(HIDE_EMPTY_STATISTICS_ROWS); }
            set { _BitField.Set(HIDE_EMPTY_STATISTICS_ROWS, value); }
        }

        /// <summary>
        /// Gets the gates which refer to intermediate classified populations.
        /// </summary>
        public IPlotGateList BranchGates
        {
            get { return _BranchGates; }
        }

        /// <summary>
        /// Gets or sets a value representing the default setting for the
        /// whether to compute the Maximum value of the Y-axis.
        /// </summary>
        /// <value>Whether to compute the maximum on the Y-axis.</value>
        public bool ComputeYAxisMaximum
        {
            get { return _BitField.Get(COMPUTE_Y_AXIS_MAXIMUM); }
            // Setters wrapped in Constrained go through the base class's change handling; flags
            // set directly on the bit field skip it.
            set { Constrained(this, a => a._BitField.Set(COMPUTE_Y_AXIS_MAXIMUM, value)); }
        }

        /// <summary>
        /// Gets the colors used to draw the plot gates.
        /// </summary>
        public IList<ColorPattern> ClassifierColors
        {
            get { return _ClassifierColors; }
        }

        /// <summary>
        /// Gets or sets the data set which is used on the x-axis.
        /// </summary>
        /// <value>The data set.</value>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentException"><paramref name="value" /> does not belong to the protocol.</exception>
        public override DataSetRef DataSetRef
        {
            get { return _DataSetRef; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (_DataSetRef == null)
                    throw new ArgumentException("this sheet item does not belong to a protocol");

                // The new data set must come from this item's own protocol. An item that belongs
                // to no protocol cannot have its data set changed at all.
                if (Protocol != value.Owner.Owner)
                    throw new ArgumentException("value does not belong to the same protocol as this sheet item");

                Constrained(this, a => a._DataSetRef = value);
            }
        }

        /// <summary>
        /// Gets or sets the gate in the data set which defines the population to which this plot applies.
        /// all events are to be shown (unclassified).
        /// </summary>
        /// <value>The gate.</value>
        /// <exception cref="ArgumentException"><paramref name="value" /> does not belong to the protocol.</exception>
        public override Gate InputGate
        {
            get { return _InputGate; }
            set
            {
                // Null is allowed and removes the input gate; any other gate must be owned by this
                // item's protocol.
                if (value != null && !Protocol.OwnsGate(value))
                    throw new ArgumentException("value does not belong to the same protocol as this sheet item");

                Constrained(this, a => a._InputGate = value);
            }
        }

        /// <summary>
        /// Gets the plot gates which represent the classified leaf populations.
        /// </summary>
        public IPlotGateList LeafGates
        {
            get { return _LeafGates; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PlotSheetItem" />
        /// shows the data set's name in its title.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the data set's name is to be prepended; otherwise, <c>false</c>.
        /// </value>
        public override bool ShowDataSetNameInTitle
        {
            get { return _BitField.Get(SHOW_DATA_SET_NAME_IN_TITLE); }
            set { _BitField.Set(SHOW_DATA_SET_NAME_IN_TITLE, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the grid is shown.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the grid is to be shown; otherwise, <c>false</c>.
        /// </value>
        public bool ShowGrid
        {
            get { return _BitField.Get(SHOW_GRID); }
            set { Constrained(this, a => a._BitField.Set(SHOW_GRID, value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this sheet item
        /// shows the input gate's name in its title.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the input gate's name is to be prepended; otherwise, <c>false</c>.
        /// </value>
        public override bool ShowInputGateNameInTitle
        {
            get { return _BitField.Get(SHOW_INPUT_GATE_NAME_IN_TITLE); }
            set { _BitField.Set(SHOW_INPUT_GATE_NAME_IN_TITLE, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the legend is shown.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the legend is shown; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLegend
        {
            get { return _BitField.Get(SHOW_LEGEND); }
            set { _BitField.Set(SHOW_LEGEND, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show the embedded statistics view.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the embedded statistics view is to be made visible; otherwise, <c>false</c>.
        /// </value>
        public override bool ShowStatistics
        {
            get { return _BitField.Get(SHOW_STATISTICS); }
            set { _BitField.Set(SHOW_STATISTICS, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether tick marks are shown on the x and y-axes.
        /// </summary>
        /// <value>
        ///   <c>true</c> if tick marks are to be shown on the x and y-axes; otherwise, <c>false</c>.
        /// </value>
        public bool ShowTickMarks
        {
            get { return _BitField.Get(SHOW_TICK_MARKS); }
            set { _BitField.Set(SHOW_TICK_MARKS, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the label on the y-axis is shown.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the label on the y-axis is shown; otherwise, <c>false</c>.
        /// </value>
        public bool ShowYAxisLabel
        {
            get { return _BitField.Get(SHOW_Y_AXIS_LABEL); }
            set { _BitField.Set(SHOW_Y_AXIS_LABEL, value); }
        }

        /// <summary>
        /// Gets the population statistics.
        /// </summary>
        /// <value>The population statistics.</value>
        public override PopulationStatistics Statistics
        {
            get { return _Statistics; }
        }

        /// <summary>
        /// Gets the text format.
        /// </summary>
        /// <value>The text format.</value>
        public override TextFormat TextFormat
        {
            get { return _TextFormat; }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            get { return _Title; }
            set
            {
                // The title is checked before it is stored, so an invalid value throws and leaves
                // the old title as it was.
                Exception e = SheetItem.IsValidTitle(value);
                if (e != null)
                    throw e;

                Constrained(this, a => a._Title = value);
            }
        }

        /// <summary>
        /// Gets the title format.
        /// </summary>
        /// <value>The title format.</value>
        public override TextFormat TitleFormat
        {
            get { return _TitleFormat; }
        }

        /// <summary>
        /// Gets or sets the maximum value of the y axis.
        /// </summary>
        /// <value>Maximum value of the y axis.</value>
        public double YAxisMaximum
        {
            get { return _YAxisMaximum; }
            set { Constrained(this, a => a._YAxisMaximum = value); }
        }

        /// <summary>
        /// Gets or sets the minimum value of the y axis.
        /// </summary>
        /// <value>Minimum value of the y axis.</value>
        public double YAxisMinimum
        {
            get { return _YAxisMinimum; }
            set { Constrained(this, a => a._YAxisMinimum = value); }
        }

        /// <summary>
        /// Gets or sets the binning scaling of the Tree Plot item.
        /// </summary>
        /// <value>The binning scaling of the Tree Plot item.</value>
        public BinScale YAxisScale
        {
            get { return _YAxisScale; }
            set { Constrained(this, a => a._YAxisScale = value); }
        }

        #endregion

        #region Utils

        /// <summary>
        /// Gets or sets the low level representation of the geometry.
        /// </summary>
        /// <value>The low level representation of the geometry.</value>
        internal string CanonicalGeometry
        {
            get { return _Geometry.Canonical; }
            // A canonical string is parsed against the default size, so any part it leaves out
            // falls back to the defaults.
            set { _Geometry = Geometry.CreateFromCanonical(_DefaultGeometry.DefaultSize, value); }
        }

        /// <summary>
        /// Checks whether the specified <see cref="Gate" /> can be added 
        /// to this plot (i.e. there is space within the gate list).
        /// </summary>
        /// <param name="gate">The gate to add.</param>
        /// <returns><c>null</c> if there is space; otherwise a message describing the problem.</returns>
        KaluzaMessage CanAdd(Gate gate)
        {
            // This counts both lists. With a limit of 10, for example, 6 branch gates and 4 leaf
            // gates block any further gate in either list.
            return _BranchGates.Count + _LeafGates.Count >= _MaximumTotalGates
                ? ModelMessages.TooManyTreePlotGates()
                : null;
        }

        /// <summary>
        /// Creates a clone of this object and attaches it to the specified sheet item node.
        /// </summary>
        /// <param name="owner">The owning node.</param>
        /// <returns>Clone of object</returns>
        /// <exception cref="System.ArgumentNullException">owner</exception>
        /// <remarks>
        /// Ugly, but don't see another way to avoid it without taking the whole
        /// protocol for the source. The fun this creates is in not allowing copying of
        /// <see cref="TreePlotSheetItem"/> sheet items which use dataset refs not attached
        /// to protocols.
        /// </remarks>
        internal override SheetItem Clone(SheetItemNode owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            // The constructor maps _DataSetRef onto the owner's protocol by index, or onto its
            // default data set, so the clone may show a different data set than the source.
            var result = new TreePlotSheetItem(owner, _DataSetRef);
            // The protocol comes from the owning sheet and not from this item, so a clone placed
            // in another protocol gets gates resolved in that protocol.
            var protocol = owner.Sheet._Owner._Owner;

            _Annotations.CopyTo(result._Annotations);
            _AxisFormat.CopyTo(result._AxisFormat);
            _BitField.CopyTo(result._BitField);
            _Lines.CopyTo(result._Lines);
            result._ClassifierColors.Clear();
            result._ClassifierColors.AddRange(_ClassifierColors);

            // Ugly, but don't see another way around.
            foreach (Gate gate in _BranchGates)
            {
                // Each gate keeps its own data set through an index lookup in the target protocol.
                // In CopyTo, by contrast, every gate goes into the one destination data set.
                Gate newGate = protocol.Gates.Find(protocol.DataSetRefs.Find(gate.DataSetRef.Index), gate.Name);
                if (newGate == null)
                    throw new ArgumentException("branch gate does not exist in target protocol");

                result._BranchGates.Add(newGate);
            }

            // Ugly, but don't see another way around.
            result._Geometry = _Geometry;

            // Ugly, but don't see another way around.
            result._InputGate = null;
            if (_InputGate != null)
            {
                // This lookup goes through result.Protocol while the branch and leaf lookups use
                // owner.Sheet's protocol. Both must point to the same protocol for the input gate
                // to be found.
                result._InputGate = protocol.Gates.Find(result.Protocol.DataSetRefs.Find(_InputGate.DataSetRef.Index), _InputGate.Name);
                if (result._InputGate == null)
                    throw new ArgumentException("input gate does not exist in target protocol");
            }

            // Ugly, but don't see another way around.
            foreach (Gate gate in _LeafGates)
            {
                Gate newGate = protocol.Gates.Find(protocol.DataSetRefs.Find(gate.DataSetRef.Index), gate.Name);
                if (newGate == null)
                    throw new ArgumentException("leaf gate does not exist in target protocol");

                result._LeafGates.Add(newGate);
            }
            _Statistics.CopyTo(result._Statistics);
            _TextFormat.CopyTo(result._TextFormat);
            result._Title = _Title;
            _TitleFormat.CopyTo(result._TitleFormat);
            _StatisticsFormat.CopyTo(result._StatisticsFormat);
            result._YAxisMaximum = _YAxisMaximum;
            result._YAxisMinimum = _YAxisMinimum;
            result._YAxisScale = _YAxisScale;

            return result;
        }

        public TreePlotSheetItem() : this(null, null)
        {
        }

        internal TreePlotSheetItem(SheetItemNode owner, DataSetRef ds) : base(owner)
        {
            if (ds != null)
            {
                // A non-null data set is only accepted when the owner gives this item a protocol,
                // because the data set has to be looked up in that protocol.
                if (Protocol == null)
                    throw new ArgumentException("if owner is null, then ds must be null");

                if (!ReferenceEquals(Protocol, ds.Owner.Owner))
                    ds = Protocol.DataSetRefs.Find(ds.Index) ?? Protocol.DataSetRefs.Default;
            }
            else
                if (Protocol != null)
                    ds = Protocol.DataSetRefs.Default;

            _Annotations = new AnnotationList(this);
            _Lines = new LineItemList(this);
            _AxisFormat = new TextFormat();
            // These are the initial bits, which together come to 0x3E2 (0x02 | 0x20 | 0x40 | 0x80
            // | 0x100 | 0x200), plus IS_HIGH_CONTRAST when the sheet default asks for it. Items
            // start unselected, with no grid, no data set name in the title and align focus off.
            _BitField = new BitField(
                0x02,  //COMPUTE_Y_AXIS_MAXIMUM = 1 << 1,
                SheetItem.DefaultIsHighContrast ? IS_HIGH_CONTRAST : 0,  //IS_HIGH_CONTRAST = 1 << 10,
                0x20,  //SHOW_INPUT_GATE_NAME_IN_TITLE = 1 << 5,
                0x40,  //SHOW_LEGEND = 1 << 6,
                0x80,  //SHOW_STATISTICS = 1 << 7,
                0x100, //SHOW_TICK_MARKS = 1 << 8,
                0x200  //SHOW_Y_AXIS_LABEL = 1 << 9
            );
            // Both gate lists pass the same CanAdd check, so the limit is on branch and leaf gates
            // together and not on each list.
            _BranchGates = new PlotGateList<TreePlotSheetItem>(this, a => a._BranchGates, CanAdd);
            // The list starts with one colour, the default red, so it is never empty on a new
            // item.
            _ClassifierColors = new List<ColorPattern> { DefaultClassifierColor };
            _DataSetRef = ds;
            _Geometry = _DefaultGeometry;
            _LeafGates = new PlotGateList<TreePlotSheetItem>(this, a => a._LeafGates, CanAdd);
            _Statistics = new PopulationStatistics();
            _TextFormat = new TextFormat();
            _Title = String.Empty;
            _TitleFormat = new TextFormat();
            _StatisticsFormat = new TextFormat();

            SheetItem.DefaultAxisFormat.CopyTo(_AxisFormat);
            SheetItem.DefaultTextFormat.CopyTo(_TextFormat);
            SheetItem.DefaultTitleFormat.CopyTo(_TitleFormat);
            SheetItem.DefaultStatisticsFormat.CopyTo(_StatisticsFormat);
            // This sets a base class member after all fields here have been created.
            ShowTheAllItem = true;
        }

        /// <summary>
        /// Gets the raw bit field which defines the complex properties.
        /// </summary>
        /// <value>The raw bit field which defines the complex properties.</value>
        internal BitField BitField
        {
            get { return _BitField; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Gets the default geometry.
        /// </summary>
        static readonly Geometry _DefaultGeometry = new Geometry(
            new SizeM(Settings.Default.DefaultTreePlotSheetItemWidth, Settings.Default.DefaultTreePlotSheetItemHeight));

        /// <summary>
        /// Gets the maximum size.
        /// </summary>
        static readonly SizeM _MaximumSize = new SizeM(Settings.Default.MaximumTreePlotSheetItemWidth, Settings.Default.MaximumTreePlotSheetItemHeight);

        /// <summary>
        /// The maximum total number of gates in all collections.
        /// </summary>
        static int _MaximumTotalGates = Settings.Default.MaximumGatesPerTreePlot;

        /// <summary>
        /// Gets the minimum size.
        /// </summary>
        static readonly SizeM _MinimumSize = new SizeM(Settings.Default.MinimumTreePlotSheetItemWidth, Settings.Default.MinimumTreePlotSheetItemHeight);

        #endregion
    }
}
