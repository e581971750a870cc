/*
 * Draws a plot layer of grid lines at the tick positions of the parent surface's axes. Each
 * styling value is a dependency property whose change callback copies the new value into a private
 * field, so the getters and Draw read plain fields. Stroke and thickness changes also discard a
 * cached frozen pen, which the next access rebuilds. On render, Draw asks the selected axes for
 * major and, in Fine mode, minor tick positions. It then strokes each set through DrawGridLines,
 * minor lines first so that major lines end up on top. Visibility is bound two-way to the parent's
 * ShowGrid.
 */
using System;
using System.Collections.Generic;



using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

using SELRODEX.MicroMvvm;
using SELRODEX.Kaluza.Model;


namespace SELRODEX.Kaluza.Plot {
    public class Grid : PlotLayer {

        #region Public Properties (Dependency)

        
        /// <summary>
        /// The grid-type properties decide what Draw renders for each direction. None skips that
        /// direction, Fine adds minor tick lines to the major ones, and any other value draws major
        /// lines only. Every property here is registered with AffectsRender, so a change schedules
        /// a redraw, and its callback copies the new value into the matching private field.
        /// </summary>
        public static readonly DependencyProperty HorizontalGridTypeProperty = DependencyProperty.Register(
					ClassReflector<Grid>.PropertyNameOf(p => p.HorizontalGridType),
					typeof(PlotGridType), typeof(Grid),
					new FrameworkPropertyMetadata(PlotGridType.Fine, FrameworkPropertyMetadataOptions.AffectsRender,
																				new PropertyChangedCallback(HorizontalGridTypePropertyChangedCallback)));


        public static readonly DependencyProperty VerticalGridTypeProperty = DependencyProperty.Register(
					ClassReflector<Grid>.PropertyNameOf(p => p.VerticalGridType),
					typeof(PlotGridType), typeof(Grid),
					new FrameworkPropertyMetadata(PlotGridType.Fine, FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                new PropertyChangedCallback(VerticalGridTypePropertyChangedCallback)));

        /// <summary>
        /// Both thickness and stroke properties feed the cached pens. Their callbacks null the
        /// cached pen along with updating the field, so the new style takes effect on the next
        /// render.
        /// </summary>
        public static readonly DependencyProperty MajorStrokeThicknessProperty = DependencyProperty.Register(
					ClassReflector<Grid>.PropertyNameOf(p => p.MajorStrokeThickness),
					typeof(double), typeof(Grid),
					new FrameworkPropertyMetadata(PlotConstants.DefaultStrokeThickness, FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                new PropertyChangedCallback(MajorStrokeThicknessPropertyChangedCallback)));


        public static readonly DependencyProperty MinorStrokeThicknessProperty = DependencyProperty.Register(
					ClassReflector<Grid>.PropertyNameOf(p => p.MinorStrokeThickness),
					typeof(double), typeof(Grid),
					new FrameworkPropertyMetadata(PlotConstants.DefaultStrokeThickness, FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                new PropertyChangedCallback(MinorStrokeThicknessPropertyChangedCallback)));


        public static readonly DependencyProperty MajorStrokeProperty = DependencyProperty.Register(
					ClassReflector<Grid>.PropertyNameOf(p => p.MajorStroke),
					typeof(Brush), typeof(Grid),
					new FrameworkPropertyMetadata(PlotBrushes.DefaultMajorGridStroke, FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                new PropertyChangedCallback(MajorStrokePropertyChangedCallback)));


        public static readonly DependencyProperty MinorStrokeProperty = DependencyProperty.Register(
					ClassReflector<Grid>.PropertyNameOf(p => p.MinorStroke),
					typeof(Brush), typeof(Grid),
					new FrameworkPropertyMetadata(PlotBrushes.DefaultMinorGridStroke, FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                new PropertyChangedCallback(MinorStrokePropertyChangedCallback)));


        /// <summary>
        /// GridXAxis selects Parent.XAxis1 when Bottom and XAxis2 for any other value. GridYAxis
        /// selects YAxis1 when Left and YAxis2 otherwise.
        /// </summary>
        public static readonly DependencyProperty GridXAxisProperty = DependencyProperty.Register(
					ClassReflector<Grid>.PropertyNameOf(p => p.GridXAxis),
					typeof(PlotGridXAxis), typeof(Grid),
					new FrameworkPropertyMetadata(PlotGridXAxis.Bottom, FrameworkPropertyMetadataOptions.AffectsRender,
						new PropertyChangedCallback(GridXAxisPropertyChangedCallback)));


        public static readonly DependencyProperty GridYAxisProperty = DependencyProperty.Register(
					ClassReflector<Grid>.PropertyNameOf(p => p.GridYAxis),
					typeof(PlotGridYAxis), typeof(Grid),
					new FrameworkPropertyMetadata(PlotGridYAxis.Left, FrameworkPropertyMetadataOptions.AffectsRender,
						new PropertyChangedCallback(GridYAxisPropertyChangedCallback)));

        /// <summary>
        /// Mirror copies of the dependency property values, which the public getters return
        /// directly. They are set only by the constructor and the change callbacks, so assigning
        /// them anywhere else would make them disagree with GetValue.
        /// </summary>
        private PlotGridType _HorizontalGridType;
        private PlotGridType _VerticalGridType;

        private Brush _MajorStroke;
        private double _MajorStrokeThickness;

        /// <summary>
        /// Lazily built frozen pen for major lines; null means LargePen rebuilds it from
        /// _MajorStroke and _MajorStrokeThickness on next access.
        /// </summary>
        private Pen _LargePen;

        private Brush _MinorStroke;
        private double _MinorStrokeThickness;

        /// <summary>
        /// Same lazy cache for minor lines, built from the minor stroke and thickness.
        /// </summary>
        private Pen _SmallPen;

        private PlotGridXAxis _GridXAxis;
        private PlotGridYAxis _GridYAxis;

        #endregion

		#region PlotLayer Members

		/// <summary>
		/// Takes the parent's current ShowGrid value first so the layer starts with the right
		/// visibility. It then binds Visibility to ShowGrid both ways, converting true to Visible
		/// and false to Collapsed.
		/// </summary>
		internal override void InitializeBindings() {
			base.InitializeBindings();
			Visibility = Parent.ShowGrid ? Visibility.Visible : Visibility.Collapsed;
			PlotUtilities.BindTwoWay(this, Grid.VisibilityProperty, Parent, PlotSurface.ShowGridProperty.Name, new BooleanToVisibilityConverter());
		}

		#endregion

		#region Public Constructors

		/// <summary>
		/// Change callbacks fire only when a value changes, so the registered defaults must be read
		/// here. Otherwise the mirror fields would hold the type defaults rather than the metadata
		/// defaults, such as Fine and Bottom.
		/// </summary>
		public Grid() {
			_HorizontalGridType = (PlotGridType)GetValue(HorizontalGridTypeProperty);
			_VerticalGridType = (PlotGridType)GetValue(VerticalGridTypeProperty);
			_MajorStroke = (Brush)GetValue(MajorStrokeProperty);
			_MajorStrokeThickness = (double)GetValue(MajorStrokeThicknessProperty);
			_MinorStroke = (Brush)GetValue(MinorStrokeProperty);
			_MinorStrokeThickness = (double)GetValue(MinorStrokeThicknessProperty);
			_GridXAxis = (PlotGridXAxis)GetValue(GridXAxisProperty);
			_GridYAxis = (PlotGridYAxis)GetValue(GridYAxisProperty);
		}

		#endregion

		#region Internal Properties

		/// <summary>
		/// Freezing makes the pen read-only, so style changes cannot edit it in place; the
		/// callbacks instead drop it and this getter creates a new one.
		/// </summary>
		internal Pen LargePen {
			get {
				if(_LargePen == null) {
					var pen = new Pen(MajorStroke, MajorStrokeThickness);
					if(pen.CanFreeze) {
						pen.Freeze();
					}
					_LargePen = pen;
				}
				return _LargePen;
			}
		}

		internal Pen SmallPen {
			get {
				if(_SmallPen == null) {
					var pen = new Pen(MinorStroke, MinorStrokeThickness);
					if(pen.CanFreeze) {
						pen.Freeze();
					}
					_SmallPen = pen;
				}
				return _SmallPen;
			}
		}

		#endregion

		#region Public Properties

		public PlotGridType HorizontalGridType {
			get { return _HorizontalGridType; }
			set {
				SetValue(HorizontalGridTypeProperty, value);
			}
		}

		private static void HorizontalGridTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			var layer = (Grid)d;
			layer._HorizontalGridType = (PlotGridType)eventArgs.NewValue;
		}


		public PlotGridType VerticalGridType {
			get { return _VerticalGridType; }
			set {
				SetValue(VerticalGridTypeProperty, value);
			}
		}

		private static void VerticalGridTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			var layer = (Grid)d;
			layer._VerticalGridType = (PlotGridType)eventArgs.NewValue;
		}


		public double MajorStrokeThickness {
			get { return _MajorStrokeThickness; }
			set {
				SetValue(MajorStrokeThicknessProperty, value);
			}
		}

		/// <summary>
		/// Dropping the pen together with the field update is required, because a cached pen keeps
		/// the old thickness.
		/// </summary>
		private static void MajorStrokeThicknessPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			var layer = (Grid)d;
			layer._MajorStrokeThickness = (double)eventArgs.NewValue;
			layer._LargePen = null;
		}


		public double MinorStrokeThickness {
			get { return _MinorStrokeThickness; }
			set {
				SetValue(MinorStrokeThicknessProperty, value);
			}
		}

		private static void MinorStrokeThicknessPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			var layer = (Grid)d;
			layer._MinorStrokeThickness = (double)eventArgs.NewValue;
			layer._SmallPen = null;
		}


		public Brush MajorStroke {
			get { return _MajorStroke; }
            set {
				SetValue(MajorStrokeProperty, value);
			}
		}

		private static void MajorStrokePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			var layer = (Grid)d;
			layer._MajorStroke = (Brush)eventArgs.NewValue;
			layer._LargePen = null;
		}


		public Brush MinorStroke {
			get { return _MinorStroke; }
            set {
				SetValue(MinorStrokeProperty, value);
			}
		}

		private static void MinorStrokePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			var layer = (Grid)d;
			layer._MinorStroke = (Brush)eventArgs.NewValue;
			layer._SmallPen = null;
		}


		public PlotGridXAxis GridXAxis {
			get { return _GridXAxis; }
			set {
				SetValue(GridXAxisProperty, value);
			}
		}

		private static void GridXAxisPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			var layer = (Grid)d;
			layer._GridXAxis = (PlotGridXAxis)eventArgs.NewValue;
		}


		public PlotGridYAxis GridYAxis {
			get { return _GridYAxis; }
			set {
				SetValue(GridYAxisProperty, value);
			}
		}

		private static void GridYAxisPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs eventArgs) {
			var layer = (Grid)d;
			layer._GridYAxis = (PlotGridYAxis)eventArgs.NewValue;
		}


        #endregion

        #region Public Methods

        /// <summary>
        /// Standard visitor double dispatch: the visitor receives this layer as a Grid. A null
        /// visitor is rejected rather than ignored.
        /// </summary>
        public override void Accept(IPlotLayerVisitor visitor) {

            if(visitor == null) {

                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Nothing is fetched when both types are None. An axis that is missing on the parent
        /// leaves its lists null, so that direction is simply skipped.
        /// </summary>
        protected override void Draw(DrawingContext dc) {
			base.Draw(dc);
			if(HorizontalGridType != PlotGridType.None || VerticalGridType != PlotGridType.None) {
				Axis horiAxis = null;
				List<double> horiCoarsePositions = null; // major positions
				List<double> horiFinePositions = null; // normal positions
                if(HorizontalGridType != PlotGridType.None) {
					// Positions from the X axis are drawn with horizontal set to false, so
					// HorizontalGridType governs the lines that stand at constant X.
					horiAxis = (GridXAxis == PlotGridXAxis.Bottom) ? Parent.XAxis1 : Parent.XAxis2;
					if(horiAxis != null) {
						horiCoarsePositions = new List<double>();
						// The fine list is allocated only in Fine mode. In other modes
						// GetTickPositions receives null for the fine list and only the coarse
						// list is filled.
						if(HorizontalGridType == PlotGridType.Fine) {
							horiFinePositions = new List<double>();
						}
						horiAxis.GetTickPositions(horiCoarsePositions, horiFinePositions);
					}
				}
				Axis vertAxis = null;
				List<double> vertCoarsePositions = null; // major positions
				List<double> vertFinePositions = null; // normal positions
                if(VerticalGridType != PlotGridType.None) {
					vertAxis = (GridYAxis == PlotGridYAxis.Left) ? Parent.YAxis1 : Parent.YAxis2;
					if(vertAxis != null) {
						vertCoarsePositions = new List<double>();
						if(VerticalGridType == PlotGridType.Fine) {
							vertFinePositions = new List<double>();
						}
						vertAxis.GetTickPositions(vertCoarsePositions, vertFinePositions);
					}
				}
				// Order matters: both fine sets are drawn with SmallPen before the coarse sets
				// with LargePen, so major lines paint over minor ones where they coincide.
				if(horiFinePositions != null) {
					DrawGridLines(dc, horiAxis, SmallPen, horiFinePositions, false);
				}
				if(vertFinePositions != null) {
					DrawGridLines(dc, vertAxis, SmallPen, vertFinePositions, true);
				}
                if(vertCoarsePositions != null) {
					DrawGridLines(dc, vertAxis, LargePen, vertCoarsePositions, true);
				}
                if(horiCoarsePositions != null) {
					DrawGridLines(dc, horiAxis, LargePen, horiCoarsePositions, false);
				}
			}
		}

        #endregion

        #region Private Methods

        /// <summary>
        /// Strokes one line per position across the whole layer. With horizontal true, the lines
        /// are horizontal at the given Y and run from x=1 to width-1. Otherwise they are vertical
        /// at the given X and run from y=1 to height-1.
        /// </summary>
        private void DrawGridLines(DrawingContext dc, Axis axis, Pen pen, IList<double> positions, bool horizontal) {
			double w = MeasuredSize.Width - 1d; // boundary
			double h = MeasuredSize.Height - 1d; // boundary
			Point start = new Point(1d, 1d);
			Point end = new Point(w, h);
			double offset = 0.5 * pen.Thickness;
			// Tick positions are in world units; the axis maps them to pixel coordinates within
			// this layer.
			IList<double> screenPositions = axis.WorldToDisplay(positions);
			StreamGeometry geom = new StreamGeometry();
            using(var ctx = geom.Open()) {
                int count = screenPositions.Count;
                for(int i = 0; i < count; i++) {
                    if (horizontal) {
                        start.Y = screenPositions[i];
                        // Positions exactly on the top or left edge (0) or on the far boundary
                        // (size minus 1) are skipped, so no grid line is drawn over the plot
                        // border.
                        if(start.Y == 0d || start.Y == h) {
                            continue;
                        }
                        // A half-pen shift centres the stroke on the pixel. For example, a pen of
                        // thickness 1 at screen position 40 is drawn at 40.5.
                        start.Y += offset;
                        end.Y = start.Y;
                    } else {
                        start.X = screenPositions[i];
                        if(start.X == 0d || start.X == w) {
                            continue;
                        }
                        start.X += offset;
                        end.X = start.X;
                    }
                    // Each line is its own open, unfilled figure in a single geometry, so all
                    // lines of one set are drawn with one DrawGeometry call.
                    ctx.BeginFigure(start, false, false);
                    ctx.LineTo(end, true, true);
                }
            }
			// Freezing the finished geometry lets WPF treat it as immutable while rendering.
			if(geom.CanFreeze) {
				geom.Freeze();
			}
			dc.DrawGeometry(null, pen, geom);
		}

		#endregion

    }

}
