using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Moves the visible auto gates of a plot onto the clusters of the data the plot has just drawn
    /// for a changed data set, and marks each of them as updated.
    /// </summary>
    [Serializable]
    public class UpdateAutoGatePointsAction : BaseSheetItemAction
    {
        private readonly int _Size;
        private readonly int[] _DataHeight;

        /// <summary>
        /// The plot hands over the data it drew: the pixel heights of a bivariate plot at its
        /// size, or the bin counts of a histogram. The data set index is the one whose flags the
        /// presenter resets afterwards; the plot's visible gates are those of the drawn data.
        /// </summary>
        public UpdateAutoGatePointsAction(SheetItemSelection selection, int datasetIndex, int iSize, int[] dataHeight)
            : base(selection)
        {
            _Size = iSize;
            _DataHeight = dataHeight;
        }

        public override string Description
        {
            get { return Resources.Sheet_UpdateAutoGateForDatasetChangedActionDescription; }
        }

        public override void Visit(ScatterPlotSheetItem item)
        {
            foreach (Gate gate in PendingAutoGates(item.VisibleGates))
            {
                gate.AutoTool.HeightData = _DataHeight;
                gate.AutoTool.Resolution = _Size;
                gate.UpdateAutoGatePoints();
                gate.IsAutoGateUpdated = true;
            }
        }

        public override void Visit(HistogramPlotSheetItem item)
        {
            foreach (Gate gate in PendingAutoGates(item.VisibleGates))
            {
                gate.AutoTool.HistogramData = _DataHeight;
                gate.UpdateAutoGatePoints();
                gate.IsAutoGateUpdated = true;
            }
        }

        /// <summary>
        /// The auto gates not yet updated for the data set change, each with a tool to work with.
        /// </summary>
        private static List<Gate> PendingAutoGates(IEnumerable<Gate> gates)
        {
            var pending = new List<Gate>();
            foreach (Gate gate in gates)
            {
                if (gate.IsAutoGate && !gate.IsAutoGateUpdated)
                {
                    if (gate.AutoTool == null)
                    {
                        gate.AutoTool = new AutoGateTool();
                    }
                    pending.Add(gate);
                }
            }
            return pending;
        }

        public override void Visit(CorrelationSheetItem item) { }
        public override void Visit(DateTimeSheetItem item) { }
        public override void Visit(ImageSheetItem item) { }
        public override void Visit(InformationSheetItem item) { }
        public override void Visit(InformationExSheetItem item) { }
        public override void Visit(OverlaySheetItem item) { }
        public override void Visit(PageNumberSheetItem item) { }
        public override void Visit(RadarPlotSheetItem item) { }
        public override void Visit(StatisticsSheetItem item) { }
        public override void Visit(TextSheetItem item) { }
        public override void Visit(TreePlotSheetItem item) { }
        public override void Visit(CytoSettingsSheetItem item) { }
        public override void Visit(QCSheetItem item) { }
    }
}
