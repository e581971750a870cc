/*
 * Shows the axis option check boxes of a radial menu page for the selected sheet items, and turns
 * the user's check box changes into model actions. Update visits each selected item with
 * AxisOptionsSheetItemVisitor, which maps the item kind to an AxisOptions record. MergeAxisOptions
 * folds these records into one, which drives control visibility, check states and an error
 * message. The check box handlers read the controls back and execute
 * SetAxisDisplayPropertiesAction, SetShowAxisTickMarksAction or SetShowAxisGridLinesAction on the
 * selection held in _CurrentState. The _Updating flag is set only while Update writes the
 * controls, and it stops those handlers from sending the page's own writes back to the model.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
	/// <summary>
	/// Interaction logic for AxisOptionsPageComponent.xaml
	/// </summary>
	public partial class AxisOptionsPageComponent : UserControl
	{
		public AxisOptionsPageComponent()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Returns the merged custom-label choice, or false when state is null. A non-null state
		/// must hold at least one sheet item, because the first one is read by index.
		/// </summary>
		public bool? Update(SelectionState state, bool canShowCustom)
		{
			// Stored before the null check, so a null state also clears the page's selection, and
			// the handlers then ignore events.
			_CurrentState = state;

			if (_CurrentState == null)
				return false;

			var visitor = new AxisOptionsSheetItemVisitor();
			// Seeds the accumulator with the first item's options. Every Visit assigns a fresh
			// AxisOptions to Result, so later Accept calls do not change mergedOptions.
			_CurrentState.SheetItems[0].Item.Accept(visitor);
			AxisOptions mergedOptions = visitor.Result;
			// The loop starts again at the first item, so that item is merged with its own options
			// once.
			foreach (SheetItemNode node in _CurrentState.SheetItems)
			{
				node.Item.Accept(visitor);
				MergeAxisOptions(mergedOptions, visitor.Result);
			}
			// Transformation options stay visible only when the merged UseCustom has a value and
			// it is false. If custom labels are on or UseCustom is null, the panel is hidden. A
			// lone CellCyclePlotSheetItem keeps the panel because it sets UseCustom to false.
			mergedOptions.TransformationOptionsVisible &= (!mergedOptions.UseCustom.GetValueOrDefault() && mergedOptions.UseCustom.HasValue);
			try
			{
				// Set before writing IsChecked so the check box handlers return early instead of
				// executing actions. The finally block clears it even if a write throws.
				_Updating = true;
				this._GridOptionsPanel.Visibility = mergedOptions.GridOptionsVisible ? Visibility.Visible : Visibility.Collapsed;
				this._TransformOptionsPanel.Visibility = mergedOptions.TransformationOptionsVisible ? Visibility.Visible : Visibility.Collapsed;
				this._ShowYAxisLabel.Visibility = mergedOptions.LabelOptionsVisible ? Visibility.Visible : Visibility.Collapsed;
				this._AxesUseCustom.Visibility = mergedOptions.ShowUseCustom ? Visibility.Visible : Visibility.Collapsed;
				this._ShowLegend.Visibility = mergedOptions.LegendOptionsVisible ? Visibility.Visible : Visibility.Collapsed;
				this._ShowLegendInPlot.Visibility = mergedOptions.LegendInPlotOptionsVisible ? Visibility.Visible : Visibility.Collapsed;

				this._ShowGridLines.Visibility = mergedOptions.GridLinesOptionsVisible? Visibility.Visible : Visibility.Collapsed;

				// A null merged value shows the box as indeterminate.
				_AxesShowName.IsChecked = mergedOptions.ShowName;
				_AxesShowDescription.IsChecked = mergedOptions.ShowDescription;
				_AxesShowScale.IsChecked = mergedOptions.ShowScale;
				_ShowYAxisLabel.IsChecked = mergedOptions.ShowYAxisLabel;
				_AxesUseCustom.IsChecked = mergedOptions.UseCustom;
				_ShowGridLines.IsChecked = mergedOptions.ShowGridLines;
				_ShowTicks.IsChecked = mergedOptions.ShowTickMarks;
				_ShowLegend.IsChecked = mergedOptions.ShowLegend;
				_ShowLegendInPlot.IsChecked = mergedOptions.ShowLegendInPlot;

				// Legend visibility is not part of either check, so a selection that offers only
				// legend options still shows the no-options message.
				if (!mergedOptions.GridOptionsVisible && !mergedOptions.LabelOptionsVisible && !mergedOptions.TransformationOptionsVisible && !mergedOptions.ShowUseCustom)
					_SelectionErrorMessage.Text = Properties.Resources.Sheet_MultipleSelectNoAxisOptionsError;
				else if(!canShowCustom && !mergedOptions.GridOptionsVisible && !mergedOptions.LabelOptionsVisible && !mergedOptions.TransformationOptionsVisible)
				{
					// Reached when the caller cannot show the custom toggle and that toggle is the
					// only option left, which would leave the page empty.
					_SelectionErrorMessage.Text = Properties.Resources.Sheet_MultipleSelectCustomAxisError;
				}
				else
					_SelectionErrorMessage.Text = string.Empty;
				// An empty message text hides the message row.
				this._SelectionErrorMessage.Visibility = _SelectionErrorMessage.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
			}
			finally
			{
				_Updating = false;
			}
			// A selection of only axis-less items, such as one TextSheetItem, returns null here.
			return mergedOptions.UseCustom;
		}

		/// <summary>
		/// Overrides the visibility of the custom-label toggle until the next Update, which sets it
		/// again from ShowUseCustom.
		/// </summary>
		public void ShowCustomerAxis(bool isshow)
		{
			this._AxesUseCustom.Visibility = isshow ? Visibility.Visible : System.Windows.Visibility.Collapsed;
		}

		/// <summary>
		/// Nullable values are combined through RadialMenuUtilities.MergeValues, while visibility
		/// flags are ANDed, so a control stays visible only when every item supports it. For
		/// example, adding a TextSheetItem, whose flags are all false, to a histogram selection
		/// hides every panel.
		/// </summary>
		static void MergeAxisOptions(AxisOptionsPageComponent.AxisOptions accumulator, AxisOptionsPageComponent.AxisOptions itemOptions)
		{
			accumulator.ShowName = RadialMenuUtilities.MergeValues(accumulator.ShowName, itemOptions.ShowName);
			accumulator.ShowDescription = RadialMenuUtilities.MergeValues(accumulator.ShowDescription, itemOptions.ShowDescription);
			accumulator.ShowScale = RadialMenuUtilities.MergeValues(accumulator.ShowScale, itemOptions.ShowScale);
			accumulator.TransformationOptionsVisible &= itemOptions.TransformationOptionsVisible;
			accumulator.ShowYAxisLabel = RadialMenuUtilities.MergeValues(accumulator.ShowYAxisLabel, itemOptions.ShowYAxisLabel);
			accumulator.LabelOptionsVisible &= itemOptions.LabelOptionsVisible;
			accumulator.ShowLegend = RadialMenuUtilities.MergeValues(accumulator.ShowLegend, itemOptions.ShowLegend);
			accumulator.LegendOptionsVisible &= itemOptions.LegendOptionsVisible;
			accumulator.ShowLegendInPlot = RadialMenuUtilities.MergeValues(accumulator.ShowLegendInPlot, itemOptions.ShowLegendInPlot);
			accumulator.LegendInPlotOptionsVisible &= itemOptions.LegendInPlotOptionsVisible;
			accumulator.ShowTickMarks = RadialMenuUtilities.MergeValues(accumulator.ShowTickMarks, itemOptions.ShowTickMarks);
			accumulator.ShowGridLines = RadialMenuUtilities.MergeValues(accumulator.ShowGridLines, itemOptions.ShowGridLines);
			accumulator.GridOptionsVisible &= itemOptions.GridOptionsVisible;
			accumulator.GridLinesOptionsVisible &= itemOptions.GridLinesOptionsVisible;
			accumulator.UseCustom = RadialMenuUtilities.MergeValues(accumulator.UseCustom, itemOptions.UseCustom);
			accumulator.ShowUseCustom &= itemOptions.ShowUseCustom;
		}

		/// <summary>
		/// Sends all seven display check states in one action, with null for indeterminate boxes.
		/// Ticks and grid lines are sent by their own handlers.
		/// </summary>
		void UpdateModelAxisInfo(object sender, EventArgs e)
		{
			if (_CurrentState == null || _Updating)
				return;

			SetAxisDisplayPropertiesAction action = 
					new SetAxisDisplayPropertiesAction(_CurrentState.SheetItemSelection, 
					this._AxesUseCustom.IsChecked, this._AxesShowName.IsChecked, this._AxesShowScale.IsChecked, this._AxesShowDescription.IsChecked,
					_ShowYAxisLabel.IsChecked, this._ShowLegend.IsChecked, this._ShowLegendInPlot.IsChecked);

			_CurrentState.Host.Model.Execute(action);
		}

		void ShowTicksChecked(object sender, RoutedEventArgs e)
		{
			// An indeterminate box has no value to apply, so nothing is executed.
			if (_CurrentState == null || _Updating || !_ShowTicks.IsChecked.HasValue)
				return;

			var action = new SetShowAxisTickMarksAction(_CurrentState.SheetItemSelection, _ShowTicks.IsChecked.Value);
			_CurrentState.Host.Model.Execute(action);
		}

		void ShowGridLinesChecked(object sender, RoutedEventArgs e)
		{
			if (_CurrentState == null || _Updating || !_ShowGridLines.IsChecked.HasValue)
				return;

			var action = new SetShowAxisGridLinesAction(_CurrentState.SheetItemSelection, _ShowGridLines.IsChecked.Value);
			_CurrentState.Host.Model.Execute(action);
		}

		/// <summary>
		/// Null until Update receives a non-null state. The handlers do nothing while it is null.
		/// </summary>
		SelectionState _CurrentState = null;
		bool _Updating = false;

		/// <summary>
		/// Holds per-item and merged axis settings. The nullable Show and UseCustom values hold
		/// check states, and the plain bool flags tell whether the matching control is shown. A new
		/// instance has every flag false and every value null.
		/// </summary>
		class AxisOptions
		{
			public bool ShowUseCustom { get; set; }
			public bool? UseCustom { get; set; }

			public bool TransformationOptionsVisible { get; set; }
			public bool? ShowName { get; set; }
			public bool? ShowDescription { get; set; }
			public bool? ShowScale { get; set; }

			public bool LabelOptionsVisible { get; set; }
			public bool? ShowYAxisLabel { get; set; }

			public bool GridOptionsVisible { get; set; }
			public bool? ShowTickMarks { get; set; }
			public bool? ShowGridLines { get; set; }
			public bool GridLinesOptionsVisible { get; set; }

			public bool LegendOptionsVisible { get; set; }
			public bool? ShowLegend { get; set; }

			public bool LegendInPlotOptionsVisible { get; set; }
			public bool? ShowLegendInPlot { get; set; }

		}

		/// <summary>
		/// Maps each sheet item kind to its AxisOptions. Kinds without axes get a default record,
		/// which hides all controls once merged.
		/// </summary>
		class AxisOptionsSheetItemVisitor : ISheetItemVisitor
		{
			public AxisOptions Result
			{
				get;
				private set;
			}


			/// <summary>
			/// Correlation items leave TransformationOptionsVisible false, so any selection that
			/// contains one hides the transformation panel.
			/// </summary>
			public void Visit(CorrelationSheetItem item)
			{
				Result = new AxisOptions()
				{ 
					ShowYAxisLabel = item.ShowYAxisLabel,
					LabelOptionsVisible = true,
					ShowTickMarks = item.ShowTickMarks,
					ShowGridLines = item.ShowGrid,
					GridOptionsVisible = true,
					GridLinesOptionsVisible = true,
					ShowLegend = item.ShowLegend,
					LegendOptionsVisible = true,
					ShowUseCustom = true,
					UseCustom = item.UseCustomXAxisLabel
				};
			}

			public void Visit(DateTimeSheetItem item)
			{
				Result = new AxisOptions();
			}

			public void Visit(CytoSettingsSheetItem item)
			{
				Result = new AxisOptions();
			}

			public void Visit(QCSheetItem item)
			{
				Result = new AxisOptions();
			}
			
			public void Visit(HistogramPlotSheetItem item)
			{
				var opts = new AxisOptions()
				{
					ShowName = item.Axis.ShowTransformationName,
					ShowDescription = item.Axis.ShowTransformationDescription,
					ShowScale = item.Axis.ShowTransformationScale,
					TransformationOptionsVisible = true,
					ShowYAxisLabel = item.ShowYAxisLabel,
					LabelOptionsVisible = true,
					GridLinesOptionsVisible = true,
					ShowTickMarks = item.ShowTickMarks,
					ShowGridLines = item.ShowGrid,
					GridOptionsVisible = true,
					UseCustom = item.Axis.UseCustomLabel,
					ShowUseCustom = true
				};
				// Item-level and axis-level tick and grid settings are merged into a single check
				// box state.
				opts.ShowTickMarks = RadialMenuUtilities.MergeValues(opts.ShowTickMarks, item.Axis.ShowTicks);
                opts.ShowGridLines = RadialMenuUtilities.MergeValues(opts.ShowGridLines, item.Axis.ShowGrid);
				Result = opts;
			}

			public void Visit(CellCyclePlotSheetItem item)
			{
				// Offers only transformation options. UseCustom is false rather than null, so the
				// transformation panel survives the UseCustom check in Update.
				var opts = new AxisOptions()
				{
					ShowName = item.Axis.ShowTransformationName,
					ShowDescription = item.Axis.ShowTransformationDescription,
					ShowScale = item.Axis.ShowTransformationScale,
					TransformationOptionsVisible = true,
					UseCustom = false,
					LabelOptionsVisible = false,
					GridLinesOptionsVisible = false,
					GridOptionsVisible = false,
					ShowUseCustom = false
				};
				Result = opts;
			}

			public void Visit(ImageSheetItem item)
			{
				Result = new AxisOptions();
			}

			public void Visit(InformationSheetItem item)
			{
				Result = new AxisOptions();
			}

			public void Visit(Model.InformationExSheetItem item)
			{
				Result = new AxisOptions();
			}

			public void Visit(OverlaySheetItem item)
			{
				// A staggered histogram overlay hides the label and grid-line controls and forces
				// ShowGridLines to false. Legend-in-plot needs a histogram that is not overlaid,
				// and the custom toggle appears only for histograms. For example, a Stagger
				// histogram gives LabelOptionsVisible false, GridLinesOptionsVisible false,
				// LegendInPlotOptionsVisible true and ShowUseCustom true.
				Result = new AxisOptions()
				{
					ShowYAxisLabel = item.ShowYAxisLabel,
					LabelOptionsVisible = ((item.OverlayGraphicType == OverlayGraphicType.Histogram) && !(item.OverlayHistogramType == OverlayHistogramType.Stagger)),
					ShowTickMarks = item.ShowTickMarks,
					ShowGridLines = item.ShowGrid && !(item.OverlayHistogramType == OverlayHistogramType.Stagger),
					GridLinesOptionsVisible = (item.OverlayHistogramType != OverlayHistogramType.Stagger) &&
						(item.OverlayGraphicType == OverlayGraphicType.Histogram),
					GridOptionsVisible = true,
					ShowLegend = item.ShowLegend,
					ShowLegendInPlot = item.ShowLegendInPlot,
					LegendOptionsVisible = true,
					LegendInPlotOptionsVisible = (item.OverlayGraphicType == OverlayGraphicType.Histogram &&
						(item.OverlayHistogramType != OverlayHistogramType.Overlaid)),
					ShowUseCustom = (item.OverlayGraphicType == OverlayGraphicType.Histogram),
					UseCustom = item.UseCustomXAxisLabel
				};
			}

			public void Visit(PageNumberSheetItem item)
			{
				Result = new AxisOptions();
			}

			public void Visit(RadarPlotSheetItem item)
			{
				// Radar items offer only transformation and custom-label options.
				Result = new AxisOptions()
				{
					ShowName = item.ShowTransformationName,
					ShowDescription = item.ShowTransformationDescription,
					ShowScale = item.ShowTransformationScale,
					TransformationOptionsVisible = true,
					UseCustom = item.UseCustomLabel,
					ShowUseCustom = true
				};
			}

			public void Visit(ScatterPlotSheetItem item)
			{
				var opts = new AxisOptions()
				{
					ShowName = item.XAxis.ShowTransformationName,
					ShowDescription = item.XAxis.ShowTransformationDescription,
					ShowScale = item.XAxis.ShowTransformationScale,
					TransformationOptionsVisible = true,
					ShowTickMarks = item.XAxis.ShowTicks,
					ShowGridLines = item.XAxis.ShowGrid,
					GridOptionsVisible = true,
					GridLinesOptionsVisible = true,
					UseCustom = item.XAxis.UseCustomLabel,
					ShowUseCustom = true
				};
				// X and Y axis settings are merged, so each check box stands for both axes.
				opts.ShowName = RadialMenuUtilities.MergeValues(opts.ShowName, item.YAxis.ShowTransformationName);
				opts.ShowDescription = RadialMenuUtilities.MergeValues(opts.ShowDescription, item.YAxis.ShowTransformationDescription);
				opts.ShowScale = RadialMenuUtilities.MergeValues(opts.ShowScale, item.YAxis.ShowTransformationScale);
				opts.ShowTickMarks = RadialMenuUtilities.MergeValues(opts.ShowTickMarks, item.YAxis.ShowTicks);
				opts.ShowGridLines = RadialMenuUtilities.MergeValues(opts.ShowGridLines, item.YAxis.ShowGrid);
				opts.UseCustom = RadialMenuUtilities.MergeValues(opts.UseCustom, item.YAxis.UseCustomLabel);
				Result = opts;
			}

			public void Visit(StatisticsSheetItem item)
			{
				Result = new AxisOptions();
			}

			public void Visit(TextSheetItem item)
			{
				Result = new AxisOptions();
			}

			public void Visit(TreePlotSheetItem item)
			{

				// Tree plots offer label, grid and legend options. ShowUseCustom stays false, so
				// the custom toggle is hidden for any selection that contains one.
				Result = new AxisOptions()
				{
					ShowYAxisLabel = item.ShowYAxisLabel,
					LabelOptionsVisible = true,
					ShowTickMarks = item.ShowTickMarks,
					ShowGridLines = item.ShowGrid,
					GridOptionsVisible = true,
					GridLinesOptionsVisible = true,
					ShowLegend = item.ShowLegend,
					LegendOptionsVisible = true,
					UseCustom = false
				};
			}
		}
	}
}
