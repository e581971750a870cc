/*
 * Sheet actions that change how a plot sheet groups its items and how histograms are drawn.
 * SetGroupingModeAction stores a new grouping mode and, when the mode actually changes, re-sorts
 * the sheet's nodes by data set index in Fixed mode. The histogram actions apply options, scale or
 * smooth level either to histogram sheet items or to overlay layers, depending on the selection
 * type. SetHistogramScaleAction also turns selected scatter plots, together with the scatter plots
 * linked to them, into histograms that share the new scale.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Properties;
using System.ComponentModel;
using ColorMode = SELRODEX.Kaluza.Model.ColorMode;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetGroupingModeAction : BaseAction
    {
        private GroupingMode _Mode;

        public SetGroupingModeAction( SheetSelection selection, GroupingMode mode ) : base( selection )
        {
            _Mode = mode;
        }

        public override string Description
        {
            get
            {
                return string.Format( CultureInfo.CurrentCulture, Resources.Sheet_SetGroupingModeActionDescription, this._Mode.Description() );
            }
        }

        public SheetSelection Selection
        {
            get
            {
                return (SheetSelection)base.Selection;
            }
        }

        protected override void Execute( IModel model )
        {
            // Only plot sheets have a grouping mode. Any other sheet, or no sheet at all, raises a
            // KaluzaException.
            PlotSheet sheet = Selection.GetSheet( model ) as PlotSheet;
            if( sheet == null )
            {
                throw new KaluzaException( SheetMessages.PlotSheetOnlyError );
            }

            // Re-applying the current mode returns before the re-sort, so the existing node order
            // is kept.
            if( this._Mode == sheet.GroupingMode )
            {
                return;
            }

            sheet.GroupingMode = this._Mode;

            SetGroupingModeAction.RefreshGroupSort( sheet );
        }

        /// <summary>
        /// Public and static. It does nothing unless the sheet is a PlotSheet in Fixed mode with at
        /// least one node.
        /// </summary>
        public static void RefreshGroupSort( Model.Sheet sheet )
        {
            PlotSheet plotSheet = sheet as PlotSheet;

            if( plotSheet == null )
            {
                return;
            }

            if( ( plotSheet.GroupingMode != GroupingMode.Fixed ) || ( plotSheet.FirstNode == null ) )
            {
                return;
            }

            List<SheetItemNode> nodes = plotSheet.ToList();
            // Nodes are ordered by their item's data set index, so items from data set 0 come
            // before those from data set 1, and so on.
            nodes.InsertionSort( ( a, b ) => a.Item.GetDataSetIndex().CompareTo( b.Item.GetDataSetIndex() ) );

            // The loop starts with n and node both set to the first node, then calls MoveAfter for
            // each consecutive pair in the sorted list. This is how the sorted order reaches the
            // sheet itself.
            SheetItemNode n = nodes[0];
            foreach( SheetItemNode node in nodes )
            {
                n.MoveAfter( node );
                n = node;
            }
        }
    }

    /// <summary>
    /// Each option is a nullable bool where null means keep the target's current value, so one
    /// action can change only smoothing, for instance.
    /// </summary>
    [Serializable]
    public class SetHistogramOptionsAction : BaseAction
    {
        private bool? _SmoothData;
        private bool? _ClipChannels;
        private bool? _IsVisible;

        public SetHistogramOptionsAction(ISelection selection, bool? isVisible, bool? smoothData, bool? clipChannels) : base(selection)
        {
            _IsVisible = isVisible;
            _SmoothData = smoothData;
            _ClipChannels = clipChannels;
        }

        /// <summary>
        /// This overload always makes the targets visible while it sets smoothing and clipping.
        /// </summary>
        public SetHistogramOptionsAction( ISelection selection, bool? smoothData, bool? clipChannels ) : this( selection, true, smoothData, clipChannels )
        {
        }

        public override string Description
        {
            get
            {
                return Resources.Sheet_SetHistogramOptionsActionDescription;
            }
        }

        public SheetItemSelection SheetItemSelection
        {
            get
            {
                return Selection as SheetItemSelection;
            }
        }

        public OverlayLayerSelection OverlayLayerSelection
        {
            get
            {
                return Selection as OverlayLayerSelection;
            }
        }
        protected override void Execute(IModel model)
        {
            // A sheet-item selection is handled and then returns, so overlay layers are touched
            // only when the selection is not a SheetItemSelection. Other selection types do
            // nothing.
            if (this.SheetItemSelection != null)
            {
                IEnumerable<HistogramPlotSheetItem> items = this.SheetItemSelection.GetSheetItems( (AnalysisModel)model ).OfType<HistogramPlotSheetItem>();

                foreach( HistogramPlotSheetItem item in items )
                {
                    // With _IsVisible null and _SmoothData true, an item keeps its visibility and
                    // gets SmoothData = true.
                    item.IsVisible = _IsVisible ?? item.IsVisible;
                    item.SmoothData = _SmoothData ?? item.SmoothData;
                    item.ClipHighLowChannels = _ClipChannels ?? item.ClipHighLowChannels;
                }
                return;
            }

            if (this.OverlayLayerSelection != null)
            {
                IEnumerable<OverlayLayer> layers = OverlayLayerSelection.GetLayers(model);

                foreach (OverlayLayer layer in layers)
                {
                    layer.IsVisible = _IsVisible ?? layer.IsVisible;
                    layer.SmoothData = _SmoothData ?? layer.SmoothData;
                    layer.ClipHighLowChannels = _ClipChannels ?? layer.ClipHighLowChannels;
                }
            }
        }
    }

    /// <summary>
    /// Sets the Y-axis bin scale on selected plots that support one, and converts selected scatter
    /// plots into histograms with that scale.
    /// </summary>
    [Serializable]
    public class SetHistogramScaleAction : BaseAction
    {
        private BinScale _Scale;

        public SetHistogramScaleAction( SheetItemSelection selection, BinScale scale ) : base( selection )
        {
            _Scale = scale;
        }

        public override string Description
        {
            get
            {
                return string.Format( CultureInfo.CurrentCulture, Resources.Sheet_SetHistogramScaleActionDescription, this._Scale.Description() );
            }
        }

        public SheetItemSelection Selection
        {
            get
            {
                return (SheetItemSelection)base.Selection;
            }
        }

        protected override void Execute( IModel model )
        {
            // The protocol is fetched once, before the loop, because scatter conversions remove
            // their visible gates from it.
            Protocol protocol = Selection.GetProtocol( model );
            IEnumerable<SheetItem> items = Selection.GetSheetItems( (AnalysisModel)model );
            foreach( SheetItem item in items )
            {
                // Items that already scale a Y axis just take the new scale. Only scatter plots
                // take the conversion path, and other items are ignored.
                IScalesYAxis itemWithYScale = item as IScalesYAxis;
                if( itemWithYScale != null )
                {
                    itemWithYScale.YAxisScale = this._Scale;
                }
                else
                {
                    ScatterPlotSheetItem plot = item as ScatterPlotSheetItem;
                    if( plot != null )
                    {
                        // Remove those gates that are visible, before we change scales
                        protocol.Gates.Remove( plot.VisibleGates);

                        // We compile a list of plots linked to this one
                        // so that we can convert all of them to histograms together.
                        Dictionary<int, ScatterPlotSheetItem> channelPlots = new Dictionary<int, ScatterPlotSheetItem>();
                        // Plots are keyed by their node ID, so a plot reached through several
                        // links, or the selected plot reached again, is held only once.
                        channelPlots.Add( plot.Owner.ID, plot );

                        IEnumerable<LinkedSheetItemConstraint> links = plot.Constraints.OfType<LinkedSheetItemConstraint>();
                        foreach( LinkedSheetItemConstraint link in links )
                        {
                            IEnumerable<ScatterPlotSheetItem> linkedPlots = link.SheetItems.OfType<ScatterPlotSheetItem>();
                            foreach( ScatterPlotSheetItem linkedPlot in linkedPlots )
                            {
                                if ((channelPlots.ContainsKey(linkedPlot.Owner.ID) == false) )
                                {
                                    // if the rule doesnt contain the plot yet, add it.
                                    channelPlots.Add( linkedPlot.Owner.ID, linkedPlot );
                                }
                            }
                        }

                        // We can only swap the type in-place (i.e. keeping ID the same, by
                        // replacing the Item in the Node). We can only do this
                        // on a single node, so we work around that issue as follows.
                        // We create a new HistogramSheetItem to host a copy of the
                        // ScatterPlotSheetItem we are converting for now. Then we
                        // can replace the target's item with the new histogram.
                        SheetItemNode node = plot.Owner;
                        // Only this node's item is swapped here. The node keeps its ID, so the
                        // loop below can find it again by ID, while the old scatter item stays
                        // reachable through kvp.Value for copying.
                        node.Item = new HistogramPlotSheetItem();

                        // select the group of scatter/histogram linked plots together,
                        // all using the same scale
                        foreach( KeyValuePair<int, ScatterPlotSheetItem> kvp in channelPlots )
                        {
                            // Each entry's node is looked up by ID on the sheet and its item is
                            // cast to HistogramPlotSheetItem, so the values are copied into the
                            // histogram now held in that node.
                            HistogramPlotSheetItem hist = (HistogramPlotSheetItem)node.Sheet.SheetList.FindNode(kvp.Key).Item;
                            kvp.Value.CopyTransformationPlotSheetItemValues( hist );
                            hist.ShowGrid = kvp.Value.YAxis.ShowGrid;
                            hist.ShowTickMarks = kvp.Value.YAxis.ShowTicks;
                            // Any colour mode other than Event becomes Solid.
                            hist.ColorMode = kvp.Value.ColorMode == ColorMode.Event ? ColorMode.Event : ColorMode.Solid;
                            // The scatter plot's X axis becomes the histogram's single axis, while
                            // its Y axis only supplies the grid and tick settings.
                            kvp.Value.XAxis.CopyTo( hist.Axis );
                            hist.YAxisScale = _Scale;
                        }
                    }
                }
            }
        }

      
    }

    /// <summary>
    /// Sets one integer smoothing level on histogram sheet items or on overlay layers, with the
    /// same selection precedence as SetHistogramOptionsAction. The level is stored as given, with
    /// no range check.
    /// </summary>
    [Serializable]
    public class SetHistogramSmoothLevelAction : BaseAction
    {
        private int _nSmoothLevel;

        public SetHistogramSmoothLevelAction( ISelection selection, int nSmoothLevel) : base(selection)
        {
            _nSmoothLevel = nSmoothLevel;
        }

        public override string Description
        {
            get
            {
                // The description text is shared with SetHistogramOptionsAction.
                return Resources.Sheet_SetHistogramOptionsActionDescription;
            }
        }

        public SheetItemSelection SheetItemSelection
        {
            get
            {
                return Selection as SheetItemSelection;
            }
        }

        public OverlayLayerSelection OverlayLayerSelection
        {
            get
            {
                return Selection as OverlayLayerSelection;
            }
        }
        protected override void Execute(IModel model)
        {
            if (this.SheetItemSelection != null)
            {
                IEnumerable<HistogramPlotSheetItem> items = this.SheetItemSelection.GetSheetItems((AnalysisModel)model).OfType<HistogramPlotSheetItem>();

                foreach (HistogramPlotSheetItem item in items)
                {
                    item.SmoothLevel = _nSmoothLevel;
                }
                return;
            }

            if (this.OverlayLayerSelection != null)
            {
                IEnumerable<OverlayLayer> layers = OverlayLayerSelection.GetLayers(model);

                foreach (OverlayLayer layer in layers)
                {
                    layer.SmoothLevel = _nSmoothLevel;
                }
            }
        }
     }
}
