/*
 * Builds the radial menu shown for a sheet selection. The static constructor creates one
 * RadialMenuBase and all leaves once, keyed by SelectionType values. ShowRadialMenu then replaces
 * the base's State from the presenter, clears and refills its item list through LoadRadialItems,
 * and shows that same base in the given host near the mouse. The base and every leaf are shared
 * across all menus, so each show resets the IsEnabled flags of the leaves whose availability
 * varies. _OpenMenu remembers the last host shown so that CloseOpenMenu can shut it before another
 * opens.
 */
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.RadialMenu.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace SELRODEX.Kaluza.UI.Sheet.RadialMenu
{
    public static class RadialMenuManager
    {
        /// <summary>
        /// Pack URIs to images in the Kaluza.UI assembly. StatsIcon, DisplayIcon and DataIcon are
        /// handed to the NotSupportedPage fallbacks built below.
        /// </summary>
        public const string EditIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/edit.png";
        public const string GatesToolsIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/regions.png";
        public const string AddItemIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/add2.png";
        public const string DisplayIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/monitor2.png";
        public const string AppearanceIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/font.png";
        public const string DataIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/data.png";
        public const string StatsIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/percent.png";
        public const string ColorIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/color_wheel.png";
        public const string GateAddToBooleanIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/logic_and.png";
        public const string EditColumnsIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/eidt_columns.png";
        public const string EditRowsIcon = "pack://application:,,,/Kaluza.UI;Component/Common/Images/32x32/edit_rows.png";

        /// <summary>
        /// A single base shared by every leaf; its RadialItems and State are replaced on each
        /// ShowRadialMenu call.
        /// </summary>
        static RadialMenuBase _Base;
        /// <summary>
        /// The host last shown, kept so the next ShowRadialMenu or CloseOpenMenu can shut it.
        /// </summary>
        static RadialMenuHost _OpenMenu;

        /// <summary>
        /// These leaves are added without any dictionary lookup on the selection type.
        /// </summary>
        static RadialMenuLeaf _EditLeaf;
        static RadialMenuLeaf _GatesToolsLeaf;
        /// <summary>
        /// Each dictionary is looked up with the whole selection's SelectionType value. A selection
        /// of several kinds therefore finds a leaf only if that exact OR-combination was
        /// registered.
        /// </summary>
        static LeafDictionary _DisplayLeaves;
        static LeafDictionary _DataLeaves;
        static LeafDictionary _ColoringLeaves;
        static LeafDictionary _StatsLeaves;
        static LeafDictionary _FontLeaves;
        static LeafDictionary _GatesAddToBooleanLeaf;
        static LeafDictionary _InfoExEditColumnsLeaf;
        static LeafDictionary _InfoExEditRowsLeaf;

        /// <summary>
        /// Entries are added in initializer order, and multi-type entries skip keys already taken,
        /// so the first entry covering a key wins. In _StatsLeaves, Comparison alone gets
        /// ComparisonStatisticsPage. Histogram|Comparison is covered only by the last entry and
        /// gets the NotSupportedPage.
        /// </summary>
        static RadialMenuManager()
        {
            _Base = new RadialMenuBase();

            _EditLeaf = new RadialMenuLeaf(_Base, new EditPage());
            _GatesToolsLeaf = new RadialMenuLeaf(_Base, new GatesToolsPage());

            // Eight gate types give 2^8 - 1 = 255 keys, and every one points to the same leaf, so
            // any mix of these gates can offer the Boolean page.
            _GatesAddToBooleanLeaf = new LeafDictionary(_Base) { { new[] { SelectionType.Ellipse, SelectionType.Hinged, SelectionType.Linear, SelectionType.Polygon, SelectionType.Quadrant, SelectionType.Rectangle, SelectionType.Staggered, SelectionType.Vertical }, new GateAddToBooleanPage() } };

            // These are single-key entries, so only a selection that is exactly InformationEx gets
            // these leaves.
            _InfoExEditColumnsLeaf = new LeafDictionary(_Base) { { new[] { SelectionType.InformationEx }, new InformationExColumnsPage() } };
            _InfoExEditRowsLeaf = new LeafDictionary(_Base) { { new[] { SelectionType.InformationEx }, new InformationExRowsPage() } };

            _StatsLeaves = new LeafDictionary(_Base) {
                { new[]{ SelectionType.Comparison }, new ComparisonStatisticsPage() },
                { new[]{ SelectionType.Histogram, SelectionType.Scatter, SelectionType.Radar, SelectionType.Tree, SelectionType.Overlay }, new StatisticsPage() },
                { new[]{ SelectionType.Overlay_Dot, SelectionType.Overlay_Density }, new StatisticsPage() },
                { new[]{ SelectionType.Statistics }, new StatisticsTableSettingClassicPage() },
                { new[]{ SelectionType.Histogram, SelectionType.Scatter, SelectionType.Statistics, SelectionType.Radar, SelectionType.Tree, SelectionType.Overlay, SelectionType.Overlay_Density, SelectionType.Overlay_Dot, SelectionType.Comparison }, new NotSupportedPage(Properties.Resources.Sheet_RadialStats, StatsIcon) }
            };

            // Sixteen types give 2^16 - 1 = 65535 combination keys, built recursively here, all
            // sharing one FontsPage leaf.
            _FontLeaves = new LeafDictionary(_Base) {                
                {new[]{ SelectionType.Annotation, SelectionType.Comparison, SelectionType.Date, SelectionType.Histogram, SelectionType.Overlay, SelectionType.Overlay_Density, SelectionType.Overlay_Dot, SelectionType.PageNumber, SelectionType.Radar, SelectionType.Scatter, SelectionType.Text, SelectionType.Tree, SelectionType.Statistics, SelectionType.Information, SelectionType.CytoSettings, SelectionType.InformationEx}, new FontsPage()}
            };

            _ColoringLeaves = new LeafDictionary(_Base) {                
                { new[]{ SelectionType.Line }, new LineItemColoringPage() },
                { new[]{ SelectionType.Tree }, new TreePlotColoringPage() },
                { new[]{ SelectionType.Overlay }, new OverlayColoringPage() },
                { new[]{ SelectionType.Overlay_Density }, new OverlayColoringPage() },
                { new[]{ SelectionType.Overlay_Dot }, new OverlayColoringPage() },
                { new[]{ SelectionType.Comparison }, new ComparisonPlotColoringPage() },
                { new[]{ SelectionType.Histogram, SelectionType.Scatter, SelectionType.Radar }, new ColoringPage() },
                { new[]{ SelectionType.Histogram, SelectionType.Scatter, SelectionType.Radar, SelectionType.Tree, SelectionType.Overlay, SelectionType.Comparison }, new BackgroundColorComponent() }
            };

            // Entry order decides mixed selections. Scatter is first claimed by the
            // Histogram/Scatter entry, so Scatter alone gets BasicPlotDisplayPage. The later
            // Scatter/Radar entry only adds Scatter|Radar, which gets PlotResolutionDisplayPage.
            _DisplayLeaves = new LeafDictionary(_Base) {
                { new[]{ SelectionType.CytoSettings }, new CytoSettingsDisplayPage() },
                { new[]{ SelectionType.PlotSheet }, new PlotSheetDisplayPage() },
                { new[]{ SelectionType.ReportSheet }, new ReportSheetDisplayPage() },
                { new[]{ SelectionType.Radar }, new RadarPlotDisplayPage() },
                { new[]{ SelectionType.Image }, new ImageDisplayPage() },
                { new[]{ SelectionType.LeveyJennings }, new LeveyJenningDisplayPage() },
                { new[]{ SelectionType.Information, SelectionType.InformationEx }, new InformationDisplayPage() },
                { new[]{ SelectionType.Overlay }, new OverlayDisplayPage() },
                { new[]{ SelectionType.Overlay_Density, SelectionType.Overlay_Dot }, new OverlayDisplayPage() },
                { new[]{ SelectionType.Marker }, new OverlayMarkerDisplayPage() },
                { new[]{ SelectionType.Statistics }, new CustomTitlePageComponent() },
                { new[]{ SelectionType.Comparison }, new ComparisonPlotDisplayPage() },
                { new[]{ SelectionType.Histogram, SelectionType.Scatter }, new BasicPlotDisplayPage() },
                { new[]{ SelectionType.Scatter, SelectionType.Radar }, new PlotResolutionDisplayPage() },
                { new[]{ SelectionType.Histogram, SelectionType.Scatter, SelectionType.Radar, SelectionType.Tree, SelectionType.Overlay, SelectionType.Comparison }, new PlotItemDisplayPage() },
                { new[]{ SelectionType.Ellipse, SelectionType.Rectangle, SelectionType.Polygon, SelectionType.Linear }, new BasicGateDisplayPage() },
                { new[]{ SelectionType.Quadrant, SelectionType.Hinged, SelectionType.Staggered }, new QuadrantDisplayPage() },
                { new[]{ SelectionType.Histogram, SelectionType.Scatter, SelectionType.Overlay, SelectionType.Radar, SelectionType.Statistics, SelectionType.Tree, SelectionType.Information, SelectionType.InformationEx, SelectionType.Comparison }, new CustomTitlePageComponent() },
                { new[]{ SelectionType.Histogram, SelectionType.Scatter, SelectionType.Overlay , SelectionType.Text, SelectionType.Radar, SelectionType.Statistics, SelectionType.Tree, SelectionType.Information, SelectionType.InformationEx, SelectionType.Image, SelectionType.Comparison }, new MaximizePageComponent(true) },
                { new[]{ SelectionType.Vertical }, new VerticalGateDisplayPage() },
                { new[]{ SelectionType.Overlay_Density, SelectionType.Overlay_Dot, SelectionType.Histogram, SelectionType.Scatter, SelectionType.Overlay, SelectionType.Radar, SelectionType.Statistics, SelectionType.Tree, SelectionType.Information, SelectionType.InformationEx, SelectionType.Comparison }, new NotSupportedPage(Properties.Resources.Sheet_RadialDisplay, DisplayIcon) },
                { new[]{ SelectionType.CellCycle }, new CellCyclePlotDisplayPage() },
            };

            // Text alone was registered by the MaximizePageComponent entry. Removing just that key
            // leaves a lone Text selection with no Display item, while combinations containing
            // Text keep theirs.
            _DisplayLeaves.Remove(SelectionType.Text);
            
            // The None entry is added directly, not through the combination walk that skips None,
            // and serves as the fallback Data item in LoadRadialItems. As an example of entry
            // order here, Histogram|Statistics is first covered by the second EventSourceDataPage
            // entry.
            _DataLeaves = new LeafDictionary(_Base) {
                { new[]{ SelectionType.None }, new NotSupportedPage(Properties.Resources.Sheet_RadialData, DataIcon) },
                { new[]{ SelectionType.Tree }, new TreePlotDataPage() },
                { new[]{ SelectionType.Radar }, new RadarPlotDataPage() },
                { new[]{ SelectionType.Rectangle }, new RectangularGateDataPage() },
                { new[]{ SelectionType.Polygon }, new PolygonGateDataPage() },
                { new[]{ SelectionType.Quadrant }, new QuadrantDataPage() },
                { new[]{ SelectionType.Hinged }, new HingedDataPage() },
                { new[]{ SelectionType.Staggered }, new StaggeredDataPage() },
                { new[]{ SelectionType.Ellipse }, new EllipticalGateDataPage() },
                { new[]{ SelectionType.Date }, new DateTimeDataPage() },
                { new[]{ SelectionType.PageNumber }, new PageNumberDataPage() },
                { new[]{ SelectionType.Image }, new ImageDataPage() },
                { new[]{ SelectionType.Information }, new InformationDataPage() },
                { new[]{ SelectionType.Overlay }, new OverlayDataPage() },
                { new[]{ SelectionType.Overlay_Dot }, new OverlayDataPage() },
                { new[]{ SelectionType.Overlay_Density }, new OverlayDataPage() },
                { new[]{ SelectionType.Statistics }, new LegendDataPage() },
                { new[]{ SelectionType.Comparison }, new ComparisonPlotDataPage() },
                { new[]{ SelectionType.Linear, SelectionType.Marker }, new LinearGateDataPage() },
                { new[] { SelectionType.Annotation, SelectionType.Text }, new TextDataPage() },
                { new[] { SelectionType.Histogram, SelectionType.Scatter }, new BasicPlotDataPage() },
                { new[] { SelectionType.Histogram, SelectionType.Tree }, new TreeHistDataPage() },
                { new[]{ SelectionType.Histogram, SelectionType.Tree, SelectionType.Overlay }, new BinScalePageComponent() },
                {new []{SelectionType.Histogram,SelectionType.Scatter,SelectionType.Radar,SelectionType.Tree}, new EventSourceDataPage(true,true)},
                {new []{SelectionType.Histogram,SelectionType.Scatter,SelectionType.Tree,SelectionType.Radar,SelectionType.Statistics}, new EventSourceDataPage(true, false)},
                { new[]{ SelectionType.PlotSheet, SelectionType.ReportSheet }, new AddItemPage()},
                { new[]{ SelectionType.Vertical }, new VerticalGateDataPage()},
                { new[]{ SelectionType.Line }, new LineItemDataPage() },
                { new[]{ SelectionType.CellCycle }, new CellCyclePlotDataPage()},
                { new[]{ SelectionType.LeveyJennings }, new LeveyJenningDataPage()}
            };
            
        }

        /// <summary>
        /// Throws on a null host or presenter, and does nothing outside InteractionMode.Normal. The
        /// State assignment must come before both the QC checks and LoadRadialItems, since both
        /// read it.
        /// </summary>
        public static void ShowRadialMenu(RadialMenuHost menuHost, SheetBasePresenter presenter)
        {
            if (menuHost == null) { throw new ArgumentNullException("menuHost"); }
            if (presenter == null) { throw new ArgumentNullException("presenter"); }
            if (presenter.InteractionMode != InteractionMode.Normal) { return; }

            // Items are cleared first, so a QC early return below leaves the base empty. Those
            // returns happen before CloseOpenMenu, so any menu already open stays as it is.
            _Base.RadialItems.Items.Clear();
            _Base.State = new SelectionState(presenter);

            // A QC template plot sheet shows a menu only when sheet items are selected.
            if (_Base.State.Host.Sheet.IsQCTemplatePlotSheet && _Base.State.SheetItemSelection.Count == 0) { return; }
            // On a QC plot sheet, any selection that includes the Text flag, or a selection of the
            // plot sheet itself, gets no menu.
            if ((_Base.State.SelectionType & SelectionType.Text) == SelectionType.Text && _Base.State.Host.Sheet.IsQCPlotSheet) { return; }
            if (_Base.State.SelectionType == SelectionType.PlotSheet && _Base.State.Host.Sheet.IsQCPlotSheet) { return; }

            LoadRadialItems();

            // The circle radius depends on the item count, so this must run after LoadRadialItems.
            // Subtracting it from both coordinates moves the point given to the host up and left
            // by one radius.
            double componentRadialOffset = RadialMenuPanel.GetCircleRadius(_Base.RadialItems.Items.Count);
            // The mouse position is converted through the PresentationSource of the presenter's
            // view.
            Point position = MousePosition.CurrentWpfScreenPoint((PresentationSource.FromVisual(presenter.View)));
            position.X -= componentRadialOffset;
            position.Y -= componentRadialOffset;
            // The previous host is closed before the new one is recorded, so at most one menu
            // tracked here is open.
            CloseOpenMenu();
            _OpenMenu = menuHost;
            menuHost.Show(_Base, position);
        }

        /// <summary>
        /// Appends leaves to the shared base in a fixed order: Edit, Stats, Fonts, Display, gate
        /// tools, Boolean, InformationEx columns and rows, Data, Coloring. Each leaf is reused
        /// across shows and across all combination keys of its entry. For that reason, wherever a
        /// leaf's availability varies, IsEnabled is set on every branch rather than left at its
        /// last value.
        /// </summary>
        static void LoadRadialItems()
        {
            // Only the first sheet item's sheet decides whether the selection counts as being on a
            // QC template sheet. When it does, the Display, gate tools and Boolean items are left
            // out.
            bool isAutogatedPlotSheet = false;

            if (_Base.State.SheetItems.Any() && _Base.State.SheetItems.First().Sheet.IsQCTemplatePlotSheet) 
            { 
                isAutogatedPlotSheet = true;
            }

            if (_Base.State.SelectedGatesAreInMultiplePlots) // Can't have Common Gate Edit option if multi-plot gates are selected
            {
                _EditLeaf.IsEnabled = false;
            }
            else
            {
                _EditLeaf.IsEnabled = true;
            }

            _Base.RadialItems.Items.Add(_EditLeaf);
            // Stats and Fonts are added only when the exact selection type was registered, and
            // Fonts is also withheld during acquisition.
            if (_StatsLeaves.ContainsKey(_Base.State.SelectionType))
            {
                _Base.RadialItems.Items.Add(_StatsLeaves[_Base.State.SelectionType]);
            }
            if (_FontLeaves.ContainsKey(_Base.State.SelectionType))
            {
                if (!ApplicationState.CurrentState.IsAcquisition)
                    _Base.RadialItems.Items.Add(_FontLeaves[_Base.State.SelectionType]);
            }

            if (_DisplayLeaves.ContainsKey(_Base.State.SelectionType) && !isAutogatedPlotSheet)
            {
                // The same leaf object backs every combination key of its entry, so without these
                // branches a flag set for one selection would carry over to the next.
                // LeveyJennings with more than one sheet item is shown disabled rather than
                // hidden.
                RadialMenuLeaf leaf = _DisplayLeaves[_Base.State.SelectionType];
                // Disable Display Options for plot(s) if multi-plot gates selected
                if (_Base.State.SelectedGatesAreInMultiplePlots)
                {
                    leaf.IsEnabled = false;
                }
                // Disable plot option if multiple plots selected
                else if (_Base.State.SheetItems.Count > 1 && _Base.State.SelectionType == SelectionType.LeveyJennings)
                {
                    leaf.IsEnabled = false;
                }
                else
                {
                    leaf.IsEnabled = true;
                }
                _Base.RadialItems.Items.Add(leaf);
            }

            // These are bit tests. Any selection that includes CytoSettings, LeveyJennings or
            // InformationEx, even mixed with other types, loses the gate tools item, as does a QC
            // template sheet.
            if (((_Base.State.SelectionType & SelectionType.CytoSettings) != SelectionType.CytoSettings) 
                && ((_Base.State.SelectionType & SelectionType.LeveyJennings) != SelectionType.LeveyJennings && !isAutogatedPlotSheet && (_Base.State.SelectionType & SelectionType.InformationEx) != SelectionType.InformationEx))
                _Base.RadialItems.Items.Add(_GatesToolsLeaf);
            
            // Besides matching one of the 255 gate combinations, the Boolean item needs a
            // non-acquisition state and a sheet that is not a QC template.
            if (_GatesAddToBooleanLeaf.ContainsKey(_Base.State.SelectionType))
            {
                if (!ApplicationState.CurrentState.IsAcquisition && !isAutogatedPlotSheet)
                    _Base.RadialItems.Items.Add(_GatesAddToBooleanLeaf[_Base.State.SelectionType]);
            }

            // Both InformationEx leaves stay visible but are disabled when more than one
            // InformationEx plot is selected.
            bool infoexMultiplePlotSelected = _Base.State.MultipleInformationExPlotsSelected;

            if (_InfoExEditColumnsLeaf.ContainsKey(_Base.State.SelectionType))
            { 
                _InfoExEditColumnsLeaf[_Base.State.SelectionType].IsEnabled = !infoexMultiplePlotSelected;
                _Base.RadialItems.Items.Add(_InfoExEditColumnsLeaf[_Base.State.SelectionType]);
            }
            if (_InfoExEditRowsLeaf.ContainsKey(_Base.State.SelectionType))
            {
                _InfoExEditRowsLeaf[_Base.State.SelectionType].IsEnabled = !infoexMultiplePlotSelected;
                _Base.RadialItems.Items.Add(_InfoExEditRowsLeaf[_Base.State.SelectionType]);
            }

            if (_DataLeaves.ContainsKey(_Base.State.SelectionType))
            {                
                // Because && binds tighter than ||, the type-specific leaf is used when there is
                // one sheet item, or when the type is none of Overlay_Density, Overlay_Dot and
                // CellCycle. Two Overlay_Dot plots give a Count of 2 and fall through to the
                // NotSupported None leaf.
                if (_Base.State.SheetItems.Count == 1 || _Base.State.SelectionType != SelectionType.Overlay_Density &&  _Base.State.SelectionType != SelectionType.Overlay_Dot && _Base.State.SelectionType != SelectionType.CellCycle)
                {
                    RadialMenuLeaf leaf = _DataLeaves[_Base.State.SelectionType];
                    // Disable Data Options for plot(s) if multi-plot gates or multiple lines selected
                    if (_Base.State.SelectedGatesAreInMultiplePlots || (_Base.State.SelectionType == SelectionType.Line && _Base.State.Lines.Count > 1)) 
                    {
                        leaf.IsEnabled = false;
                    }
                    // Disable plot option if multiple plots selected
                    else if (_Base.State.SheetItems.Count > 1 && _Base.State.SelectionType == SelectionType.LeveyJennings)
                    {
                        leaf.IsEnabled = false;
                    }
                    else
                    {
                        leaf.IsEnabled = true;
                    }
                    _Base.RadialItems.Items.Add(leaf);
                }
                else
                {
                    _Base.RadialItems.Items.Add(_DataLeaves[SelectionType.None]);
                }
            }
            else if (_Base.State.SelectionType != SelectionType.InformationEx)
            {
                _Base.RadialItems.Items.Add(_DataLeaves[SelectionType.None]);
            }

            // Coloring is appended last and its IsEnabled is never set here.
            if (_ColoringLeaves.ContainsKey(_Base.State.SelectionType))
            {                
                _Base.RadialItems.Items.Add(_ColoringLeaves[_Base.State.SelectionType]);
            }
        }

        /// <summary>
        /// Does nothing when no host is recorded or the recorded one is already closed. In that
        /// case _OpenMenu keeps its reference until ShowRadialMenu overwrites it.
        /// </summary>
        public static void CloseOpenMenu()
        {
            if (_OpenMenu != null && _OpenMenu.IsOpen)
            {
                _OpenMenu.IsOpen = false;
                _OpenMenu = null;
            }
        }
    }
}
