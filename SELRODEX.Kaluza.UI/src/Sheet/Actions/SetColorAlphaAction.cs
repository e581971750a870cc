using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    /// <summary>
    /// Summary description for SetColorAlphaAction
    /// </summary>
    [Serializable]
    public class SetColorAlphaAction : BaseSheetItemAction
    {
        private bool _StartsNewInteraction;
        /// <summary>
        /// A null opacity leaves each item's opacity unchanged; only histograms are changed.
        /// </summary>
        private byte? _Opacity;

        public SetColorAlphaAction(SheetItemSelection selection, bool startInteraction, byte? opacity)
            : base(selection)
        {
            _Opacity = opacity;
            _StartsNewInteraction = startInteraction;
        }

        public override string Description
        {
            get
            {
                return Properties.Resources.Sheet_SetColorAlphaActionDescription;
            }
        }

        #region ISheetItemVisitor Members

        /// <summary>
        /// Scatter plots are left unchanged by opacity.
        /// </summary>
        public override void Visit(ScatterPlotSheetItem item)
        {
        }

        public override void Visit(CorrelationSheetItem item)
        {
            // only defined for sheet items
        }
        public override void Visit(HistogramPlotSheetItem item)
        {
            if (_Opacity != null)
            {
                item.Opacity = _Opacity.Value;
            }
        }

        public override void Visit(RadarPlotSheetItem item)
        {
        }

        /// <summary>
        /// Coalesces the specified action into this one.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <returns></returns>
        public override Boolean Coalesce(IAction action)
        {
            var other = action as SetColorAlphaAction;

            // Later slider changes on the same selection are merged into this one unless a new
            // interaction starts, so a drag undoes in one step.
            return other != null && !other._StartsNewInteraction && Selection.IsSameSelection(other.Selection);
        }

        public override void Visit(TreePlotSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void Visit(DateTimeSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void Visit(ImageSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void Visit(QCSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void Visit(InformationSheetItem item)
        {
            // only defined for sheet items
        }

        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void Visit(InformationExSheetItem item)
        {
            // only defined for sheet items
        }
        /// <summary>
        /// Visits the specified item.
        /// </summary>
        /// <param name="item">The item.</param>
        public override void Visit(OverlaySheetItem item)
        {
            // only defined for sheet items, not supported
        }

        public override void Visit(PageNumberSheetItem item)
        {
            // only defined for sheet items
        }

        public override void Visit(StatisticsSheetItem item)
        {
            // only defined for sheet items
        }

        public override void Visit(TextSheetItem item)
        {
            // only defined for sheet items
        }

        public override void Visit(CytoSettingsSheetItem item)
        {

        }
        #endregion
    }
}
