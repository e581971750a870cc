using System.Collections.Generic;

namespace SELRODEX.Kaluza.Model
{
    /// <summary>
    /// Points the gate lists of statistics and tree plot items at the same-named gates of another
    /// data set. A gate with no match there is dropped from the list; the order is kept.
    /// </summary>
    public class UpdateGateReferenceVisitor : ISheetItemVisitor
    {
        private readonly DataSetRef _Target;

        public UpdateGateReferenceVisitor(DataSetRef target)
        {
            _Target = target;
        }

        private void UpdateGateList(IPlotGateList list)
        {
            var gates = new List<Gate>(list.Count);
            foreach (Gate gate in list)
            {
                Gate target = gate.DataSetRef == _Target ? gate : gate.Owner.Find(_Target, gate.Name);
                if (target != null)
                {
                    gates.Add(target);
                }
            }

            // Cleared and refilled, so the list is not changed while it is enumerated.
            list.Clear();
            foreach (Gate gate in gates)
            {
                list.Add(gate);
            }
        }

        public void Visit(StatisticsSheetItem item)
        {
            UpdateGateList(item.Gates);
        }

        public void Visit(TreePlotSheetItem item)
        {
            UpdateGateList(item.BranchGates);
            UpdateGateList(item.LeafGates);
        }

        public void Visit(CorrelationSheetItem item) { }
        public void Visit(DateTimeSheetItem item) { }
        public void Visit(HistogramPlotSheetItem item) { }
        public void Visit(CellCyclePlotSheetItem item) { }
        public void Visit(ImageSheetItem item) { }
        public void Visit(CytoSettingsSheetItem item) { }
        public void Visit(InformationSheetItem item) { }
        public void Visit(InformationExSheetItem item) { }
        public void Visit(OverlaySheetItem item) { }
        public void Visit(PageNumberSheetItem item) { }
        public void Visit(RadarPlotSheetItem item) { }
        public void Visit(ScatterPlotSheetItem item) { }
        public void Visit(TextSheetItem item) { }
        public void Visit(QCSheetItem item) { }
    }
}
