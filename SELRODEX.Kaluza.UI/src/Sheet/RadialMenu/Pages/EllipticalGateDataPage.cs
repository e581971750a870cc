/*
 * Edits the centre, radii and angle of the selected elliptical gates through numeric boxes on a
 * radial menu page. Update collects the gates' settings with a visitor, sets the X/Y box limits
 * and precision from the first gate and its sheet item, and fills the boxes while _updating is
 * set. When the user changes a box, GateBoxValueChanged converts the position back and executes a
 * ModifyEllipseGateAction on the model. The flag stops the boxes' own change events, raised while
 * Update fills them, from issuing that action.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Interaction logic for EllipticalGateDataPage.xaml
    /// </summary>
    public partial class EllipticalGateDataPage : BaseGateDataRadialPage
    {
        /// <summary>
        /// True while Update writes the boxes, so the value-changed events this raises are ignored.
        /// </summary>
        private bool _updating;

        public EllipticalGateDataPage()
        {
            InitializeComponent();
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
        }

        private void ButtonClicked(Object sender, RoutedEventArgs e)
        {
            // Marks button clicks inside the page as handled, so they stop here instead of
            // bubbling further up the element tree.
            e.Handled = true;
        }

        public override void Update(SelectionState state)
        {
            this.currentState = state;

            // The linked-gates component is refreshed even for a null state, because this call
            // comes before the early return.
            _LinkedGatesComponent.Update(state);

            if (this.currentState == null)
            {
                return;
            }

            // Every selected gate is visited. Any gate that is not elliptical or radar elliptical
            // makes the accumulator throw InvalidOperationException.
            GateSettingsAccumulator settingsAccumulator = new GateSettingsAccumulator();
            foreach (Gate gate in this.currentState.Gates)
            {
                gate.Accept(settingsAccumulator);
            }

            try
            {
                _updating = true;
                // Limits and decimal places come from the first gate only, so Gates must hold at
                // least one gate.
                UpdateBoxLimit(this.currentState.Gates[0]);
                UpdateBoxValue(settingsAccumulator);
            }
            finally
            {
                _updating = false;
            }
        }

        /// <summary>
        /// Update Editor with data.
        /// </summary>
        private void UpdateBoxValue(GateSettingsAccumulator settingsAccumulator)
        {
            double? x = settingsAccumulator.X;
            double? y = settingsAccumulator.Y;

            // Only plain EllipticalGate positions are mapped from world to display units.
            // RadarEllipticalGate positions, the radii and the angle are shown as stored. A null X
            // or Y stays null and leaves the box without a value.
            if (this.currentState.Gates[0] is EllipticalGate)
            {
                if (x.HasValue)
                {
                    x = WorldToDisplay(x.Value, AxisX);
                }

                if (y.HasValue)
                {
                    y = WorldToDisplay(y.Value, AxisY);
                }
            }

            _XPositionBox.Value = x;
            _YPositionBox.Value = y;
            _XRadiusBox.Value = settingsAccumulator.RadiusX;
            _YRadiusBox.Value = settingsAccumulator.RadiusY;
            _AngleBox.Value = settingsAccumulator.Angle;
        }

        private void GateBoxValueChanged(Object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (_updating || this.currentState == null)
            {
                return;
            }

            var x = _XPositionBox.Value;
            var y = _YPositionBox.Value;

            // This is the inverse of UpdateBoxValue. For a plain EllipticalGate, each display
            // value goes back to world units and then through the axis to logical units before it
            // is sent. The radius and angle boxes are passed on unchanged.
            if (this.currentState.Gates[0] is EllipticalGate)
            {
                if (x.HasValue)
                {
                    x = DisplayToWorld(x.Value, AxisX);
                }

                if (y.HasValue)
                {
                    y = DisplayToWorld(y.Value, AxisY);
                }

                if (x.HasValue)
                {
                    x = AxisX.WorldToLogical(x.Value);
                }

                if (y.HasValue)
                {
                    y = AxisY.WorldToLogical(y.Value);
                }
            }

            this.currentState.Host.Model.Execute(new ModifyEllipseGateAction(this.currentState.GateSelection, RadialMenuUtilities.IsNewInteraction(),
                                                                  x, y,
                                                                  _XRadiusBox.Value, _YRadiusBox.Value, _AngleBox.Value));
        }

        private void UpdateBoxLimit(Gate obj)
        {

            // Gates other than EllipticalGate keep the full logical range as box limits.
            double minX = Constants.MinimumLogicalValue;
            double maxX = Constants.MaximumLogicalValue;
            double minY = Constants.MinimumLogicalValue;
            double maxY = Constants.MaximumLogicalValue;

            // For ellipse gates, convert from World coordinates to Display (ie. linear) coordinates.
            if (obj is EllipticalGate)
            {
                // The axis coefficient range is mapped to display units, so the limits use the
                // same units that UpdateBoxValue writes into the boxes.
                minX = AxisX.CoefficientMin;
                maxX = AxisX.CoefficientMax;
                minY = AxisY.CoefficientMin;
                maxY = AxisY.CoefficientMax;

                minX = WorldToDisplay(minX, AxisX);
                maxX = WorldToDisplay(maxX, AxisX);
                minY = WorldToDisplay(minY, AxisY);
                maxY = WorldToDisplay(maxY, AxisY);
            }

            _XPositionBox.Minimum = minX;
            _XPositionBox.Maximum = maxX;
            _YPositionBox.Minimum = minY;
            _YPositionBox.Maximum = maxY;

            // Legacy scale mode shows positions with four decimal places; other modes show two.
            if (this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Legacy)
            {
                _XPositionBox.DecimalPlaces = 4;
                _YPositionBox.DecimalPlaces = 4;
            }
            else
            {
                _XPositionBox.DecimalPlaces = 2;
                _YPositionBox.DecimalPlaces = 2;
            }
        }

        /// <summary>
        /// Gate visitor that folds the settings of all visited gates into one set of nullable
        /// values. The first gate seeds the values, and each later gate is combined with the
        /// running values through RadialMenuUtilities.MergeValues. Only the two elliptical gate
        /// kinds are accepted.
        /// </summary>
        private class GateSettingsAccumulator : IGateVisitor
        {
            private Boolean _initialized;

            public double? X { get; private set; }

            public double? Y { get; private set; }

            public Double? RadiusX { get; private set; }

            public Double? RadiusY { get; private set; }

            public Double? Angle { get; private set; }


            public void Visit(EllipticalGate gate)
            {
                // The _initialized flag, not a null check, marks the first gate, so the values are
                // seeded exactly once per accumulator.
                if (_initialized)
                {
                    X = RadialMenuUtilities.MergeValues(X, gate.X);
                    Y = RadialMenuUtilities.MergeValues(Y, gate.Y);
                    RadiusX = RadialMenuUtilities.MergeValues(RadiusX, gate.A);
                    RadiusY = RadialMenuUtilities.MergeValues(RadiusY, gate.B);
                    Angle = RadialMenuUtilities.MergeValues(Angle, gate.Angle);
                    return;
                }

                X = gate.X;
                Y = gate.Y;
                RadiusX = gate.A;
                RadiusY = gate.B;
                Angle = gate.Angle;
                _initialized = true;
            }

            /// <summary>
            /// Handled the same way as EllipticalGate, reading the same members.
            /// </summary>
            public void Visit(RadarEllipticalGate gate)
            {
                if (_initialized)
                {
                    X = RadialMenuUtilities.MergeValues(X, gate.X);
                    Y = RadialMenuUtilities.MergeValues(Y, gate.Y);
                    RadiusX = RadialMenuUtilities.MergeValues(RadiusX, gate.A);
                    RadiusY = RadialMenuUtilities.MergeValues(RadiusY, gate.B);
                    Angle = RadialMenuUtilities.MergeValues(Angle, gate.Angle);
                    return;
                }

                X = gate.X;
                Y = gate.Y;
                RadiusX = gate.A;
                RadiusY = gate.B;
                Angle = gate.Angle;
                _initialized = true;
            }

            public void Visit(BooleanGate gate)
            {
                // Non-elliptical gates cannot be edited on this page, so visiting one is treated
                // as an invalid call.
                throw new InvalidOperationException();
            }

            public void Visit(LinearGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(PolygonalGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RadarPolygonalGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RadarRectangularGate gate)
            {
                throw new InvalidOperationException();
            }

            public void Visit(RectangularGate gate)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
