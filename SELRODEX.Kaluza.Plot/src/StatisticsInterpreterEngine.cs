/*
 * Turns requests for single statistics (mean, count, CV, median, percentages, absolute count and
 * others) into interpreter resources, and formats interpreter values as text. Each Create method
 * builds a display axis from the measurement and scale where a parameter is needed, then passes
 * two delegates to one shared factory: one switches on a single compute flag, and the other reads
 * the matching value back from the computed results. The factory picks the QC resource type for QC
 * sheet contexts and the formula-bound type otherwise. The Formula setter and the Create methods
 * together keep the HasResources flag, and the ToString overloads format through the current
 * formula's statistics plot.
 */
using System;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
namespace SELRODEX.Kaluza.Plot
{
	public class StatisticsInterpreterEngine : InterpreterEngine
	{
		/// <summary>
		/// Backing field for Formula; regular (non-QC) resources are handed this value when they
		/// are created.
		/// </summary>
		private IFormula _Formula;
		/// <summary>
		/// Set by the Create methods and cleared when Formula is replaced by a different object, so
		/// it reports whether resources exist for the current formula.
		/// </summary>
		private bool _HasResources;
		public QCIndexStatisticsParameter IndexStatisticsParameter
		{
			get;
			set;
		}
		public IFormula Formula
		{
			get
			{
				return this._Formula;
			}
			set
			{
				// Assigning the same instance again is a no-op and keeps HasResources as it was;
				// only a different reference clears it.
				if (object.ReferenceEquals(this._Formula, value))
				{
					return;
				}
				this._Formula = value;
				this._HasResources = false;
			}
		}
		public bool HasResources
		{
			get
			{
				return this._HasResources;
			}
		}
		public override InterpreterResource<double> CreateArithmeticMeanStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
		{
			// Throws if the measurement is null or invalid, so no resource is created or flagged
			// for a bad parameter.
			AxisParameter axisParameter = StatisticsInterpreterEngine.GetDisplayAxisParameter(data, measurement, scale);
			// The first delegate turns on only the arithmetic-mean computation; the second reads
			// that one value back from the results.
			InterpreterResource<double> interpreterResource = this.CreateInterpreterResource<double>(context, data, gate, axisParameter, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeArithmeticMean = true;
			}, (IComputeEngineStatisticsValues values) => values.ArithmeticMean);
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<int> CreateCountStat(InterpreterContext context, Gate gate, DataSetRef data)
		{
			// Count works on the gate alone, so no display axis is passed.
			InterpreterResource<int> interpreterResource = this.CreateInterpreterResource<int>(context, data, gate, null, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeCount = true;
			}, (IComputeEngineStatisticsValues statistics) => statistics.Count);
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<AbsValue> CreateAbsCntStat(InterpreterContext context, Gate gate, DataSetRef data)
		{
			// An absolute count is produced only when the data set has a setting and the branch
			// for its mode can be satisfied. Every other path falls through to return null.
			bool hasAbsoluteCountSetting = data.DataSet.ACSetting != null;
			if (hasAbsoluteCountSetting)
			{
				// Any calibration mode other than Factor is handled as volume mode.
				bool isVolumeMode = data.DataSet.ACSetting.CalMode != ABSCalMode.Factor;
				if (isVolumeMode)
				{
					// The nullable volume is copied into a local so the delegate below can read
					// its value when statistics are set up.
					float? volumn = data.DataSet.ACSetting.VolumnSetting.Volumn;
					bool hasVolume = volumn.HasValue;
					// With no volume set, no resource is built and the method drops to the null
					// return at the end.
					if (hasVolume)
					{
						InterpreterResource<AbsValue> interpreterResource = this.CreateInterpreterResource<AbsValue>(context, data, gate, null, delegate(IComputeEngineStatistics statistics)
						{
							statistics.SetComputeAbsCnt(true, volumn.Value);
						}, (IComputeEngineStatisticsValues values) => new AbsValue(values.AbsCnt));
						this._HasResources = true;
						return interpreterResource;
					}
				}
				else
				{
					// Factor mode needs both the overall setting check and a factor that
					// IsInvalidFactor accepts.
					bool isFactorSettingValid = data.DataSet.ACSetting.AbsoluteCountSettingIsValid() && !data.DataSet.ACSetting.IsInvalidFactor(data.DataSet.ACSetting.FactorSetting.ACFactor);
					if (isFactorSettingValid)
					{
						// The bead gate id and the factor are copied into locals before the
						// delegate captures them.
						int iBeadsStatsGateApplicationId = data.DataSet.ACSetting.FactorSetting.BeadsGateEngineId;
						float fAbsCntFactor = data.DataSet.ACSetting.FactorSetting.ACFactor;
						InterpreterResource<AbsValue> interpreterResource = this.CreateInterpreterResource<AbsValue>(context, data, gate, null, delegate(IComputeEngineStatistics statistics)
						{
							statistics.SetComputeAbsCnt(true, fAbsCntFactor, iBeadsStatsGateApplicationId);
						}, (IComputeEngineStatisticsValues values) => new AbsValue(values.AbsCnt));
						this._HasResources = true;
						return interpreterResource;
					}
				}
			}
			// The flag is cleared here even if an earlier Create call had set it, so HasResources
			// afterwards reflects this failed request.
			this._HasResources = false;
			return null;
		}
		public override InterpreterResource<double> CreateCvStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
		{
			AxisParameter axisParameter = StatisticsInterpreterEngine.GetDisplayAxisParameter(data, measurement, scale);
			InterpreterResource<double> interpreterResource = this.CreateInterpreterResource<double>(context, data, gate, axisParameter, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeCv = true;
			}, (IComputeEngineStatisticsValues values) => values.Cv);
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<double> CreateGeometricMeanStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
		{
			AxisParameter axisParameter = StatisticsInterpreterEngine.GetDisplayAxisParameter(data, measurement, scale);
			InterpreterResource<double> interpreterResource = this.CreateInterpreterResource<double>(context, data, gate, axisParameter, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeGeometricMean = true;
			}, (IComputeEngineStatisticsValues values) => values.GeometricMean);
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<double> CreateHpcvStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
		{
			AxisParameter axisParameter = StatisticsInterpreterEngine.GetDisplayAxisParameter(data, measurement, scale);
			InterpreterResource<double> interpreterResource = this.CreateInterpreterResource<double>(context, data, gate, axisParameter, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeHpcv = true;
			}, (IComputeEngineStatisticsValues values) => values.Hpcv);
			this._HasResources = true;
			return interpreterResource;
		}
		/// <summary>
		/// Shared factory behind every Create method. displayAxisParameter is null for gate-only
		/// statistics (count and percentages), and the two delegates decide which statistic is
		/// computed and how its value is read.
		/// </summary>
		private InterpreterResource<T> CreateInterpreterResource<T>(InterpreterContext context, DataSetRef dataSetRef, Gate gate, AxisParameter displayAxisParameter, Action<IComputeEngineStatistics> setComputeStatistic, Func<IComputeEngineStatisticsValues, T> valueReader)
		{
			// QC sheet items get a resource that does not take the Formula. Every other context
			// gets one bound to the current Formula.
			QCSheetItemContext qCSheetItemContext = context as QCSheetItemContext;
			bool isQCSheetItem = qCSheetItemContext != null;
			InterpreterResource<T> result;
			if (isQCSheetItem)
			{
				result = new QCStatisticsInterpreterResource<T>(dataSetRef, gate, displayAxisParameter, setComputeStatistic, valueReader);
			}
			else
			{
				result = new StatisticsInterpreterResource<T>(this.Formula, dataSetRef, gate, displayAxisParameter, setComputeStatistic, valueReader);
			}
			return result;
		}
		public override InterpreterResource<double> CreateMaxStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
		{
			AxisParameter axisParameter = StatisticsInterpreterEngine.GetDisplayAxisParameter(data, measurement, scale);
			InterpreterResource<double> interpreterResource = this.CreateInterpreterResource<double>(context, data, gate, axisParameter, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeMax = true;
			}, (IComputeEngineStatisticsValues values) => values.Max);
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<double> CreateMedianStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
		{
			AxisParameter axisParameter = StatisticsInterpreterEngine.GetDisplayAxisParameter(data, measurement, scale);
			InterpreterResource<double> interpreterResource = this.CreateInterpreterResource<double>(context, data, gate, axisParameter, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeMedian = true;
			}, (IComputeEngineStatisticsValues values) => values.Median);
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<double> CreateMedianBinStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
		{
			AxisParameter axisParameter = StatisticsInterpreterEngine.GetDisplayAxisParameter(data, measurement, scale);
			InterpreterResource<double> interpreterResource = this.CreateInterpreterResource<double>(context, data, gate, axisParameter, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeMedianBin = true;
			}, (IComputeEngineStatisticsValues values) => values.MedianBin);
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<double> CreateMinStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
		{
			AxisParameter axisParameter = StatisticsInterpreterEngine.GetDisplayAxisParameter(data, measurement, scale);
			InterpreterResource<double> interpreterResource = this.CreateInterpreterResource<double>(context, data, gate, axisParameter, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeMin = true;
			}, (IComputeEngineStatisticsValues values) => values.Min);
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<double> CreateModeStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
		{
			AxisParameter axisParameter = StatisticsInterpreterEngine.GetDisplayAxisParameter(data, measurement, scale);
			InterpreterResource<double> interpreterResource = this.CreateInterpreterResource<double>(context, data, gate, axisParameter, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeMode = true;
			}, (IComputeEngineStatisticsValues values) => values.Mode);
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<Percent> CreatePctGatedStat(InterpreterContext context, Gate gate, DataSetRef data)
		{
			// Gate-only statistic, so no measurement or axis is involved.
			InterpreterResource<Percent> interpreterResource = this.CreateInterpreterResource<Percent>(context, data, gate, null, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputePctGated = true;
			}, (IComputeEngineStatisticsValues stat) => new Percent(stat.PctGated / 100.0));
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<Percent> CreatePctTotalStat(InterpreterContext context, Gate gate, DataSetRef data)
		{
			InterpreterResource<Percent> interpreterResource = this.CreateInterpreterResource<Percent>(context, data, gate, null, delegate(IComputeEngineStatistics statistics)
			{
				// Same scaling as the gated percentage: a total of 50.0 becomes Percent(0.5).
				statistics.ComputePctTotal = true;
			}, (IComputeEngineStatisticsValues stat) => new Percent(stat.PctTotal / 100.0));
			this._HasResources = true;
			return interpreterResource;
		}
		public override InterpreterResource<double> CreateStdevStat(InterpreterContext context, Gate gate, Measurement measurement, Scale scale, DataSetRef data)
		{
			AxisParameter axisParameter = StatisticsInterpreterEngine.GetDisplayAxisParameter(data, measurement, scale);
			InterpreterResource<double> interpreterResource = this.CreateInterpreterResource<double>(context, data, gate, axisParameter, delegate(IComputeEngineStatistics statistics)
			{
				statistics.ComputeStdDev = true;
			}, (IComputeEngineStatisticsValues values) => values.StdDev);
			this._HasResources = true;
			return interpreterResource;
		}
		public override string GetKeywordDescription(string keyword)
		{
			string result;
			// Unknown keywords are returned unchanged, so the caller always gets a non-null string
			// when it passes a non-null keyword.
			if (!KeywordDescriptions.Descriptions.Contains(keyword))
			{
				result = keyword;
			}
			else
			{
				result = KeywordDescriptions.Descriptions[keyword];
			}
			return result;
		}
		/// <summary>
		/// Intentionally empty override: this engine does nothing per executed step.
		/// </summary>
		public override void StepExecuted(string phase, string name, object[] args, object result)
		{
		}
		public override string ToString(double value)
		{
			// With no formula, host stays null and the formatter is called without a statistics
			// plot.
			IStatisticsHost host = null;
			bool hasFormula = this.Formula != null;
			if (hasFormula)
			{
				// Formula.Plot must be non-null whenever a formula is set, or this line throws.
				host = this.Formula.Plot.StatisticsPlot;
			}
			return StatisticsFormatProviders.FormatFractionalNumber(host, value, false);
		}
		/// <summary>
		/// Whole-number values such as counts use the whole-number formatter with the same host
		/// lookup.
		/// </summary>
		public override string ToString(int value)
		{
			IStatisticsHost host = null;
			bool hasFormula = this.Formula != null;
			if (hasFormula)
			{
				host = this.Formula.Plot.StatisticsPlot;
			}
			return StatisticsFormatProviders.FormatWholeNumber(host, value, false);
		}
		public override string ToString(InterpreterError value)
		{
			// Every interpreter error is shown as the same fixed text, whatever the error holds.
			return PlotConstants.ErrorValue;
		}
		/// <summary>
		/// Percent values are fractions such as 0.25, as built by the percentage readers above, and
		/// are formatted through the same host lookup.
		/// </summary>
		public override string ToString(Percent value)
		{
			IStatisticsHost host = null;
			bool hasFormula = this.Formula != null;
			if (hasFormula)
			{
				host = this.Formula.Plot.StatisticsPlot;
			}
			return StatisticsFormatProviders.FormatPercentValue(host, value, false);
		}
		/// <summary>
		/// Strings pass through unchanged.
		/// </summary>
		public override string ToString(string value)
		{
			return value;
		}
		/// <summary>
		/// Builds the axis description used by statistics that work on one measurement: index,
		/// range, scale, time flag and time step come from the measurement, and the scale-specific
		/// coefficients are filled in afterwards.
		/// </summary>
		private static AxisParameter GetDisplayAxisParameter(DataSetRef data, Measurement measurement, Scale scale)
		{
			bool isMeasurementMissing = measurement == null;
			if (isMeasurementMissing)
			{
				throw new ArgumentNullException("measurement");
			}
			bool isMeasurementInvalid = !measurement.IsValid;
			if (isMeasurementInvalid)
			{
				// The data set index is zero-based, so it is reported one-based: index 0 appears
				// as data set 1 in the message.
				throw new KaluzaException(PlotMessages.GetUndefinedFormulaParameterError(measurement.Name, data.Index + 1));
			}
			AxisParameter axisParameter = new AxisParameter();
			axisParameter.Index = new int?(measurement.ID);
			axisParameter.Range = new double?(measurement.Range);
			axisParameter.Measurement = measurement;
			axisParameter.Scale = new Scale?(scale);
			axisParameter.IsTime = measurement.MeasurementType == SignalMeasurement.Time;
			// Passing false to this call controls how the time step is obtained; the result is
			// copied onto the axis as is.
			axisParameter.TimeStep = measurement.GetOrCalculateTimeStepForDataSet(false);
			StatisticsInterpreterEngine.CopyCoefficitentsFromMeasurement(axisParameter, measurement, scale);
			return axisParameter;
		}
		/// <summary>
		/// Fills the Coefficients slots by scale. Linear uses two slots, Log uses three and Logicle
		/// uses five. Any other scale leaves the coefficients untouched.
		/// </summary>
		private static void CopyCoefficitentsFromMeasurement(AxisParameter axisParameter, Measurement measurement, Scale scale)
		{
			bool isLinear = scale == Scale.Linear;
			if (isLinear)
			{
				// Linear stores span then offset. Min 0 and Max 1024 give Coefficients[0] = 1024
				// and Coefficients[1] = 0.
				axisParameter.Coefficients[0] = measurement.ScaleCoefficients[Scale.Linear].Max - measurement.ScaleCoefficients[Scale.Linear].Min;
				axisParameter.Coefficients[1] = measurement.ScaleCoefficients[Scale.Linear].Min;
			}
			else
			{
				bool isLog = scale == Scale.Log;
				if (isLog)
				{
					// Log stores Max, then Decades from the log-specific coefficients type, then
					// Min. Max and Min are read from the same ScaleCoefficients entry as Decades.
					axisParameter.Coefficients[0] = measurement.ScaleCoefficients[Scale.Log].Max;
					LogarithmicScaleCoefficients logarithmicScaleCoefficients = measurement.ScaleCoefficients[Scale.Log] as LogarithmicScaleCoefficients;
					axisParameter.Coefficients[1] = logarithmicScaleCoefficients.Decades;
					axisParameter.Coefficients[2] = measurement.ScaleCoefficients[Scale.Log].Min;
				}
				else
				{
					bool isLogicle = scale == Scale.Logicle;
					if (isLogicle)
					{
						LogicleScaleCoefficients logicleScaleCoefficients = measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
						// Logicle stores the measurement range first, then decades, width, min and
						// max from the logicle-specific coefficients.
						axisParameter.Coefficients[0] = measurement.Range;
						axisParameter.Coefficients[1] = logicleScaleCoefficients.Decades;
						axisParameter.Coefficients[2] = logicleScaleCoefficients.Width;
						axisParameter.Coefficients[3] = logicleScaleCoefficients.Min;
						axisParameter.Coefficients[4] = logicleScaleCoefficients.Max;
					}
				}
			}
		}
	}
}
