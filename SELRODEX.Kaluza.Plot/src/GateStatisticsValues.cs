/*
 * Manages one axis's engine statistics for a GateStatisticsRow: it creates, configures and deletes
 * an IComputeEngineStatistics in ComputedPlot, keeps only its id, and stores the latest result in
 * Values. The X holder also drives population statistics and the absolute count, and refreshes the
 * row colour; the Y holder only requests Y parameter statistics. It registers itself with
 * ComputeEngineDataManager and relays the host's VisibleChanged event at construction, and Dispose
 * undoes both. The engine reports back through OnComputeEngineGetDataCompleted and
 * OnComputeEngineUnhandledError, which set Values, the row's error flags and the error container.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
namespace SELRODEX.Kaluza.Plot
{
	public class GateStatisticsValues : IComputeEngineDataHost, IDisposable
	{
		/// <summary>
		/// The owning row supplies the analysis id, the gate id and the host whose Show flags
		/// select which statistics are computed.
		/// </summary>
		private readonly GateStatisticsRow _Row;

		private readonly bool _IsX;

		/// <summary>
		/// Starts as the engine's empty values and returns to them on deletion; it is null only
		/// when a completed request delivers null values.
		/// </summary>
		private IComputeEngineStatisticsValues _Values;

		private AxisParameter _Parameter;

		/// <summary>
		/// Id of the engine statistics object; null until UpdateComputeEngineDefinitions creates
		/// one and again after DeleteComputeEngineDefinitions.
		/// </summary>
		private int? _StatisticsId;

		private readonly PlotErrorContainer _ErrorContainer;

		public bool HasErrors
		{
			get
			{
				return _ErrorContainer.HasErrors;
			}
		}

		public IEnumerable<KaluzaException> Errors
		{
			get
			{
				return _ErrorContainer.Errors;
			}
		}

		public IComputeEngineStatisticsValues Values
		{
			get
			{
				return _Values;
			}
		}

		public AxisParameter Parameter
		{
			get
			{
				return _Parameter;
			}
			set
			{
				// Only a different object counts as a change, so assigning an equal but distinct
				// parameter still drops the engine statistics.
				if (ReferenceEquals(_Parameter, value))
				{
					return;
				}
				DeleteComputeEngineDefinitions();
				_Parameter = value;
			}
		}

		private IComputeEngineStatistics Statistics
		{
			get
			{
				// Looked up by id on each access rather than kept as a reference.
				return ComputedPlot.GetStatistics(_Row.AnalysisId, _StatisticsId);
			}
		}

		public event EventHandler VisibleChanged;

		public GateStatisticsValues(GateStatisticsRow row, bool isX)
		{
			if (row == null)
			{
				throw new ArgumentNullException("row");
			}
			_Row = row;
			_IsX = isX;
			_ErrorContainer = new PlotErrorContainer();
			_Values = ComputeEngineConstants.EmptyStatisticsValues;
			ComputeEngineDataManager.Add(this);
			// The subscription keeps this holder reachable from the host until Dispose
			// unsubscribes it.
			_Row.Host.VisibleChanged += this.HostVisibleChanged;
		}

		~GateStatisticsValues()
		{
			// The finalizer passes false, which does nothing, so the engine statistics, host
			// subscription and manager registration are released only by an explicit Dispose.
			this.Dispose(false);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}
			DeleteComputeEngineDefinitions();
			_Row.Host.VisibleChanged -= this.HostVisibleChanged;
			ComputeEngineDataManager.Remove(this);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private bool IsValidAxisParameter(AxisParameter parameter)
		{
			return parameter != null && parameter.IsValid(_Row.AnalysisId);
		}

		private bool IsValidInputGate
		{
			get
			{
				// Valid only when both ids are set and ComputedPlot recognises the gate in that
				// analysis.
				return _Row.AnalysisId.HasValue && _Row.GateId.HasValue && ComputedPlot.IsValidGateId(_Row.AnalysisId, _Row.GateId);
			}
		}

		private bool IsComputingPopulationStatistics
		{
			get
			{
				// Population statistics are always the X holder's job, whatever columns the host
				// shows.
				return _IsX;
			}
		}

		private bool IsComputingParameterStatistics
		{
			get
			{
				// True when the host shows any of the ten parameter statistics for this holder's
				// own axis.
				return _IsX && (_Row.Host.ShowXArithmeticMean || _Row.Host.ShowXMode || _Row.Host.ShowXMax || _Row.Host.ShowXMin || _Row.Host.ShowXMedian || _Row.Host.ShowXMedianBin || _Row.Host.ShowXStdDev || _Row.Host.ShowXCv || _Row.Host.ShowXHpcv || _Row.Host.ShowXGeometricMean) || (!_IsX && (_Row.Host.ShowYArithmeticMean || _Row.Host.ShowYMode || _Row.Host.ShowYMax || _Row.Host.ShowYMin || _Row.Host.ShowYMedian || _Row.Host.ShowYMedianBin || _Row.Host.ShowYStdDev || _Row.Host.ShowYCv || _Row.Host.ShowYHpcv || _Row.Host.ShowYGeometricMean));
			}
		}

		private bool IsComputingStatistics
		{
			get
			{
				return this.IsComputingPopulationStatistics || this.IsComputingParameterStatistics;
			}
		}

		private static void ResetPopulationStatistics(IComputeEngineStatistics statistics)
		{
			statistics.ComputeCount = false;
			statistics.ComputePctTotal = false;
			statistics.ComputePctGated = false;
			statistics.ComputeGptPctGated = false;
		    // False with 0 and -1 is the same switched-off absolute count call that
		    // UpdateComputeEngineDefinitions uses.
		    statistics.SetComputeAbsCnt(false, 0f, -1);
		}

		private static void ResetParameterStatistics(IComputeEngineStatistics statistics)
		{
			// Clears the axis parameter and unit scale as well as all ten parameter flags.
			statistics.Axes[0].SetParameter(ComputeEngineConstants.NoParameter);
			statistics.Axes[0].SetUnitScale(ComputeEngineConstants.DefaultUnitScale);
			statistics.ComputeArithmeticMean = false;
			statistics.ComputeMode = false;
			statistics.ComputeMax = false;
			statistics.ComputeMin = false;
			statistics.ComputeMedian = false;
			statistics.ComputeMedianBin = false;
			statistics.ComputeStdDev = false;
			statistics.ComputeCv = false;
			statistics.ComputeHpcv = false;
			statistics.ComputeGeometricMean = false;
		}

		private void HostVisibleChanged(object sender, EventArgs e)
		{
		    // The delegate is copied first, so a handler removed between the check and the call
		    // can't cause a call on null.
		    var visibleChanged = this.VisibleChanged;
		    if (visibleChanged != null)
		    {
		        visibleChanged(this, e);
		    }
		}

		public bool IsComputeEngineVisible
		{
			get
			{
				return _Row.Host.IsComputeEngineVisible;
			}
		}

		public bool IsUserInterfaceVisible
		{
			get
			{
				return _Row.Host.IsUserInterfaceVisible;
			}
		}

		public bool IsExport
		{
			get
			{
				return _Row.Host.IsExport;
			}
		}

		public void ClearErrors()
		{
			// Clears the container against the host and resets the row's Name and axis error
			// flags.
			_ErrorContainer.Clear(_Row.Host);
			_Row.Name.IsError = false;
			_Row.SetIsError(false, this._IsX);
		}

		public void InvalidateData()
		{
			// Marks the host for update, then invalidates and notifies it, in that order.
			_Row.Host.NeedsUpdate = true;
			_Row.Host.Invalidate();
			_Row.Host.OnChanged();
		}

		public bool IsWaittingAsynResult
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true only when a statistics object exists and has been configured. The X holder
		/// first refreshes the row colour. An invalid gate flags the row's name and axis as errors.
		/// Nothing happens when this axis computes nothing. The statistics object is created on
		/// demand, and its population and parameter flags are then set from the host.
		/// </summary>
		public bool UpdateComputeEngineDefinitions()
		{
			if (_IsX)
			{
				_Row.UpdateColor();
			}
			if (!this.IsValidInputGate)
			{
				_Row.Name.IsError = true;
				_Row.SetIsError(true, this._IsX);
				return false;
			}
			if (!this.IsComputingStatistics)
			{
				return false;
			}
			if (this.IsComputingParameterStatistics && !this.IsValidAxisParameter(_Parameter))
			{
				// Only the Y holder stops here; the X holder goes on to configure population
				// statistics, with parameter statistics reset below.
				_Row.SetIsError(true, this._IsX, false);
				if (!this.IsComputingPopulationStatistics)
				{
					return false;
				}
			}
			IComputeEngineStatistics computedPlot = this.Statistics;
			if (computedPlot == null)
			{
				// A new object is registered with the manager for this holder; if creation fails,
				// no id is kept and false is returned.
				computedPlot = ComputedPlot.CreateStatistics(_Row.AnalysisId);
				if (computedPlot == null)
				{
					return false;
				}
				_StatisticsId = new int?(computedPlot.Id);
				ComputeEngineDataManager.Add(computedPlot, this);
			}
			// GateId has a value here, because IsValidInputGate checked it.
			computedPlot.SetBaseGate(_Row.GateId.Value);
			if (_IsX)
			{
				// Count is also computed when empty rows are hidden, because UpdateRowProperties
				// reads the X count for visibility. % total is also needed by boolean gates, which
				// copy it into % gated.
				computedPlot.ComputeCount = (_Row.Host.HideEmptyRows || _Row.Host.ShowCount);
				computedPlot.ComputePctTotal = (_Row.Host.ShowPctTotal || _Row.IsBooleanGate);
				computedPlot.ComputePctGated = _Row.Host.ShowPctGated;
				computedPlot.ComputeGptPctGated = _Row.Host.ShowGptPctGated;
                // Absolute count settings come from ACSetting on a StatisticsPlot host and from
                // GetACSetting on a LegendStatisticsHost; for any other host, no SetComputeAbsCnt
                // call is made here.
                if (_Row.Host is StatisticsPlot)
			    {
			        var statisticsPlot = _Row.Host as StatisticsPlot;
			        if (statisticsPlot != null && statisticsPlot.ACSetting != null)
			        {
			            
						// Beads mode needs both a valid setting and a valid factor to pass the
						// factor and the beads gate; any failure turns the absolute count off with
						// 0 and -1.
						if (statisticsPlot.ACSetting.CalMode == ABSCalMode.BeadsMode)
						{
							if (statisticsPlot.ACSetting.AbsoluteCountSettingIsValid())
							{
								var factor = statisticsPlot.ACSetting.FactorSetting.ACFactor;
								var factorGateId = statisticsPlot.ACSetting.FactorSetting.BeadsGateEngineId;
								if (statisticsPlot.ACSetting.IsInvalidFactor(factor))
								{
									computedPlot.SetComputeAbsCnt(false, 0, -1);
								}
								else
								{
									computedPlot.SetComputeAbsCnt(_Row.Host.ShowAbsCnt, factor, factorGateId);
								}
							}
							else
							{
								computedPlot.SetComputeAbsCnt(false, 0, -1);
							}
						}
						else
						{
							// The other mode uses the volume, and turns the count off with -1 when
							// no volume is set.
							float? volumn = statisticsPlot.ACSetting.VolumnSetting.Volumn;
							if (!volumn.HasValue)
							{
								computedPlot.SetComputeAbsCnt(false, -1f);
							}
							else
							{
								computedPlot.SetComputeAbsCnt(_Row.Host.ShowAbsCnt, volumn.Value);
							}
						}
			        }
			        else
			        {
			            computedPlot.SetComputeAbsCnt(false, 0, -1);
			        }
			    }
				else if (_Row.Host is LegendStatisticsHost)
				{
					var legendStatisticsHost = _Row.Host;
					
					// Same rules as the StatisticsPlot branch, with the settings read through
					// GetACSetting.
					var acSetting = legendStatisticsHost.GetACSetting();
					if (acSetting != null)
					{
						if (acSetting.CalMode == ABSCalMode.BeadsMode)
						{
							if (acSetting.AbsoluteCountSettingIsValid())
							{
								var factor = acSetting.FactorSetting.ACFactor;
								var factorGateId = acSetting.FactorSetting.BeadsGateEngineId;
								if (acSetting.IsInvalidFactor(factor))
								{
									computedPlot.SetComputeAbsCnt(false, 0, -1);
								}
								else
								{
									computedPlot.SetComputeAbsCnt(_Row.Host.ShowAbsCnt, factor, factorGateId);
								}
							}
							else
							{
								computedPlot.SetComputeAbsCnt(false, 0, -1);
							}
						}
						else
						{
							var count = acSetting.VolumnSetting.Volumn;
							if (!count.HasValue)
							{
								computedPlot.SetComputeAbsCnt(false, -1f);
							}
							else
							{
								computedPlot.SetComputeAbsCnt(_Row.Host.ShowAbsCnt, count.Value);
							}
						}
						
					}
				    else
				    {
				        computedPlot.SetComputeAbsCnt(false, 0, -1);
				    }
				}
			}
			else
			{
                // The Y holder turns every population statistic and the absolute count off.
                ResetPopulationStatistics(computedPlot);
			}
			// Without a valid parameter the axis and all parameter statistics are reset; otherwise
			// the parameter configures the axis before the flags are set.
			if (!this.IsValidAxisParameter(_Parameter))
			{
				ResetParameterStatistics(computedPlot);
			}
			else
			{
				_Parameter.UpdateAxis(computedPlot);
				if (_IsX)
				{
					// On a legend host the flags come from the host's stored settings for this
					// parameter index and scale; when none are stored, all ten are off.
					if (_Row.Host is LegendStatisticsHost)
					{
						LegendStatisticsHost legendStatisticsHost = _Row.Host as LegendStatisticsHost;
						int parameterIndex = _Parameter.Index.Value;
						Scale scale = _Parameter.Scale.Value;
						ScaleStatistics parameterStatistics = legendStatisticsHost.ParameterStatistics.GetParameterStatistics(parameterIndex, scale);
						if (parameterStatistics == null)
						{
							computedPlot.ComputeArithmeticMean = false;
							computedPlot.ComputeMode = false;
							computedPlot.ComputeMax = false;
							computedPlot.ComputeMin = false;
							computedPlot.ComputeMedian = false;
							computedPlot.ComputeMedianBin = false;
							computedPlot.ComputeStdDev = false;
							computedPlot.ComputeCv = false;
							computedPlot.ComputeHpcv = false;
							computedPlot.ComputeGeometricMean = false;
						}
						else
						{
							computedPlot.ComputeArithmeticMean = parameterStatistics.ShowArithmeticMean;
							computedPlot.ComputeMode = parameterStatistics.ShowMode;
							computedPlot.ComputeMax = parameterStatistics.ShowMaximum;
							computedPlot.ComputeMin = parameterStatistics.ShowMinimum;
							computedPlot.ComputeMedian = parameterStatistics.ShowMedian;
							computedPlot.ComputeMedianBin = parameterStatistics.ShowMedianBin;
							computedPlot.ComputeStdDev = parameterStatistics.ShowStdDev;
							computedPlot.ComputeCv = parameterStatistics.ShowCV;
							computedPlot.ComputeHpcv = parameterStatistics.ShowHPCV;
							computedPlot.ComputeGeometricMean = parameterStatistics.ShowGeometricMean;
						}
					}
					else
					{
						computedPlot.ComputeArithmeticMean = _Row.Host.ShowXArithmeticMean;
						computedPlot.ComputeMode = _Row.Host.ShowXMode;
						computedPlot.ComputeMax = _Row.Host.ShowXMax;
						computedPlot.ComputeMin = _Row.Host.ShowXMin;
						computedPlot.ComputeMedian = _Row.Host.ShowXMedian;
						computedPlot.ComputeMedianBin = _Row.Host.ShowXMedianBin;
						computedPlot.ComputeStdDev = _Row.Host.ShowXStdDev;
						computedPlot.ComputeCv = _Row.Host.ShowXCv;
						computedPlot.ComputeHpcv = _Row.Host.ShowXHpcv;
						computedPlot.ComputeGeometricMean = _Row.Host.ShowXGeometricMean;
					}
				}
				else
				{
					computedPlot.ComputeArithmeticMean = _Row.Host.ShowYArithmeticMean;
					computedPlot.ComputeMode = _Row.Host.ShowYMode;
					computedPlot.ComputeMax = _Row.Host.ShowYMax;
					computedPlot.ComputeMin = _Row.Host.ShowYMin;
					computedPlot.ComputeMedian = _Row.Host.ShowYMedian;
					computedPlot.ComputeMedianBin = _Row.Host.ShowYMedianBin;
					computedPlot.ComputeStdDev = _Row.Host.ShowYStdDev;
					computedPlot.ComputeCv = _Row.Host.ShowYCv;
					computedPlot.ComputeHpcv = _Row.Host.ShowYHpcv;
					computedPlot.ComputeGeometricMean = _Row.Host.ShowYGeometricMean;
				}
			}
			return true;
		}

		public void DeleteComputeEngineDefinitions()
		{
			// The object is fetched before the id is cleared, because Statistics looks it up by
			// that id. It is then unregistered and deleted in its own analysis. Values returns to
			// the empty set even when no object existed.
			IComputeEngineStatistics statistics = this.Statistics;
			_StatisticsId = null;
			_Values = ComputeEngineConstants.EmptyStatisticsValues;
			if (statistics != null)
			{
				ComputeEngineDataManager.Remove(statistics);
				ComputedPlot.DeleteStatistics(new int?(statistics.Protocol.Analysis.Id), new int?(statistics.Id));
			}
		}

		public void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e)
		{
			if (e.Values != null)
			{
				// Non-null engine values are wrapped in a converter built with the current
				// parameter, converted at once and stored. A success clears this axis's error flag
				// on the row.
				StatisticsValueConverter statisticsValueConverter = new StatisticsValueConverter(e.Values, _Parameter);
				statisticsValueConverter.ConvertValues();
				_Values = statisticsValueConverter;
			}
			else
			{
				_Values = e.Values;
			}
			_Row.SetIsError(false, _IsX);
		}

		public void OnComputeEngineUnhandledError(Exception ex)
		{
			// The error is recorded against the host and the axis is flagged; Values keeps its
			// previous content.
			_Row.SetIsError(true, _IsX);
			_ErrorContainer.Add(_Row.Host, ex);
		}
	}
}
