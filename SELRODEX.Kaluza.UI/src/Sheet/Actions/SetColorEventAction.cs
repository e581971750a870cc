/*
 * Applies a color-event setting to scatter and histogram plots. Each plot gets its enabled flag
 * set, then either rebuilds its color-event list from the protocol gates whose names appear in the
 * supplied list, or clears that list. An item that has constraints is not changed directly.
 * Instead, each scatter or histogram item reached through its linked constraints receives the
 * change, so linked plots move together. All other sheet item types are visited and left
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    class SetColorEventAction : BaseSheetItemAction
    {
        /// <summary>
        /// Gate names to match against each plot's protocol gates; names with no matching gate are
        /// ignored.
        /// </summary>
        private List<string> _DisabledGatesList;
        /// <summary>
        /// Nullable so that a null value keeps each item's current enabled flag through the ??
        /// fallback in the Visit methods.
        /// </summary>
        private bool? _ColorEventEnabled;

        /// <summary>
        /// Keeps the caller's list by reference, so changes the caller makes to it later are seen
        /// when the action runs.
        /// </summary>
        public SetColorEventAction(SheetItemSelection selection, List<string> DisabledGatesList, bool bColorEventEnabled)
            : base(selection)
        {
            _DisabledGatesList = DisabledGatesList;
            _ColorEventEnabled = bColorEventEnabled;
        }

        public override string Description
        {
            get
            {
                return Properties.Resources.Sheet_SetColorEventActionDescription;
            }
        }
        /// <summary>
        /// When the item has any constraint, only scatter items inside its linked constraints are
        /// changed; the item itself changes only if it is listed among them, and constraints of
        /// other kinds are skipped.
        /// </summary>
        public override void Visit(ScatterPlotSheetItem item)
        {
            if (item.Constraints.Any())
            {
                foreach (LinkedSheetItemConstraint constraint in item.Constraints.OfType<LinkedSheetItemConstraint>())
                {
                    foreach (ScatterPlotSheetItem spi in constraint.SheetItems.OfType<ScatterPlotSheetItem>())
                    {
                        // A null setting keeps the linked item's own flag, and the list step below
                        // follows that kept flag.
                        spi.ColorEventEnabled = _ColorEventEnabled ?? spi.ColorEventEnabled;
                        if (spi.ColorEventEnabled)
                        {
                            // Gates are collected in protocol order: gates A, B, C with names {C,
                            // X} give [C], and X is ignored.
                            List<Gate> list = new List<Gate>();
                            foreach (Gate g in spi.Protocol.Gates.AllGates)
                            {
                                if (_DisabledGatesList.Contains(g.Name))
                                    list.Add(g);
                            }
                            spi.SetColorEventList(list);
                        }
                        else
                        {
                            // Disabling empties the existing list in place rather than replacing
                            // it.
                            spi.ColorEventList.Clear();
                        }
                    }
                }
            }
            else
            {
                // An unconstrained item gets the same steps applied to itself alone.
                item.ColorEventEnabled = _ColorEventEnabled ?? item.ColorEventEnabled;

                if (item.ColorEventEnabled)
                {
                    List<Gate> list = new List<Gate>();
                    foreach (Gate g in item.Protocol.Gates.AllGates)
                    {
                        if (_DisabledGatesList.Contains(g.Name))
                            list.Add(g);
                    }
                    item.SetColorEventList(list);
                }
                else
                {
                    item.ColorEventList.Clear();
                }
            }
        }
        /// <summary>
        /// This action changes nothing on correlation items, and the other empty overloads below
        /// likewise leave their item types untouched.
        /// </summary>
        public override void Visit(CorrelationSheetItem item)
        {
        }

        public override void Visit(CytoSettingsSheetItem item)
        {
        }

        /// <summary>
        /// Same steps as the scatter overload, but only histogram items inside linked constraints
        /// are changed, so a linked scatter plot is not touched by a histogram visit.
        /// </summary>
        public override void Visit(HistogramPlotSheetItem item)
        {
            if (item.Constraints.Any())
            {
                foreach (LinkedSheetItemConstraint constraint in item.Constraints.OfType<LinkedSheetItemConstraint> ())
                {
                    foreach (HistogramPlotSheetItem histo in constraint.SheetItems.OfType<HistogramPlotSheetItem>())
                    {
                        histo.ColorEventEnabled = _ColorEventEnabled ?? histo.ColorEventEnabled;

                        if (histo.ColorEventEnabled)
                        {
                            List<Gate> list = new List<Gate>();
                            foreach (Gate g in histo.Protocol.Gates.AllGates)
                            {
                                if (_DisabledGatesList.Contains(g.Name))
                                    list.Add(g);
                            }
                            histo.SetColorEventList(list);
                        }
                        else
                        {
                            histo.ColorEventList.Clear();
                        }
                    }
                }
            }
            else
            {
                item.ColorEventEnabled = _ColorEventEnabled ?? item.ColorEventEnabled;

                if (item.ColorEventEnabled)
                {
                    List<Gate> list = new List<Gate>();
                    foreach (Gate g in item.Protocol.Gates.AllGates)
                    {
                        if (_DisabledGatesList.Contains(g.Name))
                            list.Add(g);
                    }
                    item.SetColorEventList(list);
                }
                else
                {
                    item.ColorEventList.Clear();
                }
            }
        }
        public override void Visit(RadarPlotSheetItem item)
        {
        }

        public override void Visit(QCSheetItem item)
        {
        }

        public override void Visit(TreePlotSheetItem item)
        {
        }


        public override void Visit(DateTimeSheetItem item)
        {
        }

        public override void Visit(ImageSheetItem item)
        {
        }

        public override void Visit(InformationSheetItem item)
        {
        }

        public override void Visit(InformationExSheetItem item)
        {
        }

        public override void Visit(OverlaySheetItem item)
        {
        }

        public override void Visit(PageNumberSheetItem item)
        {
        }

        public override void Visit(StatisticsSheetItem item)
        {
        }

        public override void Visit(TextSheetItem item)
        {

        }
    }
}
