/*
 * Edits the colour, line style and thickness of selected line items from a radial menu page.
 * Update loads the values of a single selected line into two combo boxes and a colour picker, with
 * _Updating raised so the change handlers ignore those writes. Each handler then builds a
 * LineItemSelection from the stored lines and the host as IPresenter and runs a matching action on
 * the host model. The combo boxes are fed from dictionaries whose keys are the values the handlers
 * cast SelectedValue back to.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    /// Page for setting display attributes on a line item
    /// </summary>
    public partial class LineItemColoringPage : BaseColorRadialPage
    {
        private SelectionState _CurrentState;
        private bool _Updating;
        private IList<LineItem> _SelectedLines;
        /// <summary>
        /// Maps each line style to the image path shown for it in the style combo.
        /// </summary>
        Dictionary<LineStyle, string> _LineStyleComboBoxDict = new Dictionary<LineStyle, string>();
        /// <summary>
        /// Maps each thickness from application settings to its display text; Dictionary.Add throws
        /// if two of those settings are equal.
        /// </summary>
        Dictionary<double, string> _LineThicknessComboBoxDict = new Dictionary<double, string>();

        /// <summary>
        /// Constructor
        /// </summary>
        public LineItemColoringPage()
        {
            this.InitializeComponent();
            this.InitializePlotOptions();
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(this.ButtonClicked));
        }

        /// <summary>
        /// The constructor calls it once; calling it again would throw, because the same keys would
        /// be added to the dictionaries a second time.
        /// </summary>
        public void InitializePlotOptions()
        {
            _LineStyleComboBoxDict.Add(LineStyle.Solid, "/Kaluza.UI;Component/Common/Images/LineStyle/line.png");
            _LineStyleComboBoxDict.Add(LineStyle.Dash, "/Kaluza.UI;Component/Common/Images/LineStyle/dash.png");
            _LineStyleComboBoxDict.Add(LineStyle.Dot, "/Kaluza.UI;Component/Common/Images/LineStyle/dot.png");
            _LineStyleComboBoxDict.Add(LineStyle.DashDot, "/Kaluza.UI;Component/Common/Images/LineStyle/dashdot.png");

            _LineThicknessComboBoxDict.Add(Properties.Settings.Default.Overlay_Thickness_Value_1, Properties.Resources.Sheet_SetOverlayThicknessDisplayValue1);
            _LineThicknessComboBoxDict.Add(Properties.Settings.Default.Overlay_Thickness_Value_2, Properties.Resources.Sheet_SetOverlayThicknessDisplayValue2);
            _LineThicknessComboBoxDict.Add(Properties.Settings.Default.Overlay_Thickness_Value_3, Properties.Resources.Sheet_SetOverlayThicknessDisplayValue3);
            _LineThicknessComboBoxDict.Add(Properties.Settings.Default.Overlay_Thickness_Value_4, Properties.Resources.Sheet_SetOverlayThicknessDisplayValue4);

            this._CombLineStyle.ItemsSource = _LineStyleComboBoxDict;
            // Default picks shown before any Update: the first style entry and the second
            // thickness entry.
            this._CombLineStyle.SelectedIndex = 0;

            this._CombLineThickness.ItemsSource = _LineThicknessComboBoxDict;
            this._CombLineThickness.SelectedIndex = 1;

            // The colour handler is attached here in code, so colour changes reach OnColorChanged.
            this._ColorPicker.SelectionChanged += OnColorChanged;

        }
        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // We want to stop the Button.Click event from bubbling through and 
            // tripping the Events.Defaults.ClickEventHandler.  So we'll handle this event
            // and not call the base to do nothing instead.
            e.Handled = true;
        }

        /// <summary>
        /// Methods that tell the radial menu that the currently selected
        /// objects have changed
        /// </summary>
        /// <param name="state"></param>
        public override void Update(SelectionState state)
        {
            this._CurrentState = state;

            if (this._CurrentState == null)
            {
                return;
            }

            try
            {
                // Raised so the SelectedValue and SelectedItem writes below do not fire actions;
                // the finally block clears it on every exit path, including the early return.
                this._Updating = true;

                this._SelectedLines = this._CurrentState.Lines;
                // Controls are loaded only for exactly one line; with several lines they keep
                // their previous values, but the handlers still apply changes to every stored
                // line.
                if (this._SelectedLines.Count != 1)
                {
                    return;
                }

                this._CombLineStyle.SelectedValue = this._SelectedLines[0].LineStyle;
                this._CombLineThickness.SelectedValue = this._SelectedLines[0].LineThickness;
                this._ColorPicker.SelectedItem = this._SelectedLines[0].FillColor;
            }
            finally
            {
                this._Updating = false;
            }
        }

        /// <summary>
        /// Event handler for color change event
        /// </summary>
        /// <param name="sender">the color picker control</param>
        /// <param name="e">event parameters</param>
        private void OnColorChanged(object sender, RoutedEventArgs e)
        {
            // Skips changes raised by Update, changes made before any selection, and changes with
            // no lines selected.
            if (this._Updating || this._CurrentState == null || this._SelectedLines.Count == 0)
            {
                return;
            }
            ColorPicker picker = sender as ColorPicker;
            if (picker == null)
            {
                return;
            }
            // A LineItemSelection needs the host as an IPresenter; other hosts get no action.
            IPresenter presenter = this._CurrentState.Host as IPresenter;
            if (presenter != null)
            {
                // The picker's item is passed as a nullable ColorPattern, and the stored lines are
                // the targets.
                this._CurrentState.Host.Model.Execute(new SetLineItemColorAction(
                    LineItemSelection.CreateLineItemSelection(this._SelectedLines, presenter),
                                                               (ColorPattern?)picker.SelectedItem,
                                                               RadialMenuUtilities.IsNewInteraction()));
            }
        }
        /// <summary>
        /// Event handler for selection change of Line Style
        /// </summary>
        /// <param name="sender">the combo box control</param>
        /// <param name="e">event parameters</param>
        private void OnLineStyleChanged(object sender, RoutedEventArgs e)
        {
            if (this._Updating || this._CurrentState == null || this._SelectedLines.Count == 0)
            {
                return;
            }
            IPresenter presenter = this._CurrentState.Host as IPresenter;
            if (presenter != null)
            {
                this._CurrentState.Host.Model.Execute(new SetLineItemStyleAction(
                    LineItemSelection.CreateLineItemSelection(this._SelectedLines, presenter),
                                                               (LineStyle)this._CombLineStyle.SelectedValue,
                                                               RadialMenuUtilities.IsNewInteraction()));
            }
        }
        /// <summary>
        /// Event handler for selection change of line thickness
        /// </summary>
        /// <param name="sender">the combo box control</param>
        /// <param name="e">event parameters</param>
        private void OnLineThicknessChanged(object sender, RoutedEventArgs e)
        {
            if (this._Updating || this._CurrentState == null || this._SelectedLines.Count == 0)
            {
                return;
            }
            IPresenter presenter = this._CurrentState.Host as IPresenter;
            if (presenter != null)
            {
                // SelectedValue is unboxed to the double key of the thickness dictionary.
                this._CurrentState.Host.Model.Execute(new SetLineItemThicknessAction(
                    LineItemSelection.CreateLineItemSelection(this._SelectedLines, presenter),
                                                               (double)this._CombLineThickness.SelectedValue,
                                                               RadialMenuUtilities.IsNewInteraction()));
            }
        }
    }
}
