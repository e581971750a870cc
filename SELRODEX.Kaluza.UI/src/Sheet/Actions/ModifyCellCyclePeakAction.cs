/*
 * An undoable edit of the cell-cycle peak markers on the selected sheet items. Nullable bounds and
 * height mean "keep the current value". Execute writes them to whichever peak, G1 or G2, each item
 * currently has selected. The coalesce flag is fixed at construction and decides whether a
 * following peak edit on an equal selection is merged into this action.
 */
using System;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class ModifyCellCyclePeakAction : BaseAction
    {
        #region Private readonly variables

        /// <summary>
        /// Null means the matching item value is left as it is. The same X0/X1 pair serves as the
        /// bounds of either peak.
        /// </summary>
        private double? _X0;
        private double? _X1;
        private double? _Y;
        private bool _Coalesce;

        #endregion


        #region Public properties

        public bool CoalesceAction
        {
            get { return _Coalesce; }
        }

        #endregion

        #region Constructor

        public ModifyCellCyclePeakAction(SheetItemSelection selection, double? x0, double? x1, double? y, bool coalesce)
            : base(selection)
        {
            _X0 = x0;
            _X1 = x1;
            _Y = y;
            _Coalesce = coalesce;
        }

        #endregion

        protected override void Execute(IModel model)
        {
            var selection = Selection as SheetItemSelection;

            // The model is cast directly to AnalysisModel, so passing any other IModel throws
            // InvalidCastException.
            var sheetItems = selection.GetSheetItems((AnalysisModel) model);
            foreach (var sheetItemProperty in sheetItems)
            {
                var item = sheetItemProperty as CellCyclePlotSheetItem;
                // Both peaks' bounds are computed, but only the selected peak's are written.
                // Example: _X0 = 50, _X1 = null, G2 selected gives G2Min = 50, G2Max unchanged,
                // and G1 untouched.
                var g1Min = _X0 ?? item.G1Min;
                var g1Max = _X1 ?? item.G1Max;
                var g2Min = _X0 ?? item.G2Min;
                var g2Max = _X1 ?? item.G2Max;
                
                // Values of SelectPeak other than G1 or G2 fall through, so the item is left
                // unchanged.
                switch (item.SelectPeak)
                {
                    case CellCyclePeakEnum.G1:
                        item.G1Min = g1Min;
                        item.G1Max = g1Max;
                        item.PeakY = _Y ?? item.PeakY;
                        break;
                    case CellCyclePeakEnum.G2:
                        item.G2Min = g2Min;
                        item.G2Max = g2Max;
                        item.PeakY = _Y ?? item.PeakY;
                        break;
                }
            }
        }

        /// <summary>
        /// Merges with a following peak edit on the same selection when coalescing is enabled.
        /// </summary>
        public override bool Coalesce(IAction action)
        {
            var other = action as ModifyCellCyclePeakAction;
            // Unlike the interaction-based actions, this tests this action's own flag. It compares
            // selections with Equals, so the result depends on how the selection type defines
            // equality.
            return _Coalesce && other != null && Equals(Selection, other.Selection);
        }

        public override string Description
        {
            get { return Properties.Resources.Sheet_Action_ModifyCellCycleMarker; }
        }
    }
}
