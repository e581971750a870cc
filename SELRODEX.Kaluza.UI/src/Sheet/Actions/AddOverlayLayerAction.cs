/*
 * Adds overlay layers to the overlay plots in a sheet selection, either from settings passed in
 * directly or from sheet items carried in serialized external data. The action is serializable and
 * keeps only names, scales, a data set index and optional display settings, which it resolves
 * against the model when it executes. AddLayersFromExternalData deserializes the source entry and
 * walks the chosen source items with a private visitor that builds one action per axis pairing it
 * can derive. It then runs those actions as a single action or as a compound action, and finally
 * disposes the deserialized entry. Any nullable setting left unset keeps the new layer's own
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Common;
using SELRODEX.Kaluza.UI.Properties;
using SELRODEX.Kaluza.UI.Sheet;
using SELRODEX.Kaluza.UI.Sheet.Output;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// The nullable settings act as overrides: null means the new layer keeps whatever value it was
    /// created with.
    /// </summary>
    [Serializable]
    public class AddOverlayLayerAction : BaseAction
    {
        /// <summary>
        /// Gate name, resolved for the chosen data set at execute time; null means the layer gets
        /// no input gate.
        /// </summary>
        private string _InputGate;
        /// <summary>
        /// Index of the data set within the entry; null, or an index with no match, falls back to
        /// the protocol's default data set.
        /// </summary>
        private int? _DataSetIndex;
        private string _MeasurementName;
        /// <summary>
        /// The first constructor copies the X name here, so a layer built from one axis uses the
        /// same measurement on both axes.
        /// </summary>
        private string _MeasurementNameY;
        /// <summary>
        /// Null only when the first constructor gets no axis; the layer then keeps its own scales.
        /// </summary>
        private Scale? _Scale;
        private Scale? _ScaleY;

        internal ColorPattern? FillColor { get; set; }
        internal string CustomTitle { get; set; }
        internal string CustomTitleY { get; set; }
        internal bool? SmoothData { get; set; }
        /// <summary>
        /// Private, yet the nested visitor still sets it when copying from histograms and overlay
        /// layers.
        /// </summary>
        private int? SmoothLevel { get; set; }
        internal bool? ClipChannels { get; set; }
        internal bool? ShowDataSet { get; set; }
        internal bool? ShowInputGate { get; set; }
        internal bool? UseCustomTitle { get; set; }
        internal bool? ShowName { get; set; }
        internal bool? ShowScale { get; set; }
        internal bool? ShowDescription { get; set; }

        public AddOverlayLayerAction(SheetItemSelection selection, DataSetRef dataSet, Gate inputGate, AxisSettings axis)
            : base(selection)
        {
            // Stores names and an index rather than model objects, so the action holds no
            // references into the model.
            _DataSetIndex = dataSet == null ? new int?() : dataSet.Index;
            _InputGate = inputGate == null ? null : inputGate.Name;
            _MeasurementName = axis == null || axis.Measurement == null ? null : axis.Measurement.Name;
            _MeasurementNameY = _MeasurementName;
            _Scale = axis == null ? new Scale?() : axis.Scale;
            _ScaleY = _Scale;
        }

        /// <summary>
        /// Used by the visitor; both scales are plain values here, so _Scale and _ScaleY always
        /// have a value and Execute always sets the layer's scales.
        /// </summary>
        public AddOverlayLayerAction(SheetItemSelection selection, string inputGate, string measurementName, string measurementNameY, Scale scale, Scale scaleY, int? dataSetIndex)
            : base(selection)
        {
            _InputGate = inputGate;
            _MeasurementName = measurementName;
            _MeasurementNameY = measurementNameY;
            _Scale = scale;
            _ScaleY = scaleY;
            _DataSetIndex = dataSetIndex;
        }

        #region Overrides of ActionBase

        public override string Description
        {
            get
            {
                return Resources.Sheet_AddOverlayLayerActionDescription;
            }
        }

        /// <summary>
        /// Casts the base selection back to the type that both constructors pass in.
        /// </summary>
        public SheetItemSelection Selection { get { return (SheetItemSelection)base.Selection; } }

        /// <summary>
        /// Resolves the stored names against the selected entry, then appends one layer to each
        /// overlay item in the selection that still has room.
        /// </summary>
        protected override void Execute(IModel model)
        {
            WorklistEntry entry = this.Selection.GetWorklistEntry(model);
            // An index with no match also yields null here, and so it falls back to the default
            // data set as well.
            DataSetRef dataSet = _DataSetIndex == null ? null : entry.Protocol.DataSetRefs.Find(_DataSetIndex.Value);
            if (dataSet == null)
                dataSet = entry.Protocol.DataSetRefs.Default;
            // Measurements are looked up by name in the chosen data set's protocol; a null or
            // empty name leaves that axis without a measurement.
            Measurement measurement = string.IsNullOrEmpty(_MeasurementName) ? null : dataSet.Protocol.Measurements[_MeasurementName];
            Measurement measurementY = string.IsNullOrEmpty(_MeasurementNameY) ? null : dataSet.Protocol.Measurements[_MeasurementNameY];
            // The gate is looked up by name for the resolved data set, so the same name can
            // resolve to a different gate for each data set.
            Gate inputGate = (_InputGate == null) ? null : entry.Protocol.Gates.Find(dataSet, _InputGate);
            // OfType skips any item in the selection that is not an overlay.
            foreach (OverlaySheetItem item in Selection.GetSheetItems((AnalysisModel)model).OfType<OverlaySheetItem>())
            {
                // The item's first layer is captured before adding and later supplies the title
                // flags; an item with no layers has none.
                OverlayLayer defaultLayer = item.OverlayLayers.Count == 0 ? null : item.OverlayLayers[0];
                // Items already at the maximum are skipped silently, so surplus actions in a
                // compound action add nothing to them.
                if (item.OverlayLayers.Count < OverlayLayerCollection.MaximumLayerCount)
                {
                    OverlayLayer layer = item.OverlayLayers.Add();
                    layer.DataSetRef = dataSet;
                    layer.Measurement = measurement;
                    // The new layer takes the item's graphic type, not one chosen by the action.
                    layer.OverlayGraphicType = item.OverlayGraphicType;
                    layer.MeasurementY = measurementY;
                    layer.ImageSize = item.ImageSize.AsValue();

                    // _ScaleY is read only when _Scale has a value; both constructors set the two
                    // scales together.
                    if (_Scale != null)
                    {
                        layer.Scale = _Scale.Value;
                        layer.ScaleY = _ScaleY.Value;
                    }
                    layer.InputGate = inputGate;
                    // Data set names show by default only when the entry has child entries;
                    // ShowDataSet may override this below.
                    layer.ShowDataSetNameInTitle = (entry.Children.Count != 0);

                    // Picks a palette colour that avoids the fill colours of the item's layers; an
                    // explicit FillColor replaces it a few lines down.
                    layer.FillColor = GetNewLayerColor(item);

                    // Each ?? keeps the layer's current value when the setting was not given.
                    layer.SmoothData = this.SmoothData ?? layer.SmoothData;
                    layer.SmoothLevel = this.SmoothLevel ?? layer.SmoothLevel;
                    layer.ClipHighLowChannels = this.ClipChannels ?? layer.ClipHighLowChannels;
                    layer.Title = CustomTitle ?? layer.Title;
                    layer.TitleY = CustomTitleY ?? layer.TitleY;

                    layer.FillColor = this.FillColor ?? layer.FillColor;
                    layer.UseCustomTitle = this.UseCustomTitle ?? layer.UseCustomTitle;
                    layer.ShowTransformationNameInTitle = this.ShowName ?? layer.ShowTransformationNameInTitle;
                    layer.ShowTransformationDescriptionInTitle = this.ShowDescription ?? layer.ShowTransformationDescriptionInTitle;
                    layer.ShowTransformationScaleInTitle = this.ShowScale ?? layer.ShowTransformationScaleInTitle;
                    layer.ShowDataSetNameInTitle = this.ShowDataSet ?? layer.ShowDataSetNameInTitle;
                    layer.ShowInputGateNameInTitle = this.ShowInputGate ?? layer.ShowInputGateNameInTitle;

                    // When the item already had a layer, that first layer's title flags replace
                    // both the defaults and the overrides set above, so an added layer follows the
                    // existing first layer.
                    if (defaultLayer != null)
                    {
                        layer.UseCustomTitle = defaultLayer.UseCustomTitle;
                        layer.ShowTransformationNameInTitle = defaultLayer.ShowTransformationNameInTitle;
                        layer.ShowTransformationDescriptionInTitle = defaultLayer.ShowTransformationDescriptionInTitle;
                        layer.ShowTransformationScaleInTitle = defaultLayer.ShowTransformationScaleInTitle;
                        layer.ShowDataSetNameInTitle = defaultLayer.ShowDataSetNameInTitle;
                        layer.ShowInputGateNameInTitle = defaultLayer.ShowInputGateNameInTitle;
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the palette from the user's black-background option, then passes the fill
        /// colours of the item's layers to SelectAvailableColorPattern.
        /// </summary>
        private static ColorPattern GetNewLayerColor(OverlaySheetItem item)
        {
            if (Settings.Default.User_Options_UseBlackBackgrounds)
            {
                return ColorPalette.SelectAvailableColorPattern(ColorPalette.BlackBackgroundColors, item.OverlayLayers.Select(layer => { return layer.FillColor; }));
            }

            return ColorPalette.SelectAvailableColorPattern(ColorPalette.WhiteBackgroundColors, item.OverlayLayers.Select(layer => { return layer.FillColor; }));
        }

        #endregion Overrides of ActionBase

        /// <summary>
        /// Turns serialized sheet items into new layers on item and runs them all through the
        /// host's model as one executed action.
        /// </summary>
        internal static void AddLayersFromExternalData(ISheetItemHost host, SheetItem item, SheetItemSerializedData data)
        {
            // The finally block disposes the deserialized entry on every path, including the early
            // return and any exception.
            WorklistEntry sheetEntry = data.DeserializeWorklistEntry(host.Model);
            try
            {
                int newDataSetIndex;
                // newDataSetIndex is used only when the data came from a child entry; otherwise
                // each layer keeps its source item's data set index.
                SheetItemSerializedDataSource source = data.GetExternalDataType(host.WorklistEntry, out newDataSetIndex);

                SheetItemSelection selection = new SheetItemSelection(host.WorklistEntryIndex, item.Owner);
                AccumulateOverlayLayersVisitor visitor = new AccumulateOverlayLayersVisitor(
                    source == SheetItemSerializedDataSource.ChildEntry ? (int?)newDataSetIndex : null, host.WorklistEntry.Children.Count, selection, item);

                // Node ids with no match in the deserialized sheets are skipped.
                foreach (int childNodeId in data.NodeIds)
                {
                    SheetItemNode childNode = sheetEntry.Protocol.Sheets.FindNode(childNodeId);
                    if (childNode != null)
                        childNode.Item.Accept(visitor);
                }

                // No actions means nothing to add, a single action runs on its own, and several
                // are wrapped in a CompoundAction under the same description.
                if (visitor.Actions.Count == 0)
                    return;
                else if (visitor.Actions.Count == 1)
                    host.Model.Execute(visitor.Actions[0]);
                else
                    host.Model.Execute(new CompoundAction(Resources.Sheet_AddOverlayLayerActionDescription, visitor.Actions.Cast<IAction>()));
            }
            finally
            {
                BaseSerializedData.DisposeDeserializedWorklistEntry(sheetEntry);
            }
        }

        /// <summary>
        /// Builds AddOverlayLayerAction objects from the items it visits, one for each axis pairing
        /// it can plot.
        /// </summary>
        private class AccumulateOverlayLayersVisitor : ISheetItemVisitor
        {
            /// <summary>
            /// Child count of the host entry, which is the upper bound for the data set index.
            /// </summary>
            private int _ChildCount;
            /// <summary>
            /// Set only when the data came from a child entry; it then replaces every source data
            /// set index.
            /// </summary>
            private int? _NewDataSetIndex;
            private SheetItemSelection _Selection;
            private SheetItem _Target;
            public List<AddOverlayLayerAction> Actions { get; set; }

            public AccumulateOverlayLayersVisitor(int? newIndex, int childCount, SheetItemSelection selection, SheetItem target)
            {
                _ChildCount = childCount;
                _NewDataSetIndex = newIndex;
                _Selection = selection;
                _Target = target;
                this.Actions = new List<AddOverlayLayerAction>();
            }

            /// <summary>
            /// Builds and records an action for one axis pairing and copies the gate display flag;
            /// the index is clamped to 0..childCount, so with 2 children an index of 5 becomes 2
            /// and -1 becomes 0.
            /// </summary>
            private AddOverlayLayerAction AddAction(IDisplaysGatedEvents ide, Measurement meas, Measurement measY, Scale scale, Scale scaleY)
            {
                AddOverlayLayerAction action = new AddOverlayLayerAction(_Selection, ide.InputGate == null ? null : ide.InputGate.Name,
                    meas == null ? null : meas.Name, measY == null ? null : measY.Name, scale, scaleY, Math.Max(0, Math.Min(_ChildCount, _NewDataSetIndex ?? ide.DataSetRef.Index)));
                Actions.Add(action);

                action.ShowInputGate = ide.ShowInputGateNameInTitle;
                // With a fixed child-entry index the source's data set flag is not copied, so
                // Execute's default based on the target entry's children applies.
                if (!_NewDataSetIndex.HasValue)
                    action.ShowDataSet = ide.ShowDataSetNameInTitle;
                return action;
            }

            #region Implementation of ISheetItemVisitor

            /// <summary>
            /// Correlation items, like the other kinds with empty visits below, add no layers.
            /// </summary>
            public void Visit(CorrelationSheetItem item)
            {
            }

            /// <summary>
            /// A histogram becomes one single-measurement layer, and its title feeds both the X and
            /// Y titles.
            /// </summary>
            public void Visit(HistogramPlotSheetItem item)
            {
                AddOverlayLayerAction action = AddAction(item, item.Axis.Measurement, item.Axis.Measurement, item.Axis.Scale, item.Axis.Scale);

                action.SmoothData = item.SmoothData;
                action.SmoothLevel = item.SmoothLevel;
                action.ClipChannels = item.ClipHighLowChannels;
                action.UseCustomTitle = item.UseCustomTitle;
                action.ShowName = item.ShowTransformationNameInTitle;
                action.ShowDescription = item.ShowTransformationDescriptionInTitle;
                action.ShowScale = item.ShowTransformationScaleInTitle;
                action.CustomTitle = action.CustomTitleY = item.Title;
            }

            public void Visit(CellCyclePlotSheetItem item)
            {
            }
            public void Visit(InformationExSheetItem item)
            {
            }
            /// <summary>
            /// The source overlay's own graphic type chooses the copy path; the dot-density path
            /// then also checks the target's type.
            /// </summary>
            public void Visit(OverlaySheetItem item)
            {
                if (item.OverlayGraphicType == OverlayGraphicType.Histogram)
                    VistOverlayforOverlaySheetItem(item);
                else
                    VistOverlayDotDensityforOverlaySheetItem(item);
            }
            /// <summary>
            /// Copies each layer of a non-histogram overlay; if the target is not an overlay, the
            /// method returns before adding anything.
            /// </summary>
            private void VistOverlayDotDensityforOverlaySheetItem(OverlaySheetItem item)
            {
                AddOverlayLayerAction action = null;
                foreach (OverlayLayer layer in item.OverlayLayers)
                {
                    OverlaySheetItem overlay = _Target as OverlaySheetItem;
                    if (overlay == null)
                        return;
                    // For a histogram target each two-axis layer is split into one layer per axis,
                    // so two source layers yield four actions.
                    if (overlay.OverlayGraphicType == OverlayGraphicType.Histogram)
                    {
                        AddOverlayAction(layer, layer.Measurement, layer.Measurement, layer.Scale, layer.Scale, action);
                        AddOverlayAction(layer, layer.MeasurementY, layer.MeasurementY, layer.ScaleY, layer.ScaleY, action);
                    }
                    else
                    {
                        AddOverlayAction(layer, layer.Measurement, layer.MeasurementY, layer.Scale, layer.ScaleY, action);
                    }
                }
            }

            /// <summary>
            /// Creates the action for one source layer and copies its smoothing, title flags,
            /// titles and fill colour onto it.
            /// </summary>
            private void AddOverlayAction(OverlayLayer layer, Measurement meas, Measurement measY, Scale scale, Scale scaleY, AddOverlayLayerAction action)
            {
                action = AddAction(layer, meas, measY, scale, scaleY);
                action.SmoothData = layer.SmoothData;
                action.SmoothLevel = layer.SmoothLevel;
                action.ClipChannels = layer.ClipHighLowChannels;
                action.UseCustomTitle = layer.UseCustomTitle;
                action.ShowName = layer.ShowTransformationNameInTitle;
                action.ShowDescription = layer.ShowTransformationDescriptionInTitle;
                action.ShowScale = layer.ShowTransformationScaleInTitle;
                action.CustomTitle = layer.Title;
                action.CustomTitleY = layer.TitleY;
                action.FillColor = layer.FillColor;
            }

            /// <summary>
            /// Each layer of a histogram overlay maps to one layer that uses its X measurement and
            /// scale on both axes.
            /// </summary>
            private void VistOverlayforOverlaySheetItem(OverlaySheetItem item)
            {
                AddOverlayLayerAction action = null;
                foreach (OverlayLayer layer in item.OverlayLayers)
                {
                    AddOverlayAction(layer, layer.Measurement, layer.Measurement, layer.Scale, layer.Scale, action);
                }
            }

            /// <summary>
            /// Each radar axis becomes its own single-measurement layer, titled with the axis label
            /// and using the plot's label flags.
            /// </summary>
            public void Visit(RadarPlotSheetItem item)
            {
                foreach (RadarPlotAxis axis in item.Axes)
                {
                    AddOverlayLayerAction action = AddAction(item, axis.Measurement, axis.Measurement, axis.Scale, axis.Scale);

                    action.UseCustomTitle = item.UseCustomLabel;
                    action.ShowName = item.ShowTransformationName;
                    action.ShowDescription = item.ShowTransformationDescription;
                    action.ShowScale = item.ShowTransformationScale;
                    action.CustomTitle = axis.Label;
                }
            }

            /// <summary>
            /// The target's graphic type decides whether the scatter axes are split apart or kept
            /// as a pair.
            /// </summary>
            public void Visit(ScatterPlotSheetItem item)
            {
                OverlaySheetItem overlay =_Target as OverlaySheetItem;
                if (overlay.OverlayGraphicType == OverlayGraphicType.Histogram)
                    VisitDotForHistogramOverlaySheetItem(item);
                else
                    VisitDotForDotOverlaySheetItem(item);
            }

            /// <summary>
            /// A histogram target gets two layers, one per scatter axis, and each takes that axis's
            /// label and title flags.
            /// </summary>
            private void VisitDotForHistogramOverlaySheetItem(ScatterPlotSheetItem item)
            {
                AddOverlayLayerAction action = AddAction(item, item.XAxis.Measurement, item.XAxis.Measurement, item.XAxis.Scale, item.XAxis.Scale);
                action.UseCustomTitle = item.XAxis.UseCustomLabel;
                action.ShowName = item.XAxis.ShowTransformationName;
                action.ShowDescription = item.XAxis.ShowTransformationDescription;
                action.ShowScale = item.XAxis.ShowTransformationScale;
                action.CustomTitle = item.XAxis.Label;

                action = AddAction(item, item.YAxis.Measurement, item.YAxis.Measurement, item.YAxis.Scale, item.YAxis.Scale);
                action.UseCustomTitle = item.YAxis.UseCustomLabel;
                action.ShowName = item.YAxis.ShowTransformationName;
                action.ShowDescription = item.YAxis.ShowTransformationDescription;
                action.ShowScale = item.YAxis.ShowTransformationScale;
                action.CustomTitle = item.YAxis.Label;
            }

            /// <summary>
            /// A two-axis target gets one layer pairing X and Y, with fixed flags that show only
            /// the transformation description.
            /// </summary>
            private void VisitDotForDotOverlaySheetItem(ScatterPlotSheetItem item)
            {
                AddOverlayLayerAction action = AddAction(item, item.XAxis.Measurement, item.YAxis.Measurement, item.XAxis.Scale, item.YAxis.Scale);
                action.UseCustomTitle = false;
                action.ShowName = false;
                action.ShowDescription = true;
                action.ShowScale = false;
                action.CustomTitle = item.XAxis.Label;
                action.CustomTitleY = item.YAxis.Label;
            }

            public void Visit(PageNumberSheetItem item)
            {
            }

            public void Visit(StatisticsSheetItem item)
            {
            }

            public void Visit(TextSheetItem item)
            {
            }

            public void Visit(QCSheetItem item)
            {
            }

            public void Visit(TreePlotSheetItem item)
            {
            }

            public void Visit(ImageSheetItem item)
            {
            }

            public void Visit(InformationSheetItem item)
            {
            }

            public void Visit(DateTimeSheetItem item)
            {
            }

            public void Visit(CytoSettingsSheetItem item)
            {
            }
            #endregion
        }
    }
}
