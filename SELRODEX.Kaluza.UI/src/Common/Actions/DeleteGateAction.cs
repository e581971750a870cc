/*
 * Deletes the selected gates from their protocol. Execute first widens the selection with gates
 * referenced by each selected gate's constraints, skipping linked and multi-quadrant link
 * constraints. It then strips each selected gate from the color-event lists of plot items on the
 * currently selected sheet. Finally, it removes the whole set in one call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
// For translation
using Resources = SELRODEX.Kaluza.UI.Properties.Resources;

namespace SELRODEX.Kaluza.UI.Common.Actions
{
    [Serializable]
    public class DeleteGateAction : BaseAction
    {
        private GateSelection _Selection
        {
            get { return (GateSelection)Selection; }
        }

        public DeleteGateAction(GateSelection selection)
          : base(selection) { }

        public override String Description
        {
            get
            {
                // More than one gate gives the plural text; otherwise the singular text is
                // formatted with FirstName.
                return (_Selection.GateNames.Count > 1)
                       ? Properties.Resources.Common_DeleteGateActionDescription_Plural
                       : String.Format(CultureInfo.CurrentCulture,
                         Properties.Resources.Common_DeleteGateActionDescription_Singular,
                         _Selection.FirstName);
            }
        }

        protected override void Execute(IModel model)
        {
            Protocol protocol = _Selection.GetProtocol(model);
            IList<Gate> gates = _Selection.GetGates(model);

            // The set starts with the selected gates, so a gate reached through several
            // constraints is added only once.
            HashSet<Gate> gateSet = new HashSet<Gate>(gates);
            foreach (Gate gate in gates)
            {
                // collect the referenced growers
                foreach (GateConstraint gateConstraint in gate.Constraints)
                {
                    // Gates reached through these two constraint kinds are not added, so they are
                    // not removed with the selected gate.
                    if (gateConstraint is LinkedGateConstraint ||
                        gateConstraint is LinkMultiQuadrantGatesConstraint)
                    {
                        continue;
                    }
                    // Only one level is followed. The loop runs over the selected gates, so
                    // constraints of gates added here are never examined.
                    foreach (Gate referenced in gateConstraint.Gates)
                    {
                        gateSet.Add(referenced);
                    }
                }

                // Only the selected sheet is cleaned, and only for the originally selected gates,
                // not for the referenced gates added to gateSet.
                if (protocol.Sheets.SelectedSheet != null)
                {
                    foreach (SheetItemNode sin in protocol.Sheets.SelectedSheet)
                    {
                        // Each item is tested against all three types. PlotSheetItem keeps
                        // disabled gates by name, while the histogram and scatter lists hold Gate
                        // objects.
                        PlotSheetItem psi = sin.Item as PlotSheetItem;
                        if (psi != null)
                        {
                            if (psi.ColorEventDisabledGateList.Contains(gate.Name))
                            {
                                psi.ColorEventDisabledGateList.Remove(gate.Name);
                            }
                        }

                        HistogramPlotSheetItem hpsi = sin.Item as HistogramPlotSheetItem;
                        if (hpsi != null)
                        {
                            if (hpsi.ColorEventList.Contains(gate))
                            {
                                hpsi.ColorEventList.Remove(gate);
                            }
                        }

                        ScatterPlotSheetItem spsi = sin.Item as ScatterPlotSheetItem;
                        if (spsi != null)
                        {
                            if (spsi.ColorEventList.Contains(gate))
                            {
                                spsi.ColorEventList.Remove(gate);
                            }
                        }
                    }
                }
            }
            
            // Removal happens once, after the sheet lists are updated, with the complete set.
            protocol.Gates.Remove(gateSet);
        }
    }
}
