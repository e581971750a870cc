/*
 * A canvas hosts one statistics plot, keeps the plot's visibility and its border's visibility
 * bound to the surface, and passes plot error notices up to the PlotControl that contains it. A
 * visitor then walks the plot layers and fills the statistics host's row list with gate, tree,
 * overlay or correlation rows. It reuses any row of the expected type at each index, deletes rows
 * of other types found in the way, and trims whatever is left past the last row it wrote. A routed
 * event argument type carries the details of one handle-tracking gesture on a plot layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
	public partial class StatisticsSurface : Canvas, IDisposable, IPlotErrorHost
	{
		public StatisticsSurface()
		{
			InitializeComponent();
			this.Plot = new StatisticsPlot();
			// The border rectangle's visibility follows ShowBorder through a boolean-to-visibility
			// converter, so border display is controlled entirely by that property.
			PlotUtilities.BindTwoWay(this.BoundingBox, VisibilityProperty, this, StatisticsSurface.ShowBorderProperty.Name, new BooleanToVisibilityConverter());
		}

		/// <summary>
		/// The finalizer passes false, which disposes nothing, so the plot is only disposed through
		/// an explicit Dispose call.
		/// </summary>
		~StatisticsSurface()
		{
			this.Dispose(false);
		}

		private PlotControl _Parent;
		public PlotControl Parent { get { return _Parent; } }

		/// <summary>
		/// Falls back to Undefined while the surface is not hosted under a PlotControl.
		/// </summary>
		internal PlotType PlotType { get { return Parent != null ? Parent.PlotType : PlotType.Undefined; } }

		private StatisticsPlot _Plot;
		public StatisticsPlot Plot {
			get {
				return _Plot;
			}
			// The plot becomes a child pinned at the canvas origin, takes the surface's current
			// visibility and is then bound to it, so hiding the surface hides the plot.
			private set {
				this._Plot = value;
				this.Children.Add(value);
				value.Visibility = this.Visibility;
				PlotUtilities.BindTwoWay(value, VisibilityProperty, this, VisibilityProperty.Name);
				SetLeft(value, 0.0);
				SetTop(value, 0.0);
			}
		}

		/// <summary>
		/// Delegates to the plot, which the constructor always assigns, so this cannot see a null
		/// plot after construction.
		/// </summary>
		public bool HasErrors { get { return this._Plot.HasErrors; } }

		public IEnumerable<KaluzaException> Errors { get { return this._Plot.Errors; } }

		public bool ShowBorder {
			get {
				return (bool)GetValue(ShowBorderProperty);
			}
			set {
				SetValue(ShowBorderProperty, value);
			}
		}

		public void Invalidate()
		{
			InvalidateMeasure();
			InvalidateVisual();
			if (this.Plot != null) {
				this.Plot.Invalidate();
			}
		}

		/// <summary>
		/// When hosted, the whole PlotControl is asked to invalidate so sibling surfaces re-measure
		/// too; otherwise only this surface and its plot are invalidated.
		/// </summary>
		internal void InvalidateAllMeasures()
		{
			if (Parent != null) {
				Parent.InvalidateAllMeasures();
			} else {
				Invalidate();
			}
		}

		/// <summary>
		/// Without a PlotControl parent the notice is silently dropped.
		/// </summary>
		public void OnPlotError()
		{
			var plotControl = Parent;
			if (plotControl != null) {
				plotControl.OnPlotError();
			}
		}

		public void OnResetPlotError()
		{
			var plotControl = Parent;
			if (plotControl != null) {
				plotControl.OnResetPlotError();
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing) {
				this.Plot.Dispose();
			}
		}

		/// <summary>
		/// The plot is measured against the full constraint, then each dimension is clamped
		/// separately: a plot wanting 500x300 under a 400x400 constraint yields 400x300. The border
		/// is sized to that same clamped size so it frames exactly what the surface reports.
		/// </summary>
		protected override Size MeasureOverride(Size constraint)
		{
			Plot.Measure(constraint);
			Size desiredSize = Plot.DesiredSize;
			if (desiredSize.Width > constraint.Width) {
				desiredSize.Width = constraint.Width;
			}
			if (desiredSize.Height > constraint.Height) {
				desiredSize.Height = constraint.Height;
			}
			BoundingBox.Width = desiredSize.Width;
			BoundingBox.Height = desiredSize.Height;
			BoundingBox.Measure(desiredSize);
			return desiredSize;
		}
        
		/// <summary>
		/// The cached parent is refreshed on each reparenting and becomes null when the new
		/// framework parent is not a PlotControl.
		/// </summary>
		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			_Parent = base.Parent as PlotControl;
			base.OnVisualParentChanged(oldParent);
		}

		#region IDisposable implementation.

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

		/// <summary>
		/// Shares PlotControl's ShowBorder property rather than defining a new one, with false as
		/// this type's default.
		/// </summary>
		public static readonly DependencyProperty ShowBorderProperty = PlotControl.ShowBorderProperty.AddOwner(typeof(StatisticsSurface), new FrameworkPropertyMetadata(false));
	}
    
    /// <summary>
    /// Visits each plot layer type and rebuilds the host's statistics rows for it, writing rows
    /// from index zero upward and deleting what is no longer needed.
    /// </summary>
    public class UpdateComputeEngineStatisticsDefinitionsVisitor : BaseStatisticsVisitor
	{
		public UpdateComputeEngineStatisticsDefinitionsVisitor(IStatisticsHost host)
			: base(host) { }

		public bool IsExport { get { return Host.IsExport; } }

		/// <summary>
		/// Rows get analysis ids and compute engine definitions only when exporting, or when both
		/// the compute engine and the user interface are visible.
		/// </summary>
		private bool IsVisible { get { return Host.IsExport || (Host.IsComputeEngineVisible && Host.IsUserInterfaceVisible); } }

		#region Implement PlotVisitor interface.

		public override void Visit(InformationPlot layer)
		{
			if (Host.IsExport) {
				layer.UpdateComputeEngineDefinitions();
			}
		}

		public override void Visit(InformationExPlot layer)
		{
			if (Host.IsExport) {
				layer.UpdateComputeEngineDefinitions();
			}
		}

		public override void Visit(LegendPlot layer)
		{
			if (Host.IsExport) {
				layer.UpdateComputeEngineDefinitions();
			}
		}

		/// <summary>
		/// Gate rows are written with merging on, so the trim that follows keeps the tree rows; the
		/// tree pass then writes its own rows after them.
		/// </summary>
		public override void Visit(TreePlot layer)
		{
			UpdateComputeEngineGateStatisticsRowDefinitions(layer, null, null, true);
			UpdateComputeEngineTreeStatisticsRowDefinitions(layer);
		}

		public override void Visit(OverlayPlot layer)
		{
			UpdateComputeEngineOverlayStatisticsRowDefinitions(layer);
		}

		public override void Visit(CorrelationPlot layer)
		{
			UpdateComputeEngineCorrelationStatisticsRowDefinitions(layer);
		}

		public override void Visit(Histogram layer)
		{
			// Histograms supply only an X parameter, while density and scatter plots below supply
			// both X and Y.
			UpdateComputeEngineGateStatisticsRowDefinitions(layer, layer.AxisParameters[0], null, false);
		}

		public override void Visit(RadarPlot layer)
		{
			UpdateComputeEngineGateStatisticsRowDefinitions(layer, null, null, false);
		}

		public override void Visit(DensityPlot layer)
		{
			UpdateComputeEngineGateStatisticsRowDefinitions(layer, layer.AxisParameters[0], layer.AxisParameters[1], false);
		}

		public override void Visit(ScatterPlot layer)
		{
			UpdateComputeEngineGateStatisticsRowDefinitions(layer, layer.AxisParameters[0], layer.AxisParameters[1], false);
		}

		#endregion Implement PlotVisitor interface.

		#region Populate StatisticsHost.Rows.

		/// <summary>
		/// Writes one gate row per statistics gate in list order. Only the first row can be flagged
		/// as the input gate, because the flag is cleared after the first pass and the input entry,
		/// when shown, sits at index zero.
		/// </summary>
		private void UpdateComputeEngineGateStatisticsRowDefinitions(SimpleComputedPlot plot, AxisParameter xParameter, AxisParameter yParameter, bool isMerge)
		{
			var rowIndex = 0;
			var isInputGatePopulation = plot.ShowTheAllItem;
			var gates = GetStatisticsGates(plot, plot.InputGateId);
			foreach (var gate in gates) {
				var row = GetNextGateStatisticsRow(rowIndex++);
				row.Name.Value = gate.Label;
				row.GateId = gate.EngineId;
				row.XParameter = xParameter;
				row.YParameter = yParameter;
				row.IsInputGate = isInputGatePopulation;
				row.ShowColor = false;
				row.IsGrandsonGate = false;
				row.IsGrandparentGate = false;
				// Reaches the statistics plot through the plot's parent surface and that surface's
				// parent control, so the layer must be mounted in both for this lookup to work.
				if (plot.Parent.Parent._StatisticsSurface.Plot.GrandParentGateMap != null && row.GateId != null && plot.Parent.Parent._StatisticsSurface.Plot.GrandParentGateMap.ContainsKey(row.GateId)) {
					row.IsGrandsonGate = true;
					row.GrandparentGateID = plot.Parent.Parent._StatisticsSurface.Plot.GrandParentGateMap[row.GateId].Value;
				}
				// Grandparent entries get a row so their figures exist, but the row is hidden.
				if (gate.Label == PlotConstants.GrandparentGateName) {
					row.IsHidden = true;
					row.IsGrandparentGate = true;
				}
				isInputGatePopulation = false;
				if (IsVisible) {
					row.AnalysisId = plot.AnalysisId;
					row.UpdateComputeEngineDefinitions();
				}
			}
			DeleteExcessGateStatisticsRows(rowIndex, isMerge);
		}

		/// <summary>
		/// Builds the sorted shown gates, puts the input item first when enabled, then inserts a
		/// grandparent entry at index one for each gate whose engine id is a key in the grandparent
		/// map. Example: sorted gates [A, B], input shown, map {B to G} gives [Input, A, B] and
		/// then [Input, Grandparent G, A, B].
		/// </summary>
		private static IEnumerable<StatisticsGate> GetStatisticsGates(PlotLayer plot, int? inputGateId)
		{
			var gates = GetStatisticsGates(plot.Parent);
			if (plot.ShowTheAllItem)
				gates.Insert(0, new StatisticsGate(PlotConstants.InputGateName, inputGateId));
			if (plot.Parent.Parent._StatisticsSurface.Plot.GrandParentGateMap != null) {
				var gateMap = plot.Parent.Parent._StatisticsSurface.Plot.GrandParentGateMap;
				var gateLayer = plot.Parent != null ? plot.Parent.GateLayer : null;
				// A separate copy of the gate list is iterated, so inserting into the returned
				// list does not disturb the loop.
				var statisticsGates = GetStatisticsGates(plot.Parent);
				if (gateLayer != null && statisticsGates.Count > 0 && gateMap.Count > 0) {
					foreach (var statGate in statisticsGates) {
						foreach (var gateMapPairItem in gateMap) {
							if (gateMapPairItem.Key == statGate.EngineId) {
								StatisticsGate grandparentGate = new StatisticsGate(PlotConstants.GrandparentGateName, gateMapPairItem.Value);
								bool canAdd = false;
								// An entry with the same engine id and grandparent label already
								// present is not inserted again, so several gates that map to one
								// grandparent add it once.
								foreach (var gate in gates) {
									if (gate.EngineId == gateMapPairItem.Value && gate.Label == PlotConstants.GrandparentGateName) {
										canAdd = true;
										break;
									}
								}

								// Insert at index one needs at least one element in the list.
								if (!canAdd && gates.Count() > 0) {
									gates.Insert(1, grandparentGate);
								}
							}
						}
					}
				}
			}
			return gates;
		}

		private static IList<StatisticsGate> GetStatisticsGates(PlotSurface plotSurface)
		{
			var gateLayer = plotSurface != null ? plotSurface.GateLayer : null;
			return GetStatisticsGates(gateLayer);
		}

		/// <summary>
		/// Returns an empty list for a null layer; otherwise keeps only gates marked ShownInStats,
		/// ordered by StatisticsGate's own comparison.
		/// </summary>
		private static IList<StatisticsGate> GetStatisticsGates(GateLayer gateLayer)
		{
			var result = new List<StatisticsGate>();
			if (gateLayer != null) {
				foreach (var gate in gateLayer.Gates) {
					if (gate.ShownInStats) {
						result.Add(new StatisticsGate(gate));
					}
				}
	            result.Sort();
			}
            return result;
		}

		/// <summary>
		/// Deleting shifts later rows down, so the same index is checked again until a gate row
		/// appears there or the list runs out, in which case a new row is appended.
		/// </summary>
		private GateStatisticsRow GetNextGateStatisticsRow(int rowIndex)
		{
			while (rowIndex < Host.Rows.Count) {
				var row = Host.Rows[rowIndex] as GateStatisticsRow;
				if (row != null)
					return row;
				DeleteStatisticsRow(rowIndex);
			}
			return NewGateStatisticsRow();
		}

		private GateStatisticsRow NewGateStatisticsRow()
		{
			var result = new GateStatisticsRow(Host);
			Host.Rows.Add(result);
			return result;
		}
		
        /// <summary>
        /// Without merging every row from the index onward is deleted; with merging only gate rows
        /// go and other rows are stepped over. The decrement before the increment keeps the index
        /// in place after a removal; for example, rows [G, G, T, G] from index 2 keep T and delete
        /// the last G.
        /// </summary>
        private void DeleteExcessGateStatisticsRows(int rowIndex, bool isMerge)
		{
			while (rowIndex < Host.Rows.Count) {
			    if (!isMerge || Host.Rows[rowIndex] is GateStatisticsRow) {
			        DeleteStatisticsRow(rowIndex--);
			    }
				rowIndex++;
			}
		}

		/// <summary>
		/// One row is written per combination of the branch and leaf parameters, so three
		/// parameters give 1 &lt;&lt; 3 = 8 rows with bins 0 to 7, each labelled from the parameter
		/// labels and its bin.
		/// </summary>
		private void UpdateComputeEngineTreeStatisticsRowDefinitions(TreePlot treePlot)
		{
			var rowIndex = 1; // Has GateStatisticRow
			if (Host.IsExport) {
				ComputeEngineDataManager.UpdateComputeEngineDefinitions(treePlot);
			}
			var parameters = new PlotParameterCollection<TreeParameter>();
			parameters.AddRange(treePlot.BranchParameters);
			parameters.AddRange(treePlot.LeafParameters);
			if (parameters.Count > 0) {
				var rowCount = 1 << parameters.Count;
				for (var bin = 0; bin < rowCount; bin++) {
					var row = GetNextTreeStatisticsRow(rowIndex++);
					row.Name.Value = TreePlot.FormClassifierLabel(TreeClassifiers(parameters), bin);
					row.Bin = bin;
					if (IsVisible) {
						row.AnalysisId = treePlot.AnalysisId;
					}
				}
			}
			DeleteExcessStatisticsRows(rowIndex);
		}

		private static IEnumerable<string> TreeClassifiers(IEnumerable<TreeParameter> parameters)
		{
			return parameters.Select(parameter => parameter.Label);
		}

		private TreeStatisticsRow GetNextTreeStatisticsRow(int rowIndex)
		{
			while (rowIndex < Host.Rows.Count) {
				var row = Host.Rows[rowIndex] as TreeStatisticsRow;
				if (row != null)
					return row;
				DeleteStatisticsRow(rowIndex);
			}
			return NewTreeStatisticsRow();
		}

		private TreeStatisticsRow NewTreeStatisticsRow()
		{
			var result = new TreeStatisticsRow(Host);
			Host.Rows.Add(result);
			return result;
		}

		private void DeleteExcessStatisticsRows(int rowIndex)
		{
			while (rowIndex < Host.Rows.Count)
				DeleteStatisticsRow(rowIndex);
		}

		/// <summary>
		/// Writes rows gate by gate, one per visible overlay parameter, so two gates and three
		/// visible parameters give six rows. Every row of the first gate is flagged as the input
		/// population when the input item is shown.
		/// </summary>
		private void UpdateComputeEngineOverlayStatisticsRowDefinitions(OverlayPlot plot)
		{
			var rowIndex = 0;
			var isInputGatePopulation = plot.ShowTheAllItem;
			var gates = GetStatisticsGates(plot, null);
			foreach (var gate in gates) {
				foreach (var parameter in plot.OverlayParameters) {
					if (parameter.IsVisible) {
						var row = GetNextOverlayStatisticsRow(rowIndex++);
						row.OverlayParameter = parameter;
						row.ShowColor = true;
						row.Fill = parameter.Fill;
						row.Stroke = parameter.Stroke;
						row.Name.Value = gate.Label;
						row.XParameter = parameter.AxisParameter;
						// Histogram overlays have only one axis, so any Y parameter left from an
						// earlier graphic type is cleared.
						if (plot.OverlayGraphicType != OverlayGraphicType.Histogram) {
							row.YParameter = parameter.AxisParameterY;
						} else {
							row.YParameter = null;
						}
						row.IsInputGate = isInputGatePopulation;
						row.StatisticsGate = gate;
						if (IsVisible) {
							row.AnalysisId = parameter.AnalysisId;
							row.UpdateComputeEngineDefinitions();
						}
					}
				}
				isInputGatePopulation = false;
			}
			DeleteExcessStatisticsRows(rowIndex);
		}

		private OverlayStatisticsRow GetNextOverlayStatisticsRow(int rowIndex)
		{
			while (rowIndex < Host.Rows.Count) {
				var row = Host.Rows[rowIndex] as OverlayStatisticsRow;
				if (row != null)
					return row;
				DeleteStatisticsRow(rowIndex);
			}
			return NewOverlayStatisticsRow();
		}

		private OverlayStatisticsRow NewOverlayStatisticsRow()
		{
			var result = new OverlayStatisticsRow(Host);
			Host.Rows.Add(result);
			return result;
		}

		/// <summary>
		/// One correlation row is kept per correlation analysis; values are refreshed only when the
		/// rows are visible.
		/// </summary>
		private void UpdateComputeEngineCorrelationStatisticsRowDefinitions(CorrelationPlot plot)
		{
			if (Host.IsExport) {
				plot.UpdateComputeEngineDefinitions();
			}
			var rowIndex = 0;
			for (var analysisIndex = 0; analysisIndex < plot.CorrelationAnalyses.Count; analysisIndex++) {
				var row = GetNextCorrelationStatisticsRow(rowIndex++);
				if (IsVisible) {
					row.UpdateValues();
				}
			}
			DeleteExcessStatisticsRows(rowIndex);
		}

		private CorrelationStatisticsRow GetNextCorrelationStatisticsRow(int rowIndex)
		{
			while (rowIndex < Host.Rows.Count) {
				var row = Host.Rows[rowIndex] as CorrelationStatisticsRow;
				if (row != null)
					return row;
				DeleteStatisticsRow(rowIndex);
			}
			return NewCorrelationStatisticsRow();
		}

		private CorrelationStatisticsRow NewCorrelationStatisticsRow()
		{
			var result = new CorrelationStatisticsRow(Host);
			Host.Rows.Add(result);
			return result;
		}

		/// <summary>
		/// The row is taken out of the host's list before it is disposed.
		/// </summary>
		private void DeleteStatisticsRow(int index)
		{
			var row = Host.Rows[index];
			Host.Rows.RemoveAt(index);
			row.Dispose();
		}

		#endregion Populate StatisticsHost.Rows.
	}
    
    #region TreeStatisticsRows.

    /// <summary>
    /// Represents one bin of a tree plot's parameter combinations.
    /// </summary>
    public class TreeStatisticsRow : PopulationStatisticsRow
    {
        private int _Bin;

        public TreeStatisticsRow(IStatisticsHost host) : base(host) { }

        #region Setup.

        public int Bin {
            get {
                return _Bin;
            }
            // Setting the same bin keeps the current values; a new bin clears them first so
            // figures from the old bin are not shown under it.
            set {
                if (_Bin == value)
                    return;
                ClearValues();
                _Bin = value;
            }
        }

        #endregion Setup.

        #region Overrides.

        public override void UpdateValues()
        {
        }

        #endregion Overrides.

        #region StatisticsRow overrides.

        internal override void UpdateRowProperties()
        {
            // Only a null count or a boxed int equal to zero is treated as empty when the host
            // hides empty rows.
            IsHidden = Host.HideEmptyRows && (Count.Value == null || Count.Value is int && ((int)Count.Value) == 0);
        }

        #endregion StatisticsRow overrides.
    }

    #endregion TreeStatisticsRows.
    /// <summary>
    /// Raised as PlotLayer's track-handle routed event; the layer and handle are required and every
    /// value is fixed at construction.
    /// </summary>
    public class TrackHandleRoutedEventArgs : RoutedEventArgs
	{
		public TrackHandleRoutedEventArgs(TrackEventType eventType, PlotLayer layer, PlotElementHandle handle, Point trackingPosition, Vector trackingOffset, bool hasMoved, int timestamp, System.Windows.Input.ModifierKeys keyPress = System.Windows.Input.ModifierKeys.None) : base(PlotLayer.TrackHandleEvent)
		{
			if (layer == null)
				throw new ArgumentNullException("layer");
			if (handle == null)
				throw new ArgumentNullException("handle");
			this.EventType = eventType;
			this.Layer = layer;
			this.Handle = handle;
			this.TrackingPosition = trackingPosition;
			this.TrackingOffset = trackingOffset;
			this.HasMoved = hasMoved;
			this.Timestamp = timestamp;
			this.KeyPress = keyPress;
		}

		public TrackEventType EventType { get; private set; }

		public PlotLayer Layer { get; private set; }

		public PlotElementHandle Handle { get; private set; }

		public Point TrackingPosition { get; private set; }

		/// <summary>
		/// Computed on each read by converting the logical tracking position through the handle to
		/// display coordinates.
		/// </summary>
		public Point Position { get { return Handle.LogicalToDisplay(TrackingPosition); } }

		public Vector TrackingOffset { get; private set; }

		public bool HasMoved { get; private set; }

		public int Timestamp { get; private set; }
		
		public System.Windows.Input.ModifierKeys KeyPress { get; private set; }
	}
}
