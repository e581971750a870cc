/*
 * Provides the shared logic for the radial menu's data pages, which show a measurement's minimum
 * and maximum in a pair of NumericUpDown controls. GetStatisticsValue asks the selection's compute
 * protocol for a measurement's minimum and maximum and passes them to a caller-supplied action. It
 * only does so when a derived page overrides GetAnalysisInfo, because the base version leaves the
 * analysis null. RefineTerminalValue clamps a pair of ends to the controls' bounds and rounds them
 * for the axis scale. CheckInputValueValid keeps the pair's bounds consistent as values are typed,
 * and SetRangeTextBlockValue fills and sizes each control. All state comes from currentState,
 * which derived pages set.
 */
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    using SELRODEX.Kaluza.Compute;
    using SELRODEX.Kaluza.Core;
    using SELRODEX.Kaluza.Model;
    using SELRODEX.Kaluza.Plot;
    using SELRODEX.Kaluza.UI.Common;
    using SELRODEX.Kaluza.UI.Common.Controls;

    /// <summary>
    /// Represents the control for the data page of the radial menu.
    /// </summary>
    public class BaseDataRadialPage : UserControl, IRadialPage
    {
        /// <summary>
        /// The decimal place of LogScale mode
        /// </summary>
        protected const int LogDecimalPlaces = 4;

        /// <summary>
        /// The decimal place of line or logicle scale mode
        /// </summary>
        protected const int LineLogicleDecimalPlaces = 0;

        /// <summary>
        /// Control axis type
        /// </summary>
        protected enum AxisType
        {
            /// <summary>
            /// Control which axis type is x axis
            /// </summary>
            XAxisType,

            /// <summary>
            /// Control which axis type is y axis
            /// </summary>
            YAxisType
        }

        /// <summary>
        /// The current state.
        /// </summary>
        protected SelectionState currentState;

        /// <summary>
        /// The current state, under the name the linear gate and staggered gate pages use.
        /// </summary>
        protected SelectionState SelectionState
        {
            // Both accessors use the same currentState field that CurrentInputGate,
            // RefineTerminalValue and SetRangeTextBlockValue read.
            get { return currentState; }
            set { currentState = value; }
        }

        /// <summary>
        /// Gets the input gate according to target SelectionState
        /// </summary>
        public Gate CurrentInputGate
        {
            get
            {
                // With no selection there is no gate, so callers get null rather than an
                // exception.
                if (this.currentState == null)
                {
                    return null;
                }

                // A selection of exactly one gate uses that gate directly. Zero or several gates
                // fall back to the input gate of the first sheet item, which needs SheetItems to
                // be non-empty.
                return this.currentState.Gates.Count == 1 ? this.currentState.Gates[0] : RadialMenuUtilities.GetInputGate(this.currentState.SheetItems[0].Item);
            }
        }

        #region IRadialPage Members
        public string Header => Kaluza.UI.Properties.Resources.Sheet_RadialData;

        public string IconPath => "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/data.png";

        /// <summary>
        /// Does nothing here and does not store the state. Derived pages override it and are
        /// responsible for setting currentState.
        /// </summary>
        public virtual void Update(SelectionState state)
        {
        }

        /// <summary>
        /// Gets analysis information
        /// </summary>
        /// <param name="iGateID">The gate ID</param>
        /// <param name="analysis">The analysis</param>
        public virtual void GetAnalysisInfo(ref int iGateID, ref IComputeEngineAnalysis analysis)
        {
        }
        #endregion

        /// <summary>
        /// Gets the statistics value.
        /// </summary>
        /// <param name="meaObjects">The measurement objects.</param>
        /// <param name="measurementNames">The measurement names.</param>
        /// <param name="axisScale">The axis scale.</param>
        /// <param name="refreshPlotAction">The refresh ranges action.</param>
        protected void GetStatisticsValue(
            Measurement[] meaObjects,
            IEnumerable<string> measurementNames,
            Scale axisScale,
            Action<IEnumerable<string>, Measurement[], double, double> refreshPlotAction)
        {
            int iGateID = 0;
            IComputeEngineAnalysis sheetItemAnalysis = null;

            try
            {
                // The base GetAnalysisInfo leaves the gate at 0 and the analysis null. Without an
                // override, the method returns at the next check and the refresh action is never
                // called.
                this.GetAnalysisInfo(ref iGateID, ref sheetItemAnalysis);
                if (sheetItemAnalysis == null)
                {
                    return;
                }

                // Only meaObjects[0] sets the statistics axis, so the array must hold at least one
                // measurement.
                IComputeEngineStatistics stat = sheetItemAnalysis.Protocol.CreateStatistics();
                stat.SetBaseGate(iGateID);
                stat.Axes[0].SetParameter(meaObjects[0].ID);

                Measurement measurement = meaObjects[0];
                // Ungated, non-time data gets filtered minimum and maximum values, computed
                // through the axis's display transformation. Gated or time data gets the plain
                // minimum and maximum, with false passed to GetValues instead of true.
                if (iGateID == ComputeEngineConstants.Ungated
                    && measurement.MeasurementType != SignalMeasurement.Time)
                {
                    stat.ComputeFilterMax = true;
                    stat.ComputeFilterMin = true;
                    double dataFilterPercentage = Properties.Settings.Default.PlotFilterPercentage;
                    // The setting is capped at 1, and smaller values pass unchanged. For example,
                    // 1.5 becomes 1, while 0.02 stays 0.02.
                    if (dataFilterPercentage >= 1)
                    {
                        dataFilterPercentage = 1;
                    }

                    stat.PlotFilterPercentage = dataFilterPercentage;
                    // This AxisParameter is built only to derive the transformation and its
                    // coefficients for axisScale over the measurement's range.
                    AxisParameter axisParameter = new AxisParameter
                    {
                        Scale = axisScale,
                        Index = measurement.ID,
                        Range = measurement.Range
                    };
                    stat.SetDisplayTransformation(axisParameter.AxisTransformation, axisParameter.AxisTransformationCoefficients, measurement.Range);
                    stat.GetValues(measurementNames, meaObjects, true, refreshPlotAction);
                }
                else
                {
                    stat.ComputeMax = true;
                    stat.ComputeMin = true;
                    stat.GetValues(measurementNames, meaObjects, false, refreshPlotAction);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks the input value valid 
        /// </summary>
        /// <param name="nudOriginControl">The nud origin control.</param>
        /// <param name="nudMaxControl">The nud maximum control.</param>
        /// <param name="rbParameterLog">The rb parameter log.</param>
        /// <returns>bool</returns>
        protected static bool CheckInputValueValid(NumericUpDown nudOriginControl, NumericUpDown nudMaxControl, RadioButton rbParameterLog)
        {
            // A blank control makes the pair invalid before any bound is changed.
            if (nudOriginControl.Value == null || nudMaxControl.Value == null)
            {
                return false;
            }

            // The max control's Minimum follows the origin value on every call, including the
            // calls that return false.
            nudMaxControl.Minimum = (double)nudOriginControl.Value;

            // On a log axis, the origin's Maximum is set just below the max value. When max is 1,
            // subtracting 1 would give 0, so MinimumLogValue is subtracted instead. For example,
            // max 100 gives an origin Maximum of 99, and max 1 gives 1 minus MinimumLogValue.
            if (rbParameterLog.IsChecked == true && nudOriginControl.Value >= nudMaxControl.Value)
            {
                if (DoubleUtilities.AreClose((double)nudMaxControl.Value, 1))
                {
                    nudOriginControl.Maximum = (double)nudMaxControl.Value - Constants.MinimumLogValue;
                }
                else
                {
                    nudOriginControl.Maximum = (double)nudMaxControl.Value - 1;
                }

                return false;
            }
            else if (nudOriginControl.Value >= nudMaxControl.Value)
            {
                // On other scales, an origin at or above max is limited to max minus 1. For
                // example, max 50 gives an origin Maximum of 49.
                nudOriginControl.Maximum = (double)nudMaxControl.Value - 1;

                return false;
            }
            else
            {
                // When the pair is valid, the origin may rise as far as the current max value.
                nudOriginControl.Maximum = (double)nudMaxControl.Value;
            }

            return true;
        }

        /// <summary>
        /// Refines the terminal value.
        /// </summary>
        /// <param name="meaObjects">The measureObjects</param>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        /// <param name="sType">The Scale type.</param>
        /// <param name="nudOriginControl">The nud origin control.</param>
        /// <param name="nudMaxControl">The nud maximum control.</param>
        protected void RefineTerminalValue(Measurement[] meaObjects, ref double min, ref double max, Scale sType, NumericUpDown nudOriginControl, NumericUpDown nudMaxControl)
        {
            // A missing selection or control leaves min and max unchanged.
            if (this.currentState == null || nudOriginControl == null || nudMaxControl == null)
            {
                return;
            }

            // Time measurements skip the scale-mode conversion and use the time conversion
            // instead.
            bool bTime = meaObjects[0].MeasurementType == SignalMeasurement.Time;
            // The mode is read from the first sheet item's protocol. Modes other than Legacy and
            // Astrios leave the values in world units.
            ScaleModeType currentMode = this.currentState.SheetItems[0].Item.Protocol.CurrentMode;
            if (!bTime)
            {
                // Both ends leave world units here and return at the second switch. The clamping
                // in between therefore runs in the mode's units.
                switch (currentMode)
                {
                    case ScaleModeType.Legacy:
                        if (sType == Scale.Logarithmic)
                        {
                            LogarithmicScaleCoefficients coeff = meaObjects[0].ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                            min = meaObjects[0].WorldToLegacyForLog(min, coeff.Decades);
                            max = meaObjects[0].WorldToLegacyForLog(max, coeff.Decades);
                        }
                        else
                        {
                            min = meaObjects[0].WorldToLegacy(min);
                            max = meaObjects[0].WorldToLegacy(max);
                        }

                        break;
                    case ScaleModeType.Astrios:
                        if (sType == Scale.Logarithmic)
                        {
                            LogarithmicScaleCoefficients logCoeff = meaObjects[0].ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                            min = meaObjects[0].WorldToAstriosForLog(min, logCoeff.Decades);
                            max = meaObjects[0].WorldToAstriosForLog(max, logCoeff.Decades);
                        }
                        else
                        {
                            min = meaObjects[0].WorldToAstrios(min);
                            max = meaObjects[0].WorldToAstrios(max);
                        }

                        break;
                }
            }

            if (bTime)
            {
                // The time conversion depends on whether an acquisition is running. The same flag
                // is passed when converting back.
                max = meaObjects[0].WorldToTime(max, ApplicationState.CurrentState.IsAcquisition);
                min = meaObjects[0].WorldToTime(min, ApplicationState.CurrentState.IsAcquisition);
            }

            // These four checks force both ends into [origin Minimum, max Maximum]. For example,
            // with bounds 0 and 1000, min 1500 and max -3 become 1000 and 0. Likewise, min -5 and
            // max 1200 become 0 and 1000.
            if (min < nudOriginControl.Minimum)
            {
                min = nudOriginControl.Minimum;
            }

            if (max > nudMaxControl.Maximum)
            {
                max = nudMaxControl.Maximum;
            }

            if (max < nudOriginControl.Minimum)
            {
                max = nudOriginControl.Minimum;
            }

            if (min > nudMaxControl.Maximum)
            {
                min = nudMaxControl.Maximum;
            }

            if (!bTime)
            {
                switch (currentMode)
                {
                    case ScaleModeType.Legacy:
                        if (sType == Scale.Logarithmic)
                        {
                            LogarithmicScaleCoefficients coeff = meaObjects[0].ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                            min = meaObjects[0].LegacyToWorldForLog(min, coeff.Decades);
                            max = meaObjects[0].LegacyToWorldForLog(max, coeff.Decades);
                        }
                        else
                        {
                            min = meaObjects[0].LegacyToWorld(min);
                            max = meaObjects[0].LegacyToWorld(max);
                        }

                        break;
                    case ScaleModeType.Astrios:
                        if (sType == Scale.Logarithmic)
                        {
                            LogarithmicScaleCoefficients logCoeff = meaObjects[0].ScaleCoefficients[Scale.Logarithmic] as LogarithmicScaleCoefficients;
                            min = meaObjects[0].AstriosToWorldForLog(min, logCoeff.Decades);
                            max = meaObjects[0].AstriosToWorldForLog(max, logCoeff.Decades);
                        }
                        else
                        {
                            min = meaObjects[0].AstriosToWorld(min);
                            max = meaObjects[0].AstriosToWorld(max);
                        }

                        break;
                }
            }

            if (bTime)
            {
                max = meaObjects[0].TimeToWorld(max, ApplicationState.CurrentState.IsAcquisition);
                min = meaObjects[0].TimeToWorld(min, ApplicationState.CurrentState.IsAcquisition);
            }

            // Rounding happens after the values are back in world units.
            switch (sType)
            {
                case Scale.Linear:
                    // Linear ends widen outward to whole numbers, so 12.3 to 87.2 becomes 12 to
                    // 88. Both ends are then raised to at least MinimumLinearValue.
                    min = Math.Floor(min);
                    max = Math.Ceiling(max);

                    if (min < Constants.MinimumLinearValue)
                    {
                        min = Constants.MinimumLinearValue;
                    }

                    if (max < Constants.MinimumLinearValue)
                    {
                        max = Constants.MinimumLinearValue;
                    }

                    break;
                case Scale.Logarithmic:
                    // When either end is below 1, ends below 1 are rounded to LogDecimalPlaces and
                    // a max of 1 or more is ceiled. For example, 0.123456 to 99.2 becomes 0.1235
                    // to 100.
                    if (min < 1 || max < 1)
                    {
                        if (min < 1)
                        {
                            min = Math.Round(min, LogDecimalPlaces);
                        }

                        if (max < 1)
                        {
                            max = Math.Round(max, LogDecimalPlaces);
                        }
                        else
                        {
                            max = Math.Ceiling(max);
                        }
                    }
                    else
                    {
                        // With both ends at 1 or more, log ends widen to whole numbers just as
                        // linear ends do.
                        min = Math.Floor(min);
                        max = Math.Ceiling(max);
                    }

                    // Neither end may fall below the measurement's logarithmic minimum.
                    if (min < meaObjects[0].Minimum(Scale.Logarithmic))
                    {
                        min = meaObjects[0].Minimum(Scale.Logarithmic);
                    }

                    if (max < meaObjects[0].Minimum(Scale.Logarithmic))
                    {
                        max = meaObjects[0].Minimum(Scale.Logarithmic);
                    }

                    break;
            }
        }

        /// <summary>
        /// Gets the width of the text block.
        /// </summary>
        /// <param name="bLogAxis">if set to <c>true</c> [b log axis].</param>
        /// <param name="nudControl">The nud control.</param>
        /// <returns>The width of the text block</returns>
        public static double GetTextBlockWidth(bool bLogAxis, NumericUpDown nudControl)
        {
            // The typeface is built from the control's own font, so the measured width matches
            // what the control renders.
            FontFamily family = nudControl.FontFamily;
            double size = nudControl.FontSize;
            FontStretch stretch = nudControl.FontStretch;
            FontStyle style = nudControl.FontStyle;
            FontWeight weight = nudControl.FontWeight;
            Typeface typeFace = new Typeface(family, style, weight, stretch);

            // The width is measured from a run of zero digits, with a longer run for log axes.
            string textValue = "00000000000";
            if (bLogAxis)
            {
                textValue = "000000000000000";
            }

            FormattedText formatText = new FormattedText(
                textValue,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeFace,
                size,
                Brushes.Black);

            // A measured width under 60 gives a fixed 74. Otherwise the result is the measured
            // width plus 10, so 80 gives 90. Note that 59 gives 74 while 60 gives 70.
            return formatText.WidthIncludingTrailingWhitespace < 60 ? 74 : formatText.WidthIncludingTrailingWhitespace + 10;
        }

        /// <summary>
        /// Sets the range text block value.
        /// </summary>
        /// <param name="infoValue">The information value.</param>
        /// <param name="rbParameterLog">The rb parameter log.</param>
        /// <param name="nudControl">The numericUpDown control.</param>
        protected void SetRangeTextBlockValue(double? infoValue, RadioButton rbParameterLog, NumericUpDown nudControl)
        {
            double? value = null;
            // The step size is always 1, whatever the scale.
            nudControl.Change = 1;

            // Reading IsChecked.Value requires the log button's IsChecked to be non-null.
            if (rbParameterLog.IsChecked.Value)
            {
                if (infoValue != null)
                {
                    // Legacy mode always shows LogDecimalPlaces on a log axis. Other modes show
                    // them only below 1, so 0.05 gets 4 places and 250 gets 0. This line needs
                    // currentState and its first sheet item.
                    if (this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Legacy)
                    {
                        nudControl.DecimalPlaces = LogDecimalPlaces;
                    }
                    else
                    {
                        if (infoValue < 1 && infoValue != null)
                        {
                            nudControl.DecimalPlaces = LogDecimalPlaces;
                        }
                        else
                        {
                            nudControl.DecimalPlaces = LineLogicleDecimalPlaces;
                        }
                    }

                    value = infoValue.Value;
                }

                // The width is set even when infoValue is null. In that case Value becomes null,
                // which blanks the control.
                nudControl.Width = GetTextBlockWidth(true, nudControl);
            }
            else
            {
                if (infoValue != null)
                {
                    nudControl.Change = 1;
                    nudControl.DecimalPlaces = LineLogicleDecimalPlaces;
                    // Math.Round with no mode rounds halves to the even neighbour. So 12.5 shows
                    // 12 and 13.5 shows 14.
                    value = Math.Round(infoValue.Value);
                }

                nudControl.Width = GetTextBlockWidth(false, nudControl);
            }

            nudControl.Value = value;
        }

        #region Private Method

        /// <summary>
        /// Finds the auto fit able negative width.
        /// </summary>
        /// <param name="rangeMax">The range maximum.</param>
        /// <param name="autoMin">The automatic minimum.</param>
        /// <returns>AutoFitable negative width</returns>
        protected static double FindAutoFitableNegWidth(double rangeMax, double autoMin)
        {
            double defaultlogicleDecade = Constants.DefaultLogicleDecade;
            // The candidate widths are tried in ascending order. The first one whose rounded
            // InverseLogicle of 0 is at or below autoMin wins.
            double[] widthArr = new double[] { 0.1, 0.15, 0.2, 0.25, 0.3, 0.4, 0.45, 0.5 };
            // If no candidate meets autoMin, the last and largest width, 0.5, is returned.
            double negWidth = widthArr[7];
            foreach (double width in widthArr)
            {
                double widthTemp = width;
                double tempValue = Math.Round(KaluzaMath.InverseLogicle(0, rangeMax, widthTemp, defaultlogicleDecade));
                if (tempValue <= autoMin)
                {
                    negWidth = widthTemp;
                    break;
                }
            }

            return negWidth;
        }

        /// <summary>
        /// Finds the automatic logarithm decade.
        /// </summary>
        /// <param name="min">The minimum.</param>
        /// <param name="max">The maximum.</param>
        /// <param name="previousDecade">The previous decade.</param>
        /// <param name="range">The range.</param>
        /// <returns>The automatic log decade</returns>
        protected static double FindAutoLogDecade(ref double min, ref double max, double previousDecade, double range)
        {
            // If both ends lie above range divided by 10 to the previous decade, that decade is
            // kept. For example, range 100000 with decade 4 keeps 4 when min and max both exceed
            // 10.
            double offset = range / Math.Pow(10, previousDecade);
            if (max > offset && min > offset)
            {
                return previousDecade;
            }

            // Otherwise min and max are clamped into [range / 10^7, range]. Because they are ref
            // parameters, the caller sees the clamped values.
            double offsetMin = range / Math.Pow(10, 7);
            min = Math.Min(Math.Max(offsetMin, min), range);
            max = Math.Min(Math.Max(offsetMin, max), range);

            // The decade is log10 of range over min, limited to 1 through 7. With range 100000:
            // min 1 gives 5, min 0 is raised to 0.01 and gives 7, and min 50000 gives about 0.3,
            // which rises to 1.
            double autoLogDecade = Math.Log10(Math.Abs(range / min));
            autoLogDecade = Math.Min(Math.Max(1, autoLogDecade), 7);

            return autoLogDecade;
        }
        #endregion
    }
}
