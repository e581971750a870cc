/*
 * A statistics table row for one gate, holding two GateStatisticsValues objects, one per axis, and
 * merging their errors, engine definitions and results into the row's cells. Changing GateId or
 * either axis parameter deletes the engine definitions, so UpdateComputeEngineDefinitions must run
 * again before UpdateValues can read fresh values. UpdateValues fills each cell through a column
 * visitor. It then adjusts the percentage cells for input, boolean and grandson gates, reading
 * grandparent percentages from the other rows of the same host. The colour swatch uses the gate's
 * colour when colour precedence is on, or the analysis default event colour for the ungated
 * population.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
namespace SELRODEX.Kaluza.Plot
{
	public class GateStatisticsRow : PopulationStatisticsRow
	{
		protected int? _GateId;

		private readonly GateStatisticsValues _XValues;

		private readonly GateStatisticsValues _YValues;

		public int? GateId
		{
			get
			{
				return _GateId;
			}
			set
			{
				int? gateId = _GateId;
				int? newGateId = value;
				// Equal only when both are null or both hold the same number; an unchanged id
				// keeps the existing engine definitions and values.
				if (gateId.GetValueOrDefault() == newGateId.GetValueOrDefault() && (gateId != null) == (newGateId != null))
				{
					return;
				}
				// Clearing before the new id is stored deletes the engine statistics that were
				// built on the old gate.
				ClearValues();
				_GateId = value;
			}
		}

		public bool IsInputGate
		{
			get;
			set;
		}

		public bool IsBooleanGate
		{
			get;
			set;
		}

		public bool IsGrandsonGate
		{
			get;
			set;
		}

		public int? GrandparentGateID
		{
			get;
			set;
		}

		public AxisParameter XParameter
		{
			get
			{
				return _XValues.Parameter;
			}
			set
			{
				_XValues.Parameter = value;
			}
		}

		public AxisParameter YParameter
		{
			get
			{
				return _YValues.Parameter;
			}
			set
			{
				_YValues.Parameter = value;
			}
		}

		public override bool HasErrors
		{
			get
			{
				return _XValues.HasErrors || _YValues.HasErrors;
			}
		}

		public override IEnumerable<KaluzaException> Errors
		{
			get
			{
				// When only one axis has errors its list is returned as is; a merged container is
				// built only when both axes have errors.
				if (!_XValues.HasErrors)
				{
					return _YValues.Errors;
				}
				if (!_YValues.HasErrors)
				{
					return _XValues.Errors;
				}
				PlotErrorContainer plotErrorContainer = new PlotErrorContainer();
				plotErrorContainer.Add(_XValues.Errors);
				plotErrorContainer.Add(_YValues.Errors);
				return plotErrorContainer.Errors;
			}
		}

		protected GateStatisticsValues XValues
		{
			get
			{
				return _XValues;
			}
		}

		protected GateStatisticsValues YValues
		{
			get
			{
				return _YValues;
			}
		}

		public GateStatisticsRow(IStatisticsHost host) : base(host)
		{
			// The true flag marks the X holder, which also computes population statistics such as
			// count and percentages; the Y holder only computes Y parameter statistics.
			_XValues = new GateStatisticsValues(this, true);
			_YValues = new GateStatisticsValues(this, false);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// The axis holders are released only on an explicit Dispose, as in the standard
			// dispose pattern.
			if (!disposing)
			{
				return;
			}
			_XValues.Dispose();
			_YValues.Dispose();
		}

		public virtual void UpdateComputeEngineDefinitions()
		{
			ComputeEngineDataManager.UpdateComputeEngineDefinitions(_XValues);
			ComputeEngineDataManager.UpdateComputeEngineDefinitions(_YValues);
		}

		/// <summary>
		/// Returns true when Fill or ShowColor changed. A gate found in the analysis gives its own
		/// colour only if colour precedence is enabled. If precedence is off, or if the id is
		/// neither a gate nor the ungated constant, the swatch is cleared and hidden.
		/// </summary>
		public virtual bool UpdateColor()
		{
			IComputeEngineGate gate = ComputedPlot.GetGate(AnalysisId, _GateId);
			if (gate != null)
			{
				if (gate.IsColorPrecedenceEnabled)
				{
					return UpdateColor(PlotUtilities.IntToColor(gate.Color));
				}
			}
			else if (_GateId.HasValue && _GateId.Value == ComputeEngineConstants.Ungated)
			{
				return UpdateColor(PlotUtilities.IntToColor(ComputedPlot.GetDefaultEventColor(AnalysisId)));
			}
			Fill = null;
			if (ShowColor)
			{
				ShowColor = false;
				return true;
			}
			return false;
		}

		public override void ClearValues()
		{
			// Both axes drop their engine statistics, which also resets their Values to the empty
			// set, before the base class clears the row.
			_XValues.DeleteComputeEngineDefinitions();
			_YValues.DeleteComputeEngineDefinitions();
			base.ClearValues();
		}

		public override void UpdateValues()
		{
			// The visitor reads both axes' current values; after each column accepts it, the cell
			// takes the visitor's Value and IsError.
			EvaluateStatisticsColumnVisitor evaluateStatisticsColumnVisitor = new EvaluateStatisticsColumnVisitor(this, _XValues.Values, _YValues.Values);
			foreach (StatisticsCell current in base.Cells)
			{
				current.Column.Accept(evaluateStatisticsColumnVisitor);
				current.Value = evaluateStatisticsColumnVisitor.Value;
				current.IsError = evaluateStatisticsColumnVisitor.IsError;
			}
			// For an input gate any non-zero % gated becomes 100 and the grandparent percentage
			// becomes NA; the grandparent calculation below is then skipped.
			if (IsInputGate)
			{
				NormalizePctGatedForInputGate();
				NormalizeGpPctGatedForInputGate();
			}
			if (IsBooleanGate)
			{
				// A boolean gate shows its % total as its % gated; Cells[3] is the same cell that
				// PctGated returns.
				PctGated.Value = PctTotal.Value;
				base.Cells[3].Value = PctTotal.Value;
			}
			if (base.Cells.Count > 0 && !IsInputGate)
			{
				CalculateGptPctGatedValue();
			}
			UpdateRowProperties();
		}

		internal override void UpdateRowProperties()
		{
			// Hidden when the host hides empty rows and the X values are missing, the count column
			// is off, or the count is zero.
			IsHidden = Host.HideEmptyRows && (_XValues.Values == null || !Host.ShowCount || !(_XValues.Values.Count > 0));
			IsGrandparentGate = false;
			// A row with the grandparent gate name is always hidden and flagged, so other rows can
			// find its percentage in CalculateGptPctGatedValue.
			if (base.Cells.Count > 0 && Name.Value.ToString() == PlotConstants.GrandparentGateName)
			{
				IsHidden = true;
				IsGrandparentGate = true;
			}
		}

		protected void NormalizePctGatedForInputGate()
		{
			// Error and NA cells are left alone, and a zero stays zero: 37.5 becomes 100 but 0
			// stays 0.
			if (PctGated.IsError || PctGated.IsNaValue)
			{
				return;
			}
			double? pctGated = PctGated.Value as double?;
			if (pctGated.HasValue && !DoubleUtilities.IsZero(pctGated.Value))
			{
				PctGated.Value = 100.0;
			}
		}

		protected void NormalizeGpPctGatedForInputGate()
		{
			if (GptPctGated.IsError || GptPctGated.IsNaValue)
			{
				return;
			}
			GptPctGated.Value = PlotConstants.NaValue;
		}

		/// <summary>
		/// Collects the GptPctGated of every grandparent row in the host, keyed by gate id, then
		/// rescales a grandson's own value as a percent of its grandparent's: 12 against 40 gives
		/// 12 / 40 * 100 = 30. Other non-grandparent rows get NA. Any non-grandparent result at or
		/// above 100 is capped to 100.
		/// </summary>
		protected void CalculateGptPctGatedValue()
		{
			if (GptPctGated.IsError || GptPctGated.IsNaValue)
			{
				return;
			}
			object value = this.GptPctGated.Value;
			Dictionary<int?, double?> grandparentPctGatedByGateId = new Dictionary<int?, double?>(Host.Rows.Count);
			grandparentPctGatedByGateId.Clear();
			foreach (StatisticsRow row in Host.Rows)
			{
				GateStatisticsRow gateStatisticsRow = row as GateStatisticsRow;
				if (gateStatisticsRow != null && gateStatisticsRow.IsGrandparentGate)
				{
					// A later grandparent row with the same gate id overwrites an earlier one.
					grandparentPctGatedByGateId[gateStatisticsRow.GateId] = new double?(gateStatisticsRow.GptPctGated.Value.ToDouble());
				}
			}
			if (this.IsGrandsonGate && !this.IsGrandparentGate)
			{
				double? grandsonPctGated = new double?(0.0);
				double? grandparentPctGated = new double?(0.0);
				// When no grandparent row has that id, the divisor keeps its initial 0.0.
				if (grandparentPctGatedByGateId.ContainsKey(this.GrandparentGateID))
				{
					grandparentPctGated = grandparentPctGatedByGateId[this.GrandparentGateID];
				}
				grandsonPctGated = (this.GptPctGated.Value as double?);
				// A cell value that is not a double makes the cell an error with no value.
				if (grandsonPctGated.HasValue && grandparentPctGated.HasValue)
				{
					GptPctGated.Value = grandsonPctGated.Value / grandparentPctGated.Value * 100.0;
				}
				else
				{
					GptPctGated.Value = null;
					GptPctGated.IsError = true;
				}
			}
			else if (!this.IsGrandparentGate)
			{
				GptPctGated.Value = PlotConstants.NaValue;
			}
			if (this.GptPctGated.Value.ToDouble() >= 100.0 && !this.IsGrandparentGate)
			{
				GptPctGated.Value = 100;
			}
		}

		/// <summary>
		/// Fill is replaced only when it is not a solid brush of the same colour; freezing makes
		/// the WPF brush immutable. Returns whether Fill or ShowColor changed.
		/// </summary>
		protected bool UpdateColor(Color color)
		{
			bool isChanged = false;
			SolidColorBrush fillBrush = Fill as SolidColorBrush;
			if (fillBrush == null || fillBrush.Color != color)
			{
				fillBrush = new SolidColorBrush(color);
				if (fillBrush.CanFreeze)
				{
					fillBrush.Freeze();
				}
				Fill = fillBrush;
				isChanged = true;
			}
			if (!ShowColor)
			{
				ShowColor = true;
				isChanged = true;
			}
			return isChanged;
		}
	}
}
