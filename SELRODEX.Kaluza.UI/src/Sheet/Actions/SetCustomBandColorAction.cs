/*
 * Sets the color-band options of every scatter plot sheet item in a selection: whether bands are
 * computed, the start and end colors, and the band count. Null options keep each item's current
 * value, and consecutive band edits on the same selection can merge.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Sheet.Actions;
using SELRODEX.Kaluza.UI.Sheet.Selections;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System.Windows;
using SELRODEX.Kaluza.UI.Common;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    class SetCustomBandColorAction : BaseAction
    {
        /// <summary>
        /// A null start or end color leaves the item's color unchanged.
        /// </summary>
        private ColorPattern ? _ColorStart;
        private ColorPattern ? _ColorEnd;
        private bool? _ComputeRange;
        private int _BandNum = 5;
        private bool _StartsNewInteraction;

        public SetCustomBandColorAction(SheetItemSelection selection, ColorPattern? colorStart, ColorPattern? colorEnd, bool? manual, bool startInteraction, int bandnum)
            : base(selection)
        {
            _StartsNewInteraction = startInteraction;
            _ColorStart = colorStart;
            _ColorEnd = colorEnd;
            _BandNum = bandnum;
            // The argument means manual while the item property means compute, so the value is
            // inverted: manual true stores false, and manual null stays null and keeps the item's
            // setting.
            _ComputeRange = manual;
            if (_ComputeRange.HasValue)
                _ComputeRange = !_ComputeRange.Value;

        }
        public override string Description
        {
            get
            {
                return Properties.Resources.Sheet_SetCustomColorBandsActionDescription;
            }
        }

        public override bool Coalesce(IAction action)
        {
            SetCustomBandColorAction a = action as SetCustomBandColorAction;
            // Only another band-color action can merge, and only when it does not start a new
            // interaction and targets the same selection.
            return (a != null && !a._StartsNewInteraction && Selection.IsSameSelection(a.Selection));
        }

        public SheetItemSelection Selection
        {
            get
            {
                return (SheetItemSelection)base.Selection;
            }
        }

        protected override void Execute(IModel  model)
        {
            // The model is cast directly, so a model that is not an AnalysisModel throws
            // InvalidCastException.
            foreach (ScatterPlotSheetItem item in Selection.GetSheetItems((AnalysisModel)model).OfType<ScatterPlotSheetItem>())
            {
                item.ComputeColorBands = _ComputeRange ?? item.ComputeColorBands;
                item.CustomColorBandStart = _ColorStart ?? item.CustomColorBandStart;
                item.CustomColorBandEnd = _ColorEnd ?? item.CustomColorBandEnd;
                // Unlike the other settings, the band count has no null form and is always
                // written.
                item.ColorBandNum = _BandNum;
            }
        }  
    }
}
