using System;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	/// <summary>
	/// Useful functionality for radial menu pages.
	/// </summary>
	public static class RadialMenuUtilities
	{
		/// <summary>
		/// Delay in milliseconds between an interaction that causes an action to fire in a page and the next user interaction (for example changing
		/// a combo box value). If successive actions occur within this delay then they are considered interactions with a single control and can originate
		/// from a single interaction with a control. If actions occur outside of this delay they are considered interactions with successive different controls,
		/// and the actions originating from them can be interpreted accordingly.
		/// </summary>
		/// <remarks>
		/// Example of problem this is solving with the radial menu pages is:
		/// 
		/// You pick filled from the scatter plot filled combobox (causing an invocation of an IScatterPlotAction.Fill),
		/// then you pick an alternate color from the color editor (causing an invocation of an IScatterPlotAction.SetGraphs,
		/// which if you interleaved this in the sequence of IScatterPlotActions above, causes all of the filled settings to be
		/// obliterated because the historical implementation of the actions, designed around the idea of a controlled series
		/// of actions from the UI, flattens the dependent parameters in the history).
		/// 
		/// If you then do subsequent operations, like say setting a standard fill pattern combobox, the undo history goes
		/// like this
		/// 1. filled = true
		/// 2. set color (since it was a standard graph not filled, the actions generated had both the filled color and line color set to a
		///    unique, different value).
		/// 3. set fill pattern
		/// 
		/// The undo happens fine, however, because setting the fill pattern wxpects it was issued for "filled = true", and because
		/// the original behavior of the action was to not flatten dependent parameters (change the color of one element and change all the others
		/// to a unique value), instead it was changing the fill pattern just for the graphs that happened to be at fill = true after the
		/// action occurred (fill = true now reflects the current color, which has just now been flattened, so nobody was "filled" by the
		/// operation).
		/// 
		/// Another possible fix would be to change SetScatterPlotGraphsAction to present dependent parameters in the history (not flatten them),
		/// but then you get a combinatorial explosion between filled / standard radial menu changes and filled / standard palette changes.
		/// </remarks>
		private const int NewInteractionDelay = 500;

		/// <summary>
		/// Determines if this is a new user interaction based on the Environment.TickCount time
		/// between user interactions.
		/// </summary>
		/// <returns>true if this is a new user interaction or the first interaction; false if this is not the first interaction and
		/// there is no indication that the user has started a new interaction that requires a new action.</returns>
		/// <remarks>
		/// This method detects user interaction changes (incrementing combobox) where the user hasn't used the mouse but began interacting with a new control,
		/// it doesn't prevent the problem pages where the user hasn't used the mouse, but made changes outside of the
		/// NewInteractionDelay time period.
		/// </remarks>
		public static bool IsNewInteraction()
		{
			// The first call always counts as new, because the initial timestamp is long.MinValue
			// and the difference is far above the delay. TickCount wraps after about 24.9 days,
			// and Math.Abs keeps a negative difference from reading as a quick repeat.
			bool newInteraction = Math.Abs(Environment.TickCount - _Timestamp) > NewInteractionDelay;
			// refresh timestamp on every query (clicks start new interactions and stop a clock of checking key delays, this fixes that)
			_Timestamp = Environment.TickCount;
			// Any call refreshes the timestamp, so a burst of changes each under 500 ms apart
			// stays one interaction however long the burst lasts.
			return newInteraction;
		}

		/// <summary>
		/// Merges the given values.
		/// </summary>
		/// <typeparam name="T">Value type for audit.</typeparam>
		/// <param name="accumulator">Accumulation of prior runs, initialize with a null.</param>
		/// <param name="input">Data to merge into accumulator.</param>
		/// <returns>Returned accumulation.</returns>
		internal static T? MergeValues<T>(this T? accumulator, T input) where T : struct
		{
			T? result = accumulator;

			// The accumulator is null both at the start and after a mismatch, so once a mismatch
			// happens every later merge stays null. Example: accumulator 3, input 3 gives 3;
			// accumulator 3, input 4 gives null; then null with 3 stays null.
			if (!input.Equals(accumulator))
			{
				result = null;
			}

			return result;
		}

		/// <summary>
		/// Merges the given values.
		/// </summary>
		/// <typeparam name="T">Value type for audit.</typeparam>
		/// <param name="accumulator">Accumulation of prior runs, initialize with a null.</param>
		/// <param name="input">Data to merge into accumulator.</param>
		/// <returns>Returned accumulation.</returns>
		internal static T? MergeValues<T>(this T? accumulator, T? input) where T : struct
		{
			T? result = accumulator;

			// A null input always clears the result, even when the accumulator is also null, so
			// "no value" never counts as agreement.
			if (!(input.HasValue && input.Equals(accumulator)))
			{
				result = null;
			}

			return result;
		}

		/// <summary>
		/// Merges the given values.
		/// </summary>
		/// <typeparam name="T">Value type for audit.</typeparam>
		/// <param name="accumulator">Accumulation of prior runs, initialize with a null.</param>
		/// <param name="input">Data to merge into accumulator.</param>
		/// <returns>Returned accumulation.</returns>
		internal static T MergeValues<T>(T accumulator, T input) where T : class
		{
			T result = accumulator;

			// Equality uses the type's own Equals, so reference types without a value override
			// only merge when they are the same instance.
			if (input == null || (!input.Equals(accumulator)))
			{
				result = null;
			}

			return result;
		}

		/// <summary>
		/// Merges the given values.
		/// </summary>
		/// <param name="accumulator">Accumulation of prior runs, initialize with a null.</param>
		/// <param name="input">Data to merge into accumulator.</param>
		/// <returns>Returned accumulation.</returns>
		internal static double? MergeValues(this double? accumulator, double? input)
		{
			double? result = accumulator;

			// Doubles are compared with a tolerance, not exactly, so values that differ only by
			// rounding from axis transforms still merge. A null on either side gives null.
			if (!(accumulator.HasValue && input.HasValue && DoubleUtilities.AreClose(accumulator.Value, input.Value)))
			{
				result = null;
			}

			return result;
		}

		/// <summary>
		/// Merges the given values, discarding values for columns with a value type of "TIME", since in this case, the elapsed time for the event ought to have been flattened.
		/// </summary>
		/// <typeparam name="T">Value type for audit.</typeparam>
		/// <param name="accumulatorIsTime">True if accumulator is a TIME column (element of parameter value column type with a description window of TIME)</param>
		/// <param name="accumulator">Accumulation of prior runs, initialize with a null.</param>
		/// <param name="inputIsTime">True if input is a TIME column (element of parameter value column type with a description window of TIME)</param>
		/// <param name="input">Data to merge into accumulator.</param>
		/// <returns>Returned accumulation (null if accumulator and input don't match and neither are TIME columns).</returns>
		internal static T? MergeValues<T>(bool accumulatorIsTime, T? accumulator, bool inputIsTime, T? input) where T : struct
		{
			T? result;
			// The TIME checks come first: a TIME side is ignored and the other side is returned
			// unchanged, even when it is null or the two differ.
			if (accumulatorIsTime)
			{
				return input;
			}

			if (inputIsTime)
			{
				return accumulator;
			}

			// Only when neither side is TIME does a mismatch or a null input clear the result.
			if (input.HasValue && input.Equals(accumulator))
			{
				result = accumulator;
			}
			else
			{
				result = null;
			}

			return result;
		}

		/// <summary>
		/// Gets the ScaleStatistics instance used to display the X axis.
		/// </summary>
		/// <param name="item">The SheetItem</param>
		/// <returns>The ScaleStatistics instance, or null if no statistics are available for the given SheetItem.</returns>
		public static ScaleStatistics GetXStatistics(this SheetItem item)
		{
			// Histograms have a single axis, so their one axis is used as the X axis;
			// GetYStatistics returns null for them.
			var hist = item as HistogramPlotSheetItem;
			if (hist != null)
			{
				return hist.Axis.Statistics;
			}

			var scatterPlot = item as ScatterPlotSheetItem;
			if (scatterPlot != null)
			{
				return scatterPlot.XAxis.Statistics;
			}

			var overlay = item as OverlaySheetItem;
			if (overlay != null)
			{
				return overlay.ScaleStatistics;
			}

			return null;
		}

		/// <summary>
		/// Gets the ScaleStatistics instance used to display the Y axis.
		/// </summary>
		/// <param name="item">The SheetItem</param>
		/// <returns>The ScaleStatistics instance, or null if no statistics are available for the given SheetItem.</returns>
		public static ScaleStatistics GetYStatistics(this SheetItem item)
		{
			var scatterItem = item as ScatterPlotSheetItem;
			if (scatterItem != null)
			{
				return scatterItem.YAxis.Statistics;
			}

			var overlay = item as OverlaySheetItem;
			// Histogram overlays have no Y statistics, so null is returned for them as for other
			// items.
			if (overlay != null && overlay.OverlayGraphicType != OverlayGraphicType.Histogram)
			{
				return overlay.ScaleStatisticsY;
			}

			return null;
		}

		/// <summary>
		/// Gets the PopulationStatistics instance used to display the Y axis.
		/// </summary>
		/// <param name="item">The SheetItem</param>
		/// <returns>The PopulationStatistics instance, or null if no statistics are available for the given SheetItem.</returns>
		public static PopulationStatistics GetPopulationStatistics(this SheetItem item)
		{
			var charItem = item as IDisplaysStatistics;
			if (charItem != null)
			{
				return charItem.Statistics;
			}

			return null;
		}

		/// <summary>
		/// Gets the ParameterStatisticsWrapper instance used to display the Gate Statistics item.
		/// </summary>
		/// <param name="item">The SheetItem</param>
		/// <returns>The ParameterStatisticsWrapper instance, or null if no statistics are available for the given SheetItem.</returns>
		public static ParameterStatisticsWrapper GetParameterStatistics(this SheetItem item)
		{
			var parameterItem = item as StatisticsSheetItem;
			if (parameterItem != null)
			{
				return parameterItem.ParameterStatistics;
			}

			return null;
		}

		/// <summary>
		/// Used to determine if any of the Abs controls should be shown.
		/// </summary>
		/// <param name="item">The SheetItem</param>
		/// <returns>True if the Abs controls can be displayed; otherwise, false.</returns>
		public static bool GetAbsCntStatisticsVisibility(this SheetItem item)
		{
			// Radar, tree and overlay items hide the Abs controls; every other item type,
			// including ones added later, shows them by default.
			var radarItem = item as RadarPlotSheetItem;
			if (radarItem != null)
			{
				return false;
			}

			var treeItem = item as TreePlotSheetItem;
			if (treeItem != null)
			{
				return false;
			}

			var overlayItem = item as OverlaySheetItem;
			if (overlayItem != null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Used to determine if any of the Gpt controls should be shown.
		/// </summary>
		/// <param name="item">The SheetItem</param>
		/// <returns>True if the Gpt controls can be displayed; otherwise, false.</returns>
		public static bool GetGptStatisticsVisibility(this SheetItem item)
		{
			// Unlike the Abs check, radar items still show the Gpt controls.
			var treeItem = item as TreePlotSheetItem;
			if (treeItem != null)
			{
				return false;
			}

			var overlayItem = item as OverlaySheetItem;
			if (overlayItem != null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Get or set the ShowStatistics value.
		/// </summary>
		/// <param name="item">The SheetItem.</param>
		/// <returns>True to show the statistics; otherwise false to hide the statistics.</returns>
		public static bool? GetShowStatistics(this SheetItem item)
		{
			var statsItem = item as IDisplaysStatistics;
			if (statsItem != null)
			{
				return statsItem.ShowStatistics;
			}

			return null;
		}

		/// <summary>
		/// Get or set the ShowTheAll value.
		/// </summary>
		/// <param name="item">The SheetItem.</param>
		/// <returns>True to show the All tree item; otherwise, false.</returns>
		public static bool? GetShowTheAllItem(this SheetItem item)
		{
			var statsItem = item as IDisplaysStatistics;
			if (statsItem != null)
			{
				return statsItem.ShowTheAllItem;
			}

			return null;
		}

		/// <summary>
		/// Get or set image size value.
		/// </summary>
		/// <param name="item">The SheetItem.</param>
		/// <returns>Image Size.</returns>
		public static ImageSize? GetImageSize(this SheetItem item)
		{
			var scatterItem = item as ScatterPlotSheetItem;
			if (scatterItem != null)
			{
				return scatterItem.ImageSize;
			}

			return null;
		}

		/// <summary>
		/// Get ShowDataSetName value.
		/// </summary>
		/// <param name="item">The sheet item.</param>
		/// <returns>ShowDataSetName value.</returns>
		public static bool? GetShowDataSetNameValue(this SheetItem item)
		{
			var displayGatedEvents = item as IDisplaysEvents;
			if (displayGatedEvents != null)
			{
				return displayGatedEvents.ShowDataSetNameInTitle;
			}

			return null;
		}

		/// <summary>
		/// Get the InputGate value.
		/// </summary>
		/// <param name="item">The sheet item.</param>
		/// <returns>Gate value.</returns>
		public static Gate GetInputGate(this SheetItem item)
		{
			var displayItem = item as IDisplaysGatedEvents;
			if (displayItem != null)
			{
				return displayItem.InputGate;
			}

			return null;
		}

		/// <summary>
		/// Is the InputGate setting valid
		/// </summary>
		/// <param name="item">Sheet item.</param>
		/// <param name="sErrorMsg">Error message output.</param>
		/// <returns>Is input gate valid.</returns>
		public static bool IsOverlayInputGateValid(this SheetItem item, out string sErrorMsg)
		{
			bool bRet = true;
			Gate inputGate = null;
			sErrorMsg = string.Empty;

			// Don't need to check for overlay at all layers because each layer's gate must be part of the same sample (See Comment below) if it appeared in the dropdown list for this layer.
			var overlayItem = item as OverlaySheetItem;
			// Items that are not overlays always pass with an empty message.
			if (overlayItem != null)
			{
				// Comment:
				// In order to have a gate listed for a sheet item (I.E. shown in the combo box for selecting a Gate for a gated statistics table item) the gate needs to exist in the sheet item's sample
				// or in a metaregion, either of which need to be in the same sample as the sheet item.
				foreach (var overlayLayer in overlayItem.OverlayLayers)
				{
					inputGate = overlayLayer.InputGate;
					if (inputGate != null)
					{
						// A gate without an engine ID cannot be used for statistics; the first
						// such layer sets the message and stops the search.
						if (!inputGate.GetInputGateEngineID().HasValue)
						{
							// The inputGate does not exist in the sample or via metaregion, therefore we can not create a valid statistics table.
							sErrorMsg = string.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.Sheet_InputGate_Error, inputGate.Name);
							bRet = false;
							break;
						}
					}
				}
			}

			// The message is only kept when validation failed.
			if (bRet)
			{
				sErrorMsg = string.Empty;
			}

			return bRet;
		}

		/// <summary>
		/// Get ShowInputGateName value.
		/// </summary>
		/// <param name="item">The sheet item.</param>
		/// <returns>ShowInputGateName value.</returns>
		public static bool? GetShowInputGateNameValue(this SheetItem item)
		{
			var displayItem = item as IDisplaysGatedEvents;
			if (displayItem != null)
			{
				return displayItem.ShowInputGateNameInTitle;
			}

			return null;
		}

		/// <summary>
		/// Return item binScale.
		/// </summary>
		/// <param name="item">The sheet item.</param>
		/// <returns>BinScale instance, or null if no BinScale is available for the given SheetItem.</returns>
		public static BinScale? GetBinScale(this SheetItem item)
		{
			var yAxisItem = item as IScalesYAxis;
			if (yAxisItem != null)
			{
				return yAxisItem.YAxisScale;
			}

			return null;
		}

		/// <summary>
		/// Get the ComputeYAxisMaximum value.
		/// </summary>
		/// <param name="item">The sheet item.</param>
		/// <returns>ComputeYAxisMaximum value.</returns>
		public static bool? GetComputeYAxisMaximum(this SheetItem item)
		{
			var yAxisItem = item as IScalesYAxis;
			if (yAxisItem != null)
			{
				return yAxisItem.ComputeYAxisMaximum;
			}

			return null;
		}

		/// <summary>
		/// Get the YAxis maximum value.
		/// </summary>
		/// <param name="item">The sheet item.</param>
		/// <returns>YAxis maximum value.</returns>
		public static double? GetYAxisMaximum(this SheetItem item)
		{
			var yAxisItem = item as IScalesYAxis;
			if (yAxisItem != null)
			{
				return yAxisItem.YAxisMaximum;
			}

			return null;
		}

		/// <summary>
		/// Environment.TickCount value of the last user interaction.
		/// </summary>
		private static long _Timestamp = long.MinValue;
	}
}
