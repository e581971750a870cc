/*
 * Replaces one classifier color, chosen by bar index, on every selected tree plot item. Other item
 * types are skipped by OfType.
 */
using System;
using System.Linq;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
    [Serializable]
    public class SetTreePlotBarColorAction : BaseAction
    {
        public SheetItemSelection Selection { get { return (SheetItemSelection)base.Selection; } }
        int BarIndex;
        Model.ColorPattern NewColor;

        public SetTreePlotBarColorAction(SheetItemSelection selection, int barIndex, Model.ColorPattern color) : base(selection)
        {
            BarIndex = barIndex;
            NewColor = color;
        }

        public override string Description
        {
            get { return Properties.Resources.Sheet_Action_SetTreePlotBarColor; }
        }

        protected override void Execute(IModel model)
        {
            var treeModel = model as Model.AnalysisModel;
            foreach (var item in Selection.GetSheetItems(treeModel).OfType<Model.TreePlotSheetItem>())
            {
                // Plots whose ClassifierColors list is too short for BarIndex are skipped rather
                // than throwing, so one index can be applied across plots with different bar
                // counts.
                if (item != null && BarIndex < item.ClassifierColors.Count)
                    item.ClassifierColors[BarIndex] = NewColor;
            }
        }
    }
}
