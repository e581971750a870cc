/*
 * Contract for a statistics table host. It supplies the columns and rows, number-format settings,
 * Show flags that choose which statistics appear, and visibility and export state. It also
 * provides typefaces, font size, render scale, brushes and a tooltip monitor. It extends
 * IPlotErrorHost, so the same host carries the error state. The StatisticsVisibleReader and
 * StatisticsFormatProvider delegates take this interface as their input, so visibility and format
 * decisions can read any of these properties.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SELRODEX.Kaluza.Plot
{
	public interface IStatisticsHost : IPlotErrorHost
	{
		IList<StatisticsColumn> Columns
		{
			get;
		}

		IList<StatisticsRow> Rows
		{
			get;
		}

		bool UseFractionalNumberGroupSeparator
		{
			get;
		}

		bool UseWholeNumberGroupSeparator
		{
			get;
		}

		int FractionalNumberDecimalDigits
		{
			get;
		}

		int PercentValueDecimalDigits
		{
			get;
		}

        bool ShowCount { get; }
        bool ShowPctTotal { get; }
        bool ShowPctGated { get; }
        bool ShowGptPctGated { get; }
        bool ShowAbsCnt { get; }
        /// <summary>
        /// The X flags here and the Y flags below name the same ten statistics in the same order.
        /// </summary>
        bool ShowXMedian { get; }
        bool ShowXMedianBin { get; }
        bool ShowXArithmeticMean { get; }
        bool ShowXMode { get; }
		bool ShowXCv { get; }
		bool ShowXHpcv { get; }
        bool ShowXStdDev { get; }
        bool ShowXMin { get; }
        bool ShowXMax { get; }
        bool ShowXGeometricMean { get; }

        bool ShowYMedian { get; }
        bool ShowYMedianBin { get; }
        bool ShowYArithmeticMean { get; }
        bool ShowYMode { get; }
		bool ShowYCv { get; }
		bool ShowYHpcv { get; }
        bool ShowYStdDev { get; }
        bool ShowYMin { get; }
        bool ShowYMax { get; }
        bool ShowYGeometricMean { get; }

        bool ShowLogic { get; }

		bool HideEmptyRows { get; }

		void Invalidate();

		bool IsComputeEngineVisible
		{
			get;
		}
        bool IsUserInterfaceVisible { get; }
        bool IsExport { get; }

		void OnChanged();

		event EventHandler VisibleChanged;

		/// <summary>
		/// NeedsUpdate is the only property here with a setter, so callers can both read the flag
		/// and change it.
		/// </summary>
		bool NeedsUpdate
		{
			get; set;
		}

		Typeface DataTypeface
		{
			get;
		}

		Typeface HeaderTypeface
		{
			get;
        }

        double FontSize 
        {
            get;
        }

        double RenderScale
        {
            get;
        }

		Brush Foreground
		{
			get;
		}

		Brush ErrorHighlight
		{
			get;
		}

		ToolTipMonitor ToolTipMonitor
		{
			get;
		}

        SELRODEX.Kaluza.Model.AbsoluteCountSetting GetACSetting();
    }
}
