/*
 * Decides, for each axis of a plot sheet item, whether a detector voltage slider is shown and with
 * which range and value, but only while the application is acquiring. Update builds an
 * AxisVoltageSettings for X and Y from the axis measurement and the current hardware
 * configuration. ApplySettings then pushes those results onto the plot's labeled axes, and
 * GenerateAction turns a slider move into a SetVoltage action on the matching detector. Update
 * must run first, because the other two methods read the X and Y it stores.
 */
using System;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.CytometerDriver;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    internal class VoltageSettings
    {
        #region Constants

        private static readonly Uri VoltageSliderDataContext = new Uri("pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/flash_yellow.png");
        private const double VoltageSliderSmallChange = 1;
        private const double VoltageSliderLargeChange = 10;
        private const int VoltageSliderDisplayedDigits = 0;

        #endregion

        #region Helper classes

        internal class AxisVoltageSettings
        {
            /// <summary>
            /// Matched by detector name against the hardware configuration; stays null when no
            /// configured detector has that name or the constructor returned early.
            /// </summary>
            private readonly DetectorInformation Information;

            public AxisVoltageSettings(BasicPlotSheetItemPresenter presenter, AxisSettings axis)
            {
                // An early return leaves Detector, Information and Selection null and IsHidden
                // false, so IsValid is false for this axis.
                if (presenter == null || axis == null || axis.Measurement == null || !axis.Measurement.IsValid) return;
                var config = HardwareConfiguration.Current;
                if (config == null) return;

                Detector = axis.Measurement.Detector;
                Information = config.Detectors.FirstOrDefault(c => Model.Detector.NameComparer.Equals(c.Name, Detector.Name));
                Selection = new DetectorSelection(Detector);

                // Time axes have no detector voltage, so they are hidden rather than invalid; a
                // hidden axis does not block sliders on the other axis.
                IsHidden = (axis.Measurement.MeasurementType == SignalMeasurement.Time);
            }

            public Detector Detector { get; private set; }
            public bool IsValid { get { return (!IsHidden && Information != null && Detector != null); } }

            /// <summary>
            /// Value, Minimum and Maximum dereference Detector and Information without checks, so
            /// they may only be read when IsValid is true.
            /// </summary>
            public int Value { get { return Detector.Voltage; } }
            public int Minimum { get { return Information.MinimumVoltage; } }
            public int Maximum { get { return Information.MaximumVoltage; } }

            public DetectorSelection Selection { get; private set; }
            public bool IsHidden { get; set; }
        }

        #endregion

        #region Reflected properties: X, Y

        internal AxisVoltageSettings X { get; private set; }
        internal AxisVoltageSettings Y { get; private set; }

        #endregion

        #region Private Attributes

        private readonly BasicPlotSheetItemPresenter Presenter;

        #endregion

        #region Constructor

        public VoltageSettings(BasicPlotSheetItemPresenter presenter)
        {
            Presenter = presenter;
        }

        #endregion

        #region Public Properties (Read Only)

        /// <summary>
        /// True only when no interaction mode is active, the application setting allows sliders,
        /// and each axis is either valid or hidden. For example, an X detector missing from the
        /// hardware configuration suppresses the Y slider too.
        /// </summary>
        public bool ShowVoltageSliders { get; private set; }

        #endregion

        #region Public methods: Update(...), ApplySettings(...)

        public void Update( AxisSettings xAxis,  AxisSettings yAxis )
        {
            // Outside acquisition, X, Y and ShowVoltageSliders keep whatever the previous call
            // left.
            if (!ApplicationState.CurrentState.IsAcquisition) return;

            // Compute the required settings...
            X = new AxisVoltageSettings(Presenter, xAxis);
            Y = new AxisVoltageSettings(Presenter, yAxis);
            // Y is hidden when there is no Y axis or it uses the same detector object as X, so a
            // shared detector gets a single slider. Two axes with null detectors also compare
            // equal here.
            Y.IsHidden |= (ReferenceEquals(X.Detector, Y.Detector) || yAxis == null);

            // Would a slider be shown on this axis ?
            ShowVoltageSliders = (Presenter.Host.InteractionMode == InteractionMode.None && ApplicationState.CurrentState.ShowVoltageSliders &&
                                    (X.IsValid || X.IsHidden) && (Y.IsValid || Y.IsHidden));
        }

        public IAction GenerateAction(BivariateAxis axis, int newVoltage, bool isNewInteraction)
        {
            switch (axis)
            {
                case BivariateAxis.X: return new SetVoltage(X.Selection, newVoltage, isNewInteraction);
                case BivariateAxis.Y: return new SetVoltage(Y.Selection, newVoltage, isNewInteraction);
                // Only X and Y carry a slider; any other axis value is rejected.
                default: throw new InvalidOperationException();
            }
        }

        public void ApplySettings(PlotControl plotDisplay, bool updateLimits)
        {
            if (!ApplicationState.CurrentState.IsAcquisition) return;

            // The "as" cast yields null for axis types other than LabeledAxis, and
            // ApplySettingsToAxis skips those.
            ApplySettingsToAxis(plotDisplay.PlotSurface.XAxis1 as LabeledAxis, X, updateLimits);
            ApplySettingsToAxis(plotDisplay.PlotSurface.YAxis1 as LabeledAxis, Y, updateLimits);
        }

        private void ApplySettingsToAxis(LabeledAxis axis, AxisVoltageSettings settings, bool updateLimits)
        {
            if (axis == null) return;
            // The data context is set even when the slider ends up hidden.
            axis.DataContext = VoltageSliderDataContext;

            // No slider, nothing more to do
            axis.ShowSlider = settings.IsValid && ShowVoltageSliders;

            // Stopping here keeps the invalid Minimum, Maximum and Value getters from being read.
            if (!axis.ShowSlider) return;

            // Apply new settings
            axis.Slider.AutoToolTipPrecision = VoltageSliderDisplayedDigits;
            axis.Slider.SmallChange = VoltageSliderSmallChange;
            axis.Slider.LargeChange = VoltageSliderLargeChange;

            // With updateLimits false, the existing range and direction are kept and only the
            // value is refreshed.
            if (updateLimits)
            {
                axis.Slider.IsDirectionReversed = false;
                axis.Slider.Minimum = settings.Minimum;
                axis.Slider.Maximum = settings.Maximum;
            }

            axis.Slider.Value = settings.Value;
        }

        #endregion
    }
}
