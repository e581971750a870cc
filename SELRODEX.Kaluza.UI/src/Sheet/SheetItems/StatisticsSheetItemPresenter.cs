/*
 * Presents a statistics sheet item as a legend plot with one statistics row per gate.
 * UpdatePropertiesFromModel reads the model into presenter state: the title and statistics
 * settings, and a GateInfo list ordered by the item's gate order. Each gate's parent is resolved
 * by visiting every histogram, radar and scatter plot in the protocol. ApplyPlotSettings then
 * configures the LegendPlot and applies the StatisticsSettings, which can set a grandparent gate
 * map and the changed flag. It inserts grandparent rows and then rebuilds or updates the legend's
 * parameter rows from the gate list, so UpdatePropertiesFromModel must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using PStats = SELRODEX.Kaluza.Model.PopulationStatistics;



namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    internal class StatisticsSheetItemPresenter : PlotSheetItemPresenter
    {
        #region Constructor

        public StatisticsSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
            : base(host, node)
        {
            TitleSettings = new PlotTitleSettings();
            Gates = new List<GateInfo>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null when the node's item is not a StatisticsSheetItem.
        /// </summary>
        public StatisticsSheetItem Item
        {
            get { return Node.Item as StatisticsSheetItem; }
        }

        #endregion

        #region Methods

        protected internal override BaseSheetItemView CreateView()
        {
            return PlotSheetItemView.AcquireView();
        }

        /// <summary>
        /// Interactive mode gets a data set menu tool and print mode gets no tool; any other mode
        /// throws InvalidOperationException.
        /// </summary>
        protected internal override Common.BaseTool CreateInteractionTool()
        {
            switch (Host.InteractionMode)
            {
                case InteractionMode.Interactive:
                    return new DataSetMenuInteractionTool(View);
                case InteractionMode.Print:
                    return null;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// True only while the selection tool is the sheet's current tool.
        /// </summary>
        public override Boolean SupportsActiveTool
        {
            get
            {
                return Host.CurrentSheetToolType == SheetTool.Selection;
            }
        }

        /// <summary>
        /// Rebuilds the gate list from scratch on every call, so rows from an earlier model state
        /// do not survive. Base processing runs last, after all presenter state is ready.
        /// </summary>
        protected override void UpdatePropertiesFromModel()
        {
            var item = Item;
            item.Accept(TitleSettings);
            this.StatisticsSettings = new StatisticsSettings(item.ShowStatistics, item.Statistics,
                item.ParameterStatistics, item);
            ShowLogic = item.ShowLogic;

            Gates.Clear();

            // Keyed by gate name, so gates that share a name share one parent entry.
            // BuildParentGateMap seeds every name, so the lookup below cannot miss.
            var parentGateMap = new Dictionary<String, Int32?>(item.Gates.Count);

            BuildParentGateMap(item, parentGateMap);

            foreach (var term in item.Gates)
            {
                var gate = term as BooleanGate;
                var isBooleanGate = gate != null;
                // GateIndex is the gate's position in its owning collection; ColorPrecedenceOrder
                // uses it to rank colored gates.
                Gates.Add(new GateInfo
                {
                    ParentGateId = parentGateMap[term.Name],
                    EngineId = term.GetCheckedEngineID(DataSetRef),
                    GateIndex = term.Owner.IndexOf(term),
                    IsColorEnabled = term.IsColorEnabled,
                    Logic = term.Terms.ExpressionText,
                    Name = term.Name,
                    IsBooleanGate = isBooleanGate
                });
            }
            // Hierarchy order still sorts by name, leaving the hierarchy layout to the legend
            // through ShowGateHierarchy. An unknown order throws NotSupportedException.
            switch (item.GateOrder)
            {
                case GateOrder.Color_Precedence:
                    ShowGateHierarchy = false;
                    Gates.Sort(GateInfo.ColorPrecedenceOrder);
                    break;
                case GateOrder.Name:
                    ShowGateHierarchy = false;
                    Gates.Sort(GateInfo.NameOrder);
                    break;
                case GateOrder.Gate_Hierarchy:
                    ShowGateHierarchy = true;
                    Gates.Sort(GateInfo.NameOrder);
                    break;
                default:
                    throw new NotSupportedException();
            }

            // The All row is inserted after sorting so it stays first. Its ungated engine ID and
            // index -1 mark it as not a real gate.
            if (item.ShowTheAllItem)
            {
                Gates.Insert(0, new GateInfo
                {
                    ParentGateId = null,
                    EngineId = GateEngineIdentifiers.Ungated,
                    GateIndex = -1,
                    IsColorEnabled = true,
                    Logic = Properties.Resources.Sheet_LegendPlot_AllGateLogic,
                    Name = Properties.Resources.Sheet_LegendPlot_AllGateName,
                    IsBooleanGate = false,
                });
            }

            base.UpdatePropertiesFromModel();
        }

        /// <summary>
        /// Seeds every gate name with a null parent, then lets the visitor overwrite entries for
        /// gates shown on a plot of the same data set. Gates shown on no such plot keep null. Nodes
        /// are visited in sheet order, so when two plots show the same gate, the last one visited
        /// decides its parent.
        /// </summary>
        private static void BuildParentGateMap(StatisticsSheetItem item, IDictionary<String, Int32?> parentGateMap)
        {
            foreach (var term in item.Gates)
            {
                parentGateMap[term.Name] = null;
            }

            {
                var visitor = new BuildParentGateMapVisitor(item.DataSetRef.DataSet, parentGateMap);
                foreach (var node in from sheet in item.Protocol.Sheets
                                     from node in sheet
                                     select node)
                {
                    node.Item.Accept(visitor);
                }
            }
        }

        /// <summary>
        /// Configures the legend from presenter state. StatisticsSettings.ApplySettings must run
        /// before the grandparent block and the StatisticSettingIsChanged branch, because it sets
        /// both GrandParentGateMap and that flag.
        /// </summary>
        protected internal override void ApplyPlotSettings(PlotControl plot)
        {
            plot.PlotType = PlotType.Legend;
            var sp = (LegendPlot)plot.PlotSurface.PlotLayer;
            sp.EvenRowBackground = null;
            sp.OddRowBackground = null;
            // Highlight and rollover apply only to composite protocols in interactive mode;
            // highlight also requires the item to be selected.
            plot.Highlight = Item.IsSelected && IsCompositeProtocol && Host.InteractionMode == InteractionMode.Interactive;
            plot.IsRolloverEnabled = IsCompositeProtocol && Host.InteractionMode == InteractionMode.Interactive;
            var p = plot.StatisticsSurface.Plot;
            sp.FontFamily = new FontFamily(Item.StatisticsFormat.FontFamily);
            sp.FontSize = Item.StatisticsFormat.FontSize.ToDouble();
            sp.Foreground = Item.StatisticsFormat.ForegroundColor.Value.BrushFromPatternColor();
            sp.AnalysisId = DataSet.EngineID;

            plot.PlotSurface.Title.ApplyTitleTextFormat(Item.TitleFormat);

            // True only when the user option is set and the host is a report sheet.
            var enableWrapping = Properties.Settings.Default.User_Options_Title_NoWrap_In_ReportSheet
                && Host as ReportSheetPresenter != null ;
            TitleSettings.ApplySettings(plot, enableWrapping);
            StatisticsSettings.ApplySettings(sp);
            StatisticsSettings.ApplyACSettings(Node.Item, sp);
            sp.ShowLogic = ShowLogic;
            sp.ShowGateHierarchy = ShowGateHierarchy;
            sp.IsComputeEngineVisible = IsSheetItemDisplayed;
            sp.MaximumWidth = GetPlotMaxWidthLimit();
            sp.Tag = this;
            sp.ScrollLegendCanvasOffset(Item.Offset);

            // Adds a grandparent row, pointing at the grandparent's engine ID, for each gate whose
            // engine ID is a key of the map. This needs a gate layer on the legend's parent, at
            // least one gate and a non-empty map.
            if (sp.GrandParentGateMap != null)
            {
                var mapCount = sp.GrandParentGateMap.Count();
                var grandParentGateMap = sp.GrandParentGateMap;

                var gLayer = sp.Parent != null ? sp.Parent.GateLayer : null;
                var count = Gates.Count();
                // Iterates over a copy because Gates grows inside the loop. The count is taken
                // beforehand, so inserted rows are never revisited.
                var gatesList = new List<GateInfo>();
                gatesList.Clear();
                gatesList.AddRange(Gates);
                if (gLayer != null && count > 0 && grandParentGateMap.Count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        // Grandparent rows and the All row are never used as sources.
                        if (gatesList[i].Name != PlotConstants.GrandparentGateName && gatesList[i].Name != Properties.Resources.Sheet_LegendPlot_AllGateName)
                        {
                            foreach (var gMap in grandParentGateMap)
                            {
                                if (gMap.Key == gatesList[i].EngineId)
                                {
                                    // Inserting at index 1 puts the row right after the first
                                    // entry, which is the All row when it is shown; rows added
                                    // later land before earlier ones. Example: gates All, B, C
                                    // with map {C→A} become All, grandparent(A), B, C.
                                    Gates.Insert(1, new GateInfo
                                    {
                                        ParentGateId = null,
                                        EngineId = gMap.Value,
                                        GateIndex = -1,
                                        IsColorEnabled = true,
                                        Logic = null,
                                        Name = PlotConstants.GrandparentGateName,
                                        IsBooleanGate = false
                                    });
                                }
                            }
                        }
                    }
                }

            }

            // A changed setting clears every parameter and rebuilds one per gate; otherwise the
            // existing parameters are reused by position.
            if (sp.StatisticSettingIsChanged)
            {
                // Runs from the end so the index stays valid as the list shrinks.
                for (int i = sp.Parameters.Count - 1; i >= 0; i--)
                {
                    sp.RemoveParameter(sp.Parameters[i]);
                }

                sp.ResetLegendPlotColumn();

                for (int i = 0; i < Gates.Count; i++)
                {
                    var gate = Gates[i];
                    sp.AddParameter(gate.Name, gate.Logic, gate.EngineId, gate.ParentGateId, gate.IsBooleanGate);
                }
            }
            else
            {
                for (int i = 0; i < Gates.Count; i++)
                {
                    var gate = Gates[i];
                    // Positions that already have a parameter are updated in place and their row
                    // refreshed; positions beyond the current count are appended.
                    if (i < sp.Parameters.Count)
                    {
                        var legendParameter = sp.Parameters[i];
                        legendParameter.IsBooleanGate = gate.IsBooleanGate;
                        legendParameter.ParentGateId = gate.ParentGateId;
                        legendParameter.EngineId = gate.EngineId;
                        legendParameter.GateLogic = gate.Logic;
                        legendParameter.GateName = gate.Name;

                        sp.UpdateStatisticsRow((sp.Rows[i]) as LegendStatisticsRow, legendParameter);
                    }
                    else
                    {
                        sp.AddParameter(gate.Name, gate.Logic, gate.EngineId, gate.ParentGateId, gate.IsBooleanGate);
                    }

                }
            }

            // Drops surplus parameters when the gate list is shorter than before, so the legend
            // ends with exactly one parameter per gate.
            while (sp.Parameters.Count > Gates.Count)
            {
                sp.RemoveParameter();
            }

            sp.UpdateAllStatisticsRowsAxisParameter();

            base.ApplyPlotSettings(plot);
        }

        /// <summary>
        /// Converts the item's maximum width in inches to plot units for a single plot.
        /// </summary>
        private Double GetPlotMaxWidthLimit()
        {
            var numberOfPlotsToBeFitted = 1;
            var maximumWidth = Node.Item.GetMaximumWidth();

            return maximumWidth.InchesToUnitsScaled(numberOfPlotsToBeFitted);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Copied from the model in UpdatePropertiesFromModel and applied to the legend in
        /// ApplyPlotSettings, together with ShowGateHierarchy.
        /// </summary>
        private Boolean ShowLogic;
        private Boolean ShowGateHierarchy;
        /// <summary>
        /// Row source for the legend: refilled in UpdatePropertiesFromModel and extended with
        /// grandparent rows in ApplyPlotSettings.
        /// </summary>
        private readonly List<GateInfo> Gates;

        /// <summary>
        /// Assigned only in UpdatePropertiesFromModel.
        /// </summary>
        private StatisticsSettings StatisticsSettings;

        private readonly PlotTitleSettings TitleSettings;

        #endregion

        #region Nested Type: BuildParentGateMapVisitor

        /// <summary>
        /// Fills the parent map from plots that show gates. Only histogram, radar and scatter plots
        /// contribute; every other item type is ignored.
        /// </summary>
        private class BuildParentGateMapVisitor : ISheetItemVisitor
        {
            public BuildParentGateMapVisitor(DataSet dataSet, IDictionary<String, Int32?> parentGateMap)
            {
                DataSet = dataSet;
                ParentGateMap = parentGateMap;
            }

            #region ISheetItemVisitor Members

            public void Visit(CorrelationSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(DateTimeSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(ImageSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(InformationSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(InformationExSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(OverlaySheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(PageNumberSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(StatisticsSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(TextSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(TreePlotSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(CytoSettingsSheetItem item)
            {
                //Intentionally Left Blank
            }

            public void Visit(CellCyclePlotSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(QCSheetItem item)
            {
                // Intentionally Left Blank
            }

            public void Visit(HistogramPlotSheetItem item)
            {
                MapVisibleGates(item.VisibleGates, item.DataSetRef.DataSet, item.InputGate);
            }

            public void Visit(RadarPlotSheetItem item)
            {
                MapVisibleGates(item.VisibleGates, item.DataSetRef.DataSet, item.InputGate);
            }

            public void Visit(ScatterPlotSheetItem item)
            {
                MapVisibleGates(item.VisibleGates, item.DataSetRef.DataSet, item.InputGate);
            }

            #endregion

            #region Methods

            private void MapVisibleGates(IEnumerable<Gate> visibleGates, DataSet dataSet, Gate inputGate)
            {
                // Reference comparison: plots bound to any other DataSet instance, even an equal
                // one, are skipped.
                if (!Object.ReferenceEquals(DataSet, dataSet))
                {
                    return;
                }

                // A plot without an input gate maps its gates to the ungated engine ID.
                var inputGateEngineId = inputGate != null ? inputGate.EngineID : GateEngineIdentifiers.Ungated;
                // Only names already seeded, meaning gates listed on the statistics item, are
                // written; other visible gates are ignored.
                var mappableGates = from gate in visibleGates
                                    where ParentGateMap.ContainsKey(gate.Name)
                                    select gate;
                foreach (var gate in mappableGates)
                {
                    ParentGateMap[gate.Name] = inputGateEngineId;
                }
            }

            #endregion

            #region Fields

            private readonly DataSet DataSet;
            private readonly IDictionary<String, Int32?> ParentGateMap;

            #endregion
        }

        #endregion

        #region Nested Type: GateInfo

        /// <summary>
        /// One legend row: either a real gate from the item, or a synthetic All or grandparent row
        /// with GateIndex -1.
        /// </summary>
        private class GateInfo
        {
            #region Properties

            /// <summary>
            /// Engine ID of the input gate of a plot showing this gate. It is null when no such
            /// plot was found, and for synthetic rows.
            /// </summary>
            public Int32? ParentGateId { get; set; }

            public Int32? EngineId { get; set; }

            public Int32 GateIndex { get; set; }

            public Boolean IsColorEnabled { get; set; }

            public String Logic { get; set; }

            public String Name { get; set; }

            public Boolean IsBooleanGate { get; set; }

            #endregion

            #region Methods

            /// <summary>
            /// Culture-sensitive name comparison, also used as the final tiebreak of
            /// ColorPrecedenceOrder.
            /// </summary>
            public static Int32 NameOrder(GateInfo left, GateInfo right)
            {
                return String.Compare(left.Name, right.Name, StringComparison.CurrentCulture);
            }

            /// <summary>
            /// Example: colored gates at indices 5 and 2 sort with 5 first, and an uncolored gate
            /// goes after both whatever its index.
            /// </summary>
            public static Int32 ColorPrecedenceOrder(GateInfo left, GateInfo right)
            {
                // If only one of the gates has color enabled, sort enabled first, as 
                // regardless of gate index, the gate without the color enabled will
                // never have precedence.
                if (left.IsColorEnabled ^ right.IsColorEnabled)
                {
                    return left.IsColorEnabled
                        ? -1
                        : 1;
                }

                // Both serve to have color, so sort based off index, higher index first.
                if (left.IsColorEnabled && left.GateIndex != right.GateIndex)
                {
                    return left.GateIndex > right.GateIndex
                        ? -1
                        : 1;
                }

                // Both either don't have color, or serve to have same color.
                // Sort based on name
                return NameOrder(left, right);
            }

            #endregion
        }

        #endregion
    }
}
