/*
 * Shows and edits how the selected plot sheet items are colored: event, solid or density coloring,
 * alpha, color bands and per-gate event coloring. Update reads a ColoringInfo from each selected
 * item and merges them into one result. It then pushes that result into the controls while
 * _Updating is set, so the mode, alpha and band handlers, which check that flag, turn only user
 * edits into model actions executed on the host. Band editing has two layouts: five fixed color
 * pickers with four threshold boxes for the default count, and a start/end color pair with a
 * gradient preview for larger counts. Gate checkboxes are synced separately in UpdateAfterShown,
 * after the list box has built its item containers.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Controls;
using ColorMode = SELRODEX.Kaluza.Model.ColorMode;

namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages
{
    public partial class ColoringPage : BaseColorRadialPage, IDelayUpdate
    {
        /// <summary>
        /// Coloring settings read from one sheet item; Update merges one of these per selected item
        /// into a single result, and most members are nullable so a field can be left without a
        /// value.
        /// </summary>
        private class ColoringInfo
        {
            public ColorMode?       Mode            { get; set; }
            public ColorBandMode?   ColorBandMode   { get; set; }
            /// <summary>
            /// Set true only for scatter plots in GetColoringInfo; Merge ANDs it, so a single item
            /// without continuous coloring hides the density options for the whole selection.
            /// </summary>
            public bool             CanContinuous   { get; set; }
            public bool?            ManualColorBands{ get; set; }
            public ColorBandList    ColorBandList   { get; set; }
            /// <summary>
            /// Stays 0 for histogram and radar items because GetColoringInfo doesn't set it there;
            /// only the fallback case sets it to _DefaultBands.
            /// </summary>
            public int              BandNum         { get; set; }
            public ColorPattern?    CustomColorBandStart { get; set; }
            public ColorPattern?    CustomColorBandEnd { get; set; }
            
        }

        /// <summary>
        /// Wraps a band count in an object so the band-number combo's SelectedValue is a reference
        /// that GetBandNumInfo can hand back and the handlers can cast.
        /// </summary>
        private class BandNumInfo
        {
            public BandNumInfo(int band)
            {
                Band = band;
            }

            public int Band { get; set; }
        }

        /// <summary>
        /// Bound as the page's DataContext; its EnabledGates list drives the gate list box and the
        /// checkbox loops below.
        /// </summary>
        internal  ColoringPageVM  coloringPageVM;
        /// <summary>
        /// Selection last passed to Update; it is null until the first Update, and the handlers
        /// return early while it is null.
        /// </summary>
        private SelectionState _CurrentState;
        /// <summary>
        /// Set while code writes to the controls, so the change handlers those writes fire don't
        /// execute model actions.
        /// </summary>
        private bool _Updating;

        // Default
        private const int       _DefaultBands   = 5;
        /// <summary>
        /// Length of the color and threshold buffers built in Update; a band list is copied into
        /// slots from 0 upward and the remaining slots stay null.
        /// </summary>
        private const int       _MaxBands       = 20;
        /// <summary>
        /// Four threshold boxes for the five default bands, added by AppendColorBandSettings in
        /// index order.
        /// </summary>
        private List<NumericUpDown> _BandRangeList = new List<NumericUpDown>();
        /// <summary>
        /// Five pickers, one per default band; index i matches band i.
        /// </summary>
        private List<ColorPicker>   _BandColorList = new List<ColorPicker>();

        // Number of bands list
        private BandNumInfo[] _BandList = new BandNumInfo[] { new BandNumInfo(5),
                                                              new BandNumInfo(10),
                                                              new BandNumInfo(20) };

        public bool IsUpdatingFromModel { get; set; }

        public ColoringPage()
        {
            // The combos and control lists are filled here, before any Update, because Update and
            // the handlers index into them.
            InitializeComponent();

            // Ribbon buttons require handling clicks.
            AddHandler(Button.ClickEvent, new RoutedEventHandler(ButtonClicked));

            // Each entry pairs the enum with its description; DisplayMemberPath shows the text and
            // SelectedValuePath makes SelectedValue the enum, which ColorRadioChecked casts to
            // ColorBandMode?.
            _ColorBandModeCombo.Items.Add(new KeyValuePair<ColorBandMode, string>(ColorBandMode.Density, ColorBandMode.Density.Description()));
            _ColorBandModeCombo.Items.Add(new KeyValuePair<ColorBandMode, string>(ColorBandMode.ContourOutliers, ColorBandMode.ContourOutliers.Description()));
            _ColorBandModeCombo.Items.Add(new KeyValuePair<ColorBandMode, string>(ColorBandMode.Contour, ColorBandMode.Contour.Description()));
            _ColorBandModeCombo.Items.Add(new KeyValuePair<ColorBandMode, string>(ColorBandMode.ContourDensity, ColorBandMode.ContourDensity.Description()));
            _ColorBandModeCombo.DisplayMemberPath = "Value";
            _ColorBandModeCombo.SelectedValuePath = "Key";

            // Init Color Band Number
            InitColorBandNumCombo();

            AppendColorBandSettings();


            // _CurrentState is still null at this point; Update sets the view model's CurrentState
            // on each call.
            coloringPageVM = new ColoringPageVM(_CurrentState);
            DataContext = coloringPageVM;

        }

        /// <summary>
        /// The combo displays the Key (the band count), but its SelectedValue is the BandNumInfo
        /// object itself.
        /// </summary>
        private void InitColorBandNumCombo()
        {           
            for (int i = 0; i < _BandList.Length; ++i)
            {
                _ColorBandNumCombo.Items.Add(new KeyValuePair<int, BandNumInfo>(_BandList[i].Band, _BandList[i]));
            }
            _ColorBandNumCombo.DisplayMemberPath = "Key";
            _ColorBandNumCombo.SelectedValuePath = "Value";
        }

        /// <summary>
        /// Returns the same instance that sits in the combo, so assigning it to SelectedValue
        /// selects the matching entry; a count not in _BandList gives null, which clears the
        /// selection. Example: a histogram's ColoringInfo has BandNum 0, so no count is selected.
        /// </summary>
        private BandNumInfo GetBandNumInfo(int bandnum)
        {
            for (int i = 0; i < _BandList.Length; ++i)
            {
                if (bandnum == _BandList[i].Band)
                {
                    return _BandList[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Order matters: index i in each list is band i in GenerateDefaultBandColorRanges,
        /// SyncDefaultBandsColors and SyncDefaultBandRanges.
        /// </summary>
        private void AppendColorBandSettings()
        {
            _BandRangeList.Add(_BandRange1);
            _BandRangeList.Add(_BandRange2);
            _BandRangeList.Add(_BandRange3);
            _BandRangeList.Add(_BandRange4);

            _BandColorList.Add(_BandColor1);
            _BandColorList.Add(_BandColor2);
            _BandColorList.Add(_BandColor3);
            _BandColorList.Add(_BandColor4);
            _BandColorList.Add(_BandColor5);
        }

        void ButtonClicked(object sender, RoutedEventArgs e)
        {
            // Handle the event so the selection state doesn't change.
            e.Handled = true;
        }

        public override void Update(SelectionState state)
        {
            // The state, view model and background component are updated before the null check, so
            // a null selection still reaches them.
            _CurrentState = state;
            coloringPageVM.CurrentState = state;

            _backgroundComponent.Update(_CurrentState);

            if (_CurrentState == null) return;

            // The first selected item decides the alpha and gate sections; the selection must hold
            // at least one item here.
            var item = _CurrentState.SheetItems[0].Item;

            HistogramPlotSheetItem histogramTraceSheetItem;
            // Alpha is offered only for histograms, and the slider starts at the item's opacity.
            if (item is HistogramPlotSheetItem)
            {
                histogramTraceSheetItem = (HistogramPlotSheetItem)item;
                _AlphaSlider.Value = histogramTraceSheetItem.Opacity;
                _AlphaGrid.Visibility = Visibility.Visible;
                _LineSeperateTop.Visibility = Visibility.Visible;
                _LineSeperateBottom.Visibility = Visibility.Visible;
            }
            else 
            {
                _AlphaGrid.Visibility = Visibility.Collapsed;
                _LineSeperateTop.Visibility = Visibility.Collapsed;
                _LineSeperateBottom.Visibility = Visibility.Collapsed;
            }
                
            
            // Event color option
            ColoringInfo info;
            ColorPattern?[] colors = null;
            int?[] ranges = null;
            bool isPlotSheetItem = item is ScatterPlotSheetItem || item is HistogramPlotSheetItem;
            if (isPlotSheetItem)
            {
                // The gate list is shown only for scatter or histogram plots in event mode that
                // have at least one enabled gate.
                if (GetColoringInfo(item).Mode == ColorMode.Event && coloringPageVM.EnabledGates.Count > 0)
                {
                    GatesListBox.Visibility = Visibility.Visible;
                    _CheckAllBtn.Visibility = Visibility.Visible;
                    PlotSheetItem plot = item as PlotSheetItem;
                    // The gate whose name matches the plot's input gate gets IsNotInputGate false
                    // and every other gate gets true; with no input gate the flags keep their
                    // previous values.
                    if (plot.InputGate != null)
                    {
                        foreach (object gateItem in GatesListBox.Items)
                        {
                            ColorEventGate gate = gateItem as ColorEventGate;
                            if (gate != null && gate.Name.Equals(plot.InputGate.Name))
                            {
                                gate.IsNotInputGate = false;
                            }
                            else if (gate != null)
                            {
                                gate.IsNotInputGate = true;
                            }
                        }
                    }
                    
                }
                else
                {
                    GatesListBox.Visibility = Visibility.Collapsed;
                    _CheckAllBtn.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                GatesListBox.Visibility = Visibility.Collapsed;
                _CheckAllBtn.Visibility = Visibility.Collapsed;
            }


            
            // Starts from the first item's info, then merges every selected item into it,
            // including the first item again.
            info = GetColoringInfo(_CurrentState.SheetItems[0].Item);

            // Colors and thresholds go into _MaxBands-long buffers, and slots beyond
            // ColorBandList.Count stay null. If the first item has no band list, both buffers stay
            // null and the band controls are cleared.
            if (info.ColorBandList != null)
            {
                colors = new ColorPattern?[_MaxBands];
                ranges = new int?[_MaxBands];

                for (int i = 0; i < info.ColorBandList.Count; ++i)
                {
                    colors[i] = new ColorPattern?(info.ColorBandList[i].Color);
                    ranges[i] = new int?(info.ColorBandList[i].Threshold);
                }
                
            }
            foreach (var sheetItemNode in _CurrentState.SheetItems)
            {
                Merge(info, GetColoringInfo(sheetItemNode.Item), ref colors, ref ranges);
            }

            try
            {
                // From here until finally, control writes fire change handlers that return early
                // because of this flag; finally clears it even if a sync step throws.
                _Updating = true;
                _EventColorRadio.IsChecked  = (info.Mode == ColorMode.Event);
                _SolidColorRadio.IsChecked  = (info.Mode == ColorMode.Solid);

                // During acquisition the density radio replaces the banded radio and the band mode
                // combo is hidden; ColorRadioChecked then always sends ColorBandMode.Density for
                // that radio.
                if (ApplicationState.CurrentState.IsAcquisition)
                {
                    _BandedColorRadio.Visibility = Visibility.Collapsed;
                    _BandedDensityColorRadio.IsChecked = (info.Mode == ColorMode.Density);
                    _BandedDensityColorRadio.Visibility = info.CanContinuous ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    _BandedColorRadio.IsChecked = (info.Mode == ColorMode.Density);
                    _BandedColorRadio.Visibility = info.CanContinuous ? Visibility.Visible : Visibility.Collapsed;
                    _BandedDensityColorRadio.Visibility = Visibility.Collapsed;
                }

                // The continuous options are shown when every item supports them, but they are
                // enabled only when the merged mode is Density.
                _ContinuousColorOptions.Visibility = info.CanContinuous ? Visibility.Visible : Visibility.Collapsed;
                _ContinuousColorOptions.IsEnabled = (info.Mode == ColorMode.Density);
                _ColorBandModeCombo.Visibility = ApplicationState.CurrentState.IsAcquisition ? Visibility.Collapsed : Visibility.Visible;
                _ColorBandModeCombo.SelectedValue = info.ColorBandMode;
                _ManualRangeCheckBox.IsChecked = info.ManualColorBands;
                // Manual thresholds belong to the five-band layout, so the checkbox is hidden for
                // 10 or 20 bands.
                _ManualRangeCheckBox.Visibility = info.BandNum > _DefaultBands ? Visibility.Collapsed : Visibility.Visible;
                _ColorBandModeCombo.Visibility = ApplicationState.CurrentState.IsAcquisition ? Visibility.Collapsed : Visibility.Visible;

                // Band Number
                _ColorBandNumCombo.SelectedValue = GetBandNumInfo(info.BandNum);

                // Custom colors are synced first; this also redraws the gradient bar from the band
                // count selected just above.
                SyncCustomizeBandColors(info.CustomColorBandStart, info.CustomColorBandEnd);
                SyncDefaultBandsColors(colors);
                SyncDefaultBandRanges(info, ranges);

                // Example: BandNum 10 shows the start/end color grid and hides the five pickers,
                // while BandNum 5 or 0 shows the default grid.
                if (info.BandNum > _DefaultBands)
                {
                    ShowCustomizeBandColorInfo(true);
                    ShowDefaultBandColorInfo(false);
                }
                else
                {
                    ShowDefaultBandColorInfo(true);
                    ShowCustomizeBandColorInfo(false);
                }
            }
            finally
            {
                _Updating = false;
            }
        }

        /// <summary>
        /// The threshold boxes are editable only when manual bands are on and merged thresholds
        /// exist; otherwise they stay visible but empty and locked. The method reads ranges[0..3],
        /// which fit inside the 20-slot buffer from Update.
        /// </summary>
        private void SyncDefaultBandRanges(ColoringInfo result, int?[] ranges)
        {
            if(ranges != null && result.ManualColorBands == true)
            {
                for (int i = 0; i < _BandRangeList.Count; i++)
                {
                    _BandRangeList[i].Value        = ranges[i];
                    _BandRangeList[i].IsEnabled    = true;
                    _BandRangeList[i].Visibility   = Visibility.Visible;
                    _BandRangeList[i].IsReadOnly = false;
                }
            }
            else
            {
                for (int i = 0; i < _BandRangeList.Count; i++)
                {
                    _BandRangeList[i].Value = null;
                    _BandRangeList[i].Visibility = Visibility.Visible;
                    _BandRangeList[i].IsEnabled = false;
                    _BandRangeList[i].IsReadOnly = true;
                }
            }
        }
        
        private void SyncCustomizeBandColors(ColorPattern? colorStart, ColorPattern? colorEnd)
        {
            // Null start or end colors clear the matching picker.
            _BandColorStart.SelectedItem = colorStart;
            _BandColorEnd.SelectedItem = colorEnd;

            SyncCustomizeColorBars();
        }

        /// Sync Color Bar View for Customized Bands Settings
        private void SyncCustomizeColorBars()
        {
            // Returns early when no band count is selected or the count is the default five,
            // leaving the gradient as it was.
            ColorPattern[] colors = null;
            var bandnuminfo = (BandNumInfo)_ColorBandNumCombo.SelectedValue;
            if (bandnuminfo == null)
                return;

            int bandnum = bandnuminfo.Band;
            // Ignore the default case
            if (bandnum == _DefaultBands)
                return;


            // Colors come from the first item's GenerateColor; for an item that isn't a scatter
            // plot, the array keeps its default entries.
            colors = new ColorPattern[bandnum];
            // Get Color From SheetItemNode
            GetColorsForColorBar(ref colors, _CurrentState.SheetItems[0].Item);

            // Add Gradient Stops for Color Bar
            System.Windows.Media.LinearGradientBrush lgb = (System.Windows.Media.LinearGradientBrush)_GradRect.Fill;
            // Existing stops are cleared so the bar ends up with exactly one stop per band.
            System.Windows.Media.GradientStopCollection gsc = lgb.GradientStops;
            gsc.Clear();

            for (int i = 0; i < bandnum; ++i)
            {
                System.Windows.Media.GradientStop gs = new System.Windows.Media.GradientStop();
                // The color is read as a packed 0xRRGGBB integer: for example 0x336699 gives red
                // 0x33 (51), green 0x66 (102) and blue 0x99 (153).
                byte red = Convert.ToByte((colors[i].Color & 0xff0000) >> 16);
                byte green = Convert.ToByte((colors[i].Color & 0x00ff00) >> 8);
                byte blue = Convert.ToByte(colors[i].Color & 0x0000ff);
                gs.Color = System.Windows.Media.Color.FromRgb(red, green, blue);
                // Stops are spaced evenly from 0 to 1: with 10 bands, band 0 is at 0, band 1 at
                // 1/9 (about 0.111) and band 9 at 1. bandnum can only be 10 or 20 here, so the
                // divisor is never zero.
                gs.Offset = ((float)i / (float)(bandnum - 1));
                gsc.Add(gs);
            }
        }

        /// <summary>
        /// Leaves colors untouched for any item that isn't a ScatterPlotSheetItem.
        /// </summary>
        private static void GetColorsForColorBar(ref ColorPattern[] colors, SheetItem item)
        {
            ScatterPlotSheetItem plotItem = item as ScatterPlotSheetItem;
            if (plotItem == null)
                return;
            plotItem.GenerateColor(ref colors);
        }


        
        /// <summary>
        /// Writes only the first five buffer slots; with no merged colors the pickers are cleared
        /// but stay visible.
        /// </summary>
        private void SyncDefaultBandsColors(ColorPattern?[] colors)
        {
            if (colors != null)
            {
                for (int i = 0; i < _DefaultBands; i++)
                {
                    _BandColorList[i].SelectedItem = colors[i];
                    _BandColorList[i].Visibility   = Visibility.Visible;
                }
            }
            else
            {
                for (int i = 0; i < _DefaultBands; i++)
                {
                    _BandColorList[i].SelectedItem = null;
                    _BandColorList[i].Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Folds other into result field by field through RadialMenuUtilities.MergeValues, while
        /// CanContinuous is ANDed directly. BandNum and the custom start and end colors are not
        /// merged, so they come from the first item only.
        /// </summary>
        private static void Merge(ColoringInfo result, ColoringInfo other, ref ColorPattern?[] colors, ref int?[] ranges)
        {
            result.CanContinuous = result.CanContinuous && other.CanContinuous;
            result.ManualColorBands = RadialMenuUtilities.MergeValues(result.ManualColorBands, other.ManualColorBands);
            result.Mode = RadialMenuUtilities.MergeValues(result.Mode, other.Mode);
            result.ColorBandMode = RadialMenuUtilities.MergeValues(result.ColorBandMode, other.ColorBandMode);
            if(colors != null)
            {
                // One item without a band list drops the band buffers for the whole selection. The
                // ref parameters pass the nulls back to Update, and later calls skip band merging
                // because colors is null.
                if (other.ColorBandList == null)
                {
                    colors = null;
                    ranges = null;
                    return;
                }
                // Band i is merged into slot i; slots past this item's band count are left as they
                // were.
                for (int i = 0; i < other.ColorBandList.Count; i++)
                {
                    colors[i] = RadialMenuUtilities.MergeValues(colors[i], (other.ColorBandList[i].Color));
                    ranges[i] = RadialMenuUtilities.MergeValues(ranges[i], other.ColorBandList[i].Threshold);
                }
            }
        }

        /// <summary>
        /// Only histograms, scatter plots and radar plots report a mode; any other item yields a
        /// null mode, no continuous coloring and BandNum _DefaultBands.
        /// </summary>
        private static ColoringInfo GetColoringInfo(SheetItem item)
        {
            var histogramPlotSheetItem = item as HistogramPlotSheetItem;
            if (histogramPlotSheetItem != null)
            {
                return new ColoringInfo()
                {
                    Mode = histogramPlotSheetItem.ColorMode,
                    ColorBandMode = null,
                    CanContinuous = false,
                    ManualColorBands = false,
                    ColorBandList = null
                };
            }

            // Only scatter plots carry bands; ManualColorBands is the inverse of
            // ComputeColorBands.
            var scatterPlotSheetItem = item as ScatterPlotSheetItem;
            if (scatterPlotSheetItem != null)
            {
                ColoringInfo info = new ColoringInfo()
                {
                    Mode = scatterPlotSheetItem.ColorMode,
                    CanContinuous = true,
                    ManualColorBands = !scatterPlotSheetItem.ComputeColorBands,
                    ColorBandList = scatterPlotSheetItem.ColorBands,
                    BandNum = scatterPlotSheetItem.ColorBandNum,
                    CustomColorBandStart = scatterPlotSheetItem.CustomColorBandStart,
                    CustomColorBandEnd = scatterPlotSheetItem.CustomColorBandEnd
                };

                // EventDisplayMode is checked before ShowContours: contour-outlier and contour
                // displays map straight across, otherwise shown contours give ContourDensity and
                // no contours give Density.
                if (scatterPlotSheetItem.EventDisplayMode == EventDisplayMode.ContourOutliers)
                {
                    info.ColorBandMode = ColorBandMode.ContourOutliers;
                }
                else if (scatterPlotSheetItem.EventDisplayMode == EventDisplayMode.Contour)
                {
                    info.ColorBandMode = ColorBandMode.Contour;
                }
                else if (scatterPlotSheetItem.ShowContours)
                {
                    info.ColorBandMode = ColorBandMode.ContourDensity;
                }
                else
                {
                    info.ColorBandMode = ColorBandMode.Density;
                }

                return info;
            }

            var radarPlotSheetItem = item as RadarPlotSheetItem;
            if (radarPlotSheetItem != null)
            {
                return new ColoringInfo()
                {
                    Mode = radarPlotSheetItem.ColorMode,
                    ColorBandMode = null,
                    CanContinuous = false,
                    ManualColorBands = false,
                    ColorBandList = null
                };
            }

            return new ColoringInfo()
            {
                Mode = null,
                ColorBandMode = null,
                CanContinuous = false,
                ManualColorBands = false,
                ColorBandList = null,
                BandNum = _DefaultBands
            };
        }

        /// <summary>
        /// Skipped while the Event radio is unchecked. The slider value is cast to byte, so a value
        /// of 127.6 is sent as 127.
        /// </summary>
        private void AlphaSliderValueChanged(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null || _EventColorRadio.IsChecked == false) return;

            _CurrentState.Host.Model.Execute(new SetColorAlphaAction(_CurrentState.SheetItemSelection, RadialMenuUtilities.IsNewInteraction(), (byte?)(_AlphaSlider.Value)));
        }

        /// <summary>
        /// Builds one SetColorModeAction from whichever radio is checked; alpha is sent only for
        /// Event, and a band mode only for the two density radios. With no radio checked, the mode
        /// is sent as null.
        /// </summary>
        private void ColorRadioChecked(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null) return;
            ColorMode?          mode;
            ColorBandMode?      bandMode    = null;
            byte?               alpha       = null;

            mode = null;
            if (_EventColorRadio.IsChecked == true)
            {
                mode        = ColorMode.Event;
                alpha       = (byte)(_AlphaSlider.Value);
            }
            else if (_SolidColorRadio.IsChecked == true)
            {
                mode        = ColorMode.Solid;
            }
            else if (_BandedColorRadio.IsChecked == true)
            {
                mode            = ColorMode.Density;
                // Takes the enum from the combo's SelectedValue, which is null when nothing is
                // selected.
                bandMode        = (ColorBandMode?)_ColorBandModeCombo.SelectedValue;
            }
            else if (_BandedDensityColorRadio.IsChecked == true)
            {
                mode            = ColorMode.Density;
                bandMode        = ColorBandMode.Density;
            }
            
            _CurrentState.Host.Model.Execute(new SetColorModeAction(_CurrentState.SheetItemSelection, mode, bandMode, alpha));
        }

        /// <summary>
        /// Shared by the picker and threshold handlers below; it does nothing unless the continuous
        /// options are visible, that is unless every selected item supports density coloring.
        /// </summary>
        private void BandColorChanged(object sender, RoutedEventArgs e)
        {
            if (_Updating || _CurrentState == null || _ContinuousColorOptions.Visibility != Visibility.Visible) return;

            if (_ColorBandNumCombo.SelectedValue == null)
                return;

            // Band counts come only from _BandList (5, 10, 20), so the default branch always has
            // bandNum 5 and the arrays fit the five colors and four thresholds written into them.
            var item    = _ColorBandNumCombo.SelectedValue as BandNumInfo;
            var bandNum = item.Band;
            var colors  = new ColorPattern?[bandNum];
            var ranges  = new int?[bandNum];

            // Above five bands only the start and end colors are sent, together with the band
            // count and the manual checkbox state.
            if (bandNum > _DefaultBands)
            {
                // Use Customized Bands Settings
                ColorPattern? colorStart = null;
                ColorPattern? colorEnd = null;

                GenerateCustomizedBandColorRanges(ref colorStart, ref colorEnd);
                _CurrentState.Host.Model.Execute(new SetCustomBandColorAction(_CurrentState.SheetItemSelection, colorStart, colorEnd, _ManualRangeCheckBox.IsChecked, RadialMenuUtilities.IsNewInteraction(), bandNum));
            }
            else
            {
                // Use Default
                GenerateDefaultBandColorRanges(ref colors, ref ranges);
                // Example: bandNum 5 gives colors[0..4] from the pickers and ranges[0..3] from the
                // threshold boxes, while ranges[4] stays null.
                _CurrentState.Host.Model.Execute(new SetColorBandsAction(_CurrentState.SheetItemSelection, colors, ranges, _ManualRangeCheckBox.IsChecked, RadialMenuUtilities.IsNewInteraction(), bandNum));
            }
        }

        /// <summary>
        /// Switches the visible band layout at once, then writes the new count to the model along
        /// with the controls' current colors and thresholds.
        /// </summary>
        private void ColorBandNumChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_Updating || _CurrentState == null) return;

            var item = _ColorBandNumCombo.SelectedValue as BandNumInfo;
            int bandnum = item.Band;
            if (bandnum > _DefaultBands)
            {
                ShowDefaultBandColorInfo(false);
                ShowCustomizeBandColorInfo(true);
                _ManualRangeCheckBox.Visibility = Visibility.Collapsed;
                // The label at the end of the color bar shows the new band count, for example
                // "20".
                _ColorBarEndTxt.Text = Convert.ToString(bandnum);
            }
            else 
            {
                ShowDefaultBandColorInfo(true);
                ShowCustomizeBandColorInfo(false);
                _ManualRangeCheckBox.Visibility = Visibility.Visible;
            }

            // New arrays sized to the new count; only the default branch fills them.
            var newRanges = new int?[bandnum];
            var newColors = new ColorPattern?[bandnum];

            if (bandnum <= _DefaultBands)
            {
                // Use Default
                GenerateDefaultBandColorRanges(ref newColors, ref newRanges);
                _CurrentState.Host.Model.Execute(new SetColorBandsAction(_CurrentState.SheetItemSelection, newColors, newRanges, _ManualRangeCheckBox.IsChecked, RadialMenuUtilities.IsNewInteraction(), bandnum));
            }
            else
            {
                // Use Customized Bands Settings
                ColorPattern? colorStart = null;
                ColorPattern? colorEnd = null;

                GenerateCustomizedBandColorRanges(ref colorStart, ref colorEnd);
                _CurrentState.Host.Model.Execute(new SetCustomBandColorAction(_CurrentState.SheetItemSelection, colorStart, colorEnd, _ManualRangeCheckBox.IsChecked, RadialMenuUtilities.IsNewInteraction(), bandnum));
            }
        }

        private void ShowCustomizeBandColorInfo(bool show)
        {
            _CustomColorBandSettingsGrid.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowDefaultBandColorInfo(bool show)
        {
            _ColorBandSettingsGrid.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Reads _DefaultBands - 1 thresholds and _DefaultBands colors, so both arrays need at
        /// least five slots.
        /// </summary>
        private void GenerateDefaultBandColorRanges(ref ColorPattern?[] colors, ref int?[] ranges)
        {
            for (int i = 0; i < _DefaultBands - 1; i++)
                ranges[i] = (int?)(_BandRangeList[i].Value);

            for (int i = 0; i < _DefaultBands; i++)
                colors[i] = (ColorPattern?)(_BandColorList[i].SelectedItem);
        }

        /// <summary>
        /// A picker with no selection passes null through.
        /// </summary>
        private void GenerateCustomizedBandColorRanges(ref ColorPattern? colorStart, ref ColorPattern? colorEnd)
        {
            colorStart = (ColorPattern?)(_BandColorStart.SelectedItem);
            colorEnd = (ColorPattern?)(_BandColorEnd.SelectedItem);
        }

        private void BandColorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BandColorChanged(sender, e);
        }

        /// <summary>
        /// Threshold box edits take the same path as color picks, so either one sends the whole
        /// band set.
        /// </summary>
        private void BandColorValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            BandColorChanged(sender, e);
        }

        private void BandNumSelectedChanged(object sender, SelectionChangedEventArgs e)
        {
            ColorBandNumChanged(sender, e);
        }

        /// <summary>
        /// The gate name is read from the checkbox's ToolTip: an unchecked box adds it once to the
        /// first plot's disabled list, and a checked box removes it.
        /// </summary>
        private void ColorCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            if (_CurrentState == null) { return; }
            CheckBox checkBox = sender as CheckBox;
            SheetItem item = _CurrentState.SheetItems[0].Item;
            PlotSheetItem plotItem = item as PlotSheetItem;

            if (plotItem == null) { return; }
            if (checkBox != null && checkBox.IsChecked == false)
            {
                if (!plotItem.ColorEventDisabledGateList.Contains(checkBox.ToolTip.ToString()))
                {
                    plotItem.ColorEventDisabledGateList.Add(checkBox.ToolTip.ToString());
                }
            }
            else if (checkBox.IsChecked == true)
            {
                plotItem.ColorEventDisabledGateList.Remove(checkBox.ToolTip.ToString());
            }
            // A color cache reset is requested whenever at least one gate is disabled.
            var resetColorCache = plotItem.ColorEventDisabledGateList.Count > 0;

            // Each plot linked through a LinkedSheetItemConstraint is assigned the first plot's
            // disabled list before the action runs.
            var linkedSheets = item.Constraints.OfType<LinkedSheetItemConstraint>();
            foreach (var constraint in linkedSheets)
            {
                foreach (PlotSheetItem linked in constraint.SheetItems.OfType<PlotSheetItem>())
                {
                    linked.ColorEventDisabledGateList = plotItem.ColorEventDisabledGateList;
                }
            }
            _CurrentState.Host.Model.Execute(new SetColorEventAction(_CurrentState.SheetItemSelection, plotItem.ColorEventDisabledGateList, resetColorCache));
        }

        /// Sets the checked state of all enabled buttons in the list.
        private void OnCheckBtnClicked(bool isChecked)
        {
            // Sets every enabled checkbox found in the generated containers, then sends one action
            // with the current disabled list; resetColorCache is true when clearing and false when
            // selecting all.
            if (_CurrentState == null) { return; }
            var enabledGates = coloringPageVM.EnabledGates;
            SheetItem item = _CurrentState.SheetItems[0].Item;
            PlotSheetItem plotItem = item as PlotSheetItem;
            if (plotItem == null) { return; }
  
            for (int i = 0; i < enabledGates.Count; i++)
            {
                // Containers are looked up by index, so entry i of EnabledGates must correspond to
                // item i of the list box.
                ListBoxItem listBoxItem = GatesListBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                CheckBox listBoxCheck = VisualTreeUtilities.FindVisualChild<CheckBox>(listBoxItem);
                if (listBoxCheck != null && listBoxCheck.IsEnabled)
                {
                    listBoxCheck.IsChecked = isChecked;
                }
            }
            _CurrentState.Host.Model.Execute(new SetColorEventAction(_CurrentState.SheetItemSelection, plotItem.ColorEventDisabledGateList, !isChecked));

        }
        private void ClearSelectionClick(object sender, RoutedEventArgs e)
        {
            OnCheckBtnClicked(false);
        }
        /// when [Select ALL] is clicked, check all buttons in the list.
        private void SelectAllClick(object sender, RoutedEventArgs e)
        {
            OnCheckBtnClicked(true);
        }
        /// <summary>
        /// Runs after the page is shown, when the list box can have generated its containers;
        /// _Updating is held for the whole sync.
        /// </summary>
        public void UpdateAfterShown(SelectionState state)
        {
            try
            {
                _Updating = true;
                UpdateGateVisibleCheckboxes();
            }
            finally
            {
                _Updating = false;
            }
        }
        // Manually update data in UI
        private void UpdateGateVisibleCheckboxes()
        {
            var enabledGates = coloringPageVM.EnabledGates;
            // Does nothing until the containers are generated, because before that there are no
            // checkboxes to find.
            if (GatesListBox.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                for (int i = 0; i < enabledGates.Count; i++)
                {
                    ListBoxItem listBoxItem = GatesListBox.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                    CheckBox listBoxCheck = VisualTreeUtilities.FindVisualChild<CheckBox>(listBoxItem);
                    var item = _CurrentState.SheetItems[0].Item;
                    PlotSheetItem plotItem = item as PlotSheetItem;
                    if (listBoxCheck != null)
                    {
                        // Each checkbox takes its gate's IsColorEventEnabled. The first plot's
                        // disabled list is then brought in line: names of unchecked gates are
                        // added once, and names of checked ones are removed.
                        listBoxCheck.IsChecked = enabledGates[i].IsColorEventEnabled;
                        if (listBoxCheck.IsChecked == false && !plotItem.ColorEventDisabledGateList.Contains(listBoxCheck.ToolTip.ToString()))
                        {
                            plotItem.ColorEventDisabledGateList.Add(listBoxCheck.ToolTip.ToString());
                        }
                        else if (listBoxCheck.IsChecked == true)
                        {
                            plotItem.ColorEventDisabledGateList.Remove(listBoxCheck.ToolTip.ToString());
                        }
                    }
                    
                }
            }
        }


    }
}
