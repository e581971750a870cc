/*
 * Sets the gate order on every statistics item in the selection as one undoable action. Items of
 * other types are skipped. The value is always applied and cannot be left unchanged through this
 * action.
 */
using SELRODEX.Kaluza.Core;
using SELRODEX.Kaluza.Model;
using SELRODEX.Kaluza.UI.Properties;
using System;
using System.Linq;

namespace SELRODEX.Kaluza.UI.Sheet.Actions
{
   [Serializable]
   public class SetLegendPlotDisplayStyleAction : BaseAction
   {
      private GateOrder _GateOrder;

      public SetLegendPlotDisplayStyleAction(SheetItemSelection selection, GateOrder gateOrder)
         : base(selection)
      {
         _GateOrder = gateOrder;
      }      

      public new SheetItemSelection Selection
      {
         get{ return (SheetItemSelection)base.Selection; }
      }

      public override String Description
      {
         get
         {
            return Resources.Sheet_SetLegendPlotDisplayStyleActionDescription;
         }
      }

      protected override void Execute(IModel model)
      {
         // The OfType filter drops non-statistics items from the selection without raising an
         // error.
         foreach (StatisticsSheetItem sheetItem in Selection.GetSheetItems((AnalysisModel)model).OfType<StatisticsSheetItem>())
         {
            sheetItem.GateOrder = _GateOrder;
         }
      }
   }
}
