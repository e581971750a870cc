using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// This class changes the display properties for the axis in supported sheetitems.
    /// </summary>
    [Serializable]
    public class SetAxisDisplayPropertiesAction : BaseSheetItemAction
    {
        /// <summary>
        /// Position 0 is X and position 1 is Y; a null entry leaves that label unchanged. For radar
        /// plots the entries map to axes in order.
        /// </summary>
        private IList<string> _CustomAxisNames;
        /// <summary>
        /// For each flag, null means "leave unchanged"; each visitor applies a value only when one
        /// is given.
        /// </summary>
        private bool? _UseCustomLabel;
        private bool? _ShowName;
        private bool? _ShowScale;
        private bool? _ShowDescription;
        private bool? _ShowYAxisLabel;
        private bool? _ShowLegend;
        private bool? _ShowLegendInPlot;

        /// <summary>
        /// Initializes a new instance of the SetAxisDisplayPropertiesAction class.
        /// </summary>
        /// <param name="selection">The selection of sheetitems.</param>
        /// <param name="customX">The new name for the X axis.</param>
        /// <param name="customY">The new name for the Y axis.</param>
        public SetAxisDisplayPropertiesAction(SheetItemSelection selection, string customX, string customY)
            : base(selection)
        {
            _CustomAxisNames = new List<string> { customX, customY };
        }

        /// <summary>
        /// Initializes a new instance of the SetAxisDisplayPropertiesAction class.
        /// </summary>
        /// <param name="selection">The selection of sheetitems.</param>
        /// <param name="customNames">The axis names to apply to the plots.</param>
        public SetAxisDisplayPropertiesAction(SheetItemSelection selection, IList<string> customNames)
            : base(selection)
        {
            _CustomAxisNames = customNames;
        }

        /// <summary>
        /// Initializes a new instance of the SetAxisDisplayPropertiesAction class.
        /// </summary>
        /// <param name="selection">The selection of sheetitems.</param>
        /// <param name="useCustomLabel">Sets to use custom label.</param>
        /// <param name="showName">Sets to show name.</param>
        /// <param name="showScale">Sets to show scale.</param>
        /// <param name="showDescription">Sets to show description.</param>
        /// <param name="showYAxisLabel">Sets to show Y axis label.</param>
        /// <param name="showLegend">Sets to show legend.</param>
        /// <param name="showLegendInPlot">Sets to show legend in plot.</param>
        public SetAxisDisplayPropertiesAction(SheetItemSelection selection, bool? useCustomLabel, bool? showName, bool? showScale, bool? showDescription, bool? showYAxisLabel, bool? showLegend, bool? showLegendInPlot)
            : base(selection)
        {
            // Two null names are stored so label updates are skipped and the Count checks in the
            // visitors hold.
            _CustomAxisNames = new List<string> { null, null };
            _UseCustomLabel = useCustomLabel;
            _ShowName = showName;
            _ShowScale = showScale;
            _ShowDescription = showDescription;
            _ShowYAxisLabel = showYAxisLabel;
            _ShowLegend = showLegend;
            _ShowLegendInPlot = showLegendInPlot;
        }

        /// <summary>
        /// Gets a description of the effect of the action.
        /// </summary>
        /// <value>A string describing the action.</value>
        public override string Description
        {
            get { return Properties.Resources.Sheet_SetAxisDisplayPropertiesActionDescription; }
        }

        /// <summary>
        /// The index is checked against the list, so a short or null list leaves the label alone.
        /// For example, names {"CD4"} on a scatter plot set X only.
        /// </summary>
        private void SetAxisValues(IPlotAxis trans, int index)
        {
            if (_CustomAxisNames != null &&
                index >= 0 &&
                index < _CustomAxisNames.Count &&
                _CustomAxisNames[index] != null)
            {
                trans.Label = _CustomAxisNames[index];
            }

            // These flags are applied even when no label is given, so a names-only action leaves
            // them as they are.
            trans.UseCustomLabel = _UseCustomLabel ?? trans.UseCustomLabel;
            trans.ShowTransformationName = _ShowName ?? trans.ShowTransformationName;
            trans.ShowTransformationScale = _ShowScale ?? trans.ShowTransformationScale;
            trans.ShowTransformationDescription = _ShowDescription ?? trans.ShowTransformationDescription;
        }

        /// <summary>
        /// Visits and changes the plot in the associated sheetitem.
        /// </summary>
        /// <param name="item">The Scatter plotsheet item to change.</param>
        public override void Visit(ScatterPlotSheetItem item)
        {
            SetAxisValues(item.XAxis, 0);
            SetAxisValues(item.YAxis, 1);
        }

        /// <summary>
        /// Visits and changes the plot in the associated sheetitem.
        /// </summary>
        /// <param name="item">The CellCycle plotsheet item to change.</param>
        public override void Visit(CellCyclePlotSheetItem item)
        {
            // Cell-cycle axes take only the show flags; custom labels and UseCustomLabel are not
            // applied here.
            item.Axis.ShowTransformationName = _ShowName ?? item.Axis.ShowTransformationName;
            item.Axis.ShowTransformationDescription = _ShowDescription ?? item.Axis.ShowTransformationDescription;
            item.Axis.ShowTransformationScale = _ShowScale ?? item.Axis.ShowTransformationScale;
        }

        /// <summary>
        /// Visits and changes the plot in the associated sheetitem.
        /// </summary>
        /// <param name="item">The Histogram plotsheet item to change.</param>
        public override void Visit(HistogramPlotSheetItem item)
        {
            SetAxisValues(item.Axis, 0);
            item.ShowYAxisLabel = _ShowYAxisLabel ?? item.ShowYAxisLabel;
        }

        /// <summary>
        /// Visits and changes the plot in the associated sheetitem.
        /// </summary>
        /// <param name="item">The Binning plotsheet item to change.</param>
        public override void Visit(TreePlotSheetItem item)
        {
            item.ShowLegend = _ShowLegend ?? item.ShowLegend;
            item.ShowYAxisLabel = _ShowYAxisLabel ?? item.ShowYAxisLabel;
        }

        /// <summary>
        /// Visits and changes the plot in the associated sheetitem.
        /// </summary>
        /// <param name="item">The Overlay plotsheet item to change.</param>
        public override void Visit(OverlaySheetItem item)
        {
            item.ShowLegend = _ShowLegend ?? item.ShowLegend;
            item.ShowLegendInPlot = _ShowLegendInPlot ?? item.ShowLegendInPlot;
            item.ShowYAxisLabel = _ShowYAxisLabel ?? item.ShowYAxisLabel;
            item.UseCustomXAxisLabel = _UseCustomLabel ?? item.UseCustomXAxisLabel;

            // There is no null check on the list here; every constructor shown sets it.
            if (_CustomAxisNames.Count > 0 && _CustomAxisNames[0] != null)
            {
                item.XAxisLabel = _CustomAxisNames[0];
            }

            if (_CustomAxisNames.Count > 1 && _CustomAxisNames[1] != null)
            {
                item.YAxisLabel = _CustomAxisNames[1];
            }
        }

        /// <summary>
        /// Visits and changes the plot in the associated sheetitem.
        /// </summary>
        /// <param name="item">The Radar plotsheet item to change.</param>
        public override void Visit(RadarPlotSheetItem item)
        {
            item.ShowTransformationName = _ShowName ?? item.ShowTransformationName;
            item.ShowTransformationScale = _ShowScale ?? item.ShowTransformationScale;
            item.ShowTransformationDescription = _ShowDescription ?? item.ShowTransformationDescription;
            item.UseCustomLabel = _UseCustomLabel ?? item.UseCustomLabel;

            if (_CustomAxisNames == null)
            {
                return;
            }

            // Names map to radar axes in order; surplus axes keep their labels, and surplus names
            // are ignored.
            int index = 0;

            foreach (RadarPlotAxis axis in item.Axes)
            {
                if (index >= _CustomAxisNames.Count)
                {
                    break;
                }

                axis.Label = _CustomAxisNames[index++] ?? axis.Label;
            }
        }

        /// <summary>
        /// Not currently applicable. NO OP.
        /// </summary>
        /// <param name="item">The item to extract measurements from.</param>
        public override void Visit(DateTimeSheetItem item)
        {
        }

        public override void Visit(CorrelationSheetItem item)
        {
            item.ShowLegend = _ShowLegend ?? item.ShowLegend;
            item.ShowYAxisLabel = _ShowYAxisLabel ?? item.ShowYAxisLabel;

            // A single value drives both the item's X-axis flag and every correlation dataset's
            // title flag, so they stay in step.
            var useCustomTitle = _UseCustomLabel ?? item.UseCustomXAxisLabel;
            item.UseCustomXAxisLabel = useCustomTitle;
            foreach (var correlationDataSet in item.CorrelationDataSets)
            {
                correlationDataSet.UseCustomTitle = useCustomTitle;
            }
        }

        /// <summary>
        /// Not currently applicable. NO OP.
        /// </summary>
        /// <param name="item">The item to extract measurements from.</param>
        public override void Visit(QCSheetItem item)
        {
        }

        /// <summary>
        /// Not currently applicable. NO OP.
        /// </summary>
        /// <param name="item">The item to extract measurements from.</param>
        public override void Visit(ImageSheetItem item)
        {
        }

        /// <summary>
        /// Not currently applicable. NO OP.
        /// </summary>
        /// <param name="item">The item to extract measurements from.</param>
        public override void Visit(CytoSettingsSheetItem item)
        {
        }

        /// <summary>
        /// Not currently applicable. NO OP.
        /// </summary>
        /// <param name="item">The item to extract measurements from.</param>
        public override void Visit(InformationSheetItem item)
        {
        }

        public override void Visit(InformationExSheetItem item)
        {
        }

        /// <summary>
        /// Not currently applicable. NO OP.
        /// </summary>
        /// <param name="item">The item to extract measurements from.</param>
        public override void Visit(PageNumberSheetItem item)
        {
        }

        /// <summary>
        /// Not currently applicable. NO OP.
        /// </summary>
        /// <param name="item">The item to extract measurements from.</param>
        public override void Visit(StatisticsSheetItem item)
        {
        }

        /// <summary>
        /// Not currently applicable. NO OP.
        /// </summary>
        /// <param name="item">The item to extract measurements from.</param>
        public override void Visit(TextSheetItem item)
        {
        }
    }
}
