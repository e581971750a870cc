namespace SELRODEX.Kaluza.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SELRODEX.Kaluza.Core;
    using System.Windows.Media;
    using SELRODEX.Kaluza.Model.Utility;
    using System.Diagnostics;

	/// <summary>
	/// Base for all gates. Display flags live in a bit field, and name, expression and input gate
	/// changes are sent through the owning GateList so its min terms stay in step.
	/// </summary>
	public abstract class Gate : IEquatable<Gate>, ISelectable, IFiltableGate
    {
        // Constants

        const int IS_SELECTED = 1;
        const int IS_COLOR_ENABLED = 2;
        const int SHOW_GATE_STATISTICS_LABEL = 4;
        const int SHOW_VERTICES = 8;
        const int SHOW_NAME = 16;
        static readonly int _MaximumGateNameLength = Properties.Settings.Default.MaximumGateNameLength;
        const int HIDDEN_IN_STATS_PANE = 32;


        // Constructors

        protected Gate(GateList owner, DataSetRef ds, String name)
        {
            if (ds == null)
                throw new ArgumentNullException("ds");
            // The gate list and the data set must belong to the same protocol. Otherwise the gate
            // could refer to measurements from another protocol.
            if (!Object.ReferenceEquals(owner.Owner, ds.Owner.Owner))
                throw new ArgumentException("data set does not belong to this protocol");

            Exception exc = IsValidName(name);
            if (exc != null)
                throw exc;

            _Axes = new GateAxisList(this);
            // Flag bits are the constants above: 1, 2, 4, 8, 16, 32.
            _BitField = new BitField(new int[] { 8 });
            _Coefficients = new GateCoefficientList(this);
            _Constraints = new List<GateConstraint>();
            _DataSetRef = ds;
            // Starts with an empty expression and no cached terms, so GateTerms is built on first
            // use.
            ResetExpression(String.Empty);
            _Name = name;
            _Owner = owner;
            _Points = new GatePointList(this);
            _Protocol = owner.Owner;
        }


        // Methods

        public abstract void Accept(IGateVisitor visitor);


        // Properties

        /// <returns>The angle of the gate in degrees.</returns>
		public double Angle
		{
            get { return _Angle; }
            set { Constrained(a => a._Angle = value); }
        }
        private double _Angle;

        public double? CenterX { get; set; }
        public double? CenterY { get; set; }

        /// <summary>
        /// NaN means no time range or step has been recorded, and SyncTimeGatePosition then leaves
        /// that axis alone.
        /// </summary>
        public double axisXTimeRange { get { return _axisXOldTimeRange; } set { _axisXOldTimeRange = value; } }
        private double _axisXOldTimeRange = double.NaN;
        public double axisXTimeStep { get { return _axisXOldTimeStep; } set { _axisXOldTimeStep = value; } }
        private double _axisXOldTimeStep = double.NaN;
        public double axisYTimeRange { get { return _axisYOldTimeRange; } set { _axisYOldTimeRange = value; } }
        private double _axisYOldTimeRange = double.NaN;
        public double axisYTimeStep { get { return _axisYOldTimeStep; } set { _axisYOldTimeStep = value; } }
        private double _axisYOldTimeStep = double.NaN;

        /// <summary>Gate's axes</summary>
        /// <value>The axes.</value>
		public GateAxisList Axes
		{
            get { return _Axes; }
        }
        private GateAxisList _Axes;


        /// <summary>Color pattern</summary>
        /// <remarks>
        ///     <para>The <see cref="Color"/> determines what color the gated events will be drawn
        ///     use when drawn in plots, when the <see cref="IsColorEnabled"/> property is
        ///     <see langword="true"/>. In addition, the graphical representation of the gate's
        ///     region is drawn using the color pattern.</para>
        /// </remarks>
		public ColorPattern Color
		{
            get
            {
                // With no custom colour the getter returns black, but each call returns a new
                // value and nothing is stored, so IsDefaultColor stays true.
                if (_Color == null)
                    return new ColorPattern(0, 0, 0);
                else
                    return _Color.Value;
            }
            set { _Color = value; }
        }
        private ColorPattern? _Color;

        public bool ShowRareEvent
        {
            get { return _ShowRareEvent; }
            set { _ShowRareEvent = value; }
        }
        private bool _ShowRareEvent = false;

        public SELRODEX.Kaluza.Model.Utility.ExtendFactor RareEventInfo
        {
            get { return _RareEventInfo; }
            set { _RareEventInfo = value; }
        }
        private SELRODEX.Kaluza.Model.Utility.ExtendFactor _RareEventInfo = Utility.ExtendFactor.One;
        /// <summary>Gate constraints</summary>
        /// <value>The constraints.</value>
        public IEnumerable<GateConstraint> Constraints
		{
			get { return _Constraints; }
		}
        private List<GateConstraint> _Constraints = new List<GateConstraint>();

        /// <summary>Is gate created automatically</summary>
        /// <value>The gate's auto gate flag.</value>
        public bool IsAutoGate
        {
            get { return _IsAutoGate; }
            set { _IsAutoGate = value; }
        }
        private bool _IsAutoGate = false;
        /// <summary>Is gate need to auto gating additionally after created</summary>
        /// <value>The gate's auto gate flag.</value>
        public bool IsAutoGateUpdated
        {
            get { return _IsAutoGateUpdated; }
            set { _IsAutoGateUpdated = value; }
        }
        private bool _IsAutoGateUpdated = false;
		/// <summary>
        /// Returns a <see cref="GateConstraint"/> object whose type is not
        /// <see cref="LinkMultiQuadrantGatesConstraint"/>, or <c>null</c> if
        /// this gate contains no such object.
        /// </summary>
        public GateConstraint FindNonLinkGateConstraint()
        {
            foreach (GateConstraint constraint in Constraints)
                if (!(constraint is LinkMultiQuadrantGatesConstraint) && !(constraint is LinkedGateConstraint))
                    return constraint;

            return null;
        }

		/// <summary>
		/// Gates of different types never match. The three radar gate types always match. For other
		/// gates, each axis must have a measurement and the scales must match, with axis i compared
		/// against target axis i.
		/// </summary>
		public bool IsGateAxisScaleTypeEqual(Gate g)
		{
			if (this.GetType() != g.GetType())
			{
				return false;
			}
			if (this.GetType().Equals(typeof(RadarEllipticalGate)) || this.GetType().Equals(typeof(RadarRectangularGate)) || this.GetType().Equals(typeof(RadarPolygonalGate)))
			{
				return true;
			}

			GateAxisList thisAxes = this.Axes;
            GateAxisList targetAxes = g.Axes;

			if (thisAxes.Count != targetAxes.Count)
			{
				return false;
			}

			for (int i = 0; i < thisAxes.Count; i++)
			{
				// The inner loop always breaks or returns on its first pass, so only the pair (i,
				// i) is ever compared.
				for (int j = i; j < targetAxes.Count; j++)
				{
					if (thisAxes[i].Measurement == null || targetAxes[j].Measurement == null)
					{
						return false;
					}

					if (thisAxes[i].Scale == targetAxes[j].Scale)
					{
						break;
					}
					else
					{
						return false;
					}
				}
			}

			return true;
		}
        /// <summary>
        /// Gets or sets the data set on which this gate is defined.
        /// </summary>
        /// <value>The data set whose events are gated.</value>
        /// <exception cref="InvalidOperationException">The data set value is invalid
        /// or references a data set that is not owned by this object's <see cref="Owner"/>.</exception>
		public DataSetRef DataSetRef
		{
            get { return _DataSetRef; }
            set { _Owner.ChangeDataSetRef(this, value, v => _DataSetRef = v); }
        }
        private DataSetRef _DataSetRef;

        public int? EngineID
        {
            get { return _EngineID; }
            set { _EngineID = value; }
        }
        private int? _EngineID;

		/// <summary>Gate's gate formula</summary>
		/// <value>The instance of <see cref="BooleanGateExpression"/>.</value>
		public BooleanGateExpression Expression
		{
            get { return GateTerms.GetExpression(this); }
        }

		/// <summary>Gate's gate formula</summary>
		/// <value>The text string expression</value>
		/// <exception cref="ArgumentNullException">value is null</exception>
		/// <exception cref="ArgumentException">value contains leading or trailing space</exception>
		public String ExpressionText
		{
            get { return _ExpressionText; }
            set
            {
                // Null and padded text are rejected before anything changes. A valid value resets
                // the cached terms and makes the owner recompute min terms for this data set.
                if (value == null)
                    throw new ArgumentNullException("value");
                if (value != value.Trim())
                    throw new ArgumentException("value contains leading or trailing space");

                ResetExpression(value);
                _Owner.InvalidateMinTerms(_DataSetRef);
            }
        }
        private String _ExpressionText;

		/// <summary>
		/// Gets the gate's statictics info.
		/// </summary>
		/// <value>Gate's statictics info.</value>
		public GateStatistics GateStatistics
		{
            get { return _GateStatistics; }
            set { _GateStatistics = value; }
        }
        private GateStatistics _GateStatistics;

		/// <summary>Gate's input gate</summary>
		/// <value>The instance of <see cref="Gate"/>.</value>
		public Gate InputGate
		{
            get { return _InputGate; }
            set
            {
                // An input gate must come from the same GateList. Null clears the input.
                if (value != null && !Object.ReferenceEquals(value.Owner, _Owner))
                    throw new ArgumentException("input gate must belong to the same collection as the gate");

                _InputGate = value;
                _Owner.InvalidateMinTerms(_DataSetRef);
            }
        }
        private Gate _InputGate;

		/// <summary>
		/// Use color or not when a gate is drawn in a plot.
		/// </summary>
		/// <value><see langword="true"/> if a custom color is used; otherwise, <see langword="false"/>.</value>
		/// <see cref="Color"/>
		public bool IsColorEnabled
		{
            get { return _BitField.Get(IS_COLOR_ENABLED); }
            set { _BitField.Set(IS_COLOR_ENABLED, value); }
        }
	
		/// <summary>
		/// Use default color or not when a gate is drawn in a plot.
		/// </summary>
		/// <value><see langword="true"/> if a default color is used and <see cref="IsColorEnabled"/> is <see langword="true"/>; otherwise, <see langword="false"/>.</value>
		/// <see cref="Color"/>
		/// <see cref="IsColorEnabled"/>
		public bool IsDefaultColor
		{
            get { return _Color == null; }
            set
            {
                if (value)
                    _Color = null;
                else
                    _Color = _Color ?? new ColorPattern(0, 0, 0);
            }
        }

		public bool IsDefining
		{
            get { return _IsDefining; }
            set { _IsDefining = value; }
        }
        private bool _IsDefining = false;

		/// <summary>
		/// Gate is selected or not.
		/// </summary>
		/// <value><see langword="true"/> if gate is selected; otherwise, <see langword="false"/>.</value>
		public bool IsSelected
		{
            get { return _BitField.Get(IS_SELECTED); }
            set { _BitField.Set(IS_SELECTED, value); }
        }

		/// <summary>
		/// Is the gate used in the definition of another gate?
		/// </summary>
		/// <value><see langword="true"/> if the gate is used in the definition of
		/// another gate; otherwise, <see langword="false"/>.</value>
		public bool IsUsed
		{
			// A gate counts as used if any of these refers to it: another gate on the same data
			// set (as input or expression term), any protocol constraint, a sheet item, or the
			// acquisition stop gate.
			get
			{
				if
				(
					_Owner.GetGatesIn(_DataSetRef).Any
					(
						a => ReferenceEquals(a.InputGate, this) || a.Terms.Gates.Contains(this)
					)
				)
				{
					return true;
				}

				if ((_Owner.Owner.GateConstraints.SelectMany(a => a.Gates)).Contains(this))
				{
					return true;
				}

                if (this.IsUsedInSheetItem)
                {
                    return true;
                }

                if (this._Owner.Owner.AcquisitionSettings != null &&
                    this._Owner.Owner.AcquisitionSettings.StopGate != null &&
                    ReferenceEquals(this._Owner.Owner.AcquisitionSettings.StopGate, this))
                {
                    return true;
                }
				return false;
			}
		}

        public bool IsUsedInSheetItem
        {
            get
            {
                // Master nodes of report sheets are added to the items of every sheet. Union
                // removes duplicates.
                List<SheetItem> usedSheetItems = new List<SheetItem>();
                foreach (ReportSheet sheet in this._Owner.Owner.Sheets.OfType<ReportSheet>())
                {
                    usedSheetItems.AddRange(sheet.MasterNodes.Select(a => a.Item));
                }
                foreach (SheetItem sheetItem in this._Owner.Owner.Sheets.SelectMany(a => a).Select(a => a.Item).Union(usedSheetItems))
                {
                    IDisplaysGatedEvents gateSheetItem = sheetItem as IDisplaysGatedEvents;
                    if (gateSheetItem != null &&
                        ReferenceEquals(gateSheetItem.InputGate, this))
                    {
                        return true;
                    }
                    OverlaySheetItem overlayItem = sheetItem as OverlaySheetItem;
                    if (overlayItem != null &&
                        overlayItem.OverlayLayers.Any(a => ReferenceEquals(a.InputGate, this)))
                    {
                        return true;
                    }
                    IDefinesGates definesItem = sheetItem as IDefinesGates;
                    if (definesItem != null
                        && definesItem.VisibleGates.Contains(this))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

		/// <summary>
		/// Gets a message describing why this gate is invalid.
		/// </summary>
		/// <value>A <see cref="ModelMessage"/> instance, or <see langword="null"/> if the gate is valid.</value>
		public ModelMessage IsValid
		{
			get
			{
                // Expression errors take priority over axis errors. An input gate is not checked,
                // but every gate named in the expression must have valid measurements.
                if (Message != null)
                    return Message;

                if (!AreMeasurementsSetForDataSet(_Axes, _DataSetRef))
                    return ModelMessages.UndefinedParametersInGate(_Name);

                foreach (Gate gate in Terms.Gates)
                    if (!AreMeasurementsSetForDataSet(gate._Axes, gate._DataSetRef))
                        return ModelMessages.UndefinedParametersInGate(_Name);

				return null;
			}
		}

		/// <summary>Gate label's offset</summary>
		/// <value>The gate label's offset.</value>
		public PointM LabelOffset
		{
            get { return _LabelOffset; }
            set { _LabelOffset = value; }
        }
        private PointM _LabelOffset;

		/// <summary>
		/// Gets the maximum number of gates.
		/// </summary>
		/// <value>The maximum number of gates.</value>
		/// <seealso cref="SELRODEX.Kaluza.Model.GateTerms.MaximumTermCount"/>
		public static int MaximumGateCount
		{
			get { return GateTerms.MaximumTermCount; }
		}

		/// <summary>
		/// Gets the maximum number of characters in a gate name.
		/// </summary>
		/// <value>The maximum number of characters in a gate name.</value>
		public static int MaximumGateNameLength
		{
			get { return _MaximumGateNameLength; }
        }

    /// <summary>
    /// Determines whether the gate has a valid boolean gate expression.
    /// </summary>
    /// <remarks>
    /// <para>Gate expressions are invalid if they refer to a gate that does
    /// not exist, contain a circular reference, or refer to too many terminal
    /// gates.</para>
    /// </remarks>
    public ModelMessage Message
    {
      get
      {
        return this.GateTerms.GetMessage(this);
      }
    }

        /// <summary>Gate's name</summary>
        /// <value>The <see cref="string"/> that contains the name of the gate.</value>
        /// <exception cref="ArgumentNullException">value is null</exception>
        /// <exception cref="ArgumentException">value is empty, contains leading or trailing space, or is not unique in the owner collection.</exception>
        /// <exception cref="BooleanGateLoadException">changing the name invalidates a gate's expression.</exception>
        public String Name {
            get { return _Name; }
            set {
                _Owner.ChangeName(this, value);
            }
        }
        private String _Name;
		/// <summary>The comparer used with gate objects.</summary>
		/// <value>The object that is used to compare two gate names.</value>
		/// <remarks>
		/// <para>Any string that is used in association with a gate name must be compared
		/// with this comparer.</para>
		/// <para>Examples of strings that must be compared this way are
		/// <see cref="Name"/>, <see cref="ExpressionText"/>, and the name of the <see cref="InputGate"/>.</para>
		/// </remarks>
		public static IEqualityComparer<string> NameComparer
		{
			get { return Protocol.NameComparer; }
        }

		/// <summary>
		/// Gets or sets the <see cref="Gate"/>'s offset from its two-dimensional boundary.
		/// </summary>
		/// <value>The gate's position expressed as a change in the x- and y-axis measurement.</value>
		public PointM Offset
		{
            get { return _Offset; }
            set { _Offset = value; }
        }
        private PointM _Offset;

		/// <summary>
		/// Gets the collection that this gate is a member of.
		/// </summary>
		/// <value>The collection of gates that contain this gate.</value>
		public GateList Owner
		{
			get { return _Owner; }
		}
        private GateList _Owner;

		public GatePointList Points
		{
			get { return _Points; }
        }
        private GatePointList _Points;

        public Protocol Protocol
        {
            get { return _Protocol; }
        }
        private Protocol _Protocol;

        public bool ShowGateStatisticsLabel
        {
            get { return _BitField.Get(SHOW_GATE_STATISTICS_LABEL); }
            set { _BitField.Set(SHOW_GATE_STATISTICS_LABEL, value); }
        }
        public bool ShowVertices
        {
            get { return _BitField.Get(SHOW_VERTICES); }
            set { _BitField.Set(SHOW_VERTICES, value); }
        }

        /// <summary>
        /// Gets the minterm terms used in this gate's boolean gate expression.
        /// </summary>
        public MinTerms Terms
        {
            get { return this.GateTerms.GetTerms(this); }
        }

        public double Zoom
        {
            get { return _Zoom; }
            set { _Zoom = value; }
        }
        private double _Zoom;

        public AutoGateTool AutoTool
        {
            get { return _AutoTool; }
            set { _AutoTool = value; }
        }
        private AutoGateTool _AutoTool;

        /// <summary>
        /// The SHOW_NAME bit is stored inverted, so a cleared bit (the default) means the name is
        /// shown.
        /// </summary>
        public bool ShowName
        {
            get { return !_BitField.Get(SHOW_NAME); }
            set { _BitField.Set(SHOW_NAME, !value); }
        }	
		/// <summary>
		/// Copies display, geometry and expression state into another gate. The input gate is
		/// always cleared, and constraints are not copied. Without copyAxisMeasurements, only the
		/// angle and length of each axis are copied, not its measurement.
		/// </summary>
		public virtual void CopyTo(Gate other, Boolean copyAxisMeasurements)
		{
			other._Angle = _Angle;
			if (copyAxisMeasurements)
			{
				_Axes.CopyTo(other._Axes);
			}
			else
			{
				other._Axes.Clear();
				foreach (GateAxis axis in _Axes)
				{
					GateAxis otherAxis = other.Axes.Add();
					otherAxis.Angle = axis.Angle;
					otherAxis.Length = axis.Length;
				}
			}

            _BitField.CopyTo(other._BitField);
            _Coefficients.CopyTo(other._Coefficients);

            other._Color = _Color;

            other._EngineID = _EngineID;

            other.ResetExpression(_ExpressionText);

			// Reset expression none the less.
			other._Owner.InvalidateMinTerms(other._DataSetRef);
			other._GateStatistics = _GateStatistics;
            other._InputGate = null;
            other._LabelOffset = _LabelOffset;
            other._Offset = _Offset;
            _Points.CopyTo(other._Points);
            other._Zoom = _Zoom;

            other.CenterX = CenterX;
            other.CenterY = CenterY;

            other.IsAutoGate = this.IsAutoGate;
            other.AutoTool = this.AutoTool;
            other.ShowRareEvent = ShowRareEvent;
            other.RareEventInfo = RareEventInfo;
        }
		public virtual bool Equals(Gate other)
		{
			if (other == null)
				return false;

			if (!Object.Equals(_Angle, other._Angle))
				return false;
			if (!Object.Equals(_Axes, other._Axes))
				return false;
            if (!Object.Equals(_BitField, other._BitField))
                return false;
			if (!Object.Equals(_Coefficients, other._Coefficients))
				return false;
            if (!Gate.AreColorsEqual(_Color, other._Color))
                return false;
            // Data sets are compared by index rather than by reference, so gates on matching data
            // sets in different protocols can compare equal.
            if (!Object.Equals(_DataSetRef.Index, other._DataSetRef.Index))
                return false;
            if (!Object.Equals(_ExpressionText, other._ExpressionText))
				return false;
			if (!Object.Equals(_GateStatistics, other._GateStatistics))
				return false;
            // Input gates match if they are the same object, or if both are set and their names
            // match under NameComparer.
            if (!(object.ReferenceEquals(_InputGate, other._InputGate) || (_InputGate != null && other._InputGate != null && NameComparer.Equals(_InputGate._Name, other._InputGate._Name))))
                return false;
            if (!Object.Equals(_LabelOffset, other._LabelOffset))
				return false;
            if (!NameComparer.Equals(_Name, other._Name))
				return false;
			if (!Object.Equals(_Offset, other._Offset))
				return false;
			if (!Object.Equals(_Points, other._Points))
				return false;
			if (!Object.Equals(_Zoom, other._Zoom))
				return false;
			if (!Object.Equals(_IsAutoGate, other.IsAutoGate))
                return false;

            return true;
		}

		/// <summary>
		/// Compares the name of this gate to another gate
		/// </summary>
		/// <param name="other">gate in protocol</param>
		/// <returns>Whether the gate's name are both same</returns>
		public virtual bool EqualsOnlyName(Gate other)
		{
			if (other == null)
				return false;

			if (!NameComparer.Equals(_Name, other._Name))
				return false;

			return true;
		}
		/// <summary>
		/// Hashes the same fields that Equals compares, apart from IsAutoGate. Null colour and null
		/// input gate use the constants 2 and 4.
		/// </summary>
		public override int GetHashCode()
		{
			return
				_Angle.GetHashCode() ^
				_Axes.GetHashCode() ^
                _BitField.GetHashCode() ^
                _Coefficients.GetHashCode() ^
				(_Color == null ? 2 : _Color.GetHashCode()) ^
                _DataSetRef.Index.GetHashCode() ^
                _ExpressionText.GetHashCode() ^
				_GateStatistics.GetHashCode() ^
                (_InputGate == null ? 4 : NameComparer.GetHashCode(_InputGate._Name)) ^
				_LabelOffset.GetHashCode() ^
                NameComparer.GetHashCode(_Name) ^
				_Offset.GetHashCode() ^
				_Points.GetHashCode() ^
				_Zoom.GetHashCode();
		}

		/// <summary>
		/// Finds the given gates and all of their input gates.
		/// </summary>
		public static IEnumerable<Gate> FindDescendants(IEnumerable<Gate> gates)
		{
			if (gates == null)
				throw new ArgumentNullException("gates");
			HashSet<Gate> hashSet = new HashSet<Gate>();
			Queue<Gate> queue = new Queue<Gate>(gates);
			while (queue.Count > 0)
			{
				Gate gate = queue.Dequeue();
				if (gate != null && !hashSet.Contains(gate))
				{
					hashSet.Add(gate);
					queue.Enqueue(gate.InputGate);
				}
			}
			return hashSet;
		}


		/// <summary>
		/// Parses the <paramref name="expressionText"/> returning an associated <see cref="ModelMessage"/> instance.
		/// </summary>
		/// <param name="expressionText">The gate expression text to be parsed.</param>
		/// <returns>
		/// A <see cref="ModelMessage"/> instance associated with the error, or <see
		/// langword="null" /> if the <paramref name="expressionText"/> is valid.
		/// </returns>
		public ModelMessage IsValidExpression(String expressionText)
		{
			if (!(this is BooleanGate))
				return ModelMessages.UnknownFormulaError();

			BooleanSyntax syntax = new BooleanSyntax();
			SyntacticAnalyzer analyzer;

			try
			{
				LexicalAnalyzer lexer = new LexicalAnalyzer(expressionText, syntax, 0);
				analyzer = new SyntacticAnalyzer(lexer.Tokens, syntax);
			}
			catch (KaluzaException exc)
			{
				return exc.Messages.Cast<ModelMessage>().Single();
			}

			ModelMessage message;
			BooleanGateExpression expression;
			ParseExpressionText(analyzer, out message, out expression);

			if (message != null)
				return message;

			message = GateTerms.CheckForMissingGates(this, expression);
			if (message != null)
				return message;

			GateTerminalCollection path = new GateTerminalCollection(this, expression);
			if (path.Message != null)
				return path.Message;

			if (path.Count > GateTerms.MaximumTermCount)
				return ModelMessages.TooManyTerminalsInGate1(_Name);

			return null;
		}

		/// <summary>
		/// Determines whether the <paramref name="value"/> is a gate name that can be used in a gate.
		/// </summary>
		/// <param name="value">The <see cref="string"/> to be tested.</param>
		/// <returns>
		/// <para>An <see cref="Exception"/> describing why the <paramref name="value"/> is
		/// not a valid gate name, or <see langword="null"/> if the name is valid.</para>
		/// <para>The types of exceptions are are used to communicate the failure reason are:
		/// <see cref="ArgumentNullException"/> and <see cref="ArgumentException"/>.</para>
		/// </returns>
		public static Exception IsValidName(String value)
		{
			if (value == null)
				return new ArgumentNullException("value");
			if (value.Length == 0)
				return new ArgumentException("value is empty");
			if (value != value.Trim())
				return new ArgumentException("value contains leading or trailing whitespace");
			if (value.Length > _MaximumGateNameLength)
				return new ArgumentException("value is too long");

			foreach (char c in value)
				if (c < ' ')
					return new ArgumentException("value contains invalid characters");

			return null;
		}

		/// <summary>
		/// Returns a string representation of an instance of this class.
		/// </summary>
		/// <returns>A string representation of this gate.</returns>
		public override String ToString()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append("Name = ");
			builder.Append(_Name);

			BooleanGateExpression expression = GateTerms.GetExpression(this);
			if (expression != null)
				builder.Append(", Expression = " + expression.ToString());

			return builder.ToString();
		}

        /// <summary>
        /// Returns the input gate's engine id when an input gate exists. Otherwise it returns this
        /// gate's own id.
        /// </summary>
        public Int32? GetInputGateEngineID()
        {
            Int32? returnValue = null;

            if (_InputGate != null)
                return _InputGate.EngineID;
            else
            {
                if (EngineID.HasValue)
                    returnValue = EngineID.Value;
            }

            return returnValue;
        }

        /// <summary>
        /// Asks the auto-gating tool for a new outline around the stored centre and then replaces
        /// the points with it. Any failure is only traced, so the gate keeps whatever points it had
        /// before.
        /// </summary>
        public void UpdateAutoGatePoints()
        {
            try
            {
                // The tool works at AutoTool.Resolution, while the axes map to
                // 0..MaximumLogicalValue. This ratio scales logical coordinates into the tool's
                // space, and dividing by it scales them back.
                double ratio = AutoTool.Resolution / Constants.MaximumLogicalValue;
                if (!CenterX.HasValue || !CenterY.HasValue)
                    return;

                double centerXLogical = Axes[0].WorldToLogical(CenterX.Value);
                centerXLogical *= ratio;
                List<PointM> newPoints = new List<PointM>();

                if (this is PolygonalGate)
                {
                    // The Y logical value is flipped (Max − value) and passed before X. The
                    // returned points are mapped back the same way, with point.Y giving world X
                    // and the flipped point.X giving world Y, so both transforms must stay in
                    // step.
                    double centerYLogical = Constants.MaximumLogicalValue - Axes[1].WorldToLogical(CenterY.Value);
                    centerYLogical *= ratio;
                    PointM[] clusterPoints = AutoTool.GetGatePointsForDotCluster(centerYLogical, centerXLogical);
                    foreach (PointM point in clusterPoints)
                    {
                        double x = Axes[0].LogicalToWorld(point.Y / ratio);
                        double y = Axes[1].LogicalToWorld(Constants.MaximumLogicalValue - point.X / ratio);
                        newPoints.Add(new PointM(x, y));
                    }
                }
                else if (this is LinearGate)
                {
                    // For a linear gate, the search starts from the middle of its two current end
                    // points, measured in logical X units.
                    double left = Axes[0].WorldToLogical(Points[0].X);
                    double right = Axes[0].WorldToLogical(Points[1].X);
                    double middle = (left + right) / 2.0;
                    PointM[] clusterPoints = AutoTool.GetGatePointsForHistCluster(middle, CenterY.Value);
                    foreach (PointM point in clusterPoints)
                    {
                        double x = Axes[0].LogicalToWorld(point.X);
                        newPoints.Add(new PointM(x, CenterY.Value));
                    }
                }

                if (newPoints.Count == 0)
                    return;

                // New points are appended before the old ones are removed, so the list never
                // becomes empty partway through. The first oldCount entries are exactly the old
                // points.
                int oldCount = Points.Count;
                double sumX = 0.0;
                double sumY = 0.0;
                foreach (PointM point in newPoints)
                {
                    sumX += point.X;
                    sumY += point.Y;
                    Points.Add(point);
                }

                for (int i = 0; i < oldCount; i++)
                    Points.RemoveAt(0);

                // The centre becomes the mean of the new points. The tool returned at least one
                // point, so Points is never empty here.
                CenterX = sumX / Points.Count;
                CenterY = sumY / Points.Count;
            }
            catch (Exception exc)
            {
                Trace.WriteLine(String.Format("UpdateAutoGatePoint throw exception : {0}", exc.Message));
            }
        }

        public bool IsPositionUpdated
        {
            get { return _IsPositionUpdated; }
            set { _IsPositionUpdated = value; }
        }
        private bool _IsPositionUpdated;

        internal BitField BitField
        {
            get { return _BitField; }
        }
        private readonly BitField _BitField;

		internal GateCoefficientList Coefficients
		{
            get { return _Coefficients; }
        }
        private GateCoefficientList _Coefficients;

        /// <summary>
        /// Asks the owner to refresh min terms on every access, then builds GateTerms lazily from
        /// the current expression text.
        /// </summary>
        private GateTerms GateTerms
        {
            get
            {
                _Owner.RefreshMinTerms();
                if (_GateTerms == null)
                    _GateTerms = new GateTerms(_ExpressionText);

                return _GateTerms;
            }
        }
        private GateTerms _GateTerms;
		/// <summary>
		/// Constraints are kept unique by reference equality.
		/// </summary>
		internal void AddConstraint(GateConstraint constraint)
		{
			if (!_Constraints.Any(c => c == constraint))
				_Constraints.Add(constraint);
		}

		/// <summary>
		/// True when both are null or both hold equal values.
		/// </summary>
		public static bool AreColorsEqual(ColorPattern? left, ColorPattern? right)
		{
			ColorPattern? ncolor = left;
			ColorPattern? ocolor = right;

			bool result =
				(ncolor.HasValue == ocolor.HasValue && (!ncolor.HasValue || ncolor.Value == ocolor.Value)) ||
				((left != null && right != null) && left.Value == right.Value);

			return result;
		}

		/// <summary>
		/// Every axis needs a measurement. With no data set that is enough. Otherwise each
		/// measurement, looked up by name in the data set's protocol, must exist and be valid.
		/// </summary>
		private static bool AreMeasurementsSetForDataSet(GateAxisList axes, DataSetRef dataSet)
		{
			// Check that all axes have measurements
			if (!axes.All(a => a.Measurement != null))
				return false;

			// Check that all axes have measurements which are valid for the data set
			else if (dataSet == null)
				return true;

			else return axes.All
			(
				a =>
				{
					string mname = a.Measurement.Name;
					Measurement measurement = dataSet.Protocol.Measurements[mname];
					return measurement != null && measurement.IsValid;
				}
			);
		}

		/// <summary>
		/// Runs the action on this gate first, then on every other gate that shares a
		/// LinkedGateConstraint with it, so linked gates stay in step. Other kinds of constraint
		/// are ignored here.
		/// </summary>
		internal void Constrained(Action<Gate> action)
		{
			action(this);

			IEnumerable<Gate> others = _Constraints.OfType<LinkedGateConstraint>()
				.SelectMany(link => link.Gates.OfType<Gate>())
				.Where(gate => gate != this);

			foreach (Gate gate in others)
				action(gate);
		}

		/// <summary>
		/// Renames one gate within a data set. It updates this gate's own name when it matches, and
		/// rewrites every leaf of its expression that refers to the old name. Gates on other data
		/// sets are left untouched.
		/// </summary>
		internal void GateNameChanged(DataSetRef ds, String name, String target)
		{
            if (!ReferenceEquals(this._DataSetRef, ds))
                return;

			if (NameComparer.Equals(_Name, name))
            {
				// Change the name of the gate
				_Name = target;
                _Owner.InvalidateMinTerms(_DataSetRef);
            }

			// Change the name of the gate used in the boolean gate expresssion tree
			BooleanGateExpression expression = GateTerms.GetExpression(this);
			// The expression is rewritten only when a leaf actually changed. Rewriting also clears
			// the cached terms, so they are rebuilt from the new text.
			if (RenameGateTerms(expression, name, target))
				ResetExpression(expression.ToString());
		}

		/// <summary>
		/// Parses the expression represented by the <paramref name="analyzer"/> returning an associated
		/// <see cref="BooleanGateExpression"/> instance and reporting an error, if any, through the
		/// <paramref name="message"/> argument.
		/// </summary>
		/// <param name="analyzer">The analyzer.</param>
		/// <param name="message">A <see cref="ModelMessage"/> instance associated with an error.</param>
		/// <param name="root">The root.</param>
		internal static void ParseExpressionText
		(
			SyntacticAnalyzer analyzer,
			out ModelMessage message,
			out BooleanGateExpression root
		)
		{
			if (analyzer.Root == null)
			{
				message = ModelMessages.EmptyFormula();
				root = null;
			}
			else
			{
				try
				{
					message = null;
					root = Translate(analyzer.Root);
				}
				catch (KaluzaException exc)
				{
					message = exc.Messages.OfType<ModelMessage>().Single();
					root = null;
				}
			}
		}

		internal void RefreshMinTerms()
		{
			ResetExpression(_ExpressionText);
		}

		internal void RemoveConstraint(GateConstraint constraint)
		{
			_Constraints.RemoveAll(c => c == constraint);
		}

		/// <summary>
		/// Recursively renames leaf nodes whose text matches "from" under NameComparer. A node with
		/// any children is an operator and is never renamed itself. Returns true if any node
		/// changed.
		/// </summary>
		private static Boolean RenameGateTerms(BooleanGateExpression expression, String from, String to)
		{
			Boolean result = false;

			if (expression != null)
			{
				Boolean isGateTerm = false;

				foreach (BooleanGateExpression child in expression.Children)
				{
					if (RenameGateTerms(child, from, to))
						result = true;

					isGateTerm = true;
				}

				if (!isGateTerm && NameComparer.Equals(expression.Text, from))
				{
					expression.Text = to;
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Setting the text always drops the cached GateTerms, so the next read of Expression or
		/// Terms parses the new text again.
		/// </summary>
		private void ResetExpression(String text)
		{
			_ExpressionText = text;
			_GateTerms = null;
		}
		/// <summary>
		/// Swaps the X and Y roles. The label offset and the angle change on this gate and on every
		/// linked gate. The angle is reflected as 90 − angle, so 30° becomes 60°. Measurements and
		/// scales are swapped only when there are exactly two axes, and points only when requested.
		/// </summary>
		internal virtual void SwapAxes(Boolean points)
		{
			Constrained(a => a._LabelOffset = new PointM(a._LabelOffset.Y, a._LabelOffset.X));
			Constrained(a => a._Angle = (90.0 - a._Angle) % 360.0);

			if (_Axes.Count == 2)
			{
				Measurement x = _Axes[0].Measurement;
				Measurement y = _Axes[1].Measurement;
				Scale s = _Axes[0].Scale;

				_Axes[0].MeasurementName = y == null ? null : y.Name;
				_Axes[0].Scale = _Axes[1].Scale;
				_Axes[1].MeasurementName = x == null ? null : x.Name;
				_Axes[1].Scale = s;
			}

			if (points)
				for (Int32 i = 0; i < _Points.Count; i++)
				{
					PointM p = _Points[i];
					_Points[i] = new PointM(p.Y, p.X);
				}
		}
        #region Clamp Gate Position
        /// <summary>
        /// Clamps to the axis ranges. A gate with one axis is limited on X only, because Y is given
        /// infinite bounds.
        /// </summary>
        public virtual void ClampToRange()
        {
            //assumption: the first measurement is for X axis and the second one is for Y axis.
            GateAxis x = Axes[0];
            GateAxis y = (Axes.Count > 1 ? Axes[1] : null);

            Double xmin = x.Minimum;
            Double xmax = x.Maximum;
            Double ymin = (y == null ? Double.NegativeInfinity : y.Minimum);
            Double ymax = (y == null ? Double.PositiveInfinity : y.Maximum);

            ClampToRange(xmin, xmax, ymin, ymax);
        }
        private bool _TimeIsSyned = false;
        /// <summary>
        /// Sync the gate position for lmd time range and step.
        /// </summary>
        /// <param name="triggerOnlyOnce">Ignore the action if this function is triggered already. only apply when the measurement change by UI.</param>
        /// <returns>true if sync successfully; otherwise, false.</returns>
        public bool SyncTimeGatePosition(bool triggerOnlyOnce = false)
        {
            // Once a rescale has happened, later calls with triggerOnlyOnce return true without
            // scaling again, because a second pass would apply the same ratio twice.
            if (triggerOnlyOnce && _TimeIsSyned)
                return true;

            GateAxis xAxis = Axes[0];
            GateAxis yAxis = (Axes.Count > 1 ? Axes[1] : null);
            Boolean needTimeSync = false;
            // Clamp Points
            PointM[] _MessedPoints = new PointM[Points.Count];
            Points.CopyTo(_MessedPoints, 0);

			double locatedValue = 0;
            if (xAxis != null && xAxis.Measurement != null && xAxis.Measurement.MeasurementType == SignalMeasurement.Time)
            {
                double? xUsedTimeStep = xAxis.Measurement.GetOrCalculateTimeStepForDataSet(false);
                // A NaN stored step means no step was ever recorded, so the X coordinates are left
                // as they are. Steps that are merely close are also treated as equal to avoid
                // drift from rounding.
                if (!double.IsNaN(axisXTimeStep) && xUsedTimeStep != null && !DoubleUtilities.AreClose(axisXTimeStep, xUsedTimeStep.Value))
                {
                    for (int i = 0; i < _MessedPoints.Length; i++)
                    {
                        locatedValue = axisXTimeStep * _MessedPoints[i].X;

                        locatedValue /= xUsedTimeStep.Value;

                        _MessedPoints[i] = new PointM(locatedValue, _MessedPoints[i].Y);
                    }

                    needTimeSync = true;
                }
            }
            if (yAxis != null && yAxis.Measurement != null && yAxis.Measurement.MeasurementType == SignalMeasurement.Time)
            {
                double? yUsedTimeStep = yAxis.Measurement.GetOrCalculateTimeStepForDataSet(false);
                if (!double.IsNaN(axisYTimeStep) && yUsedTimeStep != null && !DoubleUtilities.AreClose(axisYTimeStep, yUsedTimeStep.Value))
                {
                    for (int i = 0; i < _MessedPoints.Length; i++)
                    {
                        locatedValue = _MessedPoints[i].Y * axisYTimeStep;

                        locatedValue /= yUsedTimeStep.Value;

                        _MessedPoints[i] = new PointM(_MessedPoints[i].X, locatedValue);
                    }

                    needTimeSync = true;
                }
            }
            // The point list is rebuilt only when an axis was rescaled, so a call that finds
            // nothing to change leaves Points untouched.
            if (needTimeSync)
            {
                _TimeIsSyned = true;
                Points.Clear();
                for (int i = 0; i < _MessedPoints.Length; i++)
                {
                    Points.Add(new PointM(_MessedPoints[i].X, _MessedPoints[i].Y));
                }
            }
            return needTimeSync;
        }
        /// <summary>
        /// Replaces every point with its value clamped per axis: x into [xmin, xmax], y into [ymin,
        /// ymax]. For example, with x in [0, 100], a point at (120, 5) becomes (100, 5). Points are
        /// copied out first because the list is cleared before being refilled, so the order of
        /// points is kept.
        /// </summary>
        public virtual void ClampToRange(Double xmin, Double xmax, Double ymin, Double ymax)
        {
            // Clamp Points
            PointM[] _MessedPoints = new PointM[Points.Count];
            Points.CopyTo(_MessedPoints, 0);

            Points.Clear();

            for (int i = 0; i < _MessedPoints.Length; i++)
            {
                Points.Add(
                    new PointM
                    (
                        Math.Max(xmin, Math.Min(xmax, _MessedPoints[i].X)),
                        Math.Max(ymin, Math.Min(ymax, _MessedPoints[i].Y))
                    ));
            }
        }


        #endregion

        /// <summary>
        /// Turns a syntax tree into a boolean gate expression. AND, OR and XOR take exactly two
        /// children, and NOT takes one. A node with no function name is a gate-name leaf. Any other
        /// function name throws UnknownFormulaError.
        /// </summary>
        private static BooleanGateExpression Translate(SyntacticNode node)
		{
			switch (node.FunctionName)
			{
				case ("AND"):
				{
					SyntacticNode[] children = node.Children.ToArray();
					BooleanGateExpression exprLhs = Translate(children[0]);
					BooleanGateExpression exprRhs = Translate(children[1]);
					return BooleanGateExpression.And(exprLhs, exprRhs, exprLhs.Position, node.Token.Text);
				}
				case ("NOT"):
				{
					SyntacticNode[] children = node.Children.ToArray();
					BooleanGateExpression expr = Translate(children[0]);
					return BooleanGateExpression.Not(expr, expr.Position, node.Token.Text);
				}
				case ("OR"):
				{
					SyntacticNode[] children = node.Children.ToArray();
					BooleanGateExpression exprLhs = Translate(children[0]);
					BooleanGateExpression exprRhs = Translate(children[1]);
					return BooleanGateExpression.Or(exprLhs, exprRhs, exprLhs.Position, node.Token.Text);
				}
				case ("XOR"):
				{
					SyntacticNode[] children = node.Children.ToArray();
					BooleanGateExpression exprLhs = Translate(children[0]);
					BooleanGateExpression exprRhs = Translate(children[1]);
					return BooleanGateExpression.Xor(exprLhs, exprRhs, exprLhs.Position, node.Token.Text);
				}
				case null:
				{
					return BooleanGateExpression.Gate(node.Token.Text, node.Token.Index);
				}
			}
            throw new KaluzaException(ModelMessages.UnknownFormulaError());
		}

        #region IFilterableGate Members

        /// <summary>
        /// The bit stores "hidden", so a fresh gate is shown in the statistics pane by default.
        /// </summary>
        public bool IsShownInStatsPane
        {
            get { return !_BitField.Get(HIDDEN_IN_STATS_PANE); }
            set { _BitField.Set(HIDDEN_IN_STATS_PANE, !value); }
        }
        //only use for UI binding
        public bool IsShownInStatsPaneForUIBinding { get; set; }

        #endregion
    }
}
