/*
 * Loads a tree plot sheet item whose branch and leaf gate lists are stored as names. The names are
 * collected while the elements are read and turned into gate objects only after DataSetRef and the
 * input gate are known, since every lookup goes through Protocol.Gates.Find with that data set.
 * GateNames is private and not virtual, so the override here calls this class's own copy.
 */
using System;
using System.Collections.Generic;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Model
{
    internal class Load166 : Load167
    {
        /// <summary>
        /// Collects the gate names inside the element tag, in document order.
        /// </summary>
        IList<String> GateNames(String tag)
        {
            List<String> results = new List<String>();
            // This is captured before ReadStartElement because an empty element such as
            // <BranchGates/> is fully consumed by that call and has no end tag to read.
            Boolean IsEmptyElement = Serializer.IsEmptyElement;
            Serializer.ReadStartElement(tag);
            while (Serializer.IsStartElement("Gate"))
            {
                // Two Gate forms are accepted: a Name attribute, where only the start tag is
                // consumed, or the name given as the element's text.
                if (Serializer.HasAttribute("Name"))
                {
                    results.Add(Serializer.GetAttribute("Name"));
                    Serializer.ReadStartElement("Gate");
                }
                else
                {
                    Serializer.ReadStartElement("Gate");
                    results.Add(Serializer.ReadString());
                    Serializer.ReadEndElement();
                }
            }

            if (!IsEmptyElement) Serializer.ReadEndElement();
            return results;
        }

        /// <summary>
        /// Reads the tree plot fields in a fixed order inside one Struct call, then rebuilds the
        /// input, branch and leaf gates from the names it gathered.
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
                // Only names are read here; they become gates in the loops below, once DataSetRef
                // is set.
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
                // If the InputGate element is absent, InputGate stays as it was; a name with no
                // matching gate throws NotSupportedException.
                if (InputGateName != null)
                {
                    Value.InputGate = Value.Protocol.Gates.Find(Value.DataSetRef, InputGateName);
                    if (Value.InputGate == null) throw new NotSupportedException("cannot find input gate");
                }
                // Clearing first means the loaded list replaces any existing gates. An empty
                // BranchGates element leaves the list empty, and any unknown name aborts the load.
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
            });
        }
    }
}
