/*
 * A gate base class that shows compute-engine statistics (count, percent of total, percent gated)
 * in its label. It registers itself with ComputeEngineDataManager on construction and unregisters
 * on dispose. UpdateComputeEngineDefinitions creates or reuses a statistics object on the parent
 * SimpleComputedPlot and keeps its analysis and statistics ids. The engine later pushes results
 * through OnComputeEngineGetDataCompleted into _Values, which DisplayLabel formats. Changing the
 * engine id, hiding all statistics or disposing tears the statistics object down through
 * DeleteComputeEngineDefinitions.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
	public abstract class ComputeEnginePlotGate : PlotGate, IComputeEngineDataHost
	{
		/// <summary>
		/// Latest values delivered by the compute engine. It starts as, and is reset to,
		/// EmptyStatisticsValues, so the label can show a value before any data arrives.
		/// </summary>
		private IComputeEngineStatisticsValues _Values;

		private int? _EngineId;
		private PlotGateStatistic _ShowStatistic;
		private bool _ShowStatisticLabel;
		/// <summary>
		/// Together with _StatisticsId, this identifies the statistics object created by
		/// UpdateComputeEngineDefinitions. Both are set together and cleared together, and both are
		/// null while no statistics object exists.
		/// </summary>
		private int? _AnalysisId;
		private int? _StatisticsId;

		private readonly PlotErrorContainer _ErrorContainer;

		/// <summary>
		/// Registration with the data manager and the layer subscription made here are undone by
		/// Dispose.
		/// </summary>
		protected ComputeEnginePlotGate( PlotLayer layer )
			: base( layer )
		{
			_ErrorContainer = new PlotErrorContainer( );

			_Values = ComputeEngineConstants.EmptyStatisticsValues;

			ComputeEngineDataManager.Add(this);

			Layer.VisibleChanged +=
				new EventHandler( LayerVisibleChanged );
		}

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );

			// Finalizer-path calls skip the cleanup below, because it touches the layer, the data
			// manager and the computed plot.
			if( !disposing )
			{
				return;
			}

			DeleteComputeEngineDefinitions( );

			Layer.VisibleChanged -=
				new EventHandler( LayerVisibleChanged );

			ComputeEngineDataManager.Remove(this);
		}

		#region Statistics and Filter Properties

		public int? AnalysisId
		{
			get
			{
				return _AnalysisId;
			}
		}

		public int? StatisticsId
		{
			get
			{
				return _StatisticsId;
			}
		}

		internal IComputeEngineStatistics Statistics
		{
			get
			{
				// Looks the statistics object up by the stored ids, so it reflects whatever the
				// computed plot currently holds rather than a cached reference.
				return ComputedPlot.GetStatistics( _AnalysisId, _StatisticsId );
			}
		}

		public int? EngineId
		{
			get
			{
				return _EngineId;
			}
			set
			{
				if( _EngineId == value )
				{
					return;
				}

				// The old statistics object is bound to the old engine gate id, so it is deleted
				// first. The next UpdateComputeEngineDefinitions call builds a new one for the new
				// id.
				DeleteComputeEngineDefinitions( );

				_EngineId = value;

				OnChanged( );
			}
		}

		public PlotGateStatistic ShowStatistic
		{
			get
			{
				return _ShowStatistic;
			}
			set
			{
				if( _ShowStatistic == value )
				{
					return;
				}

				_ShowStatistic = value;

				// With nothing to show, the statistics object is removed.
				// UpdateComputeEngineDefinitions also refuses to recreate it while the value is
				// None.
				if( _ShowStatistic == PlotGateStatistic.None )
				{
					DeleteComputeEngineDefinitions( );
				}

				OnChanged( );
			}
		}

		public bool ShowStatisticLabel
		{
			get
			{
				return _ShowStatisticLabel;
			}
			set
			{
				if( _ShowStatisticLabel == value )
				{
					return;
				}

				_ShowStatisticLabel = value;

				OnChanged( );
			}
		}

		private delegate object GateStatisticValue( );

		private string WholeNumberColumnFormat
		{
			get
			{
				return StatisticsFormatProviders.GetWholeNumberColumnFormat(
					Layer.StatisticsPlot,
					false );
			}
		}

		private string PercentValueColumnFormat
		{
			get
			{
				// The percent sign is appended to the provider's format string, not to the
				// formatted value.
				return StatisticsFormatProviders.GetPercentValueColumnFormat(
					Layer.StatisticsPlot,
					false ) +
					"%";
			}
		}

		#endregion

		#region Error Handling

		public override bool HasErrors
		{
			get
			{
				return _ErrorContainer.HasErrors;
			}
		}

		public override IEnumerable< KaluzaException > Errors
		{
			get
			{
				return _ErrorContainer.Errors;
			}
		}

		#endregion

		internal override PlotGateLabel DisplayLabel
		{
			get
			{
				// The label is built as name, delimiter, then the selected statistics in a fixed
				// order. For example, with ShowName true and ShowStatistic set to Count plus
				// PctGated, it reads: name, delimiter, count, comma, pct gated. The comma before
				// each statistic is added only when an earlier statistic was already written.
				PlotGateLabel label = base.DisplayLabel;

				if( !ShowName )
				{
					label.Label = string.Empty;
				}

				if( ShowName && ( ShowStatistic != PlotGateStatistic.None ) )
				{
					label.AppendToLabelWithoutSpace(
						PlotConstants.GateLabelDelimiter );
				}

				if( ( ShowStatistic & PlotGateStatistic.Count ) ==
					PlotGateStatistic.Count )
				{
					// Wrapping the read in a delegate defers it until
					// GetFormattedGateStatisticValue has checked that _Values is not null.
					GateStatisticValue gateStatisticValue = ( ) =>
					{
						return _Values.Count;
					};

					GetFormattedGateStatisticValue(
						label,
						WholeNumberColumnFormat,
						PlotConstants.NumberGateLabel,
						gateStatisticValue );
				}

				if( ( ShowStatistic &
					PlotGateStatistic.PctTotal ) ==
					PlotGateStatistic.PctTotal )
				{
					if( ( ShowStatistic &
						PlotGateStatistic.Count ) ==
						PlotGateStatistic.Count )
					{
						label.AppendToLabelWithoutSpace(
							PlotConstants.GateLabelComma );
					}

					GateStatisticValue gateStatisticValue = ( ) =>
					{
						return _Values.PctTotal;
					};

					GetFormattedGateStatisticValue(
						label,
						PercentValueColumnFormat,
						PlotConstants.PercentTotalGateLabel,
						gateStatisticValue );
				}

				if( ( ShowStatistic &
					PlotGateStatistic.PctGated ) ==
					PlotGateStatistic.PctGated )
				{
					if( ( ( ShowStatistic &
						PlotGateStatistic.Count ) ==
						PlotGateStatistic.Count ) ||
						( ( ShowStatistic &
						PlotGateStatistic.PctTotal ) ==
						PlotGateStatistic.PctTotal ) )
					{
						label.AppendToLabelWithoutSpace(
							PlotConstants.GateLabelComma );
					}

					GateStatisticValue gateStatisticValue = ( ) =>
					{
						return _Values.PctGated;
					};

					GetFormattedGateStatisticValue(
						label,
						PercentValueColumnFormat,
						PlotConstants.PercentGatedGateLabel,
						gateStatisticValue );
				}

				return label;
			}
		}

		private void GetFormattedGateStatisticValue(
			PlotGateLabel label,
			string format,
			string suffixString,
			GateStatisticValue gateStatisticValue )
		{
			// Values are null only if the engine delivered null. In that case the label switches
			// to the error value instead of appending text.
			if( _Values != null )
			{
				label.AppendToLabel(
					StatisticsFormatProviders.FormatValue(
					format,
					gateStatisticValue( ) ) );

				if( ShowStatisticLabel )
				{
					label.AppendToLabel( suffixString );
				}

				label.IsError = false;

				return;
			}

			label.Value = PlotConstants.ErrorValue;
			label.IsError = true;
		}

		private void LayerVisibleChanged( object sender, EventArgs e )
		{
			// Re-raises the layer's visibility change with this gate as the sender.
			if( VisibleChanged != null )
			{
				VisibleChanged( this, e );
			}
		}

		public event EventHandler VisibleChanged;

		#region Implementation of IComputeEngineDataHost

		public bool IsComputeEngineVisible
		{
			get
			{
				return Layer.IsComputeEngineVisible;
			}
		}

		public bool IsUserInterfaceVisible
		{
			get
			{
				return Layer.IsUserInterfaceVisible;
			}
		}

		public bool IsExport
		{
			get
			{
				return Layer.IsExport;
			}
		}

		public void ClearErrors( )
		{
			_ErrorContainer.Clear( Layer );
		}

		public void InvalidateData( )
		{
			Layer.InvalidateVisual( );

			OnChanged( );
		}

		/// <summary>
		/// This host never waits on an asynchronous result; it always reports false.
		/// </summary>
		public bool IsWaittingAsynResult
		{
			get
			{
				return false;
			}
		}

		public bool UpdateComputeEngineDefinitions( )
		{
			// False means no statistics definition is in place for this gate. This happens when no
			// statistic is shown, the parent layer is not a SimpleComputedPlot, there is no engine
			// id, or the id is not a valid gate in the plot's analysis.
			if( ShowStatistic == PlotGateStatistic.None )
			{
				return false;
			}

			var computedPlot =
				Layer.Parent.PlotLayer as SimpleComputedPlot;

			if( ( computedPlot == null ) ||
				!_EngineId.HasValue ||
				!ComputedPlot.IsValidGateId(
					computedPlot.AnalysisId,
					_EngineId ) )
			{
				return false;
			}

			var statistics = Statistics;

			// An existing statistics object is reused. A new one is created only when the stored
			// ids resolve to nothing, and then its ids are recorded and it is registered with this
			// gate as its host.
			if( statistics == null )
			{
				statistics = ComputedPlot.CreateStatistics(
					computedPlot.AnalysisId );

				if( statistics == null )
				{
					return false;
				}

				_AnalysisId = computedPlot.AnalysisId;
				_StatisticsId = statistics.Id;

				ComputeEngineDataManager.Add(
					statistics,
					this );
			}

			// Every refresh re-points the statistics at the current engine gate. It enables all
			// four computations, whatever subset ShowStatistic selects.
			statistics.SetBaseGate( _EngineId.Value );
			statistics.ComputeCount = true;
			statistics.ComputePctGated = true;
			statistics.ComputePctTotal = true;
			statistics.ComputeGptPctGated = true;

			return true;
		}

		public void DeleteComputeEngineDefinitions( )
		{
			// The statistics object is fetched before the ids are cleared, because the Statistics
			// lookup depends on those ids. Deletion uses the analysis id held by the statistics
			// object itself.
			var statistics = Statistics;

			_StatisticsId = null;
			_AnalysisId = null;
			_Values = ComputeEngineConstants.EmptyStatisticsValues;

			if( statistics == null )
			{
				return;
			}

			ComputeEngineDataManager.Remove(
				statistics );

			ComputedPlot.DeleteStatistics(
				statistics.Protocol.Analysis.Id,
				statistics.Id );
		}

		public void OnComputeEngineGetDataCompleted(
			ComputeEngineGetDataCompletedEventArgs e )
		{
			// The new values are only stored here; they appear in the label the next time
			// DisplayLabel is read.
			_Values = e.Values;
		}

		public void OnComputeEngineUnhandledError( Exception ex )
		{
			// Errors are collected per layer, and ClearErrors removes them again through the same
			// layer.
			_ErrorContainer.Add(
				Layer,
				ex );
		}

		#endregion
	}
}
