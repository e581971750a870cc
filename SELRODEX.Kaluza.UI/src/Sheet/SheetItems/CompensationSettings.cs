/*
 * Turns spillover compensation between the X and Y detectors of a bivariate plot into sliders on
 * the plot's secondary axes, and slider moves back into model actions. Update must run first: it
 * decides whether sliders show, caches both detectors and reads the two spillover values from the
 * protocol's compensation, or sets them to NaN. ApplySettings then pushes the scaled values and
 * limits onto the sliders. GenerateAction scales a slider value back and wraps it in a
 * SetInteractiveSpilloverValueAction for the cached detector pair.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using ApplicationResources = SELRODEX.Kaluza.UI.Properties.Resources;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    public class CompensationSettings
    {
        /// <summary>
        /// UI values are model values times 100, so a stored spillover of 0.25 shows as 25;
        /// GenerateAction divides by the same factor.
        /// </summary>
        private const double Spillover_Scale_From_Model_To_UI = 100.0;
        private double _SpilloverX, _SpilloverY;
        private readonly ISheetItemHost Host;
        private readonly BasicPlotSheetItemPresenter Presenter;
        internal Detector XDetector, YDetector;
        
        public CompensationSettings(BasicPlotSheetItemPresenter presenter)
        {
            Presenter = presenter;
            Host = presenter.Host;
        }

        public int DisplayedDigits
        {
            get; private set;
        }

        public bool ShowCompensationSliders
        {
            get;
            private set;
        }

        public double SpilloverX
        {
            get { return _SpilloverX*Spillover_Scale_From_Model_To_UI; }
        }

        public double SpilloverXMin
        {
            // The lower limit is the floor of the model value capped at 0, scaled and clamped at
            // -500: 0.25 gives 0, -2.4 gives a floor of -3 and so -300, and -6 gives -500; a NaN
            // value gives a NaN limit, which is not applied because the sliders are then hidden.
            get { return Math.Max(-500.0, Math.Min(0.0, Math.Floor(_SpilloverX)) * Spillover_Scale_From_Model_To_UI); }
        }

        public double SpilloverXMax
        {
            // The upper limit is the ceiling of the model value but at least 1, scaled and clamped
            // at 500: 0.25 gives 100, 1.3 gives 200, and 7.2 gives 500.
            get { return Math.Min(500.0, Math.Max(1.0, Math.Ceiling(_SpilloverX)) * Spillover_Scale_From_Model_To_UI); }
        }

        public double SpilloverY
        {
            get { return _SpilloverY*Spillover_Scale_From_Model_To_UI; }
        }

        public double SpilloverYMin
        {
            get { return Math.Max(-500.0, Math.Min(0.0, Math.Floor(_SpilloverY)) * Spillover_Scale_From_Model_To_UI); }
        }

        public double SpilloverYMax
        {
            get { return Math.Min(500.0, Math.Max(1.0, Math.Ceiling(_SpilloverY)) * Spillover_Scale_From_Model_To_UI); }
        }
        
        public void Update(AxisSettings xAxis, AxisSettings yAxis)
        {
            DisplayedDigits = Properties.Settings.Default.User_Options_Compensation_NumberDecimalPlaces;

            var compensationActive = (Host.InteractionMode == InteractionMode.Interactive)
                && (Host.Model.Analysis.CompensationMode == CompensationMode.Spillover);
            // Both axes must exist and be compensatable; otherwise the else branch hides the
            // sliders and sets both values to NaN.
            var allowedByAxes = (xAxis != null) && (yAxis != null) && xAxis.IsCompensatable && yAxis.IsCompensatable;

            if (compensationActive && allowedByAxes)
            {
                // make sure we are in an interactive session, have spillover compensation active

                var dataSetRef = Presenter.DataSetRef;

                XDetector = xAxis.Measurement.Detector;
                YDetector = yAxis.Measurement.Detector;
                // only show the sliders if the detectors aren't the same and the dataset is a single stain control
                ShowCompensationSliders = !ReferenceEquals(XDetector, YDetector) 
                    && (Host.WorklistEntry.ContainerType != ContainerType.Folder || Host.WorklistEntry.Children[dataSetRef.Index].ComponentType == ComponentType.SingleComponent);
                // The X slider reads the spillover indexed [X, Y] and the Y slider the reverse
                // pair, matching the selections GenerateAction builds.
                _SpilloverX = dataSetRef.Protocol.Compensation.Spillover[XDetector, YDetector];
                _SpilloverY = dataSetRef.Protocol.Compensation.Spillover[YDetector, XDetector];
            }
            else
            {
                ShowCompensationSliders = false;
                _SpilloverX = double.NaN;
                _SpilloverY = double.NaN;
            }
        }

        public IAction GenerateAction(BivariateAxis axis, double newSpillover, DateTime? interactionStart)
        {
            // Converts the slider value back to model units, so 25 becomes 0.25.
            var spillover = newSpillover/Spillover_Scale_From_Model_To_UI;
            switch (axis)
            {
                case BivariateAxis.X:
                    {
                        var selection = new DetectorSpilloverSelection(XDetector, YDetector);
                        return new SetInteractiveSpilloverValueAction(selection, interactionStart, spillover);
                    }
                case BivariateAxis.Y:
                    {
                        var selection = new DetectorSpilloverSelection(YDetector, XDetector);
                        return new SetInteractiveSpilloverValueAction(selection, interactionStart, spillover);
                    }
                default:
                    // Only the X and Y axes carry sliders; any other axis value throws.
                    throw new InvalidOperationException();
            }
        }
        
        public void ApplySettings(PlotControl plotDisplay, bool updateLimits)
        {
            // An axis that is not a LabeledAxis is skipped.
            ApplySettingsToAxis(plotDisplay.PlotSurface.XAxis2 as LabeledAxis, updateLimits, SpilloverXMin, SpilloverXMax, SpilloverX);
            ApplySettingsToAxis(plotDisplay.PlotSurface.YAxis2 as LabeledAxis, updateLimits, SpilloverYMin, SpilloverYMax, SpilloverY);
        }

        private void ApplySettingsToAxis(LabeledAxis axis, bool updateLimits, double min, double max, double value)
        {
            if (axis == null)
                return;

            axis.ShowSlider = ShowCompensationSliders;
            if (!ShowCompensationSliders)
                return;

            axis.Slider.AutoToolTipPrecision = DisplayedDigits;
            axis.Slider.SmallChange = CompensationSliderSmallChange;
            axis.Slider.LargeChange = CompensationSliderLargeChange;
            // Direction and limits are only reset when the caller asks for it, but the value is
            // set on every call.
            if (updateLimits)
            {
                axis.Slider.IsDirectionReversed = true;
                axis.Slider.Minimum = min;
                axis.Slider.Maximum = max;
            }
            axis.Slider.Value = value;
            axis.DataContext = CompensationSliderContext;
        }

        private static readonly Uri CompensationSliderContext = new Uri("pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/gauge.png");
        private const double CompensationSliderSmallChange = 0.1;
        private const double CompensationSliderLargeChange = 1.0;
    }
}
