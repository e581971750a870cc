/*
 * Keeps the X and Y axes of a plot surface in step with an ordered list of axis parameters. Entry
 * 0 drives XAxis1 and entry 1 drives YAxis1. Adding or inserting a parameter subscribes to its
 * Changed event, and deleting it unsubscribes; when a parameter changes, its axis is rebuilt, its
 * label is refreshed and the plot is redrawn. UpdateParameterAxis picks one builder per scale. A
 * builder replaces the surface axis when it is the wrong type, then sets world limits from the
 * parameter's coefficients. UpdateComputeEngineDefinitions checks validity before pushing axis
 * settings and display-event settings to the compute-engine plot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
	public class ParameterPlot : SimpleComputedPlot
	{
		#region Fields

		private const string DuplicateAxisParameter = "Duplicate axis parameter!";
		private const string NotInParameterList = "Argument not in parameter list!";
		/// <summary>
		/// Position in this list is the axis index passed to every builder, so order matters.
		/// </summary>
		internal PlotParameterCollection<AxisParameter> Parameters;
		private readonly IList<AxisParameter> _AxisParameters;
		private DisplayEventInfo _DisplayEventInfo = null;

		#endregion


		#region Public Delegates

		public delegate void UpdateAutoGatePointsInUi(int datasetIndex, int iSize, int[] dataHeight);

		#endregion


		#region Constructor

		public ParameterPlot()
		{
			Parameters = new PlotParameterCollection<AxisParameter>();
			_AxisParameters = Parameters.AsReadOnly();
		}

		#endregion


		#region Public Properties

		public IList<AxisParameter> AxisParameters
		{
			get { return _AxisParameters; }
		}

		public DisplayEventInfo DisplayEventInfo
		{
			get { return _DisplayEventInfo; }
			set { _DisplayEventInfo = value; }
		}

		/// <summary>
		/// Null when there is no Parent or its X axis is not a LabeledAxis.
		/// </summary>
		internal LabeledAxis XAxis
		{
			get
			{
				if (Parent == null) return null;
				return Parent.XAxis1 as LabeledAxis;
			}
		}

		internal LabeledAxis YAxis
		{
			get
			{
				if (Parent == null) return null;
				return Parent.YAxis1 as LabeledAxis;
			}
		}

		#endregion


		#region Delegates

		public UpdateAutoGatePointsInUi UpdateFunction { get; set; }

		#endregion


		#region Public Methods

		public AxisParameter AddAxisParameter()
		{
			// Appends by passing the current Count to the virtual overload.
			return AddAxisParameter(Parameters.Count);
		}

		public bool RemoveAxisParameter()
		{
			// Targets the last entry; on an empty list this passes -1 to the overload.
			return RemoveAxisParameter(Parameters.Count - 1);
		}

		/// <summary>
		/// Throws on null or on a parameter not in the list, unlike DeleteAxisParameter, which just
		/// returns false.
		/// </summary>
		public bool RemoveAxisParameter(AxisParameter parameter)
		{
			if (parameter == null) throw new ArgumentNullException("parameter");
			var index = Parameters.IndexOf(parameter);
			if (index < 0) throw new ArgumentException(ParameterPlot.NotInParameterList, "parameter");
			return RemoveAxisParameter(index);
		}

		#endregion


		#region Internal Methods

		/// <summary>
		/// Chooses one axis builder for the parameter. A null parameter or an Unknown scale gives
		/// an empty linear axis. Linear splits three ways: time when IsTime is set and TimeStep is
		/// present, index-sort for GateId or Population, otherwise plain linear. A scale outside
		/// these cases throws NotSupportedException.
		/// </summary>
		internal static void UpdateParameterAxis(PlotSurface surface, int axisIndex, AxisParameter parameter)
		{
			if (parameter == null)
			{
				UpdateEmptyParameterAxis(surface, axisIndex);
				return;
			}
			switch (parameter.Scale ?? Core.Scale.Unknown)
			{
				case Core.Scale.Unknown:
					UpdateEmptyParameterAxis(surface, axisIndex);
					break;
				case Core.Scale.Linear:
					if (parameter.IsTime && parameter.TimeStep != null)
					{
						UpdateTimeParameterAxis(surface, axisIndex, parameter);
					}
					else if (parameter.SortType == SortIndexType.GateId ||
						parameter.SortType == SortIndexType.Population)
					{
						UpdateIndexSortParameterAxis(surface, axisIndex, parameter);
					}
					else
					{
						UpdateLinearParameterAxis(surface, axisIndex, parameter);
					}
					break;
				case Core.Scale.Logarithmic:
					UpdateLogarithmicParameterAxis(surface, axisIndex, parameter);
					break;
				case Core.Scale.Logicle:
					UpdateLogicleParameterAxis(surface, axisIndex, parameter);
					break;
				default:
					throw new NotSupportedException();
			}
		}


		#endregion


		#region Private Methods

		private void UpdateDisplayEventInfo(IComputeEnginePlot plot)
		{
			// Nothing is sent unless there is a plot and the display info has a non-zero Count and
			// a non-zero Percentage.
			if (plot == null) return;

			if (DisplayEventInfo == null) return;
			if (DisplayEventInfo.Count == 0) return;
			if (DisplayEventInfo.Percentage == 0) return;

			int displayType = (int)DisplayEventInfo.Type;
			int displayCount = DisplayEventInfo.Count;
			double displayPercentage = DisplayEventInfo.Percentage;
			plot.SetEventDisplayInfo(displayType, displayCount, displayPercentage);
		}

		#endregion


		#region Protected Methods

		public virtual AxisParameter AddAxisParameter(int index)
		{
			// The base class throws here, so only subclasses that override this method can add
			// parameters.
			throw new InvalidOperationException();
		}

		public virtual bool RemoveAxisParameter(int axis)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Rebuilds the axis on Parent, then refreshes its label, because the rebuild may have
		/// swapped in a new axis object.
		/// </summary>
		protected virtual void UpdateParameterAxis(int axisIndex)
		{
			var parameter = Parameters[axisIndex];
			UpdateParameterAxis(Parent, axisIndex, parameter);
			UpdateParameterName(axisIndex);
		}

		public override bool UpdateComputeEngineDefinitions()
		{
			// Validity starts as "every parameter is valid for this analysis"; an empty list
			// counts as valid.
			var valid = Parameters.All(parameter => parameter.IsValid(AnalysisId));
			// A missing input gate makes the result invalid and is shown on the title through
			// IsGateValid.
			if (!IsInputGateDefined)
			{
				if (Title != null) Title.IsGateValid = false;
				valid = false;
			}
			else
			{
				if (Title != null) Title.IsGateValid = true;
			}
			if (valid)
			{
				// The base definitions are only updated when everything checked so far is valid.
				if (!base.UpdateComputeEngineDefinitions()) valid = false;
			}
			var plot = Plot;
			for (int index = 0; index < Parameters.Count; index++)
			{
				// Axis settings reach the engine plot only when valid, but labels are refreshed
				// for every index either way.
				if (valid)
				{
					var parameter = Parameters[index];
					parameter.UpdateAxis(plot, index);
				}
				UpdateParameterName(index);
			}
			// Display-event settings are pushed whatever the validity result.
			UpdateDisplayEventInfo(plot);
			return valid;
		}

		internal void AppendAxisParameter(AxisParameter parameter)
		{
			InsertAxisParameter(Parameters.Count, parameter);
		}

		protected void InsertAxisParameter(int index, AxisParameter parameter)
		{
			if (parameter == null) throw new ArgumentNullException("parameter");
			if (Parameters.Contains(parameter))
				throw new ArgumentException(ParameterPlot.DuplicateAxisParameter, "parameter");
			// Subscribing right after the insert lets later edits to the parameter reach
			// AxisParameterChanged.
			Parameters.Insert(index, parameter);
			parameter.Changed += AxisParameterChanged;
			OnChanged();
		}

		internal bool DeleteAxisParameter(int axis)
		{
			// An out-of-range index returns false instead of throwing.
			if (axis < 0 || axis >= Parameters.Count) return false;
			var parameter = Parameters[axis];
			Parameters.RemoveAt(axis);
			// Unsubscribes so a removed parameter no longer triggers axis rebuilds.
			parameter.Changed -= AxisParameterChanged;
			OnChanged();
			return true;
		}

		/// <summary>
		/// When the current axis is not linear, a new LinearAxis takes its settings and its first
		/// label text. NaN limits then leave the axis with no world range.
		/// </summary>
		protected static void UpdateEmptyParameterAxis(PlotSurface surface, int axisIndex)
		{
			var axis = GetParameterAxis(surface, axisIndex);
			var linearAxis = axis as LinearAxis;
			if (linearAxis == null)
			{
				linearAxis = new LinearAxis();
				linearAxis.CopySettingsFrom(axis);
				SetParameterAxis(surface, axisIndex, linearAxis);
				var labeledAxis = axis as LabeledAxis;
				if (labeledAxis != null) linearAxis.Labels[0].Text = labeledAxis.Labels[0].Text;
			}
			linearAxis.Line.WorldMin = double.NaN;
			linearAxis.Line.WorldMax = double.NaN;
		}

		private static void UpdateLinearParameterAxis(PlotSurface surface, int axisIndex, AxisParameter parameter)
		{
			if (parameter == null) return;
			var axis = GetParameterAxis(surface, axisIndex);
			var linearAxis = axis as LinearAxis;
			// Same replacement pattern as the other builders: a new axis takes the old one's
			// settings and first label text, so the parameter name survives the swap.
			if (linearAxis == null)
			{
				linearAxis = new LinearAxis();
				linearAxis.CopySettingsFrom(axis);
				SetParameterAxis(surface, axisIndex, linearAxis);
				var labeledAxis = axis as LabeledAxis;
				if (labeledAxis != null) linearAxis.Labels[0].Text = labeledAxis.Labels[0].Text;
			}
			double normalization = 1;
			// Legacy and Astrios scale coefficients by Range/1024. For example, Range 4096 gives
			// normalization 4, so coefficients [1024, 0] give limits 0 to 256; other modes use the
			// raw coefficients.
			if (parameter.ModeType == ScaleModeType.Legacy || parameter.ModeType == ScaleModeType.Astrios)
				if (parameter.Range != null)
					normalization = parameter.Range.Value / 1024d;
			if (parameter.ModeType == ScaleModeType.Legacy)
			{
				linearAxis.Line.WorldMin = parameter.Coefficients[1] / normalization;
				if (parameter.Coefficients[0] == 0)
				{
					linearAxis.Line.WorldMax = linearAxis.Line.WorldMin;
				}
				else
				{
					linearAxis.Line.WorldMax = linearAxis.Line.WorldMin + parameter.Coefficients[0] / normalization;
				}
			}
			else
			{
				linearAxis.Line.WorldMin = parameter.Coefficients[1] / normalization;
				linearAxis.Line.WorldMax = linearAxis.Line.WorldMin + parameter.Coefficients[0] / normalization;
			}
		}

		private static void UpdateTimeParameterAxis(PlotSurface surface, int axisIndex, AxisParameter parameter)
		{

			// Coefficents[1] is the beggining time point of the region to compute by flow core
			// Coefficents[0] is the region length

			var axis = GetParameterAxis(surface, axisIndex);



			var linearAxis = axis as TimeAxis;
			if (linearAxis == null)
			{
				linearAxis = new TimeAxis();
				linearAxis.CopySettingsFrom(axis);
				SetParameterAxis(surface, axisIndex, linearAxis);
				var labeledAxis = axis as LabeledAxis;
				if (labeledAxis != null) linearAxis.Labels[0].Text = labeledAxis.Labels[0].Text;
			}

			// The Astrios flag comes from the measurement protocol's current mode, not from the
			// parameter's ModeType.
			linearAxis.Line.IsAstriosData = (parameter.Measurement.Protocol.CurrentMode == ScaleModeType.Astrios);

			linearAxis.Line.TimeScale = parameter.TimeScale;

			// Limits are first and last time points in seconds of steps. For example,
			// Coefficients[1]=100, Coefficients[0]=50 and TimeStep 0.01 give 1.0 to
			// (100+50-1)*0.01 = 1.49, rounded to 3 decimals.
			double timeStep = parameter.Coefficients[1] * parameter.TimeStep.Value;
			double timeMax = (parameter.Coefficients[1] + parameter.Coefficients[0] - 1) * parameter.TimeStep.Value;
			linearAxis.Line.WorldMin = Math.Round(timeStep, 3);
			linearAxis.Line.WorldMax = Math.Round(timeMax, 3);

			// Marks the line for re-measuring after its limits and time scale change.
			linearAxis.Line.InvalidateMeasure();

		}

		private static void UpdateLogarithmicParameterAxis(PlotSurface surface, int axisIndex, AxisParameter parameter)
		{
			var axis = GetParameterAxis(surface, axisIndex);
			var logAxis = axis as LogarithmicAxis;
			if (logAxis == null)
			{
				logAxis = new LogarithmicAxis();
				logAxis.CopySettingsFrom(axis);
				SetParameterAxis(surface, axisIndex, logAxis);
				var labeledAxis = axis as LabeledAxis;
				if (labeledAxis != null) logAxis.Labels[0].Text = labeledAxis.Labels[0].Text;
			}

			// Without a Range the log limits are left as they were.
			if (parameter.Range != null)
			{

				switch (parameter.ModeType)
				{
					case ScaleModeType.Legacy:
						logAxis.Line.WorldMin = PlotUtilities.WorldToLegacyForLog(parameter.Coefficients[2], parameter.Coefficients[1], parameter.Range.Value);
						logAxis.Line.WorldMax = PlotUtilities.WorldToLegacyForLog(parameter.Coefficients[0], parameter.Coefficients[1], parameter.Range.Value);
						break;

					case ScaleModeType.FullRange:
						// A non-positive lower coefficient falls back to Range divided by
						// 10^Coefficients[1]. For example, Range 262144 and 5 decades give
						// 2.62144.
						logAxis.Line.WorldMin = parameter.Coefficients[2] <= 0 ? parameter.Range.Value / Math.Pow(10, parameter.Coefficients[1]) : parameter.Coefficients[2];
						logAxis.Line.WorldMax = parameter.Coefficients[0];
						break;
					case ScaleModeType.Astrios:
						logAxis.Line.WorldMin = PlotUtilities.WorldToAstriosForLog(parameter.Coefficients[2], parameter.Coefficients[1], parameter.Range.Value);
						logAxis.Line.WorldMax = PlotUtilities.WorldToAstriosForLog(parameter.Coefficients[0], parameter.Coefficients[1], parameter.Range.Value);
						break;

				}

			}

		}

		private static void UpdateLogicleParameterAxis(PlotSurface surface, int axisIndex, AxisParameter parameter)
		{
			// An empty parameter leaves the existing axis untouched.
			if (parameter.IsEmptyParameter())
			{
				return;
			}

			var axis = GetParameterAxis(surface, axisIndex);
			var logicleAxis = axis as LogicleAxis;
			if (logicleAxis == null)
			{
				logicleAxis = new LogicleAxis();
				logicleAxis.CopySettingsFrom(axis);
				SetParameterAxis(surface, axisIndex, logicleAxis);
				var labeledAxis = axis as LabeledAxis;
				if (labeledAxis != null) logicleAxis.Labels[0].Text = labeledAxis.Labels[0].Text;
			}

			// The coefficients are read by position into the logicle line's settings.
			var negativeValue = parameter.Coefficients[4];
			var decades = parameter.Coefficients[1];
			var negativeWidth = parameter.Coefficients[2];
			var positiveValue = parameter.Coefficients[3];

			logicleAxis.Line.WorldMin = positiveValue;
			logicleAxis.Line.WorldMax = negativeValue;
			logicleAxis.Line.Decades = decades;
			logicleAxis.Line.NegativeWidth = negativeWidth;

			logicleAxis.Line.Mode = parameter.ModeType;
			// Range is copied only when set; otherwise the axis keeps its previous Range.
			if (parameter.Range != null) logicleAxis.Line.Range = parameter.Range.Value;

			if (parameter.Range != null)
			{
				// Legacy and Astrios convert the limits for that mode; in any other mode the raw
				// coefficient values set just above remain.
				switch (parameter.ModeType)
				{
					case ScaleModeType.Legacy:
						logicleAxis.Line.WorldMin = PlotUtilities.WorldToLegacy(positiveValue, parameter.Range.Value);
						logicleAxis.Line.WorldMax = PlotUtilities.WorldToLegacy(negativeValue, parameter.Range.Value);
						break;

					case ScaleModeType.Astrios:
						logicleAxis.Line.WorldMin = PlotUtilities.WorldToAstrios(positiveValue, parameter.Range.Value);
						logicleAxis.Line.WorldMax = PlotUtilities.WorldToAstrios(negativeValue, parameter.Range.Value);
						break;

				}
				logicleAxis.Line.UpdateWorldLimitsFromTransformCoefficients();		// to update the nondata region axis value, such as gate axis.
			}

		}

		private static void UpdateIndexSortParameterAxis(PlotSurface surface, int axisIndex, AxisParameter parameter)
		{
			var axis = GetParameterAxis(surface, axisIndex);
			var indexSortAxis = axis as IndexSortAxis;
			if (indexSortAxis == null)
			{
				indexSortAxis = new IndexSortAxis();
				indexSortAxis.CopySettingsFrom(axis);
				SetParameterAxis(surface, axisIndex, indexSortAxis);
				var labeledAxis = axis as LabeledAxis;
				if (labeledAxis != null) indexSortAxis.Labels[0].Text = labeledAxis.Labels[0].Text;
			}
			var line = indexSortAxis.Line;
			line.Type = parameter.SortType;
			double startValue = parameter.Coefficients[1];
			// The range runs from Coefficients[1] to Coefficients[1] + Coefficients[0], rounded to
			// whole numbers. Math.Round rounds halves to even, so a start of 2.5 becomes 2, and
			// 2.5 + 3 = 5.5 becomes 6.
			double endValue = parameter.Coefficients[1] + parameter.Coefficients[0];
			indexSortAxis.Line.WorldMin = Math.Round(startValue);
			indexSortAxis.Line.WorldMax = Math.Round(endValue);
		}

		internal ScaledAxis GetScaledParameterAxis(int index)
		{
			// Null when there is no Parent or the axis is not a ScaledAxis.
			return GetParameterAxis(Parent, index) as ScaledAxis;
		}

		protected static Axis GetParameterAxis(PlotSurface surface, int axisIndex)
		{
			// Only indexes 0 (X) and 1 (Y) exist. Any other index throws NotSupportedException,
			// even when surface is null.
			switch (axisIndex)
			{
				case 0:
					if (surface == null) return null;
					return surface.XAxis1;
				case 1:
					if (surface == null) return null;
					return surface.YAxis1;
				default:
					throw new NotSupportedException();
			}
		}

		protected static void SetParameterAxis(PlotSurface surface, int axisIndex, Axis axis)
		{
			// A null surface is silently ignored for valid indexes; any other index still throws.
			switch (axisIndex)
			{
				case 0:
					if (surface != null) surface.XAxis1 = axis;
					break;
				case 1:
					if (surface != null) surface.YAxis1 = axis;
					break;
				default:
					throw new NotSupportedException();
			}
		}

		protected void UpdateParameterName(int index)
		{
			var axis = GetScaledParameterAxis(index);
			if (axis == null) return;
			var label = axis.Labels[0];
			var parameter = Parameters[index];
			// A parameter with no Index shows the default label and is never marked as an error.
			if (parameter.Index == null)
			{
				label.Text = PlotConstants.DefaultParameterLabel;
				label.IsError = false;
			}
			else
			{
				label.Text = parameter.Label;
				// The label is flagged when the plot rejects the parameter's index.
				label.IsError = !IsValidParameterIndex(parameter.Index);
			}
		}

		#endregion


		#region Event Handlers

		private void AxisParameterChanged(object sender, EventArgs e)
		{
			var parameter = sender as AxisParameter;
			// Senders that are not AxisParameter instances, or are no longer in the list, are
			// ignored.
			if (parameter == null) return;
			var index = Parameters.IndexOf(parameter);
			if (index < 0) return;
			// The update order is: rebuild the axis and label, redraw the plot, then raise Changed
			// for listeners of this plot.
			UpdateParameterAxis(index);
			Invalidate();
			OnChanged();
		}

		#endregion
	}
}
