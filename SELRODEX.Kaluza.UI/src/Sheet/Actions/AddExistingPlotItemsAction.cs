/*
 * Pastes gates, annotations, overlay markers and lines from a serialized plot item into the sheet
 * items of the current selection. Execute deserializes a temporary worklist entry from the stored
 * data and looks up the gates by name and the item lists on the source node. It then clears the
 * plot item selection and calls the base Execute before the entry is disposed. The Visit overloads
 * read the four lists that Execute filled, so they depend on Execute having run first. Each target
 * kind receives only what fits it, and markers and histogram gates are converted into each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Common.Actions;
using SELRODEX.Kaluza.UI.Sheet.Output;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class AddExistingPlotItemsAction : BaseSheetItemAction
    {
        /// <summary>
        /// This is the only serialized state. The four lists below are NonSerialized and are
        /// rebuilt on every Execute, so they are null on a freshly deserialized action until
        /// Execute runs.
        /// </summary>
        private PlotItemSerializedData _PlotItemData;
        [NonSerialized]
        private IList<Gate> _Gates;
        [NonSerialized]
        private IList<Annotation> _Annotations;
        [NonSerialized]
        private IList<OverlayMarker> _Markers;
        [NonSerialized]
        private IList<LineItem> _Lines;

        // ************************************ Constructor
        internal AddExistingPlotItemsAction(SheetItemSelection selection, PlotItemSerializedData plotItemData)
            : base(selection)
        {
            _PlotItemData = plotItemData;
        }

        // ************************************ Properties
        public override string Description
        {
            get { return Properties.Resources.Sheet_Action_AddExistingGates; }
        }

        // ************************************ Methods
        protected override void Execute(IModel model)
        {
            // The entry is a separate deserialized copy of the source, and all source lookups go
            // through its protocol. It is disposed in the finally block, so the collected gates
            // and items are used only while base Execute runs.
            WorklistEntry externalEntry = _PlotItemData.DeserializeWorklistEntry((AnalysisModel)model);
            try
            {
                // The source data set is found by its stored index and scopes the gate name lookup
                // below.
                DataSetRef externalDataSet = externalEntry.Protocol.DataSetRefs.Find(_PlotItemData.SourceDataSetIndex);

                // Each gate name is looked up in the source data set; a name that cannot be found
                // is left out of the list.
                _Gates = _PlotItemData.GateNames.ConvertAll<string, Gate>(
                    (string name) =>
                    {
                        return externalEntry.Protocol.Gates.Find(externalDataSet, name);
                    }).Where(gate => gate != null).ToList();
                // The lists start empty, so the loops and Visit methods still work when the source
                // node is missing or does not define annotations, markers or lines.
                _Annotations = new List<Annotation>();
                _Markers = new List<OverlayMarker>();
                _Lines = new List<LineItem>();

                // When the node cannot be found, only the gates from the name lookup are pasted.
                SheetItemNode externalNode = externalEntry.Protocol.Sheets.FindNode(_PlotItemData.NodeId);
                if (externalNode != null)
                {
                    IDefinesAnnotations externalItemforAnnotation = externalNode.Item as IDefinesAnnotations;
                    if (externalItemforAnnotation != null)
                    {
                        _Annotations = externalItemforAnnotation.Annotations.ToList();
                    }

                    OverlaySheetItem externalAsOverlay = externalNode.Item as OverlaySheetItem;
                    if (externalAsOverlay != null)
                    {
                        _Markers = externalAsOverlay.Markers.ToList();
                    }

                    IDefinesLines externalItemforLines = externalNode.Item as IDefinesLines;
                    if (externalItemforLines != null)
                    {
                        _Lines = externalItemforLines.Lines.ToList();
                    }
                }

                Protocol protocol = Selection.GetProtocol(model);
                // Passing null clears the whole plot item selection in the target protocol before
                // the paste.
                protocol.ClearPlotItemSelection(null);
                // With exactly one selected target, the IsSelected flags carried by the source
                // items are left as they are. These flags belong to the deserialized copies, not
                // to the original items.
                if (Selection.Count != 1)
                {
                    //when multiple items are pasted, ensure the pasted items are not selected
                    foreach (Gate gate in _Gates)
                    {
                        gate.IsSelected = false;
                    }
                    foreach (Annotation annotation in _Annotations)
                    {
                        annotation.IsSelected = false;
                    }
                    foreach (OverlayMarker marker in _Markers)
                    {
                        marker.IsSelected = false;
                    }
                    foreach (LineItem line in _Lines)
                    {
                        line.IsSelected = false;
                    }
                }

                // This runs while the deserialized entry is still alive, so the Visit methods can
                // read the source gates and items.
                base.Execute(model);
            }
            finally
            {
                // The deserialized entry is released even if a lookup or the base Execute throws.
                BaseSerializedData.DisposeDeserializedWorklistEntry(externalEntry);
            }
        }

        /// <summary>
        /// Each gate is handed to the visitor, which decides how it is added to the target plot.
        /// </summary>
        private void VisitGates(IGateVisitor visitor)
        {
            foreach (Gate externalGate in _Gates)
            {
                externalGate.Accept(visitor);
            }
        }

        private void VisitAnnotations(IDefinesAnnotations item)
        {
            foreach (Annotation externalAnnotation in _Annotations)
            {
                // A blank annotation is created on the target first and then filled from the
                // source, so pasted annotations keep the source order.
                Annotation newAnnotation = item.Annotations.Add();
                externalAnnotation.CopyTo(newAnnotation);
            }
        }

        private void VisitLines(IDefinesLines item)
        {
            foreach (LineItem externalLine in _Lines)
            {
                // Each line is created as a free line item and then filled by CopyTo from the
                // source line.
                LineItem newLine = item.Lines.Add(LineItemType.Free);
                externalLine.CopyTo(newLine);
            }
        }

        /// <summary>
        /// Keeps the seed name unless IsValidName returns a non-null result or the target already
        /// has a marker with that name. For example, pasting marker "M1" onto an overlay that
        /// already has "M1" gives the name from GenerateNextName instead.
        /// </summary>
        private static string GetNewMarkerName(string seedName, OverlaySheetItem item)
        {
            string newMarkerName = seedName;
            if (OverlayMarker.IsValidName(seedName) != null || item.Markers.Find(newMarkerName) != null)
            {
                newMarkerName = item.Markers.GenerateNextName();
            }
            return newMarkerName;
        }

        public override void Visit(CorrelationSheetItem item)
        {
            VisitAnnotations(item);
            VisitLines(item);
        }

        public override void Visit(ScatterPlotSheetItem item)
        {
            if (AnalysisModel.ApplicationType == ApplicationType.Reporter)
            {
                //in reporter application annotations and lines are part of data set 
                //duplicate mode data sets and hence annotations and lines are
                //duplicated and part of data set ( similar to gates )
                VisitAnnotations(item);
                VisitLines(item);
            }

            // Gates are pasted only when their axes type matches the plot, which here means
            // bivariate gates on a scatter plot.
            if (_PlotItemData.AxesType == GateAxesType.Bivariate)
            {
                VisitGates(new AddGateToPlotGatesVisitor(item, Selection.GetWorklistEntry(ExecutionModel).Protocol));
            }
        }

        public override void Visit(HistogramPlotSheetItem item)
        {
            if (AnalysisModel.ApplicationType == ApplicationType.Reporter)
            {
                //in reporter application annotations and lines are part of data set 
                //duplicate mode data sets and hence annotations and lines are
                //duplicated and part of data set ( similar to gates )
                VisitAnnotations(item);
                VisitLines(item);
            }

            // The protocol is fetched once because both the gate visitor and the marker-to-gate
            // conversion need it.
            Protocol protocol = Selection.GetWorklistEntry(ExecutionModel).Protocol;
            if (_PlotItemData.AxesType == GateAxesType.Univariate)
            {
                VisitGates(new AddGateToPlotGatesVisitor(item, protocol));
            }

            // seed these gates
            foreach (OverlayMarker marker in _Markers)
            {
                // Each overlay marker becomes a new linear gate on the histogram's data set, with
                // a freshly generated gate name.
                LinearGate histogramGate = protocol.Gates.AddLinearGate(
                    item.DataSetRef,
                    GateNames.GetNewGateName(item.DataSetRef, String.Empty));

                histogramGate.LabelOffset = marker.LabelOffset;
                // Marker positions are logical, so they are converted to world values through the
                // histogram axis. Y and the label offset are copied unchanged.
                histogramGate.X0 = item.Axis.LogicalToWorld(marker.X0);
                histogramGate.X1 = item.Axis.LogicalToWorld(marker.X1);
                histogramGate.Y = marker.Y;

                histogramGate.XMeasurement = item.Axis.Measurement;
                histogramGate.XScale = item.Axis.Scale;
                histogramGate.InputGate = item.InputGate;

                // CanEnableGate takes the gate itself, so it is evaluated after the gate's color,
                // axes and input gate have been set.
                histogramGate.Color = SetIsColorEnabledAction.GetNewGateColor(protocol);
                histogramGate.IsColorEnabled = SetIsColorEnabledAction.CanEnableGate(histogramGate);

                // The new gate is made visible on this histogram and recorded in the protocol's
                // gate history.
                item.VisibleGates.Add(histogramGate);
                protocol.GateHistory.Add(histogramGate);
            }
        }

        public override void Visit(CellCyclePlotSheetItem item)
        {
            if (AnalysisModel.ApplicationType == ApplicationType.Reporter)
            {
                //in reporter application annotations and lines are part of data set 
                //duplicate mode data sets and hence annotations and lines are
                //duplicated and part of data set ( similar to gates )
                VisitAnnotations(item);
                VisitLines(item);
            }
        }

        public override void Visit(TreePlotSheetItem item)
        {
            // Tree plots always take annotations and lines and never take gates.
            VisitAnnotations(item);
            VisitLines(item);
        }

        public override void Visit(RadarPlotSheetItem item)
        {
            VisitAnnotations(item);
            VisitLines(item);
            // Radar plots take only multivariate gates.
            if (_PlotItemData.AxesType == GateAxesType.Multivariate)
            {
                VisitGates(new AddGateToPlotGatesVisitor(item, Selection.GetWorklistEntry(ExecutionModel).Protocol));
            }
        }

        //currently there are no gates yet defined for information ex 
        public override void Visit(InformationExSheetItem item) { }

        public override void Visit(OverlaySheetItem item)
        {
            VisitAnnotations(item);
            VisitLines(item);
            // Overlays that are not histograms receive only annotations and lines, with no
            // markers.
            if (item.OverlayGraphicType != OverlayGraphicType.Histogram)
            {
                return;
            }

            if (_PlotItemData.AxesType == GateAxesType.Univariate)
            {
                foreach (LinearGate externalGate in _Gates)
                {
                    // don't export thresholds, any horizontal linear gates that would indicate that
                    if (externalGate.VerticalConstraint == null)
                    {
                        // The seed is empty, so the name depends on what IsValidName and Find
                        // return for it. The gate's world X values are turned into logical ones
                        // through its first axis, which is the reverse of the histogram conversion
                        // above.
                        OverlayMarker marker = item.Markers.Add(GetNewMarkerName(string.Empty, item));
                        marker.LabelOffset = externalGate.LabelOffset;
                        GateAxis gateAxis = externalGate.Axes[0];
                        marker.X0 = gateAxis.WorldToLogical(externalGate.X0);
                        marker.X1 = gateAxis.WorldToLogical(externalGate.X1);
                        marker.Y = externalGate.Y;
                    }
                }
            }

            foreach (OverlayMarker externalMarker in _Markers)
            {
                // The source marker's name is kept when it is free and valid. Positions are copied
                // without conversion because both markers hold logical values.
                OverlayMarker marker = item.Markers.Add(GetNewMarkerName(externalMarker.Name, item));
                marker.LabelOffset = externalMarker.LabelOffset;
                marker.X0 = externalMarker.X0;
                marker.X1 = externalMarker.X1;
                marker.Y = externalMarker.Y;
            }
        } // Visit OverlaySheetItem

        /// <summary>
        /// Image, QC, settings, information, page number, statistics, text and date-time items
        /// receive nothing from this paste.
        /// </summary>
        public override void Visit(ImageSheetItem item) { }

        public override void Visit(QCSheetItem item) { }

        public override void Visit(CytoSettingsSheetItem item) { }

        public override void Visit(InformationSheetItem item) { }

        public override void Visit(PageNumberSheetItem item) { }

        public override void Visit(StatisticsSheetItem item) { }

        public override void Visit(TextSheetItem item) { }

        public override void Visit(DateTimeSheetItem item) { }

        /// <summary>
        /// The serialized plot item data is released only on explicit disposal and the field is set
        /// to null, then the base class disposes its own state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _PlotItemData.Dispose();
                _PlotItemData = null;
            }
            base.Dispose(disposing);
        }

    } // class AddExistingPlotItemsAction : BaseSheetItemAction
}
