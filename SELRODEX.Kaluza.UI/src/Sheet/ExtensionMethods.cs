using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Common.Resources;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using SELRODEX.Kaluza.UI.Sheet.Tools;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;


namespace SELRODEX.Kaluza.UI.Sheet
{
    using Sheet = SELRODEX.Kaluza.Model.Sheet;

    /// <summary>
    /// UI Sheet extension methods.
    /// </summary>
    public static class ExtensionMethods
    {
        #region IsValidForAcquisition
        /// <summary>
        /// Whether the sheet item should be configured for acquisition.
        /// </summary>
        /// <returns>
        ///     <c>true</c> for a histogram, dot or density plot;
        ///     otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidForAcquisition(this SheetItemType itemType)
        {
            switch (itemType)
            {
                case SheetItemType.Histogram:
                case SheetItemType.Dot:
                case SheetItemType.Density:
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        //Constructs the brush to be used for specific contentFormat
        public static Brush GetContentTextBrush(bool useBlackBackground, TextFormat contentFormat)
        {
            Brush foregroundBrush;

            // A missing format or a missing colour falls back to the theme's default text brush.
            // Black text on a black background is swapped for the high-contrast text brush, and
            // white text on a light background for the window text brush, so the text stays
            // readable in either mode. Any other colour is used as given.
            if (contentFormat == null || !contentFormat.ForegroundColor.HasValue)
                foregroundBrush = useBlackBackground ? PlotBrushes.DefaultHighContrastText : PlotBrushes.WindowText;
            else if (useBlackBackground && contentFormat.ForegroundColor.Equals(new ColorPattern(0x00, 0x00, 0x00)))
                foregroundBrush = PlotBrushes.DefaultHighContrastText;
            else if (!useBlackBackground && contentFormat.ForegroundColor.Equals(new ColorPattern(0xff, 0xff, 0xff)))
                foregroundBrush = PlotBrushes.WindowText;
            else
                foregroundBrush = ColorPalette.BrushFromPatternColor(contentFormat.ForegroundColor.Value);

            return foregroundBrush;
        }

        #region UpdatePlotSurfaceDisplay
        /// <summary>
        /// Updates the display of the specified plot surface.
        /// </summary>
        /// <param name="plotSurface">The plot surface.</param>
        /// <param name="useBlackBackground">if set to <c>true</c>, uses a black background.</param>
        public static void UpdatePlotSurfaceDisplay(this PlotSurface plotSurface, bool useBlackBackground, TextFormat contentFormat = null)
        {
            Brush textBrush = GetContentTextBrush(useBlackBackground, contentFormat);

            if (plotSurface.GridLayer != null)
            {
                plotSurface.GridLayer.MajorStroke = useBlackBackground ? PlotBrushes.DefaultHighContrastMajorGridStroke : PlotBrushes.DefaultMajorGridStroke;
                plotSurface.GridLayer.MinorStroke = useBlackBackground ? PlotBrushes.DefaultHighContrastMinorGridStroke : PlotBrushes.DefaultMinorGridStroke;
            }

            if (plotSurface.GateLayer != null)
            {
                plotSurface.GateLayer.Border = useBlackBackground ? PlotBrushes.DefaultHighContrastBorder : PlotBrushes.DefaultBorder;
                plotSurface.GateLayer.Stroke = useBlackBackground ? PlotBrushes.DefaultHighContrastLineStroke : PlotBrushes.DefaultLineStroke;
                plotSurface.GateLayer.Foreground = textBrush;
                plotSurface.GateLayer.LabelBackground = useBlackBackground ? PlotBrushes.DefaultHighContrastLabelBackground : PlotBrushes.DefaultLabelBackground;
            }

            if (plotSurface.BackgroundLayer != null)
                plotSurface.BackgroundLayer.Background = useBlackBackground ? PlotBrushes.DefaultHighContrastBackground : Brushes.Transparent;

            var radarPlot = plotSurface.PlotLayer as RadarPlot;
            if (radarPlot != null)
            {
                radarPlot.Stroke = useBlackBackground ? PlotBrushes.DefaultHighContrastLineStroke : PlotBrushes.DefaultLineStroke;
                radarPlot.Foreground = textBrush;
                radarPlot.LabelBackground = useBlackBackground ? PlotBrushes.DefaultHighContrastLabelBackground : PlotBrushes.DefaultLabelBackground;
            }

            var histogram = plotSurface.PlotLayer as Histogram;
            if (histogram != null)
            {
                // Histograms use the outline stroke in dark mode, not the line stroke used by
                // gates and radar plots.
                histogram.Stroke = useBlackBackground ? PlotBrushes.DefaultHighContrastOutlineStroke : PlotBrushes.DefaultLineStroke;
            }
        }
        #endregion

        #region UpdateLegendTextFormat
        /// <summary>
        /// Updates the text format properties of plot's legend.
        /// </summary>
        /// <param name="legend">The legend.</param>
        /// <param name="legendFormat">Format of the legend.</param>
        public static void ApplyLegendTextFormat(this Plot.Legend legend, TextFormat legendFormat)
        {
            FontFamily legendFontFamily = legendFormat.FontFamilyClass();
            if (legendFontFamily != null)
                legend.FontFamily = legendFontFamily;

            if (legendFormat.FontSize.HasValue)
                legend.FontSize = UnitConverter.PointsToUnits(legendFormat.FontSize.Value);

            if (legendFormat.ForegroundColor.HasValue)
                legend.Foreground = ColorPalette.BrushFromPatternColor(legendFormat.ForegroundColor.Value);

            if (legendFormat.Bold.HasValue)
                legend.FontWeight = legendFormat.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
        }
        #endregion

        #region ApplyAxisTextFormat
        /// <summary>
        /// Updates the text format properties of plot's axis.
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <param name="axisFormat">Format of the axis.</param>
        public static void ApplyAxisTextFormat(this Plot.Axis axis, TextFormat axisFormat)
        {
            var labaxis = axis as LabeledAxis;
            if (labaxis == null)
                return;

            var treeaxis = axis as TreeBranchAxis;

            // A null format clears the local font, size, weight and colour, so the labels fall
            // back to their inherited or styled values.
            FontFamily axisFontFamily = (axisFormat == null) ? null : axisFormat.FontFamilyClass();

            // Tree branch axes get their formatting on the axis itself below, not on each label.
            if (treeaxis == null)
            {
                foreach (var label in labaxis.Labels)
                {
                    if (axisFormat == null)
                    {
                        label.ClearValue(TextBlock.FontFamilyProperty);
                        label.ClearValue(TextBlock.FontSizeProperty);
                        label.ClearValue(TextBlock.FontWeightProperty);
                        // When the format is cleared, the colour is reset to the system control
                        // text brush rather than just cleared.
                        label.SetForegroundColor(AllStyles.FindGlobalResource<Brush>(SystemColors.ControlTextBrushKey));
                    }
                    else
                    {
                        if (axisFontFamily != null)
                            label.FontFamily = axisFontFamily;

                        if (axisFormat.FontSize.HasValue)
                            label.FontSize = UnitConverter.PointsToUnits(axisFormat.FontSize.Value);

                        if (axisFormat.ForegroundColor.HasValue)
                            label.SetForegroundColor(ColorPalette.BrushFromPatternColor(axisFormat.ForegroundColor.Value));

                        if (axisFormat.Bold.HasValue)
                            label.FontWeight = axisFormat.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
                    }
                }
            }

            var scaledAxis = axis as ScaledAxis;
            if (scaledAxis != null)
            {
                if (axisFormat == null)
                {
                    scaledAxis.Line.ClearValue(ScaledAxisLine.FontFamilyProperty);
                    scaledAxis.Line.ClearValue(ScaledAxisLine.FontSizeProperty);
                    scaledAxis.Line.ClearValue(ScaledAxisLine.ForegroundProperty);
                    scaledAxis.Line.ClearValue(ScaledAxisLine.FontWeightProperty);
                }
                else
                {
                    if (axisFontFamily != null)
                        scaledAxis.Line.FontFamily = axisFontFamily;

                    if (axisFormat.FontSize.HasValue)
                        scaledAxis.Line.FontSize = UnitConverter.PointsToUnits(axisFormat.FontSize.Value);

                    if (axisFormat.ForegroundColor.HasValue)
                        scaledAxis.Line.Foreground = ColorPalette.BrushFromPatternColor(axisFormat.ForegroundColor.Value);

                    if (axisFormat.Bold.HasValue)
                        scaledAxis.Line.FontWeight = axisFormat.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
                }
            }

            if (treeaxis != null)
            {
                if (axisFormat == null)
                {
                    treeaxis.ClearValue(TreeBranchAxis.FontFamilyProperty);
                    treeaxis.ClearValue(TreeBranchAxis.FontSizeProperty);
                    treeaxis.ClearValue(TreeBranchAxis.ForegroundProperty);
                    treeaxis.ClearValue(TreeBranchAxis.FontWeightProperty);
                    // A tree branch axis with no format only needs its values cleared.
                    return;
                }

                if (axisFontFamily != null)
                    treeaxis.FontFamily = axisFontFamily;

                if (axisFormat.FontSize.HasValue)
                    treeaxis.FontSize = UnitConverter.PointsToUnits(axisFormat.FontSize.Value);

                if (axisFormat.ForegroundColor.HasValue)
                    treeaxis.Foreground = ColorPalette.BrushFromPatternColor(axisFormat.ForegroundColor.Value);

                if (axisFormat.Bold.HasValue)
                    treeaxis.FontWeight = axisFormat.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
            }
        }
        #endregion

        #region UpdateContentTextFormat
        /// <summary>
        /// Updates the text format properties of plot's band axis, content and selection elements.
        /// </summary>
        /// <param name="plot">The plot.</param>
        /// <param name="contentFormat">The format.</param>
        public static void ApplyContentTextFormat(this PlotSurface plot, TextFormat contentFormat, bool useBlackBackground)
        {
            Brush textBrush = GetContentTextBrush(useBlackBackground, contentFormat);
            // Unlike GetContentTextBrush, this requires a non-null format, because it is
            // dereferenced here.
            FontFamily contentFontFamily = contentFormat.FontFamilyClass();

            if (plot.GateLayer != null)
            {
                if (contentFontFamily != null)
                    plot.GateLayer.FontFamily = contentFormat.FontFamilyClass();

                if (contentFormat.FontSize.HasValue)
                    plot.GateLayer.FontSize = UnitConverter.PointsToUnits(contentFormat.FontSize.Value);

                // The colour goes through textBrush, so the background contrast swap applies here
                // too.
                if (contentFormat.ForegroundColor.HasValue)
                    plot.GateLayer.Foreground = textBrush;

                if (contentFormat.Bold.HasValue)
                    plot.GateLayer.FontWeight = contentFormat.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
            }

            var radarPlot = plot.PlotLayer as RadarPlot;
            if (radarPlot == null)
                return;

            if (contentFontFamily != null)
                radarPlot.FontFamily = contentFormat.FontFamilyClass();

            if (contentFormat.FontSize.HasValue)
                radarPlot.FontSize = UnitConverter.PointsToUnits(contentFormat.FontSize.Value);

            if (contentFormat.ForegroundColor.HasValue)
                radarPlot.Foreground = textBrush;

            if (contentFormat.Bold.HasValue)
                radarPlot.FontWeight = contentFormat.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
        }
        #endregion

        #region UpdateTitleTextFormat
        /// <summary>
        /// Updates the text format properties of plot's title.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="titleFormat">The format.</param>
        public static void ApplyTitleTextFormat(this PlotTitle title, TextFormat titleFormat)
        {
            FontFamily titleFontFamily = titleFormat.FontFamilyClass();
            if (titleFontFamily != null)
                title.FontFamily = titleFormat.FontFamilyClass();

            if (titleFormat.FontSize.HasValue)
                title.FontSize = UnitConverter.PointsToUnits(titleFormat.FontSize.Value);

            if (titleFormat.ForegroundColor.HasValue)
                title.Foreground = ColorPalette.BrushFromPatternColor(titleFormat.ForegroundColor.Value);

            if (titleFormat.Bold.HasValue)
                title.FontWeight = titleFormat.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
        }
        #endregion

        #region CopyTransformationPlotSheetItemValues
        /// <summary>
        /// Copies all the relevant TransformationPlotSheetItem properties from the source to the destination.
        /// </summary>
        /// <param name="source">The source to copy from.</param>
        /// <param name="destination">The destination to copy to.</param>
        public static void CopyTransformationPlotSheetItemValues(this TransformationPlotSheetItem source, TransformationPlotSheetItem destination)
        {
            destination.DataSetRef = source.DataSetRef;
            destination.InputGate = source.InputGate;
            destination.IsSelected = source.IsSelected;
            destination.Layer = source.Layer;
            destination.Location = source.Location;
            destination.Page = source.Page;
            destination.ShowDataSetNameInTitle = source.ShowDataSetNameInTitle;
            destination.ShowInputGateNameInTitle = source.ShowInputGateNameInTitle;
            destination.ShowStatistics = source.ShowStatistics;
            destination.ShowTransformationDescriptionInTitle = source.ShowTransformationDescriptionInTitle;
            destination.ShowTransformationNameInTitle = source.ShowTransformationNameInTitle;
            destination.ShowTransformationScaleInTitle = source.ShowTransformationScaleInTitle;
            destination.UseCustomTitle = source.UseCustomTitle;
            destination.Size = source.Size;
            // Statistics, annotations and lines are copied into the destination's own collections,
            // not assigned by reference.
            source.Statistics.CopyTo(destination.Statistics);
            destination.Title = source.Title;
            source.Annotations.CopyTo(destination.Annotations);
            source.Lines.CopyTo(destination.Lines);
        }
        #endregion

        #region GetSheetItemViewFromDependencyObject
        /// <summary>
        /// Gets the sheet item view from the dependency object in hand.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>The corresponding sheet item view.</returns>
        public static BaseSheetItemView GetSheetItemView(this object source)
        {
            DependencyObject reference = source as DependencyObject;
            if (reference == null)
                return null;

            // Clicks on a message adorner are not inside the item's visual tree, so the view is
            // taken from the adorner instead.
            var view = reference.FindVisualParent<BaseSheetItemView>();
            if (view == null)
            {
                var adorner = reference.FindVisualParent<SheetItemMessageAdorner>();

                if (adorner != null)
                    view = adorner.SheetItemView;
            }

            return view;
        }
        #endregion

        #region SelectionMethods
        /// <summary>
        /// Get the single selected node in the sheet
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <returns>
        /// The selected node, or null if no nodes are selected or there are more than
        /// one selected nodes.
        /// </returns>
        public static SheetItemNode SingleSelectedItem(this Sheet sheet)
        {
            if (sheet == null)
                return null;

            SheetItemNode selectedItem = null;
            // Count runs the predicate on every node, so selectedItem ends up as the last selected
            // node. It is only returned when exactly one node is selected, so it does not matter
            // which selected node it holds.
            int selectedCount = sheet.Count(item =>
                                             {
                                                 if (item.Item.IsSelected)
                                                 {
                                                     selectedItem = item;
                                                     return true;
                                                 }
                                                 else
                                                     return false;
                                             });

            // Both zero and several selected items give null. Callers therefore cannot tell
            // "nothing selected" from "more than one selected".
            return selectedCount == 1 ? selectedItem : null;
        }

        /// <summary>
        /// Replaces the sheet item selection with a new selection.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="newSelection">The new selection.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void ReplaceSheetItemSelection(this Sheet sheet, SheetItemNode newSelection, IModel model = null)
        {
            ReplaceSheetItemSelection(sheet, newSelection, null, model);
        }
        /// <summary>
        /// Replaces the sheet item current align focus with a new focus.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="newAlignFocus">The new align focus.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void ReplaceSheetItemAlignFocus(this Sheet sheet, SheetItemNode newAlignFocus, IModel model)
        {
            var currentSelection = sheet.GetSelectedItems();

            //remove the current focus
            foreach (SheetItemNode node in currentSelection)
                node.Item.IsAlignFocus = false;
            
            //ensure there is more than one node selected and reset the focus
            if (currentSelection.Count > 1 && newAlignFocus != null)
                newAlignFocus.Item.IsAlignFocus = true;
            
            if (model != null)
                model.PerformChange();
        }
        /// <summary>
        /// Convert any sheet to a report sheet type.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <returns>The same reference as a report sheet or null if it could not be converted.</returns>
        public static ReportSheet ConvertToReportSheet(this Sheet sheet)
        {
            // Plot sheets never convert. A compared sheet is returned as itself, which is a report
            // sheet, and any other sheet type gives null.
            if (sheet is PlotSheet)
                return null;
            else if (sheet is ReportSheet)
                return sheet as ReportSheet;

            var compare = sheet as ComparedSheet;
            if (compare != null)
                return (ReportSheet)compare;

            return null;
        }

        /// <summary>
        /// Replaces the sheet item selection with a new selection.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="newItemSelection">The new selection.</param>
        /// <param name="newElementSelection">The new element selection.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void ReplaceSheetItemSelection(this Sheet sheet, SheetItemNode newItemSelection, ISelectable newElementSelection, IModel model)
        {
            var currentSelection = sheet.GetSelectedItems();

            //If we are reselecting the same item, we don't want to refill the 
            //gates with default values in the CommonGateOptionsView.
            if (currentSelection.Count == 1 && currentSelection[0] == newItemSelection)
            {
                //Make sure there is also only one gate selected
                var currentGates = currentSelection[0].Item.Elements.Where(a => a.IsSelected == true);
                // The early return needs both checks: the first selected element must be the new
                // one, and only one element may be selected. If newElementSelection is null and no
                // element is selected, FirstOrDefault returns null but the count is 0, so the
                // selection is still rebuilt.
                if (currentGates.FirstOrDefault() == newElementSelection && currentGates.Count() == 1)
                    return;
            }

            if (currentSelection.Count > 0)
            {
                foreach (SheetItemNode node in currentSelection)
                {
                    node.Item.IsSelected = false;
                    node.Item.IsAlignFocus = false;
                }

                // All current items share one protocol here. Clearing through the first node
                // deselects every gate and plot element in the protocol before the new element is
                // selected below. Doing it after would wipe out the new element selection.
                currentSelection[0].Item.Protocol.ClearPlotItemSelection(null);
            }

            if (newItemSelection != null)
                newItemSelection.Item.IsSelected = true;

            // The maximized view is kept only when the new selection is the maximized node itself.
            // Selecting anything else, or nothing, restores the normal layout.
            var plotSheet = sheet as PlotSheet;
            if (plotSheet != null && plotSheet.MaximizedNode != newItemSelection)
                plotSheet.MaximizedNode = null;

            // The anchor follows the new selection even when it is null, so a later range
            // selection starts from the first node.
            sheet.AnchorPoint = newItemSelection;

            // A zoom-in marker is never left selected. An element is also only selected when there
            // is an item to hold it.
            if (newElementSelection != null && newItemSelection != null && !(newElementSelection is ZoomInMarker))
            {
                newElementSelection.IsSelected = true;
                // Selecting a gate also selects the region handles of its quadrant, hinged,
                // staggered or vertical constraints, so they show as selected together with the
                // gate.
                ApplyGateSelectionToConstraints(newElementSelection);
            }

            if (model != null)
                model.PerformChange();
        }
        /// <summary>
        /// Replaces the sheet item selection with a new selection.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="newSelection">The new selection.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void ReplaceSheetItemSelection(this Sheet sheet, IList<SheetItemNode> newSelection, IModel model = null)
        {
            // An empty list means "select nothing", which goes through the clear path so the
            // anchor is reset to the first node.
            if (newSelection.Count == 0)
            {
                ClearSheetItemSelection(sheet, model);
                return;
            }

            var currentSelection = sheet.GetSelectedItems();

            // With equal counts, every new node already being selected means the selection is
            // unchanged, and the method returns without marking the model dirty. This relies on
            // the new list holding no duplicates; a repeated node would make the counts match a
            // different set.
            if (currentSelection.Count == newSelection.Count)
            {
                bool mismatch = false;
                foreach (SheetItemNode node in newSelection)
                {
                    if (!node.Item.IsSelected)
                    {
                        mismatch = true;
                        break;
                    }
                }

                if (!mismatch)
                    return;
            }

            if (currentSelection.Count > 0)
            {
                foreach (SheetItemNode node in currentSelection)
                {
                    node.Item.IsSelected = false;
                    node.Item.IsAlignFocus = false;
                }

                currentSelection[0].Item.Protocol.ClearPlotItemSelection(null);
            }

            var plotSheet = sheet as PlotSheet;

            // Multi-selection always leaves the maximized view, unlike the single-item overload,
            // which keeps it for the maximized node.
            if (plotSheet != null)
                plotSheet.MaximizedNode = null;

            foreach (SheetItemNode node in newSelection)
                node.Item.IsSelected = true;

            // The first node of the new list becomes the anchor for later range selection.
            sheet.AnchorPoint = newSelection.FirstOrDefault();

            // The anchor only falls back to the first sheet node when the first entry of the list
            // is itself null.
            if (sheet.AnchorPoint == null)
                sheet.AnchorPoint = sheet.FirstNode;

            if (model != null)
                model.PerformChange();
        }

        /// <summary>
        /// Clears the sheet item selection.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void ClearSheetItemSelection(this Sheet sheet, IModel model)
        {
            var currentSelection = sheet.GetSelectedItems();

            // With nothing selected this returns early, without touching the maximized node or the
            // anchor, and without marking the model dirty.
            if (currentSelection.Count == 0)
                return;

            foreach (SheetItemNode node in currentSelection)
            {
                node.Item.IsSelected = false;
                node.Item.IsAlignFocus = false;
            }

            currentSelection[0].Item.Protocol.ClearPlotItemSelection(null);

            var plotSheet = sheet as PlotSheet;
            // A plot sheet keeps its own reference. Any other sheet is converted to its report
            // form before the anchor is reset to that sheet's first node.
            var reportSheet = sheet;

            if (plotSheet != null)
                plotSheet.MaximizedNode = null;
            else
                reportSheet = sheet.ConvertToReportSheet();

            reportSheet.AnchorPoint = reportSheet.FirstNode;

            if (model != null)
                model.PerformChange();
        }

        /// <summary>
        /// Selects all items in the sheet.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void SelectAllItems(this Sheet sheet, IModel model)
        {
            // The selection is cleared with a null model so the model is marked dirty only once,
            // at the end of this method.
            sheet.ClearSheetItemSelection(null);
            bool setFocus = false;
            // Every node is selected, and only the first one becomes the align focus.
            foreach (SheetItemNode node in sheet)
            {
                node.Item.IsSelected = true;
                if (!setFocus)
                {
                    node.Item.IsAlignFocus = true;
                    setFocus = true;
                }
            }

            var plotSheet = sheet as PlotSheet;
            if (plotSheet != null)
                plotSheet.MaximizedNode = null;

            sheet.AnchorPoint = sheet.FirstNode;

            if (model != null)
                model.PerformChange();
        }

        /// <summary>
        /// Selects all master items in the report sheet.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void SelectAllMasterItems(this ReportSheet sheet, IModel model)
        {
            // Only master nodes are selected here. Any regular-node selection was dropped by the
            // clear above.
            sheet.ClearSheetItemSelection(null);
            bool setFocus = false;
            foreach (SheetItemNode node in sheet.MasterNodes)
            {
                node.Item.IsSelected = true;
                if (!setFocus)
                {
                    node.Item.IsAlignFocus = true;
                    setFocus = true;
                }
            }

            sheet.AnchorPoint = sheet.FirstMasterNode;

            if (model != null)
                model.PerformChange();
        }

        /// <summary>
        /// Flips the item selection state.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="item">The node containing the item.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void FlipItemSelectionState(this Sheet sheet, SheetItemNode item, IModel model)
        {
            if (item == null)
                return;

            item.Item.IsSelected = !item.Item.IsSelected;
            item.Item.IsAlignFocus = false;
            // Toggling a whole item always deselects every gate and plot element in the protocol,
            // so item selection and element selection are never combined.
            item.Item.Protocol.ClearPlotItemSelection(null); //Always make sure plot items are deselected
            // The toggled item becomes the anchor whether it was turned on or off.
            sheet.AnchorPoint = item;

            if (model != null)
                model.PerformChange();
        }

        /// <summary>
        /// Flips the plot gate item selection state.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="item">The node containing the item.</param>
        /// <param name="element">The element.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void FlipPlotGateItemSelectionState(this Sheet sheet, SheetItemNode item, ISelectable element, IModel model)
        {
            if (item == null || element == null)
                return;

            // Unlike FlipPlotElementSelectionState, this leaves the other items' selections alone.
            element.IsSelected = !element.IsSelected;
            ApplyGateSelectionToConstraints(element);
            if (model != null)
                model.PerformChange();            
        }

        /// <summary>
        /// Mirrors the gate's current selection state onto the region handles of its known
        /// constraint types. Anything that is not a Gate is ignored.
        /// </summary>
        private static void ApplyGateSelectionToConstraints(ISelectable element)
        {
            Gate gate = element as Gate;
            if (gate == null)
                return;

            foreach (GateConstraint gateConstraint in gate.Constraints)
            {
                var quadGateConstraint = gateConstraint as QuadrantGateConstraint;
                if (quadGateConstraint != null)
                {
                    quadGateConstraint.LowerLeft.IsSelected = gate.IsSelected;
                    quadGateConstraint.LowerRight.IsSelected = gate.IsSelected;
                    quadGateConstraint.UpperLeft.IsSelected = gate.IsSelected;
                    quadGateConstraint.UpperRight.IsSelected = gate.IsSelected;
                }
                var HingedGateConstraint = gateConstraint as HingedGateConstraint;
                if (HingedGateConstraint != null)
                {
                    HingedGateConstraint.LowerLeft.IsSelected = gate.IsSelected;
                    HingedGateConstraint.LowerRight.IsSelected = gate.IsSelected;
                    HingedGateConstraint.UpperLeft.IsSelected = gate.IsSelected;
                    HingedGateConstraint.UpperRight.IsSelected = gate.IsSelected;
                }
                var staggeredGateConstraint = gateConstraint as StaggeredGateConstraint;
                if (staggeredGateConstraint != null)
                {
                    staggeredGateConstraint.LowerLeft.IsSelected = gate.IsSelected;
                    staggeredGateConstraint.LowerRight.IsSelected = gate.IsSelected;
                    staggeredGateConstraint.UpperLeft.IsSelected = gate.IsSelected;
                    staggeredGateConstraint.UpperRight.IsSelected = gate.IsSelected;
                }
                var verticalGateConstraint = gateConstraint as VerticalGateConstraint;
                if (verticalGateConstraint !=null)
                {
                    verticalGateConstraint.Left.IsSelected = gate.IsSelected;
                    verticalGateConstraint.Right.IsSelected = gate.IsSelected;
                    // The loop ends at the first vertical constraint, so constraints listed after
                    // it are not visited.
                    return;
                }
            }
        }

        /// <summary>
        /// Flips the plot element selection state.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="item">The node containing the item.</param>
        /// <param name="element">The element.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void FlipPlotElementSelectionState(this Sheet sheet, SheetItemNode item, ISelectable element, IModel model)
        {
            if (item == null || element == null)
                return;
            
            // Every other selected row is deselected and its elements cleared. This lets the user
            // click through rows picking one gate at a time without keeping the earlier picks.
            var clickedRow = item;
            //Get rid of selection in any rows other than the first selected row
            //This is so the user could click through all the rows and select
            //all the Gates deselecting everything previously.
            foreach (SheetItemNode node in sheet.Where(a => a.Item.IsSelected == true && a != clickedRow))
            {
                node.Item.IsSelected = false;
                node.Item.IsAlignFocus = false;
                foreach (ISelectable selectedElement in node.Item.Elements.Where(a => a.IsSelected == true))
                    selectedElement.IsSelected = false;
            }

            // The clicked row is forced to selected while its element is toggled. Deselecting an
            // element therefore never deselects its row.
            clickedRow.Item.IsSelected = true;
            element.IsSelected = !element.IsSelected;
            ApplyGateSelectionToConstraints(element);

            sheet.AnchorPoint = clickedRow;

            if (model != null)
                model.PerformChange();
        }

        /// <summary>
        /// Selects a range of sheet items within a series of nodes.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        /// <param name="sheet">The sheet.</param>
        /// <param name="firstNode">The first node.</param>
        /// <param name="item">The node containing the item to select.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        private static void AnchorSelection(IEnumerable<SheetItemNode> nodes, Sheet sheet, SheetItemNode firstNode, SheetItemNode item, IModel model)
        {
            // Null means the direction is not known yet. True means the range runs from the anchor
            // to the item, and false means it runs from the item to the anchor.
            bool? useFirst = default(bool?);

            //Set the anchor point to the first item, if it is not set yet.
            if (sheet.AnchorPoint == null)
            {
                useFirst = true;
                // With no anchor yet, the first node becomes the anchor and the range runs
                // downward from it.
                sheet.AnchorPoint = firstNode;
            }

            item.Item.Protocol.ClearPlotItemSelection(null);

            //Find out whether to select up or down from the anchor point.
            foreach (SheetItemNode node in nodes)
            {
                // Whichever of the item and the anchor appears first in the node order becomes the
                // start of the range. If neither is found, useFirst stays null and .Value below
                // throws.
                if (!useFirst.HasValue)
                {
                    //look for the item first.
                    if (node == item)
                        useFirst = false;
                    else if (node == sheet.AnchorPoint)
                        useFirst = true;
                }

                //unselect everything
                node.Item.IsSelected = false;
                node.Item.IsAlignFocus = false;
            }

            // For example, anchor C and clicked item F in order A..H gives begin C and end F, so
            // C, D, E and F are selected.
            var begin = useFirst.Value ? sheet.AnchorPoint : item;
            var end = !useFirst.Value ? sheet.AnchorPoint : item;

            // The align focus is only set when the range covers more than one node. A one-node
            // range leaves every item without focus.
            if (begin != end)
                begin.Item.IsAlignFocus = true; //mark the start as the focus

            // The walk follows NextNode, so end must be reachable from begin in that chain. For
            // master nodes this assumes NextNode stays within the master list.
            while (begin != end)
            {
                //select the range
                begin.Item.IsSelected = true;
                begin = begin.NextNode;
            }

            // The loop stops before end, so end is selected separately. This also covers the
            // single-node case where begin equals end.
            end.Item.IsSelected = true;

            if (model != null)
                model.PerformChange();
        }

        /// <summary>
        /// Selects a range of sheet items anchored from the currently selected item.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="item">The item.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void AnchorSelection(this Sheet sheet, SheetItemNode item, IModel model)
        {
            AnchorSelection(sheet, sheet, sheet.FirstNode, item, model);
        }

        /// <summary>
        /// Selects a range of sheet item in the master sheet items collection anchored from 
        /// the currently selected item.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="item">The item.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void AnchorMasterSelection(this ReportSheet sheet, SheetItemNode item, IModel model)
        {
            AnchorSelection(sheet.MasterNodes, sheet, sheet.FirstMasterNode, item, model);
        }

        /// <summary>
        /// Clears the plot sheet item selection.
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        /// <returns>
        /// Was any state changed?
        /// </returns>
        public static bool ClearPlotItemSelection(this Protocol protocol, IModel model)
        {
            if (protocol == null)
                return false;

            bool changed = false;

            //Reset gates
            foreach (var gate in protocol.Gates.AllGates.Where(g => g.IsSelected))
            {
                gate.IsSelected = false;
                changed = true;
            }

            //Reset plots
            IEnumerable<SheetItemNode> sheetNodes;
            foreach (Sheet sheet in protocol.Sheets)
            {
                // Report sheets also hold master nodes outside the normal enumeration, so their
                // elements are cleared as well.
                sheetNodes = sheet;

                var report = sheet.ConvertToReportSheet();
                if (report != null)
                    sheetNodes = sheetNodes.Concat(report.MasterNodes);

                //Get node's element
                foreach (SheetItemNode node in sheetNodes)
                {
                    foreach (ISelectable element in node.Item.Elements.Where(a => a.IsSelected))
                    {
                        element.IsSelected = false;
                        changed = true;
                    }
                }
            }

            // The model is marked dirty only when something was actually deselected, and the
            // return value reports the same thing.
            if (changed && model != null)
                model.PerformChange();

            return changed;
        }
        #endregion

        #region Retrieval
        /// <summary>
        /// Get the dataset reference for a sheet item.
        /// </summary>
        /// <param name="item">The sheet item.</param>
        /// <returns>The dataset reference or null if it is not displayable.</returns>
        public static DataSetRef GetDataSetRef(this SheetItem item)
        {
            IDisplaysEvents displayItem = item as IDisplaysEvents;
            return displayItem != null ? displayItem.DataSetRef : null;
        }

        /// <summary>
        /// Get the dataset index for a sheet item.
        /// </summary>
        /// <param name="item">The sheet item.</param>
        /// <returns>The index of the dataset or int.MaxValue if it is not disaplyable.</returns>
        public static int GetDataSetIndex(this SheetItem item)
        {
            DataSetRef dataset = item.GetDataSetRef();
            // int.MaxValue makes items that show no dataset sort after all items that do.
            return dataset != null ? dataset.Index : int.MaxValue;
        }

        /// <summary>
        /// Get a list of selected gates.
        /// </summary>
        /// <param name="item">The sheet item.</param>
        /// <returns>The selected gates.</returns>
        public static IList<Gate> GetSelectedGates(this SheetItem item)
        {
            IDefinesGates gateItem = item as IDefinesGates;
            // A new empty list is returned for items without gates, so callers can always iterate
            // the result.
            return gateItem == null ? new List<Gate>() : gateItem.VisibleGates.Where(n => n.IsSelected).ToList();
        }

        /// <summary>
        /// Get a list of visible gates.
        /// </summary>
        /// <param name="item">The sheet item.</param>
        /// <returns>The visible gates.</returns>
        public static List<IFiltableGate> GetGates(this SheetItem item)
        {
            IDefinesGates gateItem = item as IDefinesGates;
            return gateItem == null ? new List<IFiltableGate>() : gateItem.VisibleGates.ConvertAll(x => (IFiltableGate)x);
        }

        /// <summary>
        /// Get the number of sheet items that contain a selected gate.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <returns>The number of sheet items that contain a selected gate.</returns>
        public static int GetSheetItemCountForSelectedGates(this Sheet sheet)
        {
            var count = 0;
            if (sheet == null)
                return count;

            // Items listed by a node's constraints are remembered. When such an item is reached
            // later in the enumeration, it is skipped, so only the constraining item is counted.
            // An item that appears before the node that lists it is still counted.
            var addedSheetItemLabelItems = new List<SheetItem>();
            foreach (SheetItemNode node in sheet)
            {
                //Element Check - Ensure tagged elements are not included.
                if (node.Item != null && !addedSheetItemLabelItems.Contains(node.Item))
                {
                    if (node.Item.Constraints != null && node.Item.Constraints.Count() > 0)
                    {
                        foreach (SheetItemConstraint nodeConstraint in node.Item.Constraints)
                        {
                            foreach (SheetItem item in nodeConstraint.SheetItems)
                            {
                                addedSheetItemLabelItems.Add(item);
                            }
                        }
                    }

                    // A node counts once, however many gates are selected on it.
                    bool shouldCountNode = false;
                    foreach (var element in node.Item.Elements)
                    {
                        if (element is Gate && element.IsSelected)
                        {
                            shouldCountNode = true;
                            break;
                        }
                    }
                    if (shouldCountNode)
                        count += 1;
                }
            }
            return count;
        }

        /// <summary>
        /// Get a list of selected annotations.
        /// </summary>
        /// <param name="item">The sheet item.</param>
        /// <returns>The selected annotations.</returns>
        public static IList<Annotation> GetSelectedAnnotations(this SheetItem item)
        {
            IDefinesAnnotations annotationsItem = item as IDefinesAnnotations;
            return annotationsItem == null ? new List<Annotation>() : annotationsItem.Annotations.Where(n => n.IsSelected).ToList();
        }

        /// <summary>
        /// Get a list of selected lines.
        /// </summary>
        /// <param name="item">The sheet item.</param>
        /// <returns>The selected lines.</returns>
        public static IList<LineItem> GetSelectedLines(this SheetItem item)
        {
            IDefinesLines lineItem = item as IDefinesLines;
            return lineItem == null ? new List<LineItem>() : lineItem.Lines.Where(n => n.IsSelected).ToList();
        }
        /// <summary>
        /// Get a list of selected overlay markers.
        /// </summary>
        /// <param name="item">The sheet item.</param>
        /// <returns>The selected overlay markers.</returns>
        public static IList<OverlayMarker> GetSelectedOverlayMarkers(this SheetItem item)
        {
            OverlaySheetItem overlayMarkers = item as OverlaySheetItem;
            return overlayMarkers == null ? new List<OverlayMarker>() : overlayMarkers.Markers.Where(n => n.IsSelected).ToList();
        }
        /// <summary>
        /// Get a list of overlay markers.
        /// </summary>
        /// <param name="item">The sheet item.</param>
        /// <returns>The overlay markers.</returns>
        public static List<IFiltableGate> GetOverlayMarkers(this SheetItem item)
        {
            OverlaySheetItem overlayMarkers = item as OverlaySheetItem;
            return overlayMarkers == null ? new List<IFiltableGate>() : overlayMarkers.Markers.ConvertAll(x => (IFiltableGate)x);
        }

        /// <summary>
        /// Get a list of sheet items that are currently selected..
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <returns>The selected items.</returns>
        public static IList<SheetItemNode> GetSelectedItems(this Sheet sheet)
        {
            Sheet refsheet = sheet;

            ComparedSheet comparedSheet = sheet as ComparedSheet;
            if (comparedSheet != null)
                refsheet = comparedSheet;

            // Report sheets also count their master nodes. Regular nodes come first in the list,
            // so index 0 is a regular node whenever one is selected.
            var selected = refsheet.Where(n => n.Item.IsSelected).ToList();
            ReportSheet report = refsheet as ReportSheet;

            if (report != null)
                selected.AddRange(report.MasterNodes.Where(n => n.Item.IsSelected));

            return selected;
        }

        /// <summary>
        /// Get the number of selected items.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <returns>The selected count.</returns>
        public static int GetSelectedItemsCount(this Sheet sheet)
        {
            Sheet refsheet = sheet;

            ComparedSheet comparedSheet = sheet as ComparedSheet;
            if (comparedSheet != null)
                refsheet = comparedSheet;

            // This must count the same nodes as GetSelectedItems; a change to one must be made to
            // the other.
            int count = refsheet.Count(n => n.Item.IsSelected);
            ReportSheet report = refsheet as ReportSheet;

            if (report != null)
                count += report.MasterNodes.Count(n => n.Item.IsSelected);

            return count;
        }
        #endregion

        #region Setters
        /// <summary>
        /// Sets the item to maximize to fill the sheet.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="node">The node to maximize.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void SetMaximizedNode(this PlotSheet sheet, SheetItemNode node, IModel model)
        {
            // Maximizing the node that is already maximized does nothing. A null node that is not
            // already maximized is dereferenced.
            if (node == sheet.MaximizedNode)
                return;

            // Clearing first leaves the maximized node as the only selected item.
            sheet.ClearSheetItemSelection(null);
            node.Item.IsSelected = true;
            sheet.MaximizedNode = node;

            if (model != null)
                model.PerformChange();
        }
        #endregion

        #region Query
        /// <summary>
        /// Update the date time items, and any others which are automatically updated when the protocol is saved.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="model">The model to mark as "dirty".</param>
        public static void UpdateDateTimeItems(this Sheet sheet, IModel model)
        {
            // One timestamp is taken so every updated item on the sheet shows the same time.
            var title = DateTime.Now;

            IEnumerable<SheetItemNode> allNodes = sheet;
            ReportSheet report = sheet as ReportSheet;
            if (report != null)
                allNodes = allNodes.Concat(report.MasterNodes);
            
            //Set elements values that start with the prefix
            foreach (SheetItemNode node in allNodes)
            {
                DateTimeSheetItem date = node.Item as DateTimeSheetItem;
                // Items with a signature prefix are skipped, so their stamp is kept when the
                // protocol is saved.
                if (date != null && String.IsNullOrEmpty(date.SignaturePrefix))
                {
                    date.LastUpdate = title;
                    // The new text may change width, so the size is re-estimated before the item
                    // is pushed back inside the page.
                    date.Size = DateTimeFormatUtilities.EstimateSize(date);
                    // The constraint uses the item owner's sheet, which for a master node may
                    // differ from the sheet being iterated.
                    date.Owner.Sheet.ConstrainItemPosition(date);
                }
            }

            if (model != null)
                model.PerformChange();
        }
        #endregion

        #region LayoutSheet
        /// <summary>
        /// Constrains the item position to the page size.
        /// </summary>
        /// <param name="sheet">The sheet.</param>
        /// <param name="item">The item.</param>
        public static void ConstrainItemPosition(this Sheet sheet, SheetItem item)
        {
            // Only report sheets have a page. Other sheets are unbounded, so only the item's own
            // minimum and maximum size apply.
            double maxWidth = Double.PositiveInfinity;
            double maxHeight = Double.PositiveInfinity;

            var report = sheet as ReportSheet;
            if (report != null)
            {
                SizeM pageSize = report.PageSize;

                maxWidth = pageSize.Width;
                maxHeight = report.PageSize.Height;
            }

            double x = item.Location.X;
            double y = item.Location.Y;
            double w = item.Size.Width;
            double h = item.Size.Height;

            // The x and width, and the y and height, are adjusted together, so an item past the
            // page edge is moved and, if needed, shrunk within its size limits.
            SnappingUtility.MoveConstrainAll(ref x, ref w, maxWidth, item.GetMinimumWidth(), item.GetMaximumWidth());
            SnappingUtility.MoveConstrainAll(ref y, ref h, maxHeight, item.GetMinimumHeight(), item.GetMaximumHeight());

            item.Location = new PointM(x, y);
            item.Size = new SizeM(w, h);
        }
        #endregion

        /// <summary>
        /// Gets whether the parameter node can be resized.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>True if it can be resized.</returns>
        public static bool CanBeResized(this SheetItemNode node)
        {
            // Date and page number items take their size from their content, as in
            // UpdateDateTimeItems, so they are not resized by hand.
            return !(node.Item is DateTimeSheetItem) && !(node.Item is PageNumberSheetItem);
        }
        
        /// <summary>
        /// Gets the all the measurement names associated with a protocol's sheet item measurements.
        /// </summary>
        /// <param name="parent">The protocol.</param>
        /// <returns>All the measurements that are being used in the protocol.</returns>
        public static IEnumerable<String> GetAllMeasurementNames(this Protocol parent)
        {
            // Names are deduplicated with the measurement name comparer, so names that the
            // comparer treats as equal appear once.
            var unique = new HashSet<String>(Measurement.NameComparer);
            foreach (var dsr in parent.DataSetRefs)
                foreach(var m in dsr.Protocol.Measurements.Where(M => M.IsValid))
                    unique.Add(m.Name);

            return unique;
        }
    }
}
