/*
 * Loads a tree plot sheet item whose gate lists are stored as Gate text elements. Branch and leaf
 * names are gathered during reading and resolved to gates only after DataSetRef and the input gate
 * are known. After that, high contrast is forced off and the text formats are applied.
 */
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Model
{
    internal class Load173 : Load174
    {
        /// <summary>
        /// Each Gate must carry its name as text content. The names are returned in document order,
        /// and an empty list element yields an empty list.
        /// </summary>
        IList<String> GateNames(String tag)
        {
            List<String> results = new List<String>();
            // This is needed because an empty list element has no end tag left to read after
            // ReadStartElement.
            Boolean IsEmptyElement = Serializer.IsEmptyElement;
            Serializer.ReadStartElement(tag);
            while (Serializer.IsStartElement("Gate"))
            {
                // Each Gate is consumed fully: its start tag, its text and its end tag.
                Serializer.ReadStartElement("Gate");
                results.Add(Serializer.ReadString());
                Serializer.ReadEndElement();
            }
            if (!IsEmptyElement) Serializer.ReadEndElement();
            return results;
        }

        /// <summary>
        /// Reads the fields in a fixed order inside one Struct call. Gate lookups are deferred
        /// until the end because Find needs the DataSetRef that is read partway through.
        /// </summary>
        protected override void TreePlotSheetItem(String tag, Object value)
        {
            TreePlotSheetItem Value = (TreePlotSheetItem)((SheetItemNode)value).Item;
            Struct(tag, delegate
            {
                BooleanA("IsSelected", Value);
                Int("Layer", Value);
                PointM("Location", Value);
                Int("Page", Value);
                SizeM("Size", Value);
                Value.Title = FormattedFormula("Title");
                Annotations("Annotations", Value);
                ClassifierColors("ClassifierColors", Value);
                // Only the names are read here; the loops below turn them into gates.
                IList<String> BranchGateNames = GateNames("BranchGates");
                Boolean("ComputeYAxisMaximum", Value);
                DataSetRef("DataSetRef", Value);
                String InputGateName = StringX("InputGate");
                IList<String> LeafGateNames = GateNames("LeafGates");
                Boolean("ShowDataSetNameInTitle", Value);
                Boolean("ShowGrid", Value);
                Boolean("ShowInputGateNameInTitle", Value);
                Boolean("ShowLegend", Value);
                Boolean("ShowStatistics", Value);
                Boolean("ShowTickMarks", Value);
                Boolean("ShowYAxisLabel", Value);
                PopulationStatistics("Statistics", Value);
                Double("YAxisMaximum", Value);
                Double("YAxisMinimum", Value);
                Enumeration("YAxisScale", Value);
                // If the InputGate element is absent, the field stays unchanged; an unknown name
                // throws NotSupportedException.
                if (InputGateName != null)
                {
                    Value.InputGate = Value.Protocol.Gates.Find(Value.DataSetRef, InputGateName);
                    if (Value.InputGate == null) throw new NotSupportedException("cannot find input gate");
                }
                // Both lists are cleared and refilled in file order. For example, BranchGates
                // holding A and B yields two gates, A and then B. A single unmatched name aborts
                // the whole load.
                Value.BranchGates.Clear();
                foreach (String BranchGateName in BranchGateNames)
                {
                    Gate BranchGate = Value.BranchGates.Protocol.Gates.Find(Value.DataSetRef, BranchGateName);
                    if (BranchGate == null) throw new NotSupportedException("cannot find gate");
                    Value.BranchGates.Add(BranchGate);
                }
                Value.LeafGates.Clear();
                foreach (String LeafGateName in LeafGateNames)
                {
                    Gate LeafGate = Value.LeafGates.Protocol.Gates.Find(Value.DataSetRef, LeafGateName);
                    if (LeafGate == null) throw new NotSupportedException("cannot find gate");
                    Value.LeafGates.Add(LeafGate);
                }
                // Runs after the gate lists are built; high contrast is always forced off and each
                // format object is passed to TextFormat.
                Value.IsHighContrast = false;
                TextFormat(Value.AxisFormat);
                TextFormat(Value.TextFormat);
                TextFormat(Value.TitleFormat);
            });
        }
    }
}
