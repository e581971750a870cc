using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.Plot.Elements;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Sheet.Actions;

using System.Windows.Media;

namespace SELRODEX.Kaluza.UI.Sheet.SheetItems
{
    public abstract class PlotSheetItemPresenter : BaseSheetItemPresenter
    {
        #region Constructor

        protected PlotSheetItemPresenter(ISheetItemHost host, SheetItemNode node)
            : base(host, node)
        {
        }

        #endregion

        #region Public Methods and Properties

        /// <summary>
        /// Gets the View.
        /// </summary>
        public new PlotSheetItemView View
        {
            get { return (PlotSheetItemView)base.View; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="BaseSheetItemPresenter"/> can be used for the current active tool.
        /// </summary>
        /// <value><c>true</c> if supports active tool; otherwise, <c>false</c>.</value>
        public override bool SupportsActiveTool
        {
            get
            {
                // Plots take the drawing tools and not the selection tool, because this override
                // does not call the base property.
                return
                    Host.CurrentSheetToolType == SheetTool.Annotation ||
                    Host.CurrentSheetToolType == SheetTool.BasicLine ||
                    Host.CurrentSheetToolType == SheetTool.ArrowLine ||
                    Host.CurrentSheetToolType == SheetTool.PointZoomInMarker ||
                    Host.CurrentSheetToolType == SheetTool.RectangleFrame;
            }
        }

        /// <summary>
        /// Gets the dataset to show in this item.
        /// </summary>
        public DataSet DataSet
        {
            get
            {
                var plot = this.Node.Item as IDisplaysEvents;

                // Unlike DataSetRef, this assumes the item displays events and fails if it does
                // not.
                return plot.DataSetRef.DataSet;
            }
        }        

        /// <summary>
        /// Gets the protocol referenced by this item.
        /// </summary>
        public Protocol Protocol
        {
            get { return Host.WorklistEntry.Protocol; }
        }        

        public DataSetRef DataSetRef
        {
            get
            {
                var plot = this.Node.Item as IDisplaysEvents;
                return plot == null ? null : plot.DataSetRef;
            }
        }        

        public LineItemList Lines
        {
            get
            {
                var element = this.Node.Item as IDefinesLines;
                return (element != null) ? element.Lines : null;
            }
        }

        public AnnotationList Annotations
        {
            get
            {
                var element = this.Node.Item as IDefinesAnnotations;
                return (element != null) ? element.Annotations : null;
            }
        }

        public ZoomInMarkerCollection ZoomInMarkers
        {
            get
            {
                SheetItem item = this.Node.Item;
                return (item != null) ? item.ZoomMarkers : null;
            }
        } 

        /// <summary>
        /// Gets the input gate.
        /// </summary>
        public Gate InputGate
        {
            get
            {
                var element = this.Node.Item as IDisplaysGatedEvents;
                return element == null ? null : element.InputGate;
            }
        }

        public bool IsCompositeProtocol
        {
            get
            {
                // A worklist entry with children is treated as composite, which is how
                // GetAvailableDataSets decides too.
                return this.Host.WorklistEntry.Children.Count > 0;
            }
        }

        #endregion

        /// <summary>
        /// Applies each overlay layer to the plot control; the auto gate hookup comes last, once
        /// the layers hold their current items.
        /// </summary>
        protected internal virtual void ApplyPlotSettings(PlotControl plot)
        {
            ApplyShowTheAllItemSetting(plot);
            ApplyAnnotationSettings(plot);
            ApplyStatisticsFontSetting(plot);
            ApplyZoomInMarkerSettings(plot);
            ApplyLineSettings(plot);
            ApplyAutoGateSettings(plot);
        }

        private void ApplyAutoGateSettings(PlotControl plot)
        {
            ScatterPlot s = plot.PlotSurface.PlotLayer as ScatterPlot;
            // The callback is attached only while none is set, so calling this again on every
            // refresh does not stack duplicate handlers that would run the gate update several
            // times.
            if (s != null && s.UpdateFunction == null)
            {
                s.UpdateFunction += this.UpdateAutoGate;
            }
            DensityPlot m = plot.PlotSurface.PlotLayer as DensityPlot;
            if (m != null && m.UpdateFunction == null)
            {
                m.UpdateFunction += this.UpdateAutoGate;
            }
            Histogram h = plot.PlotSurface.PlotLayer as Histogram;
            if (h != null && h.UpdateFunction == null)
            {
                h.UpdateFunction += this.UpdateAutoGate;
            }
        }

        /// <summary>
        /// Update gate position for auto gate and density plot.
        /// </summary>
        private void UpdateAutoGate(int datasetIndex, int iSize, int[] dataHeight)
        {
            //For Composite Protocols, avoid auto drifting that may occur for child datasets when a parent dataset is loaded.
            if (Protocol.DataChangedPlotIDList != null)
            {
                //If a change is detected for a particular child dataset (i.e. a plot has been detected for this dataset), remove the PlotID of the child dataset from the list and reset the gate position.
                //If no change is detected for a particular child dataset, ignore this dataset and continue processing the other child datasets in its parent's collection
                if (Protocol.DataChangedPlotIDList.Contains(Node.ID))
                {
                    // Each plot ID is taken off the list once, so a later data change for the same
                    // child is ignored until the list is filled again.
                    Protocol.DataChangedPlotIDList.Remove(Node.ID);
                }
                else
                {
                    // While a change list exists, plots that are not on it leave their gates where
                    // they are.
                    return;
                }
            }

            //If the selected gate is not an auto gate, do not automatically update the gate
            bool needUpdate = false;
            // The update happens only when a visible auto gate is still marked as not updated.
            this.CheckAutoGateIsUpdated(out needUpdate);

            if (!needUpdate)
            {
                return;
            }

            // The gate change goes through an action on the sheet model and is not set directly on
            // the gate.
            SheetItemSelection selection = SheetItemSelection.GetSheetItemFromActiveSheet(this.View.Model, Node.ID);

            this.View.Model.Execute(
                new UpdateAutoGatePointsAction(
                selection, datasetIndex, iSize, dataHeight));

            // reset auto gate updated flag
            this.UpdateModelStatus(datasetIndex);
        }

        /// <summary>
        /// Reset auto gate updated flag.
        /// </summary>
        private void UpdateModelStatus(int datasetIndex)
        {
            Protocol protocol = null;
            DataSetRef dp = null;

            //Find the Protocol for the used dataset index.
            foreach (DataSetRef dataref in Protocol.DataSetRefs)
            {
                // Dataset indexes are matched to find the protocol that owns the data; if there is
                // no match, nothing is reset.
                if (dataref.Index == datasetIndex)
                {
                    protocol = dataref.Protocol;
                    dp = dataref;
                    break;
                }
            }

            if (protocol == null)
            {
                return;
            }

            bool allGatesUpdated = true;

            IEnumerable<Gate> gates = protocol.Gates.AllGates;
            if (Protocol.IsCompositeProtocol)
            {
                // For Composite Protocols, reset the dataset change flag if no auto gates were changed. 
                // There should be no changed Plot IDs remaining in the list since we are resetting the flag.
                if (Protocol.DataChangedPlotIDList != null && Protocol.DataChangedPlotIDList.Count == 0)
                {
                    protocol.IsDatasetChanged = false;
                    Protocol.DataChangedPlotIDList = null;
                    return;
                }
                else
                {
                    //Get the gates in the Child Protocol, not all the gates in the entire Life Sciences Panel
                    gates = Protocol.Gates.GetGatesIn(dp);
                }
            }

            //Cache the results of this query
            var gatesArr = gates as Gate[] ?? gates.ToArray();

            foreach (Gate gate in gatesArr)
            {
                if (gate.IsAutoGate && !gate.IsAutoGateUpdated)
                {
                    allGatesUpdated = false;
                    break;
                }
            }

            if (!allGatesUpdated)
            {
                return;
            }

            // The dataset flag is cleared only when no auto gate is still waiting; after that, the
            // per gate flags are reset for the next change.
            protocol.IsDatasetChanged = false;

            foreach (Gate gate in gatesArr)
            {
                if (gate.IsAutoGate)
                {
                    gate.IsAutoGateUpdated = false;
                }
            }
        }

        /// <summary>
        /// Check whether the auto-gate has been updated or not.
        /// </summary>
        private void CheckAutoGateIsUpdated(out bool needUpdate)
        {
            // Only scatter and histogram items have visible gates; other item types never ask for
            // an auto gate update.
            needUpdate = false;
            ScatterPlotSheetItem scatter = this.Node.Item as ScatterPlotSheetItem;
            if (scatter != null)
            {
                foreach (Gate gate in scatter.VisibleGates)
                {
                    if (gate.IsAutoGate && !gate.IsAutoGateUpdated)
                    {
                        needUpdate = true;
                        break;
                    }
                }
            }
            else
            {
                HistogramPlotSheetItem histo = this.Node.Item as HistogramPlotSheetItem;
                if (histo != null)
                {
                    foreach (Gate gate in histo.VisibleGates)
                    {
                        if (gate.IsAutoGate && !gate.IsAutoGateUpdated)
                        {
                            needUpdate = true;
                            break;
                        }
                    }
                }
            }
        }

        private void ApplyShowTheAllItemSetting(PlotControl plot)
        {
            PlotSheetItem plotItem = this.Node.Item as PlotSheetItem;
            if (plotItem != null)
            {
                plot.PlotSurface.PlotLayer.ShowTheAllItem = plotItem.ShowTheAllItem;
            }
            else
            {
                OverlaySheetItem overlayItem = this.Node.Item as OverlaySheetItem;
                if (overlayItem != null)
                {
                    plot.PlotSurface.PlotLayer.ShowTheAllItem = overlayItem.ShowTheAllItem;
                }
            }
        }

        /// <summary>
        /// Applies the statistics font setting.
        /// </summary>
        protected internal virtual void ApplyStatisticsFontSetting(PlotControl plot)
        {
            // this should not be 'StatisticsPlotLayer' because of a scatter plot that have two 'StatisticsBoxes'
            StatisticsPlot plotLayer = plot.StatisticsSurface.Plot;
            if (plotLayer != null)
            {
                SheetItem item = this.Node.Item;
                // Statistics text always takes its font from the item's statistics format,
                // whatever the plot theme is.
                plotLayer.FontSize = item.StatisticsFormat.FontSize.ToDouble();
                plotLayer.FontFamily = new FontFamily(item.StatisticsFormat.FontFamily);
                plotLayer.Foreground = ColorPalette.BrushFromPatternColor(item.StatisticsFormat.ForegroundColor.Value);
            }
        }

        /// <summary>
        /// Get the available dataset list for statistics. In case of composite protocol, returns the dataset info from child protocols.
        /// </summary>
        /// <returns></returns>
        public IList<DataSet> GetAvailableDataSets()
        {
            IList<DataSet> availableDataSets = new List<DataSet>();

            // A composite entry lists one dataset per child entry in child order, and never
            // includes its own dataset. A plain entry lists only its own dataset.
            if (this.Host.WorklistEntry.Children.Count > 0)
            {
                foreach (WorklistEntry entry in Host.WorklistEntry.Children)
                {
                    availableDataSets.Add(entry.DataSet);
                }
            }
            else
            {
                availableDataSets.Add(this.Host.WorklistEntry.DataSet);
            }

            return availableDataSets;
        }

        public IList<Gate> GetAvailableGates()
        {
            return new List<Gate>(this.Host.WorklistEntry.Protocol.Gates.GetGatesIn(this.DataSetRef));
        }

        #region Statistics

        /// <summary>
        /// Calculates the statistics for a <see cref="BaseSheetItemPresenter"/>.
        /// </summary>
        /// <returns>A <see cref="StatisticsAccumulationInput"/> object, or null</returns>
        /// <remarks>
        /// If null is returned, the no stats are assumed present.
        /// </remarks>
        public override StatisticsAccumulationInput ExportStatistics()
        {
            var headers = new List<KeyValuePair<string, string>>();
            headers.Add(new KeyValuePair<string, string>(
                CsvFormatter.FormatExportString(Resources.Sheet_StatsExportHeaderPrefix, wrapQuotes: true),
                CsvFormatter.FormatExportString(this.View.Presenter.Protocol.Name, wrapQuotes: true)));
            headers.Add(new KeyValuePair<string, string>(
                CsvFormatter.FormatExportString(Resources.Sheet_StatsExportSheetHeader, wrapQuotes: true),
                CsvFormatter.FormatExportString(this.View.Presenter.Node.Sheet.Name, wrapQuotes: true)));

            // Export(true) gives the plot rows, and the headers carry the protocol and sheet names
            // quoted in CSV form.
            return new StatisticsAccumulationInput(this.View.PlotDisplay.PlotSurface.PlotLayer.Export(true), headers);
        }

        public override StatisticsAccumulationInput ExportInformation()
        {
            return null;
        }

        public override StatisticsAccumulationInput ExportComparison()
        {
            return null;
        }

        public override StatisticsAccumulationInput ExportCellCycle()
        {
            return null;
        }

        #endregion Statistics

        #region Annotations

        protected void ApplyAnnotationSettings(PlotControl plotDisplay)
        {
            // if the model has no annotations, nothing to do
            if (this.Annotations == null)
            {
                if (plotDisplay.PlotSurface.GateLayer != null)
                {
                    plotDisplay.PlotSurface.GateLayer.RemoveAllAnnotations();
                }
                return;
            }

            // hunt for annotations already added to the plot and re-use them
            var oldAnnotations = new List<PlotAnnotation>(this.Annotations.Count);
            PlotAnnotation oldAnnotation;
            // Each model annotation reuses the plot shape whose Tag is that same object, found by
            // reference. This keeps shape state between refreshes; shapes with no matching model
            // object are dropped.
            foreach (Annotation annot in this.Annotations)
            {
                oldAnnotation = null;
                foreach (PlotAnnotation simd in plotDisplay.PlotSurface.GateLayer.Annotations)
                {
                    if (object.ReferenceEquals(annot, simd.Tag))
                    {
                        oldAnnotation = simd;
                        break;
                    }
                }
                if (oldAnnotation == null)
                {
                    // Matching is by index: oldAnnotations[i] pairs with Annotations[i], which is
                    // why the loop below uses the same index for both.
                    oldAnnotation = plotDisplay.PlotSurface.GateLayer.CreateAnnotation();
                }
                oldAnnotations.Add(oldAnnotation);
            }

            // add them to the plot (and remove previous)
            plotDisplay.PlotSurface.GateLayer.RemoveAllAnnotations();
            for (int i = 0; i < oldAnnotations.Count; i++)
            {
                ConfigureAnnotation(this.Annotations[i], oldAnnotations[i]);
                plotDisplay.PlotSurface.GateLayer.AddAnnotation(oldAnnotations[i]);
            }
        }

        private void ConfigureAnnotation(Annotation source, PlotAnnotation annotation)
        {
            // Find the default font
            FontTheme defaultFontTheme = Themes.FindFontTheme(FontThemes.Standard);

            // Set text -- Display Instructions if no text exists
            if (string.IsNullOrEmpty(source.Text))
                annotation.Text = Resources.AnnotationInstructionText;
            else
                annotation.Text = source.Text;

            annotation.Tag = source;
            // Get the background and foreground brushes
            annotation.Background = AnnotationFormatUtilities.GetBackgroundBrush(source);

            // Only display settings if text exists
            if (!string.IsNullOrEmpty(source.Text))
            {                
                annotation.Foreground = AnnotationFormatUtilities.GetForegroundBrush(source);

                // Get the font settings
                annotation.FontFamily = AnnotationFormatUtilities.GetFontFamily(source);
                annotation.FontSize = AnnotationFormatUtilities.GetFontSize(source);
                annotation.FontStyle = AnnotationFormatUtilities.GetFontStyle(source);
                annotation.FontWeight = AnnotationFormatUtilities.GetFontWeight(source);
                annotation.IsUnderlined = AnnotationFormatUtilities.GetUnderline(source);
            }
            else
            {
                annotation.Foreground = PlotBrushes.WindowText;

                // Assign the default font settings
                annotation.FontFamily = defaultFontTheme.FontFamily;
                annotation.FontSize = defaultFontTheme.FontSize;
                annotation.FontStyle = defaultFontTheme.FontStyle;
                annotation.FontWeight = defaultFontTheme.FontWeight;
                annotation.IsUnderlined = false;
            }

            // Set the annotation normal position
            annotation.Highlight = source.IsSelected &&  (this.Host.InteractionMode == InteractionMode.Interactive);
            annotation.X0 = source.X0;
            annotation.Y0 = source.Y0;
            annotation.X1 = source.X1;
            annotation.Y1 = source.Y1;
        }
        #endregion Annotation

        #region ZoomInMarker

        protected void ApplyZoomInMarkerSettings(PlotControl plotDisplay)
        {
            // if the model has no zoom-in markers, nothing to do
            if (this.ZoomInMarkers == null || this.ZoomInMarkers.GetCount() == 0)
            {
                if (plotDisplay.PlotSurface.GateLayer != null)
                {
                    plotDisplay.PlotSurface.GateLayer.RemoveAllZoomInMarkers();
                }
                return;
            }

            // hunt for zoom-in markers already added to the plot and re-use them
            var oldZoomInMarkers = new List<PlotZoomInMarker>();
            PlotZoomInMarker oldZoomInMarker;
            foreach (ZoomInMarker marker in this.ZoomInMarkers)
            {
                oldZoomInMarker = null;
                foreach (PlotZoomInMarker simd in plotDisplay.PlotSurface.GateLayer.ZoomInMarkers)
                {
                    if (object.ReferenceEquals(marker, simd.Tag))
                    {
                        oldZoomInMarker = simd;
                        break;
                    }
                }

                if (oldZoomInMarker == null)
                {
                    // A marker whose type is neither rectangle nor linear adds a null entry here,
                    // because the list must stay aligned with the model.
                    if (marker.Type == ZoomInMarkerType.Rectangle)
                    {
                        oldZoomInMarker = plotDisplay.PlotSurface.GateLayer.CreateRecZoomInMarker();
                    }
                    else if (marker.Type == ZoomInMarkerType.Linear)
                    {
                        oldZoomInMarker = plotDisplay.PlotSurface.GateLayer.CreateLinearZoomInMarker();
                    }
                }
                oldZoomInMarkers.Add(oldZoomInMarker);
            }

            // add them to the plot (and remove previous)
            plotDisplay.PlotSurface.GateLayer.RemoveAllZoomInMarkers();

            int j = 0;

            // The j counter pairs each marker with the shape gathered in the same order in the
            // first loop.
            foreach (ZoomInMarker marker in this.ZoomInMarkers)
            {
                ConfigureZoomInMarker(marker, oldZoomInMarkers[j]);
                plotDisplay.PlotSurface.GateLayer.AddZoomInMarker(oldZoomInMarkers[j]);
                j++;
            }
        }

        private static void ConfigureZoomInMarker(ZoomInMarker source, PlotZoomInMarker markerDisp)
        {
            markerDisp.Tag = source;
            if (source.Type == ZoomInMarkerType.Linear)
            {
                // If a linear type marker is not a LinearZoomInMarker, only the tag is set and the
                // coordinates stay as they were.
                var litm = source as LinearZoomInMarker;
                if (litm == null)
                {
                    return;
                }

                markerDisp.X0 = litm.X0;
                markerDisp.Y = litm.Y;
                markerDisp.X1 = litm.X1;
            }
            else if (source.Type == ZoomInMarkerType.Rectangle)
            {
                var ritm = source as RectangleZoomInMarker;
                // A reused shape of the wrong kind for a rectangle marker is left without
                // coordinates.
                var rzm = markerDisp as PlotRectZoomInMarker;
                if (rzm == null)
                {
                    return;
                }

                if (ritm != null)
                {
                    rzm.X0 = ritm.X0;
                    rzm.Y0 = ritm.Y0;
                    rzm.X1 = ritm.X1;
                    rzm.Y1 = ritm.Y1;
                }
            }
        }
        #endregion

        #region Line Items

        protected void ApplyLineSettings(PlotControl plotDisplay)
        {
            // if the model has no Line Items, nothing to do
            if (this.Lines == null)
            {
                if (plotDisplay.PlotSurface.GateLayer != null)
                {
                    plotDisplay.PlotSurface.GateLayer.RemoveAllLines();
                }
                return;
            }

            // hunt for lines already added to the plot and re-use them
            var oldLines = new List<PlotLine>(this.Lines.Count);
            PlotLine oldLine;
            foreach (LineItem source in this.Lines)
            {
                oldLine = null;
                foreach (PlotLine simd in plotDisplay.PlotSurface.GateLayer.Lines)
                {
                    // Lines are matched by reference in the same way as annotations, so existing
                    // shapes are reused.
                    if (object.ReferenceEquals(source, simd.Tag))
                    {
                        oldLine = simd;
                        break;
                    }
                }
                if (oldLine == null)
                {
                    oldLine = plotDisplay.PlotSurface.GateLayer.CreateLineShape();
                }
                oldLines.Add(oldLine);
            }

            // add them to the plot (and remove previous)
            plotDisplay.PlotSurface.GateLayer.RemoveAllLines();
            for (int i = 0; i < oldLines.Count; i++)
            {
                ConfigureLine(this.Lines[i], oldLines[i]);
                plotDisplay.PlotSurface.GateLayer.AddLineShape(oldLines[i]);
            }
        }

        private void ConfigureLine(LineItem source, PlotLine line)
        {
            // Find the default font
            FontTheme defaultFontTheme = Themes.FindFontTheme(FontThemes.Standard);

            line.Tag = source;
            line.Highlight = source.IsSelected && (this.Host.InteractionMode == InteractionMode.Interactive);
            line.X0 = source.X0;
            line.Y0 = source.Y0;
            line.X1 = source.X1;
            line.Y1 = source.Y1;
            // Still Set the ArrowLineType for the case that Line Type is lineOnly in the System.xml
            if (source.LineType == LineItemType.BasicLine)
                line.LineType = PlotLineType.BasicLine;
            else if (source.LineType == LineItemType.ArrowLine)
                line.LineType = PlotLineType.ArrowLine;
            else if (source.LineType == LineItemType.Rectangle)
                line.LineType = PlotLineType.RectangleFrame;
            // Line fill is always fully opaque (alpha 255), whatever the model colour is.
            line.Fill = ColorPalette.BrushFromPatternColorAndAlpha(source.FillColor, 255);
            line.LineStyle = ConvertLineStyleToDashStyle(source.LineStyle);
            line.StrokeThickness = source.LineThickness;
        }

        private static DashStyle ConvertLineStyleToDashStyle(LineStyle lineStyle)
        {
            DashStyle ds = DashStyles.Solid;
            // Any style that is not mapped, including SolidLine, falls back to a solid dash style.
            switch (lineStyle)
            {
                case LineStyle.DashLine:
                    ds = DashStyles.Dash;
                    break;
                case LineStyle.DashDotLine:
                    ds = DashStyles.DashDot;
                    break;
                case LineStyle.DashDotLineDuo:
                    ds = DashStyles.DashDotDot;
                    break;
                case LineStyle.DotLine:
                    ds = DashStyles.Dot;
                    break;
                case LineStyle.SolidLine:
                    break;
                default:
                    break;
            }
            return ds;
        }

        #endregion Line Items
    }
}
