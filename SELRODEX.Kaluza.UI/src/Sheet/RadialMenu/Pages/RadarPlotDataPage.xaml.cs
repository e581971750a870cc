/*
 * Drives the radial-menu page that edits radar plot sheet items. Update reads the selected items,
 * merges their animation rate, zoom, origin and per-axis settings into the controls, and each
 * control handler turns a user edit back into an action executed on the host model. The page keeps
 * the last SelectionState in _CurrentState, and every handler does nothing until Update has
 * supplied one. The _Updating flag is raised while code writes control values, so the change
 * events those writes fire are ignored rather than sent back as edits. A popup axis menu adds and
 * removes axes through the AxisSelected and AxisDeselected callbacks, and the last handlers store
 * GIF-style export settings and export an animation of one axis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    /// <summary>
    ///     Interaction logic for RadarPlotDataPage.xaml
    /// </summary>
    public partial class RadarPlotDataPage : BaseDataRadialPage
    {
        #region Fields

        /// <summary>
        /// Popup listing measurements and scales; the constructor wires it to AxisSelected and
        /// AxisDeselected, and PopulateSelectedAxes refills it.
        /// </summary>
        private readonly AxisParameterSelectionMenu _AxesMenu = new AxisParameterSelectionMenu();
        /// <summary>
        /// Last state passed to Update; while it is null every handler returns early.
        /// </summary>
        private SelectionState _CurrentState;
        /// <summary>
        /// True while code, not the user, is writing control values; handlers check it so these
        /// writes do not execute model actions.
        /// </summary>
        private bool _Updating;
        /// <summary>
        /// Repeat setting handed to the GIF export: 0 while auto-repeat is checked, -1 otherwise.
        /// </summary>
        private int _Repeat;
        /// <summary>
        /// Quality value handed to the GIF export; it is one of the three constants below, chosen
        /// by AnimationQualityChecked.
        /// </summary>
        private double _Quality;
        
        /// <summary>
        /// The three export quality levels; MEDIUM_QUALITY is the starting value and the one the
        /// default option picks.
        /// </summary>
        private readonly double LOW_QUALITY = 60;
        private readonly double MEDIUM_QUALITY = 80;
        private readonly double HIGH_QUALITY = 130;

        #endregion

        #region Construction

        public RadarPlotDataPage()
        {
            InitializeComponent();

            // Registered on the page, so it sees Click events bubbling up from every button inside
            // it, after the buttons' own handlers have run.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ButtonClicked));

            // Several axes can be chosen at once; each pick or unpick calls AxisSelected or
            // AxisDeselected, which execute one action per change.
            _AxesMenu.SelectionMode = SelectionMode.MultipleSelection;
            _AxesMenu.ShowHistogramScale = false;
            _AxesMenu.ShowAxes = true;
            _AxesMenu.AxisSelected = AxisSelected;
            _AxesMenu.AxisDeselected = AxisDeselected;

            // Combo items are RadarAxisInfo objects, so the list shows their PrettyName property.
            _SelectedAxisComboBox.DisplayMemberPath = "PrettyName";

            // Slider ranges come from the sheet item's own limits, so slider values stay within
            // what a radar plot accepts.
            _ZoomSlider.Maximum = RadarPlotSheetItem.MaximumZoom;
            _ZoomSlider.Minimum = RadarPlotSheetItem.MinimumZoom;
            _AnimationRateSlider.Minimum = RadarPlotSheetItem.MinimumAnimationRate;
            _AnimationRateSlider.Maximum = RadarPlotSheetItem.MaximumAnimationRate;
            // Initial export settings are auto-repeat (0) and medium quality, the same values the
            // option handlers assign for those choices.
            _Repeat = 0;
            _Quality = MEDIUM_QUALITY;
        }

        #endregion

        #region Events

        /// <summary>
        /// Marks each button Click as handled so it stops bubbling past this page.
        /// </summary>
        private void ButtonClicked(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        #endregion

        #region Update

        /// <summary>
        /// Refreshes all controls from the given selection, which is assumed to hold only radar
        /// plot items. Each value is merged across the items, seeded from the first one.
        /// </summary>
        public override void Update(SelectionState state)
        {
            _CurrentState = state;
            // Called before the null check, so the input data section is also updated when the
            // selection is cleared.
            InputDataConfiguration.Update(state);

            if (_CurrentState == null)
            {
                return;
            }

            // Figure out the state of the changeset
            List<RadarPlotSheetItem> selectedSheetItems =
                _CurrentState.SheetItems.ConvertAll(a => a.Item as RadarPlotSheetItem);
            // The first item seeds each merged value; the loop below includes it again, merging it
            // with itself.
            double? animationRate = selectedSheetItems[0].AnimationRate;
            double? zoom = selectedSheetItems[0].Zoom;
            // y holds Origin.X and x holds Origin.Y; below they go to the X and Y origin boxes
            // respectively.
            double? y = selectedSheetItems[0].Origin.X;
            double? x = selectedSheetItems[0].Origin.Y;
            // Starts from the first item's axes; the loop keeps only those that every item also
            // has.
            List<RadarAxisInfo> selectedAxes = selectedSheetItems[0].Axes.ConvertAll(a => new RadarAxisInfo(a));
            // True only if no item has visible gates; it decides whether the animate box is shown
            // and the save button is enabled.
            bool gif = selectedSheetItems[0].VisibleGates.Count == 0;
            foreach (RadarPlotSheetItem item in selectedSheetItems)
            {
                gif &= item.VisibleGates.Count == 0;
                animationRate = animationRate.MergeValues(item.AnimationRate);
                zoom = zoom.MergeValues(item.Zoom);
                y = y.MergeValues(item.Origin.X);
                x = x.MergeValues(item.Origin.Y);

                // Intersects axes by measurement name and scale. Example: the first item has A, B
                // and C, and another has A and C. At i = 1, B is missing, so it is removed and i
                // steps back to 0; the next pass, at i = 1, checks C, which now sits there.
                for (int i = 0; i < selectedAxes.Count; i++)
                {
                    RadarPlotAxis axis =
                        item.Axes.FirstOrDefault(
                            a =>
                                a.Measurement.Name == selectedAxes[i].Measurement.Name &&
                                a.Scale == selectedAxes[i].Scale);

                    if (axis == null)
                    {
                        selectedAxes.RemoveAt(i);
                        i--;
                        continue;
                    }

                    // For each kept axis, length, angle and animation state are merged across
                    // items into the nullable RadarAxisInfo fields.
                    selectedAxes[i].Length = selectedAxes[i].Length.MergeValues(axis.Length);
                    selectedAxes[i].Angle = selectedAxes[i].Angle.MergeValues(axis.Angle);
                    selectedAxes[i].IsAnimating = selectedAxes[i].IsAnimating.MergeValues(axis.IsAnimating);
                }
            }
            // Saving an animation needs exactly one selected item and no visible gates.
            if (_CurrentState != null && 1 == _CurrentState.SheetItemSelection.Count && gif != false)
            {
                _SaveAnimationBtn.IsEnabled = true;
            }
            else
            {
                _SaveAnimationBtn.IsEnabled = false;
            }
            try
            {
                // Setting the boxes and sliders fires their change handlers; the flag makes those
                // handlers return, and the finally clears it even if a write throws.
                _Updating = true;

                _XOriginBox.Value = y;
                _YOriginBox.Value = x;
                // Sliders cannot show null, so a missing merged rate or zoom is shown as 0.
                _AnimationRateSlider.Value = animationRate ?? 0;
                _ZoomSlider.Value = zoom ?? 0;
                _AnimateAxisCheckBox.Visibility = gif ? Visibility.Visible : Visibility.Hidden;

                PopulateSelectedAxes(selectedAxes);
            }
            finally
            {
                _Updating = false;
            }
        }

        /// <summary>
        /// Holds one axis's identity (measurement and scale) plus its values merged across the
        /// selected items; the fields are nullable so they can hold values that do not merge.
        /// </summary>
        private class RadarAxisInfo
        {
            #region Properties

            public Measurement Measurement { get; set; }
            public Scale Scale { get; set; }
            public string PrettyName { get; set; }
            public double? Angle { get; set; }
            public double? Length { get; set; }

            public bool? IsAnimating { get; set; }

            #endregion

            #region Construction

            public RadarAxisInfo(RadarPlotAxis axis)
            {
                Angle = axis.Angle;
                IsAnimating = axis.IsAnimating;
                // Display text built from the axis settings, used as the combo box's display
                // member.
                PrettyName =
                    AxisParameterSelectionMenu.GenerateParameterDescription(new RadarAxisSettings(axis));
                Length = axis.Length;
                Measurement = axis.Measurement;
                Scale = axis.Scale;
            }

            #endregion
        }

        #region Axes

        /// <summary>
        /// Rebuilds the axis combo box and the axis detail boxes, then sets up the axes menu. It is
        /// called only from Update with _Updating raised, so the selection changes caused by
        /// clearing and refilling the combo box are ignored.
        /// </summary>
        private void PopulateSelectedAxes(List<RadarAxisInfo> selectedAxes)
        {
            // Read before Clear so the same position can be reselected after refilling.
            int selectedIndex = _SelectedAxisComboBox.SelectedIndex;
            _SelectedAxisComboBox.Items.Clear();

            if (selectedAxes.Count == 0)
            {
                _AxisConfigurationBlock.Visibility = Visibility.Hidden;
            }
            else
            {
                _AxisConfigurationBlock.Visibility = Visibility.Visible;
                foreach (RadarAxisInfo axis in selectedAxes)
                {
                    _SelectedAxisComboBox.Items.Add(axis);
                }

                // Clamps the old position into the new list. Example: old index 4 with 3 axes
                // gives Min(2, 4) = 2; old index -1 (nothing selected) gives Max(0, -1) = 0.
                selectedIndex = Math.Max(0, Math.Min(selectedAxes.Count - 1, selectedIndex));
                _SelectedAxisComboBox.SelectedIndex = selectedIndex;
                _AxisAngleBox.Value = selectedAxes[selectedIndex].Angle;
                _AxisLengthBox.Value = selectedAxes[selectedIndex].Length;
                _AnimateAxisCheckBox.IsChecked = selectedAxes[selectedIndex].IsAnimating;
            }
            // The axes menu is offered only when the selection touches exactly one data set;
            // otherwise the button is hidden and the menu keeps its previous contents.
            if (1 != _CurrentState.AffectedDataSets.Count)
            {
                _SelectRadarAxesButton.Visibility = Visibility.Hidden;
                return;
            }

            _AxesMenu.DataSetRef = _CurrentState.AffectedDataSets.First();
            _AxesMenu.AvailableScales = new List<Scale>(new[] {Scale.Linear, Scale.Logarithmic});

            // Collects valid measurements across the affected data sets, keeping one per name as
            // judged by Measurement.NameComparer.
            HashSet<Measurement> available = new HashSet<Measurement>();
            foreach (DataSetRef setRef in _CurrentState.AffectedDataSets)
            {
                foreach (
                    Measurement measurement in
                        setRef.Protocol.Measurements.Where(M => M.IsValid))
                {
                    if (
                        !available.Any(
                            M => Measurement.NameComparer.Equals(M.Name, measurement.Name)))
                    {
                        available.Add(measurement);
                    }
                }
            }


            // Drops any measurement whose name is absent or invalid in some data set, leaving only
            // names valid in every one.
            foreach (DataSetRef setRef in _CurrentState.AffectedDataSets)
            {
                var toRemove = new List<Measurement>();
                foreach (Measurement measurement in available)
                {
                    if (setRef.Protocol.Measurements[measurement.Name] == null ||
                        !setRef.Protocol.Measurements[measurement.Name].IsValid)
                        toRemove.Add(measurement);
                }

                foreach (Measurement measurement in toRemove)
                    available.Remove(measurement);
            }

            _AxesMenu.AvailableMeasurements = available;
            // Pre-checks the axes the selection already shares, so the menu opens with them
            // selected.
            _AxesMenu.SelectedAxes = selectedAxes.ConvertAll(a => new AxisSettings(a.Measurement, a.Scale));
            _SelectRadarAxesButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// For each selected item, adds an axis at the default scale for every valid measurement of
        /// its data set that is not already shown at that scale. All additions go into one compound
        /// action, which is executed once.
        /// </summary>
        private void AddAllAxesButtonClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            CompoundAction action = new CompoundAction(Properties.Resources.Sheet_AddAllRadarAxesActionDescription);

            foreach (SheetItemNode node in _CurrentState.SheetItems)
            {
                RadarPlotSheetItem sheetItem = node.Item as RadarPlotSheetItem;
                SheetItemSelection editSelection = new SheetItemSelection(_CurrentState.Host.WorklistEntryIndex, node);

                foreach (Measurement measurement in sheetItem.DataSetRef.Protocol.Measurements)
                {
                    if (measurement.IsValid && sheetItem.Axes.Find(measurement, measurement.DefaultScale) == null)
                    {
                        action.Add(new AddRadarPlotAxisAction(editSelection,
                            new AxisSettings(measurement, measurement.DefaultScale)));
                    }
                }
            }

            _CurrentState.Host.Model.Execute(action);
        }

        /// <summary>
        /// Deletes every axis of every selected item in one compound action, then resets zoom to 1
        /// and the origin to 0, 0 for the whole selection.
        /// </summary>
        private void RemoveAllAxesButtonClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            CompoundAction action = new CompoundAction(Properties.Resources.Sheet_HideAllRadarAxesActionDescription);

            foreach (SheetItemNode node in _CurrentState.SheetItems)
            {
                SheetItemSelection editSelection = new SheetItemSelection(_CurrentState.Host.WorklistEntryIndex, node);
                RadarPlotSheetItem sheetItem = node.Item as RadarPlotSheetItem;

                foreach (RadarPlotAxis axis in sheetItem.Axes)
                {
                    action.Add(new DeleteRadarPlotAxisAction(editSelection, new AxisSettings(axis)));
                }
            }
            SheetItemSelection selection = _CurrentState.SheetItemSelection;
            action.Add(new SetRadarPlotZoomAction(selection, true, 1));
            action.Add(new ModifyRadarAxisPositionAction(selection, true, 0, 0));
            _CurrentState.Host.Model.Execute(action);
        }

        /// <summary>
        /// Opens the axis menu under its button, showing the contents set by the last
        /// PopulateSelectedAxes call.
        /// </summary>
        private void SelectRadarAxesClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            _AxesMenu.Display(_SelectRadarAxesButton, PlacementMode.Bottom);
        }

        /// <summary>
        /// Shows the merged angle, length and animation state of the newly chosen axis; the flag
        /// stops those writes from executing edits.
        /// </summary>
        private void SelectedAxisComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            RadarAxisInfo axis = _SelectedAxisComboBox.SelectedItem as RadarAxisInfo;
            if (axis == null)
            {
                return;
            }

            try
            {
                _Updating = true;

                _AxisAngleBox.Value = axis.Angle;
                _AxisLengthBox.Value = axis.Length;
                _AnimateAxisCheckBox.IsChecked = axis.IsAnimating;
            }
            finally
            {
                _Updating = false;
            }
        }

        /// <summary>
        /// Removes the chosen axis from all selected items through the same path the axes menu uses
        /// on deselection.
        /// </summary>
        private void RemoveAxisButtonClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            RadarAxisInfo axis = _SelectedAxisComboBox.SelectedItem as RadarAxisInfo;
            if (axis == null)
            {
                return;
            }

            AxisDeselected(new AxisSettings(axis.Measurement, axis.Scale));
        }

        /// <summary>
        /// Ignores the indeterminate state, which the box shows when it was set from a null merged
        /// IsAnimating, so only a definite on or off is sent to the selected items.
        /// </summary>
        private void AnimateAxisChecked(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating || !_AnimateAxisCheckBox.IsChecked.HasValue)
            {
                return;
            }

            RadarAxisInfo axis = _SelectedAxisComboBox.SelectedItem as RadarAxisInfo;
            if (axis == null)
            {
                return;
            }

            _CurrentState.Host.Model.Execute(
                new SetRadarPlotAxisAnimationAction(_CurrentState.SheetItemSelection,
                    new AxisSettings(axis.Measurement, axis.Scale), _AnimateAxisCheckBox.IsChecked.Value));
        }

        private void AxisSelected(AxisSettings axis)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            _CurrentState.Host.Model.Execute(new AddRadarPlotAxisAction(_CurrentState.SheetItemSelection, axis));
        }

        private void AxisDeselected(AxisSettings axis)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            _CurrentState.Host.Model.Execute(new DeleteRadarPlotAxisAction(_CurrentState.SheetItemSelection, axis));
        }

        #endregion

        #region Animation/Zoom/Origin

        /// <summary>
        /// Sends the slider value to all selected items, together with the result of
        /// RadialMenuUtilities.IsNewInteraction, as the other slider and box handlers do.
        /// </summary>
        private void AnimationRateValueChanged(object sender, EventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            _CurrentState.Host.Model.Execute(
                new SetRadarPlotAnimationRateAction(_CurrentState.SheetItemSelection, _AnimationRateSlider.Value,
                    RadialMenuUtilities.IsNewInteraction()));
        }

        private void ZoomValueChanged(object sender, EventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            _CurrentState.Host.Model.Execute(
                new SetRadarPlotZoomAction(_CurrentState.SheetItemSelection, RadialMenuUtilities.IsNewInteraction(),
                    _ZoomSlider.Value));
        }

        /// <summary>
        /// Both origin boxes are sent together, whichever one changed.
        /// </summary>
        private void OriginValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            _CurrentState.Host.Model.Execute(new ModifyRadarAxisPositionAction(_CurrentState.SheetItemSelection,
                RadialMenuUtilities.IsNewInteraction(), _XOriginBox.Value, _YOriginBox.Value));
        }

        /// <summary>
        /// Handles both the angle and the length box. The selected axis is identified by
        /// measurement name and scale, and both box values are applied to that axis on every
        /// selected item.
        /// </summary>
        private void AngleLengthValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }
            RadarAxisInfo selected = _SelectedAxisComboBox.SelectedItem as RadarAxisInfo;
            if (selected == null)
            {
                return;
            }

            _CurrentState.Host.Model.Execute(new ModifyRadarAxisPositionAction(_CurrentState.SheetItemSelection,
                RadialMenuUtilities.IsNewInteraction(), selected.Measurement.Name,
                selected.Scale, _AxisAngleBox.Value, _AxisLengthBox.Value));
        }

        /// <summary>
        /// Spreads each item's axes evenly around the circle at length 900, then resets zoom and
        /// origin as RemoveAllAxesButtonClick does. Example: 4 axes get angles 0, 90, 180 and 270;
        /// 3 axes get 0, 120 and 240.
        /// </summary>
        private void ResetPositionsClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            CompoundAction action = new CompoundAction(Properties.Resources.Sheet_ResetAllRadarAxesActionDescription);

            foreach (SheetItemNode node in _CurrentState.SheetItems)
            {
                SheetItemSelection editSelection = new SheetItemSelection(_CurrentState.Host.WorklistEntryIndex, node);
                RadarPlotSheetItem sheetItem = node.Item as RadarPlotSheetItem;
                if (sheetItem.Axes.Count > 0) // Avoid divide by zero errors
                {
                    int currentIndex = 0;
                    double splitangle = (double) 360/(sheetItem.Axes.Count);
                    foreach (RadarPlotAxis axis in sheetItem.Axes)
                    {
                        action.Add(
                            new ModifyRadarAxisPositionAction(editSelection, false, axis.Measurement.Name, axis.Scale,
                                (splitangle*currentIndex), 900));
                        currentIndex++;
                    }
                }
            }
            SheetItemSelection selection = _CurrentState.SheetItemSelection;
            action.Add(new SetRadarPlotZoomAction(selection, true, 1));
            action.Add(new ModifyRadarAxisPositionAction(selection, true, 0, 0));
            _CurrentState.Host.Model.Execute(action);
        }

        #endregion

        #endregion

        #region Gif-like saving

        /// <summary>
        /// Exports an animation of the chosen axis from the first selected item. The button is
        /// enabled only for a single item without visible gates, and the chosen axis must have a
        /// definite angle and length.
        /// </summary>
        private void SaveAnimationButtonClick(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            RadarAxisInfo axis = _SelectedAxisComboBox.SelectedItem as RadarAxisInfo;
            if (axis == null || axis.Angle == null || axis.Length == null)
            {
                return;
            }
            RadarPlotSheetItem gifplot = (RadarPlotSheetItem) _CurrentState.SheetItems[0].Item;
            // The export rate is four times the slider value; for example, a slider at 2.5 gives
            // 10.
            var animationRate = _AnimationRateSlider.Value*4;

            // Finds the chosen axis in the item's axis list by matching both measurement name and
            // angle.
            int axisIndex = 0;
            for (; axisIndex < gifplot.Axes.Count; axisIndex++)
            {
                if (gifplot.Axes.ElementAt(axisIndex).Measurement.Name == axis.Measurement.Name &&
                    axis.Angle == gifplot.Axes.ElementAt(axisIndex).Angle)
                {
                    break;
                }
            }
            SheetItemImageUtilities.ExportGifImage(_CurrentState.SheetItems[0], gifplot.Axes.ElementAt(axisIndex), animationRate, _Repeat, _Quality);
        }

        /// <summary>
        /// Shared by the three quality options; the first checked one, in the order default, low,
        /// high, sets _Quality. A choice made before any selection exists is not recorded, because
        /// the handler returns while _CurrentState is null.
        /// </summary>
        private void AnimationQualityChecked(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            if (_DefaultQuality.IsChecked == true)
            {
                _Quality = MEDIUM_QUALITY;
            }
            else if (_LowQuality.IsChecked == true)
            {
                _Quality = LOW_QUALITY;
            }
            else if (_HighQuality.IsChecked == true)
            {
                _Quality = HIGH_QUALITY;
            }
        }

        /// <summary>
        /// Checking auto-repeat stores 0 and unchecking it stores -1; like the quality handler, it
        /// records nothing while no selection exists.
        /// </summary>
        private void GifAutoRepeatChecked(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null || _Updating)
            {
                return;
            }

            if (_GifAutoRepeat.IsChecked == true)
            {
                _Repeat = 0;
            }
            else
            {

                _Repeat = -1;
            }
        }
        #endregion
    }
}
