/*
 * Scatter plots are the only items this visitor changes: visiting one makes it swap its own axes.
 * Each other sheet item type has an empty Visit, so a mixed selection leaves those items as they
 * were.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Swaps the X and Y axes of the selected bivariate plots, together with the axes and points of
    /// their visible gates; other items are left as they are.
    /// </summary>
    [Serializable]
    public class SwapAxesAction : BaseSheetItemAction
    {
        /// <summary>
        /// The selection is handed to the base class, and this class keeps no fields of its own.
        /// </summary>
        public SwapAxesAction(SheetItemSelection selection) : base(selection)
        {
        }

        public override string Description
        {
            get { return Resources.Sheet_SwapAxesActionDescription; }
        }

        public override void Visit(ScatterPlotSheetItem item)
        {
            // The swap happens inside the item itself.
            item.SwapAxes(true);
        }

        /// <summary>
        /// This and the following empty overrides are deliberate no-ops, so selecting text, images
        /// or other plots alongside scatter plots changes nothing for them.
        /// </summary>
        public override void Visit(CorrelationSheetItem item) { }
        public override void Visit(DateTimeSheetItem item) { }
        public override void Visit(HistogramPlotSheetItem item) { }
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
