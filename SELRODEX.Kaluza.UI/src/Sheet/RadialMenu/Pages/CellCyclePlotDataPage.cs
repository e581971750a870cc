/*
 * Radial menu data page for a cell cycle plot. Update reads the first selected sheet item and
 * fills in the X-parameter list, the fit algorithm radio buttons and the G1/G2 range or ratio
 * constraint controls. While it does so, _Updating is set so the change handlers do not send those
 * values back to the model. User edits flow the other way: each handler builds a model action
 * (axis parameter, algorithm or constraints) and runs it through currentState.Host.Model.Execute.
 * A page-level Click handler marks button clicks as handled, except after a G1 or G2 peak tool
 * click.
 */
using System;
using System.Linq;
using System.Windows;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Globalization;
namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	/// <summary>
	/// Interaction logic for CellCyclePlotDataPage.xaml
	/// </summary>
	public partial class CellCyclePlotDataPage : BaseDataRadialPage
	{
		/// <summary>
		/// True while Update is writing into the controls; XParameterChanged and SetConstraints
		/// return early while it is set.
		/// </summary>
		private bool _Updating;
		/// <summary>
		/// Set by the peak tool Click handlers and read and cleared by ButtonClicked, so it covers
		/// a single click only.
		/// </summary>
		private bool _G1PeakSelectBtnClicked;
		private bool _G2PeakSelectBtnClicked;

		public CellCyclePlotDataPage()
		{
			InitializeComponent();
			// Every bubbling Button click inside the page passes through ButtonClicked after the
			// clicked element's own handlers.
			AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked));
			// Items are Pair<string, string>: First is the display text and Second the measurement
			// name used as the selected value.
			_XParameterComboBox.DisplayMemberPath = "First";
			_XParameterComboBox.SelectedValuePath = "Second";
		}

		public override void Update(SelectionState state)
		{
			this.currentState = state;
			// Runs before the null check, so this block also receives a null state.
			EventSourceConfiguration.Update(state);

			if (this.currentState == null)
			{
				return;
			}

			_SelectG1PeaklTool.IsChecked = state.Host.CurrentSheetToolType == SheetTool.CellCycleG1Peak;
			_SelectG2PeaklTool.IsChecked = state.Host.CurrentSheetToolType == SheetTool.CellCycleG2Peak;
			UpdateXParameterOptions(state);
		}
	
		private void UpdateXParameterOptions(SelectionState state)
		{
			// Only the first selected item is read, so at least one selected item is required
			// here.
			var sheetItem = state.SheetItems[0].Item;
			var axis = sheetItem.GetXAxis();
			// The axis is set to linear before AxisInfo reads it.
			axis.Scale = Scale.Linear;
			var axisInfo = new AxisInfo(axis);

			try
			{
				// Filling the combo box and numeric boxes raises their change events; the flag
				// keeps those events from executing model actions.
				_Updating = true;

				// Update the X-parameter and Y-parameter options.
				UpdateParamComboBox(_XParameterComboBox, state,
					axisInfo.Measurement, true);
				UpdateFitModel(state);
				UpdateConstraints(state);
			}
			finally
			{				
				_Updating = false;
			}
		}

		/// <summary>
		/// Watson, PN Dean and Fox have buttons, so for any other algorithm all stay unchecked.
		/// </summary>
		private void UpdateFitModel(SelectionState state)
		{
			var item = state.SheetItems[0].Item as CellCyclePlotSheetItem;
			var arthm = item.AlgorithmType;

			_WatsonRadioBtn.IsChecked = false;
			_PNDeanRadioBtn.IsChecked = false;
			_FoxRadioBtn.IsChecked = false;

			switch (arthm)
			{
				case CellCycleAnalysis.Alogrithm.OrmerodJVWartson:
					_WatsonRadioBtn.IsChecked = true;
					break;
				case CellCycleAnalysis.Alogrithm.PNDean:
					_PNDeanRadioBtn.IsChecked = true;
					break;
				case CellCycleAnalysis.Alogrithm.Fox:
					_FoxRadioBtn.IsChecked = true;
					break;
			}
		}

		/// <summary>
		/// Range values are only copied into the boxes for the Range type; for the other types the
		/// boxes keep their previous values and stay disabled unless Ratio enables the ratio block.
		/// </summary>
		private void UpdateConstraints(SelectionState state)
		{
			var item = state.SheetItems[0].Item as CellCyclePlotSheetItem;
			var constraint = item.ConstraintType;

			_RangBlock.IsEnabled = false;
			_RatioBlock.IsEnabled = false;

			switch (constraint)
			{
				case ConstraintsType.Unconstrained:
					_UnconstraintRadioBtn.IsChecked = true;
					break;
				case ConstraintsType.Range:
					// Min and Max put the smaller value in the Min box, e.g. G1Min 60 and G1Max 40
					// show as 40 to 60.
					_G1MinNumbericUpDown.Value = Math.Min(item.G1Min, item.G1Max);
					_G1MaxNumbericUpDown.Value = Math.Max(item.G1Min, item.G1Max);
					_G2MinNumbericUpDown.Value = Math.Min(item.G2Max, item.G2Min);
					_G2MaxNumbericUpDown.Value = Math.Max(item.G2Min, item.G2Max);
					_RangeRadioBtn.IsChecked = true;
					_RangBlock.IsEnabled = true;
					break;
				case ConstraintsType.Ratio:
					_RatioRadioBtn.IsChecked = true;
					_RatioNumbericUpDown.Value = item.Ratio;
					_RatioBlock.IsEnabled = true;
					break;
			}
		}

		/// <summary>
		/// Lists each measurement name from the worklist protocol that at least one affected data
		/// set has as a valid measurement. The display text is built with a Logicle scale.
		/// </summary>
		private void UpdateParamComboBox(Selector box, SelectionState state, string selectedMeasurement, bool isXAxis)
		{
			box.Items.Clear();
			foreach (var measurement in state.Host.WorklistEntry.Protocol.GetAllMeasurementNames())
			{
				var protocolRef = state.AffectedDataSets.FirstOrDefault(
					D => D.Protocol.Measurements[measurement] != null && D.Protocol.Measurements[measurement].IsValid);
				if (protocolRef != null)
				{
					box.Items.Add(
						new Pair<string, string>(
							AxisParameterSelectionMenu.GenerateParameterDescription(
								new AxisSettings(protocolRef.Protocol.Measurements[measurement], Scale.Logicle)),
							measurement));
				}
			}

			if (selectedMeasurement != null)
			{
				// The selection is matched against each item's Second, the measurement name.
				box.SelectedValue = selectedMeasurement;
			}
			else
			{
				box.SelectedIndex = -1;
			}

			// Verify that the measurement is actually present in the list.
			var found = false;
			foreach (Pair<string, string> pa in box.Items)
			{
				// A null selectedMeasurement never matches, so found stays false.
				if (pa.Second.Equals(selectedMeasurement))
				{
					found = true;
					break;
				}
			}

			if (found)
			{
				var sequenceIds = new List<Gate>();
				// Follows the input gate chain from CurrentInputGate, recording each gate. It
				// stops at the first gate already seen, which ends a loop in the chain, or at a
				// gate without an input engine ID.
				for (var gate = CurrentInputGate; gate != null; gate = gate.InputGate)
				{
					if (gate != null)
					{
						if (sequenceIds.Contains(gate) || 
							!gate.GetInputGateEngineID().HasValue) 
						{
							string.Format(CultureInfo.CurrentCulture, 
								Properties.Resources.Sheet_InputGate_Error, gate.Name);							
							break;
						}

						sequenceIds.Add(gate);
					}
				}
			}
		}

		private void XParameterChanged(object sender, RoutedEventArgs e)
		{
			if (this.currentState == null || _Updating)
			{
				return;
			}

			GetAxisMeasurement();

			// The chosen measurement name is applied to the X axis with a linear scale.
			this.currentState.Host.Model.Execute(new SetAxisParameterAction(this.currentState.SheetItemSelection,
                                     BivariateAxis.X, _XParameterComboBox.SelectedValue as string, Scale.Linear));
		}
		
		private Measurement GetAxisMeasurement()
		{
			Measurement measurement = null;
			string measurementName = _XParameterComboBox.SelectedValue as string;
			
			{
				measurement = this.currentState.Host.WorklistEntry.Protocol.Measurements[measurementName];
			}
			return measurement;
		}

		private void ButtonClicked(object sender, RoutedEventArgs e)
		{
			// The peak tool clicks are left unhandled so they travel further up; both flags are
			// reset so the next click is handled again.
			if(_G1PeakSelectBtnClicked || _G2PeakSelectBtnClicked)
			{
				e.Handled = false;
				_G2PeakSelectBtnClicked = false;
				_G1PeakSelectBtnClicked = false;
				return;
			}

			// Every other button click stops at this page.
			e.Handled = true;
		}

		private void _FoxRadioBtn_Click(object sender, RoutedEventArgs e)
		{
			this.currentState.Host.Model.Execute(
				new SetCellCycleAnalysisAlgorithmAction(
					this.currentState.SheetItemSelection, CellCycleAnalysis.Alogrithm.Fox));
		}
		
		private void _PNDeanRadioBtn_Click(object sender, RoutedEventArgs e)
		{
			this.currentState.Host.Model.Execute(
				new SetCellCycleAnalysisAlgorithmAction(
					this.currentState.SheetItemSelection, CellCycleAnalysis.Alogrithm.PNDean));
		}

		private void _WatsonRadioBtn_Click(object sender, RoutedEventArgs e)
		{
			this.currentState.Host.Model.Execute(
				new SetCellCycleAnalysisAlgorithmAction(
					this.currentState.SheetItemSelection, CellCycleAnalysis.Alogrithm.OrmerodJVWartson));
		}
		
		private void _UnconstraintRadioBtn_Click(object sender, RoutedEventArgs e)
		{
			SetConstraints(ConstraintsType.Unconstrained);
		}

		private void _RangeRadioBtn_Click(object sender, RoutedEventArgs e)
		{
			SetConstraints(ConstraintsType.Range);
		}

		private void _RatioRadioBtn_Click(object sender, RoutedEventArgs e)
		{
			SetConstraints(ConstraintsType.Ratio);
		}
		
		/// <summary>
		/// Any numeric box edit resends the whole constraint set, using whichever type radio is
		/// checked; Ratio takes precedence over Range.
		/// </summary>
		private void _RangeValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
		{
			bool isRatio = _RatioRadioBtn.IsChecked ?? false;
			bool isRange = _RangeRadioBtn.IsChecked ?? false;

			var type = ConstraintsType.Unconstrained;
			if (isRatio)
			{
				type = ConstraintsType.Ratio;
			}
			else if (isRange)
			{
				type = ConstraintsType.Range;
			}
			else
			{
				type = ConstraintsType.Unconstrained;
			}

			SetConstraints(type);
		}

		private void SetConstraints(ConstraintsType type)
		{
			if (_Updating)
			{
				return;
			}

			if (this.currentState == null)
			{
				return;
			}

			// Checks the radio that matches the type, so a value edit and a radio click leave the
			// same radio selected.
			switch (type)
			{
				case ConstraintsType.Unconstrained:
					_UnconstraintRadioBtn.IsChecked = true;
					break;
				case ConstraintsType.Range:
					_RangeRadioBtn.IsChecked = true;
					break;
				case ConstraintsType.Ratio:
					_RatioRadioBtn.IsChecked = true;
					break;
			}
			
			// All five values are sent regardless of type. An empty box falls back to its
			// Constants default, and each value is rounded to two decimals, e.g. 1.956 becomes
			// 1.96.
			var constraint = new CellCycleConstraints();
			constraint.Type = type;
			var ratio = _RatioNumbericUpDown.Value;
			constraint.Ratio = Math.Round((ratio.HasValue) ? ratio.GetValueOrDefault() : Constants.G1G2Ratio, 2);
			var g1Min = _G1MinNumbericUpDown.Value;
			constraint.G1Min = Math.Round((g1Min.HasValue) ? g1Min.GetValueOrDefault() : Constants.G1Min, 2);
			var g1Max = _G1MaxNumbericUpDown.Value;
			constraint.G1Max = Math.Round((g1Max.HasValue) ? g1Max.GetValueOrDefault() : Constants.G1Max, 2);
			var g2Min = _G2MinNumbericUpDown.Value;
			constraint.G2Min = Math.Round((g2Min.HasValue) ? g2Min.GetValueOrDefault() : Constants.G2Min, 2);
			var g2Max = _G2MaxNumbericUpDown.Value;
			constraint.G2Max = Math.Round((g2Max.HasValue) ? g2Max.GetValueOrDefault() : Constants.G2Max, 2);
			this.currentState.Host.Model.Execute(
				new SetCellCycleConstraintsAction(
					this.currentState.SheetItemSelection, constraint));
		}

		private void _SelectG1PeaklTool_Click(object sender, RoutedEventArgs e)
		{
			_G1PeakSelectBtnClicked = true;
		}

		private void _SelectG2PeaklTool_Click(object sender, RoutedEventArgs e)
		{
			_G2PeakSelectBtnClicked = true;
		}
	}
}
