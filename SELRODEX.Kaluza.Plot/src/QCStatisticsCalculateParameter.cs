/*
 * Computes one quality-control value for one dataset. A custom index is evaluated as a formula,
 * and its result is stored on the index. Otherwise a compute-engine statistics object is set up
 * with a base gate, the statistic to compute, an axis parameter, a unit scale and a display
 * transformation, and its values are then fetched synchronously. UpdateStatisticsDefinition
 * creates or reconfigures the engine statistics, ComputeStatisticsValue fills Values or the custom
 * Result, and GetValue reads the chosen number back rounded to two decimals. The engine statistics
 * are found through the pair _AnalysisId and _StatisticsId, and DisposeStatistics removes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Parâmetro utilizado para calcular os estatisticos
	/// </summary>
	public class QCStatisticsCalculateParameter
	{
		/// <summary>
		/// Null until UpdateStatisticsDefinition creates engine statistics, and reset to null once
		/// DeleteComputeEngineStatistics removes them.
		/// </summary>
		private int? _StatisticsId;
		private int? _AnalysisId;
		private QCIndex _EvaluateIndex;
		private Protocol _Protocol;
		private readonly PlotErrorContainer _ErrorContainer;

		/// <summary>
		/// ID da análise em que o calculo será executado.
		/// </summary>
		public int? AnalysisId
		{
			get { return _AnalysisId; }
			set { _AnalysisId = value; }
		}

		/// <summary>
		/// indice
		/// </summary>
		public QCIndex EvaluateIndex
		{
			get { return _EvaluateIndex; }
			set { _EvaluateIndex = value; }
		}

		/// <summary>
		/// Referência do dataset
		/// </summary>
		public DataSetRef DatasetRef { get; private set; }

		/// <summary>
		/// Plot Error Container
		/// </summary>
		public PlotErrorContainer ErrorContainer
		{
			get { return _ErrorContainer; }
		}

		private IComputeEngineStatisticsValues _Values;
		/// <summary>
		/// Valores atuais das estatisticas definidas para este panel.
		/// </summary>
		public IComputeEngineStatisticsValues Values {
			get { return _Values; }
			set { _Values = value; }
		}

		/// <summary>
		/// Construtor da classe.
		/// </summary>
		/// <param name="datasetRef"></param>
		/// <param name="protocol"></param>
		public QCStatisticsCalculateParameter(DataSetRef datasetRef, QCIndex qcIndex, Model.Protocol protocol)
		{
			// Values starts as the shared empty values rather than null.
			_Values = ComputeEngineConstants.EmptyStatisticsValues;
			DatasetRef = datasetRef;
			// The analysis id comes from the dataset's engine id, so the statistics are created in
			// that dataset's analysis.
			_AnalysisId = DatasetRef.DataSet.EngineID;
			EvaluateIndex = qcIndex;
			_Protocol = protocol;
			_ErrorContainer = new PlotErrorContainer();
		}

		/// <summary>
		/// retorna o valor do indice de qualidade
		/// </summary>
		/// <returns></returns>
		public double GetValue()
		{
			double value = double.NaN;

			// A null Values gives NaN even when a custom index has a Result.
			if (_Values == null)
				return value;

			// A custom index takes precedence, and its Result comes from ComputeStatisticsValue. A
			// StatisticIndex not listed below leaves NaN.
			if (EvaluateIndex.IndexType.CustomQcIndex != null)
				value = EvaluateIndex.IndexType.CustomQcIndex.Result;
			else
				switch (EvaluateIndex.IndexType.StatisticIndex)
				{
					case StatisticsQCIndex.Count:
						// A negative count is reported as NaN rather than as a number.
						value = (_Values.Count < 0) ? double.NaN : _Values.Count;
						break;
					case StatisticsQCIndex.PctTotal:
						value = _Values.PctTotal;
						break;
					case StatisticsQCIndex.PctGated:
						value = _Values.PctGated;
						break;
					case StatisticsQCIndex.ArithmeticMean:
						value = _Values.ArithmeticMean;
						break;
					case StatisticsQCIndex.Max:
						value = _Values.Max;
						break;
					case StatisticsQCIndex.Mode:
						value = _Values.Mode;
						break;
					case StatisticsQCIndex.Min:
						value = _Values.Min;
						break;
					case StatisticsQCIndex.Median:
						value = _Values.Median;
						break;
					case StatisticsQCIndex.StdDev:
						value = _Values.StdDev;
						break;
					case StatisticsQCIndex.Cv:
						value = _Values.Cv;
						break;
					case StatisticsQCIndex.Hpcv:
						value = _Values.Hpcv;
						break;
					case StatisticsQCIndex.GeometricMean:
						value = _Values.GeometricMean;
						break;
				}

			// NaN stays NaN; for example 3.14159 becomes 3.14.
			return Math.Round(value, 2);
		}

		private IComputeEngineStatistics Statistics
		{
			// The statistics are looked up again through ComputedPlot on every access instead of
			// being cached here.
			get { return ComputedPlot.GetStatistics(_AnalysisId, _StatisticsId); }
		}


		/// <summary>
		/// Verifica se o parametro possui o input gate selecionado.
		/// </summary>
		public bool HasInputGate
		{
			get { return EvaluateIndex.InputGateName != null; }
		}
		
		private void DeleteComputeEngineStatistics() {
			var stats = Statistics;

			// Does nothing when no engine statistics exist for the current ids.
			if (stats == null)
				return;

			ComputedPlot.DeleteStatistics(_AnalysisId, _StatisticsId);

			_StatisticsId = null;
		}

		/// <summary>
		/// Atualiza os parâmetros para executar o calculo estatistico.
		/// </summary>
		public void UpdateStatisticsDefinition()
		{
			var index = EvaluateIndex;

			// Hardware indexes use no engine statistics, so nothing is created for them.
			if (index.IndexType.IsHardwareIndex) return;

			var stats = Statistics;

			// Creates the statistics on first use and remembers their id. If creation returns
			// null, nothing is configured.
			if (stats == null) {
				stats = ComputedPlot.CreateStatistics(_AnalysisId);

				if (stats == null)
					return;

				_StatisticsId = stats.Id;
			}

			var baseGate = index.InputGateName;

			if (baseGate != null) {
				var gate = _Protocol.Gates.AllGates.SingleOrDefault(g => g.Name == baseGate);

				// An input gate that is unknown in the protocol or has no engine id causes the
				// statistics just found or created to be deleted, and configuration stops.
				if (gate == null || gate.EngineID == null) {
					ComputedPlot.DeleteStatistics(_AnalysisId, stats.Id);
					return;
				}

				stats.SetBaseGate(gate.EngineID.Value);
			} else {
				stats.SetBaseGate(-1);
			}

			var statisticIndex = index.IndexType.StatisticIndex;
			// Only the flag for the selected statistic is true, which clears any flag left over
			// from a previous index.
			stats.ComputeCount = statisticIndex == StatisticsQCIndex.Count;
			stats.ComputePctTotal = statisticIndex == StatisticsQCIndex.PctTotal;
			stats.ComputePctGated = statisticIndex == StatisticsQCIndex.PctGated;
			stats.ComputeMax = statisticIndex == StatisticsQCIndex.Max;
			stats.ComputeArithmeticMean = statisticIndex == StatisticsQCIndex.ArithmeticMean;
			stats.ComputeMode = statisticIndex == StatisticsQCIndex.Mode;
			stats.ComputeMin = statisticIndex == StatisticsQCIndex.Min;
			stats.ComputeMedian = statisticIndex == StatisticsQCIndex.Median;
			stats.ComputeStdDev = statisticIndex == StatisticsQCIndex.StdDev;
			stats.ComputeCv = statisticIndex == StatisticsQCIndex.Cv;
			stats.ComputeHpcv = statisticIndex == StatisticsQCIndex.Hpcv;
			stats.ComputeGeometricMean = statisticIndex == StatisticsQCIndex.GeometricMean;
		}

		/// <summary>
		/// Turns an interpreter result into a double. An InterpreterError gives NaN and null gives
		/// 0. Double, int, Percent and AbsValue results are unwrapped, and an AbsValue with no
		/// value gives 0. A string goes through double.Parse, and one that fails to parse, or any
		/// other type, gives 0.
		/// </summary>
		private double FormulaResult(object result)
		{
			var calculatedValue = 0.0;

			if (result as InterpreterError != null)
			{
				calculatedValue = double.NaN;
				return calculatedValue;
			}

			if (result == null)
			{
				return 0;
			}

			if (result is double)
			{
				calculatedValue = (double)result;
			}
			else if (result is int)
			{
				calculatedValue = (int)result;
			}
			else if (result is Percent)
			{
				calculatedValue = ((Percent)result).Value;
			}
			else if (result is AbsValue)
			{
				calculatedValue = ((AbsValue)result).Value ?? 0L;
			}
			else if (result is string)
			{
				try
				{
					calculatedValue = double.Parse(result as string);
				}
				catch (Exception)
				{
				}
			}

			return calculatedValue;
		}

		/// <summary>
		/// Calcula os valores das estatisticas para o dataset.
		/// </summary>
		/// <param name="datasetRef"></param>
		public void ComputeStatisticsValue(DataSetRef datasetRef)
		{
			try
			{
				var qcIndex = EvaluateIndex;
				var protocol = _Protocol;

				if (qcIndex.IndexType.CustomQcIndex != null)
				{
					var expression = qcIndex.IndexType.CustomQcIndex.Expression;
					// Every standalone word "all" in the expression is replaced by the one-based dataset number,
					// so dataset index 2 turns "all" into "3".
					expression = Regex.Replace(expression, @"\ball\b", (datasetRef.Index + 1).ToString());

					var context = new QCSheetItemContext(protocol);
					var engine = new StatisticsInterpreterEngine();
					using (var evaluator = new Interpreter(expression, context, engine))
					{
						evaluator.Prepare();

						qcIndex.IndexType.CustomQcIndex.Result = FormulaResult(evaluator.Evaluate());

						// Results outside the range from Constants.MinimumParamenterValue to
						// Constants.MaximumParamenterValue are replaced by NaN.
						if (qcIndex.IndexType.CustomQcIndex.Result > Constants.MaximumParamenterValue 
							|| qcIndex.IndexType.CustomQcIndex.Result < Constants.MinimumParamenterValue)
						{
							qcIndex.IndexType.CustomQcIndex.Result = double.NaN;
						}
					}
					// The custom path leaves Values unchanged.
					return;
				}

				// Statistics that IsParameterStatistic rejects are read as they are, with no axis
				// setup and no conversion.
				if (!QCIndexType.IsParameterStatistic(qcIndex.IndexType.StatisticIndex)) {
					_Values = GetValues();
					return;
				}

				var stats = Statistics;

				if (stats == null) {
					_Values = ComputeEngineConstants.EmptyStatisticsValues;
					return;
				}

				var measureName = qcIndex.ParameterName;
				var parameterScale = qcIndex.ParameterScale;

				// First throws when no dataset has this analysis id or no measurement has the
				// parameter name, and the catch below then handles the exception.
				var dataset = protocol.DataSetRefs.First(d => d.DataSet.EngineID == _AnalysisId).DataSet;

				var measurement = dataset.Owner.Protocol.Measurements.First(m => Invariant.Compare(m.Name, measureName) == 0);

				stats.Axes[0].SetParameter(measurement.ID);

				var thumbIntervalValue = measurement.GetOrCalculateTimeStepForDataSet();

				// For a Time measurement with a known time step, that step becomes the unit scale;
				// otherwise the scale is 1.
				var scaleFactor = measurement.MeasurementType == SignalMeasurement.Time && thumbIntervalValue.HasValue ? thumbIntervalValue.Value : 1;

				stats.Axes[0].SetUnitScale(scaleFactor);

				if (parameterScale == Scale.Linear) { 
					var range = measurement.Range;
					// The factor maps the measurement range onto 1024 display units; for example,
					// a range of 262144 gives 0.00390625, with offset 0.
					var factor = 1024.0 / range;
					var offset = (double)0;
					stats.SetDisplayTransformation(ComputeEngineTransformationType.Linear, new[] { factor, offset }, range);
				}
				else if (parameterScale == Scale.Logarithmic) {
					var range = measurement.Range;
					var scaleCoeffs = measurement.ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
					var decades = scaleCoeffs.Decades;

					// transformFactor equals 10^decades / range, so range 262144 with 4 decades
					// gives about 0.0381, and displayScaleFactor gives 256 display units per
					// decade.
					var transformFactor = 1 / (range / Math.Pow(10, decades));
					var displayScaleFactor = 1024.0 / decades;

					stats.SetDisplayTransformation(ComputeEngineTransformationType.Logarithmic, new[] { transformFactor, displayScaleFactor, decades }, range);
				} 

				else if (parameterScale == Scale.Logicle) {
					var range = measurement.Range;
					var scaleCoeffs = measurement.ScaleCoefficients[Scale.Logicle] as LogicleScaleCoefficients;
					// Any scale other than these three sets no display transformation.
					stats.SetDisplayTransformation(ComputeEngineTransformationType.Logicle, new[] { scaleCoeffs.Width, scaleCoeffs.Decades, range, scaleCoeffs.Min, scaleCoeffs.Max }, range);
				}

				var values = GetValues();

				var axisParameter = new AxisParameter
				{
					Index = measurement.ID, 
					Range = measurement.Range, 
					Scale = parameterScale, 
					Measurement = measurement
				};

				// The converter wraps the raw values together with the axis information, and after
				// ConvertValues it serves as Values.
				var converter = new StatisticsValueConverter(values, axisParameter);
				converter.ConvertValues();

				_Values = converter;
			}
			catch (Exception ex)
			{
				// Exceptions with no Kaluza equivalent are rethrown wrapped. The rest are stored
				// in ErrorContainer, and Values keeps its previous contents.
				var exception = KaluzaException.GetKaluzaExceptionFromGenericException(ex);

				if (exception == null)
				{
					throw new TargetInvocationException(ex);
				}
				_ErrorContainer.Add(new List<KaluzaException> { exception });
			}
		}

		/// <summary>
		/// Limpa os dados da estatistica atual.
		/// </summary>
		public void DisposeStatistics()
		{
			DeleteComputeEngineStatistics();
		}

		private IComputeEngineStatisticsValues GetValues()
		{
			// Each access to Statistics asks ComputedPlot again, and here that happens twice.
			if (Statistics == null)
			{
				return ComputeEngineConstants.EmptyStatisticsValues;
			}

			var proxy = new StatisticsValuesProxy(Statistics);
			var values = proxy.Values;
			if (proxy.GetError() != null)
			{
				// An error reported by the engine is thrown here so that the catch in
				// ComputeStatisticsValue records it.
				throw (proxy.GetError());
			}
			return values;
		}

		/// <summary>
		/// Turns the engine's asynchronous GetDataAsync request into a blocking read.
		/// </summary>
		private class StatisticsValuesProxy
		{
			private readonly IComputeEngineStatistics _Statistics;
			private IComputeEngineStatisticsValues _Values;
			private Exception ex;

			public StatisticsValuesProxy(IComputeEngineStatistics statistics)
			{
				this._Statistics = statistics;
				ex = null;
			}

			public Exception GetError()
			{
				return ex;
			}

			public IComputeEngineStatisticsValues Values
			{
				get
				{
					// Every read of Values makes a new request to the engine.
					GetValues();
					return this._Values;
				}
			}

			private void GetDataCompleted(object sender, ComputeEngineGetDataCompletedEventArgs e)
			{
				this._Values = e.Values;
			}

			private void UnhandledError(object sender, ComputeEngineUnhandledErrorEventArgs e)
			{
				// The error is marked handled and kept for GetError.
				e.Handled = true;
				ex = e.Error;
			}

			private void GetValues()
			{
				try
				{
					this._Statistics.GetDataCompleted += GetDataCompleted;
					this._Statistics.UnhandledError += UnhandledError;

					this._Statistics.GetDataAsync();
					// Waits on the analysis engine before returning, so that GetDataCompleted can
					// set _Values first.
					this._Statistics.Protocol.Analysis.Engine.Wait();
				}
				finally
				{
					// Handlers are removed even when the request throws, so repeated reads do not
					// add subscriptions.
					this._Statistics.GetDataCompleted -= GetDataCompleted;
					this._Statistics.UnhandledError -= UnhandledError;
				}
			}
		}
	}
}
