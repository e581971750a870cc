using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Common;
using System.Windows.Markup;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	/// <summary>
	/// This class is responsible for updating the Gate controls.
	/// </summary>
	public partial class RectangularGateDataPage : BaseGateDataRadialPage
	{
		private bool _updating;

		/// <summary>
		/// Initializes a new instance of the RectangularGateDataPage class.
		/// </summary>
		public RectangularGateDataPage()
		{
			InitializeComponent();
			// The handler is added for button clicks from every child, including the linked gates
			// component.
			this.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));
		}

		/// <summary>
		/// Called when a button is clicked, and marks the event as handled so that it does not bubble up to the main window
		/// and cause a command to be issued.
		/// </summary>
		private void ButtonClicked(object sender, RoutedEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Updates the controls to reflect the currently selected items.
		/// </summary>
		/// <param name="state">State object containing the selected items.</param>
		public override void Update(SelectionState state)
		{
			this.currentState = state;
			// The linked gates component is updated before the null check, so it also gets a null
			// state and can clear itself.
			_LinkedGatesComponent.Update(state);

			if (this.currentState == null)
			{
				return;
			}

			GateSettingsAccumulator settingsAccumulator = new GateSettingsAccumulator();
			// Every selected gate must be rectangular or radar rectangular; other gate types make
			// the accumulator throw InvalidOperationException.
			foreach (var gate in this.currentState.Gates)
			{
				gate.Accept(settingsAccumulator);
			}

			try
			{
				// The flag stops the value boxes' change events from running GateBoxValueChanged
				// and issuing actions while they are being filled from the model.
				_updating = true;
				// Limits are taken from the first gate only and set before the values, so the
				// values are not clamped against the previous selection's limits.
				UpdateBoxLimit(this.currentState.Gates[0]);
				UpdateBoxValue(settingsAccumulator);
			}
			finally
			{
				_updating = false;
			}
		}

		/// <summary>
		/// Update the box value.
		/// </summary>
		/// <param name="settingsAccumulator">Settings from the current state object.</param>
		private void UpdateBoxValue(GateSettingsAccumulator settingsAccumulator)
		{
			System.Nullable<double> x0 = settingsAccumulator.X0;
			System.Nullable<double> y0 = settingsAccumulator.Y0;
			System.Nullable<double> x1 = settingsAccumulator.X1;
			System.Nullable<double> y1 = settingsAccumulator.Y1;
			// Only the first gate decides whether coordinates are converted to display units; for
			// a radar rectangular gate the merged values are shown as stored.
			var firstGate = this.currentState.Gates[0];
			if (firstGate is RectangularGate)
			{
				if (x0.HasValue)
				{
					// A null coordinate means the selected gates disagree, and it is passed
					// through so the box shows no value.
					x0 = WorldToDisplay(x0.Value, AxisX);
				}

				if (y0.HasValue)
				{
					y0 = WorldToDisplay(y0.Value, AxisY);
				}

				if (x1.HasValue)
				{
					x1 = WorldToDisplay(x1.Value, AxisX);
				}

				if (y1.HasValue)
				{
					y1 = WorldToDisplay(y1.Value, AxisY);
				}
			}
			_X0PositionBox.Value = x0;
			_Y0PositionBox.Value = y0;
			_X1PositionBox.Value = x1;
			_Y1PositionBox.Value = y1;
		}

		/// <summary>
		/// Handler for box value change events that will update the gate selection.
		/// </summary>
		private void GateBoxValueChanged(
			object sender,
			RoutedPropertyChangedEventArgs<System.Nullable<double>> e)
		{
			if (_updating || this.currentState == null)
			{
				return;
			}

			System.Nullable<double> x0 = _X0PositionBox.Value;
			System.Nullable<double> y0 = _Y0PositionBox.Value;
			System.Nullable<double> x1 = _X1PositionBox.Value;
			System.Nullable<double> y1 = _Y1PositionBox.Value;
			var firstGate = this.currentState.Gates[0];
			if (firstGate is RectangularGate)
			{
				if (x0.HasValue)
				{
					// The inverse of UpdateBoxValue: display to world, then world to logical, in
					// that order. A null box value is passed on unchanged to the action.
					x0 = DisplayToWorld(x0.Value, AxisX);
				}

				if (y0.HasValue)
				{
					y0 = DisplayToWorld(y0.Value, AxisY);
				}

				if (x1.HasValue)
				{
					x1 = DisplayToWorld(x1.Value, AxisX);
				}

				if (y1.HasValue)
				{
					y1 = DisplayToWorld(y1.Value, AxisY);
				}

				if (x0.HasValue)
				{
					x0 = AxisX.WorldToLogical(x0.Value);
				}

				if (x1.HasValue)
				{
					x1 = AxisX.WorldToLogical(x1.Value);
				}

				if (y0.HasValue)
				{
					y0 = AxisY.WorldToLogical(y0.Value);
				}

				if (y1.HasValue)
				{
					y1 = AxisY.WorldToLogical(y1.Value);
				}
			}
			// IsNewInteraction decides whether this edit starts a new undo step or joins the
			// previous one, so quick repeated spins give a single entry.
			this.currentState.Host.Model.Execute(new ModifyRectangularGateAction(this.currentState.GateSelection, x0, y0, x1, y1, RadialMenuUtilities.IsNewInteraction()));
		}

		/// <summary>
		/// Update the box limits.
		/// </summary>
		/// <param name="gate">The gate.</param>
		private void UpdateBoxLimit(Gate gate)
		{
			double xMin = Core.Constants.MinimumLogicalValue;
			double xMax = Core.Constants.MaximumLogicalValue;
			double yMin = Core.Constants.MinimumLogicalValue;
			double yMax = Core.Constants.MaximumLogicalValue;
			if (gate is RectangularGate)
			{
				// For rectangular gates the limits are the axis coefficient range converted to
				// display units; otherwise the fixed logical range is used.
				xMin = AxisX.CoefficientMin;
				xMax = AxisX.CoefficientMax;
				yMin = AxisY.CoefficientMin;
				yMax = AxisY.CoefficientMax;
				xMin = WorldToDisplay(xMin, AxisX);
				xMax = WorldToDisplay(xMax, AxisX);
				yMin = WorldToDisplay(yMin, AxisY);
				yMax = WorldToDisplay(yMax, AxisY);
			}

			_X0PositionBox.Minimum = xMin;
			_X0PositionBox.Maximum = xMax;
			_X1PositionBox.Minimum = xMin;
			_X1PositionBox.Maximum = xMax;
			_Y0PositionBox.Minimum = yMin;
			_Y0PositionBox.Maximum = yMax;
			_Y1PositionBox.Minimum = yMin;
			_Y1PositionBox.Maximum = yMax;

			// The decimal places follow the scale mode of the first selected sheet item only.
			if (this.currentState.SheetItems[0].Item.Protocol.CurrentMode == ScaleModeType.Legacy)
			{
				_X0PositionBox.DecimalPlaces = 4;
				_X1PositionBox.DecimalPlaces = 4;
				_Y0PositionBox.DecimalPlaces = 4;
				_Y1PositionBox.DecimalPlaces = 4;
			}
			else
			{
				_X0PositionBox.DecimalPlaces = 2;
				_X1PositionBox.DecimalPlaces = 2;
				_Y0PositionBox.DecimalPlaces = 2;
				_Y1PositionBox.DecimalPlaces = 2;
			}
		}

		/// <summary>
		/// This class responds to the Accept callback to accumulate gate editing settings.
		/// </summary>
		private class GateSettingsAccumulator : IGateVisitor
		{
			/// <summary>
			/// Min X value, or null if this is not the first visit.
			/// </summary>
			public double? X0 { get; private set; }

			/// <summary>
			/// Max X value, or null if not the first visit.
			/// </summary>
			public double? X1 { get; private set; }

			/// <summary>
			/// Min Y value, or null if this is not the first visit.
			/// </summary>
			public double? Y0 { get; private set; }

			/// <summary>
			/// Max Y value, or null if not the first visit.
			/// </summary>
			public double? Y1 { get; private set; }

			/// <summary>
			/// Set to true when the first visit is called.
			/// </summary>
			private bool _initialized;

			/// <summary>
			/// Visit a rectangular gate.
			/// </summary>
			/// <param name="gate">The gate.</param>
			public void Visit(RadarRectangularGate gate)
			{
				// The first visit copies the values and later visits merge them, so a coordinate
				// that differs between gates becomes null.
				if (_initialized)
				{
					X0 = RadialMenuUtilities.MergeValues(X0, gate.X0);
					X1 = RadialMenuUtilities.MergeValues(X1, gate.X1);
					Y0 = RadialMenuUtilities.MergeValues(Y0, gate.Y0);
					Y1 = RadialMenuUtilities.MergeValues(Y1, gate.Y1);
				}
				else
				{
					X0 = gate.X0;
					X1 = gate.X1;
					Y0 = gate.Y0;
					Y1 = gate.Y1;
					_initialized = true;
				}
			}

			/// <summary>
			/// Visit a rectangular gate.
			/// </summary>
			/// <param name="gate">The gate.</param>
			public void Visit(RectangularGate gate)
			{
				if (_initialized)
				{
					X0 = RadialMenuUtilities.MergeValues(X0, gate.X0);
					X1 = RadialMenuUtilities.MergeValues(X1, gate.X1);
					Y0 = RadialMenuUtilities.MergeValues(Y0, gate.Y0);
					Y1 = RadialMenuUtilities.MergeValues(Y1, gate.Y1);
				}
				else
				{
					X0 = gate.X0;
					X1 = gate.X1;
					Y0 = gate.Y0;
					Y1 = gate.Y1;
					_initialized = true;
				}
			}

			/// <summary>
			/// Not expected.
			/// </summary>
			/// <param name="gate">Not expected.</param>
			public void Visit(BooleanGate gate)
			{
				throw new System.InvalidOperationException();
			}

			/// <summary>
			/// Not expected.
			/// </summary>
			/// <param name="gate">Not expected.</param>
			public void Visit(EllipticalGate gate)
			{
				throw new System.InvalidOperationException();
			}

			/// <summary>
			/// Not expected.
			/// </summary>
			/// <param name="gate">Not expected.</param>
			public void Visit(LinearGate gate)
			{
				throw new System.InvalidOperationException();
			}

			/// <summary>
			/// Not expected.
			/// </summary>
			/// <param name="gate">Not expected.</param>
			public void Visit(PolygonalGate gate)
			{
				throw new System.InvalidOperationException();
			}

			/// <summary>
			/// Not expected.
			/// </summary>
			/// <param name="gate">Not expected.</param>
			public void Visit(RadarEllipticalGate gate)
			{
				throw new System.InvalidOperationException();
			}

			/// <summary>
			/// Not expected.
			/// </summary>
			/// <param name="gate">Not expected.</param>
			public void Visit(RadarPolygonalGate gate)
			{
				throw new System.InvalidOperationException();
			}
		}
	}
}
